/*
 * Holds the whole game state (players, board, boneyard, full bone set, and turn, round and score
 * counters) and converts it to and from a semicolon-separated string of letter:value pairs.
 * Serialize always writes GoodGuy's hand as 'o', but the parsing constructor loads 'o' into
 * GoodGuy or BadGuy according to the static IsArchivingPlayerGoodGuy. When that flag is false it
 * also swaps turn, starter and scores, so the string is read from the other side. Copy and
 * FormatWithGameData move state between instances, and CountGame totals bones in every location.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GameData {
  // ===========================================================================
  // Properties and Fields
  // ===========================================================================
  public static int NumberBranches = 4;
  public Player GoodGuy;
  public Player BadGuy;
  public Player CurrentPlayer {
    get {
      if (IsGoodGuysTurn) {
        return GoodGuy;
      }
      else {
        return BadGuy;
      }
    }
  }
  public Board Board;
  public Boneyard Boneyard;
  public int Round;
  public BoneSet Bones;
  public bool DidGoodGuyStartThisRound;
  public bool IsGoodGuysTurn;
  public int MostRecentScore;
  public int Step;
  public bool IsAutoPlaying = false;
  public bool IsOver = false;

  public bool gameLocked = false;
  /// <summary>
  /// Static, so one value is shared by every instance; it decides which player 'o' and 'a' load
  /// into.
  /// </summary>
  static bool _isArchivingPlayerGoodGuy = true;
  public static bool IsArchivingPlayerGoodGuy {
    get { return _isArchivingPlayerGoodGuy; }
    set { _isArchivingPlayerGoodGuy = value; }
  }

  // ===========================================================================
  // Initialization
  // ===========================================================================
  public GameData() {
    // Action Attributes
    Step = 0;
    gameLocked = false;

    // Game Attributes
    GoodGuy = new Player();
    BadGuy = new Player();
    Board = new Board();
    Boneyard = new Boneyard(Domino.BoneyardSize);
    Bones = new BoneSet();
  }

  /// <summary>
  /// Rebuilds state from Serialize output such as "r:2;t:1;...;p:66;o:54,31;...;y:XX,62". Unknown
  /// letters are ignored, and fields missing from the string keep their defaults.
  /// </summary>
  public GameData(string serializedString) {
    // Game Attributes
    GoodGuy = new Player();
    BadGuy = new Player();
    Board = new Board();
    Boneyard = new Boneyard(Domino.BoneyardSize);
    Bones = new BoneSet();

    // The Format
    string[] pairsArray = serializedString.Split(';');
    foreach (string pair in pairsArray) {
      // Pair
      // r:23434
      string valueString = string.Empty;
      // Pairs of two characters or fewer carry no value. "p:" means an empty spinner, since
      // CodedStringForBone writes one as an empty string; other empty pairs, such as "o:" for an
      // empty hand, are skipped.
      if (pair.Length > 2) {
        valueString = pair.Substring(2);
      }
      else if (pair[0] == 'p') {
        Board.Spinner = Bone.EmptySpinner;
        continue;
      }
      else {
        continue;
      }

      switch (pair[0]) {
        case 'r':
          Round = Convert.ToInt32(valueString);
          break;
        case 't':
          // Any nonzero number reads as true.
          IsGoodGuysTurn = Convert.ToInt32(valueString) == 0 ? false : true;
          break;
        case 'u':
          DidGoodGuyStartThisRound =
              Convert.ToInt32(valueString) == 0 ? false : true;
          break;
        case 'l':
          gameLocked = Convert.ToInt32(valueString) == 0 ? false : true;
          break;
        case 'v':
          IsOver = Convert.ToInt32(valueString) == 0 ? false : true;
          break;
        case 'g':
          GoodGuy.Score = Convert.ToInt32(valueString);
          break;
        case 'b':
          BadGuy.Score = Convert.ToInt32(valueString);
          break;
        case 'm':
          MostRecentScore = Convert.ToInt32(valueString);
          break;
        case 'z':
          Step = Convert.ToInt32(valueString);
          break;
        case 'p':
          // Keys come from BoneSet, whose bones always have top at least bottom, so a key such as
          // "36" is logged as missing.
          if (Bones.ContainsKey(valueString)) {
            Board.Spinner = Bones[valueString];
          }
          else {
            Debug.Log("MISSING SPINNER KEY: " + valueString);
          }
          break;
        case 'o': // My Bones
          if (IsArchivingPlayerGoodGuy) {
            AddBonesToListFromString(GoodGuy.Bones, valueString);
          }
          else {
            AddBonesToListFromString(BadGuy.Bones, valueString);
          }
          break;
        case 'a': // Their Bones
          if (IsArchivingPlayerGoodGuy) {
            AddBonesToListFromString(BadGuy.Bones, valueString);
          }
          else {
            AddBonesToListFromString(GoodGuy.Bones, valueString);
          }
          break;
        case 'n': // North Branch
          AddBonesToListFromString(
              Board.BranchOnSide(BranchSide.North), valueString);
          break;
        case 's': // South Branch
          AddBonesToListFromString(
              Board.BranchOnSide(BranchSide.South), valueString);
          break;
        case 'e': // East Branch
          AddBonesToListFromString(
              Board.BranchOnSide(BranchSide.East), valueString);
          break;
        case 'w': // West Branch
          AddBonesToListFromString(
              Board.BranchOnSide(BranchSide.West), valueString);
          break;
        case 'y': // Boneyard
          AddBonesToListFromString(Boneyard, valueString);
          break;
      }
    }
    // Mirrors the swap of 'o' and 'a' above: turn and starter flags flip and the scores trade
    // places.
    if (!IsArchivingPlayerGoodGuy) {
      IsGoodGuysTurn = !IsGoodGuysTurn;
      DidGoodGuyStartThisRound = !DidGoodGuyStartThisRound;
      int swapScore = GoodGuy.Score;
      GoodGuy.Score = BadGuy.Score;
      BadGuy.Score = swapScore;
    }
  }

  // ===========================================================================
  // Compression
  // ===========================================================================
  public string Serialize() {
    // Fields are written in a fixed order with ';' after each but the last, so splitting yields no
    // empty element; booleans are written as 1 or 0.
    StringBuilder data = new StringBuilder();
    data.AppendFormat("r:{0};", Round);
    data.AppendFormat("t:{0};", (IsGoodGuysTurn) ? 1 : 0);
    data.AppendFormat("u:{0};", (DidGoodGuyStartThisRound) ? 1 : 0);
    data.AppendFormat("l:{0};", (gameLocked) ? 1 : 0);
    data.AppendFormat("v:{0};", (IsOver) ? 1 : 0);
    data.AppendFormat("g:{0};", GoodGuy.Score);
    data.AppendFormat("b:{0};", BadGuy.Score);
    data.AppendFormat("m:{0};", MostRecentScore);
    data.AppendFormat("z:{0};", Step);
    data.AppendFormat("p:{0};", CodedStringForBone(Board.Spinner));
    data.AppendFormat("o:{0};", CodedStringForBoneArray(GoodGuy.Bones));
    data.AppendFormat("a:{0};", CodedStringForBoneArray(BadGuy.Bones));
    data.AppendFormat("n:{0};", CodedStringForBoneArray(
        Board.BranchOnSide(BranchSide.North)));
    data.AppendFormat("s:{0};", CodedStringForBoneArray(
        Board.BranchOnSide(BranchSide.South)));
    data.AppendFormat("e:{0};", CodedStringForBoneArray(
        Board.BranchOnSide(BranchSide.East)));
    data.AppendFormat("w:{0};", CodedStringForBoneArray(
        Board.BranchOnSide(BranchSide.West)));
    data.AppendFormat("y:{0}", CodedStringForBoneArray(Boneyard));
    return data.ToString();
  }

  string CodedStringForBone(Bone bone) {
    // Spaces become "XX", an empty spinner becomes the empty string, and real bones become their
    // key, such as "63".
    if (bone.IsABoneyardSpace) {
      return "XX";
    }
    else if (bone.IsEmptySpinner) {
      return string.Empty;
    }
    else {
      return bone.Key;
    }
  }

  string CodedStringForBoneArray(BoneList list) {
    // A Boneyard's Count counts only real bones, so a boneyard holding nothing but spaces is
    // written as an empty value and reads back as an empty list.
    if (list == null || list.Count == 0) {
      return string.Empty;
    }
    StringBuilder boneArrayString = new StringBuilder();
    foreach (Bone bone in list) {
      boneArrayString.Append(CodedStringForBone(bone));
      boneArrayString.Append(",");
    }
    // Drops the trailing comma, so "54,31," becomes "54,31".
    boneArrayString.Remove(boneArrayString.Length - 1, 1);
    return boneArrayString.ToString();
  }

  void AddBonesToListFromString(BoneList list, string bonesString) {
    string[] bonesArray = bonesString.Split(',');
    foreach (string bone in bonesArray) {
      // Unknown keys are logged and skipped, so the list may come back shorter than the string.
      if (bone == "XX") {
        list.Add(Bone.BoneyardSpace);
      }
      else {
        if (Bones.ContainsKey(bone)) {
          list.Add(Bones[bone]);
        }
        else {
          Debug.LogWarning("MISSING BONE KEY: " + bone + "  " + bonesString);
        }
      }
    }
  }

  // ===========================================================================
  // Utility
  // ===========================================================================
  public GameData Copy() {
    // Builds a fresh instance with its own players, lists and bone set, copies the scalars and
    // lists into it, and clones the board.
    GameData copy = new GameData();
    copy.IsGoodGuysTurn = IsGoodGuysTurn;
    copy.DidGoodGuyStartThisRound = DidGoodGuyStartThisRound;
    copy.Round = Round;
    copy.MostRecentScore = MostRecentScore;
    copy.Step = Step;
    copy.IsOver = IsOver;
    copy.gameLocked = gameLocked;
    copy.IsAutoPlaying = IsAutoPlaying;
    copy.GoodGuy.Score = GoodGuy.Score;
    GoodGuy.Bones.CopyTo(copy.GoodGuy.Bones);
    copy.BadGuy.Score = BadGuy.Score;
    BadGuy.Bones.CopyTo(copy.BadGuy.Bones);
    Boneyard.CopyTo(copy.Boneyard);
    copy.Board = Board.Clone();
    copy.CountGame();
    return copy;
  }

  /// <summary>
  /// Works in the reverse direction, overwriting this instance in place from another. It keeps its
  /// own Board object and copies the spinner and branches into it, and CopyTo clears each target
  /// list first.
  /// </summary>
  public void FormatWithGameData(GameData otherGameData) {
    IsGoodGuysTurn = otherGameData.IsGoodGuysTurn;
    DidGoodGuyStartThisRound = otherGameData.DidGoodGuyStartThisRound;
    Round = otherGameData.Round;
    MostRecentScore = otherGameData.MostRecentScore;
    Step = otherGameData.Step;
    gameLocked = otherGameData.gameLocked;
    IsOver = otherGameData.IsOver;
    GoodGuy.Score = otherGameData.GoodGuy.Score;
    otherGameData.GoodGuy.Bones.CopyTo(GoodGuy.Bones);
    BadGuy.Score = otherGameData.BadGuy.Score;
    otherGameData.BadGuy.Bones.CopyTo(BadGuy.Bones);
    otherGameData.Boneyard.CopyTo(Boneyard);
    Board.Spinner = otherGameData.Board.Spinner;
    Board.CloneBranchesFrom(otherGameData.Board);
  }

  public virtual void CalculateAll() {
    Board.CalculateHeads();
    Board.CalculateBoardCount();
    CountGame();
  }

  public int CountGame() {
    // Totals hands, real boneyard bones, the spinner if present and the four branches: hands of 5
    // and 4, 3 in the boneyard, a spinner and 6 in branches give 19.
    int count = 0;

    // Count Bones Outside the Board
    // P L A Y E R   H A N D S
    count += GoodGuy.Bones.Count;
    count += BadGuy.Bones.Count;
    // B O N E Y A R D
    count += Boneyard.Count;
    // Count Bones on the Board
    // S P I N N E R
    if (!Board.Spinner.IsEmptySpinner) {
      count += 1;
    }
    // N O R T H   B R A N C H
    int northCount = Board.BranchOnSide(BranchSide.North).Count;
    count += northCount;
    // E A S T   B R A N C H
    int eastCount = Board.BranchOnSide(BranchSide.East).Count;
    count += eastCount;
    // S O U T H   B R A N C H
    int southCount = Board.BranchOnSide(BranchSide.South).Count;
    count += southCount;
    // W E S T   B R A N C H
    int westCount = Board.BranchOnSide(BranchSide.West).Count;
    count += westCount;

    return count;
  }

  public override string ToString() {
    string description = string.Format(
        "Step: {0}\nIsGoodGuysTurn: {1}\nSpinner: {2}\n",
        Step,
        IsGoodGuysTurn,
        Board == null ? string.Empty : Board.Spinner.ToString());
    // Steps the enum from North to West, relying on those values being consecutive with North
    // first and West last.
    for (BranchSide branchSide = BranchSide.North;
        branchSide <= BranchSide.West;
        branchSide++) {
      Head head = Board.HeadAtBranchSide(branchSide);
      Branch branch = Board.BranchOnSide(branchSide);
      description += string.Format(
          "{0} ({1}) - Head: {2}\n\t{3}\n",
          branchSide,
          branch.Count,
          head == null ? "null" : head.Value.ToString(),
          branch.ToString());
    }
    description += string.Format(
        "Player1 ({0})\n\t{1}\n",
        GoodGuy.Bones.Count,
        GoodGuy.Bones.ToString());
    description += string.Format(
        "Player2 ({0})\n\t{1}\n",
        BadGuy.Bones.Count,
        BadGuy.Bones.ToString());
    description += string.Format(
        "Boneyard ({0})\n\t{1}\n",
        Boneyard.Count,
        Boneyard.ToString());
    return description;
  }
}
