/*
 * Bridges LifeStreet ads running in the web page to Unity. On the Web platform it calls page
 * JavaScript functions to check for an ad blocker and to show ads, and it receives page callbacks
 * through AdBlockerCallback and OnAdEvent. When an ad blocker was reported, the show calls raise
 * the dismissed event at once, so waiting code carries on without an ad.
 */
using System;
using UnityEngine;

public class LifeStreetAdWrapper : MonoBehaviour
{	
	/// <summary>
	/// Set in Awake. The static show methods do not use it.
	/// </summary>
	public static LifeStreetAdWrapper Instance = null;
	
	public static event Action VideoAdDismissed;
	public static event Action InterstitialAdDismissed;

	private static bool _isBlockingAds = false;
	
	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		CheckForAdBlocker();
	}

	public void CheckForAdBlocker()
	{
		if (Global.Platform == Platform.Web)
		{
			Application.ExternalCall("CheckAdBlocker", new object[]{});
		}
	}

	/// <summary>
	/// Only the exact string "yes" turns blocking on. Any other value, including null, turns it
	/// off.
	/// </summary>
	public void AdBlockerCallback(string hasAdBlocker)
	{
			if (hasAdBlocker == "yes")
			{
				_isBlockingAds = true;
			}
			else
			{
				_isBlockingAds = false;
			}
	}

	/// <summary>
	/// Strings other than the two close events are ignored.
	/// </summary>
	public void OnAdEvent(string eventString)
	{
		if (eventString == "closed_video")
		{
			if (VideoAdDismissed != null)
			{
				VideoAdDismissed();
			}
		}
		else if (eventString == "closed_interstitial")
		{
			if (InterstitialAdDismissed != null)
			{
				InterstitialAdDismissed();
			}
		}
	}

	public static void ShowInterstitialAd()
	{
		if(_isBlockingAds)
		{
			if (InterstitialAdDismissed != null)
			{
				InterstitialAdDismissed();
			}
			return;
		}

		if (Global.Platform == Platform.Web)
		{
			Application.ExternalCall("ShowLsmAd", new object[]{});
		}
	}

	public static void ShowVideoAd()
	{
		if(_isBlockingAds)
		{
			if (VideoAdDismissed != null)
			{
				VideoAdDismissed();
			}
			return;
		}

        if (Global.Platform == Platform.Web)
        {
			// Randomly choose rewarded or skippable
			if (Mathf.Round(UnityEngine.Random.value) > 0)
			{
				Application.ExternalCall("ShowLsmVideoSkippable", new object[]{});
			}
			else
			{
				Application.ExternalCall("ShowLsmVideoRewarded", new object[]{});
			}
        }
	}
}
