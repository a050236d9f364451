/*
 * Defines HTTP method name constants and a BestHTTP extension that renders a response's status,
 * message, cache flag, headers and body as multi-line text.
 */
using BestHTTP;

public static class HTTPMethod
{
  public static readonly string Post = "POST";
  public static readonly string Get = "GET";
}

public static class HTTPResponseExtensions
{
  public static string Description(this HTTPResponse response)
  {
    var description = new System.Text.StringBuilder();
    description.AppendFormat("Status code: {0}\n", response.StatusCode);
    description.AppendFormat("Message: {0}\n", response.Message);
    description.AppendFormat("IsFromCache: {0}\n", response.IsFromCache);
    description.AppendFormat("Headers: {0}\n", Utilities.VerboseDescription(response.Headers));
    // DataAsText includes the whole body, so the output grows with the response size.
    description.AppendFormat("DataAsText: {0}\n", response.DataAsText);
    return description.ToString();
  }
}
