/*
 * Table cell that shows one muted player's name in its normal and pressed labels, and picks its
 * background sprites and height from its position in the list.
 */
using UnityEngine;

public class BlockedUserTableCell : SmallSkinnedTableCell
{
	public Label nameLabel;
	public Label pressedNameLabel;

	public string Name {
		get {
			return _name;
		}
		set {
			// Both labels are written, so the name stays the same while the cell is pressed.
			_name = value;
			nameLabel.text = _name;
			pressedNameLabel.text = _name;
		}
	}

	private ViewFrame _viewFrame;
	private string _name;

	public override void Awake()
	{
		base.Awake();
		_viewFrame = GetComponent<ViewFrame>();
	}

	protected override void Layout()
	{
		Vector2 frameSize = _viewFrame.Size;
		// Top and Mid rows stay 62 high; Bottom and Single grow to 68. These are the same numbers
		// HeightForMode returns.
		frameSize.y = 62.0f;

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
			frameSize.y = 68;
			break;
		case ModeType.Single:
			BGSprite.spriteName = "container-thick-up";
			PressedBGSprite.spriteName = "container-thick-down";
			frameSize.y = 68;
			break;
		}
		_viewFrame.Size = frameSize;
	}

	public static float HeightForMode(ModeType mode)
	{
		switch (mode)
		{
		case ModeType.Top:
		case ModeType.Mid:
			return 62;
		case ModeType.Bottom:
		case ModeType.Single:
			return 68;
		}
		// Any other mode yields a zero height.
		return 0.0f;
	}
}
