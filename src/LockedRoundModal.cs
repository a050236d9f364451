/*
 * Extends the end-round modal so it can reveal the score and who-scored titles and write a name
 * into both who-scored labels, skipping any field left unassigned.
 */
using UnityEngine;

public class LockedRoundModal : EndRoundModal
{
	public GameObject whoScoredTitle;
	public Label whoScoredText;
	public Label whoScoredBackText;
	
	public LockedRoundModal() : base() {}

	public void ShowWhoScoredTitle(string name = "")
	{
		if(scoreTitle != null){
		scoreTitle.SetActive(true);
		}
		if(whoScoredTitle != null){
			whoScoredTitle.SetActive(true);
		}
		if(whoScoredText != null){
		whoScoredText.text = name;
		}
		if(whoScoredBackText != null){
		whoScoredBackText.text = name;
		}
	}
}
