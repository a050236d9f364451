public class Mailbox
{
    private MailboxListener _listener;

    public Mailbox(MailboxListener listener)
    {
        _listener = listener;
        Init();
    }

    private void Init()
    {
        // This binds the virtual method, so subclasses receive messages just by overriding it.
        _listener.DidReceiveMailboxMessage += DidReceiveMailboxMessage;
    }

    protected virtual void DidReceiveMailboxMessage(MailboxMessage message)
    {
        // do nothing, we want subclasses to override this
    }
}
