/*
 * Plain data holders for Unity URL requests and responses. An abstract base carries the URL, a GET
 * variant adds an optional parameter string, and a POST variant adds a byte body and a header
 * dictionary. The response holds the text, an error string and a timeout flag.
 */
using System.Collections.Generic;

public abstract class UnityURLRequest
{
    public string url;

    /// <summary>
    /// Protected, so requests are built through subclasses, which set url themselves.
    /// </summary>
    protected UnityURLRequest()
    {
        
    }
}



public class UnityURLGetRequest : UnityURLRequest
{

    /// <summary>
    /// Stays null when the single-argument constructor is used.
    /// </summary>
    public string parameters;
    
    public UnityURLGetRequest(string url)
    {
        this.url = url;
    }
    public UnityURLGetRequest(string url, string parameters)
    {
        this.url = url;
        this.parameters = parameters;
    }
}




public class UnityURLPostRequest : UnityURLRequest
{
    public byte[] postBody;
    public Dictionary<string, string> headers;

    public UnityURLPostRequest(string url, byte[] postBody, Dictionary<string, string> headers)
    {
        this.url = url;
        this.postBody = postBody;
        this.headers = headers;
    }
}




public class UnityURLResponse
{
    
    public string responseText;
    public string error;
    public bool didTimeOut;
    
    public UnityURLResponse(string responseText, string error, bool didTimeOut)
    {
        this.responseText = responseText;
        this.error = error;
        this.didTimeOut = didTimeOut;
    }
}
