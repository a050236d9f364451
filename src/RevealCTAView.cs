/*
 * Slides a small button up 35 units from its starting position to reveal it and back down to hide
 * it; tapping it hides it and raises DidTap. The starting position is captured the first time the
 * view is enabled, and every enable resets it to hidden. _isShowing and _isAnimating gate the
 * tweens so only one runs at a time.
 */
using System;

using UnityEngine;

public class RevealCTAView : BehaviourBase
{
	public event Action DidTap;
	public float animationTime = 0.2f;

	private Button _button;
	private Vector3 _showPos;
	private Vector3 _hiddenPos;

	private GoTween _animateTween;

	/// <summary>
	/// The first OnEnable records the current position as the hidden one, and later enables reuse
	/// it.
	/// </summary>
	private bool _init = false;
	private bool _isShowing = false;
	private bool _isAnimating = false;

	public void Start()
	{
		_button = this.CachedGameObject.GetComponent<Button>();
		_button.OnTap += RevealCTA;
	}

	public void OnEnable()
	{
		if (!_init)
		{
			Init();
		}
		// Every enable snaps back to hidden and clears the flags, so a view disabled mid-tween
		// starts fresh.
		SetToDefault();
	}

	private void Init()
	{
		if (_init) return;

		_init = true;
		_hiddenPos = CachedTransform.localPosition;
		_showPos = _hiddenPos + new Vector3(0f, 35f, 0f);
	}

	public void AnimateIn()
	{
		if (_isShowing) return;

		Animate(true);
	}

	public void AnimateOut()
	{
		if (!_isShowing) return;

		Animate(false);
	}

	private void Animate(bool show)
	{
		// A request during a running tween is dropped, not queued. For example, AnimateOut during
		// the show tween does nothing, because _isShowing isn't set until that tween finishes.
		if (_isAnimating) return;
	
		_isAnimating = true;
			
		if (_animateTween != null)
		{
			_animateTween.destroy();
		}

		Vector3 endPos;

		if (show)
		{
			this.CachedGameObject.SetActive(true);
			endPos = _showPos;
		}
		else
		{
			endPos = _hiddenPos;
		}

		_animateTween = Go.to(CachedTransform, animationTime, new GoTweenConfig()
		                      .localPosition(endPos)
		                      .setEaseType(GoEaseType.SineOut)
		                      .onComplete(
								(AbstractGoTween c) =>
								{
								if (show)
								{
									_isShowing = true;
									_isAnimating = false;
								}
								else
								{
									// Hide completion resets the flags and position and then
									// deactivates the object; AnimateIn reactivates it.
									SetToDefault();
									this.CachedGameObject.SetActive(false);
								}
								_animateTween = null;
								}));
	}

	private void SetToDefault()
	{
		_isShowing = false;
		_isAnimating = false;
		CachedTransform.localPosition = _hiddenPos;
	}

	private void RevealCTA(Button button)
	{
		// Hides the button before notifying listeners.
		AnimateOut();
		if (DidTap != null)
		{
			DidTap.Invoke();
		}
	}
}
