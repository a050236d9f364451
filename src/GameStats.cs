/*
 * Holds a player's lifetime match counters, each bound to a server key through a
 * ModelBase.Serializable attribute. Two figures are derived from them: WinRatio divides wins by
 * wins plus losses, and PercentGamesCompleted turns the completed-to-ended count into a whole
 * percentage.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameStats : ModelBase
{
	private const string WinsKey = "matches_won";
	
	[ModelBase.Serializable(WinsKey, ModelBase.Serializable.Mode.DownOnly)]
	public int wins;
	
	private const string LossesKey = "matches_lost";
	
	[ModelBase.Serializable(LossesKey, ModelBase.Serializable.Mode.DownOnly)]
	public int losses;
	
	private const string MatchesEndedKey = "matches_ended";
	
	[ModelBase.Serializable(MatchesEndedKey, ModelBase.Serializable.Mode.DownOnly)]
	public int matchesEnded;
	
	private const string MatchesCompletedKey = "matches_completed";

	[ModelBase.Serializable(MatchesCompletedKey, ModelBase.Serializable.Mode.DownOnly)]
	public int matchesCompleted;
	
	private const string TotalMovesKey = "total_moves";
	
	[ModelBase.Serializable(TotalMovesKey, ModelBase.Serializable.Mode.DownOnly)]
	public int totalMoves;
	
	private const string HighestScoreKey = "highest_score";
	
	[ModelBase.Serializable(HighestScoreKey, ModelBase.Serializable.Mode.DownOnly)]
	public int highestScore;
	
	private const string TotalPoints = "total_points_scored";
	
	[ModelBase.Serializable(TotalPoints, ModelBase.Serializable.Mode.DownOnly)]
	public int pointsScored;

	public GameStats() : base(null)
	{}
	
	public GameStats(Dictionary<string, object> dict) : base(dict)
	{}
	
	public float WinRatio
	{
		get
		{
			// Only wins and losses count here, so matchesEnded and matchesCompleted play no part.
			// For example, 3 wins and 1 loss give 0.75, and 0 of each gives 0 rather than a
			// division by zero.
			int completedMatches = this.wins + this.losses;
			
			if (completedMatches == 0)
			{
				return 0;
			}
			else
			{
				return (float)this.wins / (float)completedMatches;
			}
		}
    }

	public int PercentGamesCompleted
	{
		get
		{
			if (this.matchesEnded == 0)
			{
				return 0;
			}
			
			float ratio        = (float)this.matchesCompleted / (float)this.matchesEnded * 100f;
			int n            = (int)Mathf.Round(ratio);
			
			// Rounding can reach 100 while some matches went unfinished: 999 of 1000 gives 99.9,
			// which rounds to 100, so it is held at 99. Exactly 1000 of 1000 stays at 100.
			if (n == 100 && this.matchesCompleted != this.matchesEnded)
			{
				n = 99;
			}
			
			return n;	
		}
	}
}
