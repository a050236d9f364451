/*
 * Sends app events to two analytics services, Flurry through FlurryWrapper and GameAnalytics, from
 * a lazily created singleton. StartSession starts the Flurry ad session, creates the ad and
 * push-notification loggers, and hooks session-status and ad-free changes to GameAnalytics custom
 * dimensions; EndSession removes those hooks. Every TrackEvent overload funnels into PostEvent,
 * which sends nothing in development builds and flattens parameters into the GameAnalytics event
 * name.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AnalyticsManager {

	private static AnalyticsManager _instance;

	private AdLogger _adLogger;
	private PushNotificationLogger _pushNotificationLogger;

	private AnalyticsManager () {
	}

	public static AnalyticsManager Instance {
		get {
			if (_instance == null) {
				_instance = new AnalyticsManager ();
			}
			return _instance;
		}
	}

	// Session

	public void StartSession () {
		// Each entry of the GameAnalytics build list is overwritten with the same fixed string, so
		// events report that build whatever the configured settings hold.
		for (int i = 0; i < GameAnalyticsSDK.GameAnalytics.SettingsGA.Build.Count; i++) {
			GameAnalyticsSDK.GameAnalytics.SettingsGA.Build [i] = 331.ToString ();
		}
		FlurryAdManager.Instance.StartAdSession();
		_adLogger = new AdLogger();
		_adLogger.SubscribeToEvents();
		_pushNotificationLogger = new PushNotificationLogger();
		_pushNotificationLogger.SubscribeToEvents();

		Session.Instance.StatusDidChange += SessionStatusDidChange;

        NotificationCenter.Instance.AddListener(AdFreeChanged, NotificationType.AdFreeChanged);
	}

	public void EndSession () {
		FlurryWrapper.EndSession();
		Session.Instance.StatusDidChange -= SessionStatusDidChange;
        NotificationCenter.Instance.RemoveListener(AdFreeChanged, NotificationType.AdFreeChanged);
	}

	/// <summary>
	/// Dimension 01 carries the session status text and dimension 02 the ad state, "AdFree" or
	/// "Ads".
	/// </summary>
	public void SessionStatusDidChange () {
		GameAnalyticsSDK.GameAnalytics.SetCustomDimension02(Session.Instance.IsAdFree ? "AdFree" : "Ads");
		GameAnalyticsSDK.GameAnalytics.SetCustomDimension01(Session.Instance.Status.ToString());
	}

    /// <summary>
    /// Refreshes only the ad-state dimension; dimension 01 keeps whatever SessionStatusDidChange
    /// last set.
    /// </summary>
    public void AdFreeChanged(Notification note) {
        GameAnalyticsSDK.GameAnalytics.SetCustomDimension02(Session.Instance.IsAdFree ? "AdFree" : "Ads");
    }

	// GA

	private string GetUserID () {
		if (Session.Instance.IsRegisteredUser) {
			return LocalUser.Instance.uuid;
		} else {
			return SystemInfo.deviceUniqueIdentifier;
		}
	}

	// Analytics

	public void TrackEvent (string key) {
		PostEvent(key, null);
	}

	/// <summary>
	/// Arguments are read as alternating name, value pairs: ("format", "banner", "provider", "x")
	/// becomes {format: banner, provider: x}. An odd count logs and drops the event, and a repeated
	/// name makes Dictionary.Add throw.
	/// </summary>
	public void TrackEvent (string key,  params string[] args) {
        if (args == null || args.Length == 0) {
            TrackEvent(key);
            return;
        }
        if (args.Length % 2 == 1) {
            Debug.Log(string.Format("AnalyticsManager.TrackEvent Invalid Params {0}", Utilities.VerboseDescription(args)));
            return;
        }

        Dictionary<string, string> param = new Dictionary<string, string>();
		for (int i = 1; i < args.Length; i += 2) {
			param.Add(args[i-1], args[i]);
		}
        PostEvent(key, param);
	}

    public void TrackEvent (string key, Dictionary<string, string> args) {
        PostEvent(key, args);
    }

	public void TrackPurchase (string key, int amount) {
		if (!ShouldPostEvent ()) {
			return;
		}
		// Business event in USD whose amount is the integer passed and whose item type is the key;
		// Flurry then gets the same key with the amount as a string parameter.
		GameAnalyticsSDK.GameAnalytics.NewBusinessEvent("USD", amount, key, string.Empty, string.Empty);

		string purchaseEvent = key;
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("amount", amount.ToString());
		FlurryWrapper.TrackEvent(purchaseEvent, param, false);
	}

	/// <summary>
	/// Match parameters come first, then the detail under match-detail; a won classic match gives
	/// player-type, match-type, match-variant and match-detail=win.
	/// </summary>
	public void TrackMatchEvent (string eventKey, Match match, string detail = null) {
		Dictionary<string, string> args = GetParamsForMatch(match);
		if (!string.IsNullOrEmpty(detail)) {
			args.Add (AnalyticsKey.MatchDetail, detail);
		}
		TrackEvent (eventKey, args);
	}

	private Dictionary<string, string> GetParamsForMatch (Match match) {
		Dictionary<string, string> args = new Dictionary<string, string> ();
		if (Session.Instance.IsRegisteredUser) {
			args.Add (AnalyticsKey.PlayerType, AnalyticsKey.PlayerTypeRegisteredUser);
		} else {
			args.Add (AnalyticsKey.PlayerType, AnalyticsKey.PlayerTypeGuest);
		}
		// Checked in this order, with anything else falling through to "ai"; difficulty is added
		// separately and only for AIMatch.
		if (match is CasualMultiplayerMatch) {
			args.Add (AnalyticsKey.MatchType, AnalyticsKey.MatchTypeClassic);
		} else if (match is BlitzMultiplayerMatch) {
			args.Add (AnalyticsKey.MatchType, AnalyticsKey.MatchTypeBlitz);
		} else if (match is TutorialMatch) {
			args.Add (AnalyticsKey.MatchType, AnalyticsKey.MatchTypeTutorial);
		} else {
			args.Add (AnalyticsKey.MatchType, AnalyticsKey.MatchTypeAI);
		}
		args.Add (AnalyticsKey.MatchVariant, match.MatchType);
		if (match is AIMatch) {
			args.Add (AnalyticsKey.MatchDifficulty, ((AIMatch)match).DifficultyString ());
		}

		return args;
	}

	private void PostEvent (string key, Dictionary<string, string> dict) {
		if (! ShouldPostEvent ()) {
			return;
		}

		if (dict != null) {
			FlurryWrapper.TrackEvent (key, dict, false);
		} else {
			FlurryWrapper.TrackEvent(key, false);
		}

		// Ghetto tracking since GameAnalytics can't do custom params
		if (dict == null) {
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent (key, 0);
		} else {
			StringBuilder sb = new StringBuilder ();
			sb.AppendFormat (key);
			foreach (string value in dict.Values) {
				sb.AppendFormat (":{0}", value);
			}
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent (sb.ToString (), 0);
		}
	}


	private void PostEvent (string key) {
		PostEvent(key, null);
	}

	/// <summary>
	/// Development builds post nothing to either service, purchases included.
	/// </summary>
	private bool ShouldPostEvent () {
		return !Global.IsDevelopmentBuild;
	}


}
