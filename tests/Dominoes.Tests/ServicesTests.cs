/*
 * Runs single-device scenarios for ads, the rewarded video, ad-free accounts, pushes, the rate
 * prompt, sharing, links, analytics events, stored-preference migration and the back key. SignedUp
 * creates a device, optionally on a prepared data folder, and takes it through sign-up to the game
 * list. StartRandomGame and PlayFirstMove bring that device into a match and make its first move.
 * Tests assert on screen text, device output and log, the server log, and the data folder's
 * playerprefs.json. Some tests pass a settings string to ServerProcess to change what the server
 * serves.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Jobs 21-30 (ads, video reward, ad-free, push, rate prompt, sharing, deep links, analytics, migration,
/// the back key), each from the start as a user drives it.
/// </summary>
public class ServicesTests
{
    /// <summary>
    /// data is passed on to OnWelcome. Job25 and Job29 use it to start with prepared prefs.
    /// </summary>
    static GameProcess SignedUp(ServerProcess server, string name, string data = null)
    {
        GameProcess device = GameProcess.OnWelcome(server, data);
        // Each phase is asserted with the device output as the message, so a failed sign-up shows
        // what the device printed.
        Assert.True(device.Type("\"Confirm\"", 20, "tap SignupButton", "wait 1", "tap EmailButton", "wait 1",
            "type EmailInput " + name + "@example.com", "type PasswordInput secret123", "tap SubmitButton", "wait 3", "screen"), device.Output);
        Assert.True(device.Type("view: GameListViewController", 40, "tap _secondButton", "wait 4", "type UsernameInput " + name,
            "tap SubmitButton", "wait 6", "screen"), device.Output);
        return device;
    }

    /// <summary>From the game list: New > Casual > Random Opponent > Start Game.</summary>
    static void StartRandomGame(GameProcess device)
    {
        // The game screen must appear within the limit after the whole New > Casual > Random path
        // has run.
        Assert.True(device.Type("view: GameViewController", 40, "tap RightNewButton", "wait 2", "tap casualMultiplayerButton", "wait 2",
            "tap PlayRandomButton", "wait 2", "tap StartGameButton", "wait 5", "screen"), device.Output);
    }

    /// <summary>
    /// The first move of a match: with an empty board the hand's highest tile (a double above any other); after the
    /// opponent's opening double, a tile that matches it, drawn from the boneyard (a tap on one of its tiles) if need
    /// be. A boneyard not shown yet shows when the game is opened again from the list.
    /// </summary>
    static void PlayFirstMove(GameProcess device)
    {
        System.Func<string, int> pips = sprite => sprite == "blank" ? 0 : sprite[3] - '0';
        // There are up to 20 steps, each one moving, drawing or reopening the game.
        for (int step = 0; step < 20; step++)
        {
            string screen = device.Screen();
            // The backreference \1 only accepts a shadowed tile whose two halves use the same
            // sprite, which is the opponent's opening double.
            var board = Regex.Match(screen, @"\[dominoNS (\w+) \1 shadowNS\] BoneView-\d+ \((\d+), (\d+)\)");
            var hand = Regex.Matches(screen, @"\[dominoNS (\w+) (\w+)\] (BoneView-\d+) \(\d+, 80\)").Cast<System.Text.RegularExpressions.Match>();
            // With a double on the board, the first hand tile with a half of the same sprite is
            // chosen. On an empty board, doubles rank as 100 plus their number, above any sum of
            // two halves, so Last picks the highest double. For example, a 2|2 scores 102 and
            // beats a 6|5 at 11; with no double, the largest sum wins.
            var tile = board.Success ? hand.FirstOrDefault(t => t.Groups[1].Value == board.Groups[1].Value || t.Groups[2].Value == board.Groups[1].Value)
                : hand.OrderBy(t => t.Groups[1].Value == t.Groups[2].Value ? 100 + pips(t.Groups[1].Value) : pips(t.Groups[1].Value) + pips(t.Groups[2].Value)).Last();
            if (tile != null)
            {
                // The drop lands at the double's x and 90 below its y. An empty board takes 320
                // 608.
                string to = board.Success ? board.Groups[2].Value + " " + (int.Parse(board.Groups[3].Value) + 90) : "320 608";
                // A drag while the board still moves is ignored: then it is tried again.
                device.Type("", 0, "drag " + tile.Groups[3].Value + " " + to, "wait 3");
                // If the tile has left the y 80 row, the move is done. Otherwise continue reads
                // the screen again and retries.
                if (!Regex.IsMatch(device.Screen(), tile.Groups[3].Value + @" \(\d+, 80\)")) return;
                continue;
            }
            // With no fitting tile, a face-down tile is tapped to draw. If none is shown, the game
            // is left and reopened from the list so the boneyard appears.
            var boneyard = Regex.Match(screen, @"\[dominoBack[^\]]*\] (BoneView-\d+)");
            if (boneyard.Success) device.Type("", 0, "tap " + boneyard.Groups[1].Value, "wait 2");
            else device.Type("", 0, "tap LeftBackButton", "wait 3", "tap GameCell(Clone)", "wait 5");
        }
        Assert.Fail("No move found: " + device.Output);
    }

    [Fact]
    public void Job21_AdsShowOnTheListAndAfterTheConfiguredMovesAndHideInAGame()
    {
        // The setting asks for an interstitial after every single multiplayer move.
        using (var server = new ServerProcess("multiplayerMovesPerInterstitial-android=1"))
        using (var device = SignedUp(server, "nia"))
        {
            Assert.Contains("MoPub banner shown", device.Output);
            // In the screen text, the native ad cell must come after the "Play a friend" button.
            Assert.Matches("button \"Play a friend\".* NativeAdCell", device.Screen());
            Assert.True(server.WaitFor("impression wf-native/native-abner"), server.Log);
            // A tap on the native ad cell opens the ad's click address.
            Assert.True(device.Type("/native/click/native-abner", 10, "tap NativeAdCell(Clone)"), device.Output);

            StartRandomGame(device);
            Assert.Contains("MoPub banner hidden", device.Output);
            // No interstitial may appear while the game is only being started.
            Assert.DoesNotContain("interstitial shown", device.Output);
            PlayFirstMove(device);
            // After the first move, the interstitial may already be in the output, or it can
            // arrive within the limit.
            Assert.True(device.Output.Contains("interstitial shown") || device.Type("interstitial shown", 30), device.Output);
            Assert.True(server.WaitFor("makeAMove [nia]"), server.Log);
        }
    }

    [Fact]
    public void Job22_BlitzNeedsTheWholeVideoAndOneRewardOpensMatching()
    {
        using (var server = new ServerProcess())
        using (var device = SignedUp(server, "vic"))
        {
            device.Type("", 0, "tap RightNewButton", "wait 2", "tap blitzMultiplayerButton", "wait 2", "tap PlayRandomButton", "wait 2");
            // Leaving the video early, twice: each visit hears the result and says why.
            for (int visit = 0; visit < 2; visit++)
            {
                // Each visit starts the video and leaves it with back after 1.5. The device must
                // report closing early and show the explaining alert on the video screen.
                Assert.True(device.Type("rewarded video closed early", 20, "tap StartGameButton", "wait 1.5", "back"), device.Output);
                string alert = device.Screen();
                Assert.Contains("view: PrepareVideoAdViewController", alert);
                Assert.Contains("You cannot play blitz mode unless you watch the entire video ad.", alert);
                // _button dismisses the alert and returns to match setup for the next try.
                Assert.True(device.Type("view: MatchSetupViewController", 10, "tap _button", "wait 1.5", "screen"), device.Output);
            }
            // The newline right after "closed" excludes the "closed early" line, so only a video
            // watched to the end matches.
            Assert.True(device.Type("rewarded video closed\n", 20, "tap StartGameButton"), device.Output);
            Assert.True(device.Type("view: BlitzMatchingViewController", 10, "wait 2", "screen"), device.Output);
            Assert.True(server.WaitFor("blitz/joinRandomMatch [vic]"), server.Log);
        }
    }

    [Fact]
    public void TheHouseVideoUnlocksItsCloseButtonAfterItsCountdownThenRewardsOnce()
    {
        using (var server = new ServerProcess("video=lifestreet/housead"))
        using (var device = SignedUp(server, "hal"))
        {
            // The countdown label must show before the close is tried.
            device.See("label \".. 1", "tap RightNewButton", "wait 2", "tap blitzMultiplayerButton", "wait 2", "tap PlayRandomButton", "wait 2",
                "tap StartGameButton", "wait 3");
            // A tap during the 15-second countdown leaves the video playing; once it ends, the close gives the reward.
            Assert.Contains("view: PrepareVideoAdViewController", device.See("label \".. ", "tap CancelButton", "wait 1"));
            // The 14 further waits outlast the countdown. The next CancelButton tap then closes
            // the video and leads to matching.
            device.See("view: BlitzMatchingViewController", "wait 14", "tap CancelButton", "wait 2");
            Assert.True(server.WaitFor("blitz/joinRandomMatch [hal]"), server.Log);
            Assert.Contains("ad-display:video:housead", device.Output);
            Assert.DoesNotContain("Exception", device.Log);
        }
    }

    [Fact]
    public void Job23_PurchaseAnswersUnpaidAndAnAccountAdFreeOnTheServerHasNoAds()
    {
        // The server setting marks the "ada" account signed up below as ad-free.
        using (var server = new ServerProcess("adfree=ada"))
        {
            string data;
            using (var device = SignedUp(server, "ada"))
            {
                // The data folder is kept so the same install can be launched again after this
                // device is disposed.
                data = device.DataFolder;
                // A purchase attempt is refused as unpaid, so the ads remain on this first launch.
                Assert.True(device.Type("no_ads failed: not paid", 20, "tap LeftBurgerButton", "wait 1", "tap BuyAdFreeButton"), device.Output);
                Assert.Contains("\"Play a friend\"", device.Screen());
            }
            // Relaunched on the same data, the device must fetch the player's preferences from the
            // server and then show no ad entry or banner.
            using (var device = new GameProcess(server, data))
            {
                Assert.True(device.Type("view: GameListViewController", 40, "wait 12", "screen"), device.Output);
                Assert.True(server.WaitFor("getPlayerPreferences [ada]"), server.Log);
                Assert.DoesNotContain("Play a friend", device.Screen());
                Assert.DoesNotContain("banner shown", device.Output);
            }
        }
    }

    [Fact]
    public void Job24_PushTokenReachesTheServerAPushOpensItsMatchAndRemindersFollowTheApp()
    {
        using (var server = new ServerProcess())
        using (var device = SignedUp(server, "pia"))
        {
            Assert.Contains("push registered gcm-", device.Output);
            Assert.True(server.WaitFor("updateDevicePushToken [pia]"), server.Log);
            StartRandomGame(device);
            Assert.True(device.Type("view: GameListViewController", 20, "tap LeftBackButton", "wait 3", "screen"), device.Output);

            // Leaving the app schedules a reminder for the match it is my turn in.
            Assert.True(device.Type("app in background", 20, "home"), device.Output);
            // The reminder line carries a delay, an expiry text and the match id. Value is empty
            // if no line matched, which the next assertion rejects.
            string reminder = Regex.Match(device.Output, @"notification #\d+ in (\d+) s: .*will expire in 2 days.*""match_uuid"":""([^""]+)""").Value;
            Assert.NotEqual("", reminder);
            string match = Regex.Match(reminder, @"""match_uuid"":""([^""]+)""").Groups[1].Value;

            // A push for the match, received while away, opens it on return; the reminders are cleared.
            Assert.True(device.Type("app in foreground", 20, "push {\"action\":\"1\",\"match_uuid\":\"" + match
                + "\",\"datestamp\":\"2030-01-01 10:00:00\",\"tickerText\":\"Your move\"}", "return"), device.Output);
            // Coming back cancels every scheduled notification, and exactly one had been
            // scheduled.
            Assert.Contains("notification all cancelled (1 scheduled)", device.Output);
            Assert.True(device.Type("view: GameViewController", 20, "wait 3", "screen"), device.Output);
        }
    }

    [Fact]
    public void Job25_TheRatePromptFollowsAMoveOnceItsRuleSaysSo()
    {
        using (var server = new ServerProcess())
        {
            // The tenth launch since this version was installed makes the prompt due.
            string data = Directory.CreateTempSubdirectory("domino-device").FullName;
            // Nine recorded launches plus this one make ten. The build number and the current
            // local time are seeded beside them, the time in DateTime's default ToString form.
            File.WriteAllText(Path.Combine(data, "playerprefs.json"), "{\"RatePrompt._launchesSinceUpdateOrLastPrompt\":{\"t\":\"i\",\"v\":9},"
                + "\"RatePrompt._currentBuild\":{\"t\":\"i\",\"v\":331},\"RatePrompt._updateOrLastPromptDate\":{\"t\":\"s\",\"v\":\"" + System.DateTime.Now + "\"}}");
            using (var device = SignedUp(server, "ray", data))
            {
                StartRandomGame(device);
                // Starting a game alone must not bring up the prompt.
                Assert.DoesNotContain("NoThanksButton", device.Screen());
                PlayFirstMove(device);
                // The prompt is checked only after the server has received the move.
                Assert.True(server.WaitFor("makeAMove [ray]"), server.Log + device.Output);
                string prompt = device.Screen();
                Assert.Contains("RateButton", prompt);
                Assert.Contains("RemindMeLaterButton", prompt);
                // Declining is kept like rating: this version does not ask again.
                device.Type("", 0, "tap NoThanksButton", "wait 1");
                Assert.DoesNotContain("RateButton", device.Screen());
                // The refusal is stored as the has-rated flag set to 1 in the prefs file.
                Assert.Contains("\"RatePrompt._hasRatedThisVersion\":{\"t\":\"i\",\"v\":1}", File.ReadAllText(Path.Combine(data, "playerprefs.json")));
            }
        }
    }

    [Fact]
    public void Job26_InvitesAndSharesCarryTheServersInviteLink()
    {
        using (var server = new ServerProcess())
        using (var device = SignedUp(server, "sam"))
        {
            // An e-mail invite and then an SMS invite, each leaving a line in the device output.
            Assert.True(device.Type("[device] sms ", 20, "tap InviteEmailButton", "wait 2", "tap InviteSMSButton"), device.Output);
            Assert.True(device.Type("twitter.com/intent/tweet", 20, "tap LeftBurgerButton", "wait 1", "tap TweetButton"), device.Output);
            // The invite link is read from the e-mail body after its subject line. It is an http
            // address carrying an invite code and the player id.
            string link = Regex.Match(device.Output, @"email to: .*subject: Check out Domino! \| .*\n+ *(http\S+invite\?code=\w+&fc_player_uuid=[\w-]+)").Groups[1].Value;
            // The link must point at this server, appear unchanged in the SMS, and appear
            // URI-escaped in the tweet address.
            Assert.StartsWith(server.Url, link);
            Assert.Contains(link, device.Output.Substring(device.Output.IndexOf("[device] sms ")));
            Assert.Contains(System.Uri.EscapeDataString(link), device.Output.Substring(device.Output.IndexOf("twitter.com/intent/tweet")));
            Assert.True(server.WaitFor("player/invitation [sam]"), server.Log);
        }
    }

    [Fact]
    public void Job27_AnInviteLinkOpensThatPlayersPage()
    {
        using (var server = new ServerProcess())
        using (var inviter = SignedUp(server, "ivy"))
        using (var device = SignedUp(server, "joe"))
        {
            Assert.True(inviter.Type("[device] email", 20, "tap InviteEmailButton"), inviter.Output);
            // The inviter's player id, taken from its e-mail link, is opened on the other device
            // as a link.
            string uuid = Regex.Match(inviter.Output, @"fc_player_uuid=([\w-]+)").Groups[1].Value;
            Assert.True(device.Type("view: OpponentViewController", 20, "link fc_player_uuid=" + uuid, "wait 3", "screen"), device.Output);
            Assert.Contains("label \"ivy\" topHeaderLabel", device.Screen());
        }
    }

    [Fact]
    public void Job28_TrackedActionsSendTheirAnalyticsEvents()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            // These events must already be in the output at launch, before any tap.
            Assert.Contains("analytics Flurry first-open", device.Output);
            Assert.Contains("analytics GameAnalytics design first-open", device.Output);
            Assert.Contains("analytics Flurry ad-display format=banner, provider=mopub", device.Output);
            Assert.True(device.Type("analytics GameAnalytics design welcome-play-now", 20, "tap PlayNowButton"), device.Output);
            Assert.Contains("analytics Flurry welcome-play-now", device.Output);
        }
    }

    [Fact]
    public void Job29_AnOlderInstallsStateMovesToTheCurrentKeysAtStart()
    {
        using (var server = new ServerProcess())
        {
            // Prefs as an older version wrote them: its volume, colour pips and a player who declined to sign in.
            string data = Directory.CreateTempSubdirectory("domino-device").FullName, prefs = Path.Combine(data, "playerprefs.json");
            File.WriteAllText(prefs, "{\"kVolumeDefaultsKey\":{\"t\":\"f\",\"v\":0.25},\"kColoredPipsDefaultsKey\":{\"t\":\"i\",\"v\":1},"
                + "\"kLocalUserDeclinedAuthDefaultsKey\":{\"t\":\"i\",\"v\":1}}");
            using (var device = new GameProcess(server, data))
            {
                // The device starts directly on these prefs without signing up. The declined
                // sign-in leads to the game list as a guest.
                Assert.True(device.Type("view: GameListViewController", 40, "wait 8", "screen"), device.Output);
                Assert.Contains("dimension01 Guest", device.Output);
                string migrated = File.ReadAllText(prefs);
                // The values move to the new keys unchanged, the prefs version becomes 3, and the
                // old volume key is removed.
                Assert.Contains("\"VolumePrefsKey\":{\"t\":\"f\",\"v\":0.25}", migrated);
                Assert.Contains("\"LocalUser.UsesColorPipsPrefsKey\":{\"t\":\"i\",\"v\":1}", migrated);
                Assert.Contains("\"LocalUser.PrefsVersionKey\":{\"t\":\"i\",\"v\":3}", migrated);
                Assert.DoesNotContain("kVolumeDefaultsKey", migrated);
            }
        }
    }

    [Fact]
    public void Job30_BackGoesBackAndAsksToQuitOnTheRootScreen()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            Assert.True(device.Type("view: SignUpViewController", 20, "tap SignupButton", "wait 1", "screen"), device.Output);
            // Back on the sign-up screen returns to the welcome screen without the quit question.
            Assert.True(device.Type("view: WelcomeViewController", 20, "back", "wait 1", "screen"), device.Output);
            string ask = device.Screen();
            Assert.DoesNotContain("Exit Game", ask);
            // Back on the welcome screen asks to quit. Confirming with _secondButton ends the
            // session.
            Assert.True(device.Type("\"Are you sure you want to quit?\"", 20, "back", "wait 1", "screen"), device.Output);
            Assert.True(device.Type("analytics Flurry session ended", 20, "tap _secondButton"), device.Output);
        }
    }
}
