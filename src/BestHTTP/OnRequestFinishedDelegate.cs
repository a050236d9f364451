namespace BestHTTP
{
  /// <summary>
  /// Callback receiving the original request together with its response when it finishes.
  /// </summary>
  public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
