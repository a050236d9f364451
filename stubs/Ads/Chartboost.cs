// Stand-in for the Chartboost Android plugin (ChartboostAndroid, ChartboostAndroidManager): a blank interstitial.
using System;

public static class ChartboostAndroidManager
{
	public static event Action<string> didCacheInterstitialEvent;
	public static event Action<string> didFailToCacheInterstitialEvent;

	internal static void DidCacheInterstitial(string location) { if (didCacheInterstitialEvent != null) didCacheInterstitialEvent(location); }
}

public static class ChartboostAndroid
{
	static bool _hasInterstitial;

	/// <summary>
	/// Does nothing in this stub, unlike the real plugin, which starts Chartboost with these
	/// credentials.
	/// </summary>
	public static void init(string appId, string appSignature, bool shouldRequestInterstitialsInFirstSession) { }

	public static void cacheInterstitial(string location)
	{
		BlankAd.Print("Chartboost interstitial requested");
		BlankAd.Later(() => { _hasInterstitial = true; ChartboostAndroidManager.DidCacheInterstitial(location); });
	}

	public static bool hasCachedInterstitial(string location) { return _hasInterstitial; }

	public static void showInterstitial(string location)
	{
		if (!_hasInterstitial) return;
		_hasInterstitial = false;
		BlankAd.ShowFullScreen("Chartboost interstitial", completed => { });
	}
}
