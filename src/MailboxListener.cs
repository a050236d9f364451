/*
 * Receives batches of raw mailbox entries from the client and turns each entry into a typed
 * message through the factory. DidReceiveMailboxMessage is raised for each message that passes
 * validation. Keys of dispatched messages are kept in _handledMessages, so a key seen again in a
 * later batch is dropped.
 */
using System.Collections.Generic;
using System;

public class MailboxListener {

    private List<string> _handledMessages;
    private MailboxMessageFactory _mailboxMessageFactory;

    public event Action<MailboxMessage> DidReceiveMailboxMessage;

    public MailboxListener()
    {
        Init();
    }

    private void Init()
    {
        _handledMessages = new List<string>();
        _mailboxMessageFactory = new MailboxMessageFactory();

        LanroRia.Client.DidReceiveMailboxMessage += ReceivedMailboxMessage;
    }

    private void ReceivedMailboxMessage(Dictionary<string, object> body)
    {

        if (body == null)
        {
            return;
        }

        foreach (var message in body)
        {

            if (string.IsNullOrEmpty(message.Key))
            {
                continue;
            }

            MailboxMessage mailboxMessage = _mailboxMessageFactory.Create(message);
            if (IsMessageValid(mailboxMessage))
            {
                if (DidReceiveMailboxMessage != null)
                {
                    DidReceiveMailboxMessage(mailboxMessage);
                }
                // The key is recorded only after subscribers run; if one throws, the key stays
                // unrecorded and the rest of the batch is not processed.
                _handledMessages.Add(mailboxMessage.Key);
            }
        }
    }

    private bool IsMessageValid(MailboxMessage message)
    {

        // The factory returns null for sub-products other than blitz, so this check also filters
        // out unknown message types.
        if (message == null)
        {
            return false;
        }

        if (!IsCompanyAllowed(message.Company))
        {
            return false;
        }

        if (!IsProductAllowed(message.Product))
        {
            return false;
        }

        // Duplicates are found by a linear scan of every key handled so far; the list is only ever
        // added to.
        if (HasMessageBeenHandled(message.Key))
        {
            return false;
        }

        return true;
    }

    private bool IsCompanyAllowed(string company)
    {
        switch (company)
        {
            case "melvenex":
                return true;
            default:
                return false;
        }
    }

    private bool IsProductAllowed(string product)
    {
        switch (product)
        {
            case "domino":
                return true;
            default:
                return false;
        }
    }

    private bool HasMessageBeenHandled(string key)
    {
        for (var i = 0; i < _handledMessages.Count; i++)
        {
            if (_handledMessages[i] == key)
            {
                return true;
            }
        }
        return false;
    }

}
