/// <summary>
/// Puts an Android AdMob plugin behind the AdWrapper interface as a lazily created singleton.
/// Caching a banner starts the session if it has not started, which runs init and subscribes to the
/// manager's received and failed events. It then creates a bottom-center phone banner after a short
/// delay. _isHidingAd keeps the last requested visibility, and ReceivedAdEvent reapplies it, so a
/// banner that loads after a hide request stays hidden. Ending the session unsubscribes both
/// handlers.
/// </summary>
public class AdMobWrapper : AdWrapper
{
	public enum BannerType : int
    {
        Phone_320x50 = 0,
        Tablet_300x250 = 1,
        Tablet_320x250 = 2,
        Tablet_468x60 = 3,
        Tablet_728x90 = 4,
        SmartBanner = 5,
        SmartBannerPortrait = 6,
        SmartBannerLandscape = 7
    }
	
    private const string _publisherID = "pub-XXXXXXXXXXXXXXXX";
    private const string _bannerAdUnitID = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

    private static AdMobWrapper _instance;
    private static object _syncRoot = new object();

    /// <summary>
    /// Starts true, so a banner that loads before any DisplayBannerAd call is hidden by
    /// ReceivedAdEvent.
    /// </summary>
    private bool _isHidingAd = true;

    #region Singleton

    public static AdMobWrapper Instance
    {
        get
        {
            // Double-checked lock: the outer test skips locking once the instance exists, and the
            // inner test stops two threads that both saw null from each creating one.
            if( _instance == null )
            {
                lock( _syncRoot )
                {
                    if( _instance == null )
                        _instance = new AdMobWrapper();
                }
            }

            return _instance;
        }
    }

    #endregion

    #region AdWrapper Overrides

    public override void StartAdSession()
    {
        StartSession( _publisherID );
        // Handlers are attached after init; without them HasCachedBannerAd never becomes true.
        RegisterActions();
        
        base.StartAdSession();
    }

    public override void EndAdSession()
    {
        UnRegisterActions();
        
        base.EndAdSession();
    }

    public override void DisplayBannerAd()
    {
        _isHidingAd = false;

        // Only sets visibility; if no banner has loaded yet, ReceivedAdEvent applies the false
        // flag when it arrives.
        HideBanner( _isHidingAd );
    }

    public override bool HideBannerAd()
    {
        _isHidingAd = true;

        return HideBanner( _isHidingAd );
    }

    public override void RemoveBannerAd()
    {
        // Reset so a banner created later starts hidden.
        _isHidingAd = true;

        DestroyBanner();

        base.RemoveBannerAd();
    }

    protected override bool TryCacheBannerAd()
    {
        float delay = 0;

        // Creation waits 0.5 seconds when the session was started by this call, and 0 seconds
        // otherwise, through the coroutine proxy.
        if( !HasStartedSession )
        {
            StartAdSession();
            delay = 0.5f;
        }

        if( !HasCachedBannerAd )
        {
            AutoInstantiatingSingleton<CoroutineProxy>.Instance.DelayedLambda( delay, () =>
            {
            	CreateBanner( AdMobWrapper.BannerType.Phone_320x50, AdPlacement.BottomCenter );
            });
        }

        // Returns the state before the delayed creation runs, so the first call gives false;
        // success arrives later through ReceivedAdEvent.
        return HasCachedBannerAd;
    }

    protected override bool IsBannerAdAvailable()
    {
        return HasCachedBannerAd;
    }

    #endregion
    
    #region Private Methods

    private void StartSession( string publisherId, bool isTesting = false )
    {
    	AdMobAndroid.init( publisherId );
    }

    private void CreateBanner( BannerType bannerType, AdPlacement placement )
    {
        AdMobAndroid.createBanner( _bannerAdUnitID, FindCorrectBannerType( bannerType ), FindCorrectPlacement( placement ) );
    }

    private void DestroyBanner()
    {
        AdMobAndroid.destroyBanner();
    }

    private bool HideBanner( bool shouldHide )
    {
        AdMobAndroid.hideBanner( shouldHide );

        // Always true, because the plugin call returns nothing to check.
        return true;
    }

    private void RequestInterstital( string interstitialUnitId )
    {
        AdMobAndroid.requestInterstital( interstitialUnitId );
    }

    private bool IsInterstitalReady()
    {
        return AdMobAndroid.isInterstitalReady();
    }

    private void DisplayInterstital()
    {
        AdMobAndroid.displayInterstital();
    }
    
    private void RegisterActions()
    {
        AdMobAndroidManager.receivedAdEvent += ReceivedAdEvent;
        AdMobAndroidManager.failedToReceiveAdEvent += FailedToReceiveAdEvent;
    }

    private void UnRegisterActions()
    {
        AdMobAndroidManager.receivedAdEvent -= ReceivedAdEvent;
        AdMobAndroidManager.failedToReceiveAdEvent -= FailedToReceiveAdEvent;
    }

    #endregion

    #region Event Listeners

    void ReceivedAdEvent()
    {
    	// Set before BannerAdDidLoad, so base-class code reached from it sees the banner as
    	// cached.
    	HasCachedBannerAd = true;

    	HideBanner( _isHidingAd );

		BannerAdDidLoad();
    }

    void FailedToReceiveAdEvent( string error )
	{
		HasCachedBannerAd = false;

		BannerAdFailed();
    }

    //
    // Utility
    //

    private AdMobAdPlacement FindCorrectPlacement( AdPlacement adPlacement )
    {
        // Compares as ints; any placement not listed falls back to BottomCenter.
        switch( (int)adPlacement )
        {
            case (int)AdPlacement.TopCenter:
            return AdMobAdPlacement.TopCenter;

            case (int)AdPlacement.BottomCenter:
            return AdMobAdPlacement.BottomCenter;

            case (int)AdPlacement.Centered:
            return AdMobAdPlacement.Centered;

            default:
            return AdMobAdPlacement.BottomCenter;
        }
    }

   	private AdMobAndroidAd FindCorrectBannerType( BannerType bannerType )
    {
        // Tablet_320x250, SmartBannerPortrait and SmartBannerLandscape have no case and map to
        // Phone_320x50.
        switch( bannerType )
        {
        	case BannerType.Phone_320x50:
            return AdMobAndroidAd.Phone_320x50;

            case BannerType.Tablet_300x250:
            return AdMobAndroidAd.Tablet_300x250;

            case BannerType.Tablet_468x60:
            return AdMobAndroidAd.Tablet_468x60;

            case BannerType.Tablet_728x90:
            return AdMobAndroidAd.Tablet_728x90;

            case BannerType.SmartBanner:
            return AdMobAndroidAd.SmartBanner;

            default:
            return AdMobAndroidAd.Phone_320x50;
        }
    }

    #endregion

}
