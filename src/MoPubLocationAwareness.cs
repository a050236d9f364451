/// <summary>
/// Three location awareness levels: TRUNCATED at zero, then DISABLED and NORMAL.
/// </summary>
public enum MoPubLocationAwareness
{
  TRUNCATED,
  DISABLED,
  NORMAL,
}
