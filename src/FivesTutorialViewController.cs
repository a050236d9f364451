/*
 * Tutorial screen that fixes its match variant to Fives during Awake.
 */
using UnityEngine;

public class FivesTutorialViewController : VariantTutorialViewController 
{
	public void Awake()
	{
		Variant = Match.VariantType.Fives;
	}
}
