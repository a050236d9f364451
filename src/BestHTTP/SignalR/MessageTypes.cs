namespace BestHTTP.SignalR
{
  /// <summary>
  /// SignalR server message kinds, from keep-alive and data to result, failure, method call and
  /// progress.
  /// </summary>
  public enum MessageTypes
  {
    KeepAlive,
    Data,
    Multiple,
    Result,
    Failure,
    MethodCall,
    Progress,
  }
}
