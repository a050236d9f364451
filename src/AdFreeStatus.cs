/// <summary>
/// Three-way ad state; Undetermined is zero, so a default-initialized value reads as not yet known.
/// </summary>
public enum AdFreeStatus
{
  Ads = -1, // 0xFFFFFFFF
  Undetermined = 0,
  NoAds = 1,
}
