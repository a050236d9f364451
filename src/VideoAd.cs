/*
 * Specializes InterstitialAd for video: it takes the video waterfall from AdWaterfallConfigService
 * and routes caching, display and removal to the current ad manager's video methods.
 */
using UnityEngine;

public class VideoAd : InterstitialAd {

    public VideoAd() {
        AdType = AdType.Video;
    }


	protected override AdWaterfall Waterfall
    {
        get
        {
            return AdWaterfallConfigService.Instance.Config.VideoAdWaterfall;
        }
    }

	protected override void CacheAdFromCurrentAdManager(){
		_currentAdManager.CacheVideoAd();
	}

	protected override AdManagerBase FindManagerForSpecificProvider (AdProvider adProvider)
	{
		return AdsManager.Instance.ManagerForProviderAndSetKeys(adProvider, AdType);
	}

	/// <summary>
	/// Shows the video, records the display, then clears this ad's state.
	/// </summary>
	protected override void DisplayAdFromCurrentAdManager(){
		_currentAdManager.DisplayVideoAd();
		TrackAdDisplay();
		ClearAd();
	}

	protected override void RemoveAdThatIsShowing(){
		_currentAdManager.RemoveVideoAd(true);
	}

	protected override void RemoveIncorrectAd(AdManagerBase adManager)
	{
		adManager.RemoveVideoAd(true);
	}
}
