/// <summary>
/// Describes a candidate move, one bone on one branch side, with fields for weighing it; the
/// constructor sets only Bone and BranchSide, leaving the numbers at zero and the flag false.
/// </summary>
public class Play {
  // ===========================================================================
  // Properties and Fields
  // ===========================================================================
  public Bone Bone;
  public BranchSide BranchSide;
  public int Score;
  public int SuitHealth;
  public float ProbableOpponentScore;
  public float ChanceOfOpponentPlaying;
  public bool AllowsGuaranteedPlayNextMove;
  public float Strength;

  // ===========================================================================
  // Initialization
  // ===========================================================================
  public Play(Bone bone, BranchSide branchSide) {
    Bone = bone;
    BranchSide = branchSide;
  }
}
