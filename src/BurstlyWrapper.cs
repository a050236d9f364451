/*
 * Puts the BurstlyAds calls behind the AdWrapper contract for one banner placement and one
 * interstitial placement, each known by its placement name. StartAdSession registers the callback
 * object and creates both placements. The TryCache methods start the session on demand and request
 * ads after a short delay. AdDidReceive and AdDidFail match the placement name, set the HasCached
 * flags and raise the base load and fail events. Removing an ad destroys its placement and creates
 * a new one 0.3 seconds later.
 */
using Burstly.MiniJSON;
using UnityEngine;

public class BurstlyWrapper : AdWrapper
{
    private const string _appID = "YOUR_BURSTLY_APP_ID";
    private const string _bannerZoneID = "YOUR_BANNER_ZONE_ID";
    private const string _interstitialZoneID = "YOUR_INTERSTITIAL_ZONE_ID";
    public const string BannerAdPlacement = "Domino! Banner";
    public const string InterstitialAdPlacement = "Domino! Interstitial";
    private const string CallbackGameObjectName = "BurstlyEventListener";

    #region Singleton
    private static BurstlyWrapper _instance;
    private static object _syncRoot = new object();

    /// <summary>
    /// Lazy singleton with double-checked locking: the second null test inside the lock stops two
    /// threads from each creating an instance.
    /// </summary>
    public static BurstlyWrapper Instance
    {
        get
        {
            if (_instance == null)
            { 
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new BurstlyWrapper();
                }
            }
            return _instance;
        }
    }
    #endregion

    #region Public Methods

    #region AdWrapper Overrides
    public override void StartAdSession()
    {
        // The callback object name is set before either placement is created.
        SetCallbackGameObjectName(CallbackGameObjectName);

        CreateBannerPlacement();
        CreateInterstitialPlacement();
        base.StartAdSession();
    }

    public override void DisplayBannerAd()
    {
        AddBannerToView();
    }

    public override bool HideBannerAd()
    {
        RemoveBannerFromView();
        return true;
    }

    public override void RemoveBannerAd()
    {
        DestroyAdPlacement(BannerAdPlacement);
        // Recreates the placement after 0.3 seconds, so later banner requests have a placement to
        // use.
        CoroutineProxy.Instance.DelayedLambda(0.3f, () =>
            {
                CreateBannerPlacement();
            });
        
        base.RemoveBannerAd();
    }

    protected override bool TryCacheBannerAd()
    {
        // When the session has to be started here, the request waits 0.5 seconds; otherwise the
        // delay is zero. The return value is the flag as it stood before this request, so a first
        // call returns false and AdDidReceive sets the flag later.
        float delay = 0f;

        if (!HasStartedSession)
        {
            StartAdSession();
            delay = 0.5f;
        }

        if (!HasCachedBannerAd)
        {
            CoroutineProxy.Instance.DelayedLambda(delay, () =>
            {
                // The banner is fetched by showing it and then taking it out of view at once,
                // which leaves it hidden until DisplayBannerAd adds it back.
                CacheBanner();
                HideBannerAd();
            });
        }
        return HasCachedBannerAd;
    }

    protected override bool IsBannerAdAvailable()
    {
        return HasCachedBannerAd;
    }

    public override void DisplayInterstitialAd()
    {
        DisplayInterstitial();
    }

    public override void RemoveInterstitialAd()
    {
        DestroyAdPlacement(InterstitialAdPlacement);
        CoroutineProxy.Instance.DelayedLambda(0.3f, () =>
        {
            CreateInterstitialPlacement();
        });

        
        base.RemoveInterstitialAd();
    }

    protected override bool TryCacheInterstitialAd()
    {
        float delay = 0f;

        if (!HasStartedSession)
        {
            StartAdSession();
            delay = 0.5f;
        }

        if (!HasCachedInterstitialAd)
        {
            CoroutineProxy.Instance.DelayedLambda(delay, () =>
                {
                    CacheInterstital();
                });
        }

        return HasCachedInterstitialAd;
    }

    protected override bool IsInterstitialAdAvailable()
    {
        return IsInterstitalAdCached();
    }
    #endregion
    
    public void CreateBannerPlacement()
    {
        // Centres a 320-point banner and puts its 50-point height at the far edge of the screen
        // height. With a 1536 by 2048 pixel screen, PixelsToPointsRatio 0.5 and
        // PointsToPixelsRatio 2, x = (768 - 320) / 2 * 2 = 448 and y = (1024 - 50) * 2 = 1948
        // pixels.
        float x = (Screen.width*PointsConverter.PixelsToPointsRatio-320)/2*PointsConverter.PointsToPixelsRatio;
        float y = (Screen.height*PointsConverter.PixelsToPointsRatio-50)*PointsConverter.PointsToPixelsRatio;
        BurstlyAds.createBannerPlacement(BannerAdPlacement, _appID, _bannerZoneID, x, y);
    }
    #endregion

    #region Private methods
    private void CacheBanner()
    {
        BurstlyAds.showAd(BannerAdPlacement);
    }

    private void AddBannerToView()
    {
        BurstlyAds.addBannerToView(BannerAdPlacement);
    }

    private void RemoveBannerFromView()
    {
        BurstlyAds.removeBannerFromView(BannerAdPlacement);
    }

    public void CreateInterstitialPlacement()
    {
        BurstlyAds.createInterstitialPlacement(InterstitialAdPlacement, _appID, _interstitialZoneID);
    }

    private void CacheInterstital()
    {
        BurstlyAds.cacheAd(InterstitialAdPlacement);
    }

    private bool IsInterstitalAdCached()
    {
        // Asks the SDK on every call and stores the answer, so the flag follows the SDK's current
        // state even after a callback has set it.
        HasCachedInterstitialAd = BurstlyAds.isAdCached(InterstitialAdPlacement);
        return HasCachedInterstitialAd;
    }

    private void DisplayInterstitial()
    {
        BurstlyAds.showAd(InterstitialAdPlacement);
    }

    private void DestroyAdPlacement(string placementName)
    {
        BurstlyAds.destroyAdPlacement(placementName);
    }

    private void SetCallbackGameObjectName(string name)
    {
        BurstlyAds.setCallbackGameObjectName(name);
    }
    #endregion


    #region Callbacks
    public void AdDidReceive(string burstlyAdPlacement)
    {
        // The two tests are independent, and a placement name that matches neither constant is
        // ignored.
        if (burstlyAdPlacement == BannerAdPlacement)
        {
            HasCachedBannerAd = true;
            BannerAdDidLoad();
        }
        
        if (burstlyAdPlacement == InterstitialAdPlacement)
        {
            HasCachedInterstitialAd = true;
            InterstitialAdDidLoad();
        }
    }

    public void AdDidFail(string burstlyAdPlacement)
    {
        if (burstlyAdPlacement == BannerAdPlacement)
        {
            HasCachedBannerAd = false;
            BannerAdFailed();
        }
        
        if (burstlyAdPlacement == InterstitialAdPlacement)
        {
            HasCachedInterstitialAd = false;
            InterstitialAdFailed();
        }
    }
    #endregion
}
