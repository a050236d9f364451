/*
 * Builds an OAuth Authorization value signed with HMAC-SHA1, using a new nonce and timestamp on
 * every call.
 */
using System;

public class OAuthHeader
{
    public OAuthHeader()
    {
    }

    public static string Generate(Uri url, string key, string secret)
    {
        OAuth.OAuthBase oAuthBase = new OAuth.OAuthBase();
        string nonce = oAuthBase.GenerateNonce();
        string timestamp = oAuthBase.GenerateTimeStamp();
        string noParams = string.Empty;
        string noExtraHeaders = string.Empty;
        // The signature is computed with GET as the method and with empty token and token secret.
        // The second out value is placed straight after "OAuth ", followed by the quoted
        // signature.
        string signature = oAuthBase.GenerateSignature(url, key, secret, string.Empty, string.Empty, "GET", timestamp, nonce, OAuth.OAuthBase.SignatureTypes.HMACSHA1, out noParams, out noExtraHeaders);

        return "OAuth " + noExtraHeaders + ",oauth_signature=\"" + signature + "\"";
    }
}
