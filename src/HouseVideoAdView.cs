/*
 * Extends the house interstitial so it drives an Animator. The setup hook fires an initialize
 * trigger, and after the show tween the base countdown starts (15 seconds instead of 3) before the
 * play trigger fires. The dismiss paths stop Animator playback and remove the ad through the
 * manager's video call. The purchase path also flags an ad-free purchase and removes the ad
 * without waiting for the countdown.
 */
using UnityEngine;

public class HouseVideoAdView : HouseInterstitialAdView
{
	private Animator _animator;
	private int _defaultVideoTimerInSeconds = 15;

	public void Awake()
	{
		// Must run before Show, since both triggers and StopPlayback use this reference.
		_animator = this.CachedGameObject.GetComponent<Animator>();
	}

	protected override int DefaultTimerInSeconds
	{
		get
		{
			return this._defaultVideoTimerInSeconds;
		}
	}

	protected override void InitializeHouseAdForShowingAnimation()
	{
		_animator.SetTrigger("InitializeHouseVideo");
	}

	protected override void TrackEvent()
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.DisplayAd, AnalyticsKey.AdFormat, AnalyticsKey.AdFormatVideo, AnalyticsKey.AdProvider, "housead");
	}

	protected override void StartTimerAfterShowingAnimation()
	{
		base.StartTimerAfterShowingAnimation();
		_animator.SetTrigger("PlayHouseVideo");
	}

	protected override void UpgradeGameToPaid(Button button)
	{
		_canHide = true;
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.AdAction, AnalyticsKey.AdFormat, AnalyticsKey.AdFormatVideo, AnalyticsKey.AdProvider, "housead");
		AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
		AdsManager.Instance.IsPurchasingAdFree = true;
		DismissViaPurchaseButton();
	}

	public override void Dismiss(Button button)
	{
		if (_canHide)
		{
			_animator.StopPlayback();
			HouseAdAdManager.Instance.animateHide = true;
			HouseAdAdManager.Instance.RemoveVideoAd(true);
		}
	}

	/// <summary>
	/// Skips the _canHide check, so removal happens even mid-countdown. It passes false where the
	/// normal Dismiss passes true.
	/// </summary>
	private void DismissViaPurchaseButton()
	{
		_animator.StopPlayback();
		HouseAdAdManager.Instance.animateHide = true;
		HouseAdAdManager.Instance.RemoveVideoAd(false);
	}
}
