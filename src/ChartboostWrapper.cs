/*
 * Adapts ChartboostAndroid to the AdWrapper contract for interstitials only. StartAdSession
 * initialises the SDK and subscribes to the cache and cache-failure events of
 * ChartboostAndroidManager. Those handlers set HasCachedInterstitialAd and raise the base load or
 * fail events, and EndAdSession unsubscribes them. TryCacheInterstitialAd starts the session on
 * demand and requests a cache after a delay, returning the flag as it stood before the request.
 */
using UnityEngine;
using UnityEngine;

public class ChartboostWrapper : AdWrapper
{
    #region Singleton
    private static ChartboostWrapper _instance;
    private static object _syncRoot = new object();

    private const string _key = "YOUR_CHARTBOOST_APP_ID";
    private const string _signature = "YOUR_CHARTBOOST_APP_SIGNATURE";

    public static ChartboostWrapper Instance
    {
        get
        {
            if (_instance == null)
            { 
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new ChartboostWrapper();
                }
            }
            return _instance;
        }
    }
    #endregion

    #region AdWrapper Overrides
    public override void StartAdSession()
    {
        StartSession(_key, _signature);
        // Each call adds both handlers again, and a C# event invokes a handler once per
        // subscription, so each start must be paired with an EndAdSession.
        RegisterActions();
        base.StartAdSession();
    }

    public override void EndAdSession()
    {
        UnRegisterActions();
        base.EndAdSession();
    }

    public override void DisplayInterstitialAd()
    {
        ShowInterstitial();
        base.DisplayInterstitialAd();
    }

    protected override bool TryCacheInterstitialAd()
    {
        float delay = 0f;
        
        if (!HasStartedSession)
        {
            StartAdSession();
            // A session started here waits 0.5 seconds before caching; a session already running
            // uses no delay.
            delay = 0.5f;
        }
        
        if (!HasCachedInterstitialAd)
        {
            CoroutineProxy.Instance.DelayedLambda(delay, () =>
                                                  {
                CacheInterstitial();
            });
        }
        
        return HasCachedInterstitialAd;
    }

    protected override bool IsInterstitialAdAvailable()
    {
        return HasCachedInterstitial();
    }
    #endregion

    private void StartSession(string appId, string appSignature, bool shouldRequestInterstitialsInFirstSession = false)
    {
        ChartboostAndroid.init(appId, appSignature, shouldRequestInterstitialsInFirstSession);
        base.StartAdSession();
    }

    private void CacheInterstitial(string location = null)
    {
        ChartboostAndroid.cacheInterstitial(location);
    }

    private bool HasCachedInterstitial(string location = null)
    {
        // A true flag skips the SDK query, and only a false flag is refreshed from
        // ChartboostAndroid. Within this class, only the failure callback sets the flag back to
        // false.
        if (HasCachedInterstitialAd)
            return HasCachedInterstitialAd;

        bool hasInterstitialAdAvailable = false;

        hasInterstitialAdAvailable = ChartboostAndroid.hasCachedInterstitial(location);

        HasCachedInterstitialAd = hasInterstitialAdAvailable;
        return HasCachedInterstitialAd;
    }

    private void ShowInterstitial(string location = null)
    {
        ChartboostAndroid.showInterstitial(location);
    }
    #region Callbacks

    private void RegisterActions()
    {
        ChartboostAndroidManager.didCacheInterstitialEvent += DidCacheInterstitialEvent;
        ChartboostAndroidManager.didFailToCacheInterstitialEvent += DidFailToLoadInterstitialEvent;
    }

    private void UnRegisterActions()
    {
        ChartboostAndroidManager.didCacheInterstitialEvent -= DidCacheInterstitialEvent;
        ChartboostAndroidManager.didFailToCacheInterstitialEvent -= DidFailToLoadInterstitialEvent;
    }

    /// <summary>
    /// The location argument is ignored, and a cached interstitial at any location sets the single
    /// shared flag.
    /// </summary>
    private void DidCacheInterstitialEvent(string location)
    {
        HasCachedInterstitialAd = true;
        InterstitialAdDidLoad();
    }

    private void DidFailToLoadInterstitialEvent(string location)
    {
        HasCachedInterstitialAd = false;
        InterstitialAdFailed();
    }
    #endregion
}
