/*
 * Handles a tap on the challenge panel by asking the player whether to take the challenge. With no
 * known opponent, a two-button alert offers Decline or Accept. With an opponent, a third choice
 * leads to a decline-and-mute confirmation whose Cancel reopens the first prompt. Accept or
 * decline goes to the match with a loading indicator, and on success the panels hide and either
 * the match loads or the next panel is shown.
 */
using UnityEngine;

public class ChallengeGameCTAView : ExistingGameCTAView
{
    protected override void ButtonTapped(Button button)
    {
        string title = "Challenge!";
        string message = "You've been challenged";

        if (_match.Opponent == null) {
            Alert.Instance.Show(title, message, "Decline", "Accept", delegate(int buttonIndex) {
                // Button indices follow the label order, so index 1 is Accept and index 0 is
                // Decline.
                bool decision = buttonIndex == 1;
                AcceptMatch(decision);
            }, false);
        } else {
            title = _match.Opponent.LongDisplayName;
            message = string.Format("{0}", _match.MatchType);

            Alert.Instance.Show(title, message, "Decline", "Accept", "Decline and Mute Player", delegate(int buttonIndex) {
                if (buttonIndex == 2) {
                    // Index 2 is the decline-and-mute button, and the confirmation opens after a
                    // 0.25-second delay instead of from inside the first alert's callback.
                    CoroutineProxy.Instance.DelayedLambda(0.25f, () => { ShowDeclineAndMuteAlert(); });
                } else {
                    bool decision = buttonIndex == 1;
                    AcceptMatch(decision);
                }
            }, false);
        }
    }

    private void ShowDeclineAndMuteAlert()
    {
        Alert.Instance.Show("Are you sure?", "We will hide their name, disable chat, and block future challenges between you.", "Cancel", "Mute!", delegate(int buttonIndex) {
            if (buttonIndex == 0) {
                // Cancel reopens the first prompt after the same delay; ButtonTapped never reads
                // its argument, so null is passed.
                CoroutineProxy.Instance.DelayedLambda(0.25f, () => { ButtonTapped(null); });
            } else {
                HideNextCTAView();
                // The panels hide first, and the next panel is shown with a forced refresh
                // whatever the block response says.
                _match.Opponent.Block((ModelResponse response) => {
                    ShowNextCTAView(true);
                });
            }
        }, false);
    }

    private void AcceptMatch(bool accept)
    {
        Successometer.Instance.Show("Loading...");

        // On a timeout or failure the indicator reports it, and the panels stay as they are.
        _match.Accept(accept, delegate(ModelResponse response) {
            if (response.IsSuccess) {
                Successometer.Instance.Hide();
                HideNextCTAView();
                if (accept) {
                    LoadMatch();
                } else {
                    ShowNextCTAView(false);
                }
            } else if (response.IsTimeout) {
                Successometer.Instance.TimeoutAndHide();
            } else {
                Successometer.Instance.FailAndHide();
            }
        });
    }

    private void ShowNextCTAView(bool forceRefresh = false)
    {
        GameController.Instance.ShowCTAView(forceRefresh);
    }

    private void HideNextCTAView()
    {
        GameController.Instance.gameView.ctaViewManager.HideAll(CTAViewManager.Animated, CTAViewManager.DontKeepHidden);
    }
}
