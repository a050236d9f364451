using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the multiplayer jobs rest on, on the client's own models: match state from the server's
/// replies, written here as stubs/Server/Api.cs writes them (View, SeatDict, Timing), the turn data a
/// move sends read back from the other seat, and the blitz turn clock.
/// </summary>
[Collection("InProcess")]
public class MultiplayerRulesTests
{
    // LocalUser keeps prefs; a test run keeps them in a folder of its own (as AdsTests does).
    static MultiplayerRulesTests()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DOMINO_DATA")))
            Environment.SetEnvironmentVariable("DOMINO_DATA", System.IO.Directory.CreateTempSubdirectory("domino-tests").FullName);
    }

    static string Fmt(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture); }

    static string Seat(string name, int outcome, int score)
    {
        return "{\"player_uuid\":\"" + name + "-id\",\"username\":\"" + name + "\",\"facebook_id\":null,\"email_address\":\"" + name
            + "@example.com\",\"phone_number\":null,\"is_online\":\"\",\"has_password\":true,\"last_update\":\"" + Fmt(DateTime.UtcNow)
            + "\",\"status\":" + outcome + ",\"score\":" + score + ",\"last_played\":null,\"last_read_chats\":null,\"can_nudge\":false}";
    }

    /// <summary>Api.View: casual seats as a list of {"player":…}, blitz (mask 0x800) seats as a map by uuid.</summary>
    static string View(string current, int status, int mask, string data, params (string name, int outcome, int score)[] seats)
    {
        string players = (mask & 0x800) != 0 ? "{" + string.Join(",", seats.Select(s => "\"" + s.name + "-id\":" + Seat(s.name, s.outcome, s.score))) + "}"
            : "[" + string.Join(",", seats.Select(s => "{\"player\":" + Seat(s.name, s.outcome, s.score) + "}")) + "]";
        return "{\"match_uuid\":\"m1\",\"match_key\":\"k1\",\"created\":\"" + Fmt(DateTime.UtcNow) + "\",\"updated\":\"" + Fmt(DateTime.UtcNow)
            + "\",\"match_data\":" + data + ",\"current_player_uuid\":\"" + current + "-id\",\"players\":" + players + ",\"status\":" + status
            + ",\"mask\":" + mask + ",\"match_type\":1,\"rematch_uuid\":null,\"unread_chat_message_count\":2}";
    }

    /// <summary>The reply envelope as the server sends it, read by the client's JsonResponse.</summary>
    static LanroRia.JsonResponse Reply(string data, DateTime serverNow)
    {
        LanroRia.JsonResponse reply = null;
        new LanroRia.JsonResponse(r => reply = r).HandleResponse(new URLResponse("http://server/api/v2.8/call",
            "{\"response\":\"ok\",\"timestamp\":\"" + Fmt(serverNow) + "\",\"data\":" + data + "}", null, false));
        return reply;
    }

    /// <summary>A casual match as the game list builds it from the server's match, seen by the local player.</summary>
    static CasualMultiplayerMatch Casual(string local, string view)
    {
        LocalUser.Instance.uuid = local + "-id";
        return new CasualMultiplayerMatch(Reply(view, DateTime.UtcNow).Data);
    }

    /// <summary>Status, type, whose turn, opponent and the scores (local-opponent) as the client holds them.</summary>
    static string State(MultiplayerMatch m)
    {
        return m.status + " " + m.MatchType + " " + (m.isLocalParticipantsTurn ? "mine " : "theirs ") + m.OpponentUsername + " "
            + m.localParticipant.score + "-" + m.opponentParticipant.score;
    }

    static string BoardAndBoneyard(GameData game) { return string.Join(";", game.Serialize().Split(';').Where(pair => "pnsewy".Contains(pair[0]))); }

    [Fact]
    public void CasualMatchStatusTypeAndTurnComeFromTheServersMatch()
    {
        // Ann challenged Bea to Draw to 200 (mask 0x402); Bea sees a challenge, Ann to play.
        var match = Casual("bea", View("ann", 4, 0x402, "null", ("ann", 0, 0), ("bea", 0, 0)));
        Assert.Equal("Challenged Draw to 200 theirs ann 0-0", State(match));
        Assert.Equal(2, match.numberUnreadChats);

        // After Ann's move it is Bea's turn, and each score sits on its own seat.
        match = Casual("bea", View("bea", 1, 0x101, "null", ("ann", 0, 15), ("bea", 0, 5)));
        Assert.Equal("Open Fives to 100 mine ann 5-15", State(match));

        // Ann resigned: the match is over, Bea won, and it waits on Bea's side to be acknowledged.
        match = Casual("bea", View("bea", 8, 0x101, "null", ("ann", 1, 15), ("bea", 9, 5)));
        Assert.Equal("Quit Fives to 100 mine ann 5-15", State(match));
        Assert.True(match.localParticipant.DidIWin() && match.opponentParticipant.outcome == Participant.Outcome.Quit);

        // Ann's random match still waits for someone to join: Ann to play, no opponent yet.
        match = Casual("ann", View("ann", 0, 0x101, "null", ("ann", 0, 0)));
        Assert.Equal("Matching Fives to 100 mine Matching... 0-0", State(match));
    }

    [Fact]
    public void TurnDataAMoveSendsReadsBackAsTheSameGameFromTheOtherSeat()
    {
        // Game.EndTurnWithPlay asks the scene's GameController whether the match is multiplayer.
        if (GameController.Instance == null)
            new GameObject("GameController").AddComponent<GameController>().gameObject.SetActive(false);
        try
        {
            // Bea led the 6-6; Ann plays 6-3 on it, recorded by the game's GameSaver as the program records a turn.
            var annMatch = Casual("ann", View("ann", 1, 0x101, "null", ("ann", 0, 10), ("bea", 0, 5)));
            var ann = new MultiplayerGame(annMatch);
            ann.FormatWithGameData(new GameData("r:2;t:1;u:0;g:10;b:5;z:6;p:66;o:63,33,20,11,00,52,43;a:64,41,10,22,30,54;"
                + "y:21,31,32,40,42,44,50,51,53,55,60,61,62,65"));
            ann.CalculateAll();
            var saver = new GameSaver();
            saver.StartRecording();
            try { ann.PlayOnBranchSide(ann.Bones["63"], BranchSide.East); }
            finally { saver.StopRecording(); }
            Assert.Equal(25, ann.GoodGuy.Score);

            // What SubmitTurn puts on the match for makeAMove; the server keeps match_data as sent, the scores on
            // their seats, and hands the turn to next_player_uuid.
            annMatch.localParticipant.score = ann.GoodGuy.Score;
            annMatch.opponentParticipant.score = ann.BadGuy.Score;
            annMatch.step = ann.Step;
            annMatch.data = saver.ArchiveSavedGame();
            string sent = MiniJSON.Json.Serialize(annMatch.data);
            Assert.Equal("bea-id", annMatch.opponentParticipant.userUUID);

            var beaMatch = Casual("bea", View("bea", 1, 0x101, sent,
                ("ann", 0, annMatch.localParticipant.score), ("bea", 0, annMatch.opponentParticipant.score)));
            Assert.Equal("Open Fives to 100 mine ann 5-25", State(beaMatch));

            var bea = new MultiplayerGame(beaMatch);
            bea.FormatWithGameData(new GameSaver().UnarchiveSavedGame(beaMatch.data, 0));
            bea.CalculateAll();
            // Bea's hand is the one Ann saw as her opponent's, the scores and the turn are Bea's, the board is the same.
            Assert.Equal(ann.BadGuy.Bones + " / " + ann.GoodGuy.Bones, bea.GoodGuy.Bones + " / " + bea.BadGuy.Bones);
            Assert.Equal(new[] { 5, 25, annMatch.step }, new[] { bea.GoodGuy.Score, bea.BadGuy.Score, bea.Step });
            Assert.True(bea.IsGoodGuysTurn && !ann.IsGoodGuysTurn);
            Assert.Equal(BoardAndBoneyard(ann), BoardAndBoneyard(bea));
        }
        finally { GameData.IsArchivingPlayerGoodGuy = true; }
    }

    /// <summary>Reads a blitz/getMatchData reply through the completion FetchData runs on it.</summary>
    class FetchedBlitzMatch : BlitzMultiplayerMatch
    {
        public FetchedBlitzMatch(LanroRia.JsonResponse reply) { FetchDataCompletion(response => Assert.True(response.IsSuccess))(reply); }
    }

    [Fact]
    public void BlitzTurnTimeRunsToTheServersExpiryOnTheServersClock()
    {
        // Every reply sets the client's offset from the server's clock; this device runs an hour ahead.
        var setOffset = typeof(LanroRia.Client).GetMethod("GetServerTimeOffset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        DateTime server = DateTime.UtcNow.AddHours(-1);
        LocalUser.Instance.uuid = "bea-id";
        try
        {
            // Api.Timing: a turn expires 30 s (blitzTimePerTurn) plus the 2 s post-move padding after it starts.
            foreach (var (startedAgo, shown) in new[] { (0, 30f), (12, 18f), (31, 0f) })
            {
                DateTime start = server.AddSeconds(-startedAgo);
                string timing = "{\"expires\":\"" + Fmt(start.AddSeconds(32)) + "\",\"duration\":30,\"pre_move_padding\":1,\"post_move_padding\":2,"
                    + "\"last_update\":\"" + Fmt(start) + "\",\"last_moved\":\"" + Fmt(start) + "\"}";
                LanroRia.JsonResponse reply = Reply("{\"match\":" + View("ann", 1, 0x801, "null", ("ann", 0, 10), ("bea", 0, 0))
                    + ",\"timing\":" + timing + "}", server);
                setOffset.Invoke(null, new object[] { reply.ServerTime });
                var match = new FetchedBlitzMatch(reply);
                Assert.Equal("Open Fives to 100 theirs ann 0-10", State(match));
                Assert.Equal(30, match.TimerDuration);
                Assert.InRange(match.TimeRemaining, shown - 1f, shown);
            }
        }
        finally { LanroRia.Client.serverTimeOffset = TimeSpan.Zero; }
    }
}
