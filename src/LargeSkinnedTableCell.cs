/*
 * Skins a table cell with thick-container backgrounds chosen by the cell's place in a list, and
 * gives the row height each place needs. Layout runs each time the base class Mode setter is
 * assigned.
 */
using System;
using UnityEngine;

public class LargeSkinnedTableCell : SkinnedTableCell
{
	protected override void Layout() 
	{
		switch (Mode) 
		{
    		case ModeType.Top: 
    			BGSprite.spriteName = "cell-top-up";
    			PressedBGSprite.spriteName = "cell-top-down";
    			break;
    
    		case ModeType.Mid: 
    			BGSprite.spriteName = "cell-mid-up";
                PressedBGSprite.spriteName = "cell-mid-down";
    			break;
    
    		case ModeType.Bottom: 
    			BGSprite.spriteName = "cell-bottom-up";
                PressedBGSprite.spriteName = "cell-bottom-down";
    			break;
    
    		case ModeType.Single: 
    			BGSprite.spriteName = "container-thick-up";
                PressedBGSprite.spriteName = "container-thick-down";
    			break;
    		}
    
	}

	/// <summary>
	/// Rows that close a group (Bottom or Single) are 88 units tall and the others 84; a value
	/// outside the enum yields 0.
	/// </summary>
	public static float HeightForMode(ModeType mode)
	{
		switch (mode)
		{
		case ModeType.Top:		return 84f;
		case ModeType.Mid:		return 84f;
		case ModeType.Bottom:	return 88f;
		case ModeType.Single:	return 88f;
		default:				return 0f;
		}
	}
}
