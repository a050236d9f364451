/// <summary>
/// Game section kinds: feature, my turn, their turn, social, completed and native ad entries.
/// </summary>
public enum GameSectionType
{
  Feature,
  MyTurn,
  NativeAdThumbnail,
  NativeAd,
  Social,
  TheirTurn,
  Completed,
}
