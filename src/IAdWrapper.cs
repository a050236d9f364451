/// <summary>
/// Fits the AdWrapper contract for banners through helper methods whose bodies are empty. As a
/// result, the visible effects are the _isShowingBanner flag and the base calls. StartAdSession and
/// EndAdSession call the register and unregister helpers before the base calls. DisplayBannerAd and
/// RemoveBannerAd set _isShowingBanner and then call the create or destroy helper. TryCacheBannerAd
/// starts the session when needed and waits 0.5 seconds in that case. It then calls
/// FireHideShowEvents and CreateAdBanner, and always returns false. Instance is a lazily created
/// singleton with double-checked locking.
/// </summary>
public class IAdWrapper : AdWrapper
{
    #region Singleton
    private static IAdWrapper _instance;

    private bool _isShowingBanner;
    private static object _syncRoot = new object();
    
    public static IAdWrapper Instance
    {
        get
        {
            if (_instance == null)
            { 
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new IAdWrapper();
                }
            }
            return _instance;
        }
    }
    #endregion

    #region AdWrapper Overrides
    public override void StartAdSession()
    {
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
        _isShowingBanner = true;
        CreateAdBanner();
    }
    
    public override void RemoveBannerAd()
    {
        _isShowingBanner = false;
        DestroyAdBanner();
        base.RemoveBannerAd();
    }
    
    protected override bool TryCacheBannerAd()
    {
        float delay = 0f;

        if (!HasStartedSession)
        {
            StartAdSession();
            delay = 0.5f;
        }

        {
            CoroutineProxy.Instance.DelayedLambda(delay, () =>
            {
                FireHideShowEvents(true);
                CreateAdBanner();
            });
        }

        return false;
    }
    #endregion

    private void CreateAdBanner(bool bannerOnBottom = true)
    {
    }
    
    private void DestroyAdBanner()
    {
    }

    private bool InitializeInterstitial()
    {
        return false;
    }

    private bool IsInterstitalLoaded()
    {
        return false;
    }

    private bool ShowInterstitial()
    {
        return false;
    }

    private void FireHideShowEvents(bool shouldFire)
    {
    }
#region Callbacks
    
    private void RegisterActions()
    {
    }
    
    private void UnRegisterActions()
    {
    }

    private void IsBannerShowing(bool isShowing)
    {
    }
#endregion
}
