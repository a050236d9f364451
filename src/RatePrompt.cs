/*
 * Decides when to ask the player to rate the game and records the answer, keeping a start date, a
 * launch count, a build number and a rated flag in static fields that are loaded from and saved to
 * ObscuredPrefs. OnApplicationLaunch must run first so the fields hold stored values.
 * PromptIfNeeded shows RatePromptView when either the day or the launch threshold is met, and the
 * player's choice comes back through its callback.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public static class RatePrompt
{
	#region Variables

	/// <summary>
	/// When true, CheckForUpdatedVersion returns at once, so the per-build reset never runs.
	/// </summary>
	public static bool ShouldRepromptNewVersions;
	public static int DaysUntilPrompt = 3;
	public static int LaunchesUntilPrompt = 10;

	private static string _updateOrLastPromptDateKey = "RatePrompt._updateOrLastPromptDate";
	private static string _currentBuildKey = "RatePrompt._currentBuild";
	private static string _launchesSinceUpdateOrLastPromptKey = "RatePrompt._launchesSinceUpdateOrLastPrompt";
	private static string _hasRatedThisVersionKey = "RatePrompt._hasRatedThisVersion";

	private static DateTime _updateOrLastPromptDate;
	private static int _currentBuild;
	private static int _launchesSinceUpdateOrLastPrompt;
	private static bool _hasRatedThisVersion;
	private static DateTime _lastPauseTime;

	#endregion

	#region Life cycle

	public static void OnApplicationLaunch()
	{
		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			return;
		}

		LoadFromPlayerPrefs();
		CheckForUpdatedVersion();

		_launchesSinceUpdateOrLastPrompt++;

		SaveToPlayerPrefs();
	}

	public static void OnApplicationPause()
	{
		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			return;
		}

		// While a purchase is in progress the pause is ignored: nothing is saved and
		// _lastPauseTime keeps its old value, so the next resume is measured from an earlier
		// pause.
		if (AdFreeIAPManager.Instance.IsCurrentlyPurchasing)
		{
			return;
		}

		SaveToPlayerPrefs();

		_lastPauseTime = DateTime.Now;
	}

	public static void OnApplicationResume()
	{
		if (Application.platform == RuntimePlatform.WebGLPlayer)
		{
			return;
		}

		// A resume counts as a launch only after more than five minutes away, and the count stays
		// in memory until the next save. If no pause was recorded, _lastPauseTime is
		// DateTime.MinValue and this check passes.
		if ((DateTime.Now - _lastPauseTime).TotalMinutes > 5f)
		{
			_launchesSinceUpdateOrLastPrompt++;
		}
	}

	#endregion

	#region Rate

	public static void PromptIfNeeded()
	{
		if (ShouldRate())
		{
			ShowRatePrompt();
		}
	}

	private static void ShowRatePrompt()
	{
		RatePromptView.Instance.Show(delegate(RatePromptView.RatePromptAction action)
		{
			switch (action)
			{
				case RatePromptView.RatePromptAction.Rate:
					Rate();
					break;
				case RatePromptView.RatePromptAction.RemindMeLater:
					RemindMeLater();
					break;
				case RatePromptView.RatePromptAction.NoThanks:
					// Declining is stored like rating, so ShouldRate stays false until the build
					// reset clears the flag, but no store page is opened.
					_hasRatedThisVersion = true;
					SaveToPlayerPrefs();
					break;
			}
		});
	}

	private static void RemindMeLater()
	{
		// Restarting both counters makes the next prompt wait another DaysUntilPrompt days or
		// LaunchesUntilPrompt launches, whichever comes first.
		_updateOrLastPromptDate = DateTime.Now;
		_launchesSinceUpdateOrLastPrompt = 0;

		SaveToPlayerPrefs();
	}

	private static void Rate()
	{
		_hasRatedThisVersion = true;

		SaveToPlayerPrefs();

		Application.OpenURL(Global.RateURL);
	}

	#endregion

	#region Decision

	private static bool ShouldRate()
	{
		if (Global.Platform == Platform.Web)
		{
			return false;
		}


		// If asked about this version, don't ask again.

		if (_hasRatedThisVersion)
		{
			return false;
		}


		// If we've waited long enough...

		TimeSpan span = DateTime.Now - _updateOrLastPromptDate;
		// Either threshold alone is enough: with the defaults, a date four days old prompts even
		// on the first launch, and ten launches prompt on the same day.
		if (span.TotalDays >= DaysUntilPrompt)
		{
			return true;
		}


		// Or if we've launched enough times...

		if (_launchesSinceUpdateOrLastPrompt >= LaunchesUntilPrompt)
		{
			return true;
		}

		return false;
	}

	private static void CheckForUpdatedVersion()
	{
		if (ShouldRepromptNewVersions)
		{
			return;
		}

		if (_currentBuild < 331)
		{
			// They've launched since updating, reset...
			_currentBuild = 331;
			_launchesSinceUpdateOrLastPrompt = 0;
			_updateOrLastPromptDate = DateTime.Now;
			_hasRatedThisVersion = false;
			SaveToPlayerPrefs();
		}
	}

	#endregion

	#region Persistence

	private static void LoadFromPlayerPrefs()
	{
		if (ObscuredPrefs.HasKey(_updateOrLastPromptDateKey))
		{
			if (!DateTime.TryParse(ObscuredPrefs.GetString(_updateOrLastPromptDateKey), out _updateOrLastPromptDate))
			{
				// A saved date that no longer parses restarts the waiting period at this launch.
				_updateOrLastPromptDate = DateTime.Now;
			}
		} else {
			_updateOrLastPromptDate = DateTime.Now;
		}

		// The default of 331 means a first run without saved data never triggers the reset in
		// CheckForUpdatedVersion.
		_currentBuild = ObscuredPrefs.GetInt(_currentBuildKey, 331);
		_launchesSinceUpdateOrLastPrompt = ObscuredPrefs.GetInt(_launchesSinceUpdateOrLastPromptKey, 0);
		_hasRatedThisVersion = ObscuredPrefs.GetInt(_hasRatedThisVersionKey, 0) > 0;
	}

	private static void SaveToPlayerPrefs()
	{
		// The date is written with ToString and read with DateTime.TryParse, both using the current
		// culture's format.
		ObscuredPrefs.SetString(_updateOrLastPromptDateKey, _updateOrLastPromptDate.ToString());
		ObscuredPrefs.SetInt(_currentBuildKey, _currentBuild);
		ObscuredPrefs.SetInt(_launchesSinceUpdateOrLastPromptKey, _launchesSinceUpdateOrLastPrompt);
		ObscuredPrefs.SetInt(_hasRatedThisVersionKey, _hasRatedThisVersion ? 1 : 0);
	}
	#endregion
}
