/*
 * Static facade that forwards web view, email, SMS, alert and review-prompt requests from game
 * code to the Prime31 EtceteraAndroid plugin. It adds a few decisions of its own: which alert
 * overload to use, whether to prompt for a review now or on a schedule, and a fallback message
 * when SMS is unavailable.
 */
using Prime31;

public class EtceteraWrapper {
    public static void InlineWebViewShow(string url, int x, int y, int width, int height)
    {
        EtceteraAndroid.inlineWebViewShow(url, x, y, width, height);
    }
    
    public static void InlineWebViewClose()
    {
        EtceteraAndroid.inlineWebViewClose();
    }
    
    public static void InlineWebViewSetUrl(string url)
    {
        EtceteraAndroid.inlineWebViewSetUrl(url);
    }
    
    public static void InlineWebViewSetFrame(int x, int y, int width, int height)
    {
        EtceteraAndroid.inlineWebViewSetFrame(x, y, width, height);
    }
    
    public static void ShowWebPage(string url, bool showIOSControls, bool disableAndroidTitle, string title = "")
    {
        EtceteraAndroid.showCustomWebView( url, disableAndroidTitle, false );
    }

    public static void ShowEmailComposer(string toAdress, string subject, string body, bool isHTML) {
        EtceteraAndroid.showEmailComposer(toAdress, subject, body, isHTML);
    }

    /// <summary>
    /// Checks availability first, so a device without SMS support gets an in-game Alert dialog
    /// instead of a composer; that dialog's callback ignores which button was pressed.
    /// </summary>
    public static void ShowSMSComposer(string body) {
        if (EtceteraAndroid.isSMSComposerAvailable())
        {
            EtceteraAndroid.showSMSComposer(body);
        }
        else
        {
            Alert.Instance.Show("Oops", "This is not a phone. Cannot send a SMS.", delegate(int buttonIndex) {}, false);
        }
    }

    public static void ShowAlert(string title, string message, string positiveButton = "Ok", string negativeButton = "")
    {
        // A null or empty negativeButton selects the single-button overload, so the default call
        // ShowAlert(title, message) shows only an Ok button; any other text adds a second button.
        if(string.IsNullOrEmpty(negativeButton))
        {
            EtceteraAndroid.showAlert(title, message, positiveButton);
        } 
        else 
        {
            EtceteraAndroid.showAlert(title, message, positiveButton, negativeButton);
        }
    }

    public static void AskForReview(string title, string message, string iTunesAppId, int launchCount = 0, int hoursUntilFirstPrompt = 0, int hoursBetweenPrompts = 0, bool isAmazonAppStore = false)
    {
        // The review prompt is shown immediately only when all three thresholds are zero, which
        // are the defaults. Any nonzero value, for example launchCount 3 with both hour values 0,
        // hands all three values to the plugin's scheduled askForReview instead.
        if (launchCount == 0 && hoursUntilFirstPrompt == 0 && hoursBetweenPrompts == 0)
        {
            EtceteraAndroid.askForReviewNow(title, message, isAmazonAppStore);
        }
        else
        {
            EtceteraAndroid.askForReview(launchCount, hoursUntilFirstPrompt, hoursBetweenPrompts, title, message, isAmazonAppStore);
        }
    }

    public static int GetBadgeCount() {
        return 0;
    }
    
    public static void SetBadgeCount(int badgeCount) { }
}
