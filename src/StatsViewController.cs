/*
 * Shows the local user's stats screen. On each appearance that is not a back navigation it fetches
 * stats through LocalUser, at most once a minute after a success, with the Successometer showing
 * progress. On success PopulateSummary fills the overall, casual and blitz containers from
 * LocalUser.Instance.Stats. Percentages are rounded from the win ratio and clamped so a record
 * with losses never shows 100% and one with wins never shows 0%.
 */
using UnityEngine;

public class StatsViewController : ViewController
{
  [SerializeField]
  [Header("GameObjects")]
  private GameObject _statsCell;
  [SerializeField]
  private GameObject _noOpponentsCell;

  [Header("Stats Cell")]
  [SerializeField] private Label _playersNameLabel;
  [SerializeField] private StatsViewOverallContainer _overallStatsContainer;
  [SerializeField] private StatsViewStatsContainer _casualStatsContainer;
  [SerializeField] private StatsViewStatsContainer _blitzStatsContainer;
  [SerializeField] private Button _previousOpponentsButton;

  /// <summary>
  /// Starts at the default DateTime.MinValue, so the first fetch always passes the throttle; only a
  /// success updates it, so a failed fetch can be retried at once.
  /// </summary>
  private System.DateTime _lastFetchTime;

  public void Start()
  {
    _previousOpponentsButton.OnTap += ShowPreviousOpponentsView;
  }

  public override void ViewWillAppear()
  {
    base.ViewWillAppear();
    // Set on each appearance, replacing any earlier right nav bar action.
    SetRightNavBarButtonAction(() => { ShowInfo(); });
  }

  public override void ViewDidAppear(bool fromBackButton)
  {
    base.ViewDidAppear(fromBackButton);
    // Returning via the back button keeps the stats already shown.
    if (fromBackButton == false)
    {
      FetchStats();
    }
  }

  public void FetchStats()
  {
    // Only allow fetch logic to call at most once a minute.
    if ((System.DateTime.Now - _lastFetchTime).TotalMinutes < 1f)
    {
      return;
    }

    Successometer.Instance.Show("Loading...");
    LocalUser.Instance.FetchStats(response =>
    {
      if (response.IsSuccess)
      {
        _lastFetchTime = System.DateTime.Now;
        Successometer.Instance.Hide();

        PopulateSummary();
      }
      else if (response.IsTimeout)
      {
        Successometer.Instance.TimeoutAndHide();
      }
      else
      {
        Successometer.Instance.FailAndHide();
      }
    });
  }

  public void PopulateSummary()
  {
    // Don't allow to view stats if user never played a match before.
    if (LocalUser.Instance.Stats.TotalMatchesEnded < 1)
    {
      _statsCell.SetActive(false);
      _noOpponentsCell.SetActive(true);
    }
    else
    {
      _statsCell.SetActive(true);
      _noOpponentsCell.SetActive(false);
    }

    // Labels and containers are filled whether or not the stats cell is visible.
    _playersNameLabel.text = LocalUser.Instance.PlayerName;
    _overallStatsContainer.Populate(CreateOverallStatsData());
    _casualStatsContainer.Populate(CreateCasualStatsData());
    _blitzStatsContainer.Populate(CreateBlitzStatsData());
  }

  private StatsViewData CreateOverallStatsData()
  {
    var userStats = LocalUser.Instance.Stats;
    var overallStatsData = new StatsViewData();
    overallStatsData.wins = userStats.TotalWins;
    overallStatsData.losses = userStats.TotalLosses;
    overallStatsData.winRatio = userStats.TotalWinRatio;
    // For example, a ratio of 0.999 rounds to 100, which becomes 99 if there is any loss; 0.004
    // rounds to 0, which becomes 1 if there is any win.
    int winPercentage = (int)System.Math.Round(userStats.TotalWinRatio * 100);
    // Rounding could cause issues if there exist matches that ended in a draw.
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
    return CreateStatsData(LocalUser.Instance.Stats.CasualStats);
  }

  private StatsViewData CreateBlitzStatsData()
  {
    return CreateStatsData(LocalUser.Instance.Stats.BlitzStats);
  }

  private StatsViewData CreateStatsData(GameStats stats)
  {
    var statsData = new StatsViewData();
    statsData.wins = stats.wins;
    statsData.losses = stats.losses;
    statsData.winRatio = stats.WinRatio;
    // Same rounding and clamping as CreateOverallStatsData, applied to one game mode's stats.
    int winPercentage = (int)System.Math.Round(stats.WinRatio * 100);
    // Rounding could cause issues if there exist matches that ended in a draw.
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
    // Already a percentage; the container appends the % sign.
    statsData.gamesFinished = stats.PercentGamesCompleted;
    statsData.pointsScored = stats.pointsScored;
    return statsData;
  }

  private void ShowPreviousOpponentsView(Button button)
  {
    Push(RootView.Instance.AppNavController.PreviousOpponentsViewController, (vc) =>
    {
      var previousOpponentsViewController = vc as PreviousOpponentsViewController;
      // A pushed controller of another type is left unconfigured.
      if (previousOpponentsViewController != null)
      {
        previousOpponentsViewController.viewMode = PreviousOpponentsViewController.ViewMode.Stats;
        previousOpponentsViewController.match = new CasualMultiplayerMatch();
      }
    });
  }

  private void ShowInfo()
  {
    // Opens the stats help page, titled "Stats", through EtceteraWrapper.
    EtceteraWrapper.ShowWebPage("https://static.example/domino/stats_how.html", false, false, "Stats");
  }
}
