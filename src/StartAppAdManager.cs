/*
 * Drives StartApp interstitials through StartAppAdWrapper on top of AdManagerBase.
 * TryCacheInterstitialAd asks the wrapper to load while nothing is cached and returns the cached
 * flag as it stands. The wrapper's loaded, failed and dismissed events go straight to the
 * base-class handlers.
 */
using UnityEngine;

/// <summary>
/// StartApp interstitials, through the StartAppAdWrapper on the scene object that listens for them.
/// </summary>
public class StartAppAdManager : AdManagerBase
{
	private static StartAppAdManager _instance;
	private static object _syncRoot = new System.Object();

	public static StartAppAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new StartAppAdManager();
				}
			}

			return _instance;
		}
	}

	public override void DisplayInterstitialAd()
	{
		base.DisplayInterstitialAd();
		StartAppAdWrapper.ShowAd();
	}

	protected override bool TryCacheInterstitialAd()
	{
		if ( !_hasCachedInterstitialAd )
			StartAppAdWrapper.LoadAd( null );

		return _hasCachedInterstitialAd;
	}

	protected override void RegisterEvents()
	{
		// The base-class methods are subscribed directly, so their signatures must match the
		// wrapper's events.
		StartAppAdWrapper.InterstitialAdLoaded += InterstitialAdDidLoad;
		StartAppAdWrapper.InterstitialAdFailed += InterstitialAdFailed;
		StartAppAdWrapper.InterstitialAdDismissed += InterstitialAdDismissed;
	}

	protected override void UnRegisterEvents()
	{
		StartAppAdWrapper.InterstitialAdLoaded -= InterstitialAdDidLoad;
		StartAppAdWrapper.InterstitialAdFailed -= InterstitialAdFailed;
		StartAppAdWrapper.InterstitialAdDismissed -= InterstitialAdDismissed;
	}
}
