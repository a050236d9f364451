/*
 * Drives MoPub banners and interstitials through MoPubAdWrapper on top of AdManagerBase. Init sets
 * the default Android ad unit ids; no video id is set here. While nothing is cached, each TryCache
 * call initializes the unit and creates the banner or requests the interstitial, then returns the
 * cached flag as it stands. The wrapper's loaded, failed and dismissed events go to the base-class
 * handlers. Hiding only hides the banner, while removing destroys it.
 */
using UnityEngine;

/// <summary>
/// MoPub banners and interstitials by ad unit id.
/// </summary>
public class MoPubAdManager : AdManagerBase
{
	private static MoPubAdManager _instance;
	private static object _syncRoot = new System.Object();

	public static MoPubAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new MoPubAdManager();
				}
			}

			return _instance;
		}
	}

	public override void Init()
	{
		_defaultAndroidBannerKey = "MOPUB_ANDROID_BANNER_AD_UNIT_ID";
		_defaultAndroidInterstitialKey = "MOPUB_ANDROID_INTERSTITIAL_AD_UNIT_ID";
	}

	public override void DisplayBannerAd()
	{
		MoPubAdWrapper.ShowBanner( BannerKey );
		base.DisplayBannerAd();
	}

	protected override bool TryToHideBannerAd()
	{
		MoPubAdWrapper.HideBanner( BannerKey );
		// True: a MoPub banner can be hidden and shown again without being fetched anew.
		return true;
	}

	public override void RemoveBannerAd()
	{
		MoPubAdWrapper.DestroyBanner( BannerKey );
		base.RemoveBannerAd();
	}

	protected override bool TryCacheBannerAd()
	{
		if ( !_hasCachedBannerAd )
		{
			// Every call made while not cached initializes the unit and creates the banner again.
			MoPubAdWrapper.InitalizeBannerAdUnit( BannerKey );
			MoPubAdWrapper.CreateBanner( BannerKey );
		}

		return _hasCachedBannerAd;
	}

	public override void DisplayInterstitialAd()
	{
		base.DisplayInterstitialAd();
		MoPubAdWrapper.ShowInterstitialAd( InterstitialKey );
	}

	protected override bool TryCacheInterstitialAd()
	{
		if ( !_hasCachedInterstitialAd )
		{
			MoPubAdWrapper.InitalizeInterstitialAdUnit( InterstitialKey );
			MoPubAdWrapper.RequestInterstitialAd( InterstitialKey );
		}

		return _hasCachedInterstitialAd;
	}

	protected override void RegisterEvents()
	{
		MoPubAdWrapper.BannerAdLoaded += BannerAdLoadedEventHandler;
		MoPubAdWrapper.BannerAdFailed += BannerAdFailed;
		MoPubAdWrapper.InterstitialAdLoaded += InterstitialAdDidLoad;
		MoPubAdWrapper.InterstitialAdFailed += InterstitialAdFailed;
		MoPubAdWrapper.InterstitialAdDismissed += InterstitialAdDismissed;
	}

	protected override void UnRegisterEvents()
	{
		MoPubAdWrapper.BannerAdLoaded -= BannerAdLoadedEventHandler;
		MoPubAdWrapper.BannerAdFailed -= BannerAdFailed;
		MoPubAdWrapper.InterstitialAdLoaded -= InterstitialAdDidLoad;
		MoPubAdWrapper.InterstitialAdFailed -= InterstitialAdFailed;
		MoPubAdWrapper.InterstitialAdDismissed -= InterstitialAdDismissed;
	}

	private void BannerAdLoadedEventHandler( float height )
	{
		// As with AdMob, a banner that arrives while none is wanted stays hidden.
		if ( !_isBannerAdShowing )
			MoPubAdWrapper.HideBanner( BannerKey );

		// Loaded is reported in either case, whether or not the banner was just hidden.
		BannerAdDidLoad();
	}
}
