// Stand-in for the GameSparks game server and the game's cloud code on it: players (sign-in by
// device, user name or Facebook token), friends, friend requests, messages (friend requests,
// accepted requests, gifts of lives) and leaderboards (total level, per-level scores), all kept in
// one JSON file in Folder. Two runs that share Folder are two players of one server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace GameSparks.Core
{
    /// <summary>
    /// Answers each request by reading the shared file, running the request against it and writing
    /// it back. The signed-in player is found by the auth token, which here is the player's userId
    /// itself, unlike GameSparks, which issues a separate session token. The game's own events
    /// arrive as LogEventRequest and are routed by eventKey.
    /// </summary>
    public static class GameServer
    {
        /// Folder of the server's file; null means the data folder of the run.
        public static string Folder;

        const string FileName = "gameserver.json";
        const int SuggestCount = 20;

        class Store
        {
            public int nextIdNumber = 1;
            public long nextMessageId = 1;
            public long clock;
            public List<Player> players = new List<Player>();
            public List<Message> messages = new List<Message>();
        }

        class Player
        {
            public string userId;
            public int idNumber;
            public string deviceId;
            public string userName;
            public string password;
            public string fbId;
            public string displayName = string.Empty;
            public int avatarId;
            public string country = string.Empty;
            public string wechatImg;
            public int level = -1;
            public int stars;
            public long lastOnline;
            public List<string> friends = new List<string>();
            public Dictionary<int, int> levelScores = new Dictionary<int, int>();
        }

        class Message
        {
            public string messageId;
            public string to;
            public string from;
            public string summary;
            public bool delivered;
        }

        class Request
        {
            public Dictionary<string, object> data;
            public string Str(string key) => data.TryGetValue(key, out var v) && v != null ? v.ToString() : string.Empty;
            public int Int(string key) => int.TryParse(Str(key), out var n) ? n : 0;
            public IEnumerable<string> Ids(string key) => Str(key).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct();
        }

        // ---------------------------------------------------------------- entry points

        internal static Dictionary<string, object> Handle(string authToken, Dictionary<string, object> data)
        {
            return WithStore(store =>
            {
                var request = new Request { data = data };
                var me = authToken == null ? null : store.players.FirstOrDefault(p => p.userId == authToken);
                switch (request.Str("@class"))
                {
                    case ".DeviceAuthenticationRequest": return DeviceAuthentication(store, request);
                    case ".AuthenticationRequest": return Authentication(store, request);
                    case ".RegistrationRequest": return Registration(store, request);
                    case ".FacebookConnectRequest": return FacebookConnect(store, request, me);
                }
                if (me == null)
                {
                    return Error("authentication", "NOTAUTHORIZED");
                }
                switch (request.Str("@class"))
                {
                    case ".ChangeUserDetailsRequest":
                        // Only displayName is applied here, and a request without it clears the
                        // name, whereas the GameSparks request can also change user name, password
                        // and language and leaves fields it is not sent unchanged.
                        me.displayName = request.Str("displayName");
                        return Answer();
                    case ".ListMessageRequest": return ListMessages(store, me);
                    case ".DismissMessageRequest": return DismissMessage(store, me, request.Str("messageId"));
                    case ".GetLeaderboardEntriesRequest": return LeaderboardEntries(store, me, request);
                    case ".LogEventRequest": return LogEvent(store, me, request);
                }
                return Error("@class", "UNKNOWN_REQUEST");
            });
        }

        /// Messages to the player that were not yet listed or pushed, marked as delivered now.
        internal static List<Dictionary<string, object>> TakeNewMessages(string authToken)
        {
            var result = new List<Dictionary<string, object>>();
            WithStore(store =>
            {
                foreach (var m in store.messages.Where(m => m.to == authToken && !m.delivered))
                {
                    var entry = MessageEntry(store, m);
                    if (entry != null)
                    {
                        m.delivered = true;
                        result.Add(entry);
                    }
                }
                return null;
            });
            return result;
        }

        // ---------------------------------------------------------------- sign-in

        static Dictionary<string, object> DeviceAuthentication(Store store, Request request)
        {
            var deviceId = request.Str("deviceId");
            if (deviceId.Length == 0)
            {
                return Error("deviceId", "REQUIRED");
            }
            var player = store.players.FirstOrDefault(p => p.deviceId == deviceId);
            if (player == null)
            {
                player = NewPlayer(store, request.Str("displayName"));
                player.deviceId = deviceId;
            }
            return SignedIn(store, player, request);
        }

        static Dictionary<string, object> Authentication(Store store, Request request)
        {
            var player = store.players.FirstOrDefault(p => p.userName != null && p.userName == request.Str("userName"));
            if (player == null || player.password != request.Str("password"))
            {
                return Error("DETAILS", "UNRECOGNISED");
            }
            return SignedIn(store, player, request);
        }

        static Dictionary<string, object> Registration(Store store, Request request)
        {
            var userName = request.Str("userName");
            if (userName.Length == 0)
            {
                return Error("USERNAME", "REQUIRED");
            }
            if (store.players.Any(p => p.userName == userName))
            {
                return Error("USERNAME", "TAKEN");
            }
            var player = NewPlayer(store, request.Str("displayName"));
            player.userName = userName;
            player.password = request.Str("password");
            return SignedIn(store, player, request);
        }

        /// The token stands for the Facebook user it was issued to, as Facebook answers. A known
        /// user switches to their player; otherwise they are linked to the signed-in player, or a
        /// new player is made for them.
        static Dictionary<string, object> FacebookConnect(Store store, Request request, Player me)
        {
            var token = request.Str("accessToken");
            if (token.Length == 0)
            {
                return Error("accessToken", "REQUIRED");
            }
            var fbId = Facebook.Unity.FB.UserIdOfToken(token);
            if (fbId == null)
            {
                return Error("accessToken", "NOT_VALID");
            }
            var player = store.players.FirstOrDefault(p => p.fbId == fbId);
            if (player == null)
            {
                if (me != null && me.fbId == null)
                {
                    player = me;
                }
                else
                {
                    player = NewPlayer(store, string.Empty);
                }
                player.fbId = fbId;
            }
            return SignedIn(store, player, request);
        }

        static Player NewPlayer(Store store, string displayName)
        {
            var idNumber = store.nextIdNumber++;
            var player = new Player { idNumber = idNumber, userId = idNumber.ToString("x24"), displayName = displayName };
            store.players.Add(player);
            return player;
        }

        static Dictionary<string, object> SignedIn(Store store, Player player, Request request)
        {
            if (request.Str("location").Length > 0)
            {
                player.country = request.Str("location");
            }
            player.lastOnline = ++store.clock;
            return Answer(
                ("authToken", player.userId),
                ("userId", player.userId),
                ("displayName", player.displayName),
                ("scriptData", Dict(("IDNumber", player.idNumber), ("AvatarId", player.avatarId))));
        }

        // ---------------------------------------------------------------- messages

        static Dictionary<string, object> ListMessages(Store store, Player me)
        {
            var list = new List<object>();
            // This stub ignores the entryCount and offset that the GameSparks request takes for
            // paging, and lists every message to the player at once, whether or not it was already
            // delivered.
            foreach (var m in store.messages.Where(m => m.to == me.userId))
            {
                var entry = MessageEntry(store, m);
                if (entry != null)
                {
                    m.delivered = true;
                    list.Add(entry);
                }
            }
            return Answer(("messageList", list));
        }

        static Dictionary<string, object> MessageEntry(Store store, Message m)
        {
            var from = Find(store, m.from);
            if (from == null)
            {
                return null;
            }
            return Dict(("messageId", m.messageId), ("summary", m.summary), ("data", Profile(from)));
        }

        static Dictionary<string, object> DismissMessage(Store store, Player me, string messageId)
        {
            var removed = store.messages.RemoveAll(m => m.messageId == messageId && m.to == me.userId);
            return removed > 0 ? Answer() : Error("messageId", "INVALID");
        }

        static void Send(Store store, Player from, Player to, string summary)
        {
            store.messages.Add(new Message
            {
                messageId = (store.nextMessageId++).ToString("x24"),
                to = to.userId,
                from = from.userId,
                summary = summary
            });
        }

        static bool HasMessage(Store store, Player from, Player to, string summary)
        {
            return store.messages.Any(m => m.from == from.userId && m.to == to.userId && m.summary == summary);
        }

        // ---------------------------------------------------------------- leaderboards

        static List<Player> TotalLevelBoard(Store store)
        {
            return store.players.Where(p => p.level >= 0).OrderByDescending(p => p.level).ThenBy(p => p.idNumber).ToList();
        }

        static Dictionary<string, object> TotalLevelEntry(Player p, int rank)
        {
            var entry = Entry(p, rank);
            entry["LVNumber"] = p.level;
            return entry;
        }

        static Dictionary<string, object> Entry(Player p, int rank)
        {
            var externalIds = new Dictionary<string, object>();
            if (p.fbId != null)
            {
                externalIds["FB"] = p.fbId;
            }
            var entry = Dict(("userId", p.userId), ("userName", p.displayName), ("rank", rank), ("country", p.country),
                ("externalIds", externalIds), ("avatarId", p.avatarId));
            if (!string.IsNullOrEmpty(p.wechatImg))
            {
                entry["wechatImg"] = p.wechatImg;
            }
            return entry;
        }

        static Dictionary<string, object> LeaderboardEntries(Store store, Player me, Request request)
        {
            var answer = Answer();
            var names = request.data.TryGetValue("leaderboards", out var v) && v is List<object> l ? l : new List<object>();
            foreach (var name in names.Select(n => n.ToString()))
            {
                if (name != "TotalLevel")
                {
                    return Error("leaderboards", "INVALID");
                }
                var board = TotalLevelBoard(store);
                var index = board.IndexOf(me);
                answer[name] = index < 0 ? new List<object>() : new List<object> { TotalLevelEntry(me, index + 1) };
            }
            return answer;
        }

        /// Up to count entries of the board around the player, or from the top when the player is
        /// not on it.
        static Dictionary<string, object> AroundValueLeaderboard(Store store, Player me, Request request)
        {
            if (request.Str("leaderboard") != "TotalLevel")
            {
                return Error("leaderboard", "INVALID");
            }
            var count = Math.Max(request.Int("count"), 1);
            var board = TotalLevelBoard(store);
            var index = board.IndexOf(me);
            var start = index < 0 ? 0 : Math.Max(0, index - count / 2);
            var end = Math.Min(board.Count, start + count);
            start = Math.Max(0, end - count);
            var data = new List<object>();
            for (var i = start; i < end; i++)
            {
                data.Add(TotalLevelEntry(board[i], i + 1));
            }
            return ScriptAnswer(("data", data));
        }

        static Dictionary<string, object> LevelLeaderboard(Store store, Request request)
        {
            var lv = request.Int("LV");
            var board = store.players.Where(p => p.levelScores.ContainsKey(lv))
                .OrderByDescending(p => p.levelScores[lv]).ThenBy(p => p.idNumber).ToList();
            var data = new List<object>();
            for (var i = 0; i < board.Count; i++)
            {
                var entry = Entry(board[i], i + 1);
                entry["Score"] = board[i].levelScores[lv];
                data.Add(entry);
            }
            return ScriptAnswer(("data", data));
        }

        // ---------------------------------------------------------------- players and friends

        static Player Find(Store store, string userId)
        {
            return store.players.FirstOrDefault(p => p.userId == userId);
        }

        /// What lists of players, friends and message senders show of a player.
        static Dictionary<string, object> Profile(Player p)
        {
            var profile = Dict(("userId", p.userId), ("displayName", p.displayName), ("IDNumber", p.idNumber),
                ("level", Math.Max(p.level, 0)), ("stars", p.stars), ("country", p.country), ("AvatarId", p.avatarId));
            if (p.fbId != null)
            {
                profile["fb"] = p.fbId;
            }
            if (!string.IsNullOrEmpty(p.wechatImg))
            {
                profile["wechatImg"] = p.wechatImg;
            }
            return profile;
        }

        /// The player first, then the friends.
        static Dictionary<string, object> Friends(Store store, Player me)
        {
            var list = new List<object> { Profile(me) };
            foreach (var id in me.friends)
            {
                var friend = Find(store, id);
                if (friend != null)
                {
                    list.Add(Profile(friend));
                }
            }
            return ScriptAnswer(("friends", list));
        }

        /// Players who are not yet friends and were not yet asked, most recently online first.
        static Dictionary<string, object> SuggestFriends(Store store, Player me)
        {
            var list = store.players
                .Where(p => p != me && !me.friends.Contains(p.userId) && !HasMessage(store, me, p, "AddFriends"))
                .OrderByDescending(p => p.lastOnline).ThenByDescending(p => p.idNumber)
                .Take(SuggestCount).Select(p => (object)Profile(p)).ToList();
            return ScriptAnswer(("players", list));
        }

        static Dictionary<string, object> SearchUser(Store store, Request request)
        {
            var idNumber = request.Int("IDNumber");
            var list = store.players.Where(p => p.idNumber == idNumber).Select(p => (object)Profile(p)).ToList();
            return ScriptAnswer(("players", list));
        }

        static Dictionary<string, object> AddFriend(Store store, Player me, Request request)
        {
            foreach (var id in request.Ids("userIds"))
            {
                var to = Find(store, id);
                if (to != null && to != me && !me.friends.Contains(id) && !HasMessage(store, me, to, "AddFriends"))
                {
                    Send(store, me, to, "AddFriends");
                }
            }
            return Answer();
        }

        static Dictionary<string, object> AcceptFriend(Store store, Player me, Request request)
        {
            var from = Find(store, request.Str("userId"));
            if (from == null || !HasMessage(store, from, me, "AddFriends"))
            {
                return Error("userId", "NO_REQUEST");
            }
            if (!me.friends.Contains(from.userId))
            {
                me.friends.Add(from.userId);
            }
            if (!from.friends.Contains(me.userId))
            {
                from.friends.Add(me.userId);
            }
            Send(store, me, from, "AcceptFriend");
            return Answer();
        }

        /// Turns down a friend request: its message and any other request from that player go.
        static Dictionary<string, object> DismissFriend(Store store, Player me, Request request)
        {
            var from = request.Str("userId");
            store.messages.RemoveAll(m => m.to == me.userId
                && (m.messageId == request.Str("messageId") || (m.from == from && m.summary == "AddFriends")));
            return Answer();
        }

        static Dictionary<string, object> DeleteFriend(Store store, Player me, Request request)
        {
            var friend = Find(store, request.Str("userId"));
            if (friend == null || !me.friends.Contains(friend.userId))
            {
                return Error("userId", "NOT_FRIEND");
            }
            me.friends.Remove(friend.userId);
            friend.friends.Remove(me.userId);
            return Answer();
        }

        /// A life goes to each friend named, one waiting gift per sender at a time.
        static Dictionary<string, object> SendLife(Store store, Player me, Request request)
        {
            foreach (var id in request.Ids("userIds"))
            {
                var to = Find(store, id);
                if (to != null && me.friends.Contains(id) && !HasMessage(store, me, to, "ReceiveLife"))
                {
                    Send(store, me, to, "ReceiveLife");
                }
            }
            return Answer();
        }

        // ---------------------------------------------------------------- events

        static Dictionary<string, object> LogEvent(Store store, Player me, Request request)
        {
            switch (request.Str("eventKey"))
            {
                case "TotalLevel":
                    me.level = request.Int("LVNumber");
                    me.stars = request.Int("Stars");
                    return Answer();
                case "AroundValueLeaderboard": return AroundValueLeaderboard(store, me, request);
                case "LevelScore":
                    {
                        var lv = request.Int("LV");
                        var score = request.Int("Score");
                        if (!me.levelScores.ContainsKey(lv) || me.levelScores[lv] < score)
                        {
                            me.levelScores[lv] = score;
                        }
                        return Answer();
                    }
                case "LevelLeaderboard": return LevelLeaderboard(store, request);
                case "GetFriends": return Friends(store, me);
                case "SuggestFriends": return SuggestFriends(store, me);
                case "SearchUser": return SearchUser(store, request);
                case "AddFriend": return AddFriend(store, me, request);
                case "AcceptFriend": return AcceptFriend(store, me, request);
                case "DismissFriend": return DismissFriend(store, me, request);
                case "DeleteFriend": return DeleteFriend(store, me, request);
                case "SendLife": return SendLife(store, me, request);
                case "RefreshTimeOnline":
                    me.lastOnline = ++store.clock;
                    return ScriptAnswer(("serverTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                case "ChangeAvatarID":
                    me.avatarId = request.Int("AvatarId");
                    return Answer();
                case "UpdateWechatImg":
                    me.wechatImg = request.Str("wechatImg");
                    return Answer();
            }
            return Error("eventKey", "INVALID");
        }

        // ---------------------------------------------------------------- answers and the file

        static Dictionary<string, object> Dict(params (string key, object value)[] fields)
        {
            var d = new Dictionary<string, object>();
            foreach (var (key, value) in fields)
            {
                d[key] = value;
            }
            return d;
        }

        static Dictionary<string, object> Answer(params (string key, object value)[] fields) => Dict(fields);

        static Dictionary<string, object> ScriptAnswer(params (string key, object value)[] fields) => Dict(("scriptData", Dict(fields)));

        static Dictionary<string, object> Error(string key, string value)
        {
            return Dict(("error", Dict((key, value), ("message", key + " " + value))));
        }

        /// Reads the file, runs the work and writes the file back, holding the file the whole time so
        /// that runs sharing the folder take turns.
        static Dictionary<string, object> WithStore(Func<Store, Dictionary<string, object>> work)
        {
            var folder = Folder ?? UnityEngine.Application.dataFolder;
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, FileName);
            for (var attempt = 0; ; attempt++)
            {
                FileStream stream;
                try
                {
                    stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 500)
                {
                    Thread.Sleep(10);
                    continue;
                }
                using (stream)
                {
                    string text;
                    using (var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, true))
                    {
                        text = reader.ReadToEnd();
                    }
                    var store = text.Trim().Length == 0 ? new Store() : JsonConvert.DeserializeObject<Store>(text);
                    var result = work(store);
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(store, Formatting.Indented));
                    stream.SetLength(0);
                    stream.Write(bytes, 0, bytes.Length);
                    return result;
                }
            }
        }
    }
}
