using UnityEngine;

/// <summary>
/// Wires the web list's two social buttons to Facebook invite and share, passing null to each call.
/// </summary>
public class WebGameListSocialCell : MonoBehaviour {
    public Button InviteFacebookButton;
    public Button ShareFacebookButton;

    public void Start() {
        InviteFacebookButton.OnTap += InviteViaFacebook;
        ShareFacebookButton.OnTap += ShareViaFacebook;
    }
    
    // -------------------
    // User Actions
    // -------------------

    public void InviteViaFacebook(Button button) {
        SocialSharing.InviteViaFacebook(null);
    }

    public void ShareViaFacebook(Button button) {
        SocialSharing.ShareViaFacebook(null);
    }
}
