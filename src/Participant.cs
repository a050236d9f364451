/*
 * Represents one player's side of a match: user id, outcome, timestamps, nudge flag and score,
 * each mapped to a server key through a ModelBase.Serializable attribute. The dictionary
 * constructor also passes the same dictionary to User.AddOrUpdateUser. The User property later
 * looks the player up by id in User.AllUsers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Participant : ModelBase
{
	private const string UserUUIDKey = "player_uuid";
	
	[ModelBase.Serializable(UserUUIDKey, ModelBase.Serializable.Mode.DownOnly)]
	public string userUUID;

	private const string StatusKey = "status";

	[ModelBase.Serializable(StatusKey, ModelBase.Serializable.Mode.DownOnly)]
	public Outcome outcome;

	private const string LastPlayedKey = "last_played";
	
	[ModelBase.Serializable(LastPlayedKey, ModelBase.Serializable.Mode.DownOnly)]
	public DateTime? lastPlayed;

	private const string LastReadChatsKey = "last_read_chats";
	
	[ModelBase.Serializable(LastReadChatsKey, ModelBase.Serializable.Mode.DownOnly)]
	public DateTime? lastReadChats;

	private const string CanNudgeKey = "can_nudge";
	
	[ModelBase.Serializable(CanNudgeKey, ModelBase.Serializable.Mode.DownOnly)]
	public bool isNudgable;
	
	private const string Score = "score";
	
	[ModelBase.Serializable(Score, ModelBase.Serializable.Mode.DownOnly)]
	public int score;
	
	public Participant() : base(null){}
	
	public Participant(User user) : base(null)
	{
		// user must not be null; only its uuid is kept, and the User object is looked up again
		// through User.AllUsers when needed.
		this.userUUID = user.uuid;	
	}
	
	public Participant(Dictionary<string, object> dict) : base(dict)
	{
		User.AddOrUpdateUser(dict);
	}
	
	public User User
	{
		get
		{
			// Returns null for an empty id or for a user not yet in User.AllUsers, so callers must
			// handle a missing user.
			if (!String.IsNullOrEmpty(this.userUUID) && User.AllUsers.ContainsKey(this.userUUID))
			{
				return User.AllUsers[this.userUUID];
			}
			
			return null;
		}
	}
	
	protected override void SetFields(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		
		base.SetFields(dict);
	}
	
	public bool DidIWin()
	{
		switch (this.outcome)
		{
			case Outcome.Won:
			// Besides Won, QuitOn and TimeExpiredOn count as a win; Tied, Declined, InProgress and
			// every other outcome count as not won.
			case Outcome.QuitOn:
			case Outcome.TimeExpiredOn:
				return true;
			case Outcome.Lost:
			case Outcome.Quit:
			case Outcome.TimeExpired:
				return false;
			default:
				return false;
		}
	}
	
	/// <summary>
	/// End sends these numbers to the server as each player's status, so each value must keep its
	/// number.
	/// </summary>
	public enum Outcome
	{
		InProgress = 0,
		Quit = 1,
		Won = 2,
		Lost = 3,
		Tied = 4,
		TimeExpired = 5,
		Declined = 6,
		DeclinedOn = 7,
		Blocked = 8,
		QuitOn = 9,
		TimeExpiredOn = 10
	}
	
}
