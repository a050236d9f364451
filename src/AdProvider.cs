/*
 * Holds one ad source in a waterfall, with its selection weight and an attempted flag that the
 * waterfall reads and resets, and builds one from a parsed config dictionary.
 */
using System;
using System.Collections.Generic;


public class AdProvider {
	public string key;
	public int weight;
	public string campaign;
	public bool hasBeenAttempted;
	public string wfeid;

	public AdProvider(string key, int weight, string campaign = null, string wfied = null) {
		this.key = key;
		this.weight = weight;
		this.campaign = campaign;
		this.wfeid = wfied;
	}

	public static AdProvider AdProviderFromDict(Dictionary<string, object> dict) {
		if(dict == null) {
			return null;
		}
		string key = null;
		int weight = 0;
		string campaign = null;

		if(dict.ContainsKey("key")) {
			key = dict["key"] as string;
		}

		if(dict.ContainsKey("weight")) {
			// Convert.ToInt32 accepts numeric values and numeric strings, e.g. "3" gives 3;
			// anything it rejects leaves weight at 0.
			try {
				weight = Convert.ToInt32(dict["weight"]);
			} catch(Exception) {
			}
		}

		if(dict.ContainsKey("campaign")) {
			campaign = dict["campaign"] as string;
		}

		// An entry without a key or with zero weight yields null.
		if(string.IsNullOrEmpty(key) || weight == 0) {
			return null;
		}

		return new AdProvider(key, weight, campaign);
	}

	public override string ToString() {
		return string.Format("AdProvider[key: {0} wfeid {3} weight: {1} campaign: {2} hasBeenAttempted: {4}]", key, weight, campaign, wfeid, hasBeenAttempted);
	}
}
