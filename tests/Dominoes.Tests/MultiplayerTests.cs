/*
 * Drives two signed-up devices against one server through casual and blitz multiplayer flows, and
 * checks screen text, the server log and device output. Two signs both devices up at once through
 * SignedUp. Challenge, PlayRandom and PairRandomly start games from the game list, PlayATile makes
 * a legal move by reading tile sprites and positions out of the screen text, and Resign ends a
 * game. Each test creates its own ServerProcess and disposes both devices inside it. Steps on a
 * and b are ordered so that one side sees the other's last action before it acts.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using RegexMatch = System.Text.RegularExpressions.Match;

/// <summary>
/// Jobs 14-20 (casual and blitz games, the game list, challenges, stats, chat, search): two devices against
/// one server stand-in, each driven from the start as a user would.
/// </summary>
public class MultiplayerTests
{
    /// <summary>
    /// A drag step on the list view with the arguments 320 -400. It is used before looking at the
    /// list for a change made by the other device.
    /// </summary>
    const string Refresh = "drag GameListView(Clone) 320 -400";

    /// <summary>A new device signed up as NAME (NAME@example.com), on its game list.</summary>
    static GameProcess SignedUp(ServerProcess server, string name)
    {
        var device = GameProcess.OnWelcome(server);
        // Each See names the screen text expected once its steps have run. The three calls go from
        // the sign-up form, to the username step, to the game list.
        device.See("\"Confirm\"", "tap SignupButton", "wait 1", "tap EmailButton", "wait 1",
            "type EmailInput " + name + "@example.com", "type PasswordInput secret1", "tap SubmitButton");
        device.See("view: MobileCreateUsernameViewController", "tap _secondButton", "wait 1");
        device.See("view: GameListViewController", "type UsernameInput " + name, "tap SubmitButton", "wait 2");
        return device;
    }

    /// <summary>
    /// Both sign-ups run at once on thread-pool tasks, and reading Result blocks until each one
    /// finishes. Index 0 holds the first name's device and index 1 the second's.
    /// </summary>
    static GameProcess[] Two(ServerProcess server)
    {
        var a = Task.Run(() => SignedUp(server, "alice"));
        var b = Task.Run(() => SignedUp(server, "bob"));
        return new[] { a.Result, b.Result };
    }

    /// <summary>New > casual or blitz > search the player > their page > Challenge > Start Game.</summary>
    static void Challenge(GameProcess device, string kind, string name)
    {
        device.See("\"Search for a Player\"", "tap RightNewButton", "wait 2", "tap " + kind + "MultiplayerButton", "wait 2");
        string page = device.See("\"Challenge\"", "tap SearchPlayerButton", "wait 2", "type SearchInput " + name, "tap SearchButton");
        // The player page's button is found by the pattern \w+ChallengeButton in the text the
        // search returned. Value is an empty string if nothing matches.
        device.See("\"Start Game\"", "tap " + Regex.Match(page, @"\w+ChallengeButton").Value, "wait 2");
        // Type with no expected text and a limit of 0 only runs its steps.
        device.Type("", 0, "tap StartGameButton");
    }

    /// <summary>New > casual or blitz > Random Opponent > Start Game.</summary>
    static void PlayRandom(GameProcess device, string kind)
    {
        device.See("\"Random Opponent\"", "tap RightNewButton", "wait 2", "tap " + kind + "MultiplayerButton", "wait 2");
        device.See("\"Start Game\"", "tap PlayRandomButton", "wait 2");
        device.Type("", 0, "tap StartGameButton");
    }

    /// <summary>
    /// Once dealt (the counts show), drags a hand tile (a row at y 80) that shares a number with the board onto a placed
    /// tile, the highest one onto an empty board; draws from the boneyard (face-down tiles) while none fits.
    /// </summary>
    static void PlayATile(GameProcess device)
    {
        // Reads the fourth character of a sprite name as a digit, so a name whose fourth character
        // is '4' gives 4. The name "blank" gives 0.
        Func<string, int> pips = sprite => sprite == "blank" ? 0 : sprite[3] - '0';
        device.See("boneyardCountText");
        // There are at most 15 rounds of trying the hand and then drawing. After that the test
        // fails and shows the device output.
        for (int draw = 0; draw < 15; draw++)
        {
            string screen = device.Screen();
            // Tiles drawn with a shadow, in either orientation, are the ones already placed.
            // Groups 1 and 2 are the two halves' sprites, and groups 3 and 4 are the tile's screen
            // position.
            var placed = Regex.Matches(screen, @"\[domino(?:NS|EW) (\w+) (\w+) shadow\w+\] BoneView-\d+ \((\d+), (\d+)\)").Cast<RegexMatch>().ToList();
            // Collects every number showing on the board, duplicates kept. For example, placed
            // tiles 3|5 and 5|6 give 3, 5, 5, 6.
            var numbers = placed.SelectMany(m => new[] { pips(m.Groups[1].Value), pips(m.Groups[2].Value) }).ToList();
            // Hand tiles are the upright tiles without a shadow in the row at y 80. On an empty
            // board every one qualifies; otherwise only tiles with a half whose number is on the
            // board.
            var hand = Regex.Matches(screen, @"\[dominoNS (\w+) (\w+)\] (BoneView-\d+) \(\d+, 80\)").Cast<RegexMatch>()
                .Where(t => placed.Count == 0 || numbers.Contains(pips(t.Groups[1].Value)) || numbers.Contains(pips(t.Groups[2].Value)));
            // The drop spots are the positions of the placed tiles. An empty board gets the single
            // spot 320 608.
            var spots = placed.Count == 0 ? new[] { "320 608" } : placed.Select(m => m.Groups[3].Value + " " + m.Groups[4].Value).ToArray();
            foreach (string tile in hand.Select(t => t.Groups[3].Value))
                foreach (string spot in spots)
                {
                    device.Type("", 0, "drag " + tile + " " + spot, "wait 2");
                    // If the tile is no longer found at y 80, it has left the hand. That counts as
                    // the move being made, and the whole search stops.
                    if (!Regex.IsMatch(device.Screen(), tile + @" \(\d+, 80\)")) return;
                }
            // A drag while the board still moves is ignored: with no boneyard shown, the tiles are tried again.
            RegexMatch boneyard = Regex.Match(device.Screen(), @"\[dominoBackNS[^\]]*\] (BoneView-\d+)");
            // A face-down tile is tapped to draw. When none is shown, the step is empty and only
            // the wait runs before the next round.
            device.Type("", 0, boneyard.Success ? "tap " + boneyard.Groups[1].Value : "", "wait 2");
        }
        Assert.Fail("no tile played:\n" + device.Output);
    }

    /// <summary>alice waits for a random casual opponent, then bob's random casual game pairs them.</summary>
    static void PairRandomly(GameProcess a, GameProcess b)
    {
        PlayRandom(a, "casual");
        // The first device must already be matching before the second one starts, so the second's
        // random game finds it waiting.
        a.See("label \"Matching...\" OpponentNameText");
        PlayRandom(b, "casual");
        b.See("label \"alice\" OpponentNameText");
    }

    /// <summary>
    /// Returns the quoted digits before boardCountText. Returns an empty string when the screen has
    /// none.
    /// </summary>
    static string BoardCount(string screen) { return Regex.Match(screen, "\"(\\d+)\" boardCountText").Groups[1].Value; }

    /// <summary>In a game: the game menu's Resign, confirmed.</summary>
    static void Resign(GameProcess device)
    {
        device.See("\"Resign?\"", "tap RightBurgerButton", "wait 2", "tap ResignGameButton");
        // _secondButton confirms the "Resign?" dialog.
        device.Type("", 0, "tap _secondButton", "wait 4");
    }

    [Fact]
    public void Job14_ACasualGameIsChallengedPlayedNudgedResignedRematchedAndDeleted()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                Challenge(a, "casual", "bob");
                a.See("label \"bob\" OpponentNameText");
                PlayATile(a);
                // Bob's list shows the challenge under My Turns after a pull; accepting opens it with alice's tile.
                string list = b.See("\"Fives to 150\"", Refresh, "wait 3", "tap GameCell(Clone)");
                // In the screen text, the My Turns heading must come before the first player's
                // button, so the game is listed under that heading.
                Assert.True(list.IndexOf("\"My Turns\"") < list.IndexOf("button \"alice\""), list);
                // The first device's board count is read after its move. The second device must
                // show the same count before it accepts and plays.
                string count = BoardCount(a.See("boardCountText"));
                b.See("\"" + count + "\" boardCountText", "tap _secondButton", "wait 4");
                PlayATile(b);
                // After the reply, the count goes back the other way: the first device must show
                // the count the second now has.
                count = BoardCount(b.See("boardCountText", "wait 2"));
                a.See("\"" + count + "\" boardCountText");

                // Bob nudges from Their Turns; the server's push reaches alice's list as a toast, a chat push as the badge.
                b.See("\"Nudged\"", "tap LeftBackButton", "wait 3", "tap nudgeButton");
                // Group 1 is the JSON object the server logged as pushed to the first player. It
                // is replayed on that device as a push after a trip to the background.
                string push = Regex.Match(server.Log, "push to alice: (\\{.*\\})").Groups[1].Value;
                a.See("\"bob nudged you\"", "tap LeftBackButton", "wait 3", "home", "return", "wait 1", "push " + push);
                // Builds a chat push for the same match: action 8, the match id from the nudge
                // push, and a datestamp one minute after the current UTC time. The datestamp uses
                // the sortable format yyyy-MM-ddTHH:mm:ss.
                string chat = "{\"action\":8,\"match_uuid\":\"" + Regex.Match(push, "\"match_uuid\":\"([^\"]+)").Groups[1].Value
                    + "\",\"tickerText\":\"bob: hi\",\"datestamp\":\"" + DateTime.UtcNow.AddMinutes(1).ToString("s", CultureInfo.InvariantCulture) + "\"}";
                // After the game opens and the chat push arrives, the chat button must show the
                // badge 1.
                a.See("button \"1\" RightChatButton", "tap GameCell(Clone)", "wait 4", "push " + chat);

                // Alice resigns: the game ends for both, bob asks for a rematch, alice clears her completed games.
                Resign(a);
                a.See("\"Completed\"");
                // The second device first sees the resignation in its list after a refresh. It
                // then dismisses the game-over notice with _button and reopens the game before
                // asking for a rematch.
                b.See("\"alice resigned the game.\"", Refresh, "wait 3", "tap GameCell(Clone)");
                b.See("\"Your opponent resigned the game\"", "tap _button", "wait 3", "tap GameCell(Clone)", "wait 4");
                b.Type("", 0, "tap createRematchButton");
                // The rematch is checked in the server log, where a startMatch by the second
                // player must end in ok.
                Assert.True(server.WaitFor("startMatch [bob] -> ok", 20), server.Log);
                a.See("\"Clear All Games?\"", Refresh, "wait 3", "tap DeleteAllButton");
                string cleared = a.See("\"My Turns\"", "tap _secondButton", "wait 4");
                // Once cleared, the delete-all button is gone, but the new rematch game is still
                // listed.
                Assert.DoesNotContain("DeleteAllButton", cleared);
                Assert.Contains("button \"bob\"", cleared);
            }
        }
    }

    [Fact]
    public void AfterAMoveTheWaitingChallengeIsOfferedAndItsOfferOpensIt()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                // The second device starts two separate challenges and moves once in each, so two
                // games are waiting for the first device.
                for (int game = 0; game < 2; game++)
                {
                    Challenge(b, "casual", "alice");
                    b.See("label \"alice\" OpponentNameText");
                    PlayATile(b);
                    b.Type("", 0, "tap LeftBackButton", "wait 3");
                }
                a.See("\"Decline and Mute Player\"", Refresh, "wait 3", "tap GameCell(Clone)");
                // _secondButton accepts the first waiting challenge, which is then played.
                a.Type("", 0, "tap _secondButton", "wait 4");
                PlayATile(a);
                // After the move, the other waiting challenge is offered in the game. Tapping the
                // offer and confirming it accepts that challenge too.
                a.See("\"Decline and Mute Player\"", "wait 3", "tap challengeGameCTAView");
                a.Type("", 0, "tap _secondButton");
                // Polls every 500 ms, at most 40 times, until the log holds two accepts by the
                // first player. The assertion after it reports the final count.
                for (int wait = 0; wait < 40 && Regex.Matches(server.Log, @"acceptMatch \[alice\] -> ok").Count < 2; wait++) System.Threading.Thread.Sleep(500);
                Assert.Equal(2, Regex.Matches(server.Log, @"acceptMatch \[alice\] -> ok").Count);
                a.See("label \"bob\" OpponentNameText", "wait 4");
                Assert.DoesNotContain("Exception", a.Log);
            }
        }
    }

    [Fact]
    public void Job15_RandomMatchingFillsMyTurnAndTheirTurnAndADeclinedChallengeLeavesTheList()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                PairRandomly(a, b);
                string mine = a.See("button \"bob\"", "tap LeftBackButton", "wait 3");
                // The first device is listed under My Turns and the second under Their Turns,
                // because the opening move is the first device's.
                Assert.True(mine.IndexOf("\"My Turns\"") < mine.IndexOf("button \"bob\""), mine);
                string theirs = b.See("button \"alice\"", "tap LeftBackButton", "wait 3");
                Assert.True(theirs.IndexOf("\"Their Turns\"") < theirs.IndexOf("button \"alice\""), theirs);

                Challenge(a, "casual", "bob");
                a.See("label \"bob\" OpponentNameText");
                PlayATile(a);
                b.See("\"Decline and Mute Player\"", Refresh, "wait 3", "tap GameCell(Clone)");
                // _button answers the challenge dialog. The server call then awaited for this
                // answer is acceptMatch ending in ok.
                b.Type("", 0, "tap _button");
                Assert.True(server.WaitFor("acceptMatch [bob] -> ok", 20), server.Log);
                Assert.True(b.Type("view:", 20, "wait 4", "screen"), b.Output);
                // Afterwards only one entry for the first player remains, the earlier random game.
                Assert.Single(Regex.Matches(b.Screen(), "button \"alice\""));
            }
        }
    }

    [Fact]
    public void Job16_BlitzPairsTwoRandomPlayersAndATurnLeftToRunOutEndsTheGame()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                PlayRandom(a, "blitz");
                // The larger second arguments give blitz matching and the expiry a longer limit
                // than the default.
                a.See("\"Waiting for random opponent...\"", 60);
                PlayRandom(b, "blitz");
                b.See("label \"vs\" label1", 60);
                a.See("label \"vs\" label1", 30);
                // Neither side moves, so the turn runs out and both devices see the game end.
                a.See("\"You let the game expire\"", 70);
                b.See("\"Your opponent let the game expire\"");
                a.See("view: MultiplayerOpponentSelectViewController", "tap rematchButton", "wait 3");
            }
        }
    }

    [Fact]
    public void Job17_ABlitzChallengeReachesTheOtherPlayerWhoDeclinesThenAccepts()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                Challenge(a, "blitz", "bob");
                a.See("\"Challenge sent...\"", 60);
                b.See("\"Blitz Challenge!\"", Refresh, "wait 3");
                // _button on the blitz challenge declines it, and the sender must be told so.
                b.Type("", 0, "tap _button");
                a.See("\"They declined the match!\"");
                // The sender dismisses the notice and starts the same challenge again.
                a.See("\"Challenge sent...\"", 60, "tap _button", "wait 2", "tap StartGameButton");
                b.See("\"Blitz Challenge!\"", Refresh, "wait 3");
                // This time _secondButton accepts, and both devices open the game.
                b.See("label \"alice\" OpponentNameText", "tap _secondButton", "wait 5");
                a.See("label \"bob\" OpponentNameText");
            }
        }
    }

    [Fact]
    public void Job18_StatsShowTheFinishedGamesRecordsAlsoAfterLoggingInElsewhere()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                PairRandomly(a, b);
                Resign(a);
                // One resigned game gives 1 loss and a 0% win rate on the stats page.
                string stats = a.See("\"1\" _lossesLabel", "tap LeftBurgerButton", "wait 1", "tap StatsButton", "wait 3");
                Assert.Contains("label \"0%\" _winPercentageLabel", stats);
                a.See("\"You vs. bob\"", "tap _previousOpponentsButton", "wait 3", "tap statsTableCell(Clone)", "wait 3");
                a.See("\"bob's Overall\"");
                a.See("\"Classic Game vs. bob\"", "tap StatsVsPlayerChallengeButton", "wait 2");

                // The account and its records live on the server: alice logs in by e-mail on a new device.
                using (var c = GameProcess.OnWelcome(server))
                {
                    c.See("view: EmailLoginViewController", "tap LoginButton", "wait 1", "tap EmailButton", "wait 1");
                    // A wrong password must bring up "Invalid Password". _button dismisses it
                    // before the right password is entered.
                    c.See("\"Invalid Password\"", "type EmailInput alice@example.com", "type PasswordInput wrong11", "tap SubmitButton");
                    c.See("view: GameListViewController", "tap _button", "wait 1", "type PasswordInput secret1", "tap SubmitButton", "wait 3");
                    // The same loss count must show on this new install, read from the server.
                    c.See("\"1\" _lossesLabel", "tap LeftBurgerButton", "wait 1", "tap StatsButton", "wait 3");
                }
            }
        }
    }

    [Fact]
    public void Job19_ChatOpensThePageWithTheServersToken()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                Challenge(a, "casual", "bob");
                a.See("label \"bob\" OpponentNameText");
                // The chat opens a web address carrying the player id and a token. The server must
                // log the token request for the same player.
                Assert.True(a.Type("&token=", 20, "tap RightChatButton"), a.Output);
                Assert.Matches(@"\[device\] web https://static\.example/domino/webchat/dev/index\.htm\?player_uuid=[0-9a-f-]+&token=[0-9a-f]+", a.Output);
                Assert.True(server.WaitFor("getWebChatToken [alice] -> ok"), server.Log);
            }
        }
    }

    [Fact]
    public void Job20_SearchFindsAPlayerByUsernameEmailAndPhoneAndSaysWhenNoneMatches()
    {
        using (var server = new ServerProcess())
        {
            var devices = Two(server);
            using (GameProcess a = devices[0], b = devices[1])
            {
                // The second device first saves a phone number so that it can be searched for.
                b.See("\"Success\"", "tap LeftBurgerButton", "wait 1", "tap AccountSettingsButton", "wait 2",
                    "type PhoneInput 555-234-5678", "tap UpdateButton");
                a.See("view: SearchUsersViewController", "tap RightNewButton", "wait 2", "tap casualMultiplayerButton", "wait 2", "tap SearchPlayerButton");
                // A name with no match shows the not-found message, and _button dismisses it
                // before the real search.
                a.See("\"We couldn't find that player\"", "type SearchInput nobody", "tap SearchButton");
                a.See("label \"bob\" topHeaderLabel", "tap _button", "wait 1", "type SearchInput bob", "tap SearchButton");
                // The player is also found by e-mail and by a phone number written differently
                // from the one that was saved.
                foreach (string other in new[] { "bob@example.com", "(555) 234-5678" })
                {
                    a.See("view: SearchUsersViewController", "tap LeftBackButton", "wait 2");
                    a.See("label \"bob\" topHeaderLabel", "type SearchInput " + other, "tap SearchButton");
                }
                // Three successful finds, by name, e-mail and phone, log three getRecordVsPlayer
                // calls for the searcher.
                Assert.Equal(3, Regex.Matches(server.Log, "getRecordVsPlayer \\[alice\\]").Count);
            }
        }
    }
}
