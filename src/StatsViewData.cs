/// <summary>
/// Plain values that one stats container displays, built by StatsViewController.
/// </summary>
public class StatsViewData
{
  public int wins;
  public int losses;
  public float winRatio;
  public int winPercentage;
  public int gamesPlayed;
  public int gamesFinished;
  public int pointsScored;
}
