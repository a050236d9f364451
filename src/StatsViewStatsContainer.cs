/*
 * Extends the overall display with games played, games finished as a percentage and points scored
 * for one game mode, after base.Populate fills the shared labels.
 */
using UnityEngine;

public class StatsViewStatsContainer : StatsViewOverallContainer
{
  [SerializeField] private Label _gamesPlayedLabel;
  [SerializeField] private Label _gamesFinishedLabel;
  [SerializeField] private Label _pointsScoredLabel;

  public override void Populate(StatsViewData stats)
  {
    base.Populate(stats);
    _gamesPlayedLabel.text = stats.gamesPlayed.ToString();
    _gamesFinishedLabel.text = string.Format("{0}%", stats.gamesFinished);
    _pointsScoredLabel.text = stats.pointsScored.ToString();
  }
}
