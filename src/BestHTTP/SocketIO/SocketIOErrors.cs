namespace BestHTTP.SocketIO
{
  /// <summary>
  /// Socket.IO error kinds, from UnknownTransport and UnknownSid through to Internal and User.
  /// </summary>
  public enum SocketIOErrors
  {
    UnknownTransport,
    UnknownSid,
    BadHandshakeMethod,
    BadRequest,
    Internal,
    User,
  }
}
