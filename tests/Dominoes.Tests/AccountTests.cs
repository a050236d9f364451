/*
 * End-to-end tests of the account screens: each starts a ServerProcess and one or more GameProcess
 * devices, drives the devices with scripted steps (tap, type, wait, back), and checks what appears
 * on screen and in the server's log. Each See call names the text expected once its steps have
 * run, and its result is the screen text that the Asserts inspect. Small helpers chain the usual
 * paths (sign up, sign out, log in), so each test begins from a signed-in or signed-out device.
 * Where two devices act at once, their sign-ups run on parallel tasks against the same server. A
 * final theory checks the masked address shown by the forgotten-login reminder, calling its class
 * directly.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Jobs 2-9 (guest play, e-mail sign-up, log in and out, forgotten details, Facebook, account and game
/// settings, help), each from the start as a user drives it, then the checks these screens make.
/// </summary>
public class AccountTests
{
    /// <summary>Welcome > Sign Up > Email, up to the Create Username screen.</summary>
    static void ToCreateUsername(GameProcess device, string email, string password)
    {
        // The "Confirm" text is the dialog shown after the e-mail and password are submitted;
        // tapping its second button is what opens Create Username, so the second See depends on
        // the first leaving that dialog up.
        device.See("\"Confirm\"", "tap SignupButton", "wait 1", "tap EmailButton", "wait 1",
            "type EmailInput " + email, "type PasswordInput " + password, "tap SubmitButton");
        device.See("view: MobileCreateUsernameViewController", "tap _secondButton", "wait 1");
    }

    static void SignUp(GameProcess device, string email, string password, string name)
    {
        ToCreateUsername(device, email, password);
        // Sign-up is complete only once the game list shows, so every caller can go on from the
        // signed-in game list.
        device.See("view: GameListViewController", "type UsernameInput " + name, "tap SubmitButton", "wait 2");
    }

    static void SignOut(GameProcess device)
    {
        // Sign Out sits under Account Settings, reached from the left burger menu; the "Sign Out?"
        // dialog's second button confirms, and the Welcome screen proves it.
        device.See("\"Sign Out?\"", "tap LeftBurgerButton", "wait 1", "tap AccountSettingsButton", "wait 2", "tap SignoutButton");
        device.See("view: WelcomeViewController", "tap _secondButton", "wait 3");
    }

    static void LogIn(GameProcess device, string login, string password)
    {
        device.See("view: EmailLoginViewController", "tap LoginButton", "wait 1", "tap EmailButton", "wait 1");
        // Nothing is checked after submitting here; the caller checks where the log-in leads,
        // which lets Job4, Job5 and Job7 all expect the game list next.
        device.Type("", 0, "type EmailInput " + login, "type PasswordInput " + password, "tap SubmitButton");
    }

    [Fact]
    public void Job2_PlayNowStartsTheTutorialGame()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            // The tutorial's opening hint proves Play Now went straight into a game, with no
            // sign-up in between.
            string screen = device.See("Whoever has the highest double goes first", "tap PlayNowButton", "wait 3");
            Assert.Contains("view: GameViewController", screen);
            Assert.Contains("label \"Easy Computer\" OpponentNameText", screen);
        }
    }

    [Fact]
    public void Job3_EmailSignUpLeadsThroughCreateUsernameToTheGameList()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            SignUp(device, "ann@example.org", "secret1", "ann_plays");
            device.See("\"My Turns\"");
            // Both server calls must succeed: the player record, then its link to this device
            // under the new username. server.Log is the failure message, so a failed run prints
            // what the server did.
            Assert.True(server.WaitFor("setPlayer -> ok") && server.WaitFor("associateUserWithDevice [ann_plays] -> ok"), server.Log);
        }
    }

    [Fact]
    public void Job4_SignOutReturnsToWelcomeAndLoggingInAgainOpensTheGameList()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            SignUp(device, "ben@example.org", "secret2", "ben_plays");
            SignOut(device);
            LogIn(device, "ben@example.org", "secret2");
            device.See("view: GameListViewController", "wait 2");
        }
    }

    [Fact]
    public void Job5_ForgotPasswordMailsANewOneAndForgotLoginShowsTheMaskedAddress()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            SignUp(device, "cleo@example.org", "secret3", "cleo_plays");
            SignOut(device);
            // Forgot Password is reached from the log-in screen's Help button, after signing out,
            // so no session is held.
            device.See("view: ForgotPasswordViewController", "tap LoginButton", "wait 1", "tap HelpButton", "wait 1", "tap forgotPasswordButton", "wait 1");
            device.See("\"Reset Password?\"", "type emailInput cleo@example.org", "tap resetPasswordButton");
            device.See("\"A new password has been sent to cleo@example.org.\"", "tap _secondButton");
            Assert.True(server.WaitFor("mail to cleo@example.org"), server.Log);
            // The new password is read back from the mail text in the server log. If the pattern
            // is missing, Groups[1].Value is an empty string, and the later log-in fails rather
            // than this line.
            string mailed = Regex.Match(server.Log, "your new password is (\\w+)").Groups[1].Value;

            device.See("view: ForgotLoginViewController", "tap _button", "wait 1", "back", "wait 1", "tap forgotLoginButton", "wait 1");
            // The reminder shows the signed-up address masked, found by username.
            device.See("here is a reminder: c***@*****le.org", "type usernameInput cleo_plays", "tap findLoginEmailButton");
            // The mailed password opens the account.
            device.See("view: WelcomeViewController", "tap _button", "wait 1", "back", "wait 1", "back", "wait 1", "back", "wait 1");
            // The username, typed into the e-mail field, is accepted with the mailed password, so
            // this log-in checks both the reset and log-in by username.
            LogIn(device, "cleo_plays", mailed);
            device.See("view: GameListViewController", "wait 2");
        }
    }

    [Fact]
    public void Job6_FacebookLoginEndsCancelledAndLeavesTheLoginScreen()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            device.See("\"Log In with Facebook\"", "tap LoginButton", "wait 1");
            // Type waits up to 20 for the Facebook attempt to report that it was cancelled; the
            // device's output is the failure message.
            Assert.True(device.Type(": cancelled", 20, "tap FacebookButton"), device.Output);
            string screen = device.See("view: LoginViewController", "wait 1");
            // A cancelled Facebook log-in must not leave the loading overlay up, and must never
            // reach the server's authPlayer call.
            Assert.DoesNotContain("Loading...", screen);
            Assert.DoesNotContain("authPlayer", server.Log);
        }
    }

    [Fact]
    public void Job7_ChangingThePasswordNeedsTheOldOneAndAMutedPlayerCanBeUnmuted()
    {
        using (var server = new ServerProcess())
        using (var bob = GameProcess.OnWelcome(server))
        using (var device = GameProcess.OnWelcome(server))
        {
            // Both players sign up at once on their own devices; Task.WaitAll rethrows any failed
            // sign-up, so the test stops before bob looks for dora.
            Task.WaitAll(Task.Run(() => SignUp(device, "dora@example.org", "secret4", "dora_plays")),
                Task.Run(() => SignUp(bob, "bob@example.net", "hunter22", "bob_rolls")));
            // Bob finds dora by username and starts a casual game with her, so she has a match
            // with bob to mute him from.
            bob.See("view: GameViewController", "tap RightNewButton", "wait 2", "tap casualMultiplayerButton", "wait 2", "tap SearchPlayerButton",
                "wait 2", "type SearchInput dora_plays", "tap SearchButton", "wait 3", "tap NoGamesChallengeButton", "wait 2", "tap StartGameButton", "wait 3");

            // Away from the game list and back, which fetches the matches again.
            device.See("\"bob_rolls\"", "tap LeftBurgerButton", "wait 1", "tap GameSettingsButton", "wait 2", "tap LeftBurgerButton", "wait 1", "tap GameListButton", "wait 3");
            // Opening the match and tapping Mute in its right-hand menu asks for confirmation,
            // which the next line's second button gives.
            device.See("\"Mute!\"", "tap GameCell(Clone)", "wait 4", "tap RightBurgerButton", "wait 2", "tap MuteButton");
            device.Type("", 0, "tap _secondButton", "wait 2", "tap LeftBackButton", "wait 3");
            // After muting, bob's row must appear in the list of muted players under Account
            // Settings.
            device.See("\"bob_rolls\" [container-thick-up container-thick-down] BlockedUserCell(Clone)", "tap LeftBurgerButton", "wait 1",
                "tap AccountSettingsButton", "wait 2", "tap ManageBlockedUsersButton", "wait 2");
            device.See("\"Unmute player?\"", "tap BlockedUserCell(Clone)");
            // Unmuting the only muted player leaves the list empty, which shows its empty-list
            // message.
            device.See("\"You haven't muted any players. If you do you can always unmute them here.\"", "tap _secondButton", "wait 2");
            // The unmute must reach the server, recorded under dora's name.
            Assert.True(server.WaitFor("unblockPlayer [dora_plays] -> ok"), server.Log);

            device.See("view: ChangePasswordViewController", "back", "wait 2", "tap ChangePasswordButton", "wait 1");
            // A wrong old password fails even with a valid new one.
            device.See("\"Failed\"", "type OldPasswordInput wrong12", "type NewPasswordInput secret5", "tap SubmitButton");
            // Only the old password is retyped; the test depends on the new-password field still
            // holding secret5 after the failed attempt.
            device.See("\"Password Changed\"", "wait 2", "type OldPasswordInput secret4", "tap SubmitButton");
            SignOut(device);
            // Logging in with the new password, after signing out, proves that the change reached
            // the account.
            LogIn(device, "dora_plays", "secret5");
            device.See("view: GameListViewController", "wait 2");
        }
    }

    [Fact]
    public void Job8_GameSettingsKeepTheirValuesAcrossARestartAndTheSwitchesReachTheServer()
    {
        using (var server = new ServerProcess())
        {
            // The first device's data folder is kept, so the second GameProcess starts on the same
            // stored data, like the game reopening.
            string data;
            using (var device = GameProcess.OnWelcome(server))
            {
                data = device.DataFolder;
                SignUp(device, "eve@example.org", "secret6", "eve_plays");
                string screen = device.See("view: GameSettingsViewController", "tap LeftBurgerButton", "wait 1", "tap GameSettingsButton", "wait 2");
                // The defaults before any change: white pips, full volume and sound on.
                Assert.Contains("button \"White Pips\" selected WhitePipsButton", screen);
                Assert.Contains("item value 1.00 VolumeSlider", screen);
                Assert.Contains("button \"Sound\" selected on soundSwitch", screen);
                // One tap on each of the three controls; the second run expects the volume at 0.50
                // after this single tap on the slider.
                device.Type("", 0, "tap ColorPipsButton", "tap VolumeSlider", "tap soundSwitch", "wait 1", "tap LeftBurgerButton", "wait 1", "tap GameListButton");
                // The switches must reach the server as device preferences within 20; leaving for
                // the game list comes before this.
                Assert.True(server.WaitFor("setDevicePreferences [eve_plays] -> ok", 20), server.Log);
            }
            using (var device = new GameProcess(server, data))
            {
                // The restarted game opens on the game list, still signed in, without any log-in
                // steps.
                device.See("view: GameListViewController", "wait 8");
                string screen = device.See("view: GameSettingsViewController", "tap LeftBurgerButton", "wait 1", "tap GameSettingsButton", "wait 2");
                Assert.Contains("button \"Color Pips\" selected ColorPipsButton", screen);
                Assert.Contains("item value 0.50 VolumeSlider", screen);
                Assert.Contains("button \"Sound\" off soundSwitch", screen);
                // Vibrate was never touched, so it must keep its default through the restart.
                Assert.Contains("button \"Vibrate\" selected on vibrateSwitch", screen);
            }
        }
    }

    [Fact]
    public void Job9_HelpOpensItsPagesAndTheTutorial()
    {
        using (var server = new ServerProcess())
        using (var device = GameProcess.OnWelcome(server))
        {
            // A guest: Play Now, leave the tutorial, and play on as a guest.
            device.See("\"Quit Tutorial?\"", "tap PlayNowButton", "wait 3", "tap LeftBackButton");
            // Quitting the tutorial offers guest play; its second button takes it, leaving a guest
            // on the game screen with the side menu.
            device.See("\"Play as Guest\" cancelButton", "tap _secondButton", "wait 3");
            device.See("view: HelpViewController", "tap cancelButton", "wait 1", "tap LeftBurgerButton", "wait 1", "tap HelpButton", "wait 2");
            // Each Help button must make the device log a web page opened at its address, within
            // 10; the device output is the failure message.
            Assert.True(device.Type("[device] web https://game-files.example/rules.html", 10, "tap RulesButton"), device.Output);
            Assert.True(device.Type("[device] web https://static.example/domino/faq/", 10, "tap FAQButton"), device.Output);
            Assert.True(device.Type("[device] web https://static-files.example/legal/tos.html", 10, "tap PrivacyButton"), device.Output);
            Assert.Contains("view: GameViewController", device.See("Whoever has the highest double goes first", "tap TutorialButton", "wait 3"));
        }
    }

    [Fact]
    public void SignUpAndLogInCheckTheFieldsThenTheServersAnswer()
    {
        // A second device on the same server checks log-in errors for an account the first device
        // created.
        using (var server = new ServerProcess())
        using (var again = new GameProcess(server))
        using (var device = GameProcess.OnWelcome(server))
        {
            SignUp(device, "fay@example.org", "secret7", "fay_plays");
            SignOut(device);
            device.See("view: EmailSignUpViewController", "tap SignupButton", "wait 1", "tap EmailButton", "wait 1");
            // The sign-up checks come in this order: empty address, malformed address, short
            // password, then the server's answer that fay's address is taken.
            device.See("\"Please enter an email address.\"", "tap SubmitButton");
            device.See("\"Please enter a valid email address.\"", "tap _button", "wait 1", "type EmailInput fay@example", "tap SubmitButton");
            device.See("\"Password must be at least 6 characters.\"", "tap _button", "wait 1", "type EmailInput fay@example.org", "type PasswordInput abc", "tap SubmitButton");
            device.See("\"Someone is already using this email address.\"", "tap _button", "wait 1", "type PasswordInput wrong12", "tap SubmitButton");
            // Dismissing the last error and going back returns to Welcome before a fresh sign-up.
            device.See("view: WelcomeViewController", "tap _secondButton", "wait 1", "back", "wait 1");

            ToCreateUsername(device, "gus@example.org", "secret8");
            // An empty username is refused on the device; fay_plays is then refused as taken.
            device.See("\"Please enter a valid username\"", "tap SubmitButton");
            device.See("\"Username Taken\"", "tap _button", "wait 1", "type UsernameInput fay_plays", "tap SubmitButton");

            // With no steps, this only waits for the second device to reach Welcome.
            again.See("view: WelcomeViewController");
            // The log-in checks: empty fields, an unknown address, then a known username with the
            // wrong password.
            again.See("\"Please enter a username or email address.\"", "tap LoginButton", "wait 1", "tap EmailButton", "wait 1", "tap SubmitButton");
            again.See("\"No Player Found\"", "tap _button", "wait 1", "type EmailInput nobody@example.org", "type PasswordInput secret7", "tap SubmitButton");
            again.See("\"Invalid Password\"", "tap _button", "wait 1", "type EmailInput fay_plays", "type PasswordInput secret9", "tap SubmitButton");
        }
    }

    [Fact]
    public void AccountSettingsCheckTheNewValuesAndTheNewPassword()
    {
        using (var server = new ServerProcess())
        using (var hal = GameProcess.OnWelcome(server))
        using (var device = GameProcess.OnWelcome(server))
        {
            // Hal exists only so his username is taken when ivy tries to change hers to it.
            Task.WaitAll(Task.Run(() => SignUp(hal, "hal@example.org", "secret1", "hal_plays")),
                Task.Run(() => SignUp(device, "ivy@example.org", "secret2", "ivy_plays")));
            device.See("view: AccountSettingsViewController", "tap LeftBurgerButton", "wait 1", "tap AccountSettingsButton", "wait 2");
            // An invalid e-mail is refused first; after a valid one, the taken username is
            // refused.
            device.See("\"Please enter a valid email\"", "type EmailInput ivy@example", "tap UpdateButton");
            device.See("\"Username Taken\"", "tap _button", "wait 1", "type EmailInput ivy@example.org", "type UsernameInput hal_plays", "tap UpdateButton");
            // The username field must show ivy_plays again after the refused change.
            device.See("input \"ivy_plays\" UsernameInput", "wait 2");

            // Change Password needs the current password, then a new one of at least six
            // characters.
            device.See("\"Please enter your current password\"", "tap ChangePasswordButton", "wait 1", "tap SubmitButton");
            device.See("\"Password must be at least 6 characters\"", "tap _button", "wait 1", "type OldPasswordInput secret2", "type NewPasswordInput abc", "tap SubmitButton");
            // Both refusals come from the device alone: the server never sees an authPlayer call
            // for ivy.
            Assert.DoesNotContain("authPlayer [ivy_plays]", server.Log);
        }
    }

    [Theory]
    [InlineData("robert@mail.co.uk", "ro****@*****co.uk")]
    [InlineData("jo@ab.com", "j*@*b.com")]
    [InlineData("x@abc.com", "x@**c.com")]
    [InlineData("a@b.co", "")]
    public void TheLoginReminderMasksAllButAFewLettersOfTheAddress(string email, string masked)
    {
        // The cases fix the exact masked text, including a short address that gives an empty
        // result.
        Assert.Equal(masked, new MaskedEmailCreator(email).GetMasked());
    }
}
