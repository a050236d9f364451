/*
 * Models one two-player match and sends its actions to the server through
 * LanroRia.Client.MakeRequest. Most server methods follow the same path. They check the ids they
 * need and call completion with ModelResponse.Fail at once if one is missing. Otherwise they build
 * a body dictionary keyed by the constants declared here and send it, and the callback turns the
 * response into a ModelResponse through the overridable GetModelResponse before calling
 * completion. Subclasses name the endpoints for fetch, post, last update, move, quit and end, and
 * may override the fetch and post callbacks and SetUpdatedTimes. Match fields from the server pass
 * through SetFields, which also refreshes isMuted, and equality rests on uuid alone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class MultiplayerMatch : Match, IEquatable<MultiplayerMatch>
{

	/// <summary>
	/// The same key names the match id in every request body built below.
	/// </summary>
	public const string MatchUUIDKey = "match_uuid";

	[ModelBase.Serializable(MatchUUIDKey, ModelBase.Serializable.Mode.Both)]
	public string uuid;
	
	public const string NumberOfUnreadChatsKey = "unread_chat_message_count";
	
	protected const string MatchPrivateKey = "match_key";
	
	[ModelBase.Serializable(MatchPrivateKey, ModelBase.Serializable.Mode.Both)]
	public string privateKey;

	protected const string StatusKey = "status";
	
	[ModelBase.Serializable(StatusKey, ModelBase.Serializable.Mode.DownOnly)]
	public Status status;
	
	protected const string LastUpdateKey = "last_update";
	
	[ModelBase.Serializable(NumberOfUnreadChatsKey, ModelBase.Serializable.Mode.DownOnly)]
	public int numberUnreadChats;
	
	protected const string StepKey = "step";
	
	[ModelBase.Serializable(StepKey, ModelBase.Serializable.Mode.UpOnly)]
	public int step;
	
	protected const string MatchAttributesKey = "match_type";
	
	[ModelBase.Serializable(MatchAttributesKey, ModelBase.Serializable.Mode.DownOnly)]
	public int matchAttributesMask;
	
	public bool needsQuitAcknowledgement;
	
	protected const string RematchUUIDKey = "rematch_uuid";
	
	[ModelBase.Serializable(RematchUUIDKey, ModelBase.Serializable.Mode.DownOnly)]
	public string rematchUUID;

	/// <summary>
	/// The parameterless and User constructors create both participants; the dictionary constructor
	/// assigns neither itself, yet many methods below read opponentParticipant.userUUID directly.
	/// </summary>
	public Participant localParticipant;
	
	public Participant opponentParticipant;

	public bool isLocalParticipantsTurn;

	/// <summary>
	/// GetRematch does not assign this field; it hands its new match to the caller instead.
	/// </summary>
	public MultiplayerMatch Rematch;

    public bool isMuted;

    public bool isRandom;

    #region ApiEndpoints
	/// <summary>
	/// These name the endpoints for FetchData, PostData, FetchLastUpdate, PostCompletedTurn, Quit
	/// and End; Start, Accept, Hide, AcknowledgeMatchEnd, GetRematch and NudgeOpponent use fixed
	/// endpoint names.
	/// </summary>
	protected abstract string FetchMatchDataAPICall { get; }
    protected abstract string SetMatchDataAPICall { get; }
    protected abstract string GetMatchLastUpdateAPICall { get; }
    protected abstract string MakeAMoveAPICall { get; }
    protected abstract string QuitAPICall { get; }
    protected abstract string CompleteMatchAPICall { get; }
	#endregion

	public abstract void FetchRandom(Action<ModelResponse> completion);
	
	/// <summary>
	/// The opponent here has no user id, so Start adds no challenged_players list;
	/// LocalUser.Instance must already exist.
	/// </summary>
	public MultiplayerMatch()
	{
		this.opponentParticipant = new Participant();
		this.localParticipant = new Participant(LocalUser.Instance);
	}

	/// <summary>
	/// The opponent's uuid is recorded here, and Start later sends it as the single challenged
	/// player.
	/// </summary>
	public MultiplayerMatch(User opponent) : base(null)
	{
		this.opponentParticipant = new Participant(opponent);
		this.localParticipant = new Participant(LocalUser.Instance);
	}

	public MultiplayerMatch(Dictionary<string, object> dict) : base(dict) {}
	
	/// <summary>
	/// Open, Starting and Matching count as active; Quit refuses every other status without
	/// contacting the server.
	/// </summary>
	public static bool IsActiveStatus(Status status)
	{
		switch (status)
		{	
			case (Status.Open):
			case (Status.Starting):
			case (Status.Matching):
				return true;
			default:
				return false;
		}
	}
	
	public static bool IsFindingStatus(Status status)
	{
		// True only for Starting and Matching, so Open is active but does not count here.
		return status == Status.Starting || status == Status.Matching;
	}

	#region Properties
	
	/// <summary>
	/// Values are explicit, not in declaration order, because they mirror the server's numbers.
	/// Starting is 6, not the first value. Challenged (4) is a challenge not yet accepted.
	/// </summary>
	public enum Status
	{
		Starting = 6,
		Matching = 0,
		Open = 1,
		Ended = 2,
		Declined = 3,
		Challenged = 4,
		TimeExpired = 5,
		Muted = 7,
		Quit = 8
	}

	public enum MatchAttributes
	{
		Unknown = 0,
		SpecificOpponent = (1 << 0),
		Random = (1 << 1),
        /// <summary>
        /// Bit 4 (value 16) marks a muted variant on top of the low type bits; for example,
        /// MutedRandom is 2 | 16 = 18.
        /// </summary>
        MutedUnknown = (Unknown | (1 << 4)),
        MutedSpecificOpponent = (SpecificOpponent | (1 << 4)),
        MutedRandom = (Random | (1 << 4))
	}
    #endregion

	#region Opponent Helpers
	
	public User Opponent
	{
		get 
		{ 
			// Any exception while reading the participant's User, such as one from a null
			// opponentParticipant, is swallowed and yields null.
			User opp = null;
			
			try
			{
				opp = opponentParticipant.User;
			}
			catch {}
			
			return opp;
		}
	}
	
	public string OpponentUsername
	{
		get
		{
			string displayName = null;
			if (this.Opponent != null)
			{
				displayName = Opponent.ShortDisplayName;
			}
			else
			{
				displayName = "Matching...";
			}
			
			// A missing name or the literal "Player" is shown as "Opponent"; the "Matching..."
			// placeholder passes through unchanged.
			if (String.IsNullOrEmpty(displayName) || displayName == "Player")
			{
				displayName = "Opponent";
			}
			
			return displayName;
		}
	}

	#endregion
	
	#region Equatable
	
	public override int GetHashCode()
	{
		// Hashing calls uuid directly, so uuid must be set before a match is hashed, for example
		// in a HashSet or as a dictionary key. This keeps hashing in step with Equals, which also
		// compares only uuid.
		return this.uuid.GetHashCode();
	}
		                
	public override bool Equals(object obj)
	{
		if (obj == null)
		{
		    return false;
		}
		
		MultiplayerMatch match_obj = obj as MultiplayerMatch;
		// The cast to object bypasses the overloaded == operator, so this compares the reference
		// only.
		if ((object)match_obj == null)
		{
		    return false;
		}
		
        return this.Equals(match_obj);
	}

	public bool Equals(MultiplayerMatch other)
	{
		// This == goes through the overloaded operator. For a null right side that operator
		// returns through object.Equals and never comes back here.
		if (other == null) 
		{
			return false;
		}
		
		// Two matches whose uuids are both null count as equal, since string comparison treats two
		// nulls as the same.
		if (this.uuid == other.uuid)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	#endregion
	
	protected override void SetFields(Dictionary<string, object> dict)
	{
		// A null dictionary leaves every field untouched and also skips the mask refresh.
		if (dict == null)
		{
			return;
		}
		
		base.SetFields(dict);
		// This runs after base.SetFields so that it reads the mask just loaded from dict.
		this.SetMatchAttributesFromMask();
	}
	
	#region Match Attributes
	
	private void SetMatchAttributesFromMask()
	{
		this.SetIsMutedFromMask();
	}
	
	private void SetIsMutedFromMask()
	{
        // Only the high nibble of the mask is tested, and it must equal exactly 16. Mask 18 gives
        // 16 (true), 2 gives 0 (false), and 48 gives 48 (false).
        isMuted = (this.matchAttributesMask & 0xF0) == (1 << 4);
	}
	
	#endregion
	
	#region Server Calls
	
	#region Start

	public void Start (Action<ModelResponse> completion)
    {
		// Start needs no match uuid, only the local user id.
		if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
        {
            completion (ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();

		// The opponent goes in as a one-item list of ids; with no opponent id the key is left out.
		if (this.opponentParticipant != null && !String.IsNullOrEmpty(this.opponentParticipant.userUUID))
		{
			List<string> opp_uuid = new List<string>();
			opp_uuid.Add(this.opponentParticipant.userUUID);
			body.Add("challenged_players", opp_uuid);
		}

		body.Add(Match.DataKey, this.data);

		// The type mask is left out when unset (0) so the server applies its default.
		if (this.MatchTypeMask != 0)
		{
			body.Add(Match.MaskKey, this.MatchTypeMask);
		}
        
        Action<LanroRia.JsonResponse> onComplete = delegate(LanroRia.JsonResponse response) 
        {
			ModelResponse model_response = this.GetModelResponse(response);

            if (model_response.IsSuccess) 
			{
				// A success whose data lacks a match entry is still reported as Fail, because
				// nothing was loaded. On success, the returned match is loaded into this object
				// through SetFields.
				if (response.Data != null && response.Data.ContainsKey("match"))
				{
                    Dictionary<string, object> dict = (Dictionary<string, object>)response.Data["match"];
					this.SetFields(dict);
					completion(ModelResponse.Success);
				}
				else
				{
					completion (ModelResponse.Fail);
				}
			} 
			else 
			{
				completion (model_response);
			}
        };
		
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest("startMatch", body);

        LanroRia.Client.MakeRequest(request, onComplete);
	}
	
	#endregion
	
	#region Accept

	/// <summary>
	/// Answers a challenge by sending the match uuid and the accept flag; the response is passed
	/// through unchanged and no fields are reloaded.
	/// </summary>
	public void Accept(bool accept, Action<ModelResponse> completion)
    {
		if (!Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
        {
            completion (ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);
        body.Add("accepted", accept);

        Action<LanroRia.JsonResponse> onComplete = delegate(LanroRia.JsonResponse response)
		{
			ModelResponse model_response = this.GetModelResponse(response);
			completion(model_response);
		};

		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest ("acceptMatch", body);
		
        LanroRia.Client.MakeRequest(request, onComplete);
	}

	#endregion

	#region Fetch Data
		
	public void FetchData (Action<ModelResponse> completion) 
	{
		// ValidateFetch requires both the match uuid and the local user id.
		if (!this.ValidateFetch())
		{
			completion (ModelResponse.Fail);
			return;
		}
		
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest(FetchMatchDataAPICall, this.FetchDataBody());
		
		// The callback comes from the virtual FetchDataCompletion, so a subclass can replace how
		// the response is applied.
		LanroRia.Client.MakeRequest(request, this.FetchDataCompletion(completion));
	}
	
	private bool ValidateFetch()
	{
		if (!Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty))
        {
            return false;
        }
        else
        {
        	return true;
        }
	}
	
	private Dictionary<string, object> FetchDataBody()
	{
        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);
		return body;
	}

    protected virtual Action<LanroRia.JsonResponse> FetchDataCompletion(Action<ModelResponse> completion)
    {
        return delegate(LanroRia.JsonResponse response) 
        {               
            ModelResponse modelResponse = this.GetModelResponse(response);
			
			if (modelResponse.IsSuccess)
            {
	            // The whole response data is treated as the match dictionary here, unlike Start
	            // and End, which unwrap a match entry; SetFields ignores a null Data.
	            this.SetFields(response.Data);
				completion (ModelResponse.Success);
	        }
            else
            {
                completion (modelResponse);  
            }
        };
    }
    
    #endregion
	
	#region Post Match Data
	
	public void PostData (Action<ModelResponse> completion)
    {
    	if (!this.ValidatePostData())
    	{
    		completion(ModelResponse.Fail);
    		return;
    	}
    	
    	LanroRia.OAuthRequest request = new LanroRia.OAuthRequest(SetMatchDataAPICall, this.PostDataBody());

        LanroRia.Client.MakeRequest(request, PostDataCompletion(completion));
    }
    
    private bool ValidatePostData()
    {
		if (!Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNull(this.data, string.Empty))
        {
            return false;
        }
        else
        {
        	return true;
        }
	}
	
	private Dictionary<string, object> PostDataBody()
	{
        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);
		// The private key and step are sent alongside the data; this object's fields are not
		// changed.
		body.Add(MatchPrivateKey, this.privateKey);
		
		body.Add (Match.DataKey, this.data);
		
		body.Add (StepKey, this.step);
        
        return body;
	}

    protected virtual Action<LanroRia.JsonResponse> PostDataCompletion(Action<ModelResponse> completion)
    {
        return delegate(LanroRia.JsonResponse response) 
        {               
            ModelResponse modelResponse = this.GetModelResponse(response);
			
			// Post results never reload fields; the caller receives the response as it came.
			completion(modelResponse);
        };
    }
	
	#endregion

	#region Fetch Match Updated Date
	
	public void FetchLastUpdate(Action<ModelResponse> completion)
	{
		// Only the match uuid is checked; this read needs no local user.
		if (!Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty))
		{
			completion (ModelResponse.Fail);
			return;
		}
		
        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);
	
        Action<LanroRia.JsonResponse> onComplete = delegate (LanroRia.JsonResponse response) 
        {
			ModelResponse model_response = this.GetModelResponse(response);
			
			if (model_response.IsSuccess)
			{
				// A success with no data is reported as Fail.
				if (response.Data != null)
				{
                    if (response.Data.ContainsKey(LastUpdateKey))
					{
						// The last_update value is cast to string; a missing key skips this, and
						// SetLastUpdatedDate ignores a null or unparseable value.
						this.SetLastUpdatedDate((string)response.Data[LastUpdateKey]);
					}
					// This runs even when last_update is absent, so a subclass can read other
					// fields from the same data; the base version does nothing.
					this.SetUpdatedTimes(response.Data);
					completion (ModelResponse.Success);
				}
				else
				{
					completion (ModelResponse.Fail);
				}
			}
			else
			{
				completion (model_response);
			}
		};

		// This call uses a GetRequest, unlike the OAuthRequest used by the other calls.
		LanroRia.GetRequest request = new LanroRia.GetRequest(GetMatchLastUpdateAPICall, body);

		LanroRia.Client.MakeRequest(request, onComplete);
    }

    #endregion
	
	#region Complete Turn

	public void PostCompletedTurn(Action<ModelResponse> completion)
    {
		#region Validation
    	if (!Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNull(this.data, string.Empty))
        {
            completion(ModelResponse.Fail);
            return;
        }

        // The turn data must carry the local user's id under "id"; a mismatch asserts and fails
        // before anything is sent.
        string localID = this.data["id"] as string;
        if (localID != LocalUser.Instance.uuid)
        {
            Melvenex.Assert.Fail(String.Format("game data id != local user id {0} {1}", localID, LocalUser.Instance.uuid));
            completion(ModelResponse.Fail);
            return;
        }

		// The opponent must not be the local user, because the opponent is sent as
		// next_player_uuid and both ids become keys in scores.
		if (this.opponentParticipant.userUUID == LocalUser.Instance.uuid)
		{
			Melvenex.Assert.Fail(String.Format("opponent id bad {0} | {1} | {2} | {3}",
			                 this.opponentParticipant.userUUID,
			                 LocalUser.Instance.uuid,
			                 this.localParticipant.userUUID,
			                 this.uuid
			                 ));
			
			completion(ModelResponse.Fail);
			return;
		}
		#endregion
		
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add(MatchUUIDKey, this.uuid);
        body.Add(MatchPrivateKey, this.privateKey);
        body.Add("next_player_uuid", this.opponentParticipant.userUUID);
        body.Add(Match.DataKey, this.data);
		body.Add(StepKey, this.step);
        
		// Scores are keyed by user id. The opponent's entry is added only when its id is known, so
		// a match without one sends only the local score.
		Dictionary<string, int> scores = new Dictionary<string, int>(2);
		scores.Add(this.localParticipant.userUUID, this.localParticipant.score);
		
		if (opponentParticipant.userUUID != null)
		{
			scores.Add(this.opponentParticipant.userUUID, this.opponentParticipant.score);
		}
		
		body.Add ("scores",  scores);

		Action<LanroRia.JsonResponse> onComplete = delegate(LanroRia.JsonResponse response) 
        {
            ModelResponse model_response = this.GetModelResponse(response);

			if  (model_response.IsSuccess) 
			{
				if (response.Data != null)
				{
	                if (response.Data.ContainsKey(LastUpdateKey))
					{
						this.SetLastUpdatedDate((string)response.Data[LastUpdateKey]);
					}
					this.SetUpdatedTimes(response.Data);
					completion (ModelResponse.Success);
				}
				else
				{
					completion (ModelResponse.Fail);
				}
			} 
			else 
			{
				completion (model_response);
			}
		};

		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest(this.MakeAMoveAPICall, body);
        
        LanroRia.Client.MakeRequest(request, onComplete);
    }
	
	protected void SetLastUpdatedDate(string value)
	{
		// A null or unparseable value leaves updatedDate as it was.
		if (value != null)
		{
			DateTime date;
			if (DateTime.TryParse(value, out date))
			{
				this.updatedDate = date;
			}
		}
	}
	
	/// <summary>
	/// Hook called with the response data after each successful FetchLastUpdate or
	/// PostCompletedTurn; it does nothing unless overridden.
	/// </summary>
	protected virtual void SetUpdatedTimes(Dictionary<string, object> data) {}
	
	#endregion
	
	#region Quit This Match
	
	public void Quit(Action<ModelResponse> completion)
	{
		// Quit is refused locally unless the status is active, so an Ended or Declined match never
		// reaches the server.
		if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !IsActiveStatus(this.status))
        {
            completion(ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);

        Action<LanroRia.JsonResponse> onComplete = (response) => 
        {
            ModelResponse model_response = this.GetModelResponse(response);
			completion (model_response);
        };
		
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest(this.QuitAPICall, body);

        LanroRia.Client.MakeRequest(request, onComplete);
	}

	#endregion
	
	#region Complete End Match

	public void End(Action<ModelResponse> completion)
    {
    	// End needs the opponent id and the match data as well as both uuids, because both players
    	// are keyed by id in the body.
    	if (!Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
            !Melvenex.Assert.IsNotNullOrEmpty(this.opponentParticipant.userUUID, string.Empty) ||
			!Melvenex.Assert.IsNotNull(this.data, string.Empty))
        {
            completion(ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add(MatchUUIDKey, this.uuid);
        body.Add(MatchPrivateKey, this.privateKey);
		
		// The match status is sent as the enum's number, so Ended goes as 2.
		body.Add(StatusKey, (int)Status.Ended);
        body.Add(Match.DataKey, this.data);
		
		Dictionary<string, object> players = new Dictionary<string, object>();
		
		Dictionary<string, object> local = new Dictionary<string, object>();
		// Each player's outcome is sent as a number under the same status key, next to the final
		// score; a won side sends 2.
		local.Add(StatusKey, (int)this.localParticipant.outcome);
		local.Add("final_score", this.localParticipant.score);
		
		Dictionary<string, object> opp = new Dictionary<string, object>();
		opp.Add(StatusKey, (int)this.opponentParticipant.outcome);
		opp.Add("final_score", this.opponentParticipant.score);
		
		players.Add(LocalUser.Instance.uuid, local);
		players.Add(this.opponentParticipant.userUUID, opp);
		
		body.Add(StepKey, this.step);
		
		body.Add ("players", players);

        Action<LanroRia.JsonResponse> onComplete = delegate(LanroRia.JsonResponse response) 
        {
			// The returned match is loaded before the response is checked, so fields update even
			// when the response is not a success.
			if (response.Data != null && response.Data.ContainsKey("match"))
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)response.Data["match"];

				this.SetFields(dict);
			}
			
			ModelResponse model_response = this.GetModelResponse(response);
			completion (model_response);
		};
	  	
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest(CompleteMatchAPICall, body);

        LanroRia.Client.MakeRequest(request, onComplete);
    }

	#endregion

	#region Hide This Match

	/// <summary>
	/// Sends only the match uuid to hideMatch and returns the response unchanged.
	/// </summary>
	public void Hide(Action<ModelResponse> completion)
    {
    	if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty))
        {
            completion (ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);

        Action<LanroRia.JsonResponse> onComplete = (response) =>
		{
			ModelResponse model_response = this.GetModelResponse(response);
			completion (model_response);
		};
		
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest("hideMatch", body);
		
        LanroRia.Client.MakeRequest(request, onComplete);
    }

	#endregion

	#region Acknowledge Forfeit

	/// <summary>
	/// Same shape as Hide but sent to acknowledgeMatchEnd; needsQuitAcknowledgement is not changed
	/// here.
	/// </summary>
	public void AcknowledgeMatchEnd(Action<ModelResponse> completion)
    {
    	if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty))
        {
            completion (ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add(MatchUUIDKey, this.uuid);

        Action<LanroRia.JsonResponse> onComplete = (response) =>
		{
			ModelResponse model_response = this.GetModelResponse(response);
			completion (model_response);
		};
		
		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest("acknowledgeMatchEnd", body);
		
        LanroRia.Client.MakeRequest(request, onComplete);
    }

	#endregion

	#region Request Rematch

	/// <summary>
	/// Asks nextMatchWith for the next match against the same opponent. Completion gets the new
	/// match, or null on any failure, so the caller learns no reason. This object is left
	/// unchanged.
	/// </summary>
	public void GetRematch(Action<MultiplayerMatch> completion)
	{
		if (!Melvenex.Assert.IsNotNullOrEmpty(this.opponentParticipant.userUUID, "opponentParticipant.userUUID") ||
		    !Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, "LocalUser.Instance.uuid"))
        {
            completion (null);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add("other_player_uuid", this.opponentParticipant.userUUID);

        Action<LanroRia.JsonResponse> onComplete = (response) => 
        {
            ModelResponse model_response = this.GetModelResponse(response);
			if (model_response.IsSuccess)
	        {
				if (response.Data != null && response.Data.ContainsKey("match"))
				{
                    Dictionary<string, object> dict = (Dictionary<string, object>)response.Data["match"];
					if (dict != null)
					{
						// The result is a CasualMultiplayerMatch whatever subclass this match is.
						CasualMultiplayerMatch match = new CasualMultiplayerMatch(dict);
						completion (match);
						return;
					}
				}
            }

			completion(null);
        };

		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest("nextMatchWith", body);
		
        LanroRia.Client.MakeRequest(request, onComplete);
	}

	#endregion

	#region Nudge Opponent

	/// <summary>
	/// Needs the opponent id, which is sent as opponent_uuid together with the match uuid; the
	/// response is returned unchanged.
	/// </summary>
	public void NudgeOpponent(Action<ModelResponse> completion)
    {
    	if (!Melvenex.Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(this.uuid, string.Empty) ||
		    !Melvenex.Assert.IsNotNullOrEmpty(this.opponentParticipant.userUUID, string.Empty))
        {
            completion (ModelResponse.Fail);
            return;
        }

        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("opponent_uuid", this.opponentParticipant.userUUID);
		body.Add(MatchUUIDKey, this.uuid);

        Action<LanroRia.JsonResponse> onComplete = delegate(LanroRia.JsonResponse response) 
        {
            ModelResponse model_response = this.GetModelResponse(response);
			completion(model_response);
		};

		LanroRia.OAuthRequest request = new LanroRia.OAuthRequest("nudgePlayer", body);
        
        LanroRia.Client.MakeRequest(request, onComplete);
    }

	#endregion

	#endregion
	
	#region Fetch
	
	/// <summary>
	/// Every response callback in this class builds its ModelResponse here, so an override changes
	/// the result seen by all of these calls.
	/// </summary>
	protected virtual ModelResponse GetModelResponse(LanroRia.JsonResponse response)
	{
		return new ModelResponse(response);
	}
	
	#endregion

	#region Debug

	/// <summary>
	/// Only the local participant is printed; the opponent is left out, while the private key is
	/// included.
	/// </summary>
	public override string ToString()
	{
		string s = "===MULTIPLAYER MATCH===\n" +
					   "match id: "+ this.uuid + "\n" + 
					   "private key: " + this.privateKey + "\n" +
					   "status: " + this.status + "\n" +
					   "is local part turn: " + this.isLocalParticipantsTurn + "\n" +
					   "number of unread chats: " + this.numberUnreadChats + "\n" +
					   "steps: " + this.step + "\n" +
					   "===MATCH===\n" +
					   "\n" +
					   "mask: " + this.MatchTypeMask + "\n" +
					   "updated date: " + this.updatedDate + "\n" +
					   "created date: " + this.createdDate
					   ;
					   
		if (this.localParticipant != null)
		{
			s = s + "\n===LOCAL PART===\n" + 
					"\n" +
					"uuid: " + this.localParticipant.userUUID + "\n" + 
					"outcome: " + this.localParticipant.outcome + "\n" + 
					"last played date: " + this.localParticipant.lastPlayed + "\n" +
					"is nudgable: " + this.localParticipant.isNudgable + "\n" + 
					"score: " + this.localParticipant.score;
		}

		return s;
	}

	/// <summary>
	/// Returns only the private key under a header.
	/// </summary>
	public virtual string ToSecurityString()
	{
		string s = "===MULTIPLAYER MATCH===\n" +
			"private key: " + this.privateKey;

		return s;
	}

	#endregion
	
	public static bool operator == (MultiplayerMatch match1, MultiplayerMatch match2)
	{
		// If either side is null, the result falls back to object.Equals, so two nulls are equal
		// and one null is not; otherwise uuid decides.
		if (((object)match1 == null) || ((object)match2 == null))
		{
			return object.Equals(match1, match2);
		}

		return match1.Equals(match2);
	}
	
	public static bool operator != (MultiplayerMatch match1, MultiplayerMatch match2)
	{
		if (((object)match1 == null) || ((object)match2 == null))
		{
			return ! object.Equals(match1, match2);
		}
		
		return ! match1.Equals(match2);
	}
	
}
