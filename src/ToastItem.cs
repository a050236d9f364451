using UnityEngine;

public class ToastItem
{
	public enum Placement
	{
		None,
		Top,
		Bottom
	}
	
	public string message;
	public Placement placement;
	public tk2dSlicedSprite image;
	
	private Vector3 _position;
	/// <summary>
	/// Top and Bottom place the toast a quarter of the screen height above or below centre; an
	/// explicit position is used only with None.
	/// </summary>
	public Vector3 Position
	{
		get
		{
			if (placement == ToastItem.Placement.None)
			{
				return _position;
			}
			float y = placement == ToastItem.Placement.Top ? Mathf.Round(0 + ScreenManager.instance.screenSize.y/4) : Mathf.Round(0 - ScreenManager.instance.screenSize.y/4);
			return new Vector3(0, y, 0);
		}
		set
		{
			_position = value;
		}
	}
	
	public ToastItem(string aMessage)
	{
		message = aMessage;
		placement = Placement.Top;
	}
	
	/// <summary>
	/// Placement is None here, so Position gives the position passed in.
	/// </summary>
	public ToastItem(string aMessage, Vector3 aPosition)
	{
		message = aMessage;
		placement = Placement.None;
		Position = aPosition;
	}
	
	public ToastItem(string aMessage, Placement aPlacement)
	{
		message = aMessage;
		placement = aPlacement;
	}
}
