// Stands in for the game's server: the devices, players, matches, stats, chats and mailbox it keeps, and the API calls of src/ on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using D = System.Collections.Generic.Dictionary<string, object>;

namespace DominoServer
{
    class Player
    {
        public string Id, Username, Email, Phone, FacebookId, PasswordHash, PipPack, InviteCode, OnlineMatch;
        // A player who just signed up or logged in is using the app: online until a client says otherwise
        // (the client reports "online" only when the app opens and when a game is left).
        public bool Online = true;
        // The server-side ad-free preference: nothing the client sends sets it (purchases never validate here);
        // the operator names ad-free players at the start (Api.AdFreeUsernames).
        public bool AdFree { get { return Username != null && Api.AdFreeUsernames.Contains(Username); } }
        public int InviteUses;
        public DateTime LastSeen = DateTime.UtcNow;
        public HashSet<string> Blocked = new HashSet<string>();
    }

    class Device
    {
        public string Udid, Key, Secret, PushToken, PlayerId;
        public D Preferences;
    }

    /// <summary>One player's part in a match.</summary>
    class Seat
    {
        public string PlayerId;
        public int Outcome, Score, Moves;
        public DateTime? LastPlayed, LastReadChats;
        public bool Hidden, Acknowledged, Nudged;
    }

    class Chat
    {
        public string Author, Content;
        public DateTime At;
    }

    /// <summary>A casual or blitz match; a pending blitz match is one whose status is still Matching or Challenged.</summary>
    class Game
    {
        public string Id = Guid.NewGuid().ToString(), Key = Api.NewToken(8), Creator, Current, RematchId;
        public bool Blitz, Accepted;
        public int Mask, Status, Attributes, Step;
        public List<Seat> Seats = new List<Seat>();
        public D Data;
        public DateTime Created = DateTime.UtcNow, Updated = DateTime.UtcNow, TurnStart = DateTime.UtcNow;
        public DateTime? LastMoved;
        public List<Chat> Chats = new List<Chat>();

        public Seat SeatOf(string id) { return Seats.FirstOrDefault(s => s.PlayerId == id); }
        public Seat Other(string id) { return Seats.FirstOrDefault(s => s.PlayerId != id); }
    }

    class Api
    {
        // MultiplayerMatch.Status; 4 is the one number that enum leaves free, used here for a challenge not yet
        // accepted (the client's Status.Invited, Status.Challenged and Status.Idle).
        const int Matching = 0, Open = 1, Ended = 2, Declined = 3, Invited = 4, TimeExpired = 5, Starting = 6, Quit = 8;
        // Participant.Outcome.
        const int OQuit = 1, Won = 2, Lost = 3, OTimeExpired = 5, ODeclined = 6, DeclinedOn = 7, QuitOn = 9, TimeExpiredOn = 10;
        const string AppId = "com.melvenex.domino.android";
        static readonly TimeSpan PendingLife = TimeSpan.FromSeconds(60), OnlineLife = TimeSpan.FromMinutes(5);
        const float PreMovePadding = 1f, PostMovePadding = 2f;

        /// <summary>Calls the client sends without an OAuth header (PostRequest and GetRequest).</summary>
        public static readonly HashSet<string> Unsigned = new HashSet<string> { "addDevice", "getServerTime", "logWarning",
            "updateDevicePushToken", "getWebChatToken", "blitz/getWebChatToken", "getPlayerOnlineStatus", "matchLastUpdate",
            "blitz/getMatchLastUpdate", "blitz/available" };

        /// <summary>The players the server's operator made ad-free (the start's adfree= arguments).</summary>
        public static readonly HashSet<string> AdFreeUsernames = new HashSet<string>();
        public readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly Dictionary<string, Game> games = new Dictionary<string, Game>();
        readonly Dictionary<string, string> chatTokens = new Dictionary<string, string>();
        readonly Dictionary<string, Func<Call, object>> routes;

        public Api()
        {
            routes = new Dictionary<string, Func<Call, object>>
            {
                { "addDevice", AddDevice }, { "associateUserWithDevice", AssociateUserWithDevice }, { "getServerTime", GetServerTime },
                { "logWarning", LogWarning }, { "updateDevicePushToken", UpdateDevicePushToken }, { "getDevicePreferences", GetDevicePreferences },
                { "setDevicePreferences", SetDevicePreferences }, { "purchaseItem", PurchaseItem },
                { "getPlayer", c => new D { { "player", PlayerDict(Need(c)) } } }, { "setPlayer", SetPlayer }, { "authPlayer", AuthPlayer },
                { "resetPlayerPassword", ResetPlayerPassword }, { "player/username/suggest", SuggestUsername },
                { "setPlayerOnlineStatus", SetPlayerOnlineStatus }, { "getPlayerOnlineStatus", c => OnlineText(Find(Str(c, "opponent_uuid"))) },
                { "lookupPlayer", LookupPlayer }, { "getPlayersByFBIDs", c => PlayersBy(c, "player_fbids", p => p.FacebookId) },
                { "getPlayersByUUIDs", c => PlayersBy(c, "player_uuids", p => p.Id) }, { "blitz/createTemporaryIdentity", CreateTemporaryIdentity },
                { "player/invitation", Invitation }, { "getInvitationByCode", InvitationByCode },
                { "listBlockedPlayers", c => new D { { "opponents", Need(c).Blocked.Select(id => (object)PlayerDict(players[id])).ToList() } } },
                { "blockPlayer", c => Block(c, true) }, { "unblockPlayer", c => Block(c, false) },
                { "getPlayerStats", c => new D { { "record", Record(Need(c)) } } }, { "getAllRecordsVsPlayers", AllRecordsVsPlayers },
                { "getRecordVsPlayer", RecordVsPlayer }, { "getPlayerPreferences", GetPlayerPreferences }, { "setPlayerPreferences", SetPlayerPreferences },
                { "getWebChatToken", WebChatToken }, { "blitz/getWebChatToken", WebChatToken }, { "addChatMessage", AddChatMessage },
                { "getMatchesForPlayer", MatchesForPlayer }, { "hideMatches", HideMatches }, { "hideMatch", HideMatch },
                { "startMatch", StartMatch }, { "joinRandomMatch", JoinRandomMatch }, { "acceptMatch", AcceptMatch },
                { "getMatchData", c => View(GameFor(c), c.Player) }, { "setMatchData", SetMatchData }, { "matchLastUpdate", LastUpdate },
                { "makeAMove", MakeAMove }, { "quitMatch", QuitMatch }, { "completeMatch", CompleteMatch },
                { "acknowledgeMatchEnd", AcknowledgeMatchEnd }, { "nextMatchWith", NextMatchWith }, { "nudgePlayer", NudgePlayer },
                { "blitz/createMatch", BlitzCreateMatch }, { "blitz/joinRandomMatch", BlitzJoinRandomMatch }, { "blitz/joinMatch", BlitzJoinMatch },
                { "blitz/declineMatch", BlitzDeclineMatch }, { "blitz/getPendingMatchStatus", BlitzPendingMatchStatus },
                { "blitz/cancelPendingMatch", BlitzCancelPendingMatch }, { "blitz/getMatchData", BlitzGetMatchData },
                { "blitz/setMatchData", SetMatchData }, { "blitz/makeAMove", MakeAMove }, { "blitz/quitMatch", QuitMatch },
                { "blitz/completeMatch", CompleteMatch }, { "blitz/getMatchLastUpdate", LastUpdate }, { "blitz/resetMatchTimer", BlitzResetMatchTimer },
                { "blitz/getLatestChatMessagesFromOpponent", LatestChatMessages }, { "blitz/available", c => new D { { "available", true } } },
            };
        }

        public bool Has(string name) { return routes.ContainsKey(name); }

        /// <summary>Runs a call for the player its body names (player_uuid); answers the reply's data, or raw text.</summary>
        public object Run(string name, Call c)
        {
            c.Player = Find(Str(c, "player_uuid"));
            if (c.Player != null) c.Player.LastSeen = DateTime.UtcNow;
            return routes[name](c);
        }

        #region Helpers

        public static string Fmt(DateTime d) { return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture); }
        static object Fmt(DateTime? d) { return d == null ? null : Fmt(d.Value); }
        public static string NewToken(int bytes) { return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant(); }
        static string Hash(string id, string password) { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id + ":" + password))); }
        static bool Same(string a, string b) { return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        static string Digits(string s) { return new string((s ?? "").Where(char.IsDigit).ToArray()); }

        static object Value(Call c, string key) { object v; return c.Body.TryGetValue(key, out v) ? v : null; }
        static string Str(Call c, string key) { object v = Value(c, key); return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture); }
        static int? Int(Call c, string key) { object v = Value(c, key); return v == null ? (int?)null : Convert.ToInt32(v, CultureInfo.InvariantCulture); }
        static bool Bool(Call c, string key) { object v = Value(c, key); return v != null && Convert.ToBoolean(v, CultureInfo.InvariantCulture); }

        Player Find(string id) { Player p; return id != null && players.TryGetValue(id, out p) ? p : null; }
        Player FindBy(Func<Player, bool> match) { return players.Values.FirstOrDefault(match); }

        /// <summary>The player the call is made for; every player call needs one.</summary>
        static Player Need(Call c)
        {
            if (c.Player == null) throw new ApiError(403, "Unknown player");
            return c.Player;
        }

        Player PlayerOr404(string id)
        {
            Player p = Find(id);
            if (p == null) throw new ApiError(404, "No such player");
            return p;
        }

        static bool Blocks(Player a, Player b) { return a.Blocked.Contains(b.Id) || b.Blocked.Contains(a.Id); }

        #endregion

        #region Devices

        object AddDevice(Call c)
        {
            // One key and secret per device id; a device that asks again (the client's re-authorize) gets the same pair.
            string udid = Str(c, "udid") ?? NewToken(16);
            Device device = Devices.Values.FirstOrDefault(d => d.Udid == udid);
            if (device == null)
            {
                device = new Device { Udid = udid, Key = NewToken(20), Secret = Guid.NewGuid().ToString() };
                Devices[device.Key] = device;
            }
            return new D { { "device", new D { { "device_udid", device.Key }, { "device_uuid", device.Secret } } } };
        }

        object AssociateUserWithDevice(Call c)
        {
            c.Device.PlayerId = Need(c).Id;
            return new D();
        }

        object GetServerTime(Call c) { return new D { { "datetime", Fmt(DateTime.UtcNow) } }; }

        object LogWarning(Call c)
        {
            Console.WriteLine("  warning: " + Str(c, "warning") + " (" + Str(c, "visibleViewController") + ")");
            return new D();
        }

        /// <summary>The device a body's "udid" names: its OAuth key, or the raw device id the client falls back to.</summary>
        Device DeviceFor(Call c)
        {
            string udid = Str(c, "udid");
            Device device = Devices.Values.FirstOrDefault(d => d.Key == udid || d.Udid == udid) ?? c.Device;
            if (device == null) throw new ApiError(404, "Unknown device");
            return device;
        }

        object UpdateDevicePushToken(Call c)
        {
            DeviceFor(c).PushToken = Str(c, "push_token");
            return new D();
        }

        object GetDevicePreferences(Call c)
        {
            D prefs = DeviceFor(c).Preferences ?? new D { { "enabled", true }, { "sound", "1" }, { "vibrate", "1" }, { "light", "1" } };
            return new D { { "preferences", prefs } };
        }

        object SetDevicePreferences(Call c)
        {
            var prefs = Value(c, "preferences") as D;
            if (prefs == null) throw new ApiError(400, "No preferences");
            DeviceFor(c).Preferences = prefs;
            return new D();
        }

        /// <summary>Purchases can't be checked against the store here, so no receipt is valid.</summary>
        object PurchaseItem(Call c)
        {
            Need(c);
            return new D { { "valid", false }, { "status", 0 } };
        }

        #endregion

        #region Players

        D PlayerDict(Player p)
        {
            return new D { { "player_uuid", p.Id }, { "username", p.Username }, { "facebook_id", p.FacebookId },
                { "email_address", p.Email }, { "phone_number", p.Phone }, { "is_online", OnlineText(p) },
                { "has_password", p.PasswordHash != null }, { "last_update", Fmt(p.LastSeen) } };
        }

        /// <summary>
        /// What User.cs reads as online status: empty when offline, else the app id, with ".casual.&lt;match&gt;" or
        /// ".blitz.&lt;match&gt;" while the player is in a match.
        /// </summary>
        string OnlineText(Player p)
        {
            if (p == null || !p.Online || DateTime.UtcNow - p.LastSeen > OnlineLife) return "";
            Game g;
            if (p.OnlineMatch == null || !games.TryGetValue(p.OnlineMatch, out g)) return AppId;
            return AppId + (g.Blitz ? ".blitz." : ".casual.") + g.Id;
        }

        object SetPlayer(Call c)
        {
            Player p = c.Player;
            string username = Str(c, "username"), email = Str(c, "email_address"), phone = Str(c, "phone_number");
            string facebookId = Str(c, "facebook_id"), password = Str(c, "password");
            if (p == null)
            {
                if (Str(c, "player_uuid") != null) throw new ApiError(404, "No such player");
                if (string.IsNullOrEmpty(username)) throw new ApiError(400, "A username is needed");
                if ((string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) && string.IsNullOrEmpty(facebookId))
                    throw new ApiError(400, "An e-mail address and password, or a Facebook id, is needed");
                p = new Player { Id = Guid.NewGuid().ToString() };
            }
            if (FindBy(x => x != p && Same(x.Username, username)) != null) throw new ApiError(409, "That username is taken");
            if (FindBy(x => x != p && Same(x.Email, email)) != null) throw new ApiError(409, "That e-mail address is in use");
            if (FindBy(x => x != p && Same(x.FacebookId, facebookId)) != null) throw new ApiError(409, "That Facebook account is in use");
            if (username != null) p.Username = username;
            if (email != null) p.Email = email;
            if (phone != null) p.Phone = phone;
            if (facebookId != null) p.FacebookId = facebookId;
            if (!string.IsNullOrEmpty(password)) p.PasswordHash = Hash(p.Id, password);
            players[p.Id] = p;
            return new D { { "player", PlayerDict(p) } };
        }

        /// <summary>Answers an EmailAuthStatus code, with the player when it is OK (0).</summary>
        object AuthPlayer(Call c)
        {
            string login = Str(c, "login"), email = Str(c, "email_address"), password = Str(c, "password") ?? "";
            Player p = login != null ? FindBy(x => Same(x.Email, login) || Same(x.Username, login)) : FindBy(x => Same(x.Email, email));
            int code = p == null ? (login != null ? 5 : 1) : p.PasswordHash == null ? 3 : p.PasswordHash != Hash(p.Id, password) ? 2 : 0;
            var data = new D { { "code", code } };
            if (code == 0) data["player"] = PlayerDict(p);
            return data;
        }

        object ResetPlayerPassword(Call c)
        {
            string email = Str(c, "email_address");
            Player p = FindBy(x => Same(x.Email, email));
            if (p == null) throw new ApiError(404, "No player has that e-mail address");
            string password = NewToken(4);
            p.PasswordHash = Hash(p.Id, password);
            // The e-mail the server would send.
            Console.WriteLine("  mail to " + p.Email + ": your new password is " + password);
            return new D();
        }

        object SuggestUsername(Call c)
        {
            string stem = new string((Str(c, "name") ?? "").Where(char.IsLetterOrDigit).ToArray());
            if (stem.Length == 0) stem = "player";
            string name = stem;
            for (int n = 1; FindBy(x => Same(x.Username, name)) != null; n++) name = stem + n;
            return new D { { "username", name } };
        }

        object SetPlayerOnlineStatus(Call c)
        {
            Player p = Need(c);
            p.Online = Bool(c, "online");
            p.OnlineMatch = Str(c, "match_uuid");
            return new D();
        }

        object LookupPlayer(Call c)
        {
            string v;
            Player p = null;
            if ((v = Str(c, "facebook_id")) != null) p = FindBy(x => x.FacebookId == v);
            else if ((v = Str(c, "username")) != null) p = FindBy(x => Same(x.Username, v));
            else if ((v = Str(c, "email_address")) != null) p = FindBy(x => Same(x.Email, v));
            else if ((v = Str(c, "phone_number")) != null) p = FindBy(x => Digits(x.Phone).Length > 0 && Digits(x.Phone) == Digits(v));
            else if ((v = Str(c, "opponent_uuid")) != null) p = Find(v);
            return new D { { "player", p == null ? null : PlayerDict(p) } };
        }

        object PlayersBy(Call c, string key, Func<Player, string> property)
        {
            var found = new D();
            foreach (object id in (Value(c, key) as List<object>) ?? new List<object>())
            {
                Player p = FindBy(x => property(x) == Convert.ToString(id));
                if (p != null) found[Convert.ToString(id)] = PlayerDict(p);
            }
            return new D { { "players", found } };
        }

        object CreateTemporaryIdentity(Call c)
        {
            var p = new Player { Id = "tempi-" + Guid.NewGuid() };
            do p.Username = "Guest" + RandomNumberGenerator.GetInt32(1000, 10000); while (FindBy(x => Same(x.Username, p.Username)) != null);
            players[p.Id] = p;
            return new D { { "temporary_identity", new D { { "player_uuid", p.Id }, { "username", p.Username } } } };
        }

        object Invitation(Call c)
        {
            Player p = Need(c);
            if (p.InviteCode == null) p.InviteCode = NewToken(4);
            return new D { { "invitation", new D { { "url", c.Prefix + "invite?code=" + p.InviteCode + "&fc_player_uuid=" + p.Id } } } };
        }

        object InvitationByCode(Call c)
        {
            string code = Str(c, "code");
            Player p = FindBy(x => x.InviteCode != null && x.InviteCode == code);
            if (p == null) throw new ApiError(404, "No such invitation");
            if (Bool(c, "add_use")) p.InviteUses++;
            return new D { { "inviting_player", PlayerDict(p) } };
        }

        object Block(Call c, bool block)
        {
            Player me = Need(c), other = PlayerOr404(Str(c, "opponent_uuid"));
            if (block) me.Blocked.Add(other.Id); else me.Blocked.Remove(other.Id);
            return new D { { "opponent", PlayerDict(other) } };
        }

        object GetPlayerPreferences(Call c)
        {
            Player p = Need(c);
            return new D { { "preferences", new D { { "ad_free", p.AdFree }, { "pip_pack", p.PipPack } } } };
        }

        /// <summary>Only the pip pack is the player's to set; ad_free is not taken from the client.</summary>
        object SetPlayerPreferences(Call c)
        {
            Player p = Need(c);
            var prefs = Value(c, "preferences") as D;
            object pips;
            if (prefs != null && prefs.TryGetValue("pip_pack", out pips)) p.PipPack = Convert.ToString(pips);
            return new D();
        }

        #endregion

        #region Stats

        /// <summary>Finished matches that two players took up: ended, resigned or run out of time.</summary>
        IEnumerable<Game> Finished(Player p, bool blitz)
        {
            return games.Values.Where(g => g.Blitz == blitz && g.Seats.Count == 2 && g.SeatOf(p.Id) != null && g.Accepted
                && (g.Status == Ended || g.Status == Quit || g.Status == TimeExpired));
        }

        static bool IsWin(int outcome) { return outcome == Won || outcome == QuitOn || outcome == TimeExpiredOn; }
        static bool IsLoss(int outcome) { return outcome == Lost || outcome == OQuit || outcome == OTimeExpired; }

        D Stats(Player p, bool blitz)
        {
            var seats = Finished(p, blitz).Select(g => g.SeatOf(p.Id)).ToList();
            return new D { { "matches_won", seats.Count(s => IsWin(s.Outcome)) }, { "matches_lost", seats.Count(s => IsLoss(s.Outcome)) },
                { "matches_ended", seats.Count }, { "matches_completed", seats.Count(s => s.Outcome != OQuit && s.Outcome != OTimeExpired) },
                { "total_moves", seats.Sum(s => s.Moves) }, { "highest_score", seats.Count == 0 ? 0 : seats.Max(s => s.Score) },
                { "total_points_scored", seats.Sum(s => s.Score) } };
        }

        D Record(Player p) { return new D { { "casual", Stats(p, false) }, { "blitz", Stats(p, true) } }; }

        /// <summary>The wins and losses of one player against another.</summary>
        D Versus(Player me, Player opponent)
        {
            var record = new D();
            foreach (bool blitz in new[] { false, true })
            {
                var seats = Finished(me, blitz).Where(g => g.SeatOf(opponent.Id) != null).Select(g => g.SeatOf(me.Id)).ToList();
                record[blitz ? "blitz" : "casual"] = new D { { "wins", seats.Count(s => IsWin(s.Outcome)) }, { "losses", seats.Count(s => IsLoss(s.Outcome)) } };
            }
            return record;
        }

        object AllRecordsVsPlayers(Call c)
        {
            Player me = Need(c);
            var ids = Finished(me, false).Concat(Finished(me, true)).Select(g => g.Other(me.Id).PlayerId).Distinct();
            return new D { { "opponents", ids.Select(id => { D d = PlayerDict(players[id]); d["record"] = Versus(me, players[id]); return (object)d; }).ToList() } };
        }

        /// <summary>The opponent's own fields, the caller's record against them ("pvp") and their lifetime stats.</summary>
        object RecordVsPlayer(Call c)
        {
            Player me = Need(c), opponent = PlayerOr404(Str(c, "opponent_uuid"));
            D data = PlayerDict(opponent);
            data["pvp"] = new D { { "record", Versus(me, opponent) } };
            data["opponent_stats"] = new D { { "record", Record(opponent) } };
            return data;
        }

        #endregion

        #region Matches

        static bool IsActive(int status) { return status == Matching || status == Open || status == Invited || status == Starting; }

        /// <summary>The match a call's match_uuid names, after its blitz clock is brought up to date.</summary>
        Game GameFor(Call c, bool seated = true)
        {
            Game g;
            if (!games.TryGetValue(Str(c, "match_uuid") ?? "", out g)) throw new ApiError(404, "No such match");
            Expire(g);
            if (seated && g.SeatOf(Need(c).Id) == null) throw new ApiError(403, "Not a player of this match");
            return g;
        }

        static void CheckKey(Call c, Game g)
        {
            if (Str(c, "match_key") != g.Key) throw new ApiError(403, "Wrong match key");
        }

        static void CheckActive(Game g)
        {
            if (!IsActive(g.Status)) throw new ApiError(409, "The match is over");
        }

        static void Finish(Game g, int status, string who, int whoOutcome, int otherOutcome)
        {
            g.Status = status;
            foreach (Seat s in g.Seats) s.Outcome = s.PlayerId == who ? whoOutcome : otherOutcome;
            g.Updated = DateTime.UtcNow;
        }

        D SeatDict(Game g, Seat s)
        {
            D d = PlayerDict(players[s.PlayerId]);
            d["status"] = s.Outcome;
            d["score"] = s.Score;
            d["last_played"] = Fmt(s.LastPlayed);
            d["last_read_chats"] = Fmt(s.LastReadChats);
            d["can_nudge"] = IsActive(g.Status) && g.Seats.Count == 2 && g.Current == s.PlayerId && !s.Nudged;
            return d;
        }

        /// <summary>A match as its player sees it: casual players as a list of {"player":…}, blitz players as a map by uuid.</summary>
        D View(Game g, Player viewer)
        {
            Seat mine = g.SeatOf(viewer.Id);
            bool invited = !g.Blitz && g.Status == Open && !g.Accepted && g.Seats.Count == 2 && g.Seats[1] == mine;
            object seats = g.Blitz ? (object)g.Seats.ToDictionary(s => s.PlayerId, s => (object)SeatDict(g, s))
                : g.Seats.Select(s => (object)new D { { "player", SeatDict(g, s) } }).ToList();
            return new D { { "match_uuid", g.Id }, { "match_key", g.Key }, { "created", Fmt(g.Created) }, { "updated", Fmt(g.Updated) },
                { "match_data", g.Data }, { "current_player_uuid", g.Current }, { "players", seats }, { "status", invited ? Invited : g.Status },
                { "mask", g.Mask }, { "match_type", g.Attributes }, { "rematch_uuid", g.RematchId },
                { "unread_chat_message_count", g.Chats.Count(m => m.Author != viewer.Id && (mine.LastReadChats == null || m.At > mine.LastReadChats)) } };
        }

        /// <summary>The reply to a data post or a move: the new update time, and for blitz the turn clock.</summary>
        D Times(Game g)
        {
            var d = new D { { "last_update", Fmt(g.Updated) } };
            if (g.Blitz) d["timing"] = Timing(g);
            return d;
        }

        object StartMatch(Call c)
        {
            Player me = Need(c);
            string opponentId = ((Value(c, "challenged_players") as List<object>) ?? new List<object>()).Select(o => Convert.ToString(o)).FirstOrDefault();
            var g = new Game { Creator = me.Id, Current = me.Id, Mask = Int(c, "mask") ?? 0x101, Data = Value(c, "match_data") as D };
            g.Seats.Add(new Seat { PlayerId = me.Id });
            if (opponentId != null)
            {
                Player opponent = PlayerOr404(opponentId);
                if (opponent == me || Blocks(me, opponent)) throw new ApiError(409, "That player can't be challenged");
                g.Seats.Add(new Seat { PlayerId = opponent.Id });
                g.Status = Open;
                g.Attributes = 1;
                // The latest finished match between the two points at this one as its rematch.
                Game last = games.Values.Where(x => !x.Blitz && x.RematchId == null && !IsActive(x.Status) && x.SeatOf(me.Id) != null
                    && x.SeatOf(opponent.Id) != null).OrderBy(x => x.Updated).LastOrDefault();
                if (last != null) last.RematchId = g.Id;
            }
            else
            {
                // Waits for a random opponent (joinRandomMatch).
                g.Status = Matching;
                g.Attributes = 2;
                g.Accepted = true;
            }
            games[g.Id] = g;
            return new D { { "match", View(g, me) } };
        }

        object JoinRandomMatch(Call c)
        {
            Player me = Need(c);
            int? mask = Int(c, "mask");
            Game g = games.Values.Where(x => !x.Blitz && x.Status == Matching && x.Seats.Count == 1 && x.Creator != me.Id
                && (mask == null || x.Mask == mask) && !Blocks(me, players[x.Creator])).OrderBy(x => x.Created).FirstOrDefault();
            if (g == null) return new D { { "match", null } };
            g.Seats.Add(new Seat { PlayerId = me.Id });
            g.Status = Open;
            if (g.Current == null) g.Current = me.Id;
            g.Updated = DateTime.UtcNow;
            return new D { { "match", View(g, me) } };
        }

        object AcceptMatch(Call c)
        {
            Game g = GameFor(c);
            CheckActive(g);
            if (Bool(c, "accepted")) g.Accepted = true;
            else
            {
                Finish(g, Declined, c.Player.Id, ODeclined, DeclinedOn);
                g.SeatOf(c.Player.Id).Hidden = true;
            }
            return new D { { "match", View(g, c.Player) } };
        }

        object SetMatchData(Call c)
        {
            Game g = GameFor(c);
            CheckKey(c, g);
            CheckActive(g);
            g.Data = Value(c, "match_data") as D;
            g.Step = Int(c, "step") ?? g.Step;
            g.Updated = DateTime.UtcNow;
            return Times(g);
        }

        object LastUpdate(Call c) { return Times(GameFor(c, false)); }

        object MakeAMove(Call c)
        {
            Game g = GameFor(c);
            CheckKey(c, g);
            CheckActive(g);
            if (g.Current != null && g.Current != c.Player.Id) throw new ApiError(409, "It is not your turn");
            string next = Str(c, "next_player_uuid");
            if (next != null && g.SeatOf(next) == null) throw new ApiError(400, "The next player is not in this match");
            // A random match's starter may not know yet who joined it: no next player hands the turn to whoever sits opposite.
            if (next == null && g.Other(c.Player.Id) != null) next = g.Other(c.Player.Id).PlayerId;
            g.Data = Value(c, "match_data") as D;
            g.Step = Int(c, "step") ?? g.Step;
            foreach (var score in (Value(c, "scores") as D) ?? new D())
                if (g.SeatOf(score.Key) != null) g.SeatOf(score.Key).Score = Convert.ToInt32(score.Value);
            Seat mine = g.SeatOf(c.Player.Id);
            mine.Moves++;
            g.Current = next;
            foreach (Seat s in g.Seats) s.Nudged = false;
            g.Updated = g.TurnStart = DateTime.UtcNow;
            g.LastMoved = mine.LastPlayed = g.Updated;
            return Times(g);
        }

        object QuitMatch(Call c)
        {
            Game g = GameFor(c);
            CheckActive(g);
            Finish(g, Quit, c.Player.Id, OQuit, QuitOn);
            g.SeatOf(c.Player.Id).Acknowledged = true;
            // The other player has the turn, so the client lists the match under theirs until they acknowledge it.
            Seat other = g.Other(c.Player.Id);
            g.Current = other == null ? null : other.PlayerId;
            return new D();
        }

        object CompleteMatch(Call c)
        {
            Game g = GameFor(c);
            CheckKey(c, g);
            if (g.Status != Ended) CheckActive(g);
            g.Data = Value(c, "match_data") as D;
            g.Step = Int(c, "step") ?? g.Step;
            foreach (var entry in (Value(c, "players") as D) ?? new D())
            {
                var result = entry.Value as D;
                Seat s = g.SeatOf(entry.Key);
                if (s == null || result == null) continue;
                if (result.ContainsKey("status")) s.Outcome = Convert.ToInt32(result["status"]);
                if (result.ContainsKey("final_score")) s.Score = Convert.ToInt32(result["final_score"]);
            }
            g.Status = Ended;
            g.Updated = DateTime.UtcNow;
            return new D { { "match", View(g, c.Player) } };
        }

        object HideMatch(Call c)
        {
            GameFor(c).SeatOf(c.Player.Id).Hidden = true;
            return new D();
        }

        object HideMatches(Call c)
        {
            Player me = Need(c);
            foreach (object id in (Value(c, "match_uuids") as List<object>) ?? new List<object>())
            {
                Game g;
                if (games.TryGetValue(Convert.ToString(id), out g) && g.SeatOf(me.Id) != null) g.SeatOf(me.Id).Hidden = true;
            }
            return new D();
        }

        object AcknowledgeMatchEnd(Call c)
        {
            GameFor(c).SeatOf(c.Player.Id).Acknowledged = true;
            return new D();
        }

        /// <summary>The newest match still going on with the other player (the rematch they started), or null.</summary>
        object NextMatchWith(Call c)
        {
            Player me = Need(c);
            string other = Str(c, "other_player_uuid");
            Game g = games.Values.Where(x => !x.Blitz && IsActive(x.Status) && x.SeatOf(me.Id) != null && x.SeatOf(other) != null)
                .OrderBy(x => x.Created).LastOrDefault();
            return new D { { "match", g == null ? null : View(g, me) } };
        }

        object NudgePlayer(Call c)
        {
            Game g = GameFor(c);
            Seat target = g.SeatOf(Str(c, "opponent_uuid"));
            if (target == null || target.PlayerId == c.Player.Id || !IsActive(g.Status) || g.Current != target.PlayerId || target.Nudged)
                throw new ApiError(409, "That player can't be nudged now");
            target.Nudged = true;
            // The push the server sends (PushNotification.cs: a game-move action for the match), as the device's typed "push" takes it.
            var push = new D { { "action", 1 }, { "match_uuid", g.Id }, { "tickerText", c.Player.Username + " nudged you" }, { "datestamp", Fmt(DateTime.UtcNow) } };
            Console.WriteLine("  push to " + players[target.PlayerId].Username + ": " + System.Text.Json.JsonSerializer.Serialize(push, Program.JsonOptions));
            return new D();
        }

        /// <summary>Casual matches not hidden by the player: those going on (and resigned ones not yet acknowledged), and the past ones.</summary>
        object MatchesForPlayer(Call c)
        {
            Player me = Need(c);
            var active = new List<object>();
            var past = new List<object>();
            foreach (Game g in games.Values.Where(x => !x.Blitz).OrderBy(x => x.Updated))
            {
                Seat s = g.SeatOf(me.Id);
                if (s == null || s.Hidden) continue;
                bool unacknowledged = (g.Status == Quit || g.Status == TimeExpired) && !s.Acknowledged && !IsLoss(s.Outcome);
                (IsActive(g.Status) || unacknowledged ? active : past).Add(View(g, me));
            }
            return new D { { "active_matches", active }, { "past_matches", past } };
        }

        #endregion

        #region Chat

        object WebChatToken(Call c)
        {
            Game g = GameFor(c);
            string token = NewToken(16);
            chatTokens[token] = c.Player.Id + " " + g.Id;
            // Opening the chat page reads the chat.
            g.SeatOf(c.Player.Id).LastReadChats = DateTime.UtcNow;
            return new D { { "token", token } };
        }

        /// <summary>The older client (LanroRiaClient, API v2.1) names the author rather than the player.</summary>
        object AddChatMessage(Call c)
        {
            if (c.Player == null) c.Player = Find(Str(c, "author_uuid"));
            Game g = GameFor(c);
            var chat = new Chat { Author = c.Player.Id, Content = Str(c, "content") ?? "", At = DateTime.UtcNow };
            g.Chats.Add(chat);
            return new D { { "chat_message", new D { { "author_uuid", chat.Author }, { "match_uuid", g.Id }, { "content", chat.Content }, { "dt_stamp", Fmt(chat.At) } } } };
        }

        object LatestChatMessages(Call c)
        {
            Game g = GameFor(c);
            var theirs = g.Chats.Where(m => m.Author != c.Player.Id).ToList();
            int number = Math.Max(0, Int(c, "number") ?? 1);
            return new D { { "messages", theirs.Skip(Math.Max(0, theirs.Count - number))
                .Select(m => (object)new D { { "content", m.Content }, { "username", players[m.Author].Username } }).ToList() } };
        }

        #endregion

        #region Blitz

        static float Config(string key) { return Convert.ToSingle(Ads.Config[key + "-android"], CultureInfo.InvariantCulture); }

        /// <summary>A turn ends this long after it starts; the client shows the time left less the post-move padding.</summary>
        static DateTime Expires(Game g) { return g.TurnStart.AddSeconds(Config("blitzTimePerTurn") + PostMovePadding); }

        D Timing(Game g)
        {
            return new D { { "expires", Fmt(Expires(g)) }, { "duration", (int)Config("blitzTimePerTurn") }, { "pre_move_padding", PreMovePadding },
                { "post_move_padding", PostMovePadding }, { "last_update", Fmt(g.Updated) }, { "last_moved", Fmt(g.LastMoved) } };
        }

        /// <summary>A challenge not taken up in time expires; so does a blitz match whose turn ran out, lost by the player who had it.</summary>
        static Game Expire(Game g)
        {
            DateTime now = DateTime.UtcNow;
            if (!g.Blitz) return g;
            if ((g.Status == Matching || g.Status == Invited) && now - g.Updated > PendingLife) { g.Status = TimeExpired; g.Updated = now; }
            else if (g.Status == Open && now > Expires(g)) Finish(g, TimeExpired, g.Current, OTimeExpired, TimeExpiredOn);
            return g;
        }

        bool InBlitzMatch(Player p) { return games.Values.Any(g => g.Blitz && g.SeatOf(p.Id) != null && Expire(g).Status == Open); }

        /// <summary>A pending match as the client reads it: player_* is the challenger, opponent_* the challenged.</summary>
        D Pending(Game g)
        {
            Player creator = players[g.Creator], opponent = g.Seats.Count > 1 ? players[g.Seats[1].PlayerId] : null;
            return new D { { "match_uuid", g.Id }, { "match_key", g.Key }, { "status", g.Status }, { "mask", g.Mask },
                { "player_uuid", creator.Id }, { "player_username", creator.Username },
                { "opponent_uuid", opponent == null ? null : opponent.Id }, { "opponent_username", opponent == null ? null : opponent.Username } };
        }

        Game NewBlitz(Player me, int? mask)
        {
            var g = new Game { Blitz = true, Creator = me.Id, Mask = mask ?? 0x801, Status = Matching, Attributes = 2 };
            g.Seats.Add(new Seat { PlayerId = me.Id });
            games[g.Id] = g;
            return g;
        }

        void CancelPending(Player me)
        {
            foreach (Game g in games.Values.Where(x => x.Blitz && x.Creator == me.Id && (x.Status == Matching || x.Status == Invited)))
                Finish(g, Declined, me.Id, ODeclined, DeclinedOn);
        }

        /// <summary>
        /// The challenges waiting for a player, under the keys MailboxListener and BlitzChallengeMailbox read
        /// ("x.melvenex.domino.blitz.&lt;match&gt;.challenge"). The value is the pending match seen from the challenged
        /// player's side: opponent_* is the challenger, as BlitzChallengeMailbox takes it.
        /// </summary>
        public D Mailbox(Player p)
        {
            var box = new D();
            if (p == null) return box;
            foreach (Game g in games.Values.Where(x => x.Blitz && x.Attributes == 1 && x.Seats.Count == 2 && x.Seats[1].PlayerId == p.Id).ToList())
            {
                if (Expire(g).Status != Invited) continue;
                D message = Pending(g);
                message["player_uuid"] = p.Id;
                message["player_username"] = p.Username;
                message["opponent_uuid"] = g.Creator;
                message["opponent_username"] = players[g.Creator].Username;
                box["com.melvenex.domino.blitz." + g.Id + ".challenge"] = message;
            }
            return box;
        }

        object BlitzCreateMatch(Call c)
        {
            Player me = Need(c);
            if (InBlitzMatch(me)) throw new ApiError(423, "You are in a blitz match");
            Player opponent = null;
            if (Str(c, "opponent_uuid") != null)
            {
                opponent = PlayerOr404(Str(c, "opponent_uuid"));
                if (opponent == me || Blocks(me, opponent) || InBlitzMatch(opponent)) throw new ApiError(409, "That player can't be challenged now");
            }
            CancelPending(me);
            Game g = NewBlitz(me, Int(c, "mask"));
            if (opponent != null)
            {
                g.Seats.Add(new Seat { PlayerId = opponent.Id });
                g.Status = Invited;
                g.Attributes = 1;
            }
            return new D { { "pending_match", Pending(g) } };
        }

        /// <summary>Joins the oldest player waiting for a random blitz match, or waits for one.</summary>
        object BlitzJoinRandomMatch(Call c)
        {
            Player me = Need(c);
            if (InBlitzMatch(me)) throw new ApiError(423, "You are in a blitz match");
            int? mask = Int(c, "mask");
            Game g = games.Values.Where(x => x.Blitz && Expire(x).Status == Matching && x.Seats.Count == 1 && x.Creator != me.Id
                && (mask == null || x.Mask == mask) && !Blocks(me, players[x.Creator])).OrderBy(x => x.Created).FirstOrDefault();
            if (g != null)
            {
                CancelPending(me);
                g.Seats.Add(new Seat { PlayerId = me.Id });
                g.Status = Invited;
                g.Updated = DateTime.UtcNow;
            }
            else g = games.Values.FirstOrDefault(x => x.Blitz && x.Creator == me.Id && x.Status == Matching && x.Seats.Count == 1) ?? NewBlitz(me, mask);
            return new D { { "pending_match", Pending(g) } };
        }

        /// <summary>The challenged player accepts: the match opens with the challenger to play, after the grace period.</summary>
        object BlitzJoinMatch(Call c)
        {
            Game g = GameFor(c);
            if (g.Status == Invited && g.Seats[1].PlayerId == c.Player.Id)
            {
                g.Status = Open;
                g.Accepted = true;
                g.Current = g.Creator;
                g.Updated = DateTime.UtcNow;
                g.TurnStart = g.Updated.AddSeconds(Config("blitzInitialGracePeriod"));
            }
            else if (g.Status != Open) throw new ApiError(404, "The match is no longer available");
            return new D { { "pending_match", Pending(g) } };
        }

        object BlitzDeclineMatch(Call c)
        {
            Game g = GameFor(c);
            if (g.Status != Matching && g.Status != Invited) throw new ApiError(404, "The match is no longer available");
            Finish(g, Declined, c.Player.Id, ODeclined, DeclinedOn);
            return new D { { "pending_match", Pending(g) } };
        }

        object BlitzPendingMatchStatus(Call c)
        {
            Game g = GameFor(c);
            return new D { { "pending_match", Pending(g) }, { "online", g.Seats.ToDictionary(s => s.PlayerId, s => (object)OnlineText(players[s.PlayerId])) } };
        }

        /// <summary>A cancelled challenge reads as declined, which the challenged player's alert shows as cancelled.</summary>
        object BlitzCancelPendingMatch(Call c)
        {
            Game g = GameFor(c);
            if (g.Status == Matching || g.Status == Invited) Finish(g, Declined, c.Player.Id, ODeclined, DeclinedOn);
            return new D();
        }

        object BlitzGetMatchData(Call c)
        {
            Game g = GameFor(c);
            return new D { { "match", View(g, c.Player) }, { "timing", Timing(g) } };
        }

        object BlitzResetMatchTimer(Call c)
        {
            Game g = GameFor(c);
            if (g.Status == Open) g.TurnStart = DateTime.UtcNow;
            return Times(g);
        }

        #endregion
    }
}
