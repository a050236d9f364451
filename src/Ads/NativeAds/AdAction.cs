using System.Xml.Serialization;

namespace Ads.NativeAds
{
    /// <summary>
    /// An Action element; its text is the URL opened for a "click".
    /// </summary>
    [XmlRoot(ElementName="Action")]
    public class AdAction
    {
        [XmlAttribute(AttributeName="type")]
        public string Type { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
}
