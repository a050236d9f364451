namespace BestHTTP.SignalR
{
  /// <summary>
  /// SignalR request kinds, Negotiate through Ping, passed to URI building and request preparation.
  /// </summary>
  public enum RequestTypes
  {
    Negotiate,
    Connect,
    Start,
    Poll,
    Send,
    Reconnect,
    Abort,
    Ping,
  }
}
