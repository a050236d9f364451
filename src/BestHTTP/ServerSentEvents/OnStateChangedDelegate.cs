namespace BestHTTP.ServerSentEvents
{
  /// <summary>
  /// Reports an event source moving from an old States value to a new one.
  /// </summary>
  public delegate void OnStateChangedDelegate(EventSource eventSource, States oldState, States newState);
}
