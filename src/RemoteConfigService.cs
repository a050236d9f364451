/*
 * Loads the game's tunable settings into one RemoteConfig held by a lazily created shared
 * Instance. Fetch first applies the JSON cached in ObscuredPrefs, so Config reflects the last good
 * server copy straight away, then requests the server copy. Server text that parses to a JSON
 * object is applied and written back to the cache. PopulateFromDictionary runs a fixed list of
 * setters, each reading one key, most of them suffixed with PlatformSuffix, and each keeping the
 * current value when its key is absent. Ad waterfalls found in the config are forwarded to
 * AdWaterfallConfigService rather than kept here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CodeStage.AntiCheat.ObscuredTypes;
using Melvenex;
using MiniJSON;

public class RemoteConfigService : BaseConfigService
{
	/// <summary>
	/// Prefs key holding the raw JSON of the last server config that parsed to an object.
	/// </summary>
	private const string CachedConfigKey = "RemoteConfigService.CachedConfig";

    /// <summary>
    /// These keys carry no platform suffix: they name the waterfalls block, its per-type fields and
    /// the refresh interval.
    /// </summary>
    private const string AdWfidkey = "wfid";

    private const string AdWaterfallsKey = "waterfalls";
    private const string AdBannerWaterfallKey = "banner";
    private const string AdInterstitialWaterfallKey = "interstitial";
    private const string AdVideoWaterfallKey = "video";
    private const string AdWaterfallEntries = "entries";
    private const string ConfigRefreshTimeKey = "configRefreshTime";

	#region Singleton Design Pattern
	private static RemoteConfigService _instance;
    private RemoteConfig _remoteConfig;
    /// <summary>
    /// Set to the UTC time of each cache write.
    /// </summary>
    private DateTime? _configLastUpdate;

    public RemoteConfigService()
    {
    	_remoteConfig = new RemoteConfig();
    }

	public static RemoteConfigService Instance 
    {
        get
        {
		    if (_instance == null)
		    {
		        // Same double-checked creation as AdWaterfallConfigService: an unlocked null
		        // check, then a second check under syncRoot, so concurrent first callers build
		        // only one instance.
		        lock (syncRoot)
		        {
		            if (_instance == null) 
		                _instance = new RemoteConfigService();
		        }
		    }

		    return _instance;
        }
    }

    private static object syncRoot = new Object();    
	#endregion

	public RemoteConfig Config {
		get { return _remoteConfig; }
	}
	
	/// <summary>
	/// Each key property appends PlatformSuffix to a base name, e.g. "passivePollingFrequency"
	/// becomes "passivePollingFrequency-android".
	/// </summary>
	private string MandatoryUpdateKey {
		get { return string.Format("{0}{1}", "mandatoryUpdateVersions", PlatformSuffix); }
	}

	private string PassivePollingFrequencyKey {
		get { return string.Format("{0}{1}", "passivePollingFrequency", PlatformSuffix); }
	}

	private string OnlinePollingFrequencyKey {
		get { return string.Format("{0}{1}", "onlinePollingFrequency", PlatformSuffix); }
	}

	private string LivePollingFrequencyKey {
		get { return string.Format("{0}{1}", "livePollingFrequency", PlatformSuffix); }
	}

	private string BlitzMatchmakingPollingFrequencyKey {
		get { return string.Format("{0}{1}", "blitzMatchmakingPollingFrequency", PlatformSuffix); }
	}

	private string BlitzTimePerTurnKey {
		get { return string.Format("{0}{1}", "blitzTimePerTurn", PlatformSuffix); }
	}

	private string BlitzIntialGracePeriodKey {
		get { return string.Format("{0}{1}", "blitzInitialGracePeriod", PlatformSuffix); }
	}

    private string MultiplayerMovesPerInterstitialKey {

        get { return string.Format("{0}{1}", "multiplayerMovesPerInterstitial", PlatformSuffix); }
    }

    private string HouseInterstitialFrequencyKey
    {
        get { return string.Format("{0}{1}", "houseAdInterstitialFrequency", PlatformSuffix); }
    }

	private string FeaturesKey { 
		get { return string.Format("{0}{1}", "features", PlatformSuffix); } 
	}

	private string AdvisoriesKey {
		get { return string.Format("{0}{1}", "advisories", PlatformSuffix); }
	}

	private string AdSwitchesKey {
		get { return string.Format("{0}{1}", "adswitches", PlatformSuffix); }
	}

	private string BannerAdWaterfallKey {
		get { return string.Format("{0}{1}", "bannerAdWaterfall", PlatformSuffix); }
	}

	private string InterstitialAdWaterfallKey {
		get { return string.Format("{0}{1}", "interstitialWaterfall", PlatformSuffix); }
	}

	private string VideoAdWaterfallKey {
		get { return string.Format("{0}{1}", "videoAdWaterfall", PlatformSuffix); }
	}

	/// <summary>
	/// The cache pass runs synchronously before the request is sent, so Config already holds cached
	/// values when Fetch returns; completion fires later, from the server callback.
	/// </summary>
	public void Fetch(Action completion)
    {
        LoadFromCache();
        LoadFromServer(completion);
    }

    private void LoadFromCache()
    {
        string cachedConfig = GetCachedConfig();
        PopulateFromString(cachedConfig);
    }	

    private string GetCachedConfig()
    {
        // On first run the empty-string default makes PopulateFromString return false, so the
        // constructor defaults stand.
        return ObscuredPrefs.GetString(CachedConfigKey, string.Empty);
    }
	
	/// <summary>
	/// completion runs after any response, whether success, error or timeout, so callers cannot
	/// assume new values arrived.
	/// </summary>
	private void LoadFromServer(Action completion)
	{
		var request = new URLGetRequest(Global.RemoteConfigURL);
		request.Send(delegate(URLResponse response) {
			// On error or timeout the config keeps whatever the cache pass loaded, and the cache
			// is not rewritten.
			if (response.error != null) {
				Assert.Fail("Remote Config Error: " + response.error);
			}
			else if (!response.didTimeOut) {
				string serverConfigText = response.responseText;
				bool success = PopulateFromString(serverConfigText);
				
				if (success) {
					// Only text that produced a JSON object is cached, so a failed or non-object
					// response never overwrites the cached copy.
					UpdateConfigCache(serverConfigText);
				}
			}
			
			if (completion != null) {
				completion();
			}
		});			
	}
	
	private void UpdateConfigCache(string config)
	{
		ObscuredPrefs.SetString(CachedConfigKey, config);		
		_configLastUpdate = System.DateTime.UtcNow;
	}
	
	/// <summary>
	/// Returns false for null or empty text, and for JSON whose root is not an object, because the
	/// cast then yields null. Otherwise it returns true after applying the values.
	/// </summary>
	protected bool PopulateFromString(string response)
	{		
		if (String.IsNullOrEmpty(response)) {
			return false;
		}
		
		var responseDict = Json.Deserialize(response) as Dictionary<string, object>;
		return PopulateFromDictionary(responseDict);
	}

	protected bool PopulateFromDictionary(Dictionary<string, object> dict)
	{
		if (dict == null) {
			return false;
		}

		// Every setter reads the same dictionary. SetMandatoryUpdate always clears its flag first,
		// and SetAdsConfig rewrites all four switches whenever its block exists. The other setters
		// overwrite only on a convertible value, so a server copy missing a key keeps the cached
		// or default value.
		SetConfigRefreshTime(dict);
        SetAdsConfig(dict);
		SetMandatoryUpdate(dict);
		SetPassivePollingFrequency(dict);
		SetOnlinePollingFrequency(dict);
		SetLivePollingFrequency(dict);
		SetBlitzMatchmakingPollingFrequency(dict);
		SetBlitzTimePerTurn(dict);
		SetBlitzInitialGracePeriod(dict);
        SetMultiplayerMovesPerInterstitial(dict);
        SetHouseInterstitialFrequency(dict);
		// These run on both the cache pass and the server pass, so AddFeature and AddAdvisory
		// receive each shown entry once per pass.
		SetFeatures(dict);
		SetAdvisories(dict);
		SetAdConfiguration(dict);
		
		return true;
	}

    /// <summary>
    /// Without an adswitches object the four flags keep their current values. With one, each flag
    /// reads the lower-cased AdType name, e.g. AdType.Banner gives "banner", and a missing entry
    /// turns that flag off.
    /// </summary>
    private void SetAdsConfig(Dictionary<string, object> dict)
    {
        object dictObj = null;
        dict.TryGetValue(AdSwitchesKey, out dictObj);
        if (dictObj == null)
            return;

        var adsConfig = dictObj as Dictionary<string, object>;
        if (adsConfig == null)
            return;

        var bannerKey = AdType.Banner.ToString().ToLower();
        var interstitialKey = AdType.Interstitial.ToString().ToLower();
        var videoKey = AdType.Video.ToString().ToLower();
        var nativeKey = AdType.Native.ToString().ToLower();

        // Convert.ToBoolean accepts a JSON boolean, a number (nonzero is true) or the strings
        // "true"/"false" in any letter case.
        _remoteConfig.BannerAdsEnabled = adsConfig.ContainsKey(bannerKey) ?
                                          Convert.ToBoolean(adsConfig[bannerKey]) 
                                         : false;
        _remoteConfig.InterstitialAdsEnabled = adsConfig.ContainsKey(interstitialKey) ?
                                          Convert.ToBoolean(adsConfig[interstitialKey]) 
                                         : false;
        _remoteConfig.VideoAdsEnabled = adsConfig.ContainsKey(videoKey) ?
                                          Convert.ToBoolean(adsConfig[videoKey]) 
                                         : false;
        _remoteConfig.NativeAdsEnabled = adsConfig.ContainsKey(nativeKey) ?
                                          Convert.ToBoolean(adsConfig[nativeKey]) 
                                         : false;
    }

    private void SetConfigRefreshTime(Dictionary<string, object> dict)
    {
        // Unsuffixed key; a value that does not convert leaves the previous time, 300 seconds by
        // default.
        if (dict.ContainsKey(ConfigRefreshTimeKey))
        {
            try
            {
                _remoteConfig.ConfigRefreshTime = Convert.ToSingle(dict[ConfigRefreshTimeKey]);
            }
            catch (Exception) { /* no - op */ }
        }
    }

	/// <summary>
	/// The flag is cleared first so each pass decides afresh; a missing list leaves it false.
	/// </summary>
	private void SetMandatoryUpdate(Dictionary<string, object> dict)
	{
		_remoteConfig.NeedsMandatoryUpdate = false;
		List<object> items = ListForKey(dict, MandatoryUpdateKey);
		
		if (items == null) {
			return;
		}
		
		foreach (object item in items) {
			try {
				// Entries are converted one at a time, so non-numeric ones are skipped. For
				// example, [330, "331"] sets the flag, because the string "331" converts to 331.
				int version = Convert.ToInt32(item);
				if (version == 331) {
					_remoteConfig.NeedsMandatoryUpdate = true;
					break;
				}				
			}
			catch (Exception) {
				// No - op
			}
		}
	}
	
	private void SetPassivePollingFrequency(Dictionary<string, object> dict)
	{
		// The float setters below all follow this pattern: an absent key leaves the value, and
		// conversion exceptions are swallowed. "passivePollingFrequency-android": 8 sets 8; "abc"
		// keeps the current value (6 by default); a JSON null converts to 0.
		if (dict.ContainsKey(PassivePollingFrequencyKey)) 
		{
			try {
				_remoteConfig.PassivePollingFrequency = Convert.ToSingle(dict[PassivePollingFrequencyKey]);					
			}
			catch (Exception) {
				// No - op
			}
		}
	}
	
	private void SetOnlinePollingFrequency(Dictionary<string, object> dict)
	{
		if (dict.ContainsKey(OnlinePollingFrequencyKey)) 
		{
			try {
				_remoteConfig.OnlinePollingFrequency = Convert.ToSingle(dict[OnlinePollingFrequencyKey]);					
			}
			catch (Exception) {
				// No - op
			}
		}
	}
	
	private void SetLivePollingFrequency(Dictionary<string, object> dict)
	{
		if (dict.ContainsKey(LivePollingFrequencyKey)) 
		{
			try {
				_remoteConfig.LivePollingFrequency = Convert.ToSingle(dict[LivePollingFrequencyKey]);					
			}
			catch (Exception) {
				// No - op
			}
		}
	}
	
	private void SetBlitzMatchmakingPollingFrequency(Dictionary<string, object> dict)
	{
		if (dict.ContainsKey(BlitzMatchmakingPollingFrequencyKey)) 
		{
			try {
				_remoteConfig.BlitzMatchmakingPollingFrequency = Convert.ToSingle(dict[BlitzMatchmakingPollingFrequencyKey]);					
			}
			catch (Exception) {
				// No - op
			}
		}
	}

	private void SetBlitzTimePerTurn(Dictionary<string, object> dict)
	{
		if (dict.ContainsKey(BlitzTimePerTurnKey)) 
		{
			try {
				_remoteConfig.BlitzTimePerTurn = Convert.ToSingle(dict[BlitzTimePerTurnKey]);					
			}
			catch (Exception) {
				// No - op
			}
		}
	}
	
	private void SetBlitzInitialGracePeriod(Dictionary<string, object> dict)
	{
		if (dict.ContainsKey(BlitzIntialGracePeriodKey)) 
		{
			try {
				_remoteConfig.BlitzInitialGracePeriod = Convert.ToSingle(dict[BlitzIntialGracePeriodKey]);					
			}
			catch (Exception) {
				// No - op
			}
		}
	}

    private void SetMultiplayerMovesPerInterstitial(Dictionary<string, object> dict)
    {
        if (dict.ContainsKey(MultiplayerMovesPerInterstitialKey))
        {
            try
            {
                // Convert.ToInt32 rounds to even at .5, so 6.5 becomes 6 and 7.5 becomes 8.
                _remoteConfig.MultiplayerMovesPerInterstitial = Convert.ToInt32(dict[MultiplayerMovesPerInterstitialKey]);
            }
            catch (Exception) {
				// No - op
			}
        }
    }

    private void SetHouseInterstitialFrequency(Dictionary<string, object> dict)
    {
        if (dict.ContainsKey(HouseInterstitialFrequencyKey))
        {
            try
            {
                _remoteConfig.HouseAdInterstitialFrequency = Convert.ToInt32(dict[HouseInterstitialFrequencyKey]);
            }
            catch (Exception) { /* no - op */ }
        }
    }

    /// <summary>
    /// Reads the unsuffixed "waterfalls" object. For each ad type whose settings object is
    /// non-empty, it builds a waterfall from "entries" and "wfid" and passes it to
    /// AdWaterfallConfigService.SetWaterfall, which stores it as is, even with no tiers.
    /// </summary>
    private void SetAdConfiguration(Dictionary<string, object> response)
    {	
        if (response.ContainsKey(AdWaterfallsKey)) {
            var configPayload = response[AdWaterfallsKey] as Dictionary<string, object>;

            // Setup banner ad waterfall.
            if (configPayload.ContainsKey(AdBannerWaterfallKey)) {
                // Grab the settings
                var bannerSettingsDict = configPayload[AdBannerWaterfallKey] as Dictionary<string, object>;

                if (bannerSettingsDict != null && bannerSettingsDict.Keys.Any()) {				
                    // A missing or non-array entries value reaches CreateAdWaterfall as null and
                    // gives a waterfall with no tiers; WFID is then set, or left null when "wfid"
                    // is absent.
                    List<object> adDictList = bannerSettingsDict.ContainsKey(AdWaterfallEntries) ? bannerSettingsDict[AdWaterfallEntries] as List<object> : null;
                    var adWaterfall = CreateAdWaterfall(adDictList);
                    
                    // WFID
                    adWaterfall.WFID = bannerSettingsDict.ContainsKey(AdWfidkey) ? bannerSettingsDict[AdWfidkey].ToString() : null;        

                    // Assignment
                    AdWaterfallConfigService.Instance.SetWaterfall(AdType.Banner, adWaterfall);
                }
            }
			
            // Setup interstitial ad waterfall.
            if (configPayload.ContainsKey(AdInterstitialWaterfallKey)) {
                // Grab the settings
                var interstitialSettingsDict = configPayload[AdInterstitialWaterfallKey] as Dictionary<string, object>;

                if (interstitialSettingsDict != null && interstitialSettingsDict.Keys.Any()) {				
                    List<object> adDictList = interstitialSettingsDict.ContainsKey(AdWaterfallEntries) ? interstitialSettingsDict[AdWaterfallEntries] as List<object> : null;
                    var adWaterfall = CreateAdWaterfall(adDictList);
                    
                    // WFID
                    adWaterfall.WFID = interstitialSettingsDict.ContainsKey(AdWfidkey) ? interstitialSettingsDict[AdWfidkey].ToString() : null;        

                    // Assignment
                    AdWaterfallConfigService.Instance.SetWaterfall(AdType.Interstitial, adWaterfall);
                }
            }

            // Setup video ad waterfall.
            if (configPayload.ContainsKey(AdVideoWaterfallKey)) {
                // Grab the settings
                var videoSettingsDict = configPayload[AdVideoWaterfallKey] as Dictionary<string, object>;

                if (videoSettingsDict != null && videoSettingsDict.Keys.Any()) {               
                    List<object> adDictList = videoSettingsDict.ContainsKey(AdWaterfallEntries) ? videoSettingsDict[AdWaterfallEntries] as List<object> : null;
                    var adWaterfall = CreateAdWaterfall(adDictList);
                    
                    // WFID
                    adWaterfall.WFID = videoSettingsDict.ContainsKey(AdWfidkey) ? videoSettingsDict[AdWfidkey].ToString() : null;        

                    // Assignment
                    AdWaterfallConfigService.Instance.SetWaterfall(AdType.Video, adWaterfall);
                }
            }
        }
    }

    /// <summary>
    /// Null or empty input yields an empty AdWaterfall. Otherwise each element must be a JSON array
    /// of provider objects, which the shared WaterfallParser.GetTiers parses.
    /// </summary>
    private AdWaterfall CreateAdWaterfall(List<object> response)
    {
        var waterfall = new AdWaterfall();
        if (response != null && response.Any())
        {
            var tierList = response.Cast<List<object>>().ToList();
            var tiers = WaterfallParser.GetTiers(tierList);
            waterfall.AddTiers(tiers);
        }
        return waterfall;
    }

	private void SetFeatures(Dictionary<string, object> dict)
	{		
		List<object> features = ListForKey(dict, FeaturesKey);
		
		if (features == null) {
			return;
		}
		
		// Items that are not objects are skipped; for each remaining item,
		// RemoteConfigShouldShowParser decides whether the feature is registered.
		foreach (object item in features) {
			var featureDict = item as Dictionary<string, object>;
			
			if (featureDict == null) {
				continue;
			}
			
			var remoteConfigShouldShowParser = new RemoteConfigShouldShowParser(featureDict);
			if (remoteConfigShouldShowParser.ShouldShow())
			{
				Feature.AddFeature(new Feature(featureDict));
			}
		}
	}

	private void SetAdvisories(Dictionary<string, object> dict)
	{

		List<object> advisories = ListForKey(dict, AdvisoriesKey);
		
		if (advisories == null) {
			return;
		}
		
		// Filters items the same way as SetFeatures, registering advisories through
		// Advisory.AddAdvisory.
		foreach (object item in advisories) 
		{
			var advisoryDict = item as Dictionary<string, object>;
			
			if (advisoryDict == null) {
				continue;
			}
		
			var remoteConfigShouldShowParser = new RemoteConfigShouldShowParser(advisoryDict);
			if (remoteConfigShouldShowParser.ShouldShow())
			{
            	Advisory.AddAdvisory(new Advisory(advisoryDict));                
            }
        }
	}


    /// <summary>
    /// Returns null unless GetValueIfExists assigns a list through the ref argument; callers treat
    /// null as an absent key and do nothing.
    /// </summary>
    protected List<object> ListForKey(Dictionary<string, object> dictionary, string key)
    {
        List<object> list = null;
        dictionary.GetValueIfExists(key, ref list);
        return list;
    }
}
