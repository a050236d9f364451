/// <summary>
/// Sets up mailboxes by creating one listener and subscribing a blitz challenge mailbox to it.
/// </summary>
public class LanroRiaMailboxes
{

    private MailboxListener _listener;

    public LanroRiaMailboxes()
    {
        Init();
    }

    private void Init()
    {
        _listener = new MailboxListener();
        var blitzChallengeMailbox = new BlitzChallengeMailbox(_listener);
    }
}
