/*
 * Checks the dominoes rules in process against the game's own Game, AIGame and GameData classes.
 * Load turns a position in GameData's text form into a live game, filling the boneyard with every
 * bone the text leaves unplaced. Play and Ends then move bones and read the open values, so most
 * tests are a position, a few plays and the expected ends or scores. Observe hooks
 * NotificationCenter for the length of one call, which lets tests read the dealt hands or catch
 * the game-over event. The computer tests run AIGame's Strategy for single choices and for whole
 * games played out to the target score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's rules through Game, AIGame and GameData as the game screen drives them. Positions are
/// written in GameData's text form and loaded the way a saved game is loaded.
/// </summary>
[Collection("InProcess")]
public class GameRulesTests
{
    /// <summary>
    /// xUnit builds the class anew for each test; the null check keeps later tests from adding a
    /// second controller.
    /// </summary>
    public GameRulesTests()
    {
        // Game.EndTurnWithPlay asks the scene's GameController whether the match is multiplayer.
        if (GameController.Instance == null)
        {
            GameObject controller = new GameObject("GameController");
            controller.AddComponent<GameController>();
            controller.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the same object it was given, so a caller passing an AIMatch can cast the result
    /// back, as the computer tests do.
    /// </summary>
    static Match NewMatch(Match match, Match.VariantType variant)
    {
        match.Variant = variant;
        match.WinScoreLevel = Match.WinScoreLevelType.Low;
        return match;
    }

    /// <summary>
    /// Bones the text doesn't place go to the boneyard, except in Block, where they are out of play.
    /// </summary>
    static T Load<T>(T game, string text) where T : Game
    {
        // Placed keys come from the pairs starting with p, a, o, n, e, s or w, with the
        // two-character label cut off; for r:1;t:0;o:64,10;a:63,52 that is 64, 10, 63 and 52, and
        // the other 24 bones are appended as y:. Text that already has y: is left as written.
        if (!text.Contains("y:") && game.Variant != Match.VariantType.Block)
        {
            IEnumerable<string> placed = text.Split(';').Where(pair => "paonesw".Contains(pair[0]))
                .SelectMany(pair => pair.Substring(2).Split(','));
            text += ";y:" + string.Join(",", game.Bones.Values.Select(bone => bone.Key).Except(placed));
        }
        game.FormatWithGameData(new GameData(text));
        game.CalculateAll();
        return game;
    }

    static Game Load(Match.VariantType variant, string text)
    {
        return Load(new Game(NewMatch(new Match(), variant)), text);
    }

    static void Play(Game game, string key, BranchSide side)
    {
        game.PlayOnBranchSide(game.Bones[key], side);
    }

    /// <summary>
    /// The value to match at North, East, South and West, "-" where no bone can be played.
    /// </summary>
    static string Ends(GameData game)
    {
        var ends = new List<string>();
        game.Board.ForEachBranchSide(side => {
            Head head = game.Board.HeadAtBranchSide(side);
            ends.Add(head == null ? "-" : head.Value.ToString());
        });
        return string.Join(" ", ends);
    }

    /// <summary>
    /// Any double outranks any other tile: 00 ranks 100 while 64 ranks only 10, which is why
    /// o:64,10 loses the lead to a:63,00 below.
    /// </summary>
    static int Rank(Bone bone)
    {
        return bone.IsDouble ? 100 + bone.DoubleValue : bone.ValueTotal;
    }

    /// <summary>
    /// The finally removes the listeners even when an assertion inside run fails, so no listener is
    /// left behind for the next test.
    /// </summary>
    static void Observe(OnNotificationDelegate listener, NotificationType[] types, Action run)
    {
        foreach (NotificationType type in types) NotificationCenter.Instance.AddListener(listener, type);
        try { run(); }
        finally { foreach (NotificationType type in types) NotificationCenter.Instance.RemoveListener(listener, type); }
    }

    [Theory]
    [InlineData(Match.VariantType.Fives)]
    [InlineData(Match.VariantType.Draw)]
    [InlineData(Match.VariantType.Block)]
    public void DealGivesSevenEachRedealsOverThreeDoublesAndTheHighestTileLeads(Match.VariantType variant)
    {
        AIGame game = new AIGame((AIMatch)NewMatch(new AIMatch(), variant));
        GameData dealt = null;
        Bone? lead = null;
        var hands = new HashSet<string>();
        // The first notification after the reset is taken as the deal; lead records the spinner
        // once the computer plays, which is then its opening tile.
        OnNotificationDelegate listener = note => {
            // Later rounds can follow at once in Block, where the computer may play the round out.
            if (dealt == null) dealt = (GameData)note.userInfo;
            else if (lead == null && note.type == NotificationType.BadGuyPlayedBone) lead = ((GameData)note.userInfo).Board.Spinner;
        };
        Observe(listener, new[] { NotificationType.HandDealt, NotificationType.BadGuyPlayedBone }, () => {
            for (int deal = 0; deal < 300; deal++)
            {
                dealt = null;
                lead = null;
                game.NewGame();
                Assert.Equal(7, dealt.GoodGuy.Bones.Count);
                Assert.Equal(7, dealt.BadGuy.Bones.Count);
                hands.Add(dealt.GoodGuy.Bones.ToString());
                // Block deals no boneyard, so its count is 0 and only the 14 hand bones are in
                // play; the other variants leave the 14 undealt bones in the boneyard.
                Assert.Equal(variant == Match.VariantType.Block ? 0 : 14, dealt.Boneyard.Count);
                var keys = dealt.GoodGuy.Bones.Cast<Bone>().Concat(dealt.BadGuy.Bones.Cast<Bone>())
                    .Concat(dealt.Boneyard.Cast<Bone>().Where(bone => !bone.IsABoneyardSpace)).Select(bone => bone.Key);
                Assert.Equal(variant == Match.VariantType.Block ? 14 : 28, keys.Distinct().Count());
                // More than three doubles in a hand forces a redeal, so no accepted deal shows
                // four; 300 deals make such a hand likely to come up.
                Assert.True(dealt.GoodGuy.Bones.Cast<Bone>().Count(bone => bone.IsDouble) <= 3);
                Assert.True(dealt.BadGuy.Bones.Cast<Bone>().Count(bone => bone.IsDouble) <= 3);

                Bone goodBest = dealt.GoodGuy.Bones.Cast<Bone>().OrderByDescending(Rank).First();
                Bone badBest = dealt.BadGuy.Bones.Cast<Bone>().OrderByDescending(Rank).First();
                // Equal ranks, such as 63 against 54, are expected to give the computer the lead.
                Assert.Equal(Rank(goodBest) > Rank(badBest), dealt.IsGoodGuysTurn);
                // The computer leads at once with its highest tile; the player is held to theirs.
                if (dealt.IsGoodGuysTurn)
                {
                    Assert.True(game.Board.Spinner.IsEmptySpinner);
                    Assert.True(game.MustPlayHighestBoneThisTurn);
                }
                else
                {
                    Assert.Equal(badBest, lead);
                }
            }
        });
        // Over 250 different hands in 300 deals shows the deal is not repeated.
        Assert.True(hands.Count > 250); // shuffled anew each deal

        // Without a double the higher pip total leads; any double beats it.
        Func<string, bool> goodGuyLeads = position => {
            Game fixedDeal = Load(variant, "r:1;t:0;" + position);
            fixedDeal.DetermineFirstPlayerByHighestBone();
            return fixedDeal.IsGoodGuysTurn;
        };
        Assert.True(goodGuyLeads("o:64,10;a:63,52"));
        Assert.False(goodGuyLeads("o:64,10;a:63,00"));
    }

    [Theory]
    [InlineData(Match.VariantType.Fives, "6 3 6 4", true)]
    [InlineData(Match.VariantType.Draw, "- 3 - 4", false)]
    public void EndsOpenFromTheFirstTileAndTheSpinnersNorthSouthAfterEastAndWest(Match.VariantType variant, string allPlayed, bool spinnerEndPlayable)
    {
        // Hands are o for the player and a for the computer, and plays alternate, so 66, 64 and 21
        // are the player's and 63 and 62 the computer's.
        Game game = Load(variant, "r:2;t:1;u:1;o:66,64,21;a:63,62,11");
        Play(game, "66", BranchSide.Spinner);
        Assert.Equal("- 6 - 6", Ends(game));
        Play(game, "63", BranchSide.East);
        Assert.Equal("- 3 - 6", Ends(game));
        Play(game, "64", BranchSide.West);
        // Once both East and West hold a bone, Fives opens North and South on the spinner's 6
        // while Draw keeps them shut.
        Assert.Equal(allPlayed, Ends(game));
        Assert.Equal(game.Bones["64"], game.Board.HeadAtBranchSide(BranchSide.West).Bone);
        Assert.Equal(spinnerEndPlayable, game.PlayerCanPlay(game.BadGuy)); // 62 fits only the spinner
        Assert.False(game.PlayerCanPlay(game.GoodGuy)); // 21 fits no end

        // A first tile that is not a double opens its top value East and its bottom value West only.
        game = Load(variant, "r:2;t:1;u:1;o:53,30,11;a:54,22");
        Play(game, "53", BranchSide.Spinner);
        Assert.Equal("- 5 - 3", Ends(game));
        Play(game, "54", BranchSide.East);
        Play(game, "30", BranchSide.West);
        Assert.Equal("- 4 - 0", Ends(game));
    }

    [Theory]
    [InlineData(Match.VariantType.Fives, 10, 5)]
    [InlineData(Match.VariantType.Draw, 0, 0)]
    public void FivesScoresTheOpenEndsOnMultiplesOfFiveWithDoublesCountingBothHalves(Match.VariantType variant, int goodScore, int badScore)
    {
        // The player opens with 55 and plays 52; the computer plays 51 and 22. Of the running
        // totals only 10 and 5 are multiples of five, so the player keeps 10 and the computer 5,
        // while Draw scores nothing for plays.
        Game game = Load(variant, "r:2;t:1;u:1;o:55,52,53;a:51,22,44");
        Play(game, "55", BranchSide.Spinner); // 10: a lone double counts once
        Play(game, "51", BranchSide.East);    // 1 + 10 = 11
        Play(game, "52", BranchSide.West);    // 1 + 2 = 3
        Play(game, "22", BranchSide.West);    // 1 + 4 = 5
        Assert.Equal(goodScore, game.GoodGuy.Score);
        Assert.Equal(badScore, game.BadGuy.Score);
    }

    [Theory]
    [InlineData(Match.VariantType.Fives, 15)]
    [InlineData(Match.VariantType.Draw, 14)]
    public void GoingOutScoresTheOpponentsPipsAndDealsTheNextRound(Match.VariantType variant, int points)
    {
        Game game = Load(variant, "r:2;t:1;u:1;p:66;o:65;a:11,32,43");
        Play(game, "65", BranchSide.East);
        Assert.Equal(points, game.GoodGuy.Score); // 14 pips, rounded to five in Fives
        Assert.Equal(0, game.BadGuy.Score);
        // Going out deals the next round straight away: the round moves from 2 to 3, the player
        // has a fresh hand of seven and the board is empty again.
        Assert.Equal(3, game.Round);
        Assert.False(game.IsOver);
        Assert.Equal(7, game.GoodGuy.Bones.Count);
        Assert.True(game.Board.Spinner.IsEmptySpinner);
        // In Fives the winner leads the next round; the other variants take turns leading.
        Assert.Equal(variant == Match.VariantType.Fives, game.IsGoodGuysTurn);
        Assert.False(game.MustPlayHighestBoneThisTurn);
    }

    [Fact]
    public void ABlockedOpponentPassesAndALockedRoundGoesToTheLighterHand()
    {
        // Ends start at 5 East and 6 West. After 61 the West end is 1; after 41 it is 4, and no
        // hand holds a 5 or a 4, so play locks. The player keeps 00, no pips, the computer 62 and
        // 33, 14 pips, and the lighter hand scores those 14.
        Game game = Load(Match.VariantType.Block, "r:2;t:1;u:1;p:66;e:65;o:61,41,00;a:62,33");
        Play(game, "61", BranchSide.West);
        Assert.True(game.IsGoodGuysTurn); // nothing fits 5 or 1 and Block has no boneyard
        Play(game, "41", BranchSide.West);
        Assert.True(game.gameLocked);
        Assert.Equal(14, game.GoodGuy.Score);
        Assert.Equal(0, game.BadGuy.Score);
        Assert.Equal(3, game.Round);
    }

    [Theory]
    [InlineData(Match.VariantType.Fives, "g:95;p:55;o:50,44;a:66,11", "50", 105)]
    [InlineData(Match.VariantType.Draw, "g:70;p:66;o:65;a:11,32,43", "65", 84)]
    public void ReachingTheTargetScoreEndsTheGame(Match.VariantType variant, string position, string key, int score)
    {
        Game game = Load(variant, "r:2;t:1;u:1;" + position);
        bool gameOver = false;
        Observe(note => gameOver = true, new[] { NotificationType.GameOver }, () => Play(game, key, BranchSide.East));
        Assert.Equal(score, game.GoodGuy.Score);
        Assert.True(game.IsOver);
        Assert.True(gameOver);
    }

    [Fact]
    public void EachDifficultyPicksALegalPlayAndTheyDiffer()
    {
        AIMatch match = (AIMatch)NewMatch(new AIMatch(), Match.VariantType.Fives);
        AIGame game = Load(new AIGame(match), "r:2;t:1;u:0;p:44;e:41;w:43;o:60,50,33,21,10,00;a:65,61,52,22,11");
        var plays = new List<Play>();
        foreach (AIMatch.DifficultyType difficulty in new[] { AIMatch.DifficultyType.Easy, AIMatch.DifficultyType.Normal, AIMatch.DifficultyType.Hard })
        {
            game.Difficulty = difficulty;
            Play play = game.Strategy.BestPlay();
            // The Strategy chooses for the player here: the bone must come from the player's hand
            // and match the head of the side it names.
            Assert.True(game.GoodGuy.Bones.Contains(play.Bone));
            Assert.True(play.Bone.MatchesHead(game.Board.HeadAtBranchSide(play.BranchSide)));
            plays.Add(play);
        }
        // 21 on the 1 end makes 5: Easy takes it, Normal and Hard weigh what it opens up.
        Assert.Equal(5, plays[0].Score);
        Assert.Equal(0, plays[1].Score);
        Assert.Equal(0, plays[2].Score);
        // Three distinct bone-and-side pairs means each difficulty chose a different play.
        Assert.Equal(3, plays.Select(play => play.Bone.Key + play.BranchSide).Distinct().Count());

        // With spinner 66 and only 11 and 22 in hand nothing fits, and BestPlay gives null.
        Assert.Null(Load(new AIGame(match), "r:2;t:1;u:1;p:66;o:11,22;a:33").Strategy.BestPlay());
        Play first = Load(new AIGame(match), "r:1;t:1;u:1;o:65,22,11;a:33").Strategy.BestFirstPlay();
        Assert.Equal(new Bone(2, 2), first.Bone); // round 1 leads with the highest double
        Assert.Equal(BranchSide.Spinner, first.BranchSide);
    }

    [Theory]
    [InlineData(Match.VariantType.Fives)]
    [InlineData(Match.VariantType.Draw)]
    [InlineData(Match.VariantType.Block)]
    public void ComputerGamesPlayOutLegallyToTheTarget(Match.VariantType variant)
    {
        AIMatch match = (AIMatch)NewMatch(new AIMatch(), variant);
        // The loop only makes the player's moves with Strategy, drawing a random boneyard bone
        // when it has no play; the computer's turns follow from the game itself.
        match.Difficulty = AIMatch.DifficultyType.Hard;
        AIGame game = new AIGame(match);
        OnNotificationDelegate check = note => {
            GameData data = (GameData)note.userInfo;
            // After every played bone, all 28 bones, or Block's 14, are still accounted for.
            Assert.Equal(variant == Match.VariantType.Block ? 14 : 28, data.CountGame());
            // Every bone on a branch carries the value left open by the one before it.
            data.Board.ForEachBranch((branch, side) => {
                int value = side == BranchSide.West ? data.Board.Spinner.BottomValue : data.Board.Spinner.TopValue;
                foreach (Bone bone in branch)
                {
                    Assert.True(bone.HasSuit(value));
                    value = bone.TopValue == value ? bone.BottomValue : bone.TopValue;
                }
            });
            // Only Fives ever opens North, and it only scores multiples of five.
            Assert.True(variant == Match.VariantType.Fives || data.Board.BranchOnSide(BranchSide.North).Count == 0);
            Assert.True(variant != Match.VariantType.Fives || (data.GoodGuy.Score % 5 == 0 && data.BadGuy.Score % 5 == 0));
        };
        Observe(check, new[] { NotificationType.GoodGuyPlayedBone, NotificationType.BadGuyPlayedBone }, () => {
            game.NewGame();
            for (int turn = 0; !game.IsOver; turn++)
            {
                // The cap of 2000 turns makes a game that never ends fail instead of hang.
                Assert.True(turn < 2000);
                // An empty spinner means a new round has begun and needs a lead.
                Play play = game.Board.Spinner.IsEmptySpinner ? game.Strategy.BestFirstPlay() : game.Strategy.BestPlay();
                if (play != null)
                {
                    game.PlayOnBranchSide(play.Bone, play.BranchSide);
                }
                else
                {
                    game.PlayerDrawBoneFromBoneyard(game.GoodGuy, game.Boneyard[game.Boneyard.IndexOfRandomBone()], true);
                }
            }
        });
        Assert.True(Math.Max(game.GoodGuy.Score, game.BadGuy.Score) >= game.WinScore);
    }

    [Fact]
    public void AListenerThatRemovesItselfWhileNotifiedLeavesTheOthersNotified()
    {
        var heard = new List<string>();
        OnNotificationDelegate leaving = null;
        // This listener removes itself while the post is still going through the listeners;
        // staying was added after it, so the expected order is leaving, then staying.
        leaving = note => { heard.Add("leaving"); NotificationCenter.Instance.RemoveListener(leaving, NotificationType.InviteReceivedInGame); };
        NotificationCenter.Instance.AddListener(leaving, NotificationType.InviteReceivedInGame);
        Observe(note => heard.Add("staying"), new[] { NotificationType.InviteReceivedInGame },
            () => NotificationCenter.Instance.PostNotification(NotificationType.InviteReceivedInGame));
        Assert.Equal(new[] { "leaving", "staying" }, heard);
    }

    [Fact]
    public void GameDataTextRoundTripsAndMirrorsForTheOpponent()
    {
        Game game = Load(Match.VariantType.Fives, "r:3;t:0;u:1;l:1;g:35;b:20;m:5;z:41;p:66;n:62;s:61,10;e:65,54;w:64;o:44,30;a:33,20");
        game.PlayerDrawBoneFromBoneyard(game.BadGuy, game.Boneyard[0], true);
        string text = game.Serialize();
        Assert.Contains("y:XX,", text);
        // Parsing the text and writing it again must give it back unchanged.
        Assert.Equal(text, new GameData(text).Serialize());

        Game loaded = Load(new Game(NewMatch(new Match(), Match.VariantType.Fives)), text);
        // The restored ends read 2 from n:62, 4 from e:65,54, 0 from s:61,10 and 4 from w:64.
        Assert.Equal("2 4 0 4", Ends(loaded));
        Assert.Equal(10, loaded.Board.BoardCount);
        Assert.Equal(game.BadGuy.Bones.ToString(), loaded.BadGuy.Bones.ToString());

        // The opponent reads the same text from its own seat.
        GameData.IsArchivingPlayerGoodGuy = false;
        try
        {
            GameData theirs = new GameData(text);
            Assert.Equal(game.BadGuy.Bones.ToString(), theirs.GoodGuy.Bones.ToString());
            // The scores g:35 and b:20 come back swapped for the other seat.
            Assert.Equal(20, theirs.GoodGuy.Score);
            Assert.Equal(35, theirs.BadGuy.Score);
            Assert.True(theirs.IsGoodGuysTurn);
        }
        finally
        {
            GameData.IsArchivingPlayerGoodGuy = true;
        }

        // A saved computer match keeps its creation date, which tells saved games apart.
        AIMatch match = new AIMatch();
        match.createdDate = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        Assert.Equal(match.createdDate, new AIMatch(match.SerializableFields()).createdDate);
    }
}
