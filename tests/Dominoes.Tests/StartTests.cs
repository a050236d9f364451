/*
 * Starts a device against a local server process and checks that it reaches the Welcome view. In
 * the first test the server is started with an advisory, whose text must appear in the Welcome
 * dialog. In the second, the prefs are seeded before the device starts. Both tests fail on any
 * "Exception" in the device log.
 */
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewDeviceLandsOnWelcomeAfterTheConfigIsFetched()
    {
        using (var server = new ServerProcess("advisory=\"Servers restart at ten.\""))
        using (var device = new GameProcess(server))
        {
            // Waits for the Welcome view to appear; if it never does, the assertion message is the
            // device output.
            Assert.True(device.Type("view: WelcomeViewController", 30, "wait 6", "screen"), device.Output);
            string screen = device.Screen();
            Assert.Contains("label \"Servers restart at ten.\" _bodyLabel", screen);
            Assert.Contains("button \"OK\" _button", screen);
            Assert.Contains("button \"More\" _secondButton", screen);
            Assert.Contains("\"Play Now\"", screen);
            Assert.Contains("\"Sign Up\"", screen);
            Assert.Contains("\"Log In\"", screen);
            // Checks that the server got the config request, using the server log as the failure
            // message.
            Assert.True(server.WaitFor("GET /config/v1.0/domino/config"), server.Log);
            Assert.DoesNotContain("Exception", device.Log);
        }
    }

    [Fact]
    public void ARatePromptDateSavedInAnotherRegionsFormatStillStarts()
    {
        using (var server = new ServerProcess())
        {
            string data = Directory.CreateTempSubdirectory("domino-device").FullName;
            // The saved date is day-first with a day above 12, so a month-first parse cannot read
            // it.
            File.WriteAllText(Path.Combine(data, "playerprefs.json"),
                "{\"RatePrompt._updateOrLastPromptDate\":{\"t\":\"s\",\"v\":\"25/12/2025 22:00:00\"}}");
            using (var device = GameProcess.OnWelcome(server, data))
            {
                Assert.DoesNotContain("Exception", device.Log);
            }
        }
    }
}
