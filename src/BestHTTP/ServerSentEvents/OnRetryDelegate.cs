namespace BestHTTP.ServerSentEvents
{
  /// <summary>
  /// Callback consulted when an event source would retry; returns a bool.
  /// </summary>
  public delegate bool OnRetryDelegate(EventSource eventSource);
}
