using UnityEngine;

/// <summary>
/// LifeStreet interstitials and videos, served by the web page around the web build. There is no
/// load step, so its ads are ready on the web and never on a device.
/// </summary>
public class LifeStreetAdManager : AdManagerBase
{
	private static LifeStreetAdManager _instance;
	private static object _syncRoot = new System.Object();

	public static LifeStreetAdManager Instance
	{
		get
		{
			if ( _instance == null )
			{
				lock ( _syncRoot )
				{
					if ( _instance == null )
						_instance = new LifeStreetAdManager();
				}
			}

			return _instance;
		}
	}

	// Marked showing first: with an ad blocker the wrapper reports the dismissal at once.
	public override void DisplayInterstitialAd()
	{
		base.DisplayInterstitialAd();
		LifeStreetAdWrapper.ShowInterstitialAd();
	}

	protected override bool TryCacheInterstitialAd()
	{
		return Global.Platform == Platform.Web;
	}

	public override void DisplayVideoAd()
	{
		base.DisplayVideoAd();
		LifeStreetAdWrapper.ShowVideoAd();
	}

	protected override bool TryCacheVideoAd()
	{
		return Global.Platform == Platform.Web;
	}

	protected override void RegisterEvents()
	{
		LifeStreetAdWrapper.InterstitialAdDismissed += InterstitialAdDismissed;
		LifeStreetAdWrapper.VideoAdDismissed += VideoAdDismissedEventHandler;
	}

	protected override void UnRegisterEvents()
	{
		LifeStreetAdWrapper.InterstitialAdDismissed -= InterstitialAdDismissed;
		LifeStreetAdWrapper.VideoAdDismissed -= VideoAdDismissedEventHandler;
	}

	private void VideoAdDismissedEventHandler()
	{
		VideoAdDismissed( true );
	}
}
