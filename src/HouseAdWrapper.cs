/*
 * Shows the game's own banner and interstitial views under the AdWrapper contract. StartAdSession
 * fetches the two views from RootView's main view, once each, and computes their shown and hidden
 * positions into static fields. The show and remove calls are guarded by flags, so repeated calls
 * do nothing. The availability and caching checks only test that the views were found, starting
 * the session first if needed.
 */
using UnityEngine;

public class HouseAdWrapper : AdWrapper
{
    #region Singleton
    private static HouseAdWrapper _instance;
    private static object _syncRoot = new object();
    
    public static HouseAdWrapper Instance
    {
        get
        {
            if (_instance == null)
            { 
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new HouseAdWrapper();
                }
            }
            return _instance;
        }
    }
    #endregion

    public static float HouseBannerAdHeight = 50;
    public static Vector3 HouseBannerAdVisiblePos;
    public static Vector3 HouseBannerAdHiddenPos;
    public static Vector3 HouseInterstitialAdVisiblePos;
    public static Vector3 HouseInterstitialAdHiddenPos;

    private HouseBannerAdView _bannerAd;
    private HouseInterstitialAdView _interstitialAd;
    public bool AnimateHide = false;
    private bool _isShowingBannerAd;
    private bool _isShowingInterstitialAd;


    public bool IsShowingInterstitialAd {
        get {
            return _isShowingInterstitialAd;
        }
    }

    #region AdWrapper Overrides
    public override void StartAdSession()
    {
        if (_bannerAd == null)
            _bannerAd = RootView.Instance.MainView.houseBannerAd;

        if (_interstitialAd == null)
            _interstitialAd = RootView.Instance.MainView.houseInterstitialAd;

        SetHouseAdPositions();

        base.StartAdSession();
    }
    
    private void SetHouseAdPositions()
    {
        Vector2 screenSize = ScreenManager.instance.screenSize;

        Vector2 halfScreenSize = screenSize * 0.5f;
        // The rectangle is centred on the origin, so yMin is minus half the screen height.
        Rect visibleScreenArea = new Rect(-halfScreenSize.x, -halfScreenSize.y, screenSize.x, screenSize.y);
        
        // With a 640 by 960 screen, yMin is -480. The banner shows at y -455 and hides at -505,
        // and the interstitial shows at 0 and hides at -960. Banners sit at z -4 and interstitials
        // at z -6.
        HouseBannerAdVisiblePos = new Vector3( 0, visibleScreenArea.yMin + HouseBannerAdHeight / 2, -4);
        HouseBannerAdHiddenPos = new Vector3( 0, visibleScreenArea.yMin - HouseBannerAdHeight / 2, -4);
        HouseInterstitialAdVisiblePos = new Vector3( 0, visibleScreenArea.yMin + screenSize.y / 2, -6);
        HouseInterstitialAdHiddenPos = new Vector3( 0, visibleScreenArea.yMin - screenSize.y/2, -6);
    }

    
    public override void DisplayBannerAd()
    {
        if(!_isShowingBannerAd)
        {
            _isShowingBannerAd = true;
            _bannerAd.Show();
        }
    }

    public override bool HideBannerAd()
    {
        // Hiding and removing are the same for the house banner: Hide is called with true, and
        // DisplayBannerAd can show the banner again.
        RemoveBannerAd();
        return true;
    }
    
    public override void RemoveBannerAd()
    {
        if(_isShowingBannerAd)
        {
            _isShowingBannerAd = false;
            _bannerAd.Hide(true);
        }
    }
    
    public override void DisplayInterstitialAd()
    {
        if(!_isShowingInterstitialAd)
        {
            _isShowingInterstitialAd = true;
            _interstitialAd.Show();
        }
    }
    
    public override void RemoveInterstitialAd()
    {
        if(_isShowingInterstitialAd)
        {
            _isShowingInterstitialAd = false;
            // AnimateHide applies to this removal only and is reset to false afterwards, even when
            // no interstitial was showing, so a caller must set it right before each call.
            _interstitialAd.Hide(AnimateHide);
        }

        AnimateHide = false;
    }

    public void DismissInterstitialAd(){
        // This method leaves _isShowingInterstitialAd unchanged.
        _interstitialAd.Dismiss(null);
    }
    
    protected override bool TryCacheBannerAd()
    {
        if (!HasStartedSession)
            StartAdSession();
        
        // Nothing is fetched here; success only means that StartAdSession found the view.
        if (_bannerAd == null)
            return false;
        
        return true;
    }
    
    protected override bool TryCacheInterstitialAd()
    {
        if (!HasStartedSession)
            StartAdSession();
        
        if (_interstitialAd == null)
            return false;
        
        return true;
    }
    
    protected override bool IsBannerAdAvailable()
    {
        if (_bannerAd == null)
            return false;
        
        return true;
    }
    
    protected override bool IsInterstitialAdAvailable()
    {
        if (_interstitialAd == null)
            return false;
        
        return true;
    }
    #endregion
}
