/*
 * Holds win and loss counts against one opponent, split into casual and blitz, and derives totals
 * and a win ratio from them. SetFields reads the counts from nested casual and blitz dictionaries
 * instead of through serialization attributes, and it does not call base.SetFields.
 */
using System;
using System.Collections.Generic;

public class StatsAgainst : ModelBase
{
	private const string BlitzKey = "blitz";
	private const string BlitzWinsKey = "wins";
	private const string BlitzLossesKey = "losses";
	
	private const string CasualKey = "casual";
	private const string CasualWinsKey = BlitzWinsKey;  // Casual and Blitz are the same
	private const string CasualLossesKey = BlitzLossesKey;  // Casual and Blitz are the same
	
	#region Server fields
	
	private int _casualWins = 0;
	private int _casualLosses = 0;
	
	private int _blitzWins = 0;
	private int _blitzLosses = 0;
	
	private string _opponentUUID;
	
	#endregion
	
	#region Properties
	
	public int CasualWins
	{
		get { return this._casualWins; }
	}
	
	public int CasualLosses
	{
		get { return this._casualLosses; }
	}
	
	public int BlitzWins
	{
		get { return this._blitzWins; }
	}
	
	public int BlitzLosses
	{
		get { return this._blitzLosses; }
	}
	
	public int TotalWins
	{
		get { return this._casualWins + this._blitzWins; }
	}
	
	public int TotalLosses
	{
		get { return this._casualLosses + this._blitzLosses; }
	}
	
	public int TotalMatchesCompleted
	{
		get { return this.TotalWins + this.TotalLosses; }
	}
	
	public float TotalWinRatio
	{
		get
		{
			// For example, casual 2 wins and 1 loss plus blitz 1 win and 0 losses give 3 of 4, so
			// 0.75; with no matches the ratio is 0.
			if (this.TotalMatchesCompleted == 0)
			{
				return 0;
			}
			
			return (float)this.TotalWins / (float)this.TotalMatchesCompleted;
		}
	}
	
	#endregion
	
	#region Constructor
	
	public StatsAgainst() : base(null) {}
	
	public StatsAgainst(Dictionary<string, object> dict, string opponentUUID) : base(dict) 
	{
		this._opponentUUID = opponentUUID;		
	}
	
	#endregion
	
	#region Setting with Dictionary
	
	protected override void SetFields(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}
		
		#region Retroactive Get Stats Against
		Dictionary<string, object> casualDict = null;
		dict.GetValueIfExists(CasualKey, ref casualDict);
		// If casualDict stays null, the casual counts keep their previous values, 0 on a new
		// object; a section present without wins or losses sets that count to 0.
		if (casualDict != null)
		{
			this._casualWins = this.GetRecordWithKey(casualDict, CasualWinsKey);
			this._casualLosses = this.GetRecordWithKey(casualDict, CasualLossesKey);
		}
		
		Dictionary<string, object> blitzDict = null;
		dict.GetValueIfExists(BlitzKey, ref blitzDict);
		if (blitzDict != null)
		{
			this._blitzWins = this.GetRecordWithKey(blitzDict, BlitzWinsKey);
			this._blitzLosses = this.GetRecordWithKey(blitzDict, BlitzLossesKey);
		}
		#endregion
	}
	
	private int GetRecordWithKey(Dictionary<string, object> dict, string key)
	{
		if (dict.ContainsKey(key))
		{
			// Convert.ToInt32 accepts a boxed long, double or numeric string; a double is rounded
			// to the nearest integer, with halves going to the even one.
			return Convert.ToInt32(dict[key]); 
		}
		else
		{
			return 0;	
		}
	}
	
	#endregion
}
