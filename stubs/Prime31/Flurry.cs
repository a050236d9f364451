// Stand-in for Prime31's Flurry plugin (FlurryAnalytics, FlurryAds, FlurryAndroidManager): prints events, serves blank ads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	public enum FlurryAdPlacement { BottomBanner, TopBanner, FullScreen }

	public static class FlurryAnalytics
	{
		public static void startSession(string apiKey, bool enableCrashReporting) { UnityEngine.Handset.Show("analytics Flurry session started"); }

		public static void onEndSession() { UnityEngine.Handset.Show("analytics Flurry session ended"); }

		/// <summary>
		/// isTimed is ignored, so no timed event is started.
		/// </summary>
		public static void logEvent(string eventName, bool isTimed) { UnityEngine.Handset.Show("analytics Flurry " + eventName); }

		public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
		{
			UnityEngine.Handset.Show("analytics Flurry " + eventName + " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
		}
	}

	public static class FlurryAndroidManager
	{
		public static event Action<string> spaceDidReceiveAdEvent;
		public static event Action<string> spaceDidFailToReceiveAdEvent;
		public static event Action<string> adAvailableForSpaceEvent;
		public static event Action<string> adNotAvailableForSpaceEvent;
		public static event Action<string> onVideoCompletedEvent;
		public static event Action<string> onAdClosedEvent;

		static void Raise(Action<string> handler, string adSpace) { if (handler != null) handler(adSpace); }
		internal static void SpaceDidReceiveAd(string adSpace) { Raise(spaceDidReceiveAdEvent, adSpace); }
		internal static void AdAvailableForSpace(string adSpace, bool available) { Raise(available ? adAvailableForSpaceEvent : adNotAvailableForSpaceEvent, adSpace); }
		internal static void VideoCompleted(string adSpace) { Raise(onVideoCompletedEvent, adSpace); }
		internal static void AdClosed(string adSpace) { Raise(onAdClosedEvent, adSpace); }
	}

	public static class FlurryAds
	{
		static readonly Dictionary<string, BlankBanner> _banners = new Dictionary<string, BlankBanner>();
		static readonly HashSet<string> _fetched = new HashSet<string>();

		public static void enableAds(bool enableTestAds) { }

		public static void fetchAdsForSpace(string adSpace, FlurryAdPlacement adSize)
		{
			// Banner spaces always load; only full-screen ads go through the fetched set, and no
			// fetch ever fails.
			if (adSize != FlurryAdPlacement.FullScreen)
			{
				Banner(adSpace).Load(() => FlurryAndroidManager.SpaceDidReceiveAd(adSpace));
				return;
			}
			BlankAd.Print("Flurry " + adSpace + " requested");
			BlankAd.Later(() => { _fetched.Add(adSpace); FlurryAndroidManager.SpaceDidReceiveAd(adSpace); });
		}

		public static void checkIfAdIsAvailable(string adSpace, FlurryAdPlacement adSize, long timeout)
		{
			// The timeout is ignored; the answer is fixed when this is called.
			bool available = _fetched.Contains(adSpace) || Banner(adSpace).IsLoaded;
			BlankAd.Later(() => FlurryAndroidManager.AdAvailableForSpace(adSpace, available));
		}

		/// <summary>A full-screen ad watched to the end reports its video completed before it closes.</summary>
		public static void displayAd(string adSpace, FlurryAdPlacement adSize, long timeout)
		{
			if (adSize != FlurryAdPlacement.FullScreen)
			{
				Banner(adSpace).Show(true);
				return;
			}
			if (!_fetched.Remove(adSpace)) return;
			BlankAd.ShowFullScreen("Flurry " + adSpace, completed =>
			{
				if (completed) FlurryAndroidManager.VideoCompleted(adSpace);
				FlurryAndroidManager.AdClosed(adSpace);
			});
		}

		public static void removeAd(string adSpace) { Banner(adSpace).Remove(); }

		static BlankBanner Banner(string adSpace)
		{
			BlankBanner banner;
			if (!_banners.TryGetValue(adSpace, out banner)) _banners[adSpace] = banner = new BlankBanner("Flurry " + adSpace);
			return banner;
		}
	}
}
