/*
 * Banner version of AdBase: it picks the banner waterfall from the shared config and routes
 * caching, display, hiding and removal to the current ad manager's banner calls.
 */
using UnityEngine;

public class BannerAd : AdBase
{
	public BannerAd() 
	{
		AdType = global::AdType.Banner;
	}

	protected override AdWaterfall Waterfall
	{
		get
		{
			return AdWaterfallConfigService.Instance.Config.BannerAdWaterfall;
		}
	}

	/// <summary>
	/// A banner may be cached again while one is already cached; only a cache request already in
	/// progress blocks a new one.
	/// </summary>
	protected override bool IsAllowedToCacheAd()
	{
		if(IsCachingAd)
		{
			return false;
		}

		return true;
	}

	protected override void CacheAdFromCurrentAdManager()
	{
		_currentAdManager.CacheBannerAd();
	}

	protected override AdManagerBase FindManagerForSpecificProvider(AdProvider adProvider)
	{
		return AdsManager.Instance.ManagerForProviderAndSetKeys(adProvider, AdType);
	}

	protected override void DisplayAdFromCurrentAdManager()
	{
		_currentAdManager.DisplayBannerAd();
		TrackAdDisplay();
	}

	/// <summary>
	/// Hiding also removes the ad when it is a house ad, then clears the ad state in every case.
	/// </summary>
	protected override void HideAdThatIsShowing()
	{
		_currentAdManager.HideBannerAd();

		if(IsCurrentlyHouseAd)
		{
			RemoveAd();
		}

		ClearAd();
	}

	protected override void RemoveAdThatIsShowing()
	{
		_currentAdManager.RemoveBannerAd();
	}

	protected override void RemoveIncorrectAd(AdManagerBase adManager)
	{
		adManager.RemoveBannerAd();
	}

	/// <summary>
	/// A failed refresh drops the current banner and immediately starts caching a new one through
	/// the waterfall.
	/// </summary>
	protected override void HandleFailedAdRefresh()
	{
		RefreshingAdFailedSoRemoveAdAndStartOver();
	}

	private void RefreshingAdFailedSoRemoveAdAndStartOver()
	{
		RemoveAd();
		CacheAd();
	}

	/// <summary>
	/// Puts the state flags back to "caching, not cached, not showing" without sending a new
	/// request. The banner then waits for the next result from the provider already in use.
	/// </summary>
	public void ResetBannerAdToTheSameProviderForFlurry()
	{
		_isCachingAd = true;
		_isAdCached = false;
		IsShowingAd = false;
	}
}
