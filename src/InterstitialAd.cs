/*
 * Interstitial version of AdBase: it uses the interstitial waterfall and the current ad manager's
 * interstitial calls. Each cached ad can be shown only once.
 */
using UnityEngine;

public class InterstitialAd : AdBase
{
	public InterstitialAd() 
	{
		AdType = global::AdType.Interstitial;
	}

	protected override AdWaterfall Waterfall
	{
		get
		{
			return AdWaterfallConfigService.Instance.Config.InterstitialAdWaterfall;
		}
	}

	/// <summary>
	/// Caching is refused while an ad is cached or a cache request is in progress, so at most one
	/// interstitial is loaded at a time.
	/// </summary>
	protected override bool IsAllowedToCacheAd()
	{
		if(IsAdCached || IsCachingAd)
		{
			return false;
		}

		return true;
	}

	protected override void CacheAdFromCurrentAdManager()
	{
		_currentAdManager.CacheInterstitialAd();
	}

	protected override AdManagerBase FindManagerForSpecificProvider(AdProvider adProvider)
	{
		return AdsManager.Instance.ManagerForProviderAndSetKeys(adProvider, AdType);
	}

	protected override void DisplayAdFromCurrentAdManager()
	{
		_currentAdManager.DisplayInterstitialAd();
		TrackAdDisplay();
		// Clearing right after display means the next show needs a new cache.
		ClearAd();
	}

	/// <summary>
	/// An interstitial closes itself, so there is nothing to hide.
	/// </summary>
	protected override void HideAdThatIsShowing()
	{
		//Do nothing
	}

	protected override void RemoveAdThatIsShowing()
	{
		_currentAdManager.RemoveInterstitialAd();
	}

	protected override void RemoveIncorrectAd(AdManagerBase adManager)
	{
		adManager.RemoveInterstitialAd();
	}
}
