/*
 * Turns deserialized native ad content into a NativeAdResources. Parse copies the trimmed text of
 * the first headline, main, cta and rating Text assets, the first click Action, and every Tracker
 * as an impression URL. GetImages hands back the raw Image list so the images can be downloaded
 * separately. Any node along the way may be absent, and a missing node leaves the matching
 * resource unset.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ads.NativeAds
{
    public static class NativeAdResponseParser
    {
        /// <summary>
        /// NASTResponse must be non-null because it is read without a check; a null Ad gives an
        /// empty NativeAdResources with TrackImpressionUrls left unset.
        /// </summary>
        public static NativeAdResources Parse(NASTContent NASTResponse)
        {
            var adResources = new NativeAdResources();

            var Ad = NASTResponse.Ad;
            if (Ad != null)
            {
                var AdAssetsNode = Ad.AdAsset;
                if (AdAssetsNode != null)
                {
                    var Texts = AdAssetsNode.Texts;

                    // Texts is checked for null first, so an Assets node with no Text
                    // list is skipped here.
                    if (Texts != null && Texts.Any())
                    {

                        // Only the first Text of each type is used, so later duplicates are
                        // ignored; type matching is exact and case-sensitive.
                        var headlineAdText = Texts.FirstOrDefault(x => x.Type == "headline");
                        if (headlineAdText != null)
                        {
                            adResources.HeadlineText = headlineAdText.Text.Trim();
                        }

                        var mainAdText = Texts.FirstOrDefault(x => x.Type == "main");
                        if (mainAdText != null)
                        {
                            adResources.MainText = mainAdText.Text.Trim();
                        }

                        var ctaAdText = Texts.FirstOrDefault(x => x.Type == "cta");
                        if (ctaAdText != null)
                        {
                            adResources.CallToActionText = ctaAdText.Text.Trim();
                        }

                        var ratingAdText = Texts.FirstOrDefault(x => x.Type == "rating");
                        if (ratingAdText != null)
                        {
                            adResources.Rating = ratingAdText.Text.Trim();
                        }
                    }
                }

                var AdActionsNode = Ad.AdAction;
                if (AdActionsNode != null)
                {
                    var AdActions = AdActionsNode.AdActions;
                    if (AdActions != null && AdActions.Any())
                    {
                        // Only the first click Action supplies ActionUrl; actions of other types
                        // are ignored.
                        var clickAdAction = AdActions.FirstOrDefault(x => x.Type == "click");
                        if (clickAdAction != null)
                        {
                            adResources.ActionUrl = clickAdAction.Text.Trim();
                        }
                    }
                }

                // This list is created whenever Ad is present, so callers get an empty list rather
                // than null when no trackers exist.
                adResources.TrackImpressionUrls = new List<string>();
                var AdTrackersNode = Ad.AdTracker;
                if (AdTrackersNode != null)
                {
                    var Trackers = AdTrackersNode.Trackers;
                    if (Trackers != null && Trackers.Any())
                    {
                        foreach (var Tracker in Trackers)
                        {
                            adResources.TrackImpressionUrls.Add(Tracker.Text.Trim());
                        }
                    }
                }
            }
            return adResources;
        }

        /// <summary>
        /// Returns the deserialized list itself, or null when Ad or Assets is missing; an empty
        /// list is possible, and the service treats it as failure.
        /// </summary>
        public static List<AdImage> GetImages(NASTContent NASTResponse)
        {
            var Ad = NASTResponse.Ad;
            if (Ad != null)
            {
                var AdAssetsNode = Ad.AdAsset;
                if (AdAssetsNode != null)
                {
                    return AdAssetsNode.Images;
                }
            }
            return null;
        }

    }
}
