/// <summary>
/// Eight on-screen ad positions, including full screen, numbered from TopCenter at zero.
/// </summary>
public enum AdPlacement
{
  TopCenter,
  BottomCenter,
  FullScreen,
  TopLeft,
  TopRight,
  Centered,
  BottomLeft,
  BottomRight,
}
