// Stand-in for the MoPub plugin (MoPub, MoPubManager, MoPubAdPosition): blank banners and interstitials per ad unit.
using System;
using System.Collections.Generic;

public enum MoPubAdPosition { BottomCenter }

public static class MoPubManager
{
	public static event Action<float> onAdLoadedEvent;
	public static event Action<string> onAdFailedEvent;
	public static event Action<string> onInterstitialLoadedEvent;
	public static event Action<string> onInterstitialFailedEvent;
	public static event Action<string> onInterstitialDismissedEvent;

	internal static void AdLoaded(float height) { if (onAdLoadedEvent != null) onAdLoadedEvent(height); }
	internal static void InterstitialLoaded(string adUnitId) { if (onInterstitialLoadedEvent != null) onInterstitialLoadedEvent(adUnitId); }
	internal static void InterstitialDismissed(string adUnitId) { if (onInterstitialDismissedEvent != null) onInterstitialDismissedEvent(adUnitId); }
}

public static class MoPub
{
	const float BannerHeight = 50f;

	static readonly Dictionary<string, BlankBanner> _banners = new Dictionary<string, BlankBanner>();
	static readonly HashSet<string> _interstitials = new HashSet<string>();

	/// <summary>
	/// Empty here; the real plugin loads the plugins for these ad units.
	/// </summary>
	public static void loadBannerPluginsForAdUnits(string[] adUnitIds) { }

	public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds) { }

	/// <summary>
	/// position is ignored in this stub; the real plugin places the banner there.
	/// </summary>
	public static void createBanner(string adUnitId, MoPubAdPosition position)
	{
		BlankBanner banner;
		if (!_banners.TryGetValue(adUnitId, out banner)) _banners[adUnitId] = banner = new BlankBanner("MoPub");
		banner.Load(() => MoPubManager.AdLoaded(BannerHeight));
	}

	public static void showBanner(string adUnitId, bool shouldShow)
	{
		BlankBanner banner;
		if (_banners.TryGetValue(adUnitId, out banner)) banner.Show(shouldShow);
	}

	public static void destroyBanner(string adUnitId)
	{
		BlankBanner banner;
		if (_banners.TryGetValue(adUnitId, out banner)) banner.Remove();
		_banners.Remove(adUnitId);
	}

	/// <summary>
	/// keywords are ignored here, unlike the real request, which sends them.
	/// </summary>
	public static void requestInterstitialAd(string adUnitId, string keywords)
	{
		BlankAd.Print("MoPub interstitial requested");
		BlankAd.Later(() => { _interstitials.Add(adUnitId); MoPubManager.InterstitialLoaded(adUnitId); });
	}

	public static void showInterstitialAd(string adUnitId)
	{
		if (!_interstitials.Remove(adUnitId)) return;
		BlankAd.ShowFullScreen("MoPub interstitial", completed => MoPubManager.InterstitialDismissed(adUnitId));
	}
}
