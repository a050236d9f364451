/*
 * Tests of the ad, native-ad, reminder and push rules. The banner waterfall runs end to end
 * against a server that names the waterfall; the others call the game's classes in this test
 * process. The class is in the xUnit "InProcess" collection, so it does not run in parallel with
 * other tests in that collection. Its static constructor points the game's stored prefs at a
 * temporary folder unless DOMINO_DATA is already set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ads.NativeAds;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the ad and notification jobs rest on. The waterfall runs in the program against a
/// server that names the waterfall; the rest runs here on the game's own classes.
/// </summary>
[Collection("InProcess")]
public class AdsTests
{
    static AdsTests()
    {
        // The classes below keep prefs; a test run keeps them in a folder of its own.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DOMINO_DATA")))
            Environment.SetEnvironmentVariable("DOMINO_DATA", System.IO.Directory.CreateTempSubdirectory("domino-tests").FullName);
    }

    /// <summary>
    /// Collects every line the handset shows while run executes. The list is locked because the
    /// handler can run on other threads. The handler is removed in finally even if run throws, and
    /// a copy of the list is returned.
    /// </summary>
    static List<string> Shown(Action run)
    {
        var lines = new List<string>();
        Action<string> shown = line => { lock (lines) lines.Add(line); };
        Handset.Shown += shown;
        try { run(); }
        finally { Handset.Shown -= shown; }
        lock (lines) return lines.ToList();
    }

    [Fact]
    public void BannerTriesEachTierInOrderAndFallsToTheNextWhenAProviderFails()
    {
        // LifeStreet and StartApp serve no banner on a device: each fails after the request timeout.
        using (var server = new ServerProcess("banner=lifestreet,startapp/housead/mopub"))
        using (var device = new GameProcess(server))
        {
            // Waits up to 40 for the house banner, which follows the two failing providers'
            // timeouts.
            Assert.True(device.Type("ad-display format=banner, provider=housead", 40), device.Output);
            // Each banner request line ends with the provider name after its last '='.
            string[] tried = device.Output.Split('\n').Where(l => l.Contains("Flurry ad-request format=banner"))
                .Select(l => l.Substring(l.LastIndexOf('=') + 1).Trim()).ToArray();
            // The two providers of the first tier are sorted before comparing, so the order
            // between them is not checked.
            Assert.Equal(new[] { "lifestreet", "startapp" }, tried.Take(2).OrderBy(p => p));
            // Only the house ad is asked for after them, so the waterfall stops there and MoPub is
            // never asked for.
            Assert.Equal(new[] { "housead" }, tried.Skip(2));
            // The house banner is the game's own view, moved onto the screen.
            device.Type("", 1, "wait 1");
            Assert.Matches(@"button UpgradeButton \(\d+, \d+\)\r?\n", device.Screen());
            Assert.True(server.WaitFor("impression wf-banner/banner-housead"), server.Log);
            Assert.DoesNotContain("MoPub", device.Output);
        }
    }

    [Fact]
    public void NativeAdXmlGivesItsTextsClickImagesAndImpressionTrackers()
    {
        const string assets = "<Image id=\"1\" type=\"main\" width=\"1200\" height=\"627\"> http://ads/main.png </Image>"
            + "<Image id=\"2\" type=\"icon\" width=\"80\" height=\"80\">http://ads/icon.png</Image>";
        const string xml = "<?xml version=\"1.0\"?><NAST version=\"1.0\"><Ad id=\"a\"><Assets>" + assets
            + "<Text type=\"headline\"> Play </Text><Text type=\"main\">Body</Text><Text type=\"cta\">Go</Text><Text type=\"rating\">4.5</Text>"
            + "</Assets><Actions><Action type=\"click\">http://ads/click</Action></Actions>"
            + "<Trackers><Tracker type=\"impression\">http://ads/imp1</Tracker><Tracker type=\"impression\">http://ads/imp2</Tracker></Trackers></Ad></NAST>";

        NASTContent content = NativeAdDeserializer.Deserialize(xml);
        NativeAdResources resources = NativeAdResponseParser.Parse(content);
        List<AdImage> images = NativeAdResponseParser.GetImages(content);

        // The headline arrives padded with spaces and comes back trimmed.
        Assert.Equal(new[] { "Play", "Body", "Go", "4.5" }, new[] { resources.HeadlineText, resources.MainText, resources.CallToActionText, resources.Rating });
        Assert.Equal("http://ads/click", resources.ActionUrl);
        Assert.Equal(new[] { "http://ads/imp1", "http://ads/imp2" }, resources.TrackImpressionUrls);
        // The image address is trimmed here, in the test, so the parser's image text may keep its
        // spaces.
        Assert.Equal(new[] { "main 1200x627 http://ads/main.png", "icon 80x80 http://ads/icon.png" },
            images.Select(i => i.Type + " " + i.Width + "x" + i.Height + " " + i.Text.Trim()));

        // An ad without images parses, and gives none to load.
        NASTContent imageless = NativeAdDeserializer.Deserialize(xml.Replace(assets, ""));
        Assert.Equal("Play", NativeAdResponseParser.Parse(imageless).HeadlineText);
        // The ?? accepts either null or an empty list for an ad with no images.
        Assert.Empty(NativeAdResponseParser.GetImages(imageless) ?? new List<AdImage>());
    }

    /// <summary>
    /// An open casual match whose last move was daysSinceUpdate days ago, against an opponent of
    /// that name.
    /// </summary>
    static Match MyTurn(string opponent, double daysSinceUpdate, MultiplayerMatch.Status status = MultiplayerMatch.Status.Open)
    {
        var player = new Dictionary<string, object> { { "player_uuid", "id-" + opponent }, { "username", opponent } };
        return new CasualMultiplayerMatch { uuid = opponent, status = status, updatedDate = DateTime.UtcNow.AddDays(-daysSinceUpdate),
            opponentParticipant = new Participant(player) };
    }

    [Fact]
    public void LocalRemindersComeTwoDaysThenOneDayBeforeAMatchExpiresSevenDaysAfterItsLastMove()
    {
        // With expiry seven days after the last move: ann (1 day) expires in 6 days, so her 2-day
        // reminder is 4 days off, 345600 s; bea (5.5) expires in 1.5 days, so only the 1-day
        // reminder is left, 43200 s off; cal (6.5) is past both; and dan's match has ended.
        LocalUser.Instance.MyTurnMultiplayerMatches = new List<Match> { MyTurn("ann", 1), MyTurn("bea", 5.5), MyTurn("cal", 6.5),
            MyTurn("dan", 1, MultiplayerMatch.Status.Ended) };
        List<string> lines = Shown(() => LocalNotificationScheduler.Instance.ScheduleLocalNotifications())
            .Where(l => l.StartsWith("notification #")).ToList();

        Assert.Equal(2, lines.Count);
        // The patterns allow a little less than 345600 and 43200 s, for the time passed since the
        // matches were made.
        Assert.Matches(@" in 3455\d\d s: .*with ann will expire in 2 days", lines[0]);
        Assert.Matches(@" in 431\d\d s: .*with bea will expire in 1 day", lines[1]);
        Assert.Contains("\"match_uuid\":\"bea\"", lines[1]);
    }

    [Fact]
    public void PushPayloadNamesItsMatchAndKind()
    {
        // The action is read as a string, a long or an int.
        var move = new PushNotification(new Dictionary<string, object> { { "action", "1" }, { "match_uuid", "m1" } });
        var challenge = new PushNotification(new Dictionary<string, object> { { "action", 9L }, { "match_uuid", "m2" } });
        var marketing = new PushNotification(new Dictionary<string, object> { { "action", 7 }, { "url", "http://x" } });

        Assert.True(move.HasMatchID && move.IsMatchPush && !move.IsChallenge && !move.IsMarketingPush);
        Assert.Equal("m1", move.matchID);
        Assert.True(challenge.IsChallenge && !challenge.IsMatchPush);
        // Action 9 is a blitz challenge.
        Assert.Equal(PushNotification.Type.BlitzChallenge, challenge.type);
        Assert.True(marketing.IsMarketingPush && !marketing.HasMatchID);
        Assert.Equal("http://x", marketing.url);
    }
}
