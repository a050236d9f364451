namespace BestHTTP.WebSocket
{
  /// <summary>
  /// Reports a WebSocket closing with an unsigned 16-bit code and a message.
  /// </summary>
  public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);
}
