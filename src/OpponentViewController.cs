/*
 * Shows an opponent's profile and stats, with challenge buttons that open match setup for the same
 * match. Setting Match caches its Opponent. On appearing, a blitz match goes straight to a layout
 * without stats; any other match fetches the opponent's stats unless the screen was reached with
 * the back button. After a successful fetch, LayoutFields turns on one of three cell layouts, sets
 * the online marker and last-played text from whichever cells are active, and grows the scroll
 * content to fit. Those last steps depend on the layout choice coming first. A failed fetch shows
 * an error and goes back.
 */
using System;
using UnityEngine;

public class OpponentViewController : ViewController
{
    [HeaderAttribute("Game Objects")]
    public GameObject TopHeaderBar;
    public GameObject StatsOverallCell;
    public GameObject StatsVsPlayerCell;
    public GameObject NoGamesCell;
    public GameObject NoGamesWithChallengeButtonCell;

    [HeaderAttribute("Stats VS Player")]
    public Label topHeaderLabel;
    [SerializeField]
    private StatsViewOverallContainer _statsAgainstContainer;
    public DynamicAtlasSprite AvatarSprite;
    public DynamicAtlasSprite NoGamesAvatarSprite;
    public GameObject onlineStatusWithStatsGO;
    public GameObject onlineStatusWithoutStatsGO;
    public Button StatsVsPlayerChallengeButton;
    public Button NoGamesChallengeButton;
    public Label lastOnlineWithStatsLabel;
    public Label lastOnlineWithoutStatsLabel;

    [HeaderAttribute("Overall Stats")]
    public Label overallHeaderLabel;
    [SerializeField]
    private StatsViewOverallContainer _overallStatsContainer;
    [SerializeField]
    private StatsViewStatsContainer _casualStatsContainer;
    [SerializeField]
    private StatsViewStatsContainer _blitzStatsContainer;

    [SerializeField]
    private DraggableView _draggableView;
    /// <summary>
    /// Y of the overall stats cell as placed in the scene, read in Start before any layout moves
    /// it; layouts position the cell from this value, so repeated layouts do not add up.
    /// </summary>
    private float _overallCellInitialY;

    private User _opponent;
    private MultiplayerMatch _match;
    /// <summary>
    /// Setting null keeps the previously cached opponent.
    /// </summary>
    public MultiplayerMatch Match
    {
        set
        {
            _match = value;
            if (value == null)
            {
                return;
            }
            _opponent = _match.Opponent;
        }
        get
        {
            return _match;
        }
    }

    private bool IsBlitzFlow
    {
        get
        {
            return _match is BlitzMultiplayerMatch;
        }
    }

    /// <summary>
    /// Null when neither the vs-player cell nor the no-games-with-button cell is active, which
    /// makes FigureOutLastUpdatedTime skip the label.
    /// </summary>
    private Label LastOnlineLabel
    {
        get
        {
            if (StatsVsPlayerCell.activeSelf)
            {
                return lastOnlineWithStatsLabel;
            }
            if (NoGamesWithChallengeButtonCell.activeSelf)
            {
                return lastOnlineWithoutStatsLabel;
            }
            return null;
        }
    }

    /// <summary>
    /// Both challenge buttons go to the same Challenge handler.
    /// </summary>
    public void Start()
    {
        StatsVsPlayerChallengeButton.OnTap += Challenge;
        NoGamesChallengeButton.OnTap += Challenge;
        _overallCellInitialY = StatsOverallCell.transform.localPosition.y;

        FacebookAtlas.Instance.SetSpritePlaceholder( AvatarSprite );
		FacebookAtlas.Instance.SetSpritePlaceholder( NoGamesAvatarSprite );
    }

    /// <summary>
    /// Blitz never fetches stats; a non-blitz return through the back button keeps the layout from
    /// the earlier fetch.
    /// </summary>
    public override void ViewDidAppear(bool fromBackButton)
    {
        base.ViewDidAppear(fromBackButton);
        if (IsBlitzFlow)
        {
            ShowBlitzWithNoStats();
        }
        else if (!fromBackButton)
        {
            FetchStats();
        }
    }

    /// <summary>
    /// Requires Match to have been set to a non-null value so that _opponent exists. On failure the
    /// loader shows either a timeout or a general failure, and the view goes back after 0.4
    /// seconds.
    /// </summary>
    public void FetchStats()
    {
        Successometer.Instance.Show("Loading...");

        _opponent.FetchStats((ModelResponse response) =>
        {
            if (response.IsSuccess)
            {
                Successometer.Instance.Hide();
                LayoutFields();
            }
            else
            {
                if (response.IsTimeout)
                {
                    Successometer.Instance.TimeoutAndHide();
                }
                else
                {
                    Successometer.Instance.FailAndHide();
                }
                DelayedLambda(0.4f, () =>
                {
                    RootView.Instance.AppNavController.Back();
                });
            }
        });
    }

    /// <summary>
    /// Picks the layout from two counts. An opponent with 0 ended matches gets only the header and
    /// the challenge cell. One with 5 ended matches but none completed against the local user gets
    /// the overall stats plus the no-games challenge cell.
    /// </summary>
    void LayoutFields()
    {
        if (_opponent.Stats.TotalMatchesEnded < 1)
        {
            ShowWhenOpponentDoesntHaveAnyMatchesCompleted();
        }
        else if (_opponent.Stats.LocalUserStatsAgainst.TotalMatchesCompleted < 1)
        {
            ShowWhenOpponentDoesntHaveAnyMatchesCompletedWithUser();
        }
        else
        {
            ShowWhenOpponentHasMatchesCompletedWithUser();
        }

        ShowOnlineStatus(_opponent.onlineStatus != User.OnlineStatus.Offline);
        FigureOutLastUpdatedTime();
        FigureOutContentYSize();
    }

    private void ShowWhenOpponentDoesntHaveAnyMatchesCompleted()
    {
        TopHeaderBar.SetActive(true);
        StatsOverallCell.SetActive(false);
        StatsVsPlayerCell.SetActive(false);
        NoGamesWithChallengeButtonCell.SetActive(true);
        NoGamesCell.SetActive(false);

        topHeaderLabel.text = string.Format( "{0}", _opponent.ShortDisplayName );
        PolulatePlayerVsIcon();
    }

    private void ShowWhenOpponentDoesntHaveAnyMatchesCompletedWithUser()
    {
        TopHeaderBar.SetActive(true);
        StatsOverallCell.SetActive(true);
        StatsVsPlayerCell.SetActive(false);
        NoGamesWithChallengeButtonCell.SetActive(true);
        NoGamesCell.SetActive(false);

        topHeaderLabel.text = string.Format("{0}", _opponent.ShortDisplayName);
        PolulatePlayerVsIcon();
        PopulateOverall();

        // With the vs-player cell hidden, the overall cell is placed 150 units above its scene Y;
        // the full layout below returns it to the stored value.
        StatsOverallCell.transform.localPosition = new UnityEngine.Vector3(StatsOverallCell.transform.localPosition.x, _overallCellInitialY + 150, StatsOverallCell.transform.localPosition.z);
    }

    private void ShowWhenOpponentHasMatchesCompletedWithUser()
    {
        TopHeaderBar.SetActive(true);
        StatsOverallCell.SetActive(true);
        StatsVsPlayerCell.SetActive(true);
        NoGamesWithChallengeButtonCell.SetActive(false);
        NoGamesCell.SetActive(false);

        topHeaderLabel.text = string.Format("You vs. {0}", _opponent.ShortDisplayName);
        PopulatePlayerVs();
        PolulatePlayerVsIcon();

        PopulateOverall();

        StatsOverallCell.transform.localPosition = new UnityEngine.Vector3(StatsOverallCell.transform.localPosition.x, _overallCellInitialY, StatsOverallCell.transform.localPosition.z);
    }

    /// <summary>
    /// Sets the online status and last-played text itself, because LayoutFields does not run on the
    /// blitz path; the content size is not recalculated here.
    /// </summary>
    private void ShowBlitzWithNoStats()
    {
        TopHeaderBar.SetActive(true);
        StatsOverallCell.SetActive(false);
        StatsVsPlayerCell.SetActive(false);
        NoGamesWithChallengeButtonCell.SetActive(true);
        NoGamesCell.SetActive(false);

        topHeaderLabel.text = string.Format("{0}", _opponent.ShortDisplayName);
        PolulatePlayerVsIcon();

        ShowOnlineStatus(_opponent.onlineStatus != User.OnlineStatus.Offline);
        FigureOutLastUpdatedTime();
    }

    private void PopulatePlayerVs()
    {
        var statsAgainst = _opponent.Stats.LocalUserStatsAgainst;
        var playerVsStatsData = new StatsViewData();
        playerVsStatsData.wins = statsAgainst.TotalWins;
        playerVsStatsData.losses = statsAgainst.TotalLosses;
        playerVsStatsData.winRatio = statsAgainst.TotalWinRatio;
        // No clamping here, unlike the overall figures; Math.Round rounds halves to even, so a
        // ratio of 0.125 gives 12.
        playerVsStatsData.winPercentage = (int)System.Math.Round(statsAgainst.TotalWinRatio * 100);

        _statsAgainstContainer.Populate(playerVsStatsData);
    }

    /// <summary>
    /// Both avatar sprites end up with the same image, or both with the placeholder.
    /// </summary>
    private void PolulatePlayerVsIcon()
    {
		var faceUser = _opponent.FacebookUser;
		var avatarSet = false;
		if( faceUser != null && !string.IsNullOrEmpty( faceUser.ImageURL ) )
		{
            AvatarSprite.SetImageURL(faceUser.ID, faceUser.ImageURL);
			NoGamesAvatarSprite.SetImageURL(faceUser.ID, faceUser.ImageURL);
			avatarSet = true;
		}
		if( !avatarSet ){
			AvatarSprite.SetToPlaceholder();
			NoGamesAvatarSprite.SetToPlaceholder();
		}
    }

    private void PopulateOverall()
    {
        overallHeaderLabel.text = string.Format("{0}'s Overall", _opponent.ShortDisplayName);
        _overallStatsContainer.Populate(CreateOverallStatsData());
        _casualStatsContainer.Populate(CreateCasualStatsData());
        _blitzStatsContainer.Populate(CreateBlitzStatsData());
    }

    private StatsViewData CreateOverallStatsData()
    {
        var userStats = _opponent.Stats;

        var overallStatsData = new StatsViewData();
        overallStatsData.wins = userStats.TotalWins;
        overallStatsData.losses = userStats.TotalLosses;
        overallStatsData.winRatio = userStats.TotalWinRatio;

        // Rounded figures stay off 0 and 100 unless exact: a ratio of 0.9975 with at least one
        // loss rounds to 100 and is shown as 99, and a ratio of 0.0025 with at least one win
        // rounds to 0 and is shown as 1.
        var winPercentage = (int)Math.Round(userStats.TotalWinRatio * 100);

        if (winPercentage == 100 && userStats.TotalLosses > 0)
        {
            winPercentage = 99;
        }
        if (winPercentage == 0 && userStats.TotalWins > 0)
        {
            winPercentage = 1;
        }

        overallStatsData.winPercentage = winPercentage;
        return overallStatsData;
    }

    private StatsViewData CreateCasualStatsData()
    {
        return CreateStatsData(_opponent.Stats.CasualStats);
    }

    private StatsViewData CreateBlitzStatsData()
    {
        return CreateStatsData(_opponent.Stats.BlitzStats);
    }

    /// <summary>
    /// Applies the same 1 to 99 adjustment for each game mode, then adds games played, percent
    /// finished and points scored.
    /// </summary>
    private StatsViewData CreateStatsData(GameStats stats)
    {
        var statsData = new StatsViewData();
        statsData.wins = stats.wins;
        statsData.losses = stats.losses;
        statsData.winRatio = stats.WinRatio;

        var winPercentage = (int)Math.Round(stats.WinRatio * 100);
        if (winPercentage == 100 && stats.losses > 0)
        {
            winPercentage = 99;
        }
        if (winPercentage == 0 && stats.wins > 0)
        {
            winPercentage = 1;
        }
        statsData.winPercentage = winPercentage;

        statsData.gamesPlayed = stats.matchesEnded;
        statsData.gamesFinished = stats.PercentGamesCompleted;
        statsData.pointsScored = stats.pointsScored;

        return statsData;
    }

    private void ShowOnlineStatus(bool showOnlineStatus)
    {
        if (showOnlineStatus)
        {
            FigureOutWhichOnlineStatusToEnableAndDisableAndDoIt();
        }
        else
        {
            DisableAllOnlineStatus();
        }
    }

    /// <summary>
    /// Turns on the marker that belongs to whichever stats cell is active; with neither active,
    /// both markers keep their current state.
    /// </summary>
    private void FigureOutWhichOnlineStatusToEnableAndDisableAndDoIt()
    {
        if (StatsVsPlayerCell.activeSelf)
        {
            onlineStatusWithStatsGO.SetActive(true);
            onlineStatusWithoutStatsGO.SetActive(false);
        }
        else if (NoGamesWithChallengeButtonCell.activeSelf)
        {
            onlineStatusWithStatsGO.SetActive(false);
            onlineStatusWithoutStatsGO.SetActive(true);
        }
    }

    private void DisableAllOnlineStatus()
    {
        onlineStatusWithStatsGO.SetActive(false);
        onlineStatusWithoutStatsGO.SetActive(false);
    }

    /// <summary>
    /// lastUpdate is converted to local time and compared with the local clock.
    /// </summary>
    private void FigureOutLastUpdatedTime()
    {
        if (LastOnlineLabel == null)
        {
            return;
        }
        if (_opponent.lastUpdate != null)
        {
            var lastUpdatedDate = _opponent.lastUpdate.Value;

            var timeDifference = DateTime.Now - lastUpdatedDate.ToLocalTime();

            LastOnlineLabel.text = string.Format("Last played {0} ", timeDifference.ToFriendlyString());
        }
        else
        {
            LastOnlineLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Sums the heights of the active sections, plus a 10-unit gap before the overall cell, and
    /// only ever enlarges the scroll content. For example, header 60, overall 300 and vs-player 200
    /// give 570. If the content view is shorter than that, it becomes 570 tall. Its Y offset
    /// becomes minus half the constraint height when 570 exceeds that height, or else half the
    /// constraint center's Y.
    /// </summary>
    private void FigureOutContentYSize()
    {
        var totalYSize = 0f;
        if (TopHeaderBar.activeSelf)
        {
            totalYSize += TopHeaderBar.GetComponent<ViewFrame>().Size.y;
        }
        if (StatsOverallCell.activeSelf)
        {
            totalYSize += 10;
            totalYSize += StatsOverallCell.GetComponent<ViewFrame>().Size.y;
        }
        if (StatsVsPlayerCell.activeSelf)
        {
            totalYSize += StatsVsPlayerCell.GetComponent<ViewFrame>().Size.y;
        }
        if (NoGamesWithChallengeButtonCell.activeSelf)
        {
            totalYSize += NoGamesWithChallengeButtonCell.GetComponent<ViewFrame>().Size.y;
        }
        if (NoGamesCell.activeSelf)
        {
            totalYSize += NoGamesCell.GetComponent<ViewFrame>().Size.y;
        }

        if (totalYSize > _draggableView.contentView.Size.y)
        {
            float newVerticalDragOffset;
            if (totalYSize > _draggableView.constraintSize.y)
            {
                newVerticalDragOffset = -(_draggableView.constraintSize.y / 2);
            }
            else
            {
                newVerticalDragOffset = _draggableView.constraintCenter.y / 2;
            }
            var newContentSize = new UnityEngine.Vector2(_draggableView.contentView.Size.x, totalYSize);
            var newContentOffset = new UnityEngine.Vector2(_draggableView.contentView.Offset.x, newVerticalDragOffset);

            _draggableView.contentView.Size = newContentSize;
            _draggableView.contentView.Offset = newContentOffset;
        }

    }

    /// <summary>
    /// Passes this screen's match unchanged to match setup.
    /// </summary>
    public void Challenge(Button button )
    {
        Push(RootView.Instance.AppNavController.MatchSetupViewController, (ViewController vc) =>
         {
             var matchSetup = vc as MatchSetupViewController;
             if (matchSetup != null)
             {
                 matchSetup.match = _match;
             }
         });
    }
}
