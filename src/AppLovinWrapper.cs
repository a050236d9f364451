/*
 * Static front for the AppLovin plugin. The public handler methods are entry points for
 * AppLovinEventListener, and each one raises its C# event only when it has subscribers. The
 * remaining methods forward SDK setup, interstitial and rewarded-ad calls straight to the AppLovin
 * API. Callers subscribe to the events and then use the preload and show calls, which receive
 * their results through those events.
 */
using System;
using Prime31;
using MiniJSON;
using UnityEngine;

public static class AppLovinWrapper
{
	public static event Action InterstitialAdLoaded;
	public static event Action InterstitialAdFailed;
	public static event Action InterstitialAdDismissed;

	public static event Action VideoRewardAdLoaded;
	public static event Action VideoRewardAdFailed;
	public static event Action VideoRewardAdApproved;
	public static event Action VideoAdBegan;
	public static event Action VideoAdStopped;
	public static event Action VideoAdClosedEarly;
	public static event Action VideoRewardAdDismissed;

	/// <summary>
	/// Every handler checks for subscribers first, because invoking an event with no subscribers
	/// would throw NullReferenceException.
	/// </summary>
	public static void InterstitialAdLoadedEventHandler()
	{
		if (InterstitialAdLoaded != null)
			InterstitialAdLoaded();
	}

	public static void InterstitialAdFailedEventHandler()
	{
		if (InterstitialAdFailed != null)
			InterstitialAdFailed();
	}

	public static void InterstitialAdDismissedEventHandler()
	{
		if (InterstitialAdDismissed != null)
			InterstitialAdDismissed();
	}

	public static void VideoRewardAdLoadedEventHandler()
	{
		if (VideoRewardAdLoaded != null)
			VideoRewardAdLoaded();
	}

	public static void VideoRewardAdFailedEventHandler()
	{
		if (VideoRewardAdFailed != null)
			VideoRewardAdFailed();
	}

	public static void VideoRewardAdApprovedEventHandler()
	{
		if (VideoRewardAdApproved != null)
			VideoRewardAdApproved();
	}

	public static void VideoAdBeganEventHandler()
	{
		if (VideoAdBegan != null)
			VideoAdBegan();
	}

	public static void VideoAdStoppedEventHandler()
	{
		if (VideoAdStopped != null)
			VideoAdStopped();
	}

	public static void VideoAdClosedEarlyEventHandler()
	{
		if (VideoAdClosedEarly != null)
			VideoAdClosedEarly();
	}

	public static void VideoRewardAdDismissedEventHandler()
	{
		if (VideoRewardAdDismissed != null)
			VideoRewardAdDismissed();
	}
	
	/// <summary>
	/// Registers the named game object as the target of native event messages. That object needs a
	/// component with onAppLovinEventReceived attached, such as AppLovinEventListener, for the
	/// events above to fire.
	/// </summary>
	public static void InitializeSdk(string sdkKey, string gameObjectNameForEvents)
	{
		// Set listener object name for events
		AppLovin.InitializeSdk();
		AppLovin.SetUnityAdListener(gameObjectNameForEvents);
	}

	public static void PreloadInterstitial()
	{
		AppLovin.PreloadInterstitial();
	}

	public static void ShowInterstitial()
	{
		AppLovin.ShowInterstitial();
	}

	public static bool HasPreLoadedInterstitial()
	{
		return AppLovin.HasPreloadedInterstitial();
	}

	public static void LoadRewardedInterstitial()
	{
		AppLovin.LoadRewardedInterstitial();
	}

	public static void ShowRewardedInterstitial()
	{
		AppLovin.ShowRewardedInterstitial();
	}

	/// <summary>
	/// Reports whether a preloaded interstitial video is ready, as returned by the AppLovin call.
	/// </summary>
	public static bool HasPreLoadedVideo()
	{
		return AppLovin.IsPreloadedInterstitialVideo ();
	}

	private static void SetVerboseLoggingOn()
	{
		// Set development log on (write more logcat statements).  This is useful for debugging.
		AppLovin.SetVerboseLoggingOn("true");
	}

	//This will return the banner placement based on the ad placement
	private static Vector2 GetCorrectBannerPlacement(AdPlacement adPlacement)
	{
		Vector2 placement = new Vector2(-10000f, -50000f);
		if(adPlacement == AdPlacement.TopCenter)
		{
			placement = new Vector2(-10000f, -40000f);
		}
		return placement;
	}
}
