/*
 * Forwards ad lifecycle events from AdsManager to analytics. SubscribeToEvents attaches five
 * handlers, but only the will-cache and will-display handlers record anything, each sending the ad
 * format and the provider name. GetAdFormatKey turns the AdType into the analytics format value
 * that both of them send.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;


public class AdLogger {

    public AdLogger(){

    }

    /// <summary>
    /// Each call adds the handlers again, so calling it twice makes every event tracked twice.
    /// </summary>
    public void SubscribeToEvents(){
        AdsManager.Instance.AdWillCache += AdWillCacheEventHandler;
        AdsManager.Instance.AdDidCache += AdDidCacheEventHandler;
        AdsManager.Instance.AdFailedToCache += AdFailedToCacheEventHandler;
        AdsManager.Instance.AdWillDisplay += AdWillDisplayEventHandler;
        AdsManager.Instance.AdWillHide += AdWillHideEventHandler;
    }

    public void AdDidCacheEventHandler(AdType adType, string adProviderName){
    }


    public void AdFailedToCacheEventHandler(AdType adType, string adProviderName){
    }

    public void AdWillHideEventHandler(AdType adType, string adProviderName){
    }

    public void AdWillCacheEventHandler(AdType adType, string adProviderName){
        AnalyticsManager.Instance.TrackEvent( AnalyticsKey.RequestAd, AnalyticsKey.AdFormat, GetAdFormatKey(adType), AnalyticsKey.AdProvider, adProviderName);
    }

    public void AdWillDisplayEventHandler(AdType adType, string adProviderName){
        AnalyticsManager.Instance.TrackEvent( AnalyticsKey.DisplayAd, AnalyticsKey.AdFormat, GetAdFormatKey(adType), AnalyticsKey.AdProvider, adProviderName);
    }

    // Ad format for analytics
    private string GetAdFormatKey(AdType adType){
        // Any AdType other than Banner, Interstitial or Video yields null, which is sent as the
        // format value.
        switch (adType)
        {
            case AdType.Banner:
                return AnalyticsKey.AdFormatBanner;
            case AdType.Interstitial:
                return AnalyticsKey.AdFormatInterstitial;
            case AdType.Video:
                return AnalyticsKey.AdFormatVideo;
            default:
                return null;
        }
    }
}
