/*
 * Builds a signature from one raw key/value entry and chooses the message class from its
 * sub-product. Only "blitz" yields a message; every other value, including null, yields null.
 */
using System.Collections.Generic;

public class MailboxMessageFactory {

    public MailboxMessageFactory() {

    }

    public MailboxMessage Create(KeyValuePair<string, object> rawData) {

        var signature = new MailboxMessageSignature(rawData);
        return CreateMailboxMessage(signature);
    }

    private MailboxMessage CreateMailboxMessage(MailboxMessageSignature signature)
    {
        switch (signature.subProduct)
        {
            case "blitz":
                return new BlitzMailboxMessage(signature);
            default:
                return null;
        }
    }
}
