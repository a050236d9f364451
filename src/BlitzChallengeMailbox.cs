/*
 * Reacts to blitz challenge notifications. Each blitz message from the listener is filtered down
 * to the "challenge" notification and turned into a match with an optional opponent. The match is
 * then handed to the app's challenge alert handler.
 */
using System.Collections.Generic;

public class BlitzChallengeMailbox : Mailbox 
{
    private BlitzMultiplayerMatch _match;

    public BlitzChallengeMailbox(MailboxListener listener)
        : base(listener)
    {
    }

    protected override void DidReceiveMailboxMessage(MailboxMessage mailboxMessage)
    {
        var message = mailboxMessage as BlitzMailboxMessage;
        if (message == null)
        {
            return;
        }

        if (message.notification != "challenge")
        {
            return;
        }

        CreateMatch(message.Data);
        // _match is replaced on every challenge, so the alert handler always receives the match
        // built just above.
        AppController.Instance.blitzChallengeAlertHandler.Create(_match);
    }

    private void CreateMatch(Dictionary<string, object> data)
    {
        _match = new BlitzMultiplayerMatch(data);

        var opponentParticipant = GetUserDictionary(data);
        // An empty dictionary means neither opponent key was present, so no Participant is
        // attached.
        if (opponentParticipant.Count > 0)
        {
            _match.opponentParticipant = new Participant(opponentParticipant);
        }
    }

    private Dictionary<string, object> GetUserDictionary(Dictionary<string, object> data)
    {

        var userDictionary = new Dictionary<string, object>();

        if (data.ContainsKey<string>("opponent_uuid"))
        {
            // Payload keys are renamed to the names passed to Participant; a non-string value
            // becomes null.
            userDictionary.Add("player_uuid", data["opponent_uuid"] as string);
        }
        if (data.ContainsKey<string>("opponent_username"))
        {
            userDictionary.Add("username", data["opponent_username"] as string);
        }

        return userDictionary;
    }
}
