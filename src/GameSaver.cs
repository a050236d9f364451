/*
 * Records game notifications as a list of GameEvents in GameSaverData, so a game can be archived,
 * restored and replayed. StartRecording subscribes the handlers: SaveGameData and SaveEventOnly
 * append events, and NewTurn closes the turn. After a non-auto-playing NewTurn, the next recorded
 * event wipes the list down to a single LayoutGame snapshot of the latest state.
 * UnarchiveSavedGame adopts saved data only when it is ahead of a given step. PlayEventsAfterStep
 * reposts newer events, translating good-guy and bad-guy types when the archive came from the
 * other player.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Game saver adds observers that listen for notifications which are meant to be recorded as a save game
/// turn. When the time comes to save the game, <see cref="GameSaver.ArchiveSavedGame()"/> is called. 
///
/// When the game data is from a different user (i.e. current player) GameSaver should be told that a new turn
/// has started (via IsStartingNewTurn = true) so that the events from the previous turn are never used.
/// </summary>
public class GameSaver 
{
	/// <summary>
	/// Created lazily by Data. Purge nulls it, so the next access starts with an empty record.
	/// </summary>
	GameSaverData _data;
	/// <summary>
	/// When true, the next recorded event resets the save first. NewTurn and UnarchiveSavedGame set
	/// it, and ResetSave clears it.
	/// </summary>
	public bool IsStartingNewTurn;
	
	public GameSaver ()
	{
		IsStartingNewTurn = false;
	}
	
	public GameSaverData Data
	{
		get
		{
			if (_data == null)
			{
				_data	= new GameSaverData ();
			}
			return _data;
		}
	}
	
	public void Purge ()
	{
		_data = null;
	}
	
	public void StartRecording ()
	{
		ObserveNotifications (true);
	}
	
	public void StopRecording ()
	{
		ObserveNotifications (false);
	}
	
	public Dictionary<string, object> ArchiveSavedGame ()
	{
		return Data.ArchiveToGameData ();
	}
	
	public GameData UnarchiveSavedGame (Dictionary<string, object> gameData, int previousStep)
	{
		Melvenex.Assert.IsNotNull (gameData, string.Empty);
		
		GameSaverData nextData	= new GameSaverData ();
		nextData.UnarchiveGameData (gameData);
		
		// This is the latest event carrying game data, and its Step decides whether the archive
		// replaces the current record.
		GameData currentData	= nextData.CurrentGameData ();
		
		// Only a strictly newer step replaces the data. For example, with previousStep 12 and an
		// archive at step 12, the existing record is kept but the archived snapshot is still
		// returned.
		if (currentData.Step > previousStep)
		{
			_data					= nextData;
		}
		
		// Reads whichever record Data now holds. A closed turn means the next recorded event
		// starts a fresh save.
		IsStartingNewTurn		= !Data.IsTurnOpen;
		
		return currentData;
	}
	
	/// <summary>
	/// Returns the GameSaver's last LayoutGame game data step if any
	/// has been recorded greater than step. This GameData represents the
	/// pre-game data (i.e. the opponent's hand if it is visible and which 
	/// bones are in the boneyard.
	/// </summary>
	public GameData GetInitialGameData (int step)
	{
		GameData initialGameData 			= null;
		// Scans every event past step and keeps the last LayoutGame one. It returns a copy so the
		// caller can change it without altering the record, or null when there is none.
		foreach (GameEvent gameEvent in Data.GameEvents)
		{
			if (gameEvent.GameData == null || gameEvent.GameData.Step <= step)
			{
				continue;
			}
			
			NotificationType type 	= RelativeNotificationType (GameEventTypeFromString (gameEvent.EventKey));
			if (type == NotificationType.LayoutGame)
			{
				initialGameData 		= gameEvent.GameData.Copy ();
			}
		}
		
		return initialGameData;
	}
	
	/// <summary>
	/// Plays the saved events after step.
	/// </summary>
	public void PlayEventsAfterStep (int step)
	{
		// Listeners are removed while replaying, so reposted notifications are not recorded again
		// as new events. They are re-added once the loop ends.
		ObserveNotifications (false);
		foreach (GameEvent gameEvent in Data.GameEvents)
		{
			if (gameEvent.GameData == null || gameEvent.GameData.Step <= step)
			{
				continue;
			}
			
			NotificationType type 	= RelativeNotificationType (GameEventTypeFromString (gameEvent.EventKey));
			// A PlayAgain recorded by the other player maps to None and is skipped here.
			if (type != NotificationType.None)
			{
				PostNotification (type, gameEvent.GameData);
			}
		}
		ObserveNotifications (true);
	}
	
	public bool EventsExistAfterStep (int step)
	{
		foreach (GameEvent gameEvent in Data.GameEvents)
		{
			if (gameEvent.GameData == null)
			{
				continue;
			}
			
			if (gameEvent.GameData.Step > step)
			{
				return true;
			}
		}
		
		return false;
	}
	
	void PostNotification (NotificationType type, GameData gameData)
	{
		// Each post sends a copy, so replay leaves the stored event data as it was.
		NotificationCenter.Instance.PostNotification (type, gameData.Copy ());
	}
	
	
	
	void SaveEventOnly (Notification note)
	{
		if (IsStartingNewTurn)
		{
			// Resetting before the add makes the new event follow the fresh LayoutGame snapshot.
			ResetSave ();
		}
		
		// No game data is stored with this event, so the step-based queries above skip it.
		Data.GameEvents.Add (new GameEvent (StringFromGameEventType (note.type), null));
	}
	
	void SaveGameData (Notification note)
	{
		GameData gameData			= (GameData)note.userInfo;
		if (IsStartingNewTurn)
		{
			ResetSave ();
		}
		
		Data.GameEvents.Add (new GameEvent (StringFromGameEventType (note.type), gameData));
	}
	
	void NewTurn (Notification note)
	{
		GameData gameData		= (GameData)note.userInfo;
		// An auto-playing NewTurn still closes the turn but does not arm a reset, so the events
		// that follow keep appending to the current list.
		Data.IsTurnOpen			= false;
		if (!gameData.IsAutoPlaying)
		{
			IsStartingNewTurn		= true;
		}
		Data.GameEvents.Add (new GameEvent (StringFromGameEventType (note.type), gameData));
	}
	
	void ResetSave ()
	{
		// The snapshot is taken before clearing. The latest recorded game data becomes the single
		// LayoutGame event that the new turn builds on.
		GameData gameData		= Data.CurrentGameData ();
		IsStartingNewTurn 		= false;
		Data.IsTurnOpen			= true;
		Data.GameEvents.Clear ();
		Data.GameEvents.Add (new GameEvent (StringFromGameEventType (NotificationType.LayoutGame), gameData));
	}
	
	void Log ()
	{
		StringBuilder sb	= new StringBuilder ();
		sb.AppendFormat ("GameSaver ({0})\n", Data.GameEvents.Count);
		foreach (GameEvent gameEvent in Data.GameEvents)
		{
			sb.AppendFormat ("{0} : {1}\n", gameEvent.EventKey, gameEvent.GameData == null ? "(null)" : gameEvent.GameData.Serialize ());
		}
		Debug.Log (sb.ToString ());
	}
	
	/// <summary>
	/// The add and remove lists must match entry for entry, so that StopRecording unsubscribes
	/// every handler StartRecording added.
	/// </summary>
	void ObserveNotifications (bool observe)
	{
		if (observe)
		{
			NotificationCenter.Instance.AddListener (SaveEventOnly, NotificationType.NewRound);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.HandDealt);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GoodGuyWonRound);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.BadGuyWonRound);
			NotificationCenter.Instance.AddListener (NewTurn, NotificationType.NewTurn);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GameOver);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GoodGuyPlayedBone);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.BadGuyPlayedBone);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GoodGuyDrewFromBoneyard);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GoodGuyDrewFromBoneyardDontFlip);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.BadGuyDrewFromBoneyard);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GoodGuyPassed);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.BadGuyPassed);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.PlayAgain);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.LockedAndGoodGuyScored);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.LockedAndBadGuyScored);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.GoodGuyScored);
			NotificationCenter.Instance.AddListener (SaveGameData, NotificationType.BadGuyScored);
		}
		else
		{
			NotificationCenter.Instance.RemoveListener (SaveEventOnly, NotificationType.NewRound);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.HandDealt);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GoodGuyWonRound);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.BadGuyWonRound);
			NotificationCenter.Instance.RemoveListener (NewTurn, NotificationType.NewTurn);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GameOver);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GoodGuyPlayedBone);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.BadGuyPlayedBone);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GoodGuyDrewFromBoneyard);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GoodGuyDrewFromBoneyardDontFlip);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.BadGuyDrewFromBoneyard);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GoodGuyPassed);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.BadGuyPassed);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.PlayAgain);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.LockedAndGoodGuyScored);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.LockedAndBadGuyScored);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.GoodGuyScored);
			NotificationCenter.Instance.RemoveListener (SaveGameData, NotificationType.BadGuyScored);
		}
	}
	
	/// <summary>
	/// Sometimes, game events are recorded by the opponent. This means the events should
	/// be reversed when its time to play them.
	/// ex. opponent said "I played a bone" -> we need to play a bone for the opponent.
	/// When an event is archived, we need to translate it to the current player's 
	/// history.
	/// Refer to <see cref="GameData.IsArchivingPlayerGoodGuy"/> for what this value means.
	/// </summary>
	/// <returns>
	/// The notification type.
	/// </returns>
	/// <param name='type'>
	/// Type.
	/// </param>
	static NotificationType RelativeNotificationType (NotificationType type)
	{
		// GameSaverData.UnarchiveGameData sets this static flag. When the archive came from the
		// local player, types pass through unchanged.
		if (GameData.IsArchivingPlayerGoodGuy)
		{
			return type;
		}
		
		if (type == NotificationType.GoodGuyPlayedBone)
		{
			return NotificationType.BadGuyPlayedBone;
		}
		if (type == NotificationType.BadGuyPlayedBone)
		{
			return NotificationType.GoodGuyPlayedBone;
		}
		
		if (type == NotificationType.GoodGuyDrewFromBoneyard)
		{
			return NotificationType.BadGuyDrewFromBoneyard;
		}
		if (type == NotificationType.BadGuyDrewFromBoneyard)
		{
			return NotificationType.GoodGuyDrewFromBoneyard;
		}

		if (type == NotificationType.GoodGuyPassed)
		{
			return NotificationType.BadGuyPassed;
		}
		if (type == NotificationType.BadGuyPassed)
		{
			return NotificationType.GoodGuyPassed;
		}
		
		// A PlayAgain recorded by the other player is dropped rather than swapped.
		if (type == NotificationType.PlayAgain)
		{
			return NotificationType.None;
		}
		
		if (type == NotificationType.GoodGuyScored)
		{
			return NotificationType.BadGuyScored;
		}
		if (type == NotificationType.BadGuyScored)
		{
			return NotificationType.GoodGuyScored;
		}

		if (type == NotificationType.GoodGuyWonRound)
		{
			return NotificationType.BadGuyWonRound;
		}

		if (type == NotificationType.BadGuyWonRound)
		{
			return NotificationType.GoodGuyWonRound;
		}

		if (type == NotificationType.LockedAndGoodGuyScored)
		{
			return NotificationType.LockedAndBadGuyScored;
		}
		if (type == NotificationType.LockedAndBadGuyScored)
		{
			return NotificationType.LockedAndGoodGuyScored;
		}
		
		// Types with no player side, such as NewTurn, HandDealt and LayoutGame, are returned as
		// they are.
		return type;
	}
	
	public static string StringFromGameEventType (NotificationType type)
	{
		// These keys are what GameEvent.EventKey stores, and any type not listed falls back to the
		// LayoutGame key.
		switch (type)
		{
			case NotificationType.LayoutGame:				return "LGNN";
			case NotificationType.NewRound:					return "NRNN";
			case NotificationType.HandDealt:				return "HDNN";
			case NotificationType.GoodGuyWonRound:			return "GWNN";
			case NotificationType.BadGuyWonRound:			return "BGNN";
			case NotificationType.NewTurn:					return "NTNN";
			case NotificationType.GameOver:					return "GONN";
			case NotificationType.GoodGuyPlayedBone:		return "GPNN";
			case NotificationType.BadGuyPlayedBone:			return "BPNN";
			case NotificationType.GoodGuyDrewFromBoneyard:	return "GDNN";
			// Both draw variants share one key, so after a save round trip the DontFlip variant
			// comes back as GoodGuyDrewFromBoneyard.
			case NotificationType.GoodGuyDrewFromBoneyardDontFlip:	return "GDNN";
			case NotificationType.BadGuyDrewFromBoneyard:	return "BDNN";
			case NotificationType.GoodGuyPassed:			return "GANN";
			case NotificationType.BadGuyPassed:				return "BANN";
			case NotificationType.PlayAgain:				return "PANN";
			case NotificationType.LockedAndGoodGuyScored:	return "GLNN";
			case NotificationType.LockedAndBadGuyScored:	return "BLNN";
			case NotificationType.GoodGuyScored:			return "GSNN";
			case NotificationType.BadGuyScored:				return "BSNN";
		}
		
		// should not get - return something.
		return "LGNN";
	}

	public static NotificationType GameEventTypeFromString (string key)
	{
		switch (key)
		{
			case "LGNN":		return NotificationType.LayoutGame;
			case "NRNN":		return NotificationType.NewRound;
			case "HDNN":		return NotificationType.HandDealt;
			case "GWNN":		return NotificationType.GoodGuyWonRound;
			case "BGNN":		return NotificationType.BadGuyWonRound;
			case "NTNN":		return NotificationType.NewTurn;
			case "GONN":		return NotificationType.GameOver;
			case "GPNN":		return NotificationType.GoodGuyPlayedBone;
			case "BPNN":		return NotificationType.BadGuyPlayedBone;
			case "GDNN":		return NotificationType.GoodGuyDrewFromBoneyard;
			case "BDNN":		return NotificationType.BadGuyDrewFromBoneyard;
			case "GANN":		return NotificationType.GoodGuyPassed;
			case "BANN":		return NotificationType.BadGuyPassed;
			case "PANN":		return NotificationType.PlayAgain;
			case "GLNN":		return NotificationType.LockedAndGoodGuyScored;
			case "BLNN":		return NotificationType.LockedAndBadGuyScored;
			case "GSNN":		return NotificationType.GoodGuyScored;
			case "BSNN":		return NotificationType.BadGuyScored;
		}
		
		// Unknown keys decode as LayoutGame.
		return NotificationType.LayoutGame;
	}
}
