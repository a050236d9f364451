/*
 * Byte flags selecting statistics to query; All sets all eight bits, so it covers the three named
 * flags.
 */
using System;

namespace BestHTTP.Statistics
{
  [Flags]
  public enum StatisticsQueryFlags : byte
  {
    Connections = 1,
    Cache = 2,
    Cookies = 4,
    All = 255, // 0xFF
  }
}
