// Stand-in for the AppLovin plugin: blank interstitial and rewarded video, events sent as the Unity message onAppLovinEventReceived.
using UnityEngine;

public static class AppLovin
{
	static string _listenerName;
	static bool _hasInterstitial, _hasVideo;

	/// <summary>
	/// Does nothing in this stub; the real plugin starts the AppLovin SDK here.
	/// </summary>
	public static void InitializeSdk() { }

	public static void SetUnityAdListener(string gameObjectName) { _listenerName = gameObjectName; }

	/// <summary>
	/// Verbose logging is ignored here.
	/// </summary>
	public static void SetVerboseLoggingOn(string verbose) { }

	public static void PreloadInterstitial()
	{
		BlankAd.Print("AppLovin interstitial requested");
		BlankAd.Later(() => { _hasInterstitial = true; Send("LOADEDINTER"); });
	}

	public static bool HasPreloadedInterstitial() { return _hasInterstitial; }

	public static void ShowInterstitial()
	{
		if (!_hasInterstitial) return;
		_hasInterstitial = false;
		BlankAd.ShowFullScreen("AppLovin interstitial", completed => Send("HIDDENINTER"));
	}

	public static void LoadRewardedInterstitial()
	{
		BlankAd.Print("AppLovin rewarded video requested");
		BlankAd.Later(() => { _hasVideo = true; Send("LOADEDREWARDED"); });
	}

	public static bool IsPreloadedInterstitialVideo() { return _hasVideo; }

	public static void ShowRewardedInterstitial()
	{
		if (!_hasVideo) return;
		_hasVideo = false;
		Send("VIDEOBEGAN");
		BlankAd.ShowFullScreen("AppLovin rewarded video", completed =>
		{
			Send("VIDEOSTOPPED");
			Send(completed ? "REWARDAPPROVED" : "USERCLOSEDEARLY");
			Send("HIDDENREWARDED");
		});
	}

	static void Send(string eventString)
	{
		GameObject listener = _listenerName == null ? null : GameObject.Find(_listenerName);
		if (listener != null) listener.SendMessage("onAppLovinEventReceived", eventString, SendMessageOptions.DontRequireReceiver);
	}
}
