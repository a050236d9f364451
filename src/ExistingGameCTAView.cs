/*
 * Panel for an existing match with an opponent, showing the opponent's name, avatar, online status
 * and a last-played time on both the normal and the pressed label sets. Show ignores a null match
 * or one without an opponent; otherwise it stores the match, attaches the tap handler once, fills
 * the view and animates it in. Update refreshes the last-played text every second until the
 * elapsed time passes the switch point, then roughly every minute. Subclasses override
 * ButtonTapped and call LoadMatch to open the match.
 */
using System;
using Melvenex;
using UnityEngine;

public class ExistingGameCTAView : PostTurnCTAView
{
    /// <summary>
    /// Each setter writes to both the normal and the pressed label, skipping any label that is
    /// null.
    /// </summary>
    public string Name {
        get { return _name; }
        set {
            _name = value;
            if (nameLabel != null) {
                nameLabel.text = _name;
            }
            if (pressedNameLabel != null) {
                pressedNameLabel.text = _name;
            }
        }
    }

    public string LastPlayed {
        get { return _lastPlayed; }
        set {
            _lastPlayed = value;
            if (lastPlayedLabel != null) {
                lastPlayedLabel.text = _lastPlayed;
            }
            if (pressedLastPlayedLabel != null) {
                pressedLastPlayedLabel.text = _lastPlayed;
            }
        }
    }

    public bool OnlineStatus {
        get { return _onlineStatus; }
        set {
            _onlineStatus = value;
            if (onlineStatusGO != null) {
                onlineStatusGO.SetActive(_onlineStatus);
            } 
            if (pressedOnlineStatusGO != null) {
                pressedOnlineStatusGO.SetActive(_onlineStatus);
            }
        }
    }

    public DateTime UpdatedDate {
        get { return _updatedDate; }
        set {
            // Clears the text, primes the timer so the next Update refreshes at once, and goes
            // back to per-second updates.
            LastPlayed = string.Empty;
            _timer = 1.0f;
            _updatePerSecond = true;

            _updatedDate = value;
        }
    }

    private Button _button;

    public Label nameLabel = null;
    public Label pressedNameLabel = null;
    public Label lastPlayedLabel = null;
    public Label pressedLastPlayedLabel = null;
    public GameObject onlineStatusGO = null;
    public GameObject pressedOnlineStatusGO = null;
    public DynamicAtlasSprite AvatarSprite = null;

    protected MultiplayerMatch _match;
    private bool _isInitialized;
    private string _name;
    private string _lastPlayed;
    private bool _onlineStatus;

    private DateTime _updatedDate;
    private float _timer;
    private bool _updatePerSecond = true;

    protected override void SetPositionValues()
    {
        // Uses the same hidden and visible positions as the next-game panel.
        _hiddenPos  = GameLayout.NextGameCTAHiddenPos;
        _visiblePos = GameLayout.NextGameCTAVisiblePos;
    }

    public void Update()
    {
        _timer += Time.deltaTime;

        // We're just going to update on a second loop instead of going through a
        // million updates per frame.  One update a second should suffice.
        if (_updatePerSecond && _timer < 1.0f) {
            return;
        } else if (!_updatePerSecond && _timer < 59.0f) {
            return;
        }

        // Reset on each refresh, so the next interval starts from zero.
        _timer = 0.0f;

        // The stored date is converted to local time before it is subtracted from local now.
        TimeSpan timespan = (DateTime.Now - _updatedDate.ToLocalTime());
        LastPlayed = string.Format("Last play {0} ", timespan.ToFriendlyString());

        // If we did it per second and we have gotten to per minute, we need to stop
        if (!_updatePerSecond) {
            return;   
        }

        // Minutes is the minutes part (0 to 59), not the total; at 1:30 it is 1 and updates stay
        // per second, and at 2:00 it is 2, which switches to 59-second updates.
        if (timespan.Minutes > 1) {
            _updatePerSecond = false;
        }
    }

    public void Show(MultiplayerMatch match)
    {
        // An ignored call leaves the previous match stored.
        if (match == null || match.Opponent == null) {
            return;
        }

        _match = match;

        Initialize();
        ConfigureView();
        Show();
    }

    private void Initialize()
    {
        // The tap handler is attached only once, however many times Show runs.
        if (!_isInitialized) {
            _button = CachedGameObject.GetComponent<Button>();
            _button.OnTap += ButtonTapped;
            FacebookAtlas.Instance.SetSpritePlaceholder(AvatarSprite);
            _isInitialized = true;
        }
    }

    protected virtual void ConfigureView()
    {
        User opponent = _match.Opponent;

        this.Name = opponent.LongDisplayName;

        // updatedDate may be null, in which case the text is simply left empty.
        if (_match.updatedDate != null) {
            this.UpdatedDate = (DateTime)_match.updatedDate;
        } else {
            this.LastPlayed = string.Empty;
        }

        FacebookUser fbUser = opponent.FacebookUser;
        bool validImageUrl = false;
        // The avatar loads from the Facebook image URL when one exists; otherwise it stays the
        // placeholder.
        if (fbUser != null && !string.IsNullOrEmpty(fbUser.ImageURL)) {
            AvatarSprite.SetImageURL(fbUser.ID, fbUser.ImageURL);
            validImageUrl = true;
        }
        if (!validImageUrl) {
            AvatarSprite.SetToPlaceholder();
        }

        // Any status other than Offline counts as online.
        this.OnlineStatus = opponent.onlineStatus != User.OnlineStatus.Offline;
    }

    protected void LoadMatch()
    {
        // Assert.IsNotNull returns a bool here, and when it is false nothing loads.
        if (!Assert.IsNotNull(_match, string.Empty)) {
            return;
        }

        GameController.Instance.LoadMatch(_match);
        // Cleared after being handed over, so a repeat call stops at the check above.
        _match = null;
    }

    /// <summary>
    /// Does nothing here; subclasses supply the tap behaviour.
    /// </summary>
    protected virtual void ButtonTapped(Button button) {}
}
