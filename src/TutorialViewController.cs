/*
 * Menu screen whose three buttons each push the matching tutorial screen assigned to this
 * controller's fields.
 */
using UnityEngine;

public class TutorialViewController : ViewController 
{
	public Button FivesTutorialButton;
	public Button DrawTutorialButton;
	public Button BlockTutorialButton;

	/// <summary>
	/// These are the screens for the Fives, Draw and Block variants, each of which starts an AI
	/// game of its own variant.
	/// </summary>
	public ViewController FivesTutorialViewController;
	public ViewController DrawTutorialViewController;
	public ViewController BlockTutorialViewController;

	public void Start()
	{
		FivesTutorialButton.OnTap += ShowFivesTutorial;
		DrawTutorialButton.OnTap += ShowDrawTutorial;
		BlockTutorialButton.OnTap += ShowBlockTutorial;
	}

	public void ShowFivesTutorial(Button button)
	{
		this.Push(FivesTutorialViewController);
	}

	public void ShowDrawTutorial(Button button)
	{
		this.Push(DrawTutorialViewController);
	}

	public void ShowBlockTutorial(Button button)
	{
		this.Push(BlockTutorialViewController);
	}

}
