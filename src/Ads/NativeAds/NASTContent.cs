using System.Xml.Serialization;

namespace Ads.NativeAds
{
    /// <summary>
    /// XML root of a native ad response, holding the one Ad element.
    /// </summary>
    [XmlRoot(ElementName="NAST")]
    public class NASTContent
    {
        [XmlElement(ElementName="Ad")]
        public AdNode Ad { get; set; }
    }
}
