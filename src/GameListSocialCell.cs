/*
 * Cell whose four buttons send invites through Facebook, email or SMS, or open a community web
 * page.
 */
using UnityEngine;

public class GameListSocialCell : MonoBehaviour
{
	public Button InviteFacebookButton;
	public Button InviteEmailButton;
	public Button InviteSMSButton;
	public Button CommunityButton;

	/// <summary>
	/// Start runs only once per component, so these handlers are added just once.
	/// </summary>
	public void Start ()
	{
		InviteFacebookButton.OnTap += InviteViaFacebook;
		InviteEmailButton.OnTap += InviteViaEmail;
		InviteSMSButton.OnTap += InviteViaSMS;
		CommunityButton.OnTap += ShowFacebookPage;
	}
	
	public void InviteViaFacebook( Button button)
	{
		SocialSharing.InviteViaFacebook(null);
	}

	public void InviteViaEmail( Button button)
	{
		SocialSharing.InviteViaEmail();
	}

	public void InviteViaSMS( Button button)
	{
		SocialSharing.InviteViaSMS();
	}

	public void ShowFacebookPage( Button button)
	{
		EtceteraWrapper.ShowWebPage("http://www.facebook.com/pages/ExamplePage/000000000000000", false, false, string.Empty);
	}
}
