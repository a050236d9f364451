using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single hint bubble that can highlight items, with a dismiss handler that runs once.
/// </summary>
public class ToastTip : ToastBase
{
	public enum DismissMode 
	{
		OnAnyTap,
		Manual
	}

	public Transform highlightPrefab;
	private DismissMode _dismissMode;
	private List<Transform> _highlights;
	
	private Action _dismissHandler;

	private static ToastTip _instance = null;
	public static ToastTip Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public override void Awake()
	{
		_instance = this;
		base.Awake();
	}

	public void Show(ToastTipItem item, DismissMode dismissMode, Action dismissHandler)
	{
		_dismissMode = dismissMode;
		_dismissHandler = dismissHandler;
		AnimateOn(item);
	}

	public void Show(ToastTipItem item, DismissMode dismissMode)
	{
		_dismissMode = dismissMode;
		_dismissHandler = null;
		AnimateOn(item);
	}
	
	public void Show(ToastTipItem item, Action dismissHandler)
	{
		_dismissMode = DismissMode.OnAnyTap;
		_dismissHandler = dismissHandler;
		AnimateOn(item);
	}
	
	/// <summary>
	/// Manual mode ignores taps, so the delayed Dismiss is the only automatic close.
	/// </summary>
	public void ShowForInterval(ToastTipItem item, float interval, Action dismissHandler)
	{
		_dismissMode = DismissMode.Manual;
		_dismissHandler = dismissHandler;
		
		AnimateOn(item);
		
		DelayedLambda(interval, () => 
		{
			Dismiss();
		});
	}

	public override void Show(ToastItem item)
	{
		_dismissMode = DismissMode.OnAnyTap;
		_dismissHandler = null;

		AnimateOn(item);
	}
	
	private void AnimateOn(ToastItem item)
	{
		CachedGameObject.SetActive(true);

		Go.to(this, animationTime,
 		new GoTweenConfig()
			.onBegin((c) =>
			{
				label.text = item.message;
				PrepareForDisplay(item);

				PositionToast(item);
				
				// An exact type check, so subclasses of ToastTipItem get no highlights.
				if (item.GetType() == typeof(ToastTipItem))
				{
					ToastTipItem tipItem = (ToastTipItem)item;
					if (tipItem.highlights != null)
					{
						SetHighlights(tipItem.highlights);
					}
				}
			})
			.floatProp("Alpha", 0.8f, false)
			.setEaseType(GoEaseType.CubicOut));
	}
	
	private void SetHighlights(List<ToastTipHighlight> tipHighlights)
	{
		if (_highlights == null)
		{
			_highlights = new List<Transform>();
		}
		
		foreach (ToastTipHighlight highlight in tipHighlights)
		{
			if (!CanAddHighlight(highlight.parent)) continue;
		
			// Highlights are parented to the target so they follow it; Vector3.back draws them in
			// front of it.
			GameObject highlightGo = ((Transform)Instantiate(highlightPrefab, highlight.parent.position, Quaternion.identity)).gameObject;
			highlightGo.transform.parent = highlight.parent;
			highlightGo.transform.localRotation = Quaternion.identity;
			highlightGo.transform.localPosition = highlight.offset + Vector3.back;
			highlightGo.transform.localScale = Vector3.one;
			
			tk2dSlicedSprite sprite = highlightGo.GetComponent<tk2dSlicedSprite>();
			sprite.dimensions = highlight.dimensions;
			
			_highlights.Add(highlightGo.transform);
		}
	}
	
	/// <summary>
	/// Missing prefab or parent skips that highlight with a warning rather than throwing.
	/// </summary>
	private bool CanAddHighlight(Transform parent)
	{
		if (highlightPrefab == null)
		{
			Debug.LogWarning("NO HIGHLIGHT PREFAB");
			return false;
		}
	
		if (parent == null)
		{
			Debug.LogWarning("NO PARENT FOR THE HIGHLIGHT");
			return false;
		}
		
		return true;
	}
	
	public void ShowHighlights(bool show)
	{
		if (_highlights == null) return;
		
		foreach (Transform highlight in _highlights)
		{
			highlight.gameObject.SetActive(show);
		}
	}
	
	private void RemoveHighlights()
	{
		if (_highlights == null) return;
		
		foreach (Transform highlight in _highlights)
		{
			Destroy(highlight.gameObject);
		}
		
		_highlights = null;
	}
	
	protected override void OnAnyTap()
	{
		if (_dismissMode == DismissMode.OnAnyTap)
		{
			Dismiss();
		}
	}
	
	public override void Dismiss()
	{
		Alpha = 0;
		RemoveHighlights();
		CachedGameObject.SetActive(false);
		
		CallDismissHandler();
	}
	
	/// <summary>
	/// Cleared before the call so a second Dismiss does not run the handler again.
	/// </summary>
	private void CallDismissHandler()
	{
		if (_dismissHandler == null) return;
		
		Action handler = _dismissHandler;
		_dismissHandler = null;
		handler();
	}
}
