namespace BestHTTP.Logger
{
  /// <summary>
  /// Log levels in ascending order from All up to None.
  /// </summary>
  public enum Loglevels
  {
    All,
    Information,
    Warning,
    Error,
    Exception,
    None,
  }
}
