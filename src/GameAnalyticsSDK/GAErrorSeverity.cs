/*
 * GameAnalytics error severities from Debug at one to Critical at five; zero has no name.
 */
namespace GameAnalyticsSDK
{
  public enum GAErrorSeverity
  {
    Debug = 1,
    Info = 2,
    Warning = 3,
    Error = 4,
    Critical = 5,
  }
}
