/// <summary>
/// Facebook login outcome: OK at zero, or no user found for the Facebook ID.
/// </summary>
public enum FacebookAuthStatus
{
  OK = 0,
  NoUserForFacebookID = 1,
}
