/*
 * Compact skinned cell: every position uses the same plain sprite for both normal and pressed
 * states, so only the row height varies by position.
 */
using System;
using UnityEngine;

public class SmallSkinnedTableCell : SkinnedTableCell
{
	protected override void Layout() 
	{		
		switch (Mode) 
		{
			case ModeType.Top: 
				BGSprite.spriteName = "white";
				PressedBGSprite.spriteName = "white";
				break;

			case ModeType.Mid: 
				BGSprite.spriteName = "white";
				PressedBGSprite.spriteName = "white";
				break;

			case ModeType.Bottom: 
				BGSprite.spriteName = "white";
				PressedBGSprite.spriteName = "white";
				break;

			case ModeType.Single: 
				BGSprite.spriteName = "white";
				PressedBGSprite.spriteName = "white";
				break;
			}

	}

	/// <summary>
	/// Bottom and Single rows are 68 units tall and Top and Mid rows 62; a value outside the enum
	/// gives 0.
	/// </summary>
	public static float HeightForMode(ModeType mode)
	{
		switch (mode)
		{
		case ModeType.Top:		return 62f;
		case ModeType.Mid:		return 62f;
		case ModeType.Bottom:	return 68f;
		case ModeType.Single:	return 68f;
		default:				return 0f;
		}
	}		
}	
