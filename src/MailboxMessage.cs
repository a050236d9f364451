/*
 * Wraps a parsed signature and exposes its fields read-only; subclasses such as the blitz message
 * read Remainder to parse further detail.
 */
using System.Collections.Generic;

public class MailboxMessage
{
    private MailboxMessageSignature _signature;

    public MailboxMessage(MailboxMessageSignature signature)
    {
        _signature = signature;
    }

    public string Company
    {
        get { return _signature.company; }
    }

    public string Product
    {
        get { return _signature.product; }
    }

    public string SubProduct
    {
        get { return _signature.subProduct; }
    }

    /// <summary>
    /// This is protected so that only subclasses parse this tail of the key.
    /// </summary>
    protected string Remainder
    {
        get { return _signature.remainder; }
    }

    public Dictionary<string, object> Data
    {
        get { return _signature.data; }
    }

    /// <summary>
    /// This is the full raw key, which the listener uses for duplicate detection.
    /// </summary>
    public string Key
    {
        get { return _signature.key; }
    }

    public override string ToString()
    {
        return string.Format("-- mailbox message --\nsignature: {0}\n\n", _signature.ToString());
    }

}
