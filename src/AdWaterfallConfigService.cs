/*
 * Keeps the live ad waterfalls for banner, interstitial and video ads in one AdWaterfallConfig,
 * reached through a lazily created shared Instance. Fetch downloads the config for one ad type and
 * parses it with MiniJSON. PopulateFromDictionary then hands the matching sub-object to
 * WaterfallParser and falls back to that type's default waterfall when the parsed one has no
 * tiers. SetWaterfall lets other code, such as RemoteConfigService, replace a waterfall directly.
 * TrackAdDisplay reports a shown ad's waterfall id and entry id to a tracking URL.
 */
using System;
using System.Collections.Generic;
using Melvenex;

public class AdWaterfallConfigService : BaseConfigService
{
    /// <summary>
    /// Top-level keys of the per-type config response; PopulateFromDictionary reads only the one
    /// that matches the requested AdType.
    /// </summary>
    private const string AdBannerWaterfallKey = "banner";
    private const string AdInterstitialWaterfallKey = "interstitial";
    private const string AdVideoWaterfallKey = "video";

    #region Singleton Design Pattern
    private static AdWaterfallConfigService _instance;
    /// <summary>
    /// Created in the constructor with default waterfalls, so Config is never null and readers see
    /// the defaults until a fetch or SetWaterfall replaces one.
    /// </summary>
    private AdWaterfallConfig _adConfig;
    private static object syncRoot = new Object();

    public AdWaterfallConfigService()
    {
        _adConfig = new AdWaterfallConfig();
    }

    public static AdWaterfallConfigService Instance
    {
        get
        {
            // The outer null check skips the lock once the instance exists. The inner check under
            // the lock stops two callers that both saw null from each building an instance.
            if (_instance == null)
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                        _instance = new AdWaterfallConfigService();
                }
            }

            return _instance;
        }
    }
    #endregion

    public AdWaterfallConfig Config
    {
        get { return _adConfig; }
    }

    /// <summary>
    /// The result reaches the caller only through completion, which the request callback invokes
    /// with Timeout, Fail or Success.
    /// </summary>
    public void Fetch(AdType adType, Action<ModelResponse> completion)
    {
        var url = Global.GetAdConfigURL(adType);
        var request = new URLGetRequest(url);
        request.Send(delegate(URLResponse response)
        {
            // Timeout is tested before error, so a timed-out response reports Timeout rather than
            // Fail.
            if (response.didTimeOut)
            {
                completion(ModelResponse.Timeout);
                return;
            }
            else if (response.error != null)
            {
                Assert.Fail("Ad Config Error: " + response.error);
                completion(ModelResponse.Fail);
                return;
            }
            else
            {
                var responseText = response.responseText;
                // Text that does not parse, or a JSON root that is not an object, fails softly.
                var responseDict = MiniJSON.Json.Deserialize(responseText) as Dictionary<string, object>;
                if (responseDict == null)
                {
                    completion(ModelResponse.Fail);
                    return;
                }
                // Success is reported whenever the root is an object, even if it lacks the
                // requested type's key and no waterfall changes.
                PopulateFromDictionary(adType, responseDict);
                completion(ModelResponse.Success);
                return;
            }
        });
    }

    /// <summary>
    /// Stores the waterfall as given, with no tier check or default fallback, unlike the fetch
    /// path; an AdType outside these three cases changes nothing.
    /// </summary>
    public void SetWaterfall(AdType adType, AdWaterfall adWaterfall)
    {
        switch(adType)
        {
            case AdType.Banner:
                _adConfig.BannerAdWaterfall = adWaterfall;
                break;
            case AdType.Interstitial:
                _adConfig.InterstitialAdWaterfall = adWaterfall;
                break;
            case AdType.Video:
                _adConfig.VideoAdWaterfall = adWaterfall;
                break;
        }
    }

    private void PopulateFromDictionary(AdType adType, Dictionary<string, object> response)
    {
        switch(adType)
        {
            case AdType.Banner:
                if (response.ContainsKey(AdBannerWaterfallKey))
                {
                    // A value that is not a JSON object becomes null here, and CreateWaterfall
                    // turns null into a waterfall with no tiers added.
                    var responseDict = response[AdBannerWaterfallKey] as Dictionary<string, object>;
                    SetBannerAdWaterfall(responseDict);
                }
                break;
            case AdType.Interstitial:
                if (response.ContainsKey(AdInterstitialWaterfallKey)) 
                {
                    var responseDict = response[AdInterstitialWaterfallKey] as Dictionary<string, object>;
                    SetInterstitialAdWaterfall(responseDict);
                }
                break;
            case AdType.Video:
                if (response.ContainsKey(AdVideoWaterfallKey))
                {
                    var responseDict = response[AdVideoWaterfallKey] as Dictionary<string, object>;
                    SetVideoAdWaterfall(responseDict);
                }
                break;
        }
    }

    /// <summary>
    /// Sends no request for a null waterfall or when GetProvider returns null. A request error only
    /// triggers Assert.Fail, and nothing is passed back to the caller.
    /// </summary>
    public void TrackAdDisplay(AdWaterfall waterfall)
    {
        if (waterfall != null)
        {
            var adProvider = waterfall.GetProvider();
            if (adProvider != null)
            {
                var url = Global.GetAdTrackingURL(waterfall.WFID, adProvider.wfeid);
                var request = new URLGetRequest(url);
                request.Send(delegate(URLResponse response)
                {
                    if (response.error != null)
                    {
                        Assert.Fail("Ad Tracking Error: " + response.error);
                    }
                });
            }
        }
    }

    #region Private Methods
    /// <summary>
    /// The parsed waterfall is assigned first and is swapped for the banner default only when
    /// HasTiers is false, so a response with missing or empty entries leaves the default in place.
    /// The interstitial and video methods below follow the same steps.
    /// </summary>
    private void SetBannerAdWaterfall(Dictionary<string, object> responseDict)
    {
        _adConfig.BannerAdWaterfall = WaterfallParser.CreateWaterfall(responseDict);
        if (!_adConfig.BannerAdWaterfall.HasTiers())
        {
            _adConfig.BannerAdWaterfall = AdWaterfall.DefaultBannerAdWaterfall();
        }
    }

    private void SetInterstitialAdWaterfall(Dictionary<string, object> responseDict)
    {
        _adConfig.InterstitialAdWaterfall = WaterfallParser.CreateWaterfall(responseDict);
        if (!_adConfig.InterstitialAdWaterfall.HasTiers())
        {
            _adConfig.InterstitialAdWaterfall = AdWaterfall.DefaultInterstitialAdWaterfall();
        }
    }

    private void SetVideoAdWaterfall(Dictionary<string, object> responseDict)
    {
        _adConfig.VideoAdWaterfall = WaterfallParser.CreateWaterfall(responseDict);
        if (!_adConfig.VideoAdWaterfall.HasTiers())
        {
            _adConfig.VideoAdWaterfall = AdWaterfall.DefaultVideoAdWaterfall();
        }
    }
    #endregion
}
