/// <summary>
/// Two ad location values, GameList being zero and NextGame one.
/// </summary>
public enum AdLocation
{
  GameList,
  NextGame,
}
