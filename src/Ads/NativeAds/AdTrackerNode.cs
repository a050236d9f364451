/*
 * XmlSerializer mapping for a Trackers element, collecting each Tracker child into Trackers.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Ads.NativeAds
{
    [XmlRoot(ElementName="Trackers")]
    public class AdTrackerNode
    {
        [XmlElement(ElementName="Tracker")]
        public List<AdTracker> Trackers { get; set; }
    }
}
