namespace BestHTTP.Decompression.Zlib
{
  /// <summary>
  /// Zlib compression strategies: default, filtered, or Huffman coding only.
  /// </summary>
  public enum CompressionStrategy
  {
    Default,
    Filtered,
    HuffmanOnly,
  }
}
