using System.Xml.Serialization;

namespace Ads.NativeAds
{
    /// <summary>
    /// An Image element; its text is the image URL and Type is "main" or "icon".
    /// </summary>
    [XmlRoot(ElementName="Image")]
    public class AdImage
    {
        [XmlAttribute(AttributeName="id")]
        public string Id { get; set; }
        [XmlAttribute(AttributeName="width")]
        public string Width { get; set; }
        [XmlAttribute(AttributeName="height")]
        public string Height { get; set; }
        [XmlAttribute(AttributeName="type")]
        public string Type { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
}
