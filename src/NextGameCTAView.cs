/*
 * Shows a post-turn call-to-action for an existing match with its match type and both
 * participants' scores. The configuration step fills these from the match, and a tap loads that
 * match.
 */
using System;

using UnityEngine;

public class NextGameCTAView : ExistingGameCTAView
{
	public Label matchTypeLabel;
	public Label pressedMatchTypeLabel;
	public Label topScoreLabel;
	public Label bottomScoreLabel;
	
	private string _matchType;
	private string _yourScore;
	private string _opponentsScore;
	
	/// <summary>
	/// Each setter stores the value and pushes it to any assigned labels, skipping those left
	/// unassigned.
	/// </summary>
	public string MatchType
	{
		get { return _matchType; }
		set {
			_matchType = value;
			
			if (matchTypeLabel != null)
			{
				matchTypeLabel.text = _matchType;
			}

			if(pressedMatchTypeLabel != null)
			{
				pressedMatchTypeLabel.text = _matchType;
			}
		}
	}
	
	public string YourScore
	{
		get { return _yourScore; }
		set {
			_yourScore = value;
			
			if (topScoreLabel != null)
			{
				topScoreLabel.text = _yourScore;
			}
		}
	}
	
	public string OpponentsScore
	{
		get { return _opponentsScore; }
		set {
			_opponentsScore = value;
			
			if (bottomScoreLabel != null)
			{
				bottomScoreLabel.text = _opponentsScore;
			}
		}
	}
	
	protected override void ConfigureView() 
	{
		base.ConfigureView();
		// A match type M is displayed as "M vs.".
		MatchType = String.Format("{0} vs.",_match.MatchType);
		// The local player's score goes to the top label and the opponent's score to the bottom
		// label.
		YourScore = _match.localParticipant.score.ToString();
		OpponentsScore = _match.opponentParticipant.score.ToString();
	}
	
	protected override void ButtonTapped(Button button)
	{
		LoadMatch();
	}
}
