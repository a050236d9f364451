/// <summary>
/// Native ad slot display states: empty, loading, house ad or native ad.
/// </summary>
public enum NativeAdDisplayMode
{
  Empty,
  Loading,
  HouseAd,
  NativeAd,
}
