/*
 * Receives callback strings, splits each into a placement name and an event code, and routes a few
 * codes to BurstlyWrapper's receive, fail and remove-interstitial methods.
 */
using UnityEngine;

public class BurstlyEventListener : MonoBehaviour
{
    /// <summary>
    /// Each value is a single bit, but CallbackAction compares the whole code with ==, so a
    /// combined code such as 3 (Succeeded | Failed) matches no case and falls to default.
    /// </summary>
    [System.FlagsAttribute]
    private enum BurstlyEvent
    {
        // a couple of our events as defined in the BurstlyEvent enum
        Succeeded = 0x01,
        Failed = 0x02,
        TakeoverFullscreen = 0x04,
        DismissFullscreen = 0x08,
        Hidden = 0x10,
        Shown = 0x20,
        Cached = 0x40,
        Clicked = 0x80
    }

    public void BurstlyCallback(string message){
        Debug.Log("burstly callback message:   "+message);
        string placementName = string.Empty;
        int eventInt = 0;
        // Expected form is "placement|code" with a decimal code; "Banner|64" yields placement
        // "Banner" and code 64 (Cached). A missing or unparsable code leaves eventInt at 0, which
        // also reaches default.
        string[] split = message.Split(new char[] { '|' });
        if (split.Length > 0) {
            placementName = split[0];
            if (split.Length > 1) {
                int.TryParse(split[1], out eventInt);
            }
        }
        Debug.Log("event type: "+eventInt.ToString("X"));

        // A message that starts with '|' gives an empty placement and stops here.
        if(string.IsNullOrEmpty(placementName)) return;

        CallbackAction(placementName, eventInt);
    }

    private void CallbackAction(string placement, int hexInt) 
    {
        switch (hexInt) 
        {
            // Success is forwarded only for the banner placement, while the Cached case forwards
            // any placement.
            case (int)BurstlyEvent.Succeeded:
                if (placement == "Domino! Banner") {
                    BurstlyWrapper.Instance.AdDidReceive(placement);
                }
                break;
            case (int)BurstlyEvent.Failed:
                BurstlyWrapper.Instance.AdDidFail(placement);
                break;
            case (int)BurstlyEvent.TakeoverFullscreen:
                break;
            case (int)BurstlyEvent.DismissFullscreen:
                if(placement == "Domino! Interstitial"){
                        BurstlyWrapper.Instance.RemoveInterstitialAd();
                    }
                break;
            case (int)BurstlyEvent.Hidden:
                break;
            case (int)BurstlyEvent.Shown:
                break;
            case (int)BurstlyEvent.Cached:
                    BurstlyWrapper.Instance.AdDidReceive(placement);
                break;
            case (int)BurstlyEvent.Clicked:
                if(placement == "Domino! Interstitial"){
                    BurstlyWrapper.Instance.RemoveInterstitialAd();
                }
                break;	
            default:
                // we didn't get an event we care about
                break;
        }
    }
}
