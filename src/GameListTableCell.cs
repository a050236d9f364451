/*
 * Game list row that shows an opponent's name, match type, scores, result and an elapsed-time
 * label, with a normal and a pressed copy of each label. Setting Type shows and hides labels
 * through FormatForCellType and then sets the backgrounds and height for the current row mode.
 * Setting UpdatedDate starts a timer in Update that rewrites the elapsed-time text every second
 * during the first minute and about once a minute after that. For result cells, set the scores and
 * didWin before Type, because the win letter and the margin are only written when the type is
 * formatted.
 */
using System;
using UnityEngine;

public class GameListTableCell : LargeSkinnedTableCell
{		
	/// <summary>
	/// Challenge has its own name labels and background sprites, while Result, Expired and Resigned
	/// share one result layout.
	/// </summary>
	public enum CellType
	{
		Match,
		Challenge,
		Result,
		Expired,
		Resigned
	}
	
	// Normal state labels
    public Label nameLabel;
    public Label pressedNameLabel;
	
	public Label challengeNameLabel;
	public Label pressedChallengeNameLabel;
		
	public Label matchTypeLabel;
	public Label pressedMatchTypeLabel;

    public Label lastPlayedLabel;
    public Label pressedLastPlayedLabel;

	public Label topScoreLabel;
	public Label bottomScoreLabel;
	public Label toScoreLabel;

	//Win/Loss text
	public Label resultStatusLabel;
	public Label resultScoreLabel;
	public Label resultResignedLabel;
	public Label resultExpiredLabel;
	
	public Label challengeLabel;
	public Label pressedChallengeLabel;

	public GameObject onlineStatusForNormalState;
	public GameObject onlineStatusForPressedState;
	
	public GameObject score;
	
	public DynamicAtlasSprite avatarSprite;
	public Button nudgeButton;
	/// <summary>
	/// HandleNudgeButton calls this only while EnableNudge(true) keeps the button connected.
	/// </summary>
	public Action NudgeButtonPressed;
  	
	private ViewFrame _viewFrame;
		
	/// <summary>
	/// These Y positions are captured in Awake. The challenge variants are the stored positions
	/// moved down by 14 and 18.
	/// </summary>
	private float _nameLabelYPosition;
	private float _nameLabelChallengeYPosition;
	private float _matchTypeLabelYPosition;
	private float _matchTypeLabelChallengeYPosition;
	
	/// <summary>
	/// Starts in per-second mode and switches to per-minute mode once more than a minute has
	/// passed.
	/// </summary>
	private bool _updatePerSecond = true;
	private float _timer;

	private int _yourScore;
	private int _opponentsScore;
	/// <summary>
	/// Only FormatForCellType reads this, and only for the result types.
	/// </summary>
	public bool didWin;
  
    private string _name;
    /// <summary>
    /// The name is written to both the normal and the challenge labels, so switching type does not
    /// need the name set again.
    /// </summary>
    public string Name
	{
        get { return _name; }
        set 
		{
            _name = value; 
            nameLabel.text = _name;
            pressedNameLabel.text = _name;
			challengeNameLabel.text = _name;
			pressedChallengeNameLabel.text = _name;
        }
    }
	
	
    private string _matchType;
    public string MatchType
	{
        get { return _matchType; }
        set 
		{
            _matchType = value; 
			matchTypeLabel.text = _matchType;
			pressedMatchTypeLabel.text = _matchType;
        }
    }

	private string _lastPlayed;
    public string LastPlayed
	{
        get { return _lastPlayed; }
        set 
		{
            _lastPlayed = value;
            lastPlayedLabel.text = _lastPlayed;
            pressedLastPlayedLabel.text = _lastPlayed;
        }
    }
	
	private DateTime? _updatedDate;
	public DateTime? UpdatedDate
	{
		get { return _updatedDate; }
		set
		{
			// Sets the timer to 1 so the first Update that has a date adds deltaTime, reaches the
			// 1.0 threshold and writes the text on that frame. It also returns the cell to
			// per-second mode.
			LastPlayed = String.Empty;
			_timer = 1.0f;
			_updatePerSecond = true;
			_updatedDate = value;
		}
	}
	
	public int YourScore
	{
		get { return _yourScore; }
		set
		{
			_yourScore = value;
			topScoreLabel.text = String.Format("{0}", _yourScore);
		}
	}
	
	public int OpponentsScore
	{
		get { return _opponentsScore; }
		set
		{
			_opponentsScore = value;
			bottomScoreLabel.text = String.Format("{0}", _opponentsScore);
		}
	}
	
	private CellType _type;
	public CellType Type
	{
		get
		{
			return _type;
		}
		
		set
		{
			_type = value;
			// Every assignment reformats the labels and re-runs Layout, even when the value is
			// unchanged.
			FormatForCellType(_type);
		}
	}
    
    public override void Awake()
    {    
        base.Awake();
        _viewFrame = GetComponent<ViewFrame>();

		// The base positions are read from the labels as placed in the scene.
		SetNameLabelPosition();
		SetMatchTypeLabelPosition();
		
		FacebookAtlas.Instance.SetSpritePlaceholder(avatarSprite);
    }

    public void SetNameLabelPosition()
    {
        _nameLabelYPosition = nameLabel.CachedTransform.localPosition.y;
		_nameLabelChallengeYPosition = _nameLabelYPosition;
		_nameLabelChallengeYPosition -= 14;
    }

	public void SetMatchTypeLabelPosition()
	{
		_matchTypeLabelYPosition = matchTypeLabel.CachedTransform.localPosition.y;
		_matchTypeLabelChallengeYPosition = _matchTypeLabelYPosition;
		_matchTypeLabelChallengeYPosition -= 18;
	}
	
	public void Update()
	{
		// Without a date nothing updates, and the text stays empty after the UpdatedDate setter
		// cleared it.
		DateTime? updatedDate = _updatedDate;
        if (updatedDate == null)
		{
			return;
		}
		
		_timer += Time.deltaTime;
		
		if (_updatePerSecond)
		{
			if (_timer >= 1.0f)
			{
				_timer = 0.0f;
				// The stored date is converted with ToLocalTime before subtracting, so a date
				// whose Kind is Unspecified is treated as UTC.
				TimeSpan elapsedTime = (DateTime.Now - ((DateTime)_updatedDate).ToLocalTime());

				if (_type == CellType.Challenge)
				{
					LastPlayed = String.Format("Sent {0} ", elapsedTime.ToFriendlyString());
				}
				else
				{
					LastPlayed = String.Format("Last play {0} ", elapsedTime.ToFriendlyString());
				}
				
				// If the time exceeds one minute switch to the one minute timer
				if (elapsedTime.TotalMinutes > 1.0)
				{
					_updatePerSecond = false;
				}
			}
		}
		else
		{
			// The timer was reset to 0 at the last per-second write, so the first per-minute write
			// comes about 59 seconds later.
			if (_timer >= 59.0f)
			{
				_timer = 0.0f;
				TimeSpan elapsedTimeInOneSeconds = (DateTime.Now - ((DateTime)_updatedDate).ToLocalTime());
				if (_type == CellType.Challenge)
				{
					LastPlayed = String.Format("Sent {0} ", elapsedTimeInOneSeconds.ToFriendlyString());
				}
				else
				{
					LastPlayed = String.Format("Last play {0} ", elapsedTimeInOneSeconds.ToFriendlyString());
				}
			}
		}
	}
	
    protected override void Layout()
    {
		Vector2 size = _viewFrame.Size;
		// The default height is 84, and Bottom and Single rows use 88. Challenge cells use the
		// plain cell sprites and all other types use the score sprites; any other Mode changes no
		// sprite and keeps the height at 84.
		size.y = 84;
        switch (Mode)
        {
            case ModeType.Top:
			BGSprite.spriteName = _type == CellType.Challenge ? "cell-top-up" : "cell-score-top-up";
			PressedBGSprite.spriteName = _type == CellType.Challenge ? "cell-top-down" : "cell-score-top-down";
            break;

            case ModeType.Mid:
			BGSprite.spriteName = _type == CellType.Challenge ? "cell-mid-up" : "cell-score-mid-up";
			PressedBGSprite.spriteName = _type == CellType.Challenge ? "cell-mid-down" : "cell-score-mid-down";
            break;

            case ModeType.Bottom:
			BGSprite.spriteName = _type == CellType.Challenge ? "cell-bottom-up" : "cell-score-bottom-up";
			PressedBGSprite.spriteName = _type == CellType.Challenge ? "cell-bottom-down" : "cell-score-bottom-down";
			size.y = 88;
			break;

			case ModeType.Single:
			BGSprite.spriteName = _type == CellType.Challenge ? "container-thick-up" : "cell-score-single-up";
			PressedBGSprite.spriteName = _type == CellType.Challenge ? "container-thick-down" : "cell-score-single-down";
			size.y = 88;
			break;  
        }
		
		_viewFrame.Size = size;
    }
	
	public void HandleNudgeButton(Button button)
	{
		if (NudgeButtonPressed != null)
		{
			NudgeButtonPressed();
		}
	}
	
	public void EnableNudge( bool enable )
	{
		if (nudgeButton != null)
		{
			if (enable)
			{
				// Removing the handler before adding it keeps repeated enable calls from adding
				// duplicate handlers.
				nudgeButton.OnTap -= HandleNudgeButton;
				nudgeButton.OnTap += HandleNudgeButton;
			}
			else
			{
				nudgeButton.OnTap -= HandleNudgeButton;
			}
		}
		
		// The nudge button and the score block show one at a time, and this line needs nudgeButton
		// to be assigned.
		nudgeButton.CachedGameObject.SetActive(enable);
		score.SetActive(!enable);
	}

	public void EnableOnlineStatus( bool enable )
    {
		if (enable)
		{
			EnableAllOnlineStatus();
		}
		else
		{
			DisableAllOnlineStatus();
		}
	}

	private void EnableAllOnlineStatus()
	{
		onlineStatusForNormalState.SetActive(true);
		onlineStatusForPressedState.SetActive(true);
	}

	private void DisableAllOnlineStatus()
	{
		onlineStatusForNormalState.SetActive(false);
		onlineStatusForPressedState.SetActive(false);
	}

    /// <summary>
    /// Only Challenge or Match can be set this way.
    /// </summary>
    public void SetIsChallenge(bool isChallenge)
    {
        if (isChallenge)
        {
			Type = CellType.Challenge;
        }
        else
        {
			Type = CellType.Match;
        }
    }
    
    /// <summary>
    /// Sets visibility of every label for the given type; it does not store the type in _type.
    /// </summary>
    public void FormatForCellType(CellType type)
    {
		// Layout at the end reads _type rather than type, so a direct call with a type other than
		// the stored one uses the stored type's backgrounds.
		if (type == CellType.Match)
        {
            challengeLabel.CachedGameObject.SetActive(false);
            pressedChallengeLabel.CachedGameObject.SetActive(false);

			topScoreLabel.CachedGameObject.SetActive(true);
			bottomScoreLabel.CachedGameObject.SetActive(true);
			toScoreLabel.CachedGameObject.SetActive(true);
			
			resultStatusLabel.CachedGameObject.SetActive(false);
			resultScoreLabel.CachedGameObject.SetActive(false);
			resultExpiredLabel.CachedGameObject.SetActive(false);
			resultResignedLabel.CachedGameObject.SetActive(false);
			
            lastPlayedLabel.CachedGameObject.SetActive(true);
            pressedLastPlayedLabel.CachedGameObject.SetActive(true);
			
			matchTypeLabel.CachedGameObject.SetActive(true);
			pressedMatchTypeLabel.CachedGameObject.SetActive(true);
        }
		else if (type == CellType.Challenge)
        {
            challengeLabel.CachedGameObject.SetActive(true);
            pressedChallengeLabel.CachedGameObject.SetActive(true);
            
			topScoreLabel.CachedGameObject.SetActive(false);
			bottomScoreLabel.CachedGameObject.SetActive(false);
			toScoreLabel.CachedGameObject.SetActive(false);
			
			resultStatusLabel.CachedGameObject.SetActive(false);
			resultScoreLabel.CachedGameObject.SetActive(false);
			resultExpiredLabel.CachedGameObject.SetActive(false);
			resultResignedLabel.CachedGameObject.SetActive(false);

			lastPlayedLabel.CachedGameObject.SetActive(true);
			pressedLastPlayedLabel.CachedGameObject.SetActive(true);

			matchTypeLabel.CachedGameObject.SetActive(false);
			pressedMatchTypeLabel.CachedGameObject.SetActive(false);
        }
		else if (type == CellType.Result || type == CellType.Expired || type == CellType.Resigned)
		{
			challengeLabel.CachedGameObject.SetActive(false);
			pressedChallengeLabel.CachedGameObject.SetActive(false);

			topScoreLabel.CachedGameObject.SetActive(false);
			bottomScoreLabel.CachedGameObject.SetActive(false);
			toScoreLabel.CachedGameObject.SetActive(false);

			resultStatusLabel.CachedGameObject.SetActive(true);
			resultScoreLabel.CachedGameObject.SetActive(false);
			resultExpiredLabel.CachedGameObject.SetActive(false);
			resultResignedLabel.CachedGameObject.SetActive(false);

			lastPlayedLabel.CachedGameObject.SetActive(true);
			pressedLastPlayedLabel.CachedGameObject.SetActive(true);

			matchTypeLabel.CachedGameObject.SetActive(true);
			pressedMatchTypeLabel.CachedGameObject.SetActive(true);

			// Shows W or L from didWin. Expired and resigned results show their own label; any
			// other result shows the margin, e.g. 120 against 95 gives "by 25".
			resultStatusLabel.text = didWin ? "W" : "L";
			if (type == CellType.Expired)
			{
				resultExpiredLabel.CachedGameObject.SetActive(true);
			}
			else if (type == CellType.Resigned)
			{
				resultResignedLabel.CachedGameObject.SetActive(true);
			}
			else 
			{
				resultScoreLabel.CachedGameObject.SetActive(true);
				resultScoreLabel.text = String.Format("by {0}", Math.Abs(_yourScore - _opponentsScore));
			}
		}
		
        // Challenge cells swap the normal name labels for the challenge name labels.
        if (type == CellType.Challenge)
        {
            nameLabel.CachedGameObject.SetActive(false);
            pressedNameLabel.CachedGameObject.SetActive(false);
            
			challengeNameLabel.CachedGameObject.SetActive(true);
            pressedChallengeNameLabel.CachedGameObject.SetActive(true);
        }
        else
        {
            nameLabel.CachedGameObject.SetActive(true);
            pressedNameLabel.CachedGameObject.SetActive(true);
            
			challengeNameLabel.CachedGameObject.SetActive(false);
            pressedChallengeNameLabel.CachedGameObject.SetActive(false);
        }
		
		// Backgrounds and height are refreshed for the current Mode and _type.
		Layout();
    }
}
