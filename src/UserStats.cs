/*
 * Holds a player's casual and blitz lifetime stats and the head-to-head record against the local
 * player, and fills them from server responses. Each fetch sends an OAuth request and reads a
 * record object, whose casual and blitz entries replace the matching GameStats; missing entries
 * leave the previous ones. The total properties add the casual and blitz counts together and
 * derive ratios from them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LanroRia;
using Melvenex;

public class UserStats {
	GameStats _blitzStats;
	GameStats _casualStats;
	
	StatsAgainst _localUserStatsAgainst;
	
	public UserStats() {
		_blitzStats = new GameStats();
		_casualStats = new GameStats();
		
		_localUserStatsAgainst = new StatsAgainst();
	}
	
	public GameStats BlitzStats { get { return _blitzStats; } }
	public GameStats CasualStats { get { return _casualStats; } }
	
	public StatsAgainst LocalUserStatsAgainst { get { return _localUserStatsAgainst; } }
	
	
	public int TotalWins { get { return _casualStats.wins + _blitzStats.wins; } }
	public int TotalLosses { get { return _casualStats.losses + _blitzStats.losses; } }
	public int TotalMatchesCompleted { get { return _casualStats.matchesCompleted + _blitzStats.matchesCompleted; } }
	public int TotalMatchesEnded { get { return _casualStats.matchesEnded + _blitzStats.matchesEnded; } }
	
	/// <summary>
	/// Example: 3 wins and 1 loss give 3 / 4 = 0.75; with no wins or losses the ratio is 0 instead
	/// of a division by zero.
	/// </summary>
	public float TotalWinRatio {
		get {
			int totalWinsAndLosses = TotalWins + TotalLosses;
			if (totalWinsAndLosses == 0) {
				return 0.0f;
			}
			return (float)TotalWins / (float)totalWinsAndLosses;
		}
	}
	
	/// <summary>
	/// Example: 999 completed of 1000 ended gives 99.9, which rounds to 100 and is then reported as
	/// 99; 0 ended gives 0.
	/// </summary>
	public int TotalPercentGamesCompleted {
		get {
			if (TotalMatchesEnded == 0) {
				return 0;
			}
			
			float floatValue = ((float)TotalMatchesCompleted / (float)TotalMatchesEnded) * 100.0f;
			
			int value = ((int)Mathf.Round(floatValue));
			if (value == 100) {
				// prevent rounding up to 100% when it isn't quite 100%
				if (TotalMatchesCompleted != TotalMatchesEnded) {
					return 99;
				}
			}
			
			return value;
		}
	}
	
	/// <summary>
	/// Fetches the local player's own stats; no opponent is sent, but the local uuid must be set.
	/// </summary>
	public void FetchStats(Action<ModelResponse> completion) {
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid)) {
			completion(ModelResponse.Fail);
			return;
		}
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				SetStatsFields(response.Data);
				completion(ModelResponse.Success);
			} else {
				completion(modelResponse);
			}
		};
		OAuthRequest request = new OAuthRequest("getPlayerStats", null);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Returns each opponent as a cached User whose Stats carry the record against the local
	/// player; a success with no opponents list gives an empty list.
	/// </summary>
	public void FetchStatsVsOpponents(Action<ModelResponse,List<User>> completion) {
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid)) {
			completion(ModelResponse.Fail, null);
			return;
		}
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				if (response.Data != null) {
					List<User> vsPlayerData = GetListOfUserRecordsVSPlayer(response.Data);
					completion(ModelResponse.Success, vsPlayerData);
				} else {
					completion(ModelResponse.Fail, null);
				}
			} else {
				completion(modelResponse, null);
			}
		};
		OAuthRequest request = new OAuthRequest("getAllRecordsVsPlayers", null);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// The completion receives null when the uuid is empty or a successful response has no data,
	/// and otherwise the response itself. The pvp record becomes the head-to-head stats and
	/// opponent_stats the lifetime stats, each only when present.
	/// </summary>
	public void FetchStatsAgainst(string uuid, Action<JsonResponse> completion) {
		if (!Assert.IsNotNullOrEmpty(uuid)) {
			completion(null);
			return;
		}
		
		Dictionary<string,object> requestDict = new Dictionary<string,object>();
		requestDict.Add("opponent_uuid", uuid);
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				if (response.Data != null) {
					// Get the record against this player
					Dictionary<string,object> vsPlayerData = null;
					response.Data.GetValueIfExists("pvp", ref vsPlayerData);
					if (vsPlayerData != null) {
						Dictionary<string,object> record = GetRecord(vsPlayerData);
						SetStatsAgainst(record, LocalUser.Instance.uuid);
					}
					
					// Get the opponent's lifetime stats
					Dictionary<string,object> opponentStats = null;
					response.Data.GetValueIfExists("opponent_stats", ref opponentStats);
					if (opponentStats != null) {
						SetStatsFields(opponentStats);
					}
					
					completion(response);
				} else {
					completion(null);
				}
			} else {
				completion(response);
			}
		};
		OAuthRequest request = new OAuthRequest("getRecordVsPlayer", requestDict);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Replaces the head-to-head record outright instead of merging into it.
	/// </summary>
	public void SetStatsAgainst(Dictionary<string,object> data, string opponentUUID) {
		_localUserStatsAgainst = new StatsAgainst(data, opponentUUID);
	}
	
	void SetStatsFields(Dictionary<string,object> data) {
		Dictionary<string,object> record = GetRecord(data);
		if (record == null) {
			return;
		}
		
		if (record.ContainsKey<Dictionary<string,object>>("casual")) {
			Dictionary<string,object> casualRecord = (Dictionary<string,object>)record["casual"];
			_casualStats = new GameStats(casualRecord);
		}
		if (record.ContainsKey<Dictionary<string,object>>("blitz")) {
			Dictionary<string,object> blitzRecord = (Dictionary<string,object>)record["blitz"];
			_blitzStats = new GameStats(blitzRecord);
		}
	}
	
	/// <summary>
	/// Writes into each opponent's own Stats, not this instance's, using the record object inside
	/// each opponent entry.
	/// </summary>
	List<User> GetListOfUserRecordsVSPlayer(Dictionary<string,object> data) {
		List<User> users = new List<User>();
		
		if (data.ContainsKey<List<object>>("opponents")) {
			List<object> dicts = (List<object>)data["opponents"];
			
			foreach (Dictionary<string,object> dict in dicts) {
				User user = User.AddOrUpdateUser(dict);
				if (user != null) {
					user.Stats.SetStatsAgainst(GetRecord(dict), LocalUser.Instance.uuid);
					users.Add(user);
				}
			}
		}
		
		return users;
	}
	
	/// <summary>
	/// Returns the record object of an entry, or null when it has none.
	/// </summary>
	Dictionary<string,object> GetRecord(Dictionary<string,object> opponent) {
		Dictionary<string,object> record = null;
		opponent.GetValueIfExists("record", ref record);
		return record;
	}
}
