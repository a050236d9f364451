/// <summary>
/// Reads a blitz message's match ID and notification name from the signature's remainder. A
/// remainder of "m1.challenge" sets matchID "m1" and notification "challenge". Further dotted parts
/// are ignored, and missing parts leave the fields null.
/// </summary>
public class BlitzMailboxMessage : MailboxMessage
{
    public string matchID;
    public string notification;

    public BlitzMailboxMessage(MailboxMessageSignature signature)
        : base(signature)
    {
        // A remainder may be unset: a key with four or fewer parts leaves it null.
        if (Remainder != null)
        {
            ParseDomainKey(Remainder);
        }
    }

    private void ParseDomainKey(string domainKey)
    {
        var components = domainKey.Split(new[] { '.' });
        if (components.Length > 0)
        {
            matchID = components[0];
        }
        if (components.Length > 1)
        {
            notification = components[1];
        }
    }

    public override string ToString()
    {
        return string.Format("{0}\n-- blitz mailbox message --\nmatch ID: {1}\nnotification: {2}\n\n", base.ToString(), matchID, notification);
    }
}
