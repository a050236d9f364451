/*
 * Connects AppLovinWrapper to AdManagerBase through one instance that is created on first use.
 * Init gives the SDK its key and the name of the scene object that receives its events.
 * Interstitial and rewarded-video caching asks the wrapper to load only while the matching cached
 * flag is false. The wrapper's events are sent on to the base class's handlers. For rewarded
 * video, an early-close event is remembered and turned into the reward flag when the dismissal
 * arrives.
 */
using UnityEngine;

/// <summary>
/// AppLovin interstitials and rewarded videos. Its events arrive through the AppLovinEventListener
/// on the scene object named ListenerObjectName.
/// </summary>
public class AppLovinAdManager : AdManagerBase
{
	const string SdkKey = "APPLOVIN_SDK_KEY";
	public const string ListenerObjectName = "AppLovinEventListener";

	private static AppLovinAdManager _instance;
	private static object _syncRoot = new System.Object();

	private bool _videoClosedEarly;

	/// <summary>
	/// Double-checked lock: the outer test skips locking once the instance exists, and the inner
	/// test stops two threads that both saw null from each making one.
	/// </summary>
	public static AppLovinAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new AppLovinAdManager();
				}
			}

			return _instance;
		}
	}

	public override void Init()
	{
		AppLovinWrapper.InitializeSdk( SdkKey, ListenerObjectName );
	}

	public override void DisplayInterstitialAd()
	{
		base.DisplayInterstitialAd();
		AppLovinWrapper.ShowInterstitial();
	}

	/// <summary>
	/// Returns the flag as it stands at the call, so a load started here reports true only on a
	/// later call, after the InterstitialAdLoaded event has arrived.
	/// </summary>
	protected override bool TryCacheInterstitialAd()
	{
		if ( !_hasCachedInterstitialAd )
			AppLovinWrapper.PreloadInterstitial();

		return _hasCachedInterstitialAd;
	}

	protected override bool IsInterstitialAdAvailable()
	{
		return AppLovinWrapper.HasPreLoadedInterstitial();
	}

	public override void DisplayVideoAd()
	{
		// Cleared before showing, so an early close of an earlier video cannot cost this one its
		// reward.
		_videoClosedEarly = false;
		base.DisplayVideoAd();
		AppLovinWrapper.ShowRewardedInterstitial();
	}

	protected override bool TryCacheVideoAd()
	{
		if ( !_hasCachedVideoAd )
			AppLovinWrapper.LoadRewardedInterstitial();

		return _hasCachedVideoAd;
	}

	protected override bool IsVideoAdAvailable()
	{
		return AppLovinWrapper.HasPreLoadedVideo();
	}

	protected override void RegisterEvents()
	{
		AppLovinWrapper.InterstitialAdLoaded += InterstitialAdDidLoad;
		AppLovinWrapper.InterstitialAdFailed += InterstitialAdFailed;
		AppLovinWrapper.InterstitialAdDismissed += InterstitialAdDismissed;
		AppLovinWrapper.VideoRewardAdLoaded += VideoAdDidLoad;
		AppLovinWrapper.VideoAdClosedEarly += VideoAdClosedEarlyEventHandler;
		AppLovinWrapper.VideoRewardAdDismissed += VideoRewardAdDismissedEventHandler;
	}

	/// <summary>
	/// Removes each handler that RegisterEvents added, one for one, so no handler stays attached to
	/// the wrapper's static events.
	/// </summary>
	protected override void UnRegisterEvents()
	{
		AppLovinWrapper.InterstitialAdLoaded -= InterstitialAdDidLoad;
		AppLovinWrapper.InterstitialAdFailed -= InterstitialAdFailed;
		AppLovinWrapper.InterstitialAdDismissed -= InterstitialAdDismissed;
		AppLovinWrapper.VideoRewardAdLoaded -= VideoAdDidLoad;
		AppLovinWrapper.VideoAdClosedEarly -= VideoAdClosedEarlyEventHandler;
		AppLovinWrapper.VideoRewardAdDismissed -= VideoRewardAdDismissedEventHandler;
	}

	private void VideoAdClosedEarlyEventHandler()
	{
		_videoClosedEarly = true;
	}

	/// <summary>
	/// Passes true only when no early-close event came between DisplayVideoAd and this dismissal.
	/// </summary>
	private void VideoRewardAdDismissedEventHandler()
	{
		VideoAdDismissed( !_videoClosedEarly );
	}
}
