/*
 * Table cell showing one opponent's name, an online marker or last-active text, and an avatar,
 * each mirrored onto the pressed variant of the cell. SetFields resets the avatar and fills the
 * profile fields. Facebook data then overrides the name and avatar, and the tap action is stored.
 * Layout picks background sprites and height from the cell's position mode, and HeightForMode
 * gives the same heights without needing a cell.
 */
using UnityEngine;
using System;

public class OpponentTableCell : UserTableCell
{
	public Label nameLabel;
	public Label pressedNameLabel;
	public Label lastPlayedLabel;
	public Label pressedLastPlayedLabel;
	public DynamicAtlasSprite AvatarSprite;
	public GameObject OnlineStatusGO;

    private ViewFrame _viewFrame;
    private string _name;
	private string _lastPlayed;

    /// <summary>
    /// The setter writes both the normal and the pressed label, so the two states show the same
    /// text.
    /// </summary>
    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
            nameLabel.text = _name;
            pressedNameLabel.text = _name;
        }
    }

    public string LastPlayed
    {
        get
        {
            return _lastPlayed;
        }
        set
        {
            _lastPlayed = value;
            lastPlayedLabel.text = _lastPlayed;
            pressedLastPlayedLabel.text = _lastPlayed;
        }
    }

	/// <summary>
	/// The online marker and the last-played labels are shown one or the other: being online hides
	/// the labels.
	/// </summary>
	public void EnableOnlineStatus( bool enable ){
		OnlineStatusGO.SetActive( enable );
		lastPlayedLabel.gameObject.SetActive( !enable );
		pressedLastPlayedLabel.gameObject.SetActive( !enable );
	}
	
	public override void Awake()
	{
		base.Awake();
		_viewFrame = GetComponent< ViewFrame >();
		FacebookAtlas.Instance.SetSpritePlaceholder( AvatarSprite );
	}

	protected override void Layout()
    {
		Vector2 size = _viewFrame.Size;
		size.y = 62;
        switch( Mode )
        {
            case SkinnedTableCell.ModeType.Top :
                BGSprite.spriteName = "cell-top-up";
                PressedBGSprite.spriteName = "cell-top-down";
                break;
            case SkinnedTableCell.ModeType.Mid :
                BGSprite.spriteName = "cell-mid-up";
                PressedBGSprite.spriteName = "cell-mid-down";
                break;
            case SkinnedTableCell.ModeType.Bottom :
                BGSprite.spriteName = "cell-bottom-up";
                PressedBGSprite.spriteName = "cell-bottom-down";
				size.y = 68;
                break;
            case SkinnedTableCell.ModeType.Single :
                BGSprite.spriteName = "container-thick-up";
                PressedBGSprite.spriteName = "container-thick-down";
				size.y = 68;
                break;
        }
		_viewFrame.Size = size;
    }

	/// <summary>
	/// Must stay in step with the heights set in Layout; any mode not listed gives 0.
	/// </summary>
	public static float HeightForMode( ModeType mode ){
		switch( mode )
        {
            case ModeType.Top :
			case ModeType.Mid :
                return 62;
            
            case ModeType.Bottom :
			case ModeType.Single :
                return 68;
        }
		return 0;
	}

    //User
	public override void SetFields( User user, Action action ){

		// Reset before the null check, so even a null user clears the previous avatar; a null user
		// leaves the name, labels and CellPressed as they were.
		AvatarSprite.SetToPlaceholder();

        if (user == null)
        {
            return;
        }

		SetPlayerProfileFields(user);
		// Runs after the profile fields so a Facebook name replaces DisplayName.
		SetFacebookFields(user);

		CellPressed = action;
	}

	void SetPlayerProfileFields(User user)
	{
		Name = user.DisplayName;
		EnableOnlineStatus( user.onlineStatus != User.OnlineStatus.Offline );

        if (user.lastUpdate != null)
        {
			// Measured against UtcNow, so lastUpdate is treated as a UTC time.
			var lastSevenDays = DateTime.UtcNow - user.lastUpdate.Value;
			LastPlayed = string.Format( "Last active {0} ", lastSevenDays.ToFriendlyString());
        }
        else
        {
			LastPlayed = string.Empty;
        }
    }

	private void SetFacebookFields(User user)
	{
        var faceUser = user.FacebookUser;
		if( faceUser == null )
			return;
		
		Name = faceUser.Name;
		
		if (!string.IsNullOrEmpty(faceUser.ImageURL))
		{
			AvatarSprite.SetImageURL(faceUser.ID, faceUser.ImageURL);
		}
	}
}
