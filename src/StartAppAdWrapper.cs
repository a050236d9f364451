using System;

using UnityEngine;

/// <summary>
/// Implements the StartApp listener interfaces and passes the events on as static C# events;
/// Instance is set in Awake and used as the listener.
/// </summary>
public class StartAppAdWrapper : MonoBehaviour, StartApp.StartAppWrapper.AdEventListener, StartApp.StartAppWrapper.AdDisplayListener 
{
	public static StartAppAdWrapper Instance;
	private bool _didGetAdHiddenEvent = false;

	public static event Action InterstitialAdLoaded;
	public static event Action InterstitialAdFailed;
	public static event Action InterstitialAdDismissed;

	// we obviously don't want out Unity MonoBehaviours to communicate with external static native libs. We need to pass the AdEventListener implementation to the StartAppWrapper 
	// and then pass the incoming events back to our Unity MonoBehaviour.
	public void Awake() 
	{
		Instance = this;
	}

	/// <summary>
	/// adHidden only sets a flag. The dismiss event is raised on the next Update, so subscribers
	/// run on Unity's main loop.
	/// </summary>
	public void Update()
	{
		if (_didGetAdHiddenEvent)
		{
			_didGetAdHiddenEvent = false;
			InterstitialAdDismissedEventHandler();
		}
	}

	// Interstitial
	public void InterstitialAdLoadedEventHandler()
	{
		if (InterstitialAdLoaded != null)
			InterstitialAdLoaded();
	}

	public void InterstitialAdFailedEventHandler()
	{
		if (InterstitialAdFailed != null)
			InterstitialAdFailed();
	}

	public void InterstitialAdDismissedEventHandler()
	{
		if (InterstitialAdDismissed != null)
			InterstitialAdDismissed();
	}

	/// <summary>
	/// adProp is not used; the load always goes through Instance.
	/// </summary>
	public static void LoadAd(StartAppWrapperiOS.STAInterstitialProperties adProp) 
	{
		StartApp.StartAppWrapper.loadAd(Instance);
	}
	
	public static void ShowAd() {
		StartApp.StartAppWrapper.showAd(Instance);
	}

	/// <summary>
	/// Always false, so callers can never treat a StartApp interstitial as ready.
	/// </summary>
	public static bool IsInterstitialAdAvailable()
	{
		return false;
	}

	public void onReceiveAd() 
	{
		InterstitialAdLoadedEventHandler();
	}
	
	public void onFailedToReceiveAd() 
	{
		InterstitialAdFailedEventHandler();
	}
	
	public void adHidden() 
	{
		_didGetAdHiddenEvent = true;
	}
	
	public void adDisplayed()
	{
	}
	
	public void adClicked()
	{
	}
}
