/*
 * Sets up an AIMatch for the tutorial: easy difficulty, the Fives variant and the tutorial win
 * score.
 */
using UnityEngine;
using System;
using LanroRia;

public class TutorialMatch : AIMatch {
	[@Serializable("tutorial_step", Serializable.Mode.Both)]
	public int TutorialStep;
	
	public TutorialMatch() {
		Difficulty 		= AIMatch.DifficultyType.Easy;
		Variant 		= VariantType.Fives;
		WinScoreLevel 	= WinScoreLevelType.Tutorial;
	}
	
}
