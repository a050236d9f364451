/*
 * Table cell showing another player's name with the local user's wins and losses against them,
 * plus a Facebook avatar when available. Each text property writes both the normal and pressed
 * label, so both backgrounds show the same text. Layout picks height and sprites from Mode, and
 * HeightForMode returns the same heights for table sizing. SetFields resets the avatar to its
 * placeholder first, so an earlier picture is cleared even when no user is given.
 */
using System;
using UnityEngine;

public class StatsTableCell : UserTableCell 
{	
	#region Subviews
	public Label nameLabel;
	public Label pressedNameLabel;
	public Label winsLabel;
	public Label pressedWinsLabel;
	public Label lossesLabel;
	public Label pressedLossesLabel;
	#endregion

	public DynamicAtlasSprite AvatarSprite;
	
	/// <summary>
	/// Fetched in Awake; Layout writes the cell height through it and depends on Awake having run.
	/// </summary>
	private ViewFrame _viewFrame;
	#region Cell Content
	private string _name;
	private string _wins;
	private string _losses;
	
	public string Name {
		get {
			return _name;
		}
		set {
			_name = value;
			nameLabel.text = _name;
			pressedNameLabel.text = _name;
		}
	}
	
	public string Wins {
		get {
			return _wins;
		}
		set {
			_wins = value;
			winsLabel.text = _wins;
			pressedWinsLabel.text = _wins;
		}
	}
	
	public string Losses {
		get {
			return _losses;
		}
		set {
			_losses = value;
			lossesLabel.text = _losses;
			pressedLossesLabel.text = _losses;
		}
	}
	#endregion
	
	#region Lifecycle
	public override void Awake()
	{
		base.Awake();
		
		_viewFrame = GetComponent<ViewFrame>();
		
        FacebookAtlas.Instance.SetSpritePlaceholder(AvatarSprite);
	}
	
	protected override void Layout()
    {
		// copy size for modification
		Vector2 size = _viewFrame.Size;
		
		// update frames if needed
		size.y = 60;

		// Top, Mid and Single keep height 60 and only Bottom grows to 66; Single uses the bottom
		// sprites but the shorter height.
		switch (Mode)
		{
			case ModeType.Top:
				BGSprite.spriteName = "cell-matchups-mid-up";
				PressedBGSprite.spriteName = "cell-matchups-mid-down";
				
				break;
			
			case ModeType.Mid:
				BGSprite.spriteName = "cell-matchups-mid-up";
				PressedBGSprite.spriteName = "cell-matchups-mid-down";
				
				break;
			
			case ModeType.Bottom:
				BGSprite.spriteName = "cell-matchups-bottom-up";
				PressedBGSprite.spriteName = "cell-matchups-bottom-down";
				
				size.y = 66;
				
				break;
			
			case ModeType.Single:
				BGSprite.spriteName = "cell-matchups-bottom-up";
				PressedBGSprite.spriteName = "cell-matchups-bottom-down";
				
				break;
		}
		
		_viewFrame.Size = size;
	}
	#endregion
	
	#region Helpers
	public static float HeightForMode(ModeType mode)
	{
		switch (mode)
		{
			case ModeType.Top:
				
			case ModeType.Mid:
				
			case ModeType.Single:
				// These values must stay equal to the heights Layout sets, or rows and cells will
				// disagree.
				return 60.0f;
				
			case ModeType.Bottom:
				return 66.0f;
		}
		
		// Any mode not listed above gets height 0.
		return 0.0f;
	}
	#endregion
	
	#region Cell Content
	public override void SetFields(User user, Action action)
    {
		AvatarSprite.SetToPlaceholder();
		
		// With a null user the labels and CellPressed keep whatever they held before.
		if (user == null)
		{
			return;
		}
		
		SetPlayerProfileFields(user);
		SetFacebookFields(user);
        
        CellPressed = action;
	}
	
	private void SetPlayerProfileFields(User user)
	{
		Name = user.LongDisplayName;

		// The counts are the local user's record against this player, not the player's overall
		// totals.
		Wins = user.Stats.LocalUserStatsAgainst.TotalWins.ToString();
		Losses = user.Stats.LocalUserStatsAgainst.TotalLosses.ToString();
	}
	
	private void SetFacebookFields(User user)
	{
		FacebookUser facebookUser = user.FacebookUser;
		
		if (facebookUser == null)
		{
			return;
		}
		
		// With no image URL the placeholder set in SetFields stays.
		if (!string.IsNullOrEmpty(facebookUser.ImageURL))
		{
			AvatarSprite.SetImageURL(facebookUser.ID, facebookUser.ImageURL);
		}
	}
	#endregion	
}
