namespace BestHTTP.SignalR.Hubs
{
  /// <summary>
  /// Hub callback receiving a whole MethodCallMessage instead of a method name and arguments.
  /// </summary>
  public delegate void OnMethodCallCallbackDelegate(Hub hub, global::BestHTTP.SignalR.Messages.MethodCallMessage methodCall);
}
