namespace BestHTTP.ServerSentEvents
{
  /// <summary>
  /// Event source states from Initial through Connecting, Open, Retrying and Closing to Closed.
  /// </summary>
  public enum States
  {
    Initial,
    Connecting,
        Open,
        Retrying,
        Closing,
        Closed,
  }
}
