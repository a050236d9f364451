namespace BestHTTP.Forms
{
  /// <summary>
  /// Chooses form encoding: automatic, URL-encoded, multipart or Unity's own form.
  /// </summary>
  public enum HTTPFormUsage
  {
    Automatic,
    UrlEncoded,
    Multipart,
    Unity,
  }
}
