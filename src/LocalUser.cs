/*
 * Keeps the local player's account as a lazily created singleton: identity fields and flags
 * persist in ObscuredPrefs, and server calls go through Client.MakeRequest, each reporting a
 * ModelResponse to a completion the caller supplies. The constructor subscribes to Session events,
 * so login triggers a background Fetch, while logout reports the player offline, deletes stored
 * data and flags the singleton for rebuilding. Successful player responses carrying a "player"
 * dictionary are applied with SetFields. Multiplayer match lists are rebuilt on each successful
 * match fetch, while AI matches live in memory and round-trip as a JSON list under one prefs key,
 * tagged with the owning player's uuid.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using MiniJSON;
using Melvenex;
using LanroRia;

public sealed class LocalUser: User
{
	public const string DeclinedAuthKey = "LocalUser.LocalUserDeclinedAuthKey";

	const string AIMatchesPrefsKey = "LocalUser.AIMatchesPrefsKey";

	/// <summary>
	/// Keys for the identity fields that Save writes, Load reads back and Reset deletes.
	/// </summary>
	public const string UUIDPrefsKey = "LocalUser.UUIDPrefsKey";
	public const string UsernamePrefsKey = "LocalUser.UsernamePrefsKey";
	public const string EmailPrefsKey = "LocalUser.EmailPrefsKey";
	public const string PhonePrefsKey = "LocalUser.PhonePrefsKey";
	public const string HasPasswordPrefsKey = "LocalUser.HasPasswordPrefsKey";
	
	/// <summary>
	/// This string is the prefs key itself, not a stored value; Reset deletes it along with the
	/// identity keys.
	/// </summary>
	public string _shouldShowAccountValuePrompt = "_shouldShowAccountValuePrompt";
	
	LocalUserPreferences _preferences;

	public bool isConnectedToFacebook;
	/// <summary>
	/// While set, Save writes nothing, and DeleteTemporaryIdentity is allowed to wipe uuid and
	/// username.
	/// </summary>
	public bool hasTemporaryIdentity;
	/// <summary>
	/// Credentials entered by the player; AuthCredentials prefers emailOrUsername over email, and
	/// password is sent by Create, ChangePassword and AuthCredentials but is not among the fields
	/// Save writes.
	/// </summary>
	public string emailOrUsername;
	public string password;
	public string suggestedUsername;

	/// <summary>
	/// Replaced with new lists by each successful FetchMultiplayerMatches that carries data; they
	/// stay null until then.
	/// </summary>
	public List<Match> MyTurnMultiplayerMatches;
	public List<Match> TheirTurnMultiplayerMatches;
	public List<Match> CompletedMultiplayerMatches;
	/// <summary>
	/// Filled by LoadAIMatches, kept in memory and written back by SaveAIMatches under
	/// AIMatchesPrefsKey.
	/// </summary>
	public List<Match> AIMatches;

	// @singleton
	//
	static volatile LocalUser _instance = null;
	static bool _shouldClear = false;
	static object syncRoot = new System.Object();

	public static LocalUser Instance
	{
		get
		{
			// Clear sets this flag, so the next access drops the old instance and builds a fresh
			// one, whose constructor re-subscribes to Session events and revalidates user info.
			if (_shouldClear)
			{
				_instance = null;
				_shouldClear = false;
			}

			// Double-checked creation: the outer test avoids taking the lock on every access, and
			// the inner test stops two threads that both passed the outer one from each
			// constructing an instance.
			if (_instance == null)
			{
				lock (syncRoot)
				{
					if (_instance == null)
					{
						_instance = new LocalUser();
					}
				}
			}

			return _instance;
		}
		// Assigns directly, bypassing both the lazy creation and the clear flag.
		set { _instance = value; }	
	}
	
	public bool usesColorPips {
		get {
			return _preferences.usesColorPips;
		}
		set {
			_preferences.usesColorPips = value;
		}
	}

	public AdFreeStatus AdFree
	{
		get
		{
			return _preferences.AdFree;
		}
	}

	public string PlayerName
	{
		get
		{
			// Uses the first name from FacebookUser when it is non-empty, otherwise falls back to
			// DisplayName.
			return string.IsNullOrEmpty(FacebookUser.FirstName) ? DisplayName : FacebookUser.FirstName;
		}
	}

	public override FacebookUser FacebookUser
	{
		get { return LocalFacebookUser.Instance; }
	}

	public bool ShouldShowAccountValuePrompt
	{
		get
		{
			// Stored as an int: 0 reads as false and any other value as true, so the default 0
			// keeps the prompt off until it is set.
			return ObscuredPrefs.GetInt(_shouldShowAccountValuePrompt, 0) == 0 ? false : true;
		}
		set
		{
			ObscuredPrefs.SetInt(_shouldShowAccountValuePrompt, value ? 1 : 0);
			ObscuredPrefs.Save();
		}
	}

	#region Blitz

	private string BlitzPendingMatchIDKey = "LocalUser.BlitzPendingMatchUUID";

	public string BlitzPendingMatchID
	{
		// An empty string means no pending match, which HasPendingBlitzMatch relies on; the setter
		// saves prefs at once.
		get { return ObscuredPrefs.GetString(BlitzPendingMatchIDKey, string.Empty); }
		set
		{
			ObscuredPrefs.SetString(BlitzPendingMatchIDKey, value);
			ObscuredPrefs.Save();
		}
	}

	public bool HasPendingBlitzMatch
	{
		get { return !String.IsNullOrEmpty(BlitzPendingMatchID); }
	}

	private string BlitzMatchIDKey = "LocalUser.BlitzMatchUUID";

	public string BlitzMatchID
	{
		get { return ObscuredPrefs.GetString(BlitzMatchIDKey, string.Empty); }
		set
		{
			ObscuredPrefs.SetString(BlitzMatchIDKey, value);
			ObscuredPrefs.Save();
		}
	}

	public bool HasActiveBlitzMatch
	{
		get { return !String.IsNullOrEmpty(BlitzMatchID); }
	}

	private string HasSeenBlitzWarningKey = "HasSeenBlitzWarning";
	public bool HasSeenBlitzWarning
	{
		get { return ObscuredPrefs.GetInt(HasSeenBlitzWarningKey, 0) == 0 ? false : true; }
		// Uses the same 0/1 encoding as ShouldShowAccountValuePrompt.
		set { ObscuredPrefs.SetInt(HasSeenBlitzWarningKey, value ? 1 : 0); }
	}

	#endregion


	public LocalUser() : base(null)
	{
		// Preferences must exist before anything reads usesColorPips or AdFree, since both read
		// through this object.
		_preferences = new LocalUserPreferences();
		
		// Runs the validator only for registered sessions; SessionStatusDidChange repeats this on
		// every status change.
		ValidateUserInfo();
		
		Session.Instance.StatusDidChange += SessionStatusDidChange;
		Session.Instance.DidLogin += DidLogin;
		Session.Instance.WillLogOut += WillLogOut;
	}

	private void Cleanup()
	{
		// Removes the same handlers the constructor added, so a cleared instance no longer reacts
		// to Session events.
		Session.Instance.StatusDidChange -= SessionStatusDidChange;
		Session.Instance.DidLogin -= DidLogin;
		Session.Instance.WillLogOut -= WillLogOut;
	}
	
	public static void Clear()
	{
		// Order matters: handlers are removed and stored keys deleted on the current instance
		// before the flag is raised, because once the flag is set, Instance would hand back a new
		// object instead.
		Instance.Cleanup();
		Instance.Reset();
		_shouldClear = true;
	}

	public void SessionStatusDidChange()
	{
		ValidateUserInfo();
	}

	private void ValidateUserInfo()
	{
		if (Session.Instance.IsRegisteredUser)
		{
			new UserInfoValidator(this).Validate();
		}
	}

	// @event DidLogin
	public void DidLogin()
	{
		// Web builds and unregistered sessions skip the refresh; otherwise the player record is
		// fetched and applied through SetFields, with the result discarded.
		if (Global.Platform != Platform.Web && Session.Instance.IsRegisteredUser)
		{
			// we deliberately ignore the response
			Fetch((ModelResponse response) => {});
		}
	}

	// @event WillLogOut
	public void WillLogOut()
	{
		// Reports offline while uuid is still set, since UpdateOnlineStatus sends nothing without
		// one.
		if (Session.Instance.IsRegisteredUser)
		{
			UpdateOnlineStatus(false);
		}

		// Clear deletes the identity keys but not the AI matches key, and this instance still
		// holds AIMatches and uuid, so SaveAIMatches then writes them tagged with the departing
		// player's uuid; LoadAIMatches later keeps them only for that same uuid.
		Clear();
		SaveAIMatches();
	}

	// Handle local user data
	//

	public void Fetch(Action<ModelResponse> completion)
	{
		// Fails synchronously, without a request, when uuid is empty; only a successful response
		// carrying a "player" entry counts as success, while a server failure is passed through
		// unchanged.
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		Action<JsonResponse> requestCompletion = (response) =>
		{
			var modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess)
			{
				if (response.Data != null && response.Data.ContainsKey("player"))
				{
					var fields = response.Data["player"] as Dictionary<string, object>;
					SetFields(fields);
					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(modelResponse);
			}
		};

		var request = new OAuthRequest("getPlayer", null);
		Client.MakeRequest(request, requestCompletion);
	}

	public void Save()
	{
		// Nothing is persisted on web or for a temporary identity, so such a session leaves
		// earlier stored values in place.
		if (Global.Platform == Platform.Web)
		{
			return;
		}

		if (hasTemporaryIdentity)
		{
			return;
		}
		
		// Only the identity fields and the preferences are written; password and emailOrUsername
		// are not.
		ObscuredPrefs.SetString(UUIDPrefsKey, uuid);
		ObscuredPrefs.SetString(UsernamePrefsKey, username);
		ObscuredPrefs.SetString(EmailPrefsKey, email);
		ObscuredPrefs.SetString(PhonePrefsKey, phone);
		ObscuredPrefs.SetInt(HasPasswordPrefsKey, hasPassword ? 1 : 0);

		_preferences.Save();
	}

	public void Load()
	{
		if (Global.Platform == Platform.Web)
		{
			return;
		}

		// Each string overwrites the in-memory field only when a non-empty value is stored, so an
		// empty or missing key keeps whatever was already set.
		var uuid = ObscuredPrefs.GetString(UUIDPrefsKey);
		if (!String.IsNullOrEmpty(uuid))
		{
			this.uuid = uuid;
		}

		var username = ObscuredPrefs.GetString(UsernamePrefsKey);
		if (!String.IsNullOrEmpty(username))
		{
			this.username = username;
		}

		var email = ObscuredPrefs.GetString(EmailPrefsKey);
		if (!String.IsNullOrEmpty(email))
		{
			this.email = email;
		}

		var phone = ObscuredPrefs.GetString(PhonePrefsKey);
		if (!String.IsNullOrEmpty(phone))
		{
			this.phone = phone;
		}

		// Unlike the strings, hasPassword is always overwritten: a stored 0 gives false, any other
		// value true.
		this.hasPassword = ObscuredPrefs.GetInt(HasPasswordPrefsKey) == 0 ? false : true;

		_preferences.Load();
	}
	
	public void Reset()
	{
		// Deletes the identity keys and the prompt flag; the Blitz match keys, the Blitz warning
		// flag and the AI matches key stay in place.
		ObscuredPrefs.DeleteKey (UUIDPrefsKey);
		ObscuredPrefs.DeleteKey (UsernamePrefsKey);
		ObscuredPrefs.DeleteKey (EmailPrefsKey);
		ObscuredPrefs.DeleteKey (PhonePrefsKey);
		ObscuredPrefs.DeleteKey (HasPasswordPrefsKey);
		ObscuredPrefs.DeleteKey (_shouldShowAccountValuePrompt);
		
		_preferences.Reset();
	}

	public void DeleteTemporaryIdentity()
	{
		// Only a temporary identity is wiped; for a permanent one, uuid and username stay.
		if (!hasTemporaryIdentity)
		{
			return;
		}

		uuid = null;
		username = null;

		hasTemporaryIdentity = false;
	}

	// Handle communication with server
	//

	public void Create(Action<ModelResponse> completion)
	{
		// Create is for a player the server does not know yet, so an existing uuid fails it; a
		// username is also required.
		if (!Assert.IsNullOrEmpty(uuid, "uuid"))
		{
			completion(ModelResponse.Fail);
			return;
		}

		if (!Assert.IsNotNullOrEmpty(username, UsernameKey))
		{
			completion(ModelResponse.Fail);
			return;
		}
		
		// if email is not available, then facebookID must be
		if (string.IsNullOrEmpty(email)||string.IsNullOrEmpty(password))
		{
			// With email or password missing, a facebookID is the only remaining way to identify
			// the account.
			if (string.IsNullOrEmpty(facebookID))
			{
				completion(ModelResponse.Fail);
				return;
			}
		}

		// The password field is sent only when both email and password are present, so an account
		// created through facebookID alone is sent without one.
		var fields = SerializableFields();
		if (!String.IsNullOrEmpty(email) && !String.IsNullOrEmpty(password))
		{
			fields.Add("password", password);
		}

		SetPlayer(fields, completion);
	}

	public void Update(Action<ModelResponse> completion)
	{
		// Sends every serializable field but no password, which only Create and ChangePassword
		// add.
		var request = SerializableFields();
		SetPlayer(request, completion);
	}

	public void ChangePassword(Action<ModelResponse> completion)
	{
		// Requires uuid, password and email, yet the request body holds only the new password.
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty) || !Assert.IsNotNullOrEmpty(password, string.Empty) || !Assert.IsNotNullOrEmpty(email, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var request = new Dictionary<string, object>();
		request.Add("password", password);
		SetPlayer(request, completion);
	}

	void SetPlayer(Dictionary<string, object> body, Action<ModelResponse> completion)
	{
		// Shared completion for Create, Update and ChangePassword: success requires a "player"
		// entry, cast directly to a dictionary and applied via SetFields before the caller hears
		// Success.
		Action<JsonResponse> requestCompletion = (response) =>
		{
			var modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess)
			{
				if (response.Data != null && response.Data.ContainsKey("player"))
				{
					var fields = (Dictionary<string, object>)response.Data["player"];
					SetFields(fields);
					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(modelResponse);
			}
		};

		var request = new OAuthRequest("setPlayer", body);
		Client.MakeRequest(request, requestCompletion);
	}

	public void UpdateOnlineStatus(bool online)
	{
		UpdateOnlineStatus(online, null);
	}

	public void UpdateOnlineStatus(bool online, string matchUUID)
	{
		// Without uuid nothing is sent; there is no completion, so the outcome is never reported
		// either way.
		if (string.IsNullOrEmpty(uuid))
		{
			return;
		}

		var request = new Dictionary<string, object>();
		request.Add("online", online);

		// An empty matchUUID becomes null, so the "match_uuid" key is always present, with null
		// meaning no match.
		if (string.IsNullOrEmpty(matchUUID))
		{
			matchUUID = null;
		}

		request.Add("match_uuid", matchUUID);

		var post = new OAuthRequest("setPlayerOnlineStatus", request);
		Client.MakeRequest(post);
	}

	public void AuthCredentials(Action<ModelResponse, EmailAuthStatus> completion)
	{
		var request = new Dictionary<string, object>();

		// emailOrUsername wins when set; otherwise email is sent under EmailKey.
		if (!string.IsNullOrEmpty(emailOrUsername))
		{
			request.Add(EmailOrUsernameKey, emailOrUsername);
		}
		else
		{
			request.Add(EmailKey, email);
		}

		request.Add("password", password);

		Action<JsonResponse> requestCompletion = (response) =>
		{
			var modelResponse = new ModelResponse(response);

			if (modelResponse.IsSuccess)
			{
				if (response.Data != null && response.Data.ContainsKey("code"))
				{
					// The numeric "code" becomes an EmailAuthStatus; player fields are applied
					// only when it is OK, yet Success is reported with any code, so callers must
					// check both the response and the code.
					var code = (EmailAuthStatus)Convert.ToInt32(response.Data["code"]);
					if (code == EmailAuthStatus.OK)
					{
						if (response.Data.ContainsKey("player"))
						{
							SetFields((Dictionary<string, object>)response.Data["player"]);
						}
					}

					completion(ModelResponse.Success, code);
				}
				else
				{
					// Here, and for a failed request, EmailAuthStatus.OK is only a filler; the
					// ModelResponse carries the failure.
					completion(ModelResponse.Fail, EmailAuthStatus.OK);
				}
			}
			else
			{
				completion(modelResponse, EmailAuthStatus.OK);
			}
		};

		var post = new OAuthRequest("authPlayer", request);
		Client.MakeRequest(post, requestCompletion);
	}

	public void ResetPassword(string emailToReset, Action<ModelResponse> completion)
	{
		// An empty address fails at once; otherwise the server response is passed through as is.
		if (!Assert.IsNotNullOrEmpty(emailToReset, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var request = new Dictionary<string, object>();
		request.Add(EmailKey, emailToReset);

		Action<JsonResponse> requestCompletion = (response) =>
		{
			completion(new ModelResponse(response));
		};

		var post = new OAuthRequest("resetPlayerPassword", request);
		Client.MakeRequest(post, requestCompletion);
	}

	public void SuggestName(Action<ModelResponse> completion)
	{
		// An empty name fails without a request; otherwise it is lowercased before sending.
		if (string.IsNullOrEmpty(PlayerName))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var request = new Dictionary<string, object>();
		request.Add("name", PlayerName.ToLower());

		Action<JsonResponse> requestCompletion = (response) =>
		{
			if (response.IsSuccess && response.Data != null)
			{
				// Set only when the request succeeded with data, and cleared to empty when the
				// data lacks a username; the completion wraps the raw response in every case.
				suggestedUsername = response.Data.ContainsKey(UsernameKey) ? (string)response.Data[UsernameKey] : string.Empty;
			}
			completion(new ModelResponse(response));
		};

		var post = new OAuthRequest("player/username/suggest", request);
		Client.MakeRequest(post, requestCompletion);
	}

	public void FetchPreferences(Action<ModelResponse> completion)
	{
		// Delegates to the preferences object and forwards its status unchanged.
		_preferences.Fetch(delegate(ModelResponse status) {
			completion(status);
		});
	}

	public void PostPreferences(Action<ModelResponse> completion)
	{
		_preferences.Post(delegate(ModelResponse status) {
			completion(status);
		});
	}

	public override void FetchStats(Action<ModelResponse> completion)
	{
		_stats.FetchStats(completion);
	}

	public void FetchStatsVsOpponents(Action<ModelResponse, List<User>> completion)
	{
		_stats.FetchStatsVsOpponents(completion);
	}

	public void FetchMultiplayerMatches(Action<ModelResponse> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		Action<JsonResponse> requestCompletion = (response) =>
		{
			var modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess)
			{
				// On any successful match fetch, local AI matches (outside web) are marked Synced,
				// even when the response carries no data.
				if (Global.Platform != Platform.Web && AIMatches != null)
				{
					foreach (var match in AIMatches)
					{
						match.syncState = Match.SyncState.Synced;
					}
				}

				if (response.Data != null)
				{
					// Lists are replaced only when data is present; a success with null data
					// reports Fail and leaves the previous lists untouched.
					this.MyTurnMultiplayerMatches = new List<Match>();
					this.TheirTurnMultiplayerMatches = new List<Match>();
					this.CompletedMultiplayerMatches = new List<Match>();

					if (response.Data.ContainsKey("active_matches"))
					{
						var matchesData = (List<object>)response.Data["active_matches"];
						foreach (Dictionary<string, object> matchData in matchesData)
						{
							var match = new CasualMultiplayerMatch(matchData);
							// Active matches are split by whose turn it is; on the local player's
							// turn, an opponent who quit flags the match for quit acknowledgement.
							if (match.isLocalParticipantsTurn)
							{
								this.MyTurnMultiplayerMatches.Add(match);
								if (match.opponentParticipant.outcome == Participant.Outcome.Quit)
								{
									match.needsQuitAcknowledgement = true;
								}
							}
							else
							{
								this.TheirTurnMultiplayerMatches.Add(match);
							}
						}
					}

					if (response.Data.ContainsKey("past_matches"))
					{
						var matchesData = (List<object>)response.Data["past_matches"];
						foreach (Dictionary<string, object> matchData in matchesData)
						{
							var match = new CasualMultiplayerMatch(matchData);
							// Past matches whose opponent declined are dropped.
							if (match.opponentParticipant.outcome != Participant.Outcome.Declined)
							{
								this.CompletedMultiplayerMatches.Add(match);
							}
						}
					}

					// All three lists use the same comparator on updatedDate, so sort direction
					// and where null dates land follow Comparators.CompareByNullableDateTime.
					MyTurnMultiplayerMatches.Sort(
						delegate(Match x, Match y)
						{
							return Comparators.CompareByNullableDateTime(x.updatedDate, y.updatedDate);
						});

					TheirTurnMultiplayerMatches.Sort(
						delegate(Match x, Match y)
						{
							return Comparators.CompareByNullableDateTime(x.updatedDate, y.updatedDate);
						});

					CompletedMultiplayerMatches.Sort(
						delegate(Match x, Match y)
						{
							return Comparators.CompareByNullableDateTime(x.updatedDate, y.updatedDate);
						});

					completion(ModelResponse.Success);
				}
				else
				{
					completion(ModelResponse.Fail);
				}
			}
			else
			{
				completion(modelResponse);
			}
		};

		var post = new OAuthRequest("getMatchesForPlayer", null);
		Client.MakeRequest(post, requestCompletion);
	}

	public void HideAllCompletedMultiplayerMatches(Action<ModelResponse> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var matchIDs = new List<string>();
		// Hides the matches currently held in CompletedMultiplayerMatches from the last fetch; the
		// local lists are not changed here.
		foreach (MultiplayerMatch match in CompletedMultiplayerMatches)
		{
			matchIDs.Add(match.uuid);
		}

		var request = new Dictionary<string, object>();
		request.Add("match_uuids", matchIDs);

		Action<JsonResponse> requestCompletion = (response) =>
		{
			completion(new ModelResponse(response));
		};

		var post = new OAuthRequest("hideMatches", request);
		Client.MakeRequest(post, requestCompletion);
	}


	public void HideCompletedMultiplayerMatch(MultiplayerMatch match, Action<ModelResponse> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail);
			return;
		}

		var matchIDs = new List<string>();
		// Same request as the bulk hide, with a one-element list.
		matchIDs.Add(match.uuid);

		var request = new Dictionary<string, object>();
		request.Add("match_uuids", matchIDs);

		Action<JsonResponse> requestCompletion = (response) =>
		{
			completion(new ModelResponse(response));
		};

		var post = new OAuthRequest("hideMatches", request);
		Client.MakeRequest(post, requestCompletion);
	}

	public void LoadAIMatches()
	{
		// The list is reset first, so AIMatches is empty rather than null when nothing is stored.
		AIMatches = new List<Match>();
		string aiMatchesJSONString = ObscuredPrefs.GetString(AIMatchesPrefsKey, null);
		if (string.IsNullOrEmpty(aiMatchesJSONString))
		{
			return;
		}
		
		List<object> json = Json.Deserialize(aiMatchesJSONString) as List<object>;
		if (json != null)
		{
			foreach (var data in json)
			{
				var serializedMatch = data as Dictionary<string, object>;
				var match = new AIMatch(serializedMatch);

				// Keeps matches with no owner uuid or the current uuid; for example, matches saved
				// under uuid "A" are skipped when "B" loads, and they stay in prefs until the next
				// SaveAIMatches overwrites the key.
				if (string.IsNullOrEmpty(match.playerUUID) || match.playerUUID.Equals(this.uuid))
				{
					AIMatches.Add(match);
				}
			}
		}
	}

	public void SaveAIMatches()
	{
		if (AIMatches == null || AIMatches.Count == 0)
		{
			// Writes an empty string instead of deleting the key; LoadAIMatches treats that as no
			// matches.
			ObscuredPrefs.SetString(AIMatchesPrefsKey, string.Empty);
			return;
		}

		var matchesData = new List<Dictionary<string, object>>();
		foreach (AIMatch match in AIMatches)
		{
			// Every match is stamped with the current uuid before serializing, which is the value
			// LoadAIMatches filters on.
			match.playerUUID = this.uuid;
			var data = match.SerializableFields();
			matchesData.Add(data);
		}

		string aiMatchesJSONString = Json.Serialize(matchesData);
		ObscuredPrefs.SetString(AIMatchesPrefsKey, aiMatchesJSONString);
		ObscuredPrefs.Save();
	}

	public void SaveAIMatch(AIMatch match)
	{
		if (AIMatches != null)
		{
			// When this exact object is already listed, only the save runs; otherwise an entry
			// with the same non-null createdDate is treated as the same match and replaced.
			// Example: the list holds m1 created at T; saving a new object m2 also created at T
			// removes m1 and appends m2, leaving one entry.
			if (!AIMatches.Contains(match))
			{
				Match oldMatchToDelete = null;
				foreach (AIMatch aiMatch in AIMatches)
				{
					if (aiMatch.createdDate != null && aiMatch.createdDate == match.createdDate)
					{
						oldMatchToDelete = aiMatch;
						break;
					}
				}
				if (oldMatchToDelete != null)
				{
					AIMatches.Remove(oldMatchToDelete);
				}
				AIMatches.Add(match);
			}
		}
		// Persists even when AIMatches is null, which then writes an empty string.
		SaveAIMatches();
	}

	public void DeleteAIMatch(AIMatch match)
	{
		if (AIMatches != null)
		{
			// Removes the match itself when listed, otherwise the first entry sharing its non-null
			// createdDate; the list is persisted either way.
			if (!AIMatches.Contains(match))
			{
				Match oldMatchToDelete = null;
				foreach (AIMatch aiMatch in AIMatches)
				{
					if (aiMatch.createdDate != null && aiMatch.createdDate == match.createdDate)
					{
						oldMatchToDelete = aiMatch;
						break;
					}
				}
				if (oldMatchToDelete != null)
				{
					AIMatches.Remove(oldMatchToDelete);
				}
			}
			else
			{
				AIMatches.Remove(match);
			}
		}

		SaveAIMatches();
	}

	void DeleteAIMatches()
	{
		ObscuredPrefs.DeleteKey(AIMatchesPrefsKey);
	}

	Action<JsonResponse> FetchWebChatCompletion(Action<ModelResponse, string> completion)
	{
		// Builds the completion shared by both chat token requests: only a non-empty "token"
		// counts as success, and each failure passes a null token.
		return delegate(JsonResponse response)
		{
			var modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess)
			{
				if (response.Data != null && response.Data.ContainsKey("token"))
				{
					var token = (string)response.Data["token"];
					if (!string.IsNullOrEmpty(token))
					{
						completion(ModelResponse.Success, token);
					}
					else
					{
						completion(ModelResponse.Fail, null);
					}
				}
				else
				{
					completion(ModelResponse.Fail, null);
				}
			}
			else
			{
				completion(modelResponse, null);
			}
		};
	}

	public void FetchWebChatToken(string matchUUID, Action<ModelResponse, string> completion)
	{
		// GameController picks the endpoint; both variants send the match uuid and Client.OauthKey
		// as the device uuid.
		if (GameController.Instance.IsBlitz)
		{
			FetchBlitzWebChatToken(matchUUID, completion);
			return;
		}

		FetchCasualWebChatToken(matchUUID, completion);
	}

	void FetchCasualWebChatToken(string matchUUID, Action<ModelResponse, string> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail, null);
			return;
		}

		var request = new Dictionary<string, object>();
		request.Add("match_uuid", matchUUID);
		request.Add("device_uuid", Client.OauthKey);

		// Sent as a PostRequest, unlike the OAuthRequest calls elsewhere.
		var post = new PostRequest("getWebChatToken", request);
		Client.MakeRequest(post, FetchWebChatCompletion(completion));
	}

	void FetchBlitzWebChatToken(string matchUUID, Action<ModelResponse, string> completion)
	{
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail, null);
			return;
		}

		var request = new Dictionary<string, object>();
		request.Add("match_uuid", matchUUID);
		request.Add("device_uuid", Client.OauthKey);

		var post = new PostRequest("blitz/getWebChatToken", request);
		Client.MakeRequest(post, FetchWebChatCompletion(completion));
	}

	public void GetBranchInviteURL(Action<ModelResponse, string> completion)
	{
		// Success needs an "invitation" dictionary holding a non-empty "url"; a successful
		// response without one reports Fail with a null URL.
		if (!Assert.IsNotNullOrEmpty(uuid, string.Empty))
		{
			completion(ModelResponse.Fail, null);
			return;
		}

		Action<JsonResponse> requestCompletion = delegate(JsonResponse response) {
			var modelResponse = new ModelResponse(response);

			if (modelResponse.IsSuccess) {
				if (response.Data != null && response.Data.ContainsKey("invitation")) {
					var invitation = (Dictionary<string, object>)response.Data["invitation"];
					if (invitation != null)
					{
						var url = string.Empty;
						invitation.GetValueIfExists("url", ref url);
						if (!string.IsNullOrEmpty(url))
						{
							completion(ModelResponse.Success, url);
							return;
						}
					}
				}
				completion(ModelResponse.Fail, null);
			} else {
				completion(modelResponse, null);
			}
		};

		var post = new OAuthRequest("player/invitation", null);
		Client.MakeRequest(post, requestCompletion);
	}

	public override string ToString()
	{
		// Builds a newline-separated field list, ending with usesColorPips, which reads through
		// the preferences object.
		var str = "player uuid: " + uuid + "\n"
		+ "username: " + username + "\n"
		+ "phone: " + phone + "\n"
		+ "facebook id: " + facebookID + "\n"
		+ "has password: " + hasPassword + "\n"
		+ "online: " + onlineStatus + "\n"
		+ "email: " + email + "\n"
		+ "last update: " + lastUpdate + "\n"
		+ "uses color pips: " + usesColorPips;
		return str;
	}
}
