/// <summary>
/// Holds one AdWaterfall each for banner, interstitial and video ads, each starting as that type's
/// default waterfall until a setter replaces it.
/// </summary>
public class AdWaterfallConfig
{
    public AdWaterfallConfig()
    {
        BannerAdWaterfall = AdWaterfall.DefaultBannerAdWaterfall();
        InterstitialAdWaterfall = AdWaterfall.DefaultInterstitialAdWaterfall();
        VideoAdWaterfall = AdWaterfall.DefaultVideoAdWaterfall();
    }

    public AdWaterfall BannerAdWaterfall { get; set; }
    public AdWaterfall InterstitialAdWaterfall { get; set; }
    public AdWaterfall VideoAdWaterfall { get; set; }
}
