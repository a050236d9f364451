/*
 * A singleton overlay that fades in over 0.3 seconds when Show is called and keeps the completion
 * callback. A tap on any of its three buttons reports the matching action to that callback, then
 * the overlay fades out and deactivates itself. Awake registers the instance and the button
 * handlers, and Start hides the object, so Instance is null until Awake has run.
 */
using System;
using UnityEngine;

public class RatePromptView : BehaviourBase 
{
	#region Singleton

	private static RatePromptView _instance = null;
	public static RatePromptView Instance
	{
		get
		{
			return _instance;
		}
	}

	#endregion

	// Interface
	public StandardButton RateButton;
	public StandardButton RemindMeLaterButton;
	public StandardButton NoThanksButton;
	public tk2dBaseSprite BGSprite;
	public tk2dBaseSprite OverlaySprite;
	public Label TitleLabel;
	public Label MessageLabel;

	// State
	public enum RatePromptAction {Rate, RemindMeLater, NoThanks}
	private Action<RatePromptAction> _completion;
	private float _alpha;

	#region Lifecycle

	public void Awake()
	{
		_instance = this;

		RateButton.OnTap += HandleRate;
		RemindMeLaterButton.OnTap += HandleRemindMeLater;
		NoThanksButton.OnTap += HandleNoThanks;
	}

	public void Start()
	{
		CachedGameObject.SetActive(false);
	}

	#endregion

	#region Public API

	public void Show(Action<RatePromptAction> completion)
	{
		// Only one callback is held; calling Show again before a tap replaces the earlier one.
		_completion = completion;

		// Squelch celebration.
		Successometer.Instance.Squelch(true);

		CachedGameObject.SetActive(true);
		Alpha = 0f;

		GoTweenConfig config = new GoTweenConfig();
		config.floatProp("Alpha", 1f, false);
		Go.to(this, 0.3f, config);
	}

	#endregion

	#region Actions

	public void HandleRate(Button buton)
	{
		_completion(RatePromptAction.Rate);
		Hide();
	}

	public void HandleRemindMeLater(Button buton)
	{
		_completion(RatePromptAction.RemindMeLater);
		Hide();
	}

	public void HandleNoThanks(Button buton)
	{
		_completion(RatePromptAction.NoThanks);
		Hide();
	}

	private void Hide()
	{
		// The celebration resumes at once, while the object stays active until the 0.3 second fade
		// to zero finishes.
		_completion = null;

		// Resume celebration.
		Successometer.Instance.Squelch(false);

		GoTweenConfig config = new GoTweenConfig();
		config.floatProp("Alpha", 0f, false);
		config.onComplete(delegate 
		{
			CachedGameObject.SetActive(false);
		});
		Go.to(this, 0.3f, config);
	}

	public float Alpha
	{
		get
		{
			return _alpha;
		}
		set
		{
			// Go tweens drive this property by name through floatProp("Alpha"), so every button,
			// sprite and label follows each tween step.
			_alpha = value;
			RateButton.Alpha = value;
			RemindMeLaterButton.Alpha = value;
			NoThanksButton.Alpha = value;
			BGSprite.alpha = value;
			OverlaySprite.alpha = value;
			TitleLabel.Alpha = value;
			MessageLabel.Alpha = value;
		}
	}

	#endregion
}
