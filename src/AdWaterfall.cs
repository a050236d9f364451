/*
 * Orders ad providers into tiers and picks the next one to try. Tiers are searched front to back,
 * and within a tier an untried provider is drawn at random in proportion to its weight. The
 * hasBeenAttempted flag on each AdProvider is the shared state: GetProvider only reads it and
 * Reset clears it. Once every provider in every tier is flagged, IsFinilized turns true and
 * GetNextProvider returns null. Tiers come from the static defaults, the AddTier methods, or
 * AddfromList parsing remote config lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class AdWaterfall {
    private List<AdTier> _tiers;
    /// <summary>
    /// Last result of GetNextProvider, returned by GetProvider; null before the first call and
    /// after the waterfall is exhausted.
    /// </summary>
    private AdProvider _currentProvider;

	public string WFID { get; set; }

    // Cosntructor
    public AdWaterfall() {
        _tiers = new List<AdTier>();
    }

    /// <summary>
    /// Each default tier holds one provider of weight 1, so the order is fixed: mopub, then flurry,
    /// then admob.
    /// </summary>
    public static AdWaterfall DefaultBannerAdWaterfall() {
        AdWaterfall Waterfall = new AdWaterfall();

        var mopubTier = new AdTier();
        mopubTier.Add(new AdProvider("mopub", weight: 1));
        Waterfall._tiers.Add(mopubTier);

        var flurryTier = new AdTier();
        flurryTier.Add(new AdProvider("flurry", weight: 1));
        Waterfall._tiers.Add(flurryTier);

        var admobTier = new AdTier();
        admobTier.Add(new AdProvider("admob", weight: 1));
        Waterfall._tiers.Add(admobTier);

        return Waterfall;
    }

    public static AdWaterfall DefaultInterstitialAdWaterfall() {
        AdWaterfall Waterfall = new AdWaterfall();

        // On the web platform the interstitial waterfall has only the lifestreet tier.
        if (Global.Platform == Platform.Web) {
            var lifestreetTier = new AdTier();
            lifestreetTier.Add(new AdProvider("lifestreet", weight: 1));
            Waterfall._tiers.Add(lifestreetTier);
            return Waterfall;
        }

        var mopubTier = new AdTier();
        mopubTier.Add(new AdProvider("mopub", weight: 1));
        Waterfall._tiers.Add(mopubTier);

        var flurryTier = new AdTier();
        flurryTier.Add(new AdProvider("flurry", weight: 1));
        Waterfall._tiers.Add(flurryTier);

        return Waterfall;
    }

    public static AdWaterfall DefaultVideoAdWaterfall() {
        AdWaterfall Waterfall = new AdWaterfall();

        if (Global.Platform == Platform.Web) {
            var lifestreetTier = new AdTier();
            lifestreetTier.Add(new AdProvider("lifestreet", weight: 1));
            Waterfall._tiers.Add(lifestreetTier);
            return Waterfall;
        }

        var flurryTier = new AdTier();
        flurryTier.Add(new AdProvider("flurry", weight: 1));
        Waterfall._tiers.Add(flurryTier);

        return Waterfall;
    }

	public static AdWaterfall DefaultNativeAdWaterfall() {
		AdWaterfall waterfall = new AdWaterfall();
		var adProvider = new AdProvider("abner", weight: 1, campaign: "applovin");
		var tier = new AdTier();
		tier.Add(adProvider);
		waterfall.AddTier(tier);
		return waterfall;
	}

    public void RemoveTiers() {
        _tiers.Clear();
    }

    public bool HasTiers() {
        return _tiers.Any();
    }

    /// <summary>
    /// All over an empty list is true, so a waterfall with no tiers, or a tier with no providers,
    /// counts as finished.
    /// </summary>
    public bool IsFinilized() {
        return _tiers.All(x => x.IsAllAttempted());
    }

    public class AdTier {
        private List<AdProvider> _adProviders;
        
        // Constructor
        public AdTier() {
            _adProviders = new List<AdProvider>();
        }
        
        public void Add(AdProvider provider) {
            _adProviders.Add(provider);
        }
        
        public void Add(List<AdProvider> providers) {
            _adProviders.AddRange(providers);
        }

        public int Size {
            get {
                return _adProviders.Count;
            }
        }
        
        public bool IsAllAttempted() {
            return _adProviders.All(x => x.hasBeenAttempted == true);
        }

        /// <summary>
        /// Weighted random pick among untried providers. Example: untried weights 3 and 1 give a
        /// total of 4 and a rand from 0 to 3; rand 0 to 2 picks the first, while rand 3 drops to 0
        /// after subtracting 3 and picks the second.
        /// </summary>
        public AdProvider GetProvider() {
            int weightedTotal = 0;
            foreach (AdProvider provider in _adProviders) {
                if (!provider.hasBeenAttempted) {
                    weightedTotal += provider.weight;
                }
            }

            // Nothing untried, or only zero or negative weights, leaves no provider to pick.
            if (weightedTotal < 1) {
                return null;
            }

            // Get random value
            int rand = UnityEngine.Random.Range(0, weightedTotal);

            AdProvider returnProvider = null;

            foreach (AdProvider provider in _adProviders) {
                if (provider.hasBeenAttempted) {
                    continue;
                }

                if (rand < provider.weight) {
                    // We have our ad, break out
                    returnProvider = provider;
                    break;
                } else { // Remove weight of ad
                    rand -= provider.weight;
                }
            }

            // The chosen provider is not marked attempted here; until its flag is set, repeated
            // calls can return it again.
            return returnProvider;
        }

        /// <summary>
        /// Returns the first provider with a matching key, attempted or not.
        /// </summary>
        public AdProvider GetSpecificProvider(string key) {
            foreach (AdProvider provider in _adProviders) {
                if (key == provider.key) {
                    return provider;
                }
            }
            return null;
        }
        
        /// <summary>
        /// This is the tier's own list, not a copy, so changes made through it alter the tier.
        /// </summary>
        public List<AdProvider> GetProviders() {
            return _adProviders;
        }
        
        // Set all ads to not attempted
        public void Reset() {
            foreach (AdProvider provider in _adProviders) {
                provider.hasBeenAttempted = false;
            }
        }
        
        public override string ToString() {
            string str = string.Empty;
            
            int number = 1;
            
            foreach(AdProvider adProvider in _adProviders) {
				str += $"({number++}) key: {adProvider.key}, wfeid {adProvider.wfeid}, weight: {adProvider.weight}, campaign: {adProvider.campaign}, HasBeenAttempted: {adProvider.hasBeenAttempted}\n";
            }
            str += "\n";
            return str;
        }
    }

    /// <summary>
    /// Replaces the tiers only when parsing yields at least one non-empty tier; otherwise the
    /// current tiers stay. Each entry must first pass RemoteConfigShouldShowParser.ShouldShow and
    /// then form a valid AdProvider, and tiers left empty are dropped.
    /// </summary>
    public void AddfromList(List<object> waterfallList) {
        List<AdTier> _adTiers = new List<AdTier>();
        foreach (object jTier in waterfallList) {
            // Each element of the outer list is one tier, given as a list of provider
            // dictionaries.
            var entries = jTier as List<object>;
            AdTier tier = new AdTier();
            foreach (var entry in entries) {
                var data = entry as Dictionary<string, object>;
                var exposureChecker = new RemoteConfigShouldShowParser(data);
                if(exposureChecker.ShouldShow()) {
                    // AdProviderFromDict can return null, and that null is not added to the
                    // tier.
                    AdProvider provider = AdProvider.AdProviderFromDict(data);
                    if (provider != null) {
                        tier.Add(provider);
                    }
                }
            }
            if (tier.Size > 0) {
                _adTiers.Add(tier);
            }
        }

        if (_adTiers.Count > 0) {
            _tiers = _adTiers;
        }
    }

    public void AddTier(List<AdProvider> providers) {
        AdTier tier = new AdTier();
        tier.Add(providers);
        _tiers.Add(tier);
    }

    public void AddTier(AdTier tier) {
        _tiers.Add(tier);
    }
    
    public void AddTiers(List<AdTier> tiers) {
        _tiers.AddRange(tiers);
    }

    public AdProvider GetProvider() {
        return _currentProvider;
    }

    /// <summary>
    /// Later tiers are reached only when every earlier tier has no untried weight left, e.g. the
    /// second tier once all first-tier providers are flagged.
    /// </summary>
    public AdProvider GetNextProvider() {
        _currentProvider = null;

        foreach (AdTier tier in _tiers) {
            _currentProvider = tier.GetProvider();

            if (_currentProvider != null) {
                break;
            }
        }

        return _currentProvider;
    }

    /// <summary>
    /// First match in tier order, regardless of attempted flags; null when no tier has the key.
    /// </summary>
    public AdProvider GetSpecificProvider(string key) {
        AdProvider adProvider = null;
        
        foreach (AdTier tier in _tiers) {
            adProvider = tier.GetSpecificProvider(key);
            if (adProvider != null) {
                return adProvider;
            }
        }
        
        return adProvider;
    }
    
    /// <summary>
    /// Returns null when there are no tiers. A copy of the first tier's list is used as the accumulator,
    /// so the other tiers' providers are appended into that copy.
    /// </summary>
    public List<AdProvider> GetAllProviders() {
        List<AdProvider> providers = null;
        
        foreach (AdTier tier  in _tiers) {
            List<AdProvider> temp = tier.GetProviders();
            
            if (temp != null) {
                if (providers == null) {
                    providers = new List<AdProvider>(temp);
                } else {
                    foreach (AdProvider tempProvider in temp) {
                        providers.Add(tempProvider);
                    }
                }
            }
        }
        
        return providers;
    }

    // Reset waterfall for new attempt
    public void Reset() {
        // Clears the flags only; _currentProvider keeps the last pick until GetNextProvider runs
        // again.
        foreach (AdTier tier  in _tiers) {
            tier.Reset();
        }
    }


	//Overriding .ToString method
	public override string ToString() {
		string str = string.Empty;

		int tierNumber = 1;
		// Lists the tiers numbered from 1, each followed by its providers' lines.
		str += string.Format("Waterfall WFID {0}\n", WFID); 
		foreach(AdTier tier in _tiers) {
			str += tierNumber++ + "-tier count: " + tier.Size + " ====================\n" + tier.ToString() + "\n";
		}
		return str;
	}
}
