/*
 * Receives event strings from the AppLovin native layer on a Unity object, presumably the one
 * named in AppLovinWrapper.InitializeSdk. Each known string is mapped to one AppLovinWrapper
 * handler, which raises the matching static event.
 */
using UnityEngine;

public class AppLovinEventListener : MonoBehaviour
{
	/// <summary>
	/// Matching is exact and case-sensitive. Unknown strings are ignored, and eventString must not
	/// be null.
	/// </summary>
	public void onAppLovinEventReceived(string eventString)
	{
		if ( eventString.Equals("LOADEDINTER"))
		{
			AppLovinWrapper.InterstitialAdLoadedEventHandler();
		}

		// Rewarded Video
		else if (eventString.Equals("LOADEDREWARDED"))
		{
			AppLovinWrapper.VideoRewardAdLoadedEventHandler();
		}

		else if (eventString.Equals("LOADFAILED"))
		{
			// A load failure is always reported as an interstitial failure, whatever ad type was
			// loading.
			AppLovinWrapper.InterstitialAdFailedEventHandler();
		}

		else if (eventString.Equals("REWARDAPPROVED"))
		{
			AppLovinWrapper.VideoRewardAdApprovedEventHandler();
		}

		else if (eventString.Equals("REWARDTIMEOUT"))
		{
			// A reward timeout is the only string routed to the rewarded-video failure event.
			AppLovinWrapper.VideoRewardAdFailedEventHandler();
		}

		else if (eventString.Equals("VIDEOBEGAN"))
		{
			AppLovinWrapper.VideoAdBeganEventHandler();
		}

		else if (eventString.Equals("VIDEOSTOPPED"))
		{
			AppLovinWrapper.VideoAdStoppedEventHandler();
		}

		else if (eventString.Equals("HIDDENINTER"))
		{
			AppLovinWrapper.InterstitialAdDismissedEventHandler();
		}

		else if (eventString.Equals("HIDDENREWARDED"))
		{
			AppLovinWrapper.VideoRewardAdDismissedEventHandler();
		}

		else if (eventString.Equals("USERCLOSEDEARLY"))
		{
			AppLovinWrapper.VideoAdClosedEarlyEventHandler();
		}
	}
}
