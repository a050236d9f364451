// Stand-in for Prime31's AdMob plugin (Prime31.AdMob): a blank banner that loads and shows.
using System;

namespace Prime31
{
	public enum AdMobBanner { SmartBanner }

	public enum AdMobLocation { BottomCenter }

	public static class AdMob
	{
		public static event Action receivedAdEvent;
		public static event Action<string> failedToReceiveAdEvent;

		static readonly BlankBanner _banner = new BlankBanner("AdMob");

		public static void createBanner(string androidAdUnitId, string iosAdUnitId, AdMobBanner type, AdMobLocation placement)
		{
			// Ignores the ids, size and placement; loading never fails.
			_banner.Load(() => { if (receivedAdEvent != null) receivedAdEvent(); });
		}

		public static void hideBanner(bool shouldHide) { _banner.Show(!shouldHide); }

		public static void destroyBanner() { _banner.Remove(); }
	}
}
