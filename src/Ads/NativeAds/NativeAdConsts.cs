/*
 * String keys for native ad XML, naming image, text, action and tracker types.
 */
namespace Ads.NativeAds
{
  public static class NativeAdConsts
  {
    /// <summary>
    /// Equal to XmlTypeTextMain, so this string alone does not say whether an entry is an image or
    /// text.
    /// </summary>
    public const string XmlTypeImageMain = "main";
    public const string XmlTypeImageIcon = "icon";
    public const string XmlTypeTextHeadline = "headline";
    public const string XmlTypeTextMain = "main";
    public const string XmlTypeTextCta = "cta";
    public const string XmlTypeTextRating = "rating";
    public const string XmlTypeActionClick = "click";
    public const string XmlTrackerImpression = "impression";
    public const string XmlTrackerCompletion = "completion";
  }
}
