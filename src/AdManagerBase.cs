/*
 * Holds the shared state and request protocol for one ad network adapter, covering banner,
 * interstitial and video ads. AdsManager starts a request through a Cache method, which opens the
 * session on first use and sets the matching caching flag. Subclasses override the TryCache and
 * availability hooks and call the protected DidLoad, Failed and Dismissed methods from their own
 * callbacks, which pass the result on to AdsManager.Instance. Display and Remove methods flip the
 * cached and showing flags. A session runs Init and then RegisterEvents before any request, and
 * EndAdSession detaches the events again.
 */
using UnityEngine;

/// <summary>
/// Base for provider adapters. Caching is tried synchronously first, then checked once after
/// RequestTimeoutInSeconds (5 s). The _isCaching flags make sure only one success or failure report
/// reaches AdsManager per request.
/// </summary>
public abstract class AdManagerBase
{
    #region Variables 
    /// <summary>
    /// Fallback keys returned by the Key properties when SetKeyForProvider has not supplied a
    /// campaign key for that ad type.
    /// </summary>
    protected string _defaultAndroidBannerKey;
    protected string _defaultAndroidInterstitialKey;
    protected string _defaultAndroidVideoKey;

    protected string _defaultIOSBannerKey;
    protected string _defaultIOSInterstitialKey;
    protected string _defaultIOSVideoKey;

    /// <summary>
    /// Campaign keys set per ad type by SetKeyForProvider; null or empty means the defaults above
    /// are used.
    /// </summary>
    protected string _bannerKey;
    protected string _interstitialKey;
    protected string _videoKey;

    /// <summary>
    /// Guards StartAdSession so Init and RegisterEvents run once per session, until EndAdSession
    /// clears it.
    /// </summary>
    protected bool _hasStartedSession = false;
    /// <summary>
    /// Set by the DidLoad methods and cleared by Display and Remove; the base TryCache and
    /// availability hooks just return these, so without an override a request succeeds only when an
    /// ad is already marked cached.
    /// </summary>
    protected bool _hasCachedBannerAd = false;
    protected bool _hasCachedInterstitialAd = false;
    protected bool _hasCachedVideoAd = false;
    /// <summary>
    /// Set by the Display methods and checked by the Dismissed callbacks, so a dismissal is
    /// reported only for an ad that was actually shown.
    /// </summary>
    protected bool _isBannerAdShowing = false;
    protected bool _isInterstitialAdShowing = false;
    protected bool _isVideoAdShowing = false;

    /// <summary>
    /// Private, so only the Cache methods open a request and only the report methods close it.
    /// </summary>
    private bool _isCachingBannerAd = false;
    private bool _isCachingInterstitialAd = false;
    private bool _isCachingVideoAd = false;
    #endregion

    #region Helpers
    protected string BannerKey
    {
        get
        {
            // An empty or missing campaign key falls back to the default for the current platform, or
            // to the Android default where that platform has none.
            if (string.IsNullOrEmpty(_bannerKey))
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer && !string.IsNullOrEmpty(_defaultIOSBannerKey))
                {
                    return _defaultIOSBannerKey;
                }
                return _defaultAndroidBannerKey;
            }

            return _bannerKey;
        }
    }

    /// <summary>
    /// Unlike BannerKey, interstitial and video keys fall back to the Android default on every
    /// platform.
    /// </summary>
    protected string InterstitialKey
    {
        get
        {
            if (string.IsNullOrEmpty(_interstitialKey))
            {
                return _defaultAndroidInterstitialKey;
            }

            return _interstitialKey;
        }
    }

    protected string VideoKey
    {
        get
        {
            if (string.IsNullOrEmpty(_videoKey))
            {
                return _defaultAndroidVideoKey;
            }

            return _videoKey;
        }
    }

	/// <summary>
	/// Stores the campaign key for one ad type; any other AdType value is ignored, and passing null
	/// or empty brings back the default fallback.
	/// </summary>
	public void SetKeyForProvider(string key, AdType adType)
	{
        if (adType == AdType.Banner)
        {
            _bannerKey = key;
        }
        else if (adType == AdType.Interstitial)
        {
            _interstitialKey = key;
        }
        else if (adType == AdType.Video)
        {
            _videoKey = key;
        }
	}
	#endregion

	#region Events
    /// <summary>
    /// Example: if TryCacheBannerAd returns false, the lambda runs 5 seconds later; if the adapter
    /// already reported in between, the flag is false and the lambda does nothing, otherwise
    /// IsBannerAdAvailable picks success or failure.
    /// </summary>
    public void CacheBannerAd()
    {   
        // Starts the session first so Init and event registration happen before the adapter tries
        // to load.
        StartAdSession();
        // Must be set before TryCacheBannerAd, because BannerAdDidLoad drops the report unless a
        // request is open.
        _isCachingBannerAd = true;

        if(TryCacheBannerAd())
        {
            BannerAdDidLoad();
        }
        else
        {
            CoroutineProxy.Instance.DelayedLambda(AdsManager.RequestTimeoutInSeconds, () => 
            {
                if(_isCachingBannerAd)
                {
                    if(IsBannerAdAvailable())
                    {
                        BannerAdDidLoad();
                    }
                    else
                    {
                        BannerAdFailed();
                    }
                }                
            });
        }
    }

    /// <summary>
    /// Same request and timeout flow as CacheBannerAd, for interstitials.
    /// </summary>
    public void CacheInterstitialAd()
    {
        StartAdSession();
        _isCachingInterstitialAd = true;

        if(TryCacheInterstitialAd())
        {
            InterstitialAdDidLoad();
        }
        else
        {
            CoroutineProxy.Instance.DelayedLambda(AdsManager.RequestTimeoutInSeconds, () => 
            {
                if(_isCachingInterstitialAd)
                {
                    if(IsInterstitialAdAvailable())
                    {
                        InterstitialAdDidLoad();
                    }
                    else
                    {
                        InterstitialAdFailed();
                    }
                }                
            });
        }
    }

    /// <summary>
    /// Same request and timeout flow as CacheBannerAd, for videos.
    /// </summary>
    public void CacheVideoAd()
    {
        StartAdSession();
        _isCachingVideoAd = true;

        if(TryCacheVideoAd())
        {
            VideoAdDidLoad();
        }
        else
        {
            CoroutineProxy.Instance.DelayedLambda(AdsManager.RequestTimeoutInSeconds, () => 
            {
                if(_isCachingVideoAd)
                {
                    if(IsVideoAdAvailable())
                    {
                        VideoAdDidLoad();
                    }
                    else
                    {
                        VideoAdFailed();
                    }
                }                
            });
        }
    }

    /// <summary>
    /// Closes the open request before notifying AdsManager, so a later timeout check or a repeated
    /// adapter callback does nothing.
    /// </summary>
    protected void BannerAdDidLoad()
    {
        if(_isCachingBannerAd)
        {
            _hasCachedBannerAd = true;
            _isCachingBannerAd = false;
            
            AdsManager.Instance.BannerAdDidLoad(this);
        }
    }

    /// <summary>
    /// Unlike the other failure reports, this also fires while a banner is showing; CancelBannerAd
    /// removes it, which in the base clears both the cached and the showing flag, before AdsManager
    /// is told.
    /// </summary>
    protected void BannerAdFailed()
    {
        if(_isCachingBannerAd || _isBannerAdShowing)
        {
            CancelBannerAd();
            _isCachingBannerAd = false;
            
            AdsManager.Instance.BannerAdFailedToLoad(this);
        }
    }

    protected void InterstitialAdDidLoad()
    {
        if(_isCachingInterstitialAd)
        {
            _hasCachedInterstitialAd = true;
            _isCachingInterstitialAd = false;
            
            AdsManager.Instance.InterstitialAdDidLoad(this);
        }
    }

    protected void InterstitialAdFailed()
    {
        if(_isCachingInterstitialAd)
        {
            _hasCachedInterstitialAd = false;
            _isCachingInterstitialAd = false;
            
            AdsManager.Instance.InterstitialAdFailedToLoad(this);
        }
    }

    /// <summary>
    /// Forwards a dismissal once per display, since DisplayInterstitialAd set the showing flag.
    /// </summary>
    protected void InterstitialAdDismissed()
    {
        if(_isInterstitialAdShowing)
        {
            _isInterstitialAdShowing = false;
            
            AdsManager.Instance.InterstitialAdDismissed();
        }
    }

    protected void VideoAdDidLoad()
    {
        if(_isCachingVideoAd)
        {
            _hasCachedVideoAd = true;
            _isCachingVideoAd = false;
            
            AdsManager.Instance.VideoAdDidLoad(this);
        }
    }

    protected void VideoAdFailed()
    {
        if(_isCachingVideoAd)
        {
            _hasCachedVideoAd = false;
            _isCachingVideoAd = false;
            
            AdsManager.Instance.VideoAdFailedToLoad(this);
        }
    }

    /// <summary>
    /// The argument is passed to AdsManager.CompletedWatchingVideoAd, which uses it to choose
    /// between the finished and not-finished events.
    /// </summary>
    protected void VideoAdDismissed(bool finishedWithoutExitingEarly)
    {
        if(_isVideoAdShowing)
        {
            _isVideoAdShowing = false;
            
            AdsManager.Instance.CompletedWatchingVideoAd(finishedWithoutExitingEarly);
        }
    }

    private void CancelBannerAd()
    {
        RemoveBannerAd();
    }

    #endregion

    #region Ad Methods

    #region Base

    /// <summary>
    /// Hook run once per session from StartAdSession, before RegisterEvents.
    /// </summary>
    public virtual void Init()
    {

    }

    /// <summary>
    /// Returns at once if a session is running; otherwise it runs Init and RegisterEvents and then
    /// clears all showing flags, so a fresh session starts with nothing marked visible.
    /// </summary>
    public void StartAdSession()
    {
        if(_hasStartedSession)
        {
            return;
        }

        Init();

        RegisterEvents();
        _hasStartedSession = true;
        _isBannerAdShowing = false;
        _isInterstitialAdShowing = false;
        _isVideoAdShowing = false;
    }

    /// <summary>
    /// Leaves the cached and showing flags as they are; the next StartAdSession runs Init and
    /// RegisterEvents again.
    /// </summary>
    public virtual void EndAdSession()
    {
        UnRegisterEvents();
        _hasStartedSession = false;
    }

    #endregion

    #region Banner Ad
    public virtual void DisplayBannerAd()
    {
        _isBannerAdShowing = true;
    }

    /// <summary>
    /// If the adapter cannot hide the banner in place (the base hook returns false), the banner is
    /// removed and a new one is requested at once.
    /// </summary>
    public void HideBannerAd()
    {
        if(TryToHideBannerAd())
        {
            _isBannerAdShowing = false;

        }
        else
        {
            RemoveBannerAd();
            CacheBannerAd();
        }
    }

    protected virtual bool TryToHideBannerAd()
    {
        return false;
    }

    /// <summary>
    /// Clearing the cached flag makes the base TryCacheBannerAd and IsBannerAdAvailable return
    /// false until a new load is reported.
    /// </summary>
    public virtual void RemoveBannerAd()
    {
        _isBannerAdShowing = false;
        _hasCachedBannerAd = false;
    }

    protected virtual bool TryCacheBannerAd()
    {
        return _hasCachedBannerAd;
    }
    
    protected virtual bool IsBannerAdAvailable()
    {
        return _hasCachedBannerAd;
    }
    #endregion

    #region Interstitial Ad

    /// <summary>
    /// Showing uses up the cached ad, so another Cache call is needed before the next display.
    /// </summary>
    public virtual void DisplayInterstitialAd()
    {
        _hasCachedInterstitialAd = false;
        _isInterstitialAdShowing = true;
    }

    public virtual void RemoveInterstitialAd()
    {
        _hasCachedInterstitialAd = false;
        _isInterstitialAdShowing = false;
    }

    protected virtual bool TryCacheInterstitialAd()
    {
        return _hasCachedInterstitialAd;
    }

    protected virtual bool IsInterstitialAdAvailable()
    {
        return _hasCachedInterstitialAd;
    }
    #endregion

    #region Video Ad
    public virtual void DisplayVideoAd()
    {
        _hasCachedVideoAd = false;
        _isVideoAdShowing = true;
    }

    /// <summary>
    /// The base ignores completedWatchingAd and only clears both flags; it sends no dismissal
    /// report.
    /// </summary>
    public virtual void RemoveVideoAd(bool completedWatchingAd = true)
    {
        _hasCachedVideoAd = false;
        _isVideoAdShowing = false;
    }

    protected virtual bool TryCacheVideoAd()
    {
        return _hasCachedVideoAd;
    }
    
    protected virtual bool IsVideoAdAvailable()
    {
        return _hasCachedVideoAd;
    }
    #endregion
    #endregion

    #region Events Related

    /// <summary>
    /// Hooks where subclasses attach and detach their network callbacks, called from StartAdSession
    /// and EndAdSession.
    /// </summary>
    protected virtual void RegisterEvents()
    {

    }

    protected virtual void UnRegisterEvents()
    {
        
    }

	#endregion

}
