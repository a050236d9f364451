using System.Xml.Serialization;

namespace Ads.NativeAds
{
    /// <summary>
    /// A Video element; the game shows no native video, so nothing of it is read.
    /// </summary>
    [XmlRoot(ElementName="Video")]
    public class AdVideo
    {
    }
}
