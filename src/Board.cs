using System;
using System.Collections.Generic;

/// <summary>
/// The played bones: the first bone in Spinner, then four branches indexed by BranchSide (North,
/// East, South, West). Bones keep their set orientation (TopValue >= BottomValue); an end's value is
/// found by walking out from the spinner, East from its TopValue and West from its BottomValue.
/// North and South open only with a double spinner, once East and West are played.
/// </summary>
public class Board {
  // ===========================================================================
  // Properties and Fields
  // ===========================================================================
  public Bone Spinner = Bone.EmptySpinner;
  public bool UsesSpinner;
  public int BoardCount;
  Branch[] _branches = new Branch[GameData.NumberBranches];
  Head[] _heads = new Head[GameData.NumberBranches];

  public Board() {
    for (int ix = 0; ix < _branches.Length; ix++) {
      _branches[ix] = new Branch();
    }
  }

  public Branch[] BranchList { get { return _branches; } }

  public Branch BranchOnSide(BranchSide branchSide) {
    return _branches[(int)branchSide];
  }

  /// <summary>
  /// Null where no bone can be played, and for Spinner and None.
  /// </summary>
  public Head HeadAtBranchSide(BranchSide branchSide) {
    if (branchSide > BranchSide.West) {
      return null;
    }
    return _heads[(int)branchSide];
  }

  // ===========================================================================
  // Iteration
  // ===========================================================================
  public void ForEachBranchSide(Action<BranchSide> action) {
    for (BranchSide side = BranchSide.North; side <= BranchSide.West; side++) {
      action(side);
    }
  }

  public void ForEachBranch(Action<Branch, BranchSide> action) {
    ForEachBranchSide((side) => action(_branches[(int)side], side));
  }

  /// <summary>
  /// The spinner first (as BranchSide.Spinner, index 0), then each branch from the spinner out.
  /// </summary>
  public void ForEachBone(Action<Bone, BranchSide, int> action) {
    if (!Spinner.IsEmptySpinner) {
      action(Spinner, BranchSide.Spinner, 0);
    }
    ForEachBranch((branch, side) => {
      for (int ix = 0; ix < branch.Count; ix++) {
        action(branch[ix], side, ix);
      }
    });
  }

  // ===========================================================================
  // Public
  // ===========================================================================
  public void Clear() {
    Spinner = Bone.EmptySpinner;
    foreach (Branch branch in _branches) {
      branch.Clear();
    }
    BoardCount = 0;
    CalculateHeads();
  }

  public void AddBoneToBranchSide(Bone bone, BranchSide branchSide) {
    if (branchSide == BranchSide.Spinner) {
      Spinner = bone;
    }
    else {
      _branches[(int)branchSide].Add(bone);
    }
    CalculateHeads();
  }

  public bool AreEastWestPlayed() {
    return BranchOnSide(BranchSide.East).Count > 0 && BranchOnSide(BranchSide.West).Count > 0;
  }

  public void CalculateHeads() {
    bool northSouthOpen = UsesSpinner && Spinner.IsDouble && AreEastWestPlayed();
    ForEachBranch((branch, side) => {
      bool isNorthSouth = side == BranchSide.North || side == BranchSide.South;
      if (Spinner.IsEmptySpinner || (isNorthSouth && !northSouthOpen && branch.Count == 0)) {
        _heads[(int)side] = null;
        return;
      }
      Bone bone = Spinner;
      int value = (side == BranchSide.West) ? Spinner.BottomValue : Spinner.TopValue;
      foreach (Bone next in branch) {
        value = (next.TopValue == value) ? next.BottomValue : next.TopValue;
        bone = next;
      }
      _heads[(int)side] = new Head(value, bone);
    });
  }

  /// <summary>
  /// The ends that make the board count: East and West (the spinner itself while a side is empty),
  /// and North and South once played on.
  /// </summary>
  public List<Head> ListOfScoringHeads() {
    List<Head> heads = new List<Head>();
    ForEachBranch((branch, side) => {
      Head head = _heads[(int)side];
      if (head != null && (branch.Count > 0 || side == BranchSide.East || side == BranchSide.West)) {
        heads.Add(head);
      }
    });
    return heads;
  }

  /// <summary>
  /// A double at an end counts both halves; a double spinner alone counts them once.
  /// </summary>
  public void CalculateBoardCount() {
    List<Head> heads = ListOfScoringHeads();
    BoardCount = 0;
    foreach (Head head in heads) {
      BoardCount += head.Bone.IsDouble ? head.Value * 2 : head.Value;
    }
    if (heads.Count == 2 && heads[0].Bone == heads[1].Bone && heads[0].Bone.IsDouble) {
      BoardCount = heads[0].Value * 2;
    }
  }

  public bool MatchBonesToHeads(BoneList bones) {
    foreach (Bone bone in bones) {
      foreach (Head head in _heads) {
        if (bone.MatchesHead(head)) {
          return true;
        }
      }
    }
    return false;
  }

  public Board Clone() {
    Board board = new Board();
    board.UsesSpinner = UsesSpinner;
    board.Spinner = Spinner;
    board.BoardCount = BoardCount;
    board.CloneBranchesFrom(this);
    return board;
  }

  public void CloneBranchesFrom(Board otherBoard) {
    for (int ix = 0; ix < _branches.Length; ix++) {
      otherBoard._branches[ix].CopyTo(_branches[ix]);
    }
    CalculateHeads();
  }
}
