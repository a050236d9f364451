/*
 * Slides a banner-style house ad between a hidden and a visible local position using 0.4-second
 * cubic tweens. It activates the object when showing and deactivates it after an animated hide.
 * Tapping its upgrade button logs an ad action and opens the ad-free purchase or restore prompt.
 */
using System;

using UnityEngine;

[RequireComponent (typeof(BoxCollider2D))]
public class HouseBannerAdView : BehaviourBase
{
	public Button UpgradeButton;

	/// <summary>
	/// Stays true until the first show tween completes, so Start only snaps to the hidden position
	/// if Show hasn't already moved the banner.
	/// </summary>
	private bool _haveNotMoved = true;

	public void Start()
	{
		this.UpgradeButton.OnTap += new Action<Button>(this.UpgradeGameToPaid);

		if (_haveNotMoved) this.CachedTransform.localPosition = HouseAdAdManager.houseBannerAdHiddenPos;
	}

	public void Show()
	{
		Go.to(this.CachedTransform, 0.4f, new GoTweenConfig().
		localPosition(HouseAdAdManager.houseBannerAdVisiblePos).setEaseType(GoEaseType.CubicInOut).onBegin(
			(AbstractGoTween s) =>
			{			
				if (!this.CachedGameObject.activeSelf) this.CachedGameObject.SetActive(true);
			}).onComplete(
			(AbstractGoTween cw) =>
			{
				_haveNotMoved = false;
			}));
	}

	public void Hide(bool animated)
	{
		if (animated)
		{
			// An inactive banner is treated as already hidden, so no tween starts and its position
			// is left as it is.
			if (this.CachedGameObject.activeSelf)
			{
				Go.to(this.CachedTransform, 0.4f, new GoTweenConfig().
				localPosition(HouseAdAdManager.houseBannerAdHiddenPos).setEaseType(GoEaseType.CubicInOut).onComplete(
					(AbstractGoTween t) =>
					{
						this.CachedGameObject.SetActive(false);
					}));
			}
		}
		else
		{
			this.CachedTransform.localPosition = HouseAdAdManager.houseBannerAdHiddenPos;
			this.CachedGameObject.SetActive(false);
		}
	}

	private void UpgradeGameToPaid(Button button)
	{
		AnalyticsManager.Instance.TrackEvent(AnalyticsKey.AdAction, AnalyticsKey.AdFormat, AnalyticsKey.AdFormatBanner, AnalyticsKey.AdProvider, "housead");
		AdFreeIAPManager.Instance.PromptForPurchaseOrRestoreAdFree();
	}
}
