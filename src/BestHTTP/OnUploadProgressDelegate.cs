namespace BestHTTP
{
  /// <summary>
  /// Upload progress callback passing uploaded amount and total length as long values.
  /// </summary>
  public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);
}
