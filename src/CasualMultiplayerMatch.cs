/*
 * Supplies the unprefixed server endpoint paths and parses match dictionaries in which players
 * arrive as a list of wrappers, each holding its data under "player". SetFields fills the base
 * fields, then the participants, then the turn flag; the turn check compares against the opponent
 * uuid set just before it, so that order matters. FetchRandom joins a random match and feeds its
 * "match" dictionary through SetFields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melvenex;

/// Class initializintg the multiplayer match functions.
public class CasualMultiplayerMatch : MultiplayerMatch {
		
	/// <summary>
	/// Unlike the blitz match, these constructors set no variant, score level or local participant
	/// of their own.
	/// </summary>
	public CasualMultiplayerMatch () 
	{
	}

	public CasualMultiplayerMatch (User opponent) : base(opponent)
	{ 
	}

	public CasualMultiplayerMatch(Dictionary<string, object> dict) : base(dict)
	{

	}

	protected override string FetchMatchDataAPICall
	{
		get
		{
			return "getMatchData";
		}
	}

	protected override string SetMatchDataAPICall
	{
		get
		{
			return "setMatchData";
		}
	}

	protected override string GetMatchLastUpdateAPICall
	{
		get
		{
			return "matchLastUpdate";
		}
	}
		
	protected override string QuitAPICall
	{
		get
		{
			return "quitMatch";
		}
	}

	protected override string MakeAMoveAPICall
	{
		get
		{
			return "makeAMove";
		}
	}

 	protected override string CompleteMatchAPICall {
         get
         {
             return "completeMatch";
         }
     }

	/// Method to setup the fields using Dictionary;
	protected override void SetFields(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}

		base.SetFields(dict);

		// Each list element must hold a "player" key, because the indexer throws otherwise. As in
		// the blitz parse, the last non-local player becomes the opponent.
		if (dict.ContainsKey("players"))
		{
			var players = dict["players"] as List<object>;
			if (players != null)
			{
				foreach (object playerData in players)
				{
					var playerDataDict = playerData as Dictionary<string, object>;
					if (playerDataDict != null)
					{
						var data = playerDataDict["player"] as Dictionary<string, object>;
						if (data != null)
						{
							string uuidFromServer = null;
							if (data.GetValueIfExists("player_uuid", ref uuidFromServer))
							{
								Participant participant = new Participant(data);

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
			}
		
			if (opponentParticipant == null)
			{
				opponentParticipant = new Participant();
			}
		}

		// Runs after the participants are set, even when "players" was absent, so
		// opponentParticipant must already exist.
		SetIsLocalParticipantsTurn(dict);
	}

	private void SetIsLocalParticipantsTurn(Dictionary<string, object> dict)
	{
		string currentTurnUUID = string.Empty;
		dict.GetValueIfExists("current_player_uuid", ref currentTurnUUID);
	
		// When the key is missing the turn uuid stays empty, which normally matches neither player
		// and so hits the assert below.
		bool currentPlayerIsLocalUser = currentTurnUUID == LocalUser.Instance.uuid;
		bool currentPlayerIsOpponent = currentTurnUUID == opponentParticipant.userUUID;
		
		// A turn uuid matching neither side is reported with the match, local, opponent and turn
		// uuids.
		if (!currentPlayerIsLocalUser && !currentPlayerIsOpponent)
		{
			Assert.Fail(string.Format("invalid current player: {0} {1} {2} {3}", uuid, LocalUser.Instance.uuid, opponentParticipant.userUUID, currentTurnUUID));
		}
		
		// Any turn uuid that is not the local one, including an empty one, gives the turn to the
		// opponent.
		if (currentTurnUUID == LocalUser.Instance.uuid)
		{
			isLocalParticipantsTurn = true;
		}
		else
		{
			isLocalParticipantsTurn = false;
		}
	}

	/// Method to query match upon data.
	public override void FetchRandom(Action<ModelResponse> completion)
	{
		// Unlike the blitz version, no username is sent, the reply is wrapped in a plain
		// ModelResponse, and the data comes under "match". A null match gives Success with nothing
		// changed, a dictionary is parsed, and a missing key or another type gives Fail.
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

		Action<LanroRia.JsonResponse> responseCompletion = (LanroRia.JsonResponse response) =>
		{
			ModelResponse parsedResponse = new ModelResponse(response);
			if (parsedResponse.IsSuccess)
			{
				bool matchDataFound = false;
                if (response.Data != null && response.Data.ContainsKey("match"))
                {
                    var data = response.Data["match"];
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
							SetFields(dataDict);
							matchDataFound = true;
						}
                    }
                }
				
				if (matchDataFound)
				{
					completion(ModelResponse.Success);
				}
				else
				{
					// no match found, we are done
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(parsedResponse);
			}
		};
        LanroRia.OAuthRequest gameRequest = new LanroRia.OAuthRequest("joinRandomMatch", dict);
        LanroRia.Client.MakeRequest(gameRequest, responseCompletion);
	}
}
