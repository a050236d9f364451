/*
 * Splits a dotted raw key into company, product, sub-product and remainder fields, and keeps the
 * entry's value as the data payload. Fields for parts the key lacks stay null, so a two-part key
 * sets only company.
 */
using System;
using System.Collections.Generic;

public class MailboxMessageSignature
{
    public string key;
    public string company;
    public string product;
    public string subProduct;
    public string remainder;
    public Dictionary<string, object> data; 

    public MailboxMessageSignature(KeyValuePair<string, object> rawData)
    {
        key = rawData.Key;
        ParseDomainKey(rawData);
    }

    /// <summary>
    /// "x.melvenex.domino.blitz.m1.challenge" gives company "melvenex", product "domino",
    /// subProduct "blitz" and remainder "m1.challenge". Part 0 is never stored.
    /// </summary>
    private void ParseDomainKey(KeyValuePair<string, object> rawData)
    {
        var components = rawData.Key.Split(new[] { '.' });
        if (components.Length > 1)
        {
            company = components[1];
        }
        if (components.Length > 2)
        {
            product = components[2];
        }
        if (components.Length > 3)
        {
            subProduct = components[3];
        }

        if (components.Length > 4)
        {
            var temp = components[4];
            // Parts five onward are rejoined with dots, so the remainder keeps its separators: the
            // parts "m1", "challenge" and "x" give "m1.challenge.x".
            for (var i = 5; i < components.Length; i++)
            {
                temp += String.Format(".{0}", components[i]);
            }
            remainder = temp;
        }

        // Data is null when the entry's value is not a dictionary with string keys and object
        // values.
        data = rawData.Value as Dictionary<string, object>;
    }

    public override string ToString()
    {
        return String.Format("-- mailbox message signature --\nkey: {0}\ncompany: {1}\nproduct: {2}\nsubProduct: {3}\nremainder: {4}\ndata: {5}\n\n"
            , key, company, product, subProduct, remainder, data.ToFriendlyString());
    }

}
