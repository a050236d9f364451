/*
 * Drives round and turn flow over the state held in GameData. NewGame resets scores and calls
 * NewRound, which deals, sorts both hands, picks the starter and gives a subclass the chance to
 * move first. Every turn ends in EndTurnWithPlay, which scores Fives board counts, detects a
 * player going out and then locks the round, grants a replay or passes the turn. Round ends score
 * and loop through EndRound until WinScore is reached, and every change is announced through
 * PostNotification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Game : GameData {
  // ===========================================================================
  // Properties and Fields
  // ===========================================================================
  public Match.VariantType Variant;
  public int WinScore;
  public bool MustPlayHighestBoneThisTurn = false;
  bool _usesSpinner;
  /// <summary>
  /// The setter also pushes the flag to Board, which already exists because the GameData base
  /// constructor creates it before this constructor body runs.
  /// </summary>
  public bool UsesSpinner {
    get { return _usesSpinner; }
    set {
      _usesSpinner = value;
      Board.UsesSpinner = value;
    }
  }

  public Game(Match match) {
    WinScore = match.WinScore;
    Variant = match.Variant;
    if (Variant == Match.VariantType.Fives) {
      UsesSpinner = true;
    }
    else {
      UsesSpinner = false;
    }
  }

  // Utility
  public static int RoundToNearestFive(int num) {
    // Remainders up to 2 round down and others round up: 12 gives 10, 13 gives 15 and 25 stays 25.
    if (num % 5 <= 2) {
      return num - (num % 5);
    }
    else {
      return num + (5 - (num % 5));
    }
  }

  //                                                                      Flows
  public virtual void NewGame() {

    Board.BoardCount = 0;
    GoodGuy.Score = 0;
    BadGuy.Score = 0;
    Round = 1;
    Step = 0;
    IsOver = false;

    NewRound();
  }

  public void ResetGame() {
    Board.Spinner = Bone.EmptySpinner;
    Board.ForEachBranch((branch, branchSide) => {
      branch.Clear();
    });
    Boneyard.Clear();
    GoodGuy.Bones.Clear();
    BadGuy.Bones.Clear();

    Board.Clear();
  }

  public void GameWon() {
    IsOver = true;

    PostNotification(NotificationType.GameOver);
  }

  public void NewRound() {
    PostNotification(NotificationType.NewRound);
    Board.Clear();

    Deal();
    GoodGuy.Bones.Sort();
    BadGuy.Bones.Sort();

    Step++;

    // The highest bone decides who starts in round 1, and after a locked Fives round. Otherwise
    // Fives keeps whoever is current, and the other variants alternate.
    if (Round == 1 || (gameLocked && Variant == Match.VariantType.Fives)) {
      DetermineFirstPlayerByHighestBone();
      MustPlayHighestBoneThisTurn = true;
    }
    else if (Variant != Match.VariantType.Fives) {
      IsGoodGuysTurn = !DidGoodGuyStartThisRound;
    }

    // Stored after the starter is chosen, because the next non-Fives round alternates from this
    // value.
    DidGoodGuyStartThisRound = IsGoodGuysTurn;

    PostNotification(NotificationType.HandDealt);
    OpponentPlayIfFirst();
  }

  public virtual void OpponentPlayIfFirst() {}

  public virtual void Deal() {
    // Shuffles a copy of the full set and moves the first Domino.BoneyardSize bones out to the
    // boneyard, then deals Domino.HandSize bones to each player in turn. In Block the boneyard
    // slots hold spaces instead, so those bones are out of play and nothing can be drawn.
    List<Bone> bones = new List<Bone>();
    foreach (Bone bone in Bones.Values) {
      bones.Add(bone);
    }
    bones.Shuffle();

    Boneyard = new Boneyard(Domino.BoneyardSize);
    for (int ix = 0; ix < Domino.BoneyardSize; ix++) {
      Bone nextBone = bones[0];
      if (Variant == Match.VariantType.Block) {
        Boneyard.Add(Bone.BoneyardSpace);
      }
      else {
        Boneyard.Add(nextBone);
      }
      bones.RemoveAt(0);
    }

    GoodGuy.Bones.Clear();
    BadGuy.Bones.Clear();
    bool redeal = false;

    int doubles1, doubles2;
    doubles1 = doubles2 = 0;

    for (int ix = 0; ix < Domino.HandSize; ix++) {
      Bone nextBone = bones[0];
      if (nextBone.IsDouble) {
        doubles1++;
      }
      GoodGuy.Bones.Add(nextBone);
      bones.RemoveAt(0);

      nextBone = bones[0];
      if (nextBone.IsDouble) {
        doubles2++;
      }
      BadGuy.Bones.Add(nextBone);
      bones.RemoveAt(0);

      // Four doubles in either hand restart the whole deal recursively, rebuilding the boneyard
      // and both hands. The pool must hold at least BoneyardSize plus twice HandSize bones.
      if (doubles1 > 3 || doubles2 > 3) {
        redeal = true;
        break;
      }
    }

    if (redeal) {
      Deal();
    }
  }

  public void PlayerWentOut() {
    // The current player went out, so the other hand's pips score for them: 6:4 and 2:1 give 13,
    // or 15 in Fives.
    Player loser = (IsGoodGuysTurn) ? BadGuy : GoodGuy;
    int points = 0;
    foreach (Bone bone in loser.Bones) {
      points += bone.ValueTotal;
    }
    if (Variant == Match.VariantType.Fives) {
      points = RoundToNearestFive(points);
    }

    CurrentPlayer.Score += points;
    MostRecentScore = points;

    if (loser == GoodGuy) {
      PostNotification(NotificationType.BadGuyWonRound);
    }
    else {
      PostNotification(NotificationType.GoodGuyWonRound);
    }

    // Clearing the lock flag means a following Fives round keeps IsGoodGuysTurn unchanged, so
    // whoever went out starts it.
    gameLocked = false;

    EndRound();
  }

  public void EndRound() {
    ResetGame();
    Round++;

    if (GoodGuy.Score >= WinScore || BadGuy.Score >= WinScore) {
      GameWon();
    }
    else {
      NewRound();
    }
  }

  public void DetermineFirstPlayerByHighestBone() {
    // A double beats any non-double, two doubles compare pips, and two non-doubles compare totals.
    // The strict comparison gives ties to BadGuy: 6:3 against 5:4, both 9, lets BadGuy start.
    Bone highestBone1 = HighestBoneForPlayer(GoodGuy);
    Bone highestBone2 = HighestBoneForPlayer(BadGuy);

    if (highestBone1.IsDouble) {
      if (highestBone2.IsDouble) {
        IsGoodGuysTurn = (highestBone1.DoubleValue > highestBone2.DoubleValue);
      }
      else {
        IsGoodGuysTurn = true;
      }
    }
    else if (highestBone2.IsDouble) {
      IsGoodGuysTurn = false;
    }
    else {
      IsGoodGuysTurn = highestBone1.ValueTotal >
          highestBone2.ValueTotal;
    }
  }

  public Bone HighestBoneForPlayer(Player player) {
    // Starts as the default struct, so a player with no bones gets a zero-pip bone with IsDouble
    // false. Otherwise the highest double wins, with the largest-total non-double as the fallback.
    Bone highestBone = new Bone();
    if (!HighestDoubleForPlayer(ref highestBone, player)) {
      HighestNonDoubleForPlayer(ref highestBone, player);
    }
    return highestBone;
  }

  public bool HighestDoubleForPlayer(
      ref Bone highestDouble,
      Player player) {
    int highestValue = -1;
    bool found = false;
    foreach (Bone bone in player.Bones) {
      if (bone.IsDouble && bone.DoubleValue > highestValue) {
        highestValue = bone.DoubleValue;
        highestDouble = bone;
        found = true;
      }
    }
    return found;
  }

  public bool HighestNonDoubleForPlayer(
      ref Bone highestBone,
      Player player) {
    int highestValue = -1;
    bool found = false;
    foreach (Bone bone in player.Bones) {
      // Strict > keeps the first of equal totals in hand order.
      if (!bone.IsDouble && bone.ValueTotal > highestValue) {
        highestValue = bone.ValueTotal;
        highestBone = bone;
        found = true;
      }
    }
    return found;
  }

  public override void CalculateAll() {
    base.CalculateAll();
    if (Round == 1 || (gameLocked && Variant == Match.VariantType.Fives)) {
      MustPlayHighestBoneThisTurn = true;
    }
  }

  public void EndTurnWithPlay(bool played) {
    // DEBUG
    if(GameController.Instance.IsMultiplayer) {
      AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging,
          AnalyticsKey.CheatDebuggingEvent, "end-turn");
    }

    MustPlayHighestBoneThisTurn = false;
    if (played) {
      // handle board count scoring
      if (Variant == Match.VariantType.Fives) {
        Board.CalculateBoardCount();
        // Fives scores the board count only when it is a positive multiple of five, so 15 scores
        // 15 while 12 or 0 scores nothing. Reaching WinScore ends the game at once, without
        // passing the turn.
        if (Board.BoardCount % 5 == 0 && Board.BoardCount > 0) {
          CurrentPlayer.Score += Board.BoardCount;
          MostRecentScore = Board.BoardCount;
          if (IsGoodGuysTurn) {
            PostNotification(NotificationType.GoodGuyScored);
          }
          else {
            PostNotification(NotificationType.BadGuyScored);
          }
          if (CurrentPlayer.Score >= WinScore) {
            GameWon();
            return;
          }
        }
      }
      // handle player out
      if (CurrentPlayer.Bones.Count == 0) {
        PlayerWentOut();
        return;
      }
    }
    else {
      PlayerPasses(CurrentPlayer);
    }

    Player opponent = (IsGoodGuysTurn) ? BadGuy : GoodGuy;
    Board.CalculateHeads();

    // Boneyard.Count counts only real bones, so after a Block deal it is 0. When the opponent is
    // stuck with nothing to draw, a stuck current player locks the round; otherwise the opponent
    // passes and the current player moves again without the turn flipping.
    if (!PlayerCanPlay(opponent) && Boneyard.Count < 1) {
      if (!PlayerCanPlay(CurrentPlayer)) {
        LockedUp();
      }
      else {
        PlayerPasses(opponent);
        PlayAgain();
      }
    }
    else {
      IsGoodGuysTurn = !IsGoodGuysTurn;
      NextTurn();
      ShowBoneyardIfNecessary();
    }
  }

  public virtual void PlayAgain() {
    PostNotification(NotificationType.PlayAgain);
  }

  public void PlayerPasses(Player player) {
    if (player == GoodGuy) {
      PostNotification(NotificationType.GoodGuyPassed);
    }
    else {
      PostNotification(NotificationType.BadGuyPassed);
    }
  }

  public virtual void NextTurn() {
    Step++;
    PostNotification(NotificationType.NewTurn);
  }

  public void PlayOnBranchSide(Bone bone, BranchSide branchSide) {
    // Contains is false for sentinels, so only real bones leave the hand; the whole turn
    // resolution then runs inside EndTurnWithPlay.
    if (CurrentPlayer.Bones.Contains(bone)) {
      CurrentPlayer.Bones.Remove(bone);
    }
    Board.AddBoneToBranchSide(bone, branchSide);
    Step++;
    if (IsGoodGuysTurn) {
      PostNotification(NotificationType.GoodGuyPlayedBone);
    }
    else {
      PostNotification(NotificationType.BadGuyPlayedBone);
    }
    EndTurnWithPlay(true);
  }

  public bool PlayerCanPlay(Player player) {
    return Board.MatchBonesToHeads(player.Bones);
  }

  public void PlayerDrawBoneFromBoneyard(
      Player player,
      Bone bone,
      bool flip) {
    // The lookup uses Bone equality, and a bone not found in the boneyard makes the call do
    // nothing. The slot becomes a space, so other indices stay valid.
    int boneyardIndex = Boneyard.IndexOf(bone);
    if (boneyardIndex == -1) {
      return;
    }

    player.Bones.Add(bone);
    Boneyard.RemoveAtIndex(boneyardIndex);
    Step++;

    if (IsGoodGuysTurn) {
      player.Bones.Sort();
      if (flip) {
        PostNotification(NotificationType.GoodGuyDrewFromBoneyard);
      }
      else {
        // DEBUG
        AnalyticsManager.Instance.TrackEvent(AnalyticsKey.CheatDebugging,
            AnalyticsKey.CheatDebuggingEvent, "boneyard-draw");
        PostNotification(NotificationType.GoodGuyDrewFromBoneyardDontFlip);
      }

      // This runs only for GoodGuy's draws. When no real bones remain, the boneyard is hidden and,
      // if the hand still cannot play, the turn ends as a pass; otherwise the remaining slots are
      // shuffled again.
      if (Boneyard.IndexOfRandomBone() == -1) {
        PostNotification(NotificationType.BoneyardShouldHide);
        if (!PlayerCanPlay(player)) {
          EndTurnWithPlay(false);
        }
      }
      else {
        ScrambleBoneyard();
      }
    }
    else {
      PostNotification(NotificationType.BadGuyDrewFromBoneyard);
    }
  }

  void ScrambleBoneyard() {
    Boneyard.Scramble();
    PostNotification(NotificationType.BoneyardScrambled);
  }

  public void ShowBoneyardIfNecessary() {
    // The boneyard opens only on GoodGuy's turn, when that hand cannot play, bones remain and a
    // spinner is on the board; it is scrambled before it is shown.
    bool isGoodGuysTurn = IsGoodGuysTurn;
    bool playerCanPlay = PlayerCanPlay(GoodGuy);
    bool boneyardStillHasBones = Boneyard.Count > 0;
    bool spinnerIsNotEmpty = !Board.Spinner.IsEmptySpinner;

    if (isGoodGuysTurn && (playerCanPlay == false) &&
        boneyardStillHasBones && spinnerIsNotEmpty) {
      ScrambleBoneyard();
      PostNotification(NotificationType.BoneyardShouldShow);
    }
  }

  public void LockedUp() {
    // Count up the points for each player
    int points1, points2;
    points1 = points2 = 0;
    foreach (Bone bone in GoodGuy.Bones) {
      points1 += bone.ValueTotal;
    }
    foreach (Bone bone in BadGuy.Bones) {
      points2 += bone.ValueTotal;
    }

    // The lower hand scores the difference: GoodGuy holding 8 pips against BadGuy's 20 gives
    // GoodGuy 12, or 10 in Fives. An exact tie scores 0 but still posts LockedAndGoodGuyScored.
    int points = Mathf.Abs(points1 - points2);
    if (Variant == Match.VariantType.Fives) {
      points = RoundToNearestFive(points);
    }

    if (points2 > points1) {
      GoodGuy.Score += points;
      MostRecentScore = points;
      PostNotification(NotificationType.LockedAndGoodGuyScored);
    }
    else if (points1 > points2) {
      BadGuy.Score += points;
      MostRecentScore = points;
      PostNotification(NotificationType.LockedAndBadGuyScored);
    }
    else {
      MostRecentScore = 0;
      PostNotification(NotificationType.LockedAndGoodGuyScored);
    }

    // Setting the lock flag makes the next Fives round choose its starter by highest bone again.
    gameLocked = true;
    EndRound();
  }

  // ===========================================================================
  // Private
  // ===========================================================================
  protected void PostNotification(NotificationType type) {
    // Listeners receive a Copy instead of this object, with separate hand and boneyard lists, so
    // later moves do not change data already sent.
    GameData gameData = Copy();
    NotificationCenter.Instance.PostNotification(type, gameData);
  }
}
