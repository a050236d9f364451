using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Jobs 10-13 (a game against the computer set up, played out by dragging tiles, left and resumed; the
/// tutorial), each from the start as a new user drives it, then the drops that must send a tile back.
/// </summary>
public class SinglePlayerTests
{
    const string Board = "320 608";

    /// <summary>Types the lines and returns the screen after them.</summary>
    static string After(GameProcess device, params string[] lines)
    {
        device.Type("", 0, lines);
        return device.Screen();
    }

    /// <summary>A new device: Welcome > Play Now starts the tutorial.</summary>
    static GameProcess Tutorial(ServerProcess server)
    {
        var device = GameProcess.OnWelcome(server);
        device.See("Whoever has the highest double goes first", "tap PlayNowButton");
        return device;
    }

    /// <summary>A new device on the game list as a guest: the tutorial is left and the account prompt answered.</summary>
    static GameProcess Guest(ServerProcess server)
    {
        GameProcess device = Tutorial(server);
        device.See("\"Exit\"", "back");
        device.See("\"Play as Guest\"", "tap _secondButton");
        device.See("view: GameListViewController", "tap cancelButton", "wait 1");
        return device;
    }

    /// <summary>New > Single Player > Match Setup, the three choices, Start Game; returns the dealt game.</summary>
    static string NewGame(GameProcess device, string variant, string points, string difficulty)
    {
        device.See("view: MatchSetupViewController", "tap RightNewButton", "wait 2", "tap singlePlayerButton", "wait 2");
        device.See("view: GameViewController", "tap " + variant, "tap " + points, "tap " + difficulty, "tap StartGameButton");
        return device.See("PlayerScoreText", "wait 4");
    }

    /// <summary>The face-up tiles in the hand, the row at y 80.</summary>
    static List<string> Hand(string screen)
    {
        return Regex.Matches(screen, @"\[dominoNS \w+ \w+\] (BoneView-\d+) \(\d+, 80\)").Select(m => m.Groups[1].Value).ToList();
    }

    /// <summary>The tiles laid on the board (they cast a shadow on it).</summary>
    static List<string> Placed(string screen)
    {
        return Regex.Matches(screen, @"\[domino(?:NS|EW) \w+ \w+ shadow(?:NS|EW)\] (BoneView-\d+)").Select(m => m.Groups[1].Value).OrderBy(t => t).ToList();
    }

    static int Y(string screen, string name) { return At(screen, name, 2); }

    static int At(string screen, string name, int axis) { return int.Parse(Regex.Match(screen, name + @" \((\d+), (\d+)\)").Groups[axis].Value); }

    static bool MyTurn(string screen) { return Y(screen, "BulletPoint") == Y(screen, "PlayerNameText") + 10; }

    static int Pips(string sprite) { return sprite == "blank" ? 0 : sprite[3] - '0'; }

    /// <summary>
    /// On the player's turn (the bullet beside the player's name): drags hand tiles that share a number with the
    /// board onto it until one stays there, else taps a face-down boneyard tile. Returns the screen after the turn.
    /// </summary>
    static string Turn(GameProcess device, string screen)
    {
        if (!MyTurn(screen)) return After(device, "wait 1");
        // The numbers on the board. A dropped tile that goes back matches no open end, so its numbers are not tried
        // again this turn.
        var open = new HashSet<int>(Regex.Matches(screen, @"\[domino(?:NS|EW) (\w+) (\w+) shadow").SelectMany(m => new[] { Pips(m.Groups[1].Value), Pips(m.Groups[2].Value) }));
        bool empty = open.Count == 0;
        foreach (System.Text.RegularExpressions.Match m in Regex.Matches(screen, @"\[dominoNS (\w+) (\w+)\] (BoneView-\d+) \(\d+, 80\)"))
        {
            int a = Pips(m.Groups[1].Value), b = Pips(m.Groups[2].Value);
            if (!empty && !open.Contains(a) && !open.Contains(b)) continue;
            screen = After(device, "drag " + m.Groups[3].Value + " " + Board, "wait 0.8");
            if (!Hand(screen).Contains(m.Groups[3].Value) || !MyTurn(screen)) return screen;
            open.Remove(a);
            open.Remove(b);
        }
        var boneyard = Regex.Match(screen, @"\[dominoBackNS blank blank\] (BoneView-\d+) \(\d+, \d+\)\r?$", RegexOptions.Multiline);
        return boneyard.Success ? After(device, "tap " + boneyard.Groups[1].Value, "wait 1.5") : After(device, "wait 1");
    }

    /// <summary>Drags the tile to the spot until it lies on the board (drags while the board moves are ignored).</summary>
    static string Drop(GameProcess device, string tile, string spot = Board)
    {
        string screen = "";
        for (int i = 0; i < 20 && !Placed(screen).Contains(tile); i++) screen = After(device, "drag " + tile + " " + spot, "wait 1.5");
        Assert.True(Placed(screen).Contains(tile), tile + " not played:\n" + device.Output);
        return screen;
    }

    static string PlayUntil(GameProcess device, string text, string screen) { return PlayUntil(device, s => s.Contains(text), screen); }

    static string PlayUntil(GameProcess device, System.Func<string, bool> done, string screen)
    {
        var clock = Stopwatch.StartNew();
        while (!done(screen))
        {
            Assert.True(clock.Elapsed.TotalMinutes < 8, "not reached:\n" + device.Output);
            screen = Turn(device, screen);
        }
        return screen;
    }

    static int Number(string screen, string label) { return int.Parse(Regex.Match(screen, "\"(\\d+)\" " + label).Groups[1].Value); }

    [Fact]
    public void Job10_MatchSetupStartsADealtGameWithTheChoicesAndRemembersThem()
    {
        using (var server = new ServerProcess())
        using (GameProcess device = Guest(server))
        {
            string game = NewGame(device, "Draw", "High", "Hard");
            Assert.Contains("sprite \"boardFrame-draw\"", game);
            Assert.Contains("sprite \"matchType-draw-200\"", game);
            Assert.Contains("label \"Hard Computer\" OpponentNameText", game);
            Assert.Equal(7, Hand(game).Count);

            string setup = device.See("view: MatchSetupViewController", "back", "wait 2", "tap RightNewButton", "wait 2", "tap singlePlayerButton");
            Assert.Contains("button \"Draw\" selected Draw", setup);
            Assert.Contains("button \"200\" selected High", setup);
            Assert.Contains("button \"Hard\" selected Hard", setup);
        }
    }

    /// <summary>
    /// A Block game against the Easy computer at 48 all, a round just dealt, saved as the game list keeps it (a
    /// whole game to 50 takes the device many minutes).
    /// </summary>
    static void SaveBlockGameNearItsEnd(string folder)
    {
        string prefs = Path.Combine(folder, "playerprefs.json"), now = System.DateTime.Now.ToString(CultureInfo.InvariantCulture);
        const string game = "r:5;t:1;u:1;l:0;v:0;g:48;b:48;m:0;z:60;p:;o:66,65,64,63,62,61,60;a:55,54,53,52,51,50,44;n:;s:;e:;w:;y:";
        var match = new JsonObject
        {
            ["player_uuid"] = null, ["difficulty"] = 0, ["player_score"] = 48, ["ai_score"] = 48, ["updated"] = now, ["created"] = now,
            ["mask"] = 260, ["match_data"] = new JsonObject { ["ges"] = new JsonArray(new JsonObject { ["e"] = "LGNN", ["g"] = game }), ["id"] = "self", ["o"] = false },
        };
        JsonNode all = JsonNode.Parse(File.ReadAllText(prefs));
        all["LocalUser.AIMatchesPrefsKey"] = new JsonObject { ["t"] = "s", ["v"] = new JsonArray(match).ToJsonString() };
        File.WriteAllText(prefs, all.ToJsonString());
    }

    [Fact]
    public void Job11_ABlockGameAgainstTheEasyComputerIsPlayedOutAndRematched()
    {
        using (var server = new ServerProcess())
        {
            string folder;
            using (GameProcess device = Guest(server)) folder = device.DataFolder;
            SaveBlockGameNearItsEnd(folder);
            using (var device = new GameProcess(server, folder))
            {
                string game = device.See("PlayerScoreText", "wait 6", "tap GameCell(Clone)", "wait 5");
                Assert.Contains("sprite \"matchType-block-50\"", game);
                string over = PlayUntil(device, "rematchButton", game);
                int mine = Number(over, "playerScoreLabel"), theirs = Number(over, "opponentScoreLabel");
                Assert.True(System.Math.Max(mine, theirs) >= 50, over);
                Assert.Contains(mine > theirs ? "\"YOU WIN!\" resultText" : "\"YOU LOSE!\" resultText", over);

                string again = device.See("\"0\" OpponentScoreText", "tap rematchButton", "wait 4");
                Assert.Contains("\"0\" PlayerScoreText", again);
                Assert.DoesNotContain("rematchButton", again);
            }
        }
    }

    [Fact]
    public void Job12_AGameLeftMidwayIsListedAndResumesWhereItWasAfterARestart()
    {
        using (var server = new ServerProcess())
        {
            string folder, left;
            using (GameProcess device = Guest(server))
            {
                folder = device.DataFolder;
                string screen = NewGame(device, "Fives", "Low", "Easy");
                List<string> dealt = Hand(screen);
                screen = PlayUntil(device, s => Placed(s).Intersect(dealt).Any(), screen);
                left = PlayUntil(device, s => MyTurn(s) && Placed(s).Count > Placed(screen).Count, After(device, "wait 2"));
                device.See("button \"Easy Computer\"", "back", "wait 2");
            }
            using (var device = new GameProcess(server, folder))
            {
                device.See("button \"Easy Computer\"", "wait 6");
                string resumed = device.See("PlayerScoreText", "tap GameCell(Clone)", "wait 5");
                Assert.Equal(Hand(left).OrderBy(t => t), Hand(resumed).OrderBy(t => t));
                Assert.Equal(Placed(left), Placed(resumed));
            }
        }
    }

    [Fact]
    public void Job13_TheTutorialStepsThroughItsScriptedPlaysToDone()
    {
        using (var server = new ServerProcess())
        using (GameProcess device = Tutorial(server))
        {
            // The scripted deal: 6-6, 6-4, 4-2, 2-2, 2-1, 2-0, 1-1 (BoneView-27, 25, 12, 5, 4, 3, 2); the 3-0 is drawn.
            Assert.Contains("\"New Round\" juiceBoxText", device.Output);
            device.See("Now play a domino that matches one of the ends", "drag BoneView-27 " + Board);
            device.See("You score by making the ends of the board equal a multiple of five", "drag BoneView-25 " + Board);
            string screen = device.See("When you can't play, draw from the boneyard", "drag BoneView-12 " + Board);
            Assert.Equal(5, Number(screen, "PlayerScoreText"));
            device.See("[dominoNS pip3ns blank] BoneView-6", "tap BoneView-6");
            Drop(device, "BoneView-6", At(screen, "BoneView-18", 1) + " " + Y(screen, "BoneView-18"));
            device.See("Doubles are played sideways", "wait 1");
            Drop(device, "BoneView-3");
            device.See("The first double played each round is the Spinner", "wait 1");
            Drop(device, "BoneView-5");
            Drop(device, "BoneView-4");
            device.See("Play your last domino to end the round!", "wait 1");
            Drop(device, "BoneView-2");
            device.See("You start the next round with any domino you want", "wait 1");
            Drop(device, "BoneView-20");
            device.See("doneButton", "wait 1");
            device.See("view: GameListViewController", "tap doneButton");
        }
    }

    [Fact]
    public void WrongDropsSendTheTileBackToTheHand()
    {
        using (var server = new ServerProcess())
        using (GameProcess device = Tutorial(server))
        {
            // The first play must be the highest tile: another one goes back and the arrow points at the 6-6.
            string screen = device.See("sprite \"arrow\" ArrowGO", "drag BoneView-25 " + Board);
            Assert.Equal(At(screen, "BoneView-27", 1), At(screen, "ArrowGO", 1));
            Assert.Contains("BoneView-25", Hand(After(device, "wait 1")));
            // Let go over the hand, the 6-6 stays there.
            Assert.Contains("BoneView-27", Hand(After(device, "drag BoneView-27 60 150", "wait 1")));
            device.See("Now play a domino that matches one of the ends", "drag BoneView-27 " + Board);
            // The 1-1 matches no open end.
            Assert.Contains("BoneView-2", Hand(After(device, "drag BoneView-2 " + Board, "wait 1.5")));
            Assert.Equal(new[] { "BoneView-26", "BoneView-27" }, Placed(device.Screen()));
        }
    }
}
