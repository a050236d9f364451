// Stand-in for Prime31's older AdMob Android plugin (AdMobAndroid, AdMobAndroidManager): a blank banner and interstitial.
using System;

public enum AdMobAndroidAd { Phone_320x50, Tablet_300x250, Tablet_468x60, Tablet_728x90, SmartBanner }

public enum AdMobAdPlacement { TopCenter, Centered, BottomCenter }

public static class AdMobAndroidManager
{
	public static event Action receivedAdEvent;
	public static event Action<string> failedToReceiveAdEvent;

	internal static void ReceivedAd() { if (receivedAdEvent != null) receivedAdEvent(); }
}

public static class AdMobAndroid
{
	static readonly BlankBanner _banner = new BlankBanner("AdMob");
	static bool _isInterstitialReady;

	public static void init(string publisherId) { }

	public static void createBanner(string adUnitId, AdMobAndroidAd type, AdMobAdPlacement placement)
	{
		// Ignores the id, size and placement; loading never fails.
		_banner.Load(AdMobAndroidManager.ReceivedAd);
	}

	public static void hideBanner(bool shouldHide) { _banner.Show(!shouldHide); }

	public static void destroyBanner() { _banner.Remove(); }

	public static void requestInterstital(string adUnitId)
	{
		BlankAd.Print("AdMob interstitial requested");
		// Any request makes the interstitial ready; none fails.
		BlankAd.Later(() => _isInterstitialReady = true);
	}

	public static bool isInterstitalReady() { return _isInterstitialReady; }

	public static void displayInterstital()
	{
		if (!_isInterstitialReady) return;
		_isInterstitialReady = false;
		BlankAd.ShowFullScreen("AdMob interstitial", completed => { });
	}
}
