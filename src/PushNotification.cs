/*
 * Parses a push payload dictionary into a type, match ID, message and URL, filling each field in
 * the constructor in a fixed order. The type must be set before the message, because a missing
 * message falls back to a default chosen by type. The Is properties group types into marketing,
 * challenge and match categories that the handlers branch on.
 */
using System;
using System.Collections.Generic;

public class PushNotification
{
	/// <summary>
	/// Numeric values are what payloads carry under the "action" key and what the local scheduler
	/// writes, so existing numbers must stay unchanged.
	/// </summary>
	public enum Type
	{
		CasualChallenge          = 0,
		GameMove                 = 1,
		GameWon                  = 2,
		GameLost                 = 3,
		GameQuit                 = 4,
		BuyPaid                  = 5,
		Update                   = 6,
		OpenURL                  = 7,
		Chat                     = 8,
		
		// BLITZ
		BlitzChallenge           = 9,
		BlitzChallengeAccepted   = 10,
		
		GameWillExpire           = 1000,
		
		/// <summary>
		/// Assigned when none of the three GetValueIfExists lookups of "action" succeeds.
		/// </summary>
		None                     = 9999
	}

	public PushNotification.Type type;
	public string matchID;
	public string message;
	public string url;

	protected Dictionary<string, object> _notificationDict;

	public PushNotification(Dictionary<string, object> dict)
	{
		_notificationDict = dict;
		SetTypeFromDictionary();
		SetMatchIDFromDictionary();
		SetMessageFromDictionary();
		SetURLFromDictionary();
	}

	public bool HasMatchID {
		get {
			return !string.IsNullOrEmpty(matchID);
		}
	}

	public bool IsMarketingPush {
		get {
			if (type == PushNotification.Type.BuyPaid) {
				return true;
			}
			else if (type == PushNotification.Type.OpenURL) {
				return true;
			}
			else if (type == PushNotification.Type.Update) {
				return true;
			}
			return false;
		}
	}
	
	public bool IsChallenge {
		get {
			if (type == PushNotification.Type.CasualChallenge) {
				return true;
			}
			else if (type == PushNotification.Type.BlitzChallenge) {
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// GameWillExpire counts as a match push, so scheduled expiry reminders are routed like game
	/// moves.
	/// </summary>
	public bool IsMatchPush {
		get {
			if (type == PushNotification.Type.GameMove) {
				return true;
			}
			else if (type == PushNotification.Type.GameWon) {
				return true;
			}
			else if (type == PushNotification.Type.GameLost) {
				return true;
			}
			else if (type == PushNotification.Type.GameQuit) {
				return true;
			}
			else if (type == PushNotification.Type.GameWillExpire) {
				return true;
			}
			return false;
		}
	}

	private void SetTypeFromDictionary()
	{
		int intType = 0;
		long longType = 0;
		string stringType = string.Empty;
		
		// Integer, long and string forms are tried in turn, so an action of 8, 8L or "8" all give
		// Chat.
		if (_notificationDict.GetValueIfExists("action", ref intType)) {
			type = (PushNotification.Type)intType;
		}
		else if (_notificationDict.GetValueIfExists("action", ref longType)) {
			type = (PushNotification.Type)longType;
		}
		else if (_notificationDict.GetValueIfExists("action", ref stringType)) {
			if (int.TryParse(stringType, out intType)) {
				type = (PushNotification.Type)intType;
			}
		}
		else {
			type = PushNotification.Type.None;
		}
	}

	private void SetMatchIDFromDictionary()
	{
		_notificationDict.GetValueIfExists("match_uuid", ref matchID);
	}

	private void SetMessageFromDictionary()
	{
		GetMessageFromDictionary();
		
		// A null or empty tickerText falls back to a default. Types without a case, such as Chat
		// or the marketing ones, keep the null or empty message.
		if (string.IsNullOrEmpty(message)) {
			SetDefaultMessage();
		}
	}

	private void GetMessageFromDictionary()
	{
		_notificationDict.GetValueIfExists("tickerText", ref message);
	}

	private void GetIOSMessage()
	{
		Dictionary<string, object> apsDict = null;
		_notificationDict.GetValueIfExists("aps", ref apsDict);
		
		if (apsDict == null) {
			message = null;
			return;
		}
		
		Dictionary<string, object> alertDict = null;
		apsDict.GetValueIfExists("alert", ref alertDict);
		
		if (alertDict == null) {
			message = null;
			return;
		}
		
		alertDict.GetValueIfExists("alert", ref message);
	}

	private void SetDefaultMessage()
	{
		switch (type) {
		case PushNotification.Type.CasualChallenge:
			message = "You've been challenged!";
			break;
		case PushNotification.Type.GameMove:
			message = "Your opponent has made their move!";
			break;
		case PushNotification.Type.GameWon:
			message = "You won a game!";
			break;
		case PushNotification.Type.GameLost:
			message = "You lost a game.";
			break;
		case PushNotification.Type.GameQuit:
			message = "Well that was easy! Your opponent resigned.";
			break;
		case PushNotification.Type.GameWillExpire:
			message = "Your game will expire soon! Make a move now!";
			break;
		}
	}

	private void SetURLFromDictionary()
	{
		_notificationDict.GetValueIfExists("url", ref url);
	}
}
