/// <summary>
/// Holds a request's result. responseText is null on an error or timeout, error carries the failure
/// text, and didTimeOut marks responses produced by the timer.
/// </summary>
public class URLResponse
{
    public string url;
    public string responseText;
    public string error;
    public bool didTimeOut;

    public URLResponse(string url, string responseText, string error, bool didTimeOut)
    {
        this.url = url;
        this.responseText = responseText;
        this.error = error;
        this.didTimeOut = didTimeOut;
    }
}
