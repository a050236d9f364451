namespace BestHTTP.Decompression.Zlib
{
  /// <summary>
  /// Zlib flush modes in order: None, Partial, Sync, Full and Finish.
  /// </summary>
  public enum FlushType
  {
    None,
    Partial,
    Sync,
    Full,
    Finish,
  }
}
