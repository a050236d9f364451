/// <summary>
/// Email or username login outcomes; OK is zero and each other value names a failure.
/// </summary>
public enum EmailAuthStatus
{
  OK = 0,
  NoPlayerForEmail = 1,
  BadPasswordForEmail = 2,
  NoPasswordSet = 3,
  NoPlayerForUsername = 4,
  NoPlayerForEmailOrUsername = 5,
}
