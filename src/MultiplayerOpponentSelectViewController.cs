/*
 * Extends opponent selection with two ways to choose a specific opponent: a Facebook friend or a
 * previous opponent. Each path marks the match as not random and passes the same match object to
 * the next screen, so choices made there land on the match this screen was given. The handlers are
 * attached and detached alongside the base buttons.
 */
using UnityEngine;

public class MultiplayerOpponentSelectViewController : OpponentSelectViewController
{
    public Button PlayFacebookFriendButton = null;
    public Button PlayPreviousOpponentButton = null;

    protected override void ButtonSetup()
    {
        base.ButtonSetup();

        PlayFacebookFriendButton.OnTap += PlayFacebookFriend;
        PlayPreviousOpponentButton.OnTap += PlayPreviousOpponent;
    }

    protected override void ButtonCleanUp()
    {
        PlayFacebookFriendButton.OnTap -= PlayFacebookFriend;
        PlayPreviousOpponentButton.OnTap -= PlayPreviousOpponent;

        base.ButtonCleanUp();
    }

    /// <summary>
    /// Continues only if the session is Facebook-authorised once the connect callback runs;
    /// otherwise nothing is pushed and the match is not changed.
    /// </summary>
    public void PlayFacebookFriend(Button button)
    {
        Session.Instance.ConnectToFacebook(
            delegate
            {
                if (!Session.Instance.IsFacebookAuthed)
                {
                    return;
                }

                Push(RootView.Instance.AppNavController.FacebookFriendsViewController,
                    delegate(ViewController vc)
                    {
                        FacebookFriendsViewController facebookFriendsVC = vc as FacebookFriendsViewController;

                        if (facebookFriendsVC != null)
                        {
                            // isRandom is cleared only when the pushed controller has the expected
                            // type.
                            this.match.isRandom = false;
                            facebookFriendsVC.match = this.match;
                        }
                    });
            });
    }

    public void PlayPreviousOpponent(Button button)
    {
        Push(RootView.Instance.AppNavController.PreviousOpponentsViewController, delegate(ViewController vc)
        {
            PreviousOpponentsViewController previousOpponentsVC = vc as PreviousOpponentsViewController;

            if (previousOpponentsVC != null)
            {
                // Opens the list in Challenge mode so that picking an entry applies to this match.
                previousOpponentsVC.viewMode = PreviousOpponentsViewController.ViewMode.Challenge;
                this.match.isRandom = false;
                previousOpponentsVC.match = this.match;
            }
        });
    }
}
