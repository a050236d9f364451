namespace BestHTTP
{
  /// <summary>
  /// Download progress callback with downloaded amount and total length as ints, unlike upload's
  /// longs.
  /// </summary>
  public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);
}
