/// <summary>
/// Four ad formats, banner, interstitial, video and native, numbered from zero.
/// </summary>
public enum AdType
{
  Banner,
  Interstitial,
  Video,
  Native,
}
