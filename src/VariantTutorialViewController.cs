/*
 * Base tutorial screen whose start button launches an easy AI game in the subclass's variant.
 */
using UnityEngine;

public class VariantTutorialViewController : ViewController 
{
	public Button StartGameButton;
	public Match.VariantType Variant;

	public void Start()
	{
		StartGameButton.OnTap += (button) => {

			// A low win target and easy difficulty are used, and the match is saved to the local
			// user's AI matches before the game opens.
			AIMatch match = new AIMatch();
			match.Variant = this.Variant;
			match.WinScoreLevel = Match.WinScoreLevelType.Low;
			match.Difficulty = AIMatch.DifficultyType.Easy;
			LocalUser.Instance.AIMatches.Add(match);
			LocalUser.Instance.SaveAIMatches();
			
			GameController.Instance.ShowGame(match);
		};
	}

}
