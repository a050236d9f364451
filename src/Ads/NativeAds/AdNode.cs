/*
 * XmlSerializer mapping for an Ad element with Assets, Actions and Trackers children; a missing
 * child leaves its property null, which the parser checks.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Ads.NativeAds
{
    [XmlRoot(ElementName="Ad")]
    public class AdNode
    { 
        [XmlElement(ElementName="Assets")]
        public AdAssetNode AdAsset { get; set; }
        [XmlElement(ElementName="Actions")]
        public AdActionNode AdAction { get; set; }
        [XmlElement (ElementName="Trackers")]
        public AdTrackerNode AdTracker { get; set; }
    }
}
