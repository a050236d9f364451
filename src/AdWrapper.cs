/*
 * Drives ad caching for one ad network. CacheBannerAd and CacheInterstitialAd first call a
 * subclass's Try hook. When that returns false, they pass a 5f delay and a callback to
 * CoroutineProxy, and the callback asks the matching IsAvailable hook. The private _isCaching
 * flags are shared between these paths and the four report methods, which clear the flag before
 * calling AdsManager. Subclasses may call the report methods from their own network events while
 * an attempt is pending.
 */
using UnityEngine;

/// <summary>
/// Base for per-network ad wrappers. Subclasses override the Try/IsAvailable hooks, and each cache
/// attempt reports exactly one load or failure to AdsManager.
/// </summary>
public class AdWrapper : AdManagerBase
{
    protected enum AdType
    {
        Banner,
        Interstitial    
    }
    
    /// <summary>
    /// Set by StartAdSession and cleared by EndAdSession; the base class never reads it, so
    /// subclasses decide what it gates.
    /// </summary>
    protected bool HasStartedSession ;
    protected bool HasCachedInterstitialAd = false;
    protected bool HasCachedBannerAd = false;
    
    /// <summary>
    /// True from the start of a cache call until the first report; both the delayed callback and
    /// the report methods check it, which drops any later report for the same attempt.
    /// </summary>
    private bool _isCachingBannerAd;
    private bool _isCachingInterstitialAd;
    
    public void CacheBannerAd()
    {
        _isCachingBannerAd = true;
        if (TryCacheBannerAd())
        {
            BannerAdDidLoad();
        }
        else
        {
            // The base TryCacheBannerAd and IsBannerAdAvailable both return false, so without
            // overrides every attempt ends here in BannerAdFailed.
            CoroutineProxy.Instance.DelayedLambda(5f, (() =>
            {
                // If a subclass already reported during the delay, the flag is false and this
                // callback does nothing.
                if(_isCachingBannerAd)
                {
                    if (IsBannerAdAvailable())
                        BannerAdDidLoad();
                    else
                        BannerAdFailed();
                }
            }));
        }
    }

    public void CacheInterstitialAd()
    {
        _isCachingInterstitialAd = true;
        if (TryCacheInterstitialAd())
        {
            InterstitialAdDidLoad();
        }
        else
        {
            CoroutineProxy.Instance.DelayedLambda(5f, (() =>
            {
                if (_isCachingInterstitialAd)
                {
                    if (IsInterstitialAdAvailable())
                        InterstitialAdDidLoad();
                    else
                        InterstitialAdFailed();                    
                }
            }));
        }
    }

    protected void BannerAdDidLoad()
    {
        if (_isCachingBannerAd)
        {
            _isCachingBannerAd = false;
            AdsManager.Instance.BannerAdDidLoad(this);            
        }
    }
    protected void BannerAdFailed()
    {
        if (_isCachingBannerAd)
        {
            // Clearing before the AdsManager call means a CacheBannerAd made from inside that call
            // keeps its own flag set instead of having it cleared afterwards.
            _isCachingBannerAd = false; 
            AdsManager.Instance.BannerAdFailedToLoad(this);
        }
    }
    protected void InterstitialAdDidLoad()
    {
        if (_isCachingInterstitialAd)
        {
            _isCachingInterstitialAd = false;
            AdsManager.Instance.InterstitialAdDidLoad(this);
        }
    }    
    protected void InterstitialAdFailed()
    {
        if (_isCachingInterstitialAd)
        {
            _isCachingInterstitialAd = false; 
            AdsManager.Instance.InterstitialAdFailedToLoad(this);
        }
    }
    

    public virtual void StartAdSession() {
        HasStartedSession = true;
    }
    public virtual void EndAdSession() {
        HasStartedSession = false;
    }
    
    public virtual void DisplayBannerAd() {
        // Stub for child classes
    }

    public virtual bool HideBannerAd()
    {
        // Stub for child classes
        return false;
    }
    
    public virtual void RemoveBannerAd() {
        // Stub for child classes
        HasCachedBannerAd = false;
    }
    public virtual void DisplayInterstitialAd() {
        // Stub for child classes
        HasCachedInterstitialAd = false;
    }
    public virtual void RemoveInterstitialAd(){
        // Stub for child classes
        HasCachedInterstitialAd = false;
    }

    
    protected virtual bool TryCacheBannerAd() {
        // Stub for child classes
        return false;
    }
    
    protected virtual bool TryCacheInterstitialAd() {
        // Stub for child classes
        return false;
    }
    
    protected virtual bool IsBannerAdAvailable() {
        // Stub for child classes
        return false;
    }

    protected virtual bool IsInterstitialAdAvailable() {
        // Stub for child classes
        return false;
    }
}
