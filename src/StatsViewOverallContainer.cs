/*
 * Displays wins, losses and the rounded win percentage, plus a radial fill driven by the raw win
 * ratio rather than that percentage.
 */
using UnityEngine;

public class StatsViewOverallContainer : BehaviourBase
{
  [SerializeField] protected Label _winsLabel;
  [SerializeField] protected Label _lossesLabel;
  [SerializeField] protected Label _winPercentageLabel;
  [SerializeField] protected RadiallyClippedSprite _winPercentageSprite;

  protected void Start()
  {
    // Rotates the start of the fill by a quarter turn (π/2 radians).
    _winPercentageSprite.OffsetAngle = Mathf.PI / 2f;
  }

  public virtual void Populate(StatsViewData stats)
  {
    _winsLabel.text = stats.wins.ToString();
    _lossesLabel.text = stats.losses.ToString();
    _winPercentageLabel.text = string.Format("{0}%", stats.winPercentage);
    _winPercentageSprite.FillAmount = stats.winRatio;
  }
}
