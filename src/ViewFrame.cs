using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rectangle that re-lays out Autolayout children whenever Size or Offset changes.
/// </summary>
public class ViewFrame : BehaviourBase
{
	public Vector2 Size;
	public Vector2 Offset;
	
	[HideInInspector]
	public Rect OriginalRect;
	
	private Rect _previousLocalRect;
	private bool _isInitialized;
	
	public Rect LocalRect
	{
		get
		{
			// Offset is the centre, so a Size of 100x50 at Offset (0,0) spans -50 to 50 by -25 to
			// 25.
			return RectExtensions.FromCenterAndSize(Offset, Size);
		}
	}
	
	public Rect Rect
	{
		get
		{
			// Converts to parent space using local position and scale; rotation is not applied.
			var globalPosition = CachedTransform.localPosition.ToVector2() + Vector2.Scale(Offset, CachedTransform.localScale.ToVector2());
			var globalSize = Vector2.Scale(Size, CachedTransform.localScale.ToVector2());
			
			return RectExtensions.FromCenterAndSize(globalPosition, globalSize);
		}
	}

	public void Awake()
	{
		Init();
	}

	private void Init()
	{
		// Init can run from Awake or from a parent frame, and must capture OriginalRect only once,
		// before any resizing.
		if (_isInitialized) return;
		
		_isInitialized = true;
		OriginalRect = LocalRect;
		_previousLocalRect = LocalRect;
	}
	
	public void Update()
	{
		LayoutChildrenIfNecessary();
	}

	private void LayoutChildrenIfNecessary()
	{
		if (LocalRect != _previousLocalRect)
		{
			_previousLocalRect = LocalRect;
			LayoutChildren();
		}
	}

	private void LayoutChildren()
	{
		Init();
		
		var autolayouts = FindChildren(CachedTransform);

		if (autolayouts == null) return;

		foreach (var autolayout in autolayouts)
		{
			autolayout.Layout();
		}
	}

	private List<Autolayout> FindChildren(Transform parent)
	{
		List<Autolayout> autolayouts = new List<Autolayout>();
		
		foreach (Transform child in parent)
		{
			Autolayout autolayout = child.GetComponent<Autolayout>();
			if (autolayout != null)
			{
				autolayouts.Add(autolayout);
			}

			// Search stops at nested frames, which lay out their own children; only their
			// OriginalRect is captured.
			ViewFrame frame = child.GetComponent<ViewFrame>();
			if (frame == null)
			{
				var childAutolayouts = FindChildren(child);
				if (childAutolayouts != null)
				{
					autolayouts.AddRange(childAutolayouts);
				}
			}
			else
			{
				frame.Init();
			}
		}

		// Returns null instead of an empty list, and callers check for it.
		return autolayouts.Count > 0 ? autolayouts : null;
	}
}
