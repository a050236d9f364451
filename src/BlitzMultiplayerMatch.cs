/*
 * Models a timed multiplayer match on top of MultiplayerMatch: it supplies endpoint paths under
 * blitz/, turns server dictionaries into participants, a turn flag, a challenger flag and match
 * times, and wraps server calls for creating, joining, accepting, declining, polling, cancelling
 * and chatting. Each request method first checks the local user's fields and calls completion with
 * Fail without sending anything if one is empty. Otherwise it builds a body, sends an OAuthRequest
 * through LanroRia.Client.MakeRequest, and in the callback wraps the reply in
 * BlitzMultiplayerMatchResponse. The callback then parses "pending_match" or "match" data into
 * this instance before calling completion once. Every path shares the same state:
 * localParticipant, opponentParticipant, isLocalParticipantsTurn, matchTimes and
 * _isLocalUserChallenger.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melvenex;

public class BlitzMultiplayerMatch : MultiplayerMatch {	
	/// <summary>
	/// Body key for the local username in the create, join-random, accept and decline requests.
	/// </summary>
	private const string PlayerUsernameKey = "player_username";

	/// <summary>
	/// Filled only by SetUpdatedTimes from server data. The four time properties read straight
	/// through it, so it must stay non-null; SetupDefault guarantees that after construction.
	/// </summary>
	public MatchTimes matchTimes;	
	
	public bool shouldShowCountdown;

	/// <summary>
	/// Written only by SetPendingMatchFields. It is true when the pending match's player_uuid
	/// equals the local user's uuid, false when it differs, and left as it was when the key is
	/// absent.
	/// </summary>
	bool _isLocalUserChallenger;

	/// The Constructors.
    public BlitzMultiplayerMatch() 
    {
		// Each constructor calls SetupDefault after the base constructor has run. The blitz
		// variant, the score level and a fresh MatchTimes therefore overwrite whatever the base
		// left in those fields.
		SetupDefault();
	}
	
	public BlitzMultiplayerMatch (User opponent) : base(opponent) 
    {
		SetupDefault();
	}

	public BlitzMultiplayerMatch (Dictionary<string,object> dict) : base (dict) 	
	{		
		SetupDefault();
	}

	#region Match Time Data

	/// <summary>
	/// Nullable value passed through from matchTimes as is; none of these properties caches
	/// anything, so each read reflects the last SetUpdatedTimes call.
	/// </summary>
	public DateTime? ExpireDate
	{
		get
		{
			return this.matchTimes.expireDate;
		}
	}

	public int TimerDuration 
	{
		get
		{
			return this.matchTimes.duration;
		}
	}

	public float TimeRemaining 
	{
		get
		{
			return this.matchTimes.TimeRemaining;
		}
	}

	public float PostMovePadding
	{
		get
		{
			return this.matchTimes.postMovePadding;
		}
	}

	#endregion
	
	public bool IsLocalUserChallenger
	{
		get { return _isLocalUserChallenger; }
	}

	/// <summary>
	/// The base class sends its fetch, set, last-update, quit, move and complete calls to these
	/// paths; each is the blitz/ form of an operation the casual match names without a prefix.
	/// </summary>
	protected override string FetchMatchDataAPICall 
	{
		get 
		{
			return "blitz/getMatchData";
		}
	}
	
	protected override string SetMatchDataAPICall 
	{
		get 
		{
			return "blitz/setMatchData";
		}
	}

	protected override string GetMatchLastUpdateAPICall 
	{
		get 
		{
			return "blitz/getMatchLastUpdate";
		}
	}
	
	protected override string QuitAPICall 
	{
		get 
		{
			return "blitz/quitMatch";
		}
	}

	protected override string MakeAMoveAPICall 
	{
		get 
		{
			return "blitz/makeAMove";
		}
	}
	
	protected override string CompleteMatchAPICall {
		get
		{
			return "blitz/completeMatch";
		}
	}

	/// Method to setup the default data.
	protected void SetupDefault()
    {
		Variant = VariantType.Fives;
		WinScoreLevel = WinScoreLevelType.Blitz;
		matchTimes = new MatchTimes();

		// A participant already set by the base constructor is kept. Otherwise the local user is
		// wrapped, so localParticipant is non-null once construction ends.
		if (localParticipant == null)
        {
			localParticipant = new Participant(LocalUser.Instance);
		}
	}

	/// <summary>
	/// Parses a pending match: base fields, then a privateKey default, then the challenger flag.
	/// Participants and the turn flag are not touched here, and a null dict changes nothing.
	/// </summary>
	private void SetPendingMatchFields(Dictionary<string, object> dict)
    {
		if (dict == null)
        {
			return;
        }
		
		base.SetFields(dict);
		
		// A null or empty privateKey left by the base parse becomes "0", so later readers see a
		// non-empty string.
		if (string.IsNullOrEmpty(privateKey))
        {
			privateKey = "0";
        }
		
		if (dict.ContainsKey("player_uuid"))
        {
			string uuidFromServer = dict["player_uuid"] as string;
			if (uuidFromServer == LocalUser.Instance.uuid)
            {
                _isLocalUserChallenger = true;
            } 
			else
            {
                _isLocalUserChallenger = false;
            }
		}
	}

	/// <summary>
	/// Full match parse. Each value under "players" that carries a player_uuid becomes a
	/// Participant: the one matching the local uuid replaces localParticipant, and any other
	/// replaces opponentParticipant, so with several non-local entries the last one wins. Entries
	/// without player_uuid, and values that are not dictionaries, are skipped.
	/// </summary>
	protected override void SetFields (Dictionary<string,object> dict)
	{
		if (dict == null)
		{
			return;
		}

		base.SetFields(dict);

		if (string.IsNullOrEmpty(privateKey))
		{
			privateKey = "0";
		}

		if (dict.ContainsKey("players"))
		{
			var players = dict["players"] as Dictionary<string, object>;
			if (players != null)
			{
				foreach (KeyValuePair<string, object> kvp in players)
				{
					var playerData = kvp.Value as Dictionary<string, object>;
					if (playerData != null)
					{
						string uuidFromServer = null;
						if (playerData.GetValueIfExists("player_uuid", ref uuidFromServer))
						{
							Participant participant = new Participant(playerData);

							if (uuidFromServer == LocalUser.Instance.uuid)
							{
                                localParticipant = participant;
							}
							else
							{
								opponentParticipant = participant;
							}
						}
					}
				}
			}

			// Runs only when a "players" key was present. It leaves a blank opponent when the list
			// held no non-local entry, for example when only the local user is listed.
			if (opponentParticipant == null)
			{
				opponentParticipant = new Participant();
			}
		}

		// With no key the turn flag keeps its old value; a value that is not a string, or any uuid
		// other than the local one, sets it to false.
		if (dict.ContainsKey("current_player_uuid"))
		{
			string currentTurnUUID = dict["current_player_uuid"] as string;

			if (currentTurnUUID == LocalUser.Instance.uuid)
			{
				isLocalParticipantsTurn = true;
			}
			else
			{
				isLocalParticipantsTurn = false;
			}
		}
	}

	/// <summary>
	/// The only place match times are refreshed. Callers pass the whole response data, not the
	/// inner match dictionary.
	/// </summary>
	protected override void SetUpdatedTimes(Dictionary<string, object> data)
	{
		matchTimes.SetFromMatchDictionary(data);
	}

	/// Method to Create Match
	public void CreateMatch(Action<ModelResponse> completion)
	{		
		// Sending is refused when uuid, username or device id is empty; completion then runs
		// synchronously with Fail.
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty)
			|| !Assert.IsNotNullOrEmpty(LocalUser.Instance.username, string.Empty)
			|| !Assert.IsNotNullOrEmpty(Device.Instance.GetDeviceId(), string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var dict = new Dictionary<string, object>
		{
			{ "player_uuid", LocalUser.Instance.uuid },
			{ PlayerUsernameKey, LocalUser.Instance.username },
			{ "device_udid", Device.Instance.GetDeviceId() },
		};

		// Opponent fields are sent only when an opponent uuid is already known. Without them the
		// request carries no opponent.
		if (opponentParticipant != null && !string.IsNullOrEmpty(opponentParticipant.userUUID))
		{
			dict.Add("opponent_uuid", opponentParticipant.userUUID);
            dict.Add("opponent_username", opponentParticipant.User.username);
		}

		// A zero mask sends no mask key at all.
		if (MatchTypeMask != 0)
		{
			dict.Add(MaskKey, MatchTypeMask);
		}
		
		// On success, "pending_match" must be present. Its contents are copied into this instance
		// before Success is reported; a failed server response is passed to completion unchanged.
		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				if (response.Data != null && response.Data.ContainsKey("pending_match"))
				{
					var pendingMatchData = (Dictionary<string, object>)response.Data["pending_match"];
					SetPendingMatchFields (pendingMatchData);

					completion(ModelResponse.Success);
				} 
				else
				{
					// In theory we should never get here but the 
					// server said success, and there's no reason to
					// assume failure so... This case never happens though
					// so I'm waving it (again) in theory
					completion(ModelResponse.Fail);
				}
			} 
			else
			{
				completion(parsedResponse);
			}
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/createMatch", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}
	
	/// Method to Join Match
	public override void FetchRandom(Action<ModelResponse> completion)
	{
		// Only the uuid is checked here; the username is sent even when empty.
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var dict = new Dictionary<string, object>();
		if (MatchTypeMask != 0)
		{
			dict.Add(MaskKey, MatchTypeMask);
		}
		dict.Add(PlayerUsernameKey, LocalUser.Instance.username);

		// Outcomes: no "pending_match" key gives Fail; a null value gives Success with nothing
		// changed, meaning no match was waiting; a dictionary is parsed and the opponent uuid set,
		// then gives Success; any other type gives Fail.
		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				bool matchDataFound = false;
                if (response.Data != null && response.Data.ContainsKey("pending_match"))
                {
                    var data = response.Data["pending_match"];
                    if (data == null)
                    {
						// no pending match found, we are done
						matchDataFound = true;
                    } 
                    else
                    {
                        var dataDict = data as Dictionary<string, object>;
						if (dataDict != null)
						{
							matchDataFound = true;
							SetPendingMatchFields(dataDict);
                            // The local user can appear as either side. If opponent_uuid is the
                            // local user, the opponent is player_uuid. Example: opponent_uuid
                            // equals the local uuid and player_uuid is X, so the opponent becomes
                            // X. Unlike GetOpponentsUUID, this does not register the user.
                            string opponent_uuid = dataDict["opponent_uuid"] as string;
                            if (opponent_uuid == LocalUser.Instance.uuid)
                            {
                                opponent_uuid = dataDict["player_uuid"] as string;
                                if (opponent_uuid != null)
                                {
                                    opponentParticipant.userUUID = opponent_uuid;
                                }
                            }
                            else
                            {
                                if (opponent_uuid != null)
                                {
                                    opponentParticipant.userUUID = opponent_uuid;
                                }
                            }
						}
                    }
                }
				
				if (matchDataFound)
				{
					completion(ModelResponse.Success);
				}
				else
				{
					// no pending match found, we are done
					completion(ModelResponse.Fail);
				}
			} 
			else
			{
				completion(parsedResponse);
			}
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/joinRandomMatch", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);	
	}

	/// <summary>
	/// Sends the match uuid to blitz/joinMatch; the pending data in the reply is parsed by
	/// GetPendingMatchData.
	/// </summary>
	public void AcceptMatch(Action<ModelResponse> completion)
	{		
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty)
			|| !Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty)
			|| !Assert.IsNotNullOrEmpty(LocalUser.Instance.username, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var dict = new Dictionary<string, object>
		{
			{ MatchUUIDKey, uuid },
			{ PlayerUsernameKey, LocalUser.Instance.username }
		};

		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				bool matchDataFound = false;
                if (response.Data != null && response.Data.ContainsKey("pending_match"))
                {
					// Success with a null pending match also counts as found, so completion gets
					// Success with no fields changed.
					matchDataFound = GetPendingMatchData(response.Data["pending_match"]);
                }
				
				if (matchDataFound)
				{
					completion(ModelResponse.Success);
				}
				else
				{
					// no pending match found, we are done
					completion(ModelResponse.Fail);
				}
			} 
			else
			{
				completion(parsedResponse);
			}
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/joinMatch", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}

	/// <summary>
	/// Same body and reply handling as AcceptMatch against blitz/declineMatch. A server success
	/// without a "pending_match" key still reports Fail.
	/// </summary>
	public void DeclineMatch(Action<ModelResponse> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty)
		    || !Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty)
		    || !Assert.IsNotNullOrEmpty(LocalUser.Instance.username, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}
		
		var dict = new Dictionary<string, object>
		{
			{ MatchUUIDKey, uuid },
			{ PlayerUsernameKey, LocalUser.Instance.username }
		};

		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				bool matchDataFound = false;
                if (response.Data != null && response.Data.ContainsKey("pending_match"))
                {
					matchDataFound = GetPendingMatchData(response.Data["pending_match"]);
                }
				
				if (matchDataFound)
				{
					completion(ModelResponse.Success);
				}
				else
				{
					// no pending match found, we are done
					completion(ModelResponse.Fail);
				}
			} 
			else
			{
				completion(parsedResponse);
			}
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/declineMatch", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}

	/// <summary>
	/// Polls a pending match. The opponent's online status is updated from "online" whatever
	/// happens to "pending_match", but the result depends only on "pending_match".
	/// </summary>
	public void FetchMatchStatus(Action<ModelResponse> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty)
				|| !Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var dict = new Dictionary<string, object>
		{
			{ MatchUUIDKey, uuid },
		};

		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				bool matchDataFound = false;
                if (response.Data != null)
                {
                    if (response.Data.ContainsKey("pending_match"))
                    {
                        matchDataFound = GetPendingMatchData(response.Data["pending_match"]);
                    }
                    if (response.Data.ContainsKey("online"))
                    {
                        GetOpponentsOnlineStatus(response.Data["online"]);
                    }
                }
				
				if (matchDataFound)
				{
					completion(ModelResponse.Success);
				}
				else
				{
					// no pending match found, we are done
					completion(ModelResponse.Fail);
				}
			} 
			else
			{
				completion(parsedResponse);
			}
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/getPendingMatchStatus", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}

    /// <summary>
    /// Returns true both for null (no pending match, which counts as normal) and after parsing a
    /// dictionary; any other type returns false with nothing changed.
    /// </summary>
    public bool GetPendingMatchData(object data)
    {
        // Server says
        //
        // PHP: 
        // $elementsOut[text_response_elem] = NULL;
        if (data == null)
        {
            // We treat the world as it is and expect
            // alot of missed matches to be normal, not 
            // an anomoly and not a cause for concern.
            return true;
        }

        bool matchDataFound = false;
        var matchInfo = data as Dictionary<string, object>;
        if (matchInfo != null)
        {
			SetPendingMatchFields(matchInfo);
            
            // Runs after SetPendingMatchFields, and opponentParticipant must already be non-null
            // because its userUUID is written.
            GetOpponentsUUID(matchInfo);
            matchDataFound = true;
        }
        return matchDataFound;
    }

	/// <summary>
	/// Decides which side of the pending match is the opponent and registers that user. Example: if
	/// opponent_uuid equals the local uuid, the "player" fields describe the opponent, so the
	/// "player" prefix is used. The "opponent_uuid" key must exist, because the indexer throws
	/// otherwise.
	/// </summary>
	private void GetOpponentsUUID(Dictionary<string, object> matchInfo)
	{
        string opponent_uuid = matchInfo["opponent_uuid"] as string;
        if (opponent_uuid == LocalUser.Instance.uuid)
        {
            opponent_uuid = matchInfo["player_uuid"] as string;
            if (opponent_uuid != null)
            {
                opponentParticipant.userUUID = opponent_uuid;
                CreateAndAddUser("player", matchInfo);
            }
        }
        else
        {
            if (opponent_uuid != null)
            {
                opponentParticipant.userUUID = opponent_uuid;
                CreateAndAddUser("opponent", matchInfo);
            }
        }
	}

	/// <summary>
	/// Builds key names from the prefix: "player" reads player_uuid and player_username. Both keys
	/// must be present, because the dictionary indexer throws otherwise; a value that is not a
	/// string becomes null.
	/// </summary>
	private void CreateAndAddUser(string keyPrefix, Dictionary<string, object> matchInfo)
	{
        string uuidKey = string.Format("{0}_uuid", keyPrefix);
        string usernameKey = string.Format("{0}_username", keyPrefix);

        var user = new User()
        {
            uuid = matchInfo[uuidKey] as string,
            username = matchInfo[usernameKey] as string
        };
        User.AddOrUpdateUser(user);
	}

	/// <summary>
	/// The online data is keyed by user uuid. Only the entry matching the opponent's uuid is used,
	/// and its value is passed as a string, or null when it is not one.
	/// </summary>
	private void GetOpponentsOnlineStatus(object data)
	{
		var onlineData = data as Dictionary<string, object>;
		if (onlineData == null)
		{
			return;
		}

		foreach(var kvp in onlineData)
		{
			if (opponentParticipant.userUUID == kvp.Key)
			{
                if (opponentParticipant.User == null)
                    continue;
				opponentParticipant.User.UpdateOnlineStatus(kvp.Value as string);
			}
		}
	}

	/// <summary>
	/// Returns the opponent's match ID only when an opponent exists, their status is known and
	/// InBlitzFlow, and the ID is non-empty; every other case returns null.
	/// </summary>
	public string GetOpponentOnlineStatusMatchID()
	{
        if (Opponent == null)
        {        
            return null;
        }

        if (Opponent.onlineStatus == User.OnlineStatus.Unknown)
        {        
            return null;
        }

        if (Opponent.onlineStatus != User.OnlineStatus.InBlitzFlow)
        {
            return null;
        }

        if (string.IsNullOrEmpty(Opponent.onlineStatusMatchID))
		{			
			return null;
		}
		
		return Opponent.onlineStatusMatchID;
	}

	/// Method to Check If Match Exists
	public static void CheckForBlitzMatch(string uuid, Action<ModelResponse, BlitzMultiplayerMatch> completion)
	{
		var dict = new Dictionary<string, object>
		{
			{ MatchUUIDKey, uuid },
		};

		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			bool matchDataFound = false;
			if (parsedResponse.IsSuccess)
			{
				if (response.Data != null && response.Data.ContainsKey("match"))
				{
					var data = response.Data["match"] as Dictionary<string, object>;
					if (data != null)
					{
						// The new instance runs SetupDefault, so localParticipant starts as the
						// local user before SetFields replaces it. Times are then read from the
						// whole response data.
						var match = new BlitzMultiplayerMatch();
						match.SetFields(data);
						match.SetUpdatedTimes(response.Data);
						completion(parsedResponse, match);
						matchDataFound = true;
					}
					else
					{
						parsedResponse = ModelResponse.Fail;
					}
				}
				else
				{
					parsedResponse = ModelResponse.Fail;
				}
			}

			if (!matchDataFound)
			{
				completion(parsedResponse, null);
			}
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/getMatchData", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}

	/// Method to query match upon data.
	protected override Action<LanroRia.JsonResponse> FetchDataCompletion (Action<ModelResponse> completion)
	{
		// Callback for the base class's data fetch. Times are refreshed from the response even
		// when no match data was found.
		return (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				bool matchDataFound = SetMatchData(response.Data);
				SetUpdatedTimes(response.Data);
				if (matchDataFound)
				{
					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			} 
			else
			{
				completion(parsedResponse);
			}
		};
	}

	/// <summary>
	/// Returns true for a null "match" value, which updates nothing, and true after parsing a
	/// dictionary. It returns false when data is null, the key is missing or the value has another
	/// type.
	/// </summary>
	private bool SetMatchData(Dictionary<string, object> data)
	{
		if (data != null && data.ContainsKey("match"))
		{
			var matchData = data["match"];

			if (matchData == null)
			{
				return true;
			}

			var matchInfo = matchData as Dictionary<string, object>;
			if (matchInfo != null)
			{
				SetFields(matchInfo);
				return true;
			}
		}

		return false;
	}

	/// Method to post upon respective queries.
	protected override Action<LanroRia.JsonResponse> PostDataCompletion (Action<ModelResponse> completion)
	{
		// Callback after the base class posts data. It updates the last-update date when present
		// and refreshes times, and reports Success whenever Data is non-null; the last-update
		// value must be a string for the cast.
		return (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				if (response.Data != null)
				{
					if (response.Data.ContainsKey(LastUpdateKey))
					{
						SetLastUpdatedDate((string)response.Data[LastUpdateKey]);
					}
					
					SetUpdatedTimes(response.Data);

					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(parsedResponse);
			}
		};
	}

	/// Method to CancelPending Match
	public void CancelPending(Action<ModelResponse> completion)
	{
		// The outcome is simply the wrapped server response; no local state changes.
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty)
		    || !Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var dict = new Dictionary<string, object>
			{
				{ MatchUUIDKey, uuid },
			};
		
		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			completion(new BlitzMultiplayerMatchResponse(response));
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/cancelPendingMatch", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}

	public void ResetMatchTimer(Action<ModelResponse> completion)
	{
		// The reply is handled like PostDataCompletion: the last-update date and times are
		// refreshed, and Success is reported when Data is present.
		if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty)
		    || !Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var dict = new Dictionary<string, object>
		{
			{ MatchUUIDKey, uuid },
		};
		
		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new BlitzMultiplayerMatchResponse(response);
			if (parsedResponse.IsSuccess)
			{
				if (response.Data != null)
				{
					if (response.Data.ContainsKey(LastUpdateKey))
					{
						SetLastUpdatedDate((string)response.Data[LastUpdateKey]);
					}
					
					SetUpdatedTimes(response.Data);

					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(parsedResponse);
			}			
		};
        LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/resetMatchTimer", dict);
        LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
	}

    /// <summary>
    /// The requested count is sent as "number" without checks. Completion gets the wrapped response
    /// together with the messages, or null.
    /// </summary>
    public void GetLatestChatMessagesFromOpponent(int numberofChatMessages, Action<ModelResponse, List<string>> completion)
    {
        if (!Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty)
            || !Assert.IsNotNullOrEmpty(uuid, string.Empty))
            {
                completion(ModelResponse.Fail, null);
                return;
            }

            var dict = new Dictionary<string, object>
            {
                { MatchUUIDKey, uuid },
                { "number", numberofChatMessages }
            };
            
            Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
            {
                var parsedResponse = new BlitzMultiplayerMatchResponse(response);
                // Stays null when the request fails, Data is null, or no usable message came back.
                List<string> newChatMessages = null;
                if (parsedResponse.IsSuccess)
                {
                    if (response.Data != null)
                    {                                                
                        newChatMessages = DeserializeChatMessages(response.Data);
                    }
                }
                
                completion(parsedResponse, newChatMessages);
            };
            LanroRia.OAuthRequest blitzRequest = new LanroRia.OAuthRequest("blitz/getLatestChatMessagesFromOpponent", dict);
            LanroRia.Client.MakeRequest(blitzRequest, responseCompletion);
    }

    /// <summary>
    /// When present, "messages" must be a List&lt;object&gt; for the cast to succeed. Entries that
    /// are not dictionaries are skipped, and the result is null rather than an empty list when
    /// nothing was added.
    /// </summary>
    private List<string> DeserializeChatMessages(Dictionary<string, object> data)
    {
        List<string> chatMessages = null;
        if (data.ContainsKey("messages"))
        {
            var listOfMessages = (List<object>)data["messages"];
            foreach(var message in listOfMessages)
            {
                var messageAsDictionary = message as Dictionary<string, object>;
                if (messageAsDictionary == null)
                {
                    continue;
                }
                var chatMessage = DeserializeChatMessage(messageAsDictionary);                
                if(string.IsNullOrEmpty(chatMessage))
                {
                    continue;
                }

                // Created lazily, so callers see null for no messages.
                if (chatMessages == null)
                {
                    chatMessages = new List<string>();
                }

                chatMessages.Add(chatMessage);
            }
        }

        return chatMessages;
    }

    /// <summary>
    /// Formats one message. Example: username p1 and content hi give p1 says, "hi"; with no
    /// username the result is just "hi" in quotes; missing content gives a pair of empty quotes.
    /// Present values must be strings for the casts.
    /// </summary>
    private string DeserializeChatMessage(Dictionary<string, object> messageInfo)
    {
        string content = string.Empty;
        string username = string.Empty;
        if (messageInfo.ContainsKey("content"))
        {
            content = (string)messageInfo["content"];
        }
        if (messageInfo.ContainsKey("username"))
        {
            username = (string)messageInfo["username"];
        }

        string result = string.Empty;
        if (!string.IsNullOrEmpty(username))
        {
            result = string.Format("{0} says, ", username);
        }
        result += string.Format("\"{0}\"", content);

        return result;
    }

	/// <summary>
	/// Makes the base class wrap its responses in the blitz response type.
	/// </summary>
	protected override ModelResponse GetModelResponse(LanroRia.JsonResponse response)
	{
		return new BlitzMultiplayerMatchResponse(response);
	}
}
