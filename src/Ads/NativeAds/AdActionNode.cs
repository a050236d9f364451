/*
 * XmlSerializer mapping for an Actions element, collecting each Action child into AdActions.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ads.NativeAds
{
    [XmlRoot(ElementName="Actions")]
    public class AdActionNode
    { 
        [XmlElement(ElementName="Action")]
        public List<AdAction> AdActions { get; set; }
    }
}
