/*
 * XmlSerializer mapping for an Assets element; Image, Video and Text children are gathered into
 * their lists in document order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ads.NativeAds
{
    [XmlRoot(ElementName="Assets")]
    public class AdAssetNode
    { 
        [XmlElement(ElementName="Image")]
        public List<AdImage> Images { get; set; }

        [XmlElement(ElementName="Video")]
        public List<AdVideo> Videos { get; set; }
        [XmlElement(ElementName="Text")]
        public List<AdText> Texts { get; set; }
    }
}
