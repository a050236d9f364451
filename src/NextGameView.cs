/*
 * Call-to-action panel showing a multiplayer match's opponent, match type, last-played time, both
 * scores, avatar and online status. Each text property stores its value and pushes it to both a
 * normal and a pressed label through TruncatedText wrappers found in Awake. Show and Hide slide
 * the panel between two GameLayout positions and toggle the banner ad for users who are not
 * ad-free. A banner change while the panel is visible re-slides it by the banner height. A
 * keep-hidden request from Hide blocks Show until ResetKeepHidden is called.
 */
using UnityEngine;

public class NextGameView : BehaviourBase
{
    private TruncatedText _truncatedNameLabel;
    private TruncatedText _truncatedPressedNameLabel;

    private TruncatedText _truncatedMatchTypeLabel;
    private TruncatedText _truncatedPressedMatchTypeLabel;

    private TruncatedText _truncatedLastPlayedLabel;
    private TruncatedText _truncatedPressedLastPlayedLabel;

    public UILabel NameLabel;
    public UILabel PressedNameLabel;

    public UILabel MatchTypeLabel;
    public UILabel PressedMatchTypeLabel;

    public UILabel LastPlayedLabel;
    public UILabel PressedLastPlayedLabel;

    public UILabel TopScoreLabel;
    public UILabel BottomScoreLabel;

    public DynamicAtlasSprite AvatarSprite;

    public GameObject OnlineStatusGO;

    public GameObject CloseNextGameBoxColliderGO;

    /// <summary>
    /// _keepHidden persists across Show calls until ResetKeepHidden; _isVisible records the last
    /// requested state, not whether a tween has finished.
    /// </summary>
    private bool _keepHidden;
    private bool _isVisible;
    public void ResetKeepHidden()
    {
        _keepHidden = false;
    }

    #region Properties
    // variables to track the set data
    private string _name;
    public string Name
    {
        get { return _name; }
        set
        {
            _name = value;
            // Text goes through the TruncatedText wrapper, unlike the two score labels, which take
            // raw text.
            if (NameLabel != null)
                _truncatedNameLabel.Text = _name;

            if (PressedNameLabel != null)
                _truncatedPressedNameLabel.Text = _name;
        }
    }

    private string _matchType;
    public string MatchType
    {
        get { return _matchType; }
        set
        {
            _matchType = value;
            if (MatchTypeLabel != null)
                _truncatedMatchTypeLabel.Text = _matchType;

            if (PressedMatchTypeLabel != null)
                _truncatedPressedMatchTypeLabel.Text = _matchType;
        }
    }

    private string _lastPlayed;
    public string LastPlayed
    {
        get { return _lastPlayed; }
        set
        {
            _lastPlayed = value;
            if (LastPlayedLabel != null)
                _truncatedLastPlayedLabel.Text = _lastPlayed;

            if (PressedLastPlayedLabel != null)
                _truncatedPressedLastPlayedLabel.Text = _lastPlayed;
        }
    }

    private string _yourScore;
    public string YourScore
    {
        get { return _yourScore; }
        set
        {
            _yourScore = value;
            if (TopScoreLabel != null)
                TopScoreLabel.text = _yourScore;
        }
    }

    private string _opponentsScore;
    public string OpponentsScore
    {
        get { return _opponentsScore; }
        set
        {
            _opponentsScore = value;
            if (BottomScoreLabel != null)
                BottomScoreLabel.text = _opponentsScore;
        }
    }
    #endregion

    public void Awake()
    {
        // GetComponent is called on all six text labels, so they must be assigned before Awake.
        _truncatedNameLabel = NameLabel.GetComponent<TruncatedText>();
        _truncatedPressedNameLabel = PressedNameLabel.GetComponent<TruncatedText>();

        _truncatedMatchTypeLabel = MatchTypeLabel.GetComponent<TruncatedText>();
        _truncatedPressedMatchTypeLabel = PressedMatchTypeLabel.GetComponent<TruncatedText>();

        _truncatedLastPlayedLabel = LastPlayedLabel.GetComponent<TruncatedText>();
        _truncatedPressedLastPlayedLabel = PressedLastPlayedLabel.GetComponent<TruncatedText>();
    }

    public void Start()
    {
        // Banner changes re-run the slide so the panel follows the ad's height.
        AdsManager.Instance.IsBannerAdShowingChanged += BannerAdShowingChanged;
    }

    public void Show(MultiplayerMatch match)
    {
        // A keep-hidden request overrides any Show, and a match without an opponent shows nothing.
        if (_keepHidden)
        {
            return;
        }

        if (match == null || match.Opponent == null)
        {
            return;
        }

        // Activated before the tween, because SetViewVisible only animates an active object.
        CachedGameObject.SetActive(true);

        ConfigureView(match);

        // The banner is never toggled by this panel for ad-free users.
        if (!AdsManager.Instance.IsAdFree)
        {
            AdsManager.Instance.SetShowBannerAd(true);
        }
        SetViewVisible(true, true);
    }

    public void Hide(bool animated, bool keepHidden)
    {
        // Passing false does not clear an earlier keep-hidden request; only ResetKeepHidden does.
        if (keepHidden)
        {
            _keepHidden = true;
        }

        if (!AdsManager.Instance.IsAdFree)
        {
            AdsManager.Instance.SetShowBannerAd(false);
        }
        // An animated hide slides to the hidden spot and deactivates at the end; an unanimated
        // hide just moves the panel and leaves it active.
        SetViewVisible(false, animated);

    }

    public void BannerAdShowingChanged()
    {
        // Only a visible panel is re-slid; a hidden one stays where it is.
        if (_isVisible)
        {
            SetViewVisible(true, true);
        }
    }

    private void ConfigureView(MultiplayerMatch match)
    {
        User opponent = match.Opponent;
        Name = match.OpponentUsername;

        MatchType = string.Format("{0} vs.", match.MatchType);

        // Example: a match updated 90 minutes ago gets "Last played " plus ToFriendlyString of
        // that 1:30 span; a match without a date gets an empty line.
        if (match.updatedDate.HasValue)
        {
            System.TimeSpan lastPlayedTimeSpan = System.DateTime.Now - match.updatedDate.Value;
            LastPlayed = string.Format("Last played {0} ", lastPlayedTimeSpan.ToFriendlyString());
        }
        else
        {
            LastPlayed = string.Empty;
        }

        YourScore = match.localParticipant.score.ToString();
        OpponentsScore = match.opponentParticipant.score.ToString();

        FacebookUser facebookUser = opponent.FacebookUser;

        // The placeholder is set first, so an opponent without a Facebook image never keeps the
        // previous opponent's avatar.
        Atlases.Instance.SetSpriteToAvatarPlaceholder(AvatarSprite);
        if (facebookUser != null && !string.IsNullOrEmpty(facebookUser.ImageURL))
        {
    		AvatarSprite.SetImageURL(facebookUser.ID, facebookUser.ImageURL);
        }

        // Any non-empty raw status shows the indicator; its value is not inspected.
        if (!string.IsNullOrEmpty(opponent.rawOnlineStatus))
        {
            OnlineStatusGO.SetActive(true);
        }
        else
        {
            OnlineStatusGO.SetActive(false);
        }
    }

    private void SetViewVisible(bool visible, bool animated)
    {
        _isVisible = visible;
        Vector3 pos;
        if (visible)
        {
          pos = GameLayout.NextGameCTAVisiblePos;
          // Example: a banner height of 50 lifts the visible position by 50; the hidden position
          // ignores the banner.
          if (AdsManager.Instance.IsBannerAdShowing)
          {
              pos.y += AdsManager.CurrentBannerAdHeight;
          }
        }
        else
        {
          pos = GameLayout.NextGameCTAHiddenPos;
        }
        // Depth is kept from the current transform, so only x and y come from the layout.
        pos.z = CachedTransform.localPosition.z;

        if (animated)
        {
            // An inactive object is not tweened, so hiding an already inactive panel only records
            // the new state.
            if (CachedGameObject.activeSelf)
            {
                Go.to(CachedTransform, 0.4f,
                    new GoTweenConfig()
                        .onStart(delegate(AbstractGoTween s)
                        {
                            // Colliders switch when the tween starts, so taps are enabled or
                            // blocked for the whole slide.
                            CachedBoxCollider.enabled = visible;
                            CloseNextGameBoxColliderGO.SetActive(visible);
                        })
                        .localPosition(pos, false)
                        .setEaseType(GoEaseType.CubicInOut)
                        .onComplete(delegate(AbstractGoTween t)
                        {
                            if (!visible)
                            {
                                CachedGameObject.SetActive(false);
                            }
                        }));
            }
        }
        else
        {
            // This path leaves CachedBoxCollider as it was and does not deactivate the object.
            CachedTransform.localPosition = pos;
            CloseNextGameBoxColliderGO.SetActive(visible);
        }
    }
}
