namespace BestHTTP.SignalR
{
  /// <summary>
  /// SignalR transports: WebSocket, server-sent events or long polling, with WebSocket as zero.
  /// </summary>
  public enum TransportTypes
  {
    WebSocket,
    ServerSentEvents,
    LongPoll,
  }
}
