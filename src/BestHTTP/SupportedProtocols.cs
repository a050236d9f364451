namespace BestHTTP
{
  /// <summary>
  /// Protocol kinds HTTP, WebSocket and server-sent events, with Unknown as zero.
  /// </summary>
  public enum SupportedProtocols
  {
    Unknown = 0,
    HTTP = 1,
    WebSocket = 2,
    ServerSentEvents = 3,
  }
}
