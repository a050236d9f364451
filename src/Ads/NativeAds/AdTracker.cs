using System.Xml.Serialization;

namespace Ads.NativeAds
{
    /// <summary>
    /// A Tracker element; its text is the URL requested when the ad is shown.
    /// </summary>
    [XmlRoot(ElementName="Tracker")]
    public class AdTracker
    {
        [XmlText]
        public string Text { get; set; }
    }
}
