// Stands in for the game's server: the remote config, the ad waterfalls, the native ad (NAST XML and its images) and impression tracking.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Json;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace DominoServer
{
    static class Ads
    {
        /// <summary>Waterfalls the operator set at the start (SetWaterfall), by ad type: tiers of provider keys.</summary>
        static readonly Dictionary<string, string[][]> setTiers = new Dictionary<string, string[][]>();

        /// <summary>
        /// The remote config document (RemoteConfigService.cs reads the "-android" keys). The blitz clock of the
        /// server reads blitzTimePerTurn and blitzInitialGracePeriod from here too.
        /// </summary>
        public static readonly D Config = new D
        {
            { "configRefreshTime", 300 },
            { "passivePollingFrequency-android", 6 },
            { "onlinePollingFrequency-android", 3.5 },
            { "livePollingFrequency-android", 3 },
            { "blitzMatchmakingPollingFrequency-android", 2 },
            { "blitzTimePerTurn-android", 30 },
            { "blitzInitialGracePeriod-android", 5 },
            { "multiplayerMovesPerInterstitial-android", 6 },
            { "houseAdInterstitialFrequency-android", 4 },
            { "adswitches-android", new D { { "banner", true }, { "interstitial", true }, { "video", true }, { "native", true } } },
            { "waterfalls", new D { { "banner", Waterfall("banner") }, { "interstitial", Waterfall("interstitial") }, { "video", Waterfall("video") } } },
            { "advisories-android", new List<object>() },
        };

        static readonly Dictionary<string, int> counts = new Dictionary<string, int>();
        static readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();

        /// <summary>
        /// A waterfall as AdWaterfallParser reads it: tiers of providers, tried in order, each provider a key that
        /// AdsManager knows (or "abner", the native ad server), a campaign and the entry id impressions report.
        /// </summary>
        static D Waterfall(string type)
        {
            string[][] tiers;
            if (!setTiers.TryGetValue(type, out tiers))
                switch (type)
                {
                    case "banner": tiers = new[] { new[] { "mopub" }, new[] { "admob" }, new[] { "housead" } }; break;
                    case "interstitial": tiers = new[] { new[] { "applovin", "startapp" }, new[] { "housead" } }; break;
                    case "video": tiers = new[] { new[] { "applovin" } }; break;
                    default: tiers = new[] { new[] { "abner" } }; break;
                }
            var entries = tiers.Select(tier => (object)tier.Select(key => (object)new D { { "key", key }, { "weight", 1 },
                { "campaign", type + "-" + key }, { "wfeid", type + "-" + key } }).ToList()).ToList();
            return new D { { "wfid", "wf-" + type }, { "entries", entries } };
        }

        /// <summary>Replaces the banner, interstitial or video waterfall: "lifestreet/mopub,admob" is two tiers.</summary>
        public static void SetWaterfall(string type, string tiers)
        {
            var waterfalls = (D)Config["waterfalls"];
            if (!waterfalls.ContainsKey(type)) throw new ArgumentException("Unknown setting: " + type);
            setTiers[type] = tiers.Split('/').Select(tier => tier.Split(',')).ToArray();
            waterfalls[type] = Waterfall(type);
        }

        /// <summary>Puts in an advisory with TEXT as its message (advisory=TEXT); the game shows each guid once.</summary>
        public static void AddAdvisory(string text)
        {
            ((List<object>)Config["advisories-android"]).Add(new D { { "guid", "advisory-" + text }, { "title", "Advisory" }, { "message", text },
                { "dismissButtonTitle", "OK" }, { "actionButtonTitle", "More" }, { "actionURL", "http://domino.example" }, { "advisoryAction", 2 } });
        }

        /// <summary>Answers the config and ad paths, or null for a path it doesn't know.</summary>
        public static byte[] Serve(string path, NameValueCollection query, string prefix, ref string type, ref string note)
        {
            string[] parts = path.Trim('/').Split('/');
            if (path == "/config/v1.0/domino/config") return Json(Config);
            if (path == "/abner/v1.0/domino/wf")
            {
                string adType = query["type"] ?? "banner";
                note = adType + " waterfall";
                return Json(new D { { adType, Waterfall(adType) } });
            }
            if (path == "/abner/v1.0/domino/wf/imp")
            {
                string key = query["wfid"] + "/" + query["wfeid"];
                note = "impression " + key + " #" + Count("impression " + key);
                return Json(new D { { "response", "ok" } });
            }
            if (parts.Length != 6 || path.StartsWith("/abner/v1.0/domino/native/") == false) return null;
            string name = parts[5];
            switch (parts[4])
            {
                case "serve":
                    type = "application/xml";
                    note = "native ad " + name + " for " + query["placement"];
                    return Encoding.UTF8.GetBytes(NativeAd(name, prefix));
                case "click":
                    type = "text/plain";
                    note = "click " + name + " #" + Count("click " + name);
                    return Encoding.UTF8.GetBytes("ad " + name + " clicked");
                case "img":
                    if (name != "main.png" && name != "icon.png") return null;
                    type = "image/png";
                    if (!images.ContainsKey(name)) images[name] = name == "main.png" ? BlankPng(1200, 627) : BlankPng(80, 80);
                    return images[name];
            }
            return null;
        }

        static byte[] Json(object o) { return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(o, Program.JsonOptions)); }

        static int Count(string key)
        {
            int n;
            counts.TryGetValue(key, out n);
            return counts[key] = n + 1;
        }

        /// <summary>
        /// One native ad in the NAST XML that NativeAdDeserializer reads: Ad > Assets (Image, Text), Actions (Action),
        /// Trackers (Tracker), each typed by a "type" attribute, its URL or text as the element's text.
        /// </summary>
        static string NativeAd(string campaign, string prefix)
        {
            string native = prefix + "abner/v1.0/domino/native/";
            Func<string, string> x = s => SecurityElement.Escape(s);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<NAST version=\"1.0\">\n  <Ad id=\"" + x(campaign) + "\">\n    <Assets>\n"
                + "      <Image id=\"1\" type=\"main\" width=\"1200\" height=\"627\">" + native + "img/main.png</Image>\n"
                + "      <Image id=\"2\" type=\"icon\" width=\"80\" height=\"80\">" + native + "img/icon.png</Image>\n"
                + "      <Text type=\"headline\">Play a friend</Text>\n"
                + "      <Text type=\"main\">Challenge someone to a blitz game.</Text>\n"
                + "      <Text type=\"cta\">Play</Text>\n"
                + "      <Text type=\"rating\">4.5</Text>\n    </Assets>\n"
                + "    <Actions>\n      <Action type=\"click\">" + native + "click/" + x(campaign) + "</Action>\n    </Actions>\n"
                + "    <Trackers>\n      <Tracker type=\"impression\">" + x(prefix + "abner/v1.0/domino/wf/imp?wfid=wf-native&wfeid=" + campaign)
                + "</Tracker>\n    </Trackers>\n  </Ad>\n</NAST>\n";
        }

        /// <summary>A blank (light grey) PNG of the given size: the placeholder for the ad's art.</summary>
        static byte[] BlankPng(int width, int height)
        {
            var rows = new byte[(width * 3 + 1) * height];
            for (int i = 0; i < rows.Length; i++) rows[i] = i % (width * 3 + 1) == 0 ? (byte)0 : (byte)0xE0;
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(rows, 0, rows.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8; // 8 bits a channel, colour type 2 (RGB)
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream png, string name, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(name).Concat(data).ToArray();
            var word = new byte[4];
            BigEndian(word, 0, (uint)data.Length);
            png.Write(word);
            png.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BigEndian(word, 0, crc ^ 0xFFFFFFFF);
            png.Write(word);
        }

        static void BigEndian(byte[] buffer, int at, uint value)
        {
            for (int i = 0; i < 4; i++) buffer[at + i] = (byte)(value >> (24 - 8 * i));
        }
    }
}
