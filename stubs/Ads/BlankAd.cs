// Stand-in for the ad networks' device side: blank banners and full-screen ads that load on a later frame, show, and close.
using System;
using System.Collections;
using UnityEngine;

public static class BlankAd
{
	public const float FullScreenSeconds = 3f;

	static BlankAdRunner _runner;
	static Action<bool> _closeFullScreen;

	public static void Print(string line) { UnityEngine.Handset.Show("ad " + line); }

	/// <summary>Runs the SDK's callback on the next frame, as the native side would.</summary>
	public static void Later(Action callback) { MainThread.Post(callback); }

	public static void After(float seconds, Action callback)
	{
		if (_runner == null)
		{
			var go = new GameObject("BlankAdRunner");
			UnityEngine.Object.DontDestroyOnLoad(go);
			_runner = go.AddComponent<BlankAdRunner>();
		}
		_runner.StartCoroutine(Wait(seconds, callback));
	}

	static IEnumerator Wait(float seconds, Action callback)
	{
		yield return new WaitForSeconds(seconds);
		callback();
	}

	/// <summary>
	/// Shows a blank full-screen ad; it closes by itself after FullScreenSeconds and calls closed(true),
	/// or earlier through Back, which calls closed(false).
	/// </summary>
	public static void ShowFullScreen(string what, Action<bool> closed)
	{
		Print(what + " shown");
		Action<bool> close = null;
		close = (completed) =>
		{
			if (_closeFullScreen != close) return;
			_closeFullScreen = null;
			Print(what + (completed ? " closed" : " closed early"));
			closed(completed);
		};
		_closeFullScreen = close;
		After(FullScreenSeconds, () => close(true));
	}

	/// <summary>The device's back key: closes an open full-screen ad early. False when none is open.</summary>
	public static bool Back()
	{
		if (_closeFullScreen == null) return false;
		_closeFullScreen(false);
		return true;
	}
}

/// <summary>Runs the blank ads' timers.</summary>
public class BlankAdRunner : MonoBehaviour { }

/// <summary>A blank banner: loads on the next frame and prints when it is shown, hidden or removed.</summary>
public class BlankBanner
{
	readonly string _name;
	bool _isVisible;

	public BlankBanner(string name) { _name = name; }

	public bool IsLoaded { get; private set; }

	public void Load(Action loaded)
	{
		BlankAd.Print(_name + " banner requested");
		BlankAd.Later(() => { IsLoaded = true; loaded(); });
	}

	public void Show(bool visible)
	{
		if (!IsLoaded || _isVisible == visible) return;
		_isVisible = visible;
		BlankAd.Print(_name + " banner " + (visible ? "shown" : "hidden"));
	}

	public void Remove()
	{
		if (_isVisible) BlankAd.Print(_name + " banner removed");
		_isVisible = false;
		IsLoaded = false;
	}
}
