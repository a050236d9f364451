namespace BestHTTP.Decompression.Zlib
{
  /// <summary>
  /// Internal stream framing kinds zlib, raw deflate and gzip, with consecutive values starting at
  /// 1950.
  /// </summary>
  internal enum ZlibStreamFlavor
  {
    ZLIB = 1950, // 0x0000079E
    DEFLATE = 1951, // 0x0000079F
    GZIP = 1952, // 0x000007A0
  }
}
