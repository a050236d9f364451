/*
 * Represents a player account and keeps one process-wide cache of players in AllUsers, keyed by
 * uuid, so every response that mentions the same player updates one shared object. Static fetches
 * send OAuth requests and turn the returned player dictionaries into cached users through
 * AddOrUpdateUser. Instance fetches fill the current object in place through SetFields. Each
 * non-null SetFields pass first lets the base class copy the annotated fields, then derives an
 * emoji-free display name and decodes the raw online status string into the OnlineStatus enum and
 * a match id. Equality and hashing go by uuid alone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using SecureType = CodeStage.AntiCheat.ObscuredTypes;

using Melvenex;
using LanroRia;

public class User : ModelBase, IEquatable<User> {
	
	/// <summary>
	/// Cache of users created through AddOrUpdateUser, keyed by uuid; this class only adds or
	/// replaces entries.
	/// </summary>
	public static Dictionary<string,User> AllUsers = new Dictionary<string, User>();
	
	/// <summary>
	/// Callback for the bulk fetches: on success the dictionary holds users under the keys of the
	/// server's players object; on failure it is null.
	/// </summary>
	public delegate void UsersFetched(ModelResponse response, Dictionary<string, User> users);
	
	public const string UUIDKey = "player_uuid";
	public const string UsernameKey = "username";
	public const string EmailKey = "email_address";
	public const string EmailOrUsernameKey = "login";
	public const string FacebookIDKey = "facebook_id";
	public const string PhoneNumberKey = "phone_number";
	
	/// <summary>
	/// Looked for in rawOnlineStatus; a status containing it means the player is inside this game
	/// rather than only online.
	/// </summary>
	const string GamePackageName = "com.melvenex.domino";
	
	[@Serializable(UUIDKey, Serializable.Mode.DownOnly)]
	public string uuid;
	[@Serializable(UsernameKey, Serializable.Mode.Both)]
	public string username;
	[@Serializable(FacebookIDKey, Serializable.Mode.Both)]
	public string facebookID;
	[@Serializable(EmailKey, Serializable.Mode.Both)]
	public string email;
	[@Serializable(PhoneNumberKey, Serializable.Mode.Both)]
	public string phone;
	/// <summary>
	/// Derived from rawOnlineStatus by SetOnlineStatus and not serialized.
	/// </summary>
	public OnlineStatus onlineStatus;
	/// <summary>
	/// Parsed from the last dot-separated part of rawOnlineStatus when a casual or blitz marker is
	/// seen; other statuses leave the previous value in place.
	/// </summary>
	public string onlineStatusMatchID;
	[@Serializable("is_online", Serializable.Mode.DownOnly)]
	public string rawOnlineStatus;
	[@Serializable("has_password", Serializable.Mode.DownOnly)]
	public bool hasPassword;
	[@Serializable("last_update", Serializable.Mode.Both)]
	public DateTime? lastUpdate;
	public int appVersion;
	
	/// <summary>
	/// Set by NomojifyFields when stripping emoji changed the username; once true, DisplayName
	/// returns displayname instead of username.
	/// </summary>
	public bool flaggedUsername;
	/// <summary>
	/// Emoji-free copy of username, computed only while null, so later username changes do not
	/// refresh it.
	/// </summary>
	public string displayname;
	
	protected UserStats _stats;

	public UserStats Stats { get { return _stats; } }

	public User() : base(null) {
		_stats = new UserStats();
	}
	
	public User(Dictionary<string,object> dict) : base(dict) {
		_stats = new UserStats();
	}
	
	/// <summary>
	/// Prefers the friend's full name when this player is a Facebook friend of the local user,
	/// otherwise falls back to DisplayName.
	/// </summary>
	public string LongDisplayName {
		get {
			if (FacebookUser != null) {
				return FacebookUser.Name;
			} else {
				return DisplayName;
			}
		}
	}
	
	/// <summary>
	/// Same choice as LongDisplayName but with the friend's first name.
	/// </summary>
	public string ShortDisplayName {
		get {
			if (FacebookUser != null) {
				return FacebookUser.FirstName;
			} else {
				return DisplayName;
			}
		}
	}
	
	/// <summary>
	/// Order: the emoji-free name when the username was flagged, then the raw username, then the
	/// fixed word Player when there is no username.
	/// </summary>
	public string DisplayName {
		get {
			if (flaggedUsername) {
				return displayname;
			}
			if (!String.IsNullOrEmpty(username)) {
				return username;
			}
			return "Player";
		}
	}

	/// <summary>
	/// Looks facebookID up in the local Facebook user's friend list; returns null when the id is
	/// empty, the list is not loaded, or this player is not a friend.
	/// </summary>
	public virtual FacebookUser FacebookUser {
		get {
			if (!String.IsNullOrEmpty(facebookID) &&
				LocalFacebookUser.Instance.Friends != null &&
				LocalFacebookUser.Instance.Friends.ContainsKey(facebookID)) {
				return LocalFacebookUser.Instance.Friends[facebookID];
			}
			return null;
		}
	}
	
	public bool HasUUID {
		get {
			return !String.IsNullOrEmpty(uuid);
		}
	}
	
	public bool HasTemporaryIdentity {
		// Temporary identities are recognized by the tempi- prefix on uuid.
		get { return uuid.StartsWith("tempi-"); }
	}
	
	/// <summary>
	/// Asks the server for several players at once; a null list fails through the completion with
	/// no request. Success is reported only when the response holds at least one player dictionary,
	/// and every returned player is also placed in AllUsers.
	/// </summary>
	public static void FetchUsersByUUIDs(List<string> uuids, UsersFetched completion) {
		if (!Assert.IsNotNull(uuids)) {
			completion(ModelResponse.Fail, null);
			return;
		}
		
		Dictionary<string,object> requestDict = new Dictionary<string,object>();
		requestDict.Add("player_uuids", uuids);
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				Dictionary<string,User> usersDict = null;
				// Data is checked for null here because CreateUsersDictionary reports true for a
				// null input without adding any users.
				if (response.Data != null && CreateUsersDictionary(response.Data, ref usersDict)) {
					completion(ModelResponse.Success, usersDict);
				} else {
					completion(ModelResponse.Fail, null);
				}
			} else {
				completion(modelResponse, null);
			}
		};
		OAuthRequest request = new OAuthRequest("getPlayersByUUIDs", requestDict);
		Client.MakeRequest(request, handler);
	}
	
	
	/// <summary>
	/// Same flow as FetchUsersByUUIDs, keyed by Facebook ids and sent to a different endpoint.
	/// </summary>
	public static void FetchUsersByFacebookIDs(List<string> facebookIDs, UsersFetched completion) {
		if (!Assert.IsNotNull(facebookIDs)) {
			completion(ModelResponse.Fail, null);
			return;
		}
		
		Dictionary<string,object> requestDict = new Dictionary<string,object>();
		requestDict.Add("player_fbids", facebookIDs);
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				Dictionary<string,User> usersDict = null;
				if (response.Data != null && CreateUsersDictionary(response.Data, ref usersDict)) {
					completion(ModelResponse.Success, usersDict);
				} else {
					completion(ModelResponse.Fail, null);
				}
			} else {
				completion(modelResponse, null);
			}
		};
		OAuthRequest request = new OAuthRequest("getPlayersByFBIDs", requestDict);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Builds usersDict from the players object of a response and caches each entry through
	/// AddOrUpdateUser. Returns true for a null input and false when players is missing or holds no
	/// dictionary values; values that are not dictionaries are skipped.
	/// </summary>
	static bool CreateUsersDictionary(Dictionary<string,object> dict, ref Dictionary<string,User> usersDict) {
		if (dict == null) {
			return true;
		}
		
		bool hasUsers = false;
		
		Dictionary<string,object> usersData = null;
		if (dict.GetValueIfExists("players", ref usersData)) {
			foreach (KeyValuePair<string,object> kvPair in usersData) {
				// The dictionary is created lazily, so usersDict stays null when players is empty.
				if (usersDict == null) {
					usersDict = new Dictionary<string, User>();
				}
				
				Dictionary<string,object> userData = kvPair.Value as Dictionary<string,object>;
				if (userData != null) {
					// An entry without a uuid yields null here; that null is still added and still
					// counts as a user.
					User user = AddOrUpdateUser(userData);
					usersDict.Add(kvPair.Key, user);
					hasUsers = true;
				}
			}
		}
		
		return hasUsers;
	}
	
	/// <summary>
	/// Returns the cached user for the dictionary's uuid, refreshed in place so every holder of
	/// that object sees the new fields, or creates and caches a new one. A dictionary without a
	/// uuid returns null and caches nothing.
	/// </summary>
	public static User AddOrUpdateUser(Dictionary<string,object> dict) {
		if (dict == null) {
			return null;
		}
		
		// if the dict has a uuid, it can either be found or added to the AllUsers.
		// If it isn't found, a new one can be added without impacting the original request.
		string fetchedUUID = null;
		if (dict.GetValueIfExists (UUIDKey, ref fetchedUUID)) {
			User user = null;
			
			if (AllUsers.ContainsKey(fetchedUUID)) {
				user = AllUsers[fetchedUUID];
			}
			
			if (user != null) {
				user.SetFields(dict);
			} else {
				user = new User(dict);
				AllUsers.Add(fetchedUUID, user);
			}
			return user;
		}
		return null;
	}
	
	/// <summary>
	/// Stores the given object under its uuid, replacing any earlier object for that uuid instead
	/// of merging fields; a null user or uuid returns null.
	/// </summary>
	public static User AddOrUpdateUser(User user) {
		if (user == null) {
			return null;
		}
		
		if (user.uuid == null) {
			return null;
		}
		
		if (AllUsers.ContainsKey(user.uuid)) {
			AllUsers[user.uuid] = user;
		} else {
			AllUsers.Add(user.uuid, user);
		}
		
		return user;
	}
	
	/// <summary>
	/// The base copy must run first so that NomojifyFields and SetOnlineStatus read the new
	/// username and raw status.
	/// </summary>
	protected override void SetFields (Dictionary<string, object> dict)
	{
		if (dict == null) {
			return;
		}
		base.SetFields (dict);
		
		NomojifyFields();
		SetOnlineStatus();
	}
	
	/// <summary>
	/// Example: a username with an emoji becomes a displayname without it, the two strings differ,
	/// and flaggedUsername is set. A plain username gives an equal displayname and leaves the flag
	/// as it was.
	/// </summary>
	void NomojifyFields() {
		if (displayname != null) {
			// Already nomojified
			return;
		}
		
		if (String.IsNullOrEmpty(username)) {
			// No name to nomojify
			return;
		}
		displayname = Nomoji.ReplaceString(username);
		
		if (!username.Equals(displayname)) {
			// the emojis were removed
			flaggedUsername = true;
		}
		
	}
	
	/// <summary>
	/// Hashes by uuid only, matching Equals, so hash-based collections key users by identity.
	/// </summary>
	public override int GetHashCode() {
		return uuid.GetHashCode();
	}
	
	public override bool Equals(object obj) {
		if (obj == null) {
			return false;
		}
		
		User user = obj as User;
		// The cast to object bypasses the overloaded == operator.
		if ((object)user == null) {
			return false;
		}
		
		return Equals(user);
	}
	
	/// <summary>
	/// Two users are equal only when this uuid is non-empty and matches the other's; a user with an
	/// empty uuid is not equal even to itself.
	/// </summary>
	public bool Equals(User other) {
		if (other == null) {
			return false;
		}
		
		if (String.IsNullOrEmpty(uuid)) {
			return false;
		}
		
		if (uuid == other.uuid) {
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Each Fetch-by method sends one property under its key to lookupPlayer and overwrites this
	/// object's fields with the returned player.
	/// </summary>
	public void FetchByFacebookID(Action<ModelResponse> completion) {
		FetchByProperty(facebookID, FacebookIDKey, completion);
	}
	
	public void FetchByUsername(Action<ModelResponse> completion) {
		FetchByProperty(username, UsernameKey, completion);
	}
	
	public void FetchByEmail(Action<ModelResponse> completion) {
		FetchByProperty(email, EmailKey, completion);
	}
	
	public void FetchByPhone(Action<ModelResponse> completion) {
		FetchByProperty(phone, PhoneNumberKey, completion);
	}
	
	/// <summary>
	/// The uuid parameter, not the field, is sent, under the opponent_uuid key rather than UUIDKey.
	/// </summary>
	public void FetchByUUID(string uuid, Action<ModelResponse> completion) {
		FetchByProperty(uuid, "opponent_uuid", completion);
	}
	
	/// <summary>
	/// An empty key or value fails through the completion without a request.
	/// </summary>
	void FetchByProperty(string property, string key, Action<ModelResponse> completion) {
		if (!Assert.IsNotNullOrEmpty(key) || !Assert.IsNotNullOrEmpty(property)) {
			completion(ModelResponse.Fail);
			return;
		}
		
		Dictionary<string,object> requestDict = new Dictionary<string,object>();
		requestDict.Add(key, property);
		
		Fetch(requestDict, completion);
	}
	
	/// <summary>
	/// Success needs a player entry in the data; if that entry is not a dictionary, SetFields
	/// receives null and leaves the fields unchanged, while Success is still reported.
	/// </summary>
	void Fetch(Dictionary<string,object> requestDict, Action<ModelResponse> completion) {
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				if (response.Data != null && response.Data.ContainsKey("player") ) {
					Dictionary<string,object> userDict = response.Data["player"] as Dictionary<string,object>;
					SetFields(userDict);
					completion(ModelResponse.Success);
				} else {
					completion(ModelResponse.Fail);
				}
			} else {
				completion(modelResponse);
			}
		};
		OAuthRequest request = new OAuthRequest("lookupPlayer", requestDict);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Requests a temporary identity and copies the returned temporary_identity dictionary into
	/// this object; no request parameters are sent.
	/// </summary>
	public void FetchTemporary(Action<ModelResponse> completion) {
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				if (response.Data != null && response.Data.ContainsKey("temporary_identity") ) {
					Dictionary<string,object> userDict = response.Data["temporary_identity"] as Dictionary<string,object>;
					SetFields(userDict);
					completion(ModelResponse.Success);
				} else {
					completion(ModelResponse.Fail);
				}
			} else {
				completion(modelResponse);
			}
		};
		OAuthRequest request = new OAuthRequest("blitz/createTemporaryIdentity", null);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Looks up the player who issued an invite code and copies that player into this object;
	/// add_use is sent as true with every lookup.
	/// </summary>
	public void FetchByInviteCode(string code, Action<ModelResponse> completion) {
		Dictionary<string,object> requestDict = new Dictionary<string,object>();
		requestDict.Add("code", code);
		requestDict.Add("add_use", true);
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				if (response.Data != null && response.Data.ContainsKey("inviting_player") ) {
					Dictionary<string,object> userDict = response.Data["inviting_player"] as Dictionary<string,object>;
					SetFields(userDict);
					completion(ModelResponse.Success);
				} else {
					completion(ModelResponse.Fail);
				}
			} else {
				completion(modelResponse);
			}
		};
		OAuthRequest request = new OAuthRequest("getInvitationByCode", requestDict);
		Client.MakeRequest(request, handler);
	}
	
	public enum OnlineStatus {
		Offline,
		Online,
		InApp,
		InCasualGame,
		InBlitzFlow,
		Unknown
	}
	
	/// <summary>
	/// Requests the plain-text status for this uuid. The body is decoded into onlineStatus whatever
	/// the response outcome, before the completion runs.
	/// </summary>
	public void FetchOnlineStatus(Action<ModelResponse> completion) {
		if (!Assert.IsNotNullOrEmpty(uuid)) {
			completion(ModelResponse.Fail);
			return;
		}
		
		Dictionary<string,object> dict = new Dictionary<string, object>();
		dict.Add("opponent_uuid", uuid);
		
		Action<StringResponse> handler = (StringResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			
			string status = response.Body;
			
			UpdateOnlineStatus(status);
			
			completion(modelResponse);
		};
		GetRequest request = new GetRequest("getPlayerOnlineStatus", dict);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Lets callers push a status string received elsewhere through the same decoding.
	/// </summary>
	public void UpdateOnlineStatus(string status) {
		rawOnlineStatus = status;
		SetOnlineStatus();
	}
	
	/// <summary>
	/// Decoding order: empty means Offline, containing GamePackageName means InApp, and anything
	/// else means Online. The casual and blitz markers can then refine that; blitz is checked last,
	/// so it wins when both appear.
	/// </summary>
	void SetOnlineStatus() {
		onlineStatus = OnlineStatus.Offline;
		
		if (!String.IsNullOrEmpty(rawOnlineStatus)) {
			if (rawOnlineStatus.Contains(GamePackageName)) {
				onlineStatus = OnlineStatus.InApp;
			} else {
				onlineStatus = OnlineStatus.Online;
			}
			
			SetCasualOnlineStatusIfCasual();
			SetBlitzOnlineStatusIfBlitz();
		}
	}
	
	/// <summary>
	/// InCasualGame is set only when a match id can be parsed; otherwise the earlier InApp status
	/// stays.
	/// </summary>
	void SetCasualOnlineStatusIfCasual() {
		string casualStatus = String.Format("{0}.casual", GamePackageName);
		if (rawOnlineStatus.Contains(casualStatus)) {
			onlineStatusMatchID = GetMatchIDInOpponentsOnlineStatus(rawOnlineStatus);
			if (onlineStatusMatchID != null) {
				onlineStatus = OnlineStatus.InCasualGame;
			}
		}
	}
	
	/// <summary>
	/// Unlike the casual case, InBlitzFlow is set even when no match id is found.
	/// </summary>
	void SetBlitzOnlineStatusIfBlitz() {
		string blitzStatus = String.Format("{0}.blitz", GamePackageName);
		if (rawOnlineStatus.Contains(blitzStatus)) {
			onlineStatusMatchID = GetMatchIDInOpponentsOnlineStatus(rawOnlineStatus);
			onlineStatus = OnlineStatus.InBlitzFlow;
		}
	}
	
	/// <summary>
	/// GamePackageName has three dot-separated parts and the casual or blitz marker adds a fourth,
	/// so more than four parts means a trailing match id. Example: GamePackageName followed by
	/// .casual.m42 splits into five parts and returns m42.
	/// </summary>
	string GetMatchIDInOpponentsOnlineStatus(string reverseURL) {
		string[] parts = reverseURL.Split('.');
		if (parts.Length > 4) {
			return parts[parts.Length - 1];
		}
		return null;
	}
	
	
	/// <summary>
	/// Fetches the record between the local player and this uuid through UserStats, which stores it
	/// on _stats, then also copies the response data into this user's fields.
	/// </summary>
	public virtual void FetchStats(Action<ModelResponse> completion) {
		_stats.FetchStatsAgainst(uuid, (data) => {
			ModelResponse response = new ModelResponse(data);
			
			if (response.IsSuccess) {
				if (data.Data != null) {
					SetFields(data.Data);
					completion(ModelResponse.Success);
				} else {
					completion(ModelResponse.Fail);
				}
			} else {
				completion(response);
			}
		});
	}
	
	/// <summary>
	/// Lists players the local player has blocked. Each is cached through AddOrUpdateUser, entries
	/// without a uuid are dropped, and a missing opponents list gives an empty list with Success.
	/// </summary>
	public static void FetchBlockedPlayers(Action<ModelResponse, List<User>> completion) {
		Action<JsonResponse> handler = (JsonResponse response) => {
			ModelResponse modelResponse = new ModelResponse(response);
			if (modelResponse.IsSuccess) {
				if (response.Data != null) {
					List<User> users = new List<User>();
					if (response.Data.ContainsKey<List<object>>("opponents")) {
						List<object> dicts = (List<object>)response.Data["opponents"];
						// The foreach casts each element to a dictionary.
						foreach (Dictionary<string,object> dict in dicts) {
							User user = AddOrUpdateUser(dict);
							if (user != null) {
								users.Add(user);
							}
						}
					}
					completion(ModelResponse.Success, users);
				} else {
					completion(ModelResponse.Fail, null);
				}
			} else {
				completion(modelResponse, null);
			}
		};
		OAuthRequest request = new OAuthRequest("listBlockedPlayers", null);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Requires both this uuid and the local user's uuid; the handler refreshes the cached opponent
	/// from the response before reporting.
	/// </summary>
	public void Block(Action<ModelResponse> completion) {
		if (!Assert.IsNotNullOrEmpty(uuid) || !Assert.IsNotNullOrEmpty(LocalUser.Instance.uuid)) {
			completion(ModelResponse.Fail);
			return;
		}
	
		Dictionary<string,object> dict = new Dictionary<string, object>();
		dict.Add("opponent_uuid", uuid);
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			UpdateUser(response.Data);
			
			ModelResponse modelResponse = new ModelResponse(response);
			completion(modelResponse);
		};
		OAuthRequest request = new OAuthRequest("blockPlayer", dict);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Unlike Block, only this user's uuid is checked.
	/// </summary>
	public void Unblock(Action<ModelResponse> completion) {
		if (!Assert.IsNotNullOrEmpty(uuid)) {
			completion(ModelResponse.Fail);
			return;
		}
		
		Dictionary<string,object> dict = new Dictionary<string, object>();
		dict.Add("opponent_uuid", uuid);
		
		Action<JsonResponse> handler = (JsonResponse response) => {
			UpdateUser(response.Data);
			
			ModelResponse modelResponse = new ModelResponse(response);
			completion(modelResponse);
		};
		OAuthRequest request = new OAuthRequest("unblockPlayer", dict);
		Client.MakeRequest(request, handler);
	}
	
	/// <summary>
	/// Updates the AllUsers entry for the returned opponent, which is a different object from this
	/// one when this instance is not the cached one.
	/// </summary>
	void UpdateUser(Dictionary<string,object> data) {
		if (data != null && data.ContainsKey<Dictionary<string,object>>("opponent")) {
			Dictionary<string,object> opponentDict = (Dictionary<string,object>)data["opponent"];
			AddOrUpdateUser(opponentDict);
		}
	}
	
	
	public override string ToString() {
		StringBuilder builder = new StringBuilder();
		
		builder.AppendFormat("uuid: {0}\n", uuid);
		builder.AppendFormat("username: {0}\n", username);
		builder.AppendFormat("facebookID: {0}\n", facebookID);
		builder.AppendFormat("onlineStatus: {0}\n", onlineStatus);
		builder.AppendFormat("hasPassword: {0}\n", hasPassword);
		
		return builder.ToString();
	}
	
	
	/// <summary>
	/// Debug output of every cached user, one log entry per user.
	/// </summary>
	public static void LogAllUsers() {
		Debug.Log("user count: " + User.AllUsers.Count);
		foreach (KeyValuePair<string,User> pair in User.AllUsers) {
			User user = pair.Value;
			
			string user1Log = "player uuid: " + user.uuid + 
						"\nusername: " + user.username + 
						"\nphone: " + user.phone + 
						"\nfacebook id: " + user.facebookID + 
						"\nhas password: " + user.hasPassword + 
						"\nonline: " + user.onlineStatus + 
						"\nemail: " + user.email +
						"\nlast update: " + user.lastUpdate + "\n";
			
			Debug.Log(user1Log);
		}
	}
	
	/// <summary>
	/// Null operands fall back to object.Equals, so two nulls are equal and a single null is not;
	/// otherwise equality goes by uuid.
	/// </summary>
	public static bool operator == (User user1, User user2) {
		if (((object)user1 == null) || ((object)user2 == null)) {
			return object.Equals(user1, user2);
		}
		
		return user1.Equals(user2);
	}
	
	public static bool operator != (User user1, User user2) {
		// These null checks go through the overloaded == above, which handles nulls itself without
		// calling back into this operator.
		if ((user1 == null) || (user2 == null)) {
			return !object.Equals(user1, user2);
		}
		
		return !user1.Equals(user2);
	}
}
