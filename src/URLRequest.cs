/*
 * Base for URL requests; Send passes the request and its completion straight to
 * URLClient.MakeRequest.
 */
using System;

public class URLRequest
{
    public string url;

    public URLRequest()
    {
        return;
    }

    public void Send(Action<URLResponse> completion)
    {
        URLClient.MakeRequest(this, completion);
    }
}
