/*
 * Coordinates banner, interstitial and video ads for the game through a lazily created singleton.
 * It owns one BannerAd, InterstitialAd and VideoAd wrapper and decides when each is cached, shown
 * or hidden, using remote config flags, the ad-free state and the game state. It also turns load
 * and failure reports from AdManagerBase adapters into public events. Init must run first because
 * it creates the wrappers; RegisterEvents links their events later, and RemoveAllAds undoes that
 * when ads are turned off. Banner refresh is tracked by an impression count and a first-display
 * time, and interstitial pacing keeps a per-mode flag in ObscuredPrefs.
 */
using UnityEngine;
using System;
using Prime31;
using CodeStage.AntiCheat.ObscuredTypes;

public class AdsManager
{

  	private static AdsManager _instance;
    /// <summary>
    /// Seconds each adapter waits after a request before checking once more whether the ad loaded.
    /// </summary>
    public const int RequestTimeoutInSeconds = 5;

    /// <summary>
    /// Provider key strings compared with AdProvider.key in ManagerForProviderAndSetKeys.
    /// </summary>
    public const string MoPubProviderKey = "mopub";
    public const string AdMobProviderKey = "admob";
    public const string FlurryProviderKey = "flurry";
	public const string AppLovinProviderKey = "applovin";
	public const string StartAppProviderKey = "startapp";
	public const string LifeStreetProviderKey = "lifestreet";
	public const string HouseAdProviderKey = "housead";
	public const string AbnerProviderKey = "abner";

    /// <summary>
    /// Fixed banner height returned by CurrentBannerAdHeight.
    /// </summary>
    const float BannerAdHeight = 50f;

    /// <summary>
    /// Starts as null, so the first assignment always runs the setter's side effects even when the
    /// value is false; the getter reads null as false.
    /// </summary>
    private bool? _isAdFree = null;

    /// <summary>
    /// Passed to DidNotFinishWatchingVideoAd listeners and reset to false after an unfinished
    /// video.
    /// </summary>
    public bool IsPurchasingAdFree = false;

    /// <summary>
    /// While true, DisplayBannerAd returns without showing or counting anything.
    /// </summary>
    bool _isHidingBannerAdBecauseShowingHouseInterstitialAd = false;
    /// <summary>
    /// Until this is set to true, the ShouldShowBannerAd setter ignores every change.
    /// </summary>
    bool _isRemoteConfigFinishedLoading = false;

    BannerAd _bannerAd;
    InterstitialAd _interstitialAd;
    VideoAd _videoAd;

    RemoteConfigService _remoteConfigService;

    /// <summary>
    /// Number of DisplayBannerAd calls since the last load, and the time of the first of them; both
    /// feed IsCurrentBannerAdStale and are reset in BannerAdDidLoad.
    /// </summary>
    int _currentBannerImpressionCount;
    DateTime? _currentBannerLastRefreshTime = null;

    #region Public Events

	/// <summary>
	/// The argument is ShouldEnableInterstitialAdBlocker, which is false on web and true elsewhere.
	/// </summary>
	public event Action<bool> WillShowInterstitialAdWithOrWithoutAdBlocker;
    public event Action FinishedShowingInterstitialAd;
    /// <summary>
    /// Static, unlike the other events, so listeners can subscribe without going through Instance.
    /// </summary>
    public static event Action FinishedWatchingVideoAd;
	public static event Action<bool> DidNotFinishWatchingVideoAd;

    public event Action<AdType, string> AdWillCache;
    public event Action<AdType, string> AdDidCache;
    public event Action<AdType, string> AdFailedToCache;

    public event Action<AdType, string> AdWillDisplay;

    public event Action<AdType, string> AdWillHide;

    public event Action IsBannerAdShowingChanged;
    #endregion

    #region Public Properties
    public static AdsManager Instance
    {
        get
        {
            // Double-check locking for performance
            if (_instance == null)
            {
                lock (_syncRoot)
                {
                    // Double-check locking for thread safety
                    if (_instance == null)
                    {
                        _instance = new AdsManager();
                    }
                }
            }
            return _instance;
        }
    }
	
    /// <summary>
    /// Maps a provider key to its adapter singleton and stores the provider's campaign as that
    /// adapter's key for adType. Returns null for a null provider or an unmatched key, and then no
    /// key is set. The checks are not chained with else, but the key strings all differ, so at most
    /// one matches.
    /// </summary>
    public AdManagerBase ManagerForProviderAndSetKeys(AdProvider provider, AdType adType)
    {
        if(provider == null)
        {
            return null;
        }

        AdManagerBase manager = null;

        if (provider.key == FlurryProviderKey)
        {
            manager = FlurryAdManager.Instance;
        }

        if (provider.key == MoPubProviderKey)
        {
            manager = MoPubAdManager.Instance;
        }

        if (provider.key == AdMobProviderKey)
        {
            manager = AdMobAdManager.Instance;
        }

		if (provider.key == AppLovinProviderKey)
		{
			manager = AppLovinAdManager.Instance;
		}

        if (provider.key == HouseAdProviderKey)
        {
            manager = HouseAdAdManager.Instance;
        }

        if (provider.key == StartAppProviderKey)
        {
            manager = StartAppAdManager.Instance;
        }

        if (provider.key == LifeStreetProviderKey)
        {
            manager = LifeStreetAdManager.Instance;
        }

        if(manager != null)
        {
            manager.SetKeyForProvider(provider.campaign, adType);
        }

        return manager;
    }

	/// <summary>
	/// Lock used by the lazy creation in Instance.
	/// </summary>
	private static readonly object _syncRoot = new object();
    
    /// <summary>
    /// Setting the current value again does nothing. Setting true removes every ad and detaches
    /// events; setting false reattaches events and, outside a game with banners enabled remotely,
    /// asks for a banner.
    /// </summary>
    public bool IsAdFree
    {
		get
		{
			return _isAdFree ?? false; 
		}
        set
        {
			if(_isAdFree == value && _isAdFree != null)
			{
				return;
			}
		
            _isAdFree = value;
			if(value)
			{
				// removes anything visible related to Ads such as banners and interstitials among others
				RemoveAllAds();
			}
			else
			{
				// ad free was toggled as false.
				// register all Ad events again
				RegisterEvents();

				// ShouldShowBannerAd still ignores this request until remote config has finished
				// loading.
				if(!RootView.Instance.isInGame && _remoteConfigService.Config.BannerAdsEnabled)
				{
					ShouldShowBannerAd = true;
				}
			}
        }
    }
	
	/// <summary>
	/// Always false while ad free, whatever remote config says.
	/// </summary>
	public bool AreNativeAdsEnabled
	{
        get { return !IsAdFree && _remoteConfigService.Config.NativeAdsEnabled; }
    }

    /// <summary>
    /// Turning this on hides the banner; turning it off shows or caches one, but only if a banner
    /// is still wanted.
    /// </summary>
    public bool IsHidingBannerAdBecauseShowingHouseInterstitialAd
    {
        get
        {
            return _isHidingBannerAdBecauseShowingHouseInterstitialAd;
        }
        set
        {
            if(value == _isHidingBannerAdBecauseShowingHouseInterstitialAd)
            {
                return;
            }

            _isHidingBannerAdBecauseShowingHouseInterstitialAd = value;

            if(value)
            {
                HideBannerAd();
            }
            else if(_shouldShowBannerAd)
            {
                DisplayOrCacheBannerAdIfPossible();
            }
        }
    }

    /// <summary>
    /// Write-only; it gates the ShouldShowBannerAd setter.
    /// </summary>
    public bool IsRemoteConfigFinishedLoading
    {
        set
        {
            _isRemoteConfigFinishedLoading = value;
        }
    }

    #endregion

    /// <summary>
    /// Only captures the remote config service; the ad wrappers are created later by Init.
    /// </summary>
    public AdsManager()
    {
        _remoteConfigService = RemoteConfigService.Instance;
    }

    /// <summary>
    /// Starts the house-ad adapter session, subscribes to ad-free changes and then creates the
    /// wrappers. Wrapper events are linked only when IsAdFree is set to false, which the null start
    /// value allows on the first assignment.
    /// </summary>
    public void Init()
    {
        HouseAdAdManager.Instance.StartAdSession();

        NotificationCenter.Instance.AddListener(AdFreeChanged, NotificationType.AdFreeChanged);

        InstantiateAdReferences();
    }

    private void InstantiateAdReferences()
    {
        _bannerAd = new BannerAd();
        _interstitialAd = new InterstitialAd();
        _videoAd = new VideoAd();
    }

    /// <summary>
    /// The equality check in the IsAdFree setter keeps repeated false values from subscribing these
    /// handlers twice.
    /// </summary>
    private void RegisterEvents()
    {
        _bannerAd.AdShowingDidChange += BannerAdShowingDidChangeEventHandler;
        _bannerAd.AdWillCache += AdWillCacheBannerAdFromProviderEventHandler;
        _bannerAd.AdDidCache += AdDidCacheBannerAdEventHandler;

        _interstitialAd.AdShowingDidChange += InterstitialAdShowingDidChangeEventHandler;
        _interstitialAd.AdWillCache += AdWillCacheInterstitialAdFromProviderEventHandler;
		_interstitialAd.AdDidCache += AdDidCacheInterstitialAdEventHandler;

        _videoAd.AdShowingDidChange += VideoAdShowingDidChangeEventHandler;
        _videoAd.AdWillCache += AdWillCacheVideoAdFromProviderEventHandler;
        _videoAd.AdDidCache += AdDidCacheVideoAdEventHandler;

		GameController.Instance.AnimationQueueHasCompleted += AnimationQueueHasCompletedEventHandler;
    }

    #region Event Handlers

    /// <summary>
    /// Copies the session's ad-free value; the IsAdFree setter does the actual work.
    /// </summary>
    public void AdFreeChanged(Notification note)
    {
        IsAdFree = Session.Instance.IsAdFree;
    }

	private void AdWillCacheBannerAdFromProviderEventHandler()
	{
		if(AdWillCache != null)
		{
			AdWillCache(AdType.Banner, _bannerAd.AdProviderName);
		}
	}

	/// <summary>
	/// Last banner visibility reported by the wrapper; the handler below raises
	/// IsBannerAdShowingChanged only when the new value differs.
	/// </summary>
	bool _isBannerAdShowing = false;

    private void BannerAdShowingDidChangeEventHandler(bool isShowing)
    {
        if(_isBannerAdShowing == isShowing)
        {
            return;
        }

        _isBannerAdShowing = isShowing;

        if(IsBannerAdShowingChanged != null)
        {
            IsBannerAdShowingChanged();
        }
    }

    /// <summary>
    /// A newly cached banner is shown at once only if one is still wanted.
    /// </summary>
    private void AdDidCacheBannerAdEventHandler()
    {
        if(_shouldShowBannerAd)
        {
            DisplayBannerAd();
        }
    }

    /// <summary>
    /// When an ad starts showing, this clears the saved pending-interstitial flag for the current
    /// mode and withdraws permission until SetShowInterstitial(true) grants it again. A house-ad
    /// interstitial hides the banner for either value of isShowing.
    /// </summary>
    private void InterstitialAdShowingDidChangeEventHandler(bool isShowing)
    {
        if(isShowing)
        {
			NeedToShowPreviousInterstitialAd = false;
			_isAllowedToShowInterstitialAd = false;

			if(WillShowInterstitialAdWithOrWithoutAdBlocker != null)
			{
				WillShowInterstitialAdWithOrWithoutAdBlocker(ShouldEnableInterstitialAdBlocker());
			}
        }

        if(_interstitialAd.IsCurrentlyHouseAd)
        {
            IsHidingBannerAdBecauseShowingHouseInterstitialAd = true;
        }
    }

	private bool ShouldEnableInterstitialAdBlocker()
	{
        if(Global.Platform == Platform.Web)
        {
            return false;
        }

        return true;
    }
	
	private void AdWillCacheInterstitialAdFromProviderEventHandler()
	{
		if(AdWillCache != null)
		{
			AdWillCache(AdType.Interstitial, _interstitialAd.AdProviderName);
		}
	}

    private void AdDidCacheInterstitialAdEventHandler()
    {

    }
    
    /// <summary>
    /// Only a house-ad video affects the banner; isShowing is not used.
    /// </summary>
    private void VideoAdShowingDidChangeEventHandler(bool isShowing)
    {
        if(_videoAd.IsCurrentlyHouseAd)
        {
            IsHidingBannerAdBecauseShowingHouseInterstitialAd = true;
        }
    }

    private void AdWillCacheVideoAdFromProviderEventHandler()
    {
        if(AdWillCache != null)
        {
            AdWillCache(AdType.Video, _videoAd.AdProviderName);
        }
    }

    /// <summary>
    /// Shows the cached video only while one has been requested through ShowVideoAd, hiding the
    /// Successometer first.
    /// </summary>
    private void AdDidCacheVideoAdEventHandler()
    {
        if(_showVideoAd)
        {
            Successometer.Instance.Hide(0f);

            DisplayVideoAd();
        }
    }

    /// <summary>
    /// Interstitials are shown here, after the game's animation queue finishes, and only if the
    /// user is not ad free, interstitials are enabled remotely, the game state allows it and
    /// SetShowInterstitial(true) has granted permission.
    /// </summary>
    private void AnimationQueueHasCompletedEventHandler()
	{
        if (!IsAdFree && _remoteConfigService.Config.InterstitialAdsEnabled && CanShowInterstitialAdInGame() && _isAllowedToShowInterstitialAd)
        {
            DisplayInterstitialAd();
        }
    }

    /// <summary>
    /// Example: in a casual game this is true on the opponent's turn; in a non-casual game only
    /// against the AI; outside a game or after game over it is false.
    /// </summary>
    private bool CanShowInterstitialAdInGame()
    {
        if (RootView.Instance.isInGame)
        {
            if (GameController.Instance.game.IsOver)
            {
                return false;
            }

            if (GameController.Instance.IsCasual)
            {
                return IsBadGuysTurnInGame();
            }
            else
            {
                return GameController.Instance.IsAI;
            }
        }

        return false;
    }

    /// <summary>
    /// True when it is not the local player's turn in the current multiplayer match.
    /// </summary>
    private bool IsBadGuysTurnInGame()
    {
        var match = GameController.Instance.Match as MultiplayerMatch;

        return !match.isLocalParticipantsTurn;
    }
    #endregion

    #region Clean Up

    /// <summary>
    /// Ads are removed while adapter sessions and wrapper events are still linked, then sessions
    /// end and events detach. The visibility handler is called directly so IsBannerAdShowingChanged
    /// still fires after the wrapper events are gone. The banner request is cleared through the
    /// field, which skips the setter's hide and config gate.
    /// </summary>
    public void RemoveAllAds()
    {
        RemoveCurrentAds();
        EndAllAdSessions();
        UnregisterEvents();

        BannerAdShowingDidChangeEventHandler(false);
        _shouldShowBannerAd = false;
    }

    private void RemoveCurrentAds()
	{
		_bannerAd.RemoveAd();
        _interstitialAd.RemoveAd();
        _videoAd.RemoveAd();
	}

    /// <summary>
    /// Ends these four adapter sessions, including the house-ad session started in Init.
    /// </summary>
    private void EndAllAdSessions()
    {
        MoPubAdManager.Instance.EndAdSession();
        AdMobAdManager.Instance.EndAdSession();
        AppLovinAdManager.Instance.EndAdSession();
        HouseAdAdManager.Instance.EndAdSession();
    }

    private void UnregisterEvents()
    {
        _bannerAd.AdShowingDidChange -= BannerAdShowingDidChangeEventHandler;
        _bannerAd.AdWillCache -= AdWillCacheBannerAdFromProviderEventHandler;
        _bannerAd.AdDidCache -= AdDidCacheBannerAdEventHandler;

        _interstitialAd.AdShowingDidChange -= InterstitialAdShowingDidChangeEventHandler;
        _interstitialAd.AdWillCache -= AdWillCacheInterstitialAdFromProviderEventHandler;
        _interstitialAd.AdDidCache -= AdDidCacheInterstitialAdEventHandler;
        
        _videoAd.AdShowingDidChange -= VideoAdShowingDidChangeEventHandler;
        _videoAd.AdWillCache -= AdWillCacheVideoAdFromProviderEventHandler;
        _videoAd.AdDidCache -= AdDidCacheVideoAdEventHandler;

        GameController.Instance.AnimationQueueHasCompleted -= AnimationQueueHasCompletedEventHandler;
    }

    #endregion

    #region Video Ads

    /// <summary>
    /// Acts only for a video requested through ShowVideoAd and clears that request first, so a
    /// second report is ignored.
    /// </summary>
    public void CompletedWatchingVideoAd(bool completed)
    {
        if (_showVideoAd)
        {
            _showVideoAd = false;

            if (completed)
            {
                HandleVideoAdDismissal();
            }
            else
            {
                HandleNotFinishingVideoAd();
            }
        }
    }

    void HandleVideoAdDismissal()
    {
        if (FinishedWatchingVideoAd != null)
        {
            FinishedWatchingVideoAd();
        }
    }

    /// <summary>
    /// Listeners receive the purchase flag before it is cleared.
    /// </summary>
    void HandleNotFinishingVideoAd()
    {
        if (DidNotFinishWatchingVideoAd != null)
        {
            DidNotFinishWatchingVideoAd(IsPurchasingAdFree);
        }

        if (IsPurchasingAdFree)
        {
            // To make sure if we buy ads and submit set back to false
            IsPurchasingAdFree = false;
        }
    }

    #endregion

    #region Banner Ad

    public static float CurrentBannerAdHeight
    {
        get
        {
            return BannerAdHeight;
        }
    }

    public bool IsBannerAdShowing
    {
        get
        {
            return _isBannerAdShowing;
        }
    }

	/// <summary>
	/// Ad free, banners disabled remotely, or the web platform force the request to false instead
	/// of ignoring it, so a visible banner gets hidden.
	/// </summary>
	public void SetShowBannerAd(bool show)
	{
		if (IsAdFree || !_remoteConfigService.Config.BannerAdsEnabled || Global.Platform == Platform.Web)
		{
			ShouldShowBannerAd = false;
			return;
		}
		
		ShouldShowBannerAd = show;
	}

    bool _shouldShowBannerAd = false;

    /// <summary>
    /// Ignored completely before remote config finishes loading; after that only a real change
    /// acts. Example: setting true twice shows once, because the second call returns early.
    /// </summary>
    private bool ShouldShowBannerAd
    {
        get
        {
            return _shouldShowBannerAd;
        }
        set
        {
            if(!_isRemoteConfigFinishedLoading)
            {
                return;
            }

            if(_shouldShowBannerAd == value)
            {
                return;
            }

            _shouldShowBannerAd = value;

            if(_shouldShowBannerAd)
            {
                DisplayOrCacheBannerAdIfPossible();
            }
            else
            {
                HideBannerAd();
            }
        }
    }

    /// <summary>
    /// A cached banner is shown unless it is stale, in which case it is replaced by a new request;
    /// with nothing cached, a request starts only if none is already in progress.
    /// </summary>
    private void DisplayOrCacheBannerAdIfPossible()
    {
        if(_bannerAd.IsAdCached)
        {
            if(IsCurrentBannerAdStale())
            {
                ResetBannerAdProvider();
            }
            else
            {
                DisplayBannerAd();
            }
        }
        else if(!_bannerAd.IsCachingAd)
        {
            CacheBannerAd();
        }
    }

    /// <summary>
    /// Stale after 3 displays or 60 seconds since the first display of this load. Example: first
    /// display at t=0 and a check at t=70 s gives 70 ≥ 60, so the banner is stale even with only 2
    /// impressions. With no display yet, only the count matters.
    /// </summary>
    private bool IsCurrentBannerAdStale()
    {
        if(_currentBannerImpressionCount >= 3)
        {
            return true;
        }

        if (_currentBannerLastRefreshTime == null)
        {
            return false;
        }

        var timespan = DateTime.Now - _currentBannerLastRefreshTime.Value;

        if(timespan.TotalSeconds >= 60)
        {
            return true;
        }

        return false;
    }

    void CacheBannerAd()
    {        
        _bannerAd.CacheAd();
    }

    /// <summary>
    /// The first impression after a load starts the 60-second staleness clock, and every call that
    /// gets past the house-ad check counts one impression.
    /// </summary>
    void DisplayBannerAd()
    {
        if(IsHidingBannerAdBecauseShowingHouseInterstitialAd)
        {
            return;
        }

        if(_currentBannerImpressionCount == 0)
        {
            _currentBannerLastRefreshTime = DateTime.Now;
        }
        _currentBannerImpressionCount++;

        if(AdWillDisplay != null)
        {
            AdWillDisplay(AdType.Banner, _bannerAd.AdProviderName);
        }

        _bannerAd.DisplayAd();
    }

    void HideBannerAd()
    {
        if(AdWillHide != null)
        {
            AdWillHide(AdType.Banner, _bannerAd.AdProviderName);
        }

        _bannerAd.HideAd();
    }

    public void RemoveBannerAd()
    {
        _bannerAd.RemoveAd();
    }

    public void ResetBannerAdProvider()
    {
        if (ShouldExitBecauseAdFree())
        {
            return;
        }

        // do not CHECK FOR HAS CACHED PROVIDER! INSANITY WILL SET IN IF YOU DO!
        if (_bannerAd != null)
        {
            _bannerAd.RemoveAd();
            _bannerAd.CacheAd();
        }
    }

    public void ResetBannerAdToTheSameProvider()
    {
        _bannerAd.ResetBannerAdToTheSameProviderForFlurry();
    }

    /// <summary>
    /// When ad free, the loaded banner is discarded. Otherwise the staleness counters restart for
    /// the new banner before listeners and the wrapper are told.
    /// </summary>
    public void BannerAdDidLoad(AdManagerBase adManager)
    {
        if(ShouldExitBecauseAdFree())
        {
            RemoveBannerAd();
            return;
        }

        _currentBannerImpressionCount = 0;
        _currentBannerLastRefreshTime = null;

        if(AdDidCache != null)
        {
            AdDidCache(AdType.Banner, _bannerAd.AdProviderName);
        }

        _bannerAd.AdDidLoad(adManager);
    }

    /// <summary>
    /// When ad free the banner is removed; otherwise listeners hear of the failure and the wrapper
    /// receives it.
    /// </summary>
    public void BannerAdFailedToLoad(AdManagerBase adManager)
    {
        if(ShouldExitBecauseAdFree())
        {
            RemoveBannerAd();
            return;
        }

        if(AdFailedToCache != null)
        {
            AdFailedToCache(AdType.Banner, _bannerAd.AdProviderName);
        }

        _bannerAd.AdFailedToLoad(adManager);
    }

    private bool ShouldExitBecauseAdFree()
    {
        if (IsAdFree)
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Interstitial Ad

    /// <summary>
    /// Granted by AllowInterstitialAdAndCacheIfPossible and withdrawn when an interstitial starts
    /// showing; AnimationQueueHasCompletedEventHandler requires it.
    /// </summary>
    bool _isAllowedToShowInterstitialAd = false;

    /// <summary>
    /// Stored per game mode: AI and casual games use separate pref keys; any other mode reads false
    /// and ignores writes. AI is checked first when both apply.
    /// </summary>
    public bool NeedToShowPreviousInterstitialAd
    {
        get
        {
            return GetCorrectNeedToShowPreviousInterstitialAdKey();
        }

        set
        {
            SetCorrectNeedToShowPreviousInterstitialAdKey(value);
        }
    }

    const string NeedToShowPreviousInterstitialAdForAIKey = "NeedToShowPreviousInterstitialAdForAI";
    const string NeedToShowPreviousInterstitialAdForCasualMultiplayerKey = "NeedToShowPreviousInterstitialAdForCasualMultiplayer";

    private bool GetCorrectNeedToShowPreviousInterstitialAdKey()
    {
        MigrateLegacyNeedToShowPreviousInterstitialAdPrefs();

        if (GameController.Instance.IsAI)
        {
            return ObscuredPrefs.GetBool(NeedToShowPreviousInterstitialAdForAIKey);
        }
        else if (GameController.Instance.IsCasual)
        {
            return ObscuredPrefs.GetBool(NeedToShowPreviousInterstitialAdForCasualMultiplayerKey);
        }

        return false;
    }

    private void SetCorrectNeedToShowPreviousInterstitialAdKey(bool value)
    {
        MigrateLegacyNeedToShowPreviousInterstitialAdPrefs();

        if (GameController.Instance.IsAI)
        {
            ObscuredPrefs.SetBool(NeedToShowPreviousInterstitialAdForAIKey, value);
        }
        else if (GameController.Instance.IsCasual)
        {
            ObscuredPrefs.SetBool(NeedToShowPreviousInterstitialAdForCasualMultiplayerKey, value);
        }
    }

    /// <summary>
    /// Copies each value from the older key name to the current one and deletes the older key, so
    /// each key migrates only once; it runs on every read and write so the migration happens before
    /// either.
    /// </summary>
    private void MigrateLegacyNeedToShowPreviousInterstitialAdPrefs()
    {
        const string legacyNeedToShowPreviousInterstitialAdForAIKey = "NeedToShowPreviousInterstitialAdAI";
        const string legacyNeedToShowPreviousInterstitialAdForCasualMultiplayerKey = "NeedToShowPreviousInterstitialAdMultiplayer";
        // convert legacy ai
        if (ObscuredPrefs.HasKey(legacyNeedToShowPreviousInterstitialAdForAIKey))
        {
            ObscuredPrefs.SetBool(NeedToShowPreviousInterstitialAdForAIKey, ObscuredPrefs.GetBool(legacyNeedToShowPreviousInterstitialAdForAIKey));
            ObscuredPrefs.DeleteKey(legacyNeedToShowPreviousInterstitialAdForAIKey);
        }

        // convert legacy multiplayer
        if (ObscuredPrefs.HasKey(legacyNeedToShowPreviousInterstitialAdForCasualMultiplayerKey))
        {
            ObscuredPrefs.SetBool(NeedToShowPreviousInterstitialAdForCasualMultiplayerKey, ObscuredPrefs.GetBool(legacyNeedToShowPreviousInterstitialAdForCasualMultiplayerKey));
            ObscuredPrefs.DeleteKey(legacyNeedToShowPreviousInterstitialAdForCasualMultiplayerKey);
        }
    }

	/// <summary>
	/// Ignored when ad free or disabled remotely, so a false request then leaves the previous state
	/// as it was.
	/// </summary>
	public void SetShowInterstitial(bool show)
 	{
		if (IsAdFree || !_remoteConfigService.Config.InterstitialAdsEnabled)
		{
			return;
		}
		
		ShouldShowInterstitialAd = show;
	}

    bool _shouldShowInterstitialAd = false;
	
	/// <summary>
	/// Setting false only records the value; setting true grants permission and starts caching if
	/// needed.
	/// </summary>
	public bool ShouldShowInterstitialAd
	{
		get
		{
			return _shouldShowInterstitialAd;
		}
        private set
        {
            _shouldShowInterstitialAd = value;

            if(!_shouldShowInterstitialAd)
            {
                return;
            }

            AllowInterstitialAdAndCacheIfPossible();
        }
	}

    /// <summary>
    /// A cache request starts only when nothing is cached and no request is running, so repeated
    /// calls do not stack requests.
    /// </summary>
    private void AllowInterstitialAdAndCacheIfPossible()
    {
        _isAllowedToShowInterstitialAd = true;

        if (!_interstitialAd.IsAdCached && !_interstitialAd.IsCachingAd)
        {
            CacheInterstitialAd();
        }
    }

    public void CacheInterstitialAd()
    {
        _interstitialAd.CacheAd();
    }

    /// <summary>
    /// On web a loading message is also shown for 5000/1000 = 5 seconds.
    /// </summary>
    void DisplayInterstitialAd()
    {
        if(AdWillDisplay != null)
        {
            AdWillDisplay(AdType.Interstitial, _interstitialAd.AdProviderName);
        }

        _interstitialAd.DisplayAd();

        if(Global.Platform == Platform.Web)
        {            
            Successometer.Instance.ShowAndHide(5000f / 1000f, "Loading ad...");
        }
    }

    /// <summary>
    /// When ad free, this withdraws the interstitial request and removes the ad instead of keeping
    /// it.
    /// </summary>
    public void InterstitialAdDidLoad(AdManagerBase adManager)
    {
        if (ShouldExitBecauseAdFree())
        {
            ResetEverythingForInterstitialAd();
            return;
        }

        if (AdDidCache != null)
        {
            AdDidCache(AdType.Interstitial, _interstitialAd.AdProviderName);
        }

        _interstitialAd.AdDidLoad(adManager);
    }

    public void InterstitialAdFailedToLoad(AdManagerBase adManager)
    {
        if (ShouldExitBecauseAdFree())
        {
            ResetEverythingForInterstitialAd();
            return;
        }

        if (AdFailedToCache != null)
        {
            AdFailedToCache(AdType.Interstitial, _interstitialAd.AdProviderName);
        }

        _interstitialAd.AdFailedToLoad(adManager);
    }

    /// <summary>
    /// The request is cleared before listeners are notified, so they see it already withdrawn.
    /// </summary>
    public void InterstitialAdDismissed()
    {
        if(Global.Platform == Platform.Web)
        {
            Successometer.Instance.Hide(true);
        }

        SetShowInterstitial(false);

        if(FinishedShowingInterstitialAd != null)
        {
            FinishedShowingInterstitialAd();
        }
    }

    private void ResetEverythingForInterstitialAd()
	{
		SetShowInterstitial(false);
		_interstitialAd.RemoveAd();
	}

    #endregion

    #region Video Ad

    /// <summary>
    /// Set through ShowVideoAd and cleared by CompletedWatchingVideoAd; it gates both showing on
    /// cache and handling the dismissal.
    /// </summary>
    bool _showVideoAd = false;
    /// <summary>
    /// Only a change to true acts; setting false just clears the request and hides nothing.
    /// </summary>
    public bool ShowVideoAd
    {
        set
        {
            if(_showVideoAd == value)
            {
                return;
            }

            _showVideoAd = value;

            if(_showVideoAd)
            {
                DisplayOrCacheVideoAdIfPossible();
            }
        }
    }

    /// <summary>
    /// Reuses the did-cache handler so an already cached video is shown the same way as one that
    /// has just loaded.
    /// </summary>
    private void DisplayOrCacheVideoAdIfPossible()
    {
        if(_videoAd.IsAdCached)
        {
            AdDidCacheVideoAdEventHandler();
        }
        else if(!_videoAd.IsCachingAd)
        {
            CacheVideoAd();
        }
    }

    /// <summary>
    /// Skipped when ad free or when video ads are disabled remotely; unlike
    /// DisplayOrCacheVideoAdIfPossible, it does not check whether a video is already cached or
    /// being cached.
    /// </summary>
    public void CacheVideoAdIfNotAdFree()
    {
        if(IsAdFree || !_remoteConfigService.Config.VideoAdsEnabled)
        {
            return;
        }

        CacheVideoAd();
    }

    private void CacheVideoAd()
    {
        _videoAd.CacheAd();
    }

	void DisplayVideoAd()
	{
		RootView.Instance.adsColliderBlocker.SetActive(true);

        if(AdWillDisplay != null)
        {
            AdWillDisplay(AdType.Video, _videoAd.AdProviderName);
        }

        _videoAd.DisplayAd();
	}

    /// <summary>
    /// When ad free, the loaded video is removed and listeners are not told.
    /// </summary>
    public void VideoAdDidLoad(AdManagerBase adManager)
    {
        if (ShouldExitBecauseAdFree())
        {
            ResetEverythingForVideoAd();
            return;
        }

        if (AdDidCache != null)
        {
            AdDidCache(AdType.Video, _videoAd.AdProviderName);
        }

        _videoAd.AdDidLoad(adManager);
    }

    public void VideoAdFailedToLoad(AdManagerBase adManager)
    {
        if (ShouldExitBecauseAdFree())
        {
            ResetEverythingForVideoAd();
            return;
        }

        if (AdFailedToCache != null)
        {
            AdFailedToCache(AdType.Video, _videoAd.AdProviderName);
        }

        _videoAd.AdFailedToLoad(adManager);
    }

    private void ResetEverythingForVideoAd()
    {
        _videoAd.RemoveAd();
    }

    #endregion
}
