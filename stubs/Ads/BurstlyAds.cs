// Stand-in for the Burstly plugin (BurstlyAds): blank placements whose events go to the callback object as "placement|event".
using System.Collections.Generic;
using UnityEngine;

public static class BurstlyAds
{
	const int Succeeded = 0x01, Failed = 0x02, TakeoverFullscreen = 0x04, DismissFullscreen = 0x08, Cached = 0x40;

	static string _callbackObjectName;
	static readonly Dictionary<string, BlankBanner> _banners = new Dictionary<string, BlankBanner>();
	static readonly HashSet<string> _interstitials = new HashSet<string>();
	static readonly HashSet<string> _cached = new HashSet<string>();

	public static void setCallbackGameObjectName(string name) { _callbackObjectName = name; }

	/// <summary>
	/// appId, zoneId, x and y are ignored in this stub, unlike the real plugin, which uses them to
	/// place the banner and request its ads.
	/// </summary>
	public static void createBannerPlacement(string placement, string appId, string zoneId, float x, float y) { _banners[placement] = new BlankBanner("Burstly"); }

	public static void createInterstitialPlacement(string placement, string appId, string zoneId) { _interstitials.Add(placement); }

	public static void destroyAdPlacement(string placement)
	{
		if (_banners.ContainsKey(placement)) _banners[placement].Remove();
		_banners.Remove(placement);
		_interstitials.Remove(placement);
		_cached.Remove(placement);
	}

	public static void cacheAd(string placement)
	{
		if (!_interstitials.Contains(placement)) { Send(placement, Failed); return; }
		BlankAd.Print("Burstly interstitial requested");
		BlankAd.Later(() => { _cached.Add(placement); Send(placement, Cached); });
	}

	public static bool isAdCached(string placement) { return _cached.Contains(placement); }

	/// <summary>A banner placement loads its banner (added to the view by addBannerToView); an interstitial placement shows its cached ad.</summary>
	public static void showAd(string placement)
	{
		if (_banners.ContainsKey(placement))
		{
			_banners[placement].Load(() => Send(placement, Succeeded));
		}
		else if (_cached.Remove(placement))
		{
			Send(placement, TakeoverFullscreen);
			BlankAd.ShowFullScreen("Burstly interstitial", completed => Send(placement, DismissFullscreen));
		}
	}

	public static void addBannerToView(string placement) { if (_banners.ContainsKey(placement)) _banners[placement].Show(true); }

	public static void removeBannerFromView(string placement) { if (_banners.ContainsKey(placement)) _banners[placement].Show(false); }

	static void Send(string placement, int burstlyEvent)
	{
		GameObject listener = _callbackObjectName == null ? null : GameObject.Find(_callbackObjectName);
		if (listener != null) listener.SendMessage("BurstlyCallback", placement + "|" + burstlyEvent, SendMessageOptions.DontRequireReceiver);
	}
}
