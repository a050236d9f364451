using System.Collections.Generic;

/// <summary>
/// Contains an event type and game data and can serialize itself.
/// This is meant to be a record of whoever played a bone, or any other 
/// user action in the game.
/// </summary>
public class GameEvent
{
	public GameData GameData;
	public string EventKey;
	
	public GameEvent (string eventKey, GameData gameData)
	{
		EventKey		= eventKey;
		GameData		= gameData;
	}
	
	/// <summary>
	/// This rebuilds an event from the short keys written by Serialize. A missing or empty "g"
	/// leaves GameData null.
	/// </summary>
	public GameEvent (Dictionary<string, object> dict)
	{
		dict.GetValueIfExists ("e", ref EventKey);

		string gameDataString = null;
		dict.GetValueIfExists ("g", ref gameDataString);
		if (!string.IsNullOrEmpty (gameDataString))
		{
			GameData = new GameData (gameDataString);
		}
	}
	
	public Dictionary<string, object> Serialize ()
	{
		Dictionary<string, object> dict 	= new Dictionary<string, object> ();
		dict.Add ("e", EventKey);
		if (GameData != null)
		{
			dict.Add ("g", GameData.Serialize ());
		}
		else
		{
			// A null "g" is still written so the key is always present in the archive.
			dict.Add ("g", null);
		}
		
		return dict;
	}
}
