/*
 * Static front for the MoPub plugin. Its static constructor subscribes once to MoPubManager's
 * events and re-raises them as this class's events. Banner loads pass on a height, and the other
 * events drop the plugin's string argument. The remaining methods forward banner and interstitial
 * calls for a given ad unit id.
 */
using System;
using UnityEngine;

public class MoPubAdWrapper
{
	public static event Action<float> BannerAdLoaded;
	public static event Action BannerAdFailed;
	public static event Action InterstitialAdLoaded;
	public static event Action InterstitialAdFailed;
	public static event Action InterstitialAdDismissed;

	/// <summary>
	/// Runs before the first use of any static member, so the MoPubManager hooks are in place
	/// before a caller can subscribe here.
	/// </summary>
	static MoPubAdWrapper()
	{
		MoPubManager.onAdLoadedEvent += BannerAdLoadedEventHandler;
		MoPubManager.onAdFailedEvent += BannerAdFailedEventHandler;
		MoPubManager.onInterstitialLoadedEvent += InterstitialAdLoadedEventHandler;
		MoPubManager.onInterstitialFailedEvent += InterstitialAdFailedEventHandler;
		MoPubManager.onInterstitialDismissedEvent += InterstitialAdDismissedEventHandler;
	}

	private static void BannerAdLoadedEventHandler(float height)
	{
		if (BannerAdLoaded != null)
			BannerAdLoaded(height);
	}
	private static void BannerAdFailedEventHandler(string evt)
	{
		if (BannerAdFailed != null)
			BannerAdFailed();
	}

	private static void InterstitialAdLoadedEventHandler(string evt)
	{
		if (InterstitialAdLoaded != null)
		{
			InterstitialAdLoaded();
		}
	}

	private static void InterstitialAdFailedEventHandler(string evt)
	{
		if (InterstitialAdFailed != null)
		{
			InterstitialAdFailed();
		}
	}

	private static void InterstitialAdDismissedEventHandler(string evt)
	{
		if (InterstitialAdDismissed != null)
		{
			InterstitialAdDismissed();
		}
	}

	/// <summary>
	/// Loads the plugins for a single ad unit, wrapped in a one-element array.
	/// </summary>
	public static void InitalizeBannerAdUnit(string adUnitID)
	{
		MoPub.loadBannerPluginsForAdUnits(new string[] { adUnitID });
	}

	public static void InitalizeInterstitialAdUnit(string adUnitID)
	{
		MoPub.loadInterstitialPluginsForAdUnits(new string[] { adUnitID });
	}

	public static void CreateBanner(string adUnitId)
	{
		// Banners are always created at the bottom center of the screen.
		MoPub.createBanner(adUnitId, MoPubAdPosition.BottomCenter);
	}

	/// <summary>
	/// Show and hide use the same plugin call with true or false, so a hidden banner stays created
	/// until DestroyBanner is called.
	/// </summary>
	public static void ShowBanner(string adUnitId)
	{
		MoPub.showBanner(adUnitId, true);
	}
	
	public static void HideBanner(string adUnitId)
	{
		MoPub.showBanner(adUnitId, false);
	}

	public static void DestroyBanner(string adUnitId)
	{
		MoPub.destroyBanner(adUnitId);
	}
	
	/// <summary>
	/// When no keywords are given, an empty string is sent.
	/// </summary>
	public static void RequestInterstitialAd(string adUnitId, string keywords = "")
	{
		MoPub.requestInterstitialAd(adUnitId, keywords);
	}
	
	public static void ShowInterstitialAd(string adUnitId)
	{
		MoPub.showInterstitialAd(adUnitId);
	}
}
