/*
 * Describes a GET request. The parameters string is appended directly to the url when the request
 * is sent, so any separator must come from one of the two.
 */
using System.Collections.Generic;

public class URLGetRequest : URLRequest
{
    public string parameters;

    public URLGetRequest(string url)
    {
        this.url = url;
    }

    public URLGetRequest(string url, string parameters)
    {
        this.url = url;
        this.parameters = parameters;
    }

    public URLGetRequest(string url, Dictionary<string, object> prams)
    {
        this.url = url;
        parameters = prams.ToURLString();
    }
}
