namespace BestHTTP.Decompression.Zlib
{
  /// <summary>
  /// Chooses whether a zlib stream compresses or decompresses; Compress is zero.
  /// </summary>
  public enum CompressionMode
  {
    Compress,
    Decompress,
  }
}
