namespace BestHTTP.SignalR
{
  /// <summary>
  /// SignalR connection states from Initial through authenticating, negotiating, connecting,
  /// connected and reconnecting to Closed.
  /// </summary>
  public enum ConnectionStates
  {
    Initial,
    Authenticating,
    Negotiating,
    Connecting,
    Connected,
    Reconnecting,
    Closed,
  }
}
