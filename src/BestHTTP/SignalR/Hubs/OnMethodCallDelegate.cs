namespace BestHTTP.SignalR.Hubs
{
  /// <summary>
  /// Hub callback receiving a method name and its arguments as a params array.
  /// </summary>
  public delegate void OnMethodCallDelegate(Hub hub, string method, params object[] args);
}
