/*
 * Holds shared HTTP settings, including the timeout and user agent read by UnityURLClient. Each
 * request raises RequestWillStart, then goes to the BestHTTP client with the retry-on-timeout
 * flag.
 */
using System;

public static class URLClient
{
    public static string userAgentString;
    public static float timeout = 15f;
    public static bool shouldRetryOnTimeout = true;

    public static event Action RequestWillStart;

    public static void MakeRequest(URLRequest urlRequest, Action<URLResponse> completion)
    {
        if(RequestWillStart != null) {
            RequestWillStart();
        }
        BestHTTPURLClient.MakeRequest(urlRequest, shouldRetryOnTimeout, completion);
    }
}
