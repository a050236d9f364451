/*
 * Carries a POST body as raw bytes plus optional headers; when sent, a null headers dictionary is
 * replaced by a new one.
 */
using System.Collections.Generic;

public class URLPostRequest : URLRequest
{
    public byte[] postBody;
    public Dictionary<string, string> headers;

    public URLPostRequest(string url, byte[] postBody, Dictionary<string, string> headers)
    {
        this.url = url;
        this.postBody = postBody;
        this.headers = headers;
    }
}
