// Stands in for the game's server: the HTTP front (HttpListener), the JSON envelope, the OAuth check and the start.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Web;

namespace DominoServer
{
    /// <summary>An error answered as {"response":"error","response_code":Code,"exception":Message}.</summary>
    class ApiError : Exception
    {
        public int Code;
        public ApiError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>One API call: its body (JSON body, or query for GET), the player it names and the device that signed it.</summary>
    class Call
    {
        public Dictionary<string, object> Body;
        public Player Player;
        public Device Device;
        public string Prefix;
    }

    static class Program
    {
        static Api api = new Api();
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static void Main(string[] args)
        {
            // The port comes from the first argument, else from DOMINO_SERVER's URL, else 5080.
            string port = args.Length > 0 && !args[0].Contains('=') ? args[0] : null;
            // The operator's settings of this stand-in, as NAME=VALUE arguments (no client call can set them):
            // adfree=USERNAME gives that player the server's ad_free preference; a number setting of the remote config
            // takes a new value (multiplayerMovesPerInterstitial-android=1); banner=, interstitial= or video=TIERS
            // replaces that waterfall, tiers split by '/', providers in a tier by ',' (banner=lifestreet/mopub);
            // advisory=TEXT puts in an advisory with that message.
            foreach (string arg in args.Where(a => a.Contains('=')))
            {
                string name = arg.Substring(0, arg.IndexOf('=')), value = arg.Substring(arg.IndexOf('=') + 1);
                if (name == "adfree") Api.AdFreeUsernames.Add(value);
                else if (name == "advisory") Ads.AddAdvisory(value);
                else if (Ads.Config.ContainsKey(name)) Ads.Config[name] = double.Parse(value, CultureInfo.InvariantCulture);
                else Ads.SetWaterfall(name, value);
            }
            string env = Environment.GetEnvironmentVariable("DOMINO_SERVER");
            if (port == null && !string.IsNullOrEmpty(env)) port = new Uri(env).Port.ToString();
            if (port == null) port = "5080";

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + "/");
            // One request at a time, so the state needs no locks.
            while (true)
            {
                var ctx = listener.GetContext();
                try { Handle(ctx); }
                catch (Exception e) { Console.WriteLine("  failed: " + e.Message); ctx.Response.Abort(); }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            string prefix = "http://" + req.Url.Authority + "/";
            NameValueCollection query = HttpUtility.ParseQueryString(req.Url.Query);
            string type = "application/json", note = "ok", who = "";
            int status = 200;
            byte[] bytes;

            if (path.StartsWith("/api/v"))
            {
                // "/api/v2.8/blitz/createMatch" and the older "/api/v2.1/addChatMessage/" name their call after the version.
                string name = string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(2));
                var call = new Call { Prefix = prefix };
                object result;
                try
                {
                    call.Body = req.HttpMethod == "GET" ? FromQuery(query) : ReadBody(req);
                    if (!api.Has(name)) throw new ApiError(404, "No such call: " + name);
                    // Every OAuthRequest of the client is signed; the plain calls are checked too when they carry a header.
                    if (req.Headers["Authorization"] != null || !Api.Unsigned.Contains(name)) call.Device = CheckOAuth(req, path, query);
                    result = api.Run(name, call);
                    if (!(result is string))
                    {
                        var envelope = new Dictionary<string, object> { { "response", "ok" }, { "timestamp", Api.Fmt(DateTime.UtcNow) }, { "data", result } };
                        var mbox = api.Mailbox(call.Player);
                        if (mbox.Count > 0) { envelope["mbox"] = mbox; note = "ok, mbox: " + mbox.Count + " challenge(s)"; }
                        result = envelope;
                    }
                }
                catch (ApiError e)
                {
                    // Errors go out as HTTP 200: the client's transport drops the text of any reply of 400 and above,
                    // and only reads response_code (401 makes it check the time and re-authorize) from a readable reply.
                    result = new Dictionary<string, object> { { "response", "error" }, { "response_code", e.Code }, { "exception", e.Message } };
                    note = "error " + e.Code + " " + e.Message;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    result = new Dictionary<string, object> { { "response", "error" }, { "response_code", 400 }, { "exception", "Bad value: " + e.Message } };
                    note = "error 400 " + e.Message;
                }
                if (call.Player != null) who = " [" + call.Player.Username + "]";
                if (result is string) { type = "text/plain"; note = "\"" + result + "\""; }
                bytes = Encoding.UTF8.GetBytes(result is string ? (string)result : JsonSerializer.Serialize(result, JsonOptions));
            }
            else
            {
                bytes = Ads.Serve(path, query, prefix, ref type, ref note);
                if (bytes == null) { status = 404; note = "not found"; bytes = Encoding.UTF8.GetBytes("not found"); type = "text/plain"; }
            }

            Console.WriteLine(req.HttpMethod + " " + path + who + " -> " + note);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + (type.StartsWith("image") ? "" : "; charset=utf-8");
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        #region JSON

        static Dictionary<string, object> FromQuery(NameValueCollection query)
        {
            var body = new Dictionary<string, object>();
            foreach (string key in query.AllKeys)
                if (key != null) body[key] = query[key];
            return body;
        }

        static Dictionary<string, object> ReadBody(HttpListenerRequest req)
        {
            string text = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            if (string.IsNullOrWhiteSpace(text)) return new Dictionary<string, object>();
            try
            {
                using (var doc = JsonDocument.Parse(text))
                {
                    var body = ToObject(doc.RootElement) as Dictionary<string, object>;
                    if (body == null) throw new ApiError(400, "The body is not a JSON object");
                    return body;
                }
            }
            catch (JsonException e) { throw new ApiError(400, "Bad JSON body: " + e.Message); }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => ToObject(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        #endregion

        #region OAuth

        /// <summary>
        /// The client (OAuthHeader.cs) signs with HMAC-SHA1 by the OAuth 1.0 rules, always as "GET", with the request
        /// URL, the device's key (device_udid) as consumer key, its secret (device_uuid) as consumer secret and no token.
        /// Its header is "OAuth " + the normalized oauth_* parameters + ",oauth_signature=\"…\"", so both ',' and '&'
        /// separate parameters here. Answers the signing device, or a 401.
        /// </summary>
        static Device CheckOAuth(HttpListenerRequest req, string path, NameValueCollection query)
        {
            string header = req.Headers["Authorization"];
            if (header == null || !header.StartsWith("OAuth ")) throw new ApiError(401, "No OAuth header");
            var oauth = new Dictionary<string, string>();
            foreach (string part in header.Substring(6).Split(',', '&'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) oauth[Uri.UnescapeDataString(part.Substring(0, eq).Trim())] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
            }
            string signature, key, stamp;
            Device device;
            if (!oauth.Remove("oauth_signature", out signature) || !oauth.TryGetValue("oauth_consumer_key", out key))
                throw new ApiError(401, "Incomplete OAuth header");
            if (!api.Devices.TryGetValue(key, out device)) throw new ApiError(401, "Unknown OAuth key");
            long seconds;
            oauth.TryGetValue("oauth_timestamp", out stamp);
            if (!long.TryParse(stamp, out seconds) || Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds) > 600)
                throw new ApiError(401, "OAuth timestamp out of range");

            // The URL's own query parameters are signed too, as the standard has it.
            var pairs = oauth.ToList();
            foreach (string k in query.AllKeys)
                if (k != null && !k.StartsWith("oauth_")) pairs.Add(new KeyValuePair<string, string>(k, query[k]));
            string normalized = string.Join("&", pairs.Select(p => new[] { Encode(p.Key), Encode(p.Value) })
                .OrderBy(p => p[0], StringComparer.Ordinal).ThenBy(p => p[1], StringComparer.Ordinal).Select(p => p[0] + "=" + p[1]));
            bool defaultPort = req.Url.IsDefaultPort;
            string url = req.Url.Scheme.ToLowerInvariant() + "://" + req.Url.Host.ToLowerInvariant() + (defaultPort ? "" : ":" + req.Url.Port) + path;
            string baseString = "GET&" + Encode(url) + "&" + Encode(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(device.Secret) + "&")))
            {
                string expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
                if (!CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(signature)))
                    throw new ApiError(401, "Bad OAuth signature");
            }
            return device;
        }

        /// <summary>Percent-encoding of RFC 3986: all but the unreserved characters.</summary>
        static string Encode(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? ""))
            {
                char ch = (char)b;
                if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || "-._~".IndexOf(ch) >= 0) sb.Append(ch);
                else sb.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        #endregion
    }
}
