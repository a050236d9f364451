namespace BestHTTP
{
  /// <summary>
  /// HTTP verbs stored in a byte, with Get as zero and default.
  /// </summary>
  public enum HTTPMethods : byte
  {
    Get,
    Head,
    Post,
    Put,
    Delete,
    Patch,
  }
}
