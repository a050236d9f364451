/*
 * Holds the recorded event list and the open-turn flag, and converts them to and from a dictionary
 * under the keys "ges", "id" and "o". Unarchiving also sets the static
 * GameData.IsArchivingPlayerGoodGuy from the stored id, and GameSaver uses that flag to translate
 * event types.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Contains a list of GameData objects.
/// </summary>
public class GameSaverData 
{
	// list of gameData objects that represent a game
	// in progress. Stored as if it were stored from the authorative
	// person's point of view.
	public List<GameEvent> GameEvents;
	/// <summary>
	/// Stored under "o". GameSaver reads it after unarchiving to decide whether a fresh save must
	/// start.
	/// </summary>
	public bool IsTurnOpen;
	
	public GameSaverData ()
	{
		IsTurnOpen			= false;
		GameEvents			= new List<GameEvent> ();
	}
	
	public Dictionary<string, object> ArchiveToGameData ()
	{
		// An empty list produces null instead of a dictionary.
		if (GameEvents == null || GameEvents.Count < 1)
		{
			Debug.LogWarning (string.Format ("GameSaverData.ArchiveToGameData: GameEvents is null or empty. GameEvents: {0} count {1}",
											GameEvents,
											GameEvents.Count));
			return null;
		}
		
		Dictionary<string, object> dict		= new Dictionary<string, object> ();
		dict.Add ("ges", SerializeGameEvents ());
		// Without a uuid, "self" is stored, and unarchiving also treats that value as the local
		// player.
		if (LocalUser.Instance.HasUUID)
		{
			dict.Add ("id", LocalUser.Instance.uuid);
		}
		else
		{
			dict.Add ("id", "self");
		}
		dict.Add ("o", IsTurnOpen);
		
		return dict;
	}
	
	public void UnarchiveGameData (Dictionary<string, object> data)
	{
		if (data == null)
		{
			return;
		}

		string id	= string.Empty;
		// When no id is present, the static flag keeps its previous value.
		if (data.GetValueIfExists ("id", ref id))
		{
			Melvenex.Assert.IsNotNullOrEmpty (id, "No user id in game data");
			if (!string.IsNullOrEmpty (id) && (id == LocalUser.Instance.uuid || id == "self"))
			{
				GameData.IsArchivingPlayerGoodGuy	= true;
			}
			else
			{
				GameData.IsArchivingPlayerGoodGuy	= false;
			}
		}
		
		
		List<object> dictList		= null;
		data.GetValueIfExists ("ges", ref dictList);
		if (dictList != null)
		{
			DeserializeGameEvents (dictList);
		}
		
		// A missing "o" leaves IsTurnOpen unchanged.
		data.GetValueIfExists ("o", ref IsTurnOpen);
	}
	
	public GameData CurrentGameData ()
	{
		// Walks backwards so the most recent event carrying data wins. Data-less events such as
		// NewRound are passed over, and null is returned when none have data.
		for (int i = GameEvents.Count - 1; i >= 0; i--)
		{
			GameEvent gameEvent		= GameEvents[i];
			if (gameEvent.GameData != null)
			{
				return gameEvent.GameData;
			}
		}
		
		return null;
	}
	
	List<object> SerializeGameEvents ()
	{
		List<object> gameEventsSerialized	= new List<object> ();
		foreach (GameEvent gameEvent in GameEvents)
		{
			gameEventsSerialized.Add (gameEvent.Serialize ());
		}
		
		return gameEventsSerialized;
	}
	
	void DeserializeGameEvents (List<object> list)
	{
		foreach (object obj in list)
		{
			// Events are appended, so unarchiving into a non-empty instance adds to its existing
			// events.
			Dictionary<string, object> dict	= obj as Dictionary<string, object>;
			GameEvent gameEvent				= new GameEvent (dict);
			GameEvents.Add (gameEvent);
		}
	}
}
