/// <summary>
/// Four rotations named by where the top points, with TopUp as zero.
/// </summary>
public enum Orientation
{
  TopUp,
  TopRight,
  TopDown,
  TopLeft,
}
