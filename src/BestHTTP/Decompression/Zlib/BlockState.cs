namespace BestHTTP.Decompression.Zlib
{
  /// <summary>
  /// Internal deflate step outcomes, from needing more input through to finish done.
  /// </summary>
  internal enum BlockState
  {
    NeedMore,
    BlockDone,
    FinishStarted,
    FinishDone,
  }
}
