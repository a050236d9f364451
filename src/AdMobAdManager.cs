/*
 * Wraps the Prime31 AdMob plugin as a lazily created singleton banner provider, turning base-class
 * show, hide, cache and remove requests into plugin calls and reporting plugin load results back
 * to the base class.
 */
using UnityEngine;

public class AdMobAdManager : AdManagerBase
{
	 const string              PublisherID = "pub-0000000000000000";
	
	private static AdMobAdManager _instance;
	private static object _syncRoot = new System.Object();
	
	/// <summary>
	/// The lock is taken only while no instance exists; the second null test inside it stops two
	/// threads that both saw null from each creating one.
	/// </summary>
	public static AdMobAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new AdMobAdManager();
				}
			}
			
			return _instance;
		}
	}
	
	private string BannerAdUnitID { get { return BannerKey; } }

	public override void Init()
	{
		_defaultAndroidBannerKey = "ca-app-pub-0000000000000000/ANDROID_BANNER_UNIT_ID";
		_defaultIOSBannerKey = "ca-app-pub-0000000000000000/IOS_BANNER_UNIT_ID";
	}

	public override void DisplayBannerAd()
	{
		Prime31.AdMob.hideBanner( false );
		
		base.DisplayBannerAd();
	}
    protected override bool TryToHideBannerAd()
    {
	    Prime31.AdMob.hideBanner( true );
		return true;
    }

    public override void RemoveBannerAd()
    {
		Prime31.AdMob.destroyBanner();

		base.RemoveBannerAd();
    }

    protected override bool TryCacheBannerAd()
    {
		// A banner is requested only while none is cached, and the flag is returned without
		// waiting for the load.
		if ( !_hasCachedBannerAd )
			Prime31.AdMob.createBanner( BannerAdUnitID, BannerAdUnitID, Prime31.AdMobBanner.SmartBanner, Prime31.AdMobLocation.BottomCenter );

		return _hasCachedBannerAd;
    }

    protected override void RegisterEvents()
    {
		Prime31.AdMob.receivedAdEvent += ReceivedAdEventHandler;
		Prime31.AdMob.failedToReceiveAdEvent += FailedToReceiveAdEventHandler;
    }
    protected override void UnRegisterEvents()
    {
		Prime31.AdMob.receivedAdEvent -= ReceivedAdEventHandler;
		Prime31.AdMob.failedToReceiveAdEvent -= FailedToReceiveAdEventHandler;
    }

    private void ReceivedAdEventHandler()
    {
		// Keeps a newly loaded banner hidden unless it is meant to be showing.
		Prime31.AdMob.hideBanner( !_isBannerAdShowing );
		BannerAdDidLoad();
    }

    private void FailedToReceiveAdEventHandler( string error )
    {
		BannerAdFailed();
    }
}
