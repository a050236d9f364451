// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics and the older GA.API): prints each event it is given.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
	public class Settings
	{
		/// <summary>
		/// This stub holds one fixed entry, whereas the SDK's list holds the builds set in its
		/// settings.
		/// </summary>
		public List<string> Build = new List<string> { "0.1" };
	}

	public static class GameAnalytics
	{
		public static Settings SettingsGA = new Settings();

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			UnityEngine.Handset.Show("analytics GameAnalytics design " + eventName + " " + eventValue);
		}

		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
		{
			UnityEngine.Handset.Show(string.Format("analytics GameAnalytics business {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
		}

		public static void SetCustomDimension01(string customDimension) { UnityEngine.Handset.Show("analytics GameAnalytics dimension01 " + customDimension); }

		public static void SetCustomDimension02(string customDimension) { UnityEngine.Handset.Show("analytics GameAnalytics dimension02 " + customDimension); }
	}
}

public static class GA
{
	public static class API
	{
		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount)
			{
				UnityEngine.Handset.Show(string.Format("analytics GA business {0} {1} {2}", eventName, currency, amount));
			}
		}
	}
}
