using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays queued messages one at a time; _tweens[0] is always the chain on screen.
/// </summary>
public class Toast : ToastBase
{
	private List<GoTweenChain> _tweens;
	private bool _isDisplaying;
	
	public float onScreenTime = 2.0f;
	public float timeBetween = 0.35f;
	
	private static Toast _instance = null;
	public static Toast Instance
	{
		get
		{
			return _instance;
		}
	}
	
	public override void Awake()
	{
		_instance = this;
		_tweens = new List<GoTweenChain>();
		base.Awake();
	}
	
	public override void Show(ToastItem item)
	{
		_tweens.Add(GetTween(item));
		
		// Only the first message in an idle queue starts playing; later ones wait for the
		// completion handler to reach them.
		if (!_isDisplaying)
		{
			_isDisplaying = true;
			if (_tweens.Count > 0)
			{
				CachedGameObject.SetActive(true);
				_tweens[0].play();
			}
		}
	}
	
	private GoTweenChain GetTween(ToastItem item)
	{
		GoTweenChain tween = new GoTweenChain();
			
		tween.append(GetFadeInTween(item))
			 .appendDelay(onScreenTime)
			 .append(GetFadeOutTween());

		// On natural completion the finished chain is at index 0, so removing index 0 and
		// continuing plays the next message.
		tween.setOnCompleteHandler((c) => 
		{
			_tweens.RemoveAt(0);
			tween.destroy();
			QueueContinue();
		});
		
		return tween;
	}
	
	private GoTween GetFadeInTween(ToastItem item)
	{
		return 
			new GoTween(this, animationTime,
			new GoTweenConfig()
				.onBegin((c) =>
				{
					label.text = item.message;
					PrepareForDisplay(item);
				})
				.floatProp("Alpha", 1, false)
				.floatProp("Scale", 1, false)
				.setEaseType(GoEaseType.CubicOut));
	}
	
	private GoTween GetFadeOutTween()
	{
		return 
			new GoTween(this, animationTime,
			new GoTweenConfig()
				.floatProp("Alpha", 0, false)
				.floatProp("Scale", 0.5f, false)
				.setEaseType(GoEaseType.CubicIn));
	}
	
	protected override void PrepareForDisplay(ToastItem item)
	{
		base.PrepareForDisplay(item);
		
		Alpha = 0;
		Scale = 0.5f;
		
		PositionToast(item);
	}
	
	protected virtual void QueueContinue()
	{
		if (_tweens.Count > 0)
		{
			_tweens[0].play();
		}
		else
		{
			QueueComplete();
		}
	}
	
	protected virtual void QueueComplete()
	{
		_isDisplaying = false;
		CachedGameObject.SetActive(false);
	}

	private IEnumerator WaitBeforeToasts()
	{
		yield return new WaitForSeconds(timeBetween);
		QueueContinue();

	}

	/// <summary>
	/// Tapping drops the current message early and waits timeBetween seconds before the next one
	/// plays.
	/// </summary>
	public override void Dismiss()
	{
		if (_tweens.Count > 0)
		{
			GoTweenChain currentTween = _tweens[0];
			
			_tweens.RemoveAt(0);
			
			currentTween.complete();
			currentTween.destroy();

			StartCoroutine(WaitBeforeToasts());
		}
	}
}
