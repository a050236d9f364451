namespace BestHTTP.SocketIO.Transports
{
  /// <summary>
  /// Socket.IO transport states: connecting, opening, open, closed and paused, numbered from zero.
  /// </summary>
  public enum TransportStates
  {
    Connecting,
    Opening,
    Open,
    Closed,
    Paused,
  }
}
