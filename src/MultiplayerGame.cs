/// <summary>
/// Network variant: if BadGuy must open round one, its highest bone is auto-played on the spinner
/// with IsAutoPlaying set, and NextTurn fires whenever it is still BadGuy's turn.
/// </summary>
public class MultiplayerGame : Game {
  public MultiplayerGame(MultiplayerMatch match) : base(match) { }

  public override void OpponentPlayIfFirst() {
    if (Round == 1 && !IsGoodGuysTurn && MustPlayHighestBoneThisTurn) {
      PlayRemoteFirst();
    }

    if (!IsGoodGuysTurn) {
      NextTurn();
    }
  }

  public void PlayRemoteFirst() {
    IsAutoPlaying = true;
    Bone highestBone = HighestBoneForPlayer(BadGuy);
    PlayOnBranchSide(highestBone, BranchSide.Spinner);
    IsAutoPlaying = false;
  }
}
