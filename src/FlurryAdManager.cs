/*
 * Drives Flurry ad spaces for banners, interstitials and videos on top of AdManagerBase's shared
 * state. Init sets the default Android ad-space names and starts the Flurry session, so it has to
 * run before any ad is fetched or shown. Each TryCache method asks Flurry to fetch its space while
 * the base class's cached flag is false and returns that flag as it stands, so a fetch started by
 * one call is seen only by a later call. Flurry's callbacks name an ad space, and the handlers
 * route them by comparing that name with the banner, interstitial and video keys.
 */
using UnityEngine;

/// <summary>
/// Flurry banners, interstitials and videos by ad space. Starting its session also starts the Flurry
/// analytics session.
/// </summary>
public class FlurryAdManager : AdManagerBase
{
	const string ApiKey = "FLURRY_ANDROID_API_KEY";
	/// <summary>
	/// Seconds turned into the milliseconds that DisplayAd takes: a 10-second request timeout gives
	/// 10000.
	/// </summary>
	const long DisplayTimeout = AdsManager.RequestTimeoutInSeconds * 1000;

	private static FlurryAdManager _instance;
	private static object _syncRoot = new System.Object();

	/// <summary>
	/// Set by the VideoCompleted callback for the video space and handed on when that video is
	/// dismissed.
	/// </summary>
	private bool _videoCompleted;

	/// <summary>
	/// Double-checked lock: only one manager is ever created, and once it exists the outer check
	/// skips the lock.
	/// </summary>
	public static FlurryAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new FlurryAdManager();
				}
			}

			return _instance;
		}
	}

	public override void Init()
	{
		_defaultAndroidBannerKey = "ANDROID_BANNER_AD_SPACE";
		_defaultAndroidInterstitialKey = "ANDROID_INTERSTITIAL_AD_SPACE";
		_defaultAndroidVideoKey = "ANDROID_VIDEO_AD_SPACE";

		FlurryWrapper.StartSession( ApiKey, false );
	}

	public override void DisplayBannerAd()
	{
		FlurryWrapper.DisplayAd( BannerKey, AdPlacement.BottomCenter, DisplayTimeout );
		base.DisplayBannerAd();
	}

	// TryToHideBannerAd stays false: a Flurry banner can't be hidden, so it is removed and fetched again.

	public override void RemoveBannerAd()
	{
		FlurryWrapper.RemoveAd( BannerKey );
		base.RemoveBannerAd();
	}

	protected override bool TryCacheBannerAd()
	{
		if ( !_hasCachedBannerAd )
			FlurryWrapper.FetchAdForSpace( BannerKey, AdPlacement.BottomCenter );

		return _hasCachedBannerAd;
	}

	public override void DisplayInterstitialAd()
	{
		base.DisplayInterstitialAd();
		FlurryWrapper.DisplayAd( InterstitialKey, AdPlacement.FullScreen, DisplayTimeout );
	}

	public override void RemoveInterstitialAd()
	{
		FlurryWrapper.RemoveAd( InterstitialKey );
		base.RemoveInterstitialAd();
	}

	protected override bool TryCacheInterstitialAd()
	{
		if ( !_hasCachedInterstitialAd )
			FlurryWrapper.FetchAdForSpace( InterstitialKey, AdPlacement.FullScreen );

		return _hasCachedInterstitialAd;
	}

	public override void DisplayVideoAd()
	{
		// Reset before each showing, so a completion from an earlier video cannot count for this
		// one.
		_videoCompleted = false;
		base.DisplayVideoAd();
		FlurryWrapper.DisplayAd( VideoKey, AdPlacement.FullScreen, DisplayTimeout );
	}

	public override void RemoveVideoAd( bool completedWatchingAd = true )
	{
		FlurryWrapper.RemoveAd( VideoKey );
		base.RemoveVideoAd( completedWatchingAd );
	}

	protected override bool TryCacheVideoAd()
	{
		if ( !_hasCachedVideoAd )
			FlurryWrapper.FetchAdForSpace( VideoKey, AdPlacement.FullScreen );

		return _hasCachedVideoAd;
	}

	protected override void RegisterEvents()
	{
		FlurryWrapper.SpaceDidReceiveAd += SpaceDidReceiveAdEventHandler;
		FlurryWrapper.SpaceDidFailToReceiveAd += SpaceDidFailToReceiveAdEventHandler;
		FlurryWrapper.VideoCompleted += VideoCompletedEventHandler;
		FlurryWrapper.AdDismissed += AdDismissedEventHandler;
	}

	protected override void UnRegisterEvents()
	{
		FlurryWrapper.SpaceDidReceiveAd -= SpaceDidReceiveAdEventHandler;
		FlurryWrapper.SpaceDidFailToReceiveAd -= SpaceDidFailToReceiveAdEventHandler;
		FlurryWrapper.VideoCompleted -= VideoCompletedEventHandler;
		FlurryWrapper.AdDismissed -= AdDismissedEventHandler;
	}

	private void SpaceDidReceiveAdEventHandler( string adSpace )
	{
		// Separate ifs, not else-if: if two keys name the same space, each matching ad kind is
		// told.
		if ( adSpace == BannerKey ) BannerAdDidLoad();
		if ( adSpace == InterstitialKey ) InterstitialAdDidLoad();
		if ( adSpace == VideoKey ) VideoAdDidLoad();
	}

	private void SpaceDidFailToReceiveAdEventHandler( string adSpace )
	{
		if ( adSpace == BannerKey ) BannerAdFailed();
		if ( adSpace == InterstitialKey ) InterstitialAdFailed();
		if ( adSpace == VideoKey ) VideoAdFailed();
	}

	private void VideoCompletedEventHandler( string adSpace )
	{
		if ( adSpace == VideoKey ) _videoCompleted = true;
	}

	private void AdDismissedEventHandler( string adSpace )
	{
		if ( adSpace == InterstitialKey ) InterstitialAdDismissed();
		// A video closed before Flurry reported completion is dismissed with false.
		if ( adSpace == VideoKey ) VideoAdDismissed( _videoCompleted );
	}
}
