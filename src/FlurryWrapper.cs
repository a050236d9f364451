/*
 * Static front for Flurry analytics and ads. Its static constructor subscribes to
 * FlurryAndroidManager's events once, and each handler re-raises the event with the ad space name
 * to this class's own subscribers. The other methods forward session, event tracking and ad calls
 * to the Flurry plugin, and map AdPlacement values to Flurry placements.
 */
using UnityEngine;
using Prime31;
using System.Collections.Generic;
using System;

public static class FlurryWrapper
{
	public static event Action<String> SpaceDidFailToReceiveAd;
	public static event Action<String> SpaceDidReceiveAd;
	public static event Action<String> AdHasCached;
	public static event Action<String> AdHasNotCached;
	public static event Action<String> VideoCompleted;
	public static event Action<String> AdDismissed;

	/// <summary>
	/// Runs before the first use of any static member, so subscribing to one of the events above is
	/// enough to hook up the Flurry handlers.
	/// </summary>
	static FlurryWrapper()
	{
		FlurryAndroidManager.spaceDidFailToReceiveAdEvent += SpaceDidFailToReceiveAdEventHandler;
        FlurryAndroidManager.spaceDidReceiveAdEvent += SpaceDidReceiveAdEventHandler;
        FlurryAndroidManager.onAdClosedEvent += AdDismissedEventHandler;
        FlurryAndroidManager.adAvailableForSpaceEvent += AdHasCachedEventHandler;
        FlurryAndroidManager.adNotAvailableForSpaceEvent += AdHasNotCachedEventHandler;
        FlurryAndroidManager.onVideoCompletedEvent += VideoCompletedEventHandler;
	}
	
	// MonoBehaviour doesnt receive calls from the FlurryAndroidManager so we just need to forward it along
	public static void SpaceDidFailToReceiveAdEventHandler( string adSpace )
	{
		// This check stops an event with no subscribers from throwing NullReferenceException. The
		// same check is used in every handler below.
		if (SpaceDidFailToReceiveAd != null)
			SpaceDidFailToReceiveAd(adSpace);
	}

	public static void SpaceDidReceiveAdEventHandler( string adSpace )
	{
		if (SpaceDidReceiveAd != null)
			SpaceDidReceiveAd(adSpace);
	}

	public static void AdHasCachedEventHandler(string adSpace)
	{
		if (AdHasCached != null)
			AdHasCached(adSpace);
	}
	
	public static void AdHasNotCachedEventHandler(string adSpace)
	{
		if (AdHasNotCached != null)
			AdHasNotCached(adSpace);
	}

	public static void VideoCompletedEventHandler(string adSpace)
	{
		if(VideoCompleted != null)
			VideoCompleted(adSpace);
	}

	public static void AdDismissedEventHandler(string adSpace)
	{
		if (AdDismissed != null)
			AdDismissed(adSpace);	
	}


	/// <summary>
	/// The flag passed in controls only whether Flurry ads run in test mode. Flurry analytics is
	/// always started with false as its second argument.
	/// </summary>
	public static void StartSession(string apiKey, bool enableTestAds)
	{
		FlurryAnalytics.startSession( apiKey, false );
		FlurryAds.enableAds (enableTestAds);
	}
	
	
	public static void EndSession()
	{
		FlurryAnalytics.onEndSession();
	}

	public static void TrackEvent(string name, bool isTimed = false)
	{
		FlurryAnalytics.logEvent(name, isTimed);
	}

	/// <summary>
	/// Same as the overload above, but also sends the name/value pairs.
	/// </summary>
	public static void TrackEvent(string name, Dictionary<string, string> parameters, bool isTimed = false)
	{
		FlurryAnalytics.logEvent(name, parameters, isTimed);
	}

	public static void FetchAdForSpace(string adSpace, AdPlacement adPlacement)
	{
		FlurryAds.fetchAdsForSpace( adSpace, FindCorrectSize(adPlacement) );
	}

	public static void DisplayAd(string adSpace, AdPlacement adPlacement, long timeout)
	{
		FlurryAds.displayAd(adSpace, FindCorrectSize(adPlacement), timeout);
	}

	public static void RemoveAd(string adSpace)
	{
		FlurryAds.removeAd(adSpace);
	}

	public static void CheckIfAdIsAvailable(string adSpace, AdPlacement adPlacement, long timeout)
	{
		// The timeout is multiplied by 1000 before it is passed on, so an argument of 5 reaches
		// Flurry as 5000.
		timeout = timeout * 1000;
		FlurryAds.checkIfAdIsAvailable(adSpace, FindCorrectSize(adPlacement), timeout);
	}

	/// <summary>
	/// Maps TopCenter, BottomCenter and FullScreen to their Flurry placements, and any other value
	/// to the bottom banner.
	/// </summary>
	private static FlurryAdPlacement FindCorrectSize(AdPlacement adPlacement)
	{
		switch(adPlacement)
		{
		case AdPlacement.TopCenter:
			return FlurryAdPlacement.TopBanner;
		case AdPlacement.BottomCenter:
			return FlurryAdPlacement.BottomBanner;
		case AdPlacement.FullScreen:
			return FlurryAdPlacement.FullScreen;
		default:
			return FlurryAdPlacement.BottomBanner;
		}
	}
}
