/// <summary>
/// Four directions in clockwise order, from Up at zero to Left at three.
/// </summary>
public enum DominoDirection
{
  Up = 0,
  Right = 1,
  Down = 2,
  Left = 3,
}
