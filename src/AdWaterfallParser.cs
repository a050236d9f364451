/*
 * Turns a decoded JSON waterfall object into an AdWaterfall: "wfid" becomes WFID, and "entries"
 * becomes AdTier objects added in order. "entries" is a list of tiers, and each tier is a list of
 * provider objects. RemoteConfigService also calls GetTiers directly with an entries list it has
 * already extracted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AdWaterfallParser
{
    private const string AdWfidkeyKey = "wfid";
    private const string AdProviderKey = "key";
    private const string AdWeightKey = "weight";
    private const string AdCampaignKey = "campaign";
    private const string AdWfeidKey = "wfeid";
    private const string AdWaterfallEntries = "entries";

    public AdWaterfall CreateWaterfall(Dictionary<string, object> response)
    {
        var waterfall = new AdWaterfall();
        // A null or key-less response yields a waterfall with no WFID and no tiers rather than
        // null.
        if (response != null && response.Keys.Any())
        {
            // Set WFID
            if (response.ContainsKey(AdWfidkeyKey))
                waterfall.WFID = response[AdWfidkeyKey].ToString();

            // Get tiers
            List<object> tiersDict = null;
            if (response.ContainsKey(AdWaterfallEntries))
                tiersDict = response[AdWaterfallEntries] as List<object>;
            if (tiersDict != null)
            {
                // Cast checks each element as ToList enumerates it, so a tier that is not a JSON
                // array throws InvalidCastException here.
                var tierList = tiersDict.Cast<List<object>>().ToList();
                var tiers = GetTiers(tierList);
                waterfall.AddTiers(tiers);
            }
        }

        return waterfall;
    }

    /// <summary>
    /// Example: [[{"key":"a","weight":2},{"key":"b"}],[{"key":"c"}]] gives two tiers. The first
    /// holds a with weight 2 and b with weight 0; the second holds c.
    /// </summary>
    public List<AdWaterfall.AdTier> GetTiers(List<List<object>> tierDict)
    {
        var tiers = new List<AdWaterfall.AdTier>();

        foreach (var tier in tierDict)
        {
            var tierProviders = new List<AdProvider>();
            var dictList = tier.Cast<Dictionary<string, object>>().ToList();
            foreach (var dict in dictList)
            {
                var key = dict.ContainsKey(AdProviderKey) ? 
                            dict[AdProviderKey].ToString() : null;
                // Missing fields default to null, or 0 for weight. Convert.ToInt32 rounds a
                // fractional weight to even at .5, so 2.5 becomes 2, and a JSON null becomes 0.
                var weight = dict.ContainsKey(AdWeightKey) ?
                            Convert.ToInt32(dict[AdWeightKey]) : 0;
                var campaign = dict.ContainsKey(AdCampaignKey) ? 
                            dict[AdCampaignKey].ToString() : null;
                var wfeid = dict.ContainsKey(AdWfeidKey) ? 
                            dict[AdWfeidKey].ToString() : null;

                var provider = new AdProvider(key, weight, campaign, wfeid);
                tierProviders.Add(provider);
            }

            var t = new AdWaterfall.AdTier();
            t.Add(tierProviders);
            tiers.Add(t);
        }

        return tiers;
    }
}
