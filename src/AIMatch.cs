/*
 * Holds a match against the computer: the player's UUID, the difficulty and both scores. Each
 * score property caches its value, where -1 means not yet known, so the getter unarchives the
 * stored match data and copies that side's score. Difficulty is turned into a display label and a
 * computer name.
 */
using System;
using System.Collections.Generic;

public class AIMatch : Match
{
    [ModelBase.Serializable("player_uuid", Serializable.Mode.Both)]
    public string playerUUID;

	[ModelBase.Serializable("difficulty", Serializable.Mode.Both)]
    public AIMatch.DifficultyType Difficulty;

	[ModelBase.Serializable("player_score", Serializable.Mode.Both)]
	public int _playerScore = -1;

	[ModelBase.Serializable("ai_score", Serializable.Mode.Both)]
	public int _aiScore = -1;

	public int PlayerScore {
		get {
			// return cached score
            if (_playerScore > -1) {
				return _playerScore;
			}

			// If no game data comes back, the score stays -1 and the next read tries again.
			var gameData = this.GameData();
			if (gameData != null)
			{
				_playerScore = gameData.GoodGuy.Score;
			}
			return _playerScore;
		}
		set {
			_playerScore = value;
		}

	}

	public int AIScore {
		get {
			// return cached score
			if (_aiScore > -1) {
				return _aiScore;
			}


			var gameData = this.GameData();
			if (gameData != null)
			{
				_aiScore = gameData.BadGuy.Score;
			}
			return _aiScore;		
		}
		set {
            _aiScore = value;
		}
	}

	GameData GameData()
	{
		GameSaverData gameSaverData = new GameSaverData();
		gameSaverData.UnarchiveGameData(data);
		return gameSaverData.CurrentGameData();
	}

    public AIMatch()
    {
        createdDate = DateTime.UtcNow;
    }

    public AIMatch(Dictionary<string, object> dict) : base(dict) {
		// Keeps any creation date the dictionary supplied.
		if (createdDate == null) {
			createdDate = DateTime.UtcNow;
		}
    }

    public enum DifficultyType
    {
        Easy,
        Normal,
        Hard,
    }

    public string DifficultyString()
    {
        if (Difficulty == DifficultyType.Easy)
        {
            return "Easy";    
        }
        else if (Difficulty == DifficultyType.Normal)
        {
            return "Normal";
        }
        else if (Difficulty == DifficultyType.Hard)
        {
            return "Hard";
        }
        // Reached only by a value outside the three members. ComputerName then returns plain
        // "Computer".
        return string.Empty;
    }

    public string ComputerName()
    {
        var diff = DifficultyString();
        if (string.IsNullOrEmpty(diff))
        {
            return "Computer";
        }
        else
        {
            // For example, Hard gives "Hard Computer".
            return string.Format("{0} Computer", diff);
        }
    }
}
