/*
 * Runs a full-screen house interstitial that tweens in and then makes the user wait out a
 * countdown before it can be dismissed. In Show, the tween's begin callback activates the object
 * and calls an overridable setup hook. Its completion clears _canHide and starts the countdown
 * coroutine, which rewrites the cancel labels each second and sets _canHide when done. Dismiss
 * asks the ad manager to remove the ad only once _canHide is set, and the upgrade button sets it
 * first. Either way of hiding clears the ad manager's banner-suppression flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent (typeof(BoxCollider2D))]
public class HouseInterstitialAdView : BehaviourBase
{
	public Label cancelLabel;
	public Label cancelPressedLabel;
	/// <summary>
	/// Captured in Start from the label's inspector text and reused as the prefix of every
	/// countdown string.
	/// </summary>
	private string _defaultCancelLabelText;
	public Button UpgradeButton;
	public Button CancelButton;

	private int _defaultTimerInSeconds = 3;
	protected virtual int DefaultTimerInSeconds
	{
		get
		{
			return this._defaultTimerInSeconds;
		}
	}

	/// <summary>
	/// Shared with subclasses and gates Dismiss: it is false while the countdown runs and true
	/// after it ends or after the upgrade button is tapped.
	/// </summary>
	protected bool _canHide;
	
	/// <summary>
	/// Writing updates both the normal and pressed cancel labels, so the button reads the same in
	/// either state; reading returns only the normal one.
	/// </summary>
	private string _timerLabel
	{
		get
		{
			return this.cancelLabel.text;
		}

		set
		{
			this.cancelLabel.text = value;
			this.cancelPressedLabel.text = value;
		}
	}

	public void Start()
	{
		this.UpgradeButton.OnTap += new Action<Button>(this.UpgradeGameToPaid);
		this.CancelButton.OnTap += new Action<Button>(this.Dismiss);

		// Sizes the collider to the whole screen so the interstitial catches touches anywhere on
		// it.
		this.CachedBoxCollider.size = new Vector2(ScreenManager.instance.screenSize.x, ScreenManager.instance.screenSize.y);
		this.CachedTransform.localPosition = HouseAdAdManager.houseInterstitialAdHiddenPos;
		_defaultCancelLabelText = this.cancelLabel.text;
	}

	public virtual void Show()
	{
		Go.to(this.CachedTransform, 0.4f, new GoTweenConfig().
		localPosition(HouseAdAdManager.houseInterstitialAdVisiblePos).setEaseType(GoEaseType.CubicInOut).onBegin(
			(AbstractGoTween s) =>
			{
				EnableInterstitialGameObject();
				InitializeHouseAdForShowingAnimation();
			}).onComplete(
			(AbstractGoTween c) =>
			{
				_canHide = false;
				StartTimerAfterShowingAnimation();
			}));
		// Tracking fires as soon as Show is called, not when the tween begins or ends.
		TrackEvent();
	}

	protected virtual void TrackEvent()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.DisplayAd, AnalyticsKey.AdFormat, AnalyticsKey.AdFormatInterstitial, AnalyticsKey.AdProvider, "housead");
	}

	public void Hide(bool animated)
	{
		if (animated)
		{
			if (this.CachedGameObject.activeSelf)
			{
				Go.to(this.CachedTransform, 0.4f, new GoTweenConfig().
				localPosition(HouseAdAdManager.houseInterstitialAdHiddenPos).setEaseType(GoEaseType.CubicInOut).onComplete(
					(AbstractGoTween t) =>
					{
						this.CachedGameObject.SetActive(false);
						HideBannerBecauseShowingHouseInterstitial();
					}));
			}
		}
		else
		{
			this.CachedTransform.localPosition = HouseAdAdManager.houseInterstitialAdHiddenPos;
			this.CachedGameObject.SetActive(false);
			HideBannerBecauseShowingHouseInterstitial();
		}
	}

	private void EnableInterstitialGameObject()
	{
		if (!this.CachedGameObject.activeSelf) this.CachedGameObject.SetActive(true);
	}

	protected virtual void InitializeHouseAdForShowingAnimation() { }

	protected virtual void StartTimerAfterShowingAnimation()
	{
		this.StartCoroutine(this.StartTimer(this.DefaultTimerInSeconds));
	}

	private void HideBannerBecauseShowingHouseInterstitial()
	{
		if (AdsManager.Instance.IsHidingBannerAdBecauseShowingHouseInterstitialAd)
		{
			AdsManager.Instance.IsHidingBannerAdBecauseShowingHouseInterstitialAd = false;
		}
	}

	/// <summary>
	/// With seconds = 3 the label reads "&lt;text&gt;.. 3", then "&lt;text&gt;.. 2", then
	/// "&lt;text&gt;.. 1" one second apart, and finally the plain text. Zero or a negative count
	/// skips straight to the final state and enables hiding.
	/// </summary>
	private IEnumerator StartTimer(int seconds)
	{
		int countdown = seconds;
		
		while (countdown > 0)
		{
			this._timerLabel = string.Format("{0}.. {1}", _defaultCancelLabelText, countdown);
			yield return new WaitForSeconds(1f);
			countdown--;
		}
		this._timerLabel = string.Format("{0}", _defaultCancelLabelText);
		this._canHide = true;
	}

	protected virtual void UpgradeGameToPaid(Button button)
	{
		_canHide = true;
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.AdAction, AnalyticsKey.AdFormat, AnalyticsKey.AdFormatInterstitial, AnalyticsKey.AdProvider, "housead");
		AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
		// _canHide was set at the top of this method, so this call always reaches the removal.
		Dismiss(null);
	}

	public virtual void Dismiss(Button button)
	{
		if (_canHide)
		{
			HouseAdAdManager.Instance.animateHide = true;
			HouseAdAdManager.Instance.RemoveInterstitialAd();
		}
	}
}
