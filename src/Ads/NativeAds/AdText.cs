using System.Xml.Serialization;

namespace Ads.NativeAds
{
    /// <summary>
    /// A Text element: headline, main, cta or rating.
    /// </summary>
    [XmlRoot(ElementName="Text")]
    public class AdText
    {
        [XmlAttribute(AttributeName="type")]
        public string Type { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
}
