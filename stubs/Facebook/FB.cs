// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): FB.Init, sign-in and sign-out,
// the current access token, Graph API requests and game requests, with their result types.
// There is no Facebook here: a sign-in succeeds as the account the device holds (FB.NewStart, from
// the start's --facebook option) and is cancelled when it holds none; a game request answers
// "cancelled". The session is kept in the data folder (PlayerPrefs) until LogOut, as the SDK keeps
// its token, and Init restores it. Every answer arrives on a later frame, as the SDK's dialogs and
// requests answer later.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public class AccessToken
    {
        /// The token of the signed-in user, or null when nobody is signed in.
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }
    }

    internal abstract class ResultBase : IResult
    {
        public string Error { get; protected set; }
        public IDictionary<string, object> ResultDictionary { get; protected set; }
        public bool Cancelled { get; protected set; }

        protected void Fill(IDictionary<string, object> dictionary, bool cancelled, string error)
        {
            ResultDictionary = dictionary;
            Cancelled = cancelled;
            Error = error;
        }
    }

    internal sealed class LoginResult : ResultBase, ILoginResult
    {
        public AccessToken AccessToken { get; }

        internal LoginResult(AccessToken token, bool cancelled, string error)
        {
            AccessToken = token;
            var d = new Dictionary<string, object>();
            if (token != null)
            {
                d["user_id"] = token.UserId;
                d["access_token"] = token.TokenString;
            }
            if (cancelled) d["cancelled"] = true;
            if (error != null) d["error"] = error;
            Fill(d, cancelled, error);
        }
    }

    internal sealed class GraphResult : ResultBase, IGraphResult
    {
        internal GraphResult(IDictionary<string, object> data, string error)
        {
            var d = data ?? new Dictionary<string, object>();
            if (error != null) d["error"] = new Dictionary<string, object> { { "message", error } };
            Fill(d, false, error);
        }
    }

    internal sealed class AppRequestResult : ResultBase, IAppRequestResult
    {
        internal AppRequestResult(bool cancelled, string error)
        {
            var d = new Dictionary<string, object>();
            if (cancelled) d["cancelled"] = true;
            if (error != null) d["error"] = error;
            Fill(d, cancelled, error);
        }
    }

    public static class FB
    {
        static bool initStarted;
        const string SessionKey = "facebook session";
        static string deviceAccount;
        static string signedInName;
        static readonly Dictionary<string, string> issuedTokens = new Dictionary<string, string>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => IsInitialized && AccessToken.CurrentAccessToken != null;

        /// What Facebook tells a server that checks a token: the id of the user it was issued to,
        /// or null for a token it never issued.
        public static string UserIdOfToken(string tokenString) =>
            tokenString != null && issuedTokens.TryGetValue(tokenString, out var userId) ? userId : null;

        /// A new start of the app on a device that holds the Facebook account of this name (null:
        /// none): the SDK is not initialized and holds no session in memory until Init.
        public static void NewStart(string deviceAccountName)
        {
            deviceAccount = deviceAccountName;
            initStarted = IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            signedInName = null;
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            if (IsInitialized)
            {
                Later.Run(() => onInitComplete?.Invoke());
                return;
            }
            initStarted = true;
            Later.Run(() =>
            {
                IsInitialized = true;
                var session = PlayerPrefs.GetString(SessionKey).Split('\n');
                if (session.Length == 3) SignIn(session[0], session[1], session[2]);
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            bool ready = initStarted;
            string user = deviceAccount;
            Later.Run(() =>
            {
                LoginResult result;
                if (!ready || !IsInitialized)
                {
                    result = new LoginResult(null, false, "FB.Init() has not completed.");
                }
                else if (user != null)
                {
                    var session = new[] { Guid.NewGuid().ToString("N"), "fb-" + user, user };
                    SignIn(session[0], session[1], session[2]);
                    PlayerPrefs.SetString(SessionKey, string.Join("\n", session));
                    PlayerPrefs.Save();
                    result = new LoginResult(AccessToken.CurrentAccessToken, false, null);
                }
                else
                {
                    result = new LoginResult(null, true, null);
                }
                callback?.Invoke(result);
            });
        }

        static void SignIn(string tokenString, string userId, string name)
        {
            AccessToken.CurrentAccessToken = new AccessToken(tokenString, userId);
            issuedTokens[tokenString] = userId;
            signedInName = name;
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            signedInName = null;
            PlayerPrefs.DeleteKey(SessionKey);
            PlayerPrefs.Save();
        }

        /// Graph API: "me" or the signed-in user's id gives that user's id and name (only the
        /// fields asked for, when "fields=" is given); there are no profile pictures here, so a
        /// picture request answers with an error; any other query is not served.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var token = AccessToken.CurrentAccessToken;
            string name = signedInName;
            Later.Run(() => callback?.Invoke(Graph(query ?? string.Empty, method, token, name)));
        }

        static GraphResult Graph(string query, HttpMethod method, AccessToken token, string name)
        {
            if (token == null) return new GraphResult(null, "An active access token must be used to query the Graph API.");

            string path = query, queryString = string.Empty;
            int q = query.IndexOf('?');
            if (q >= 0)
            {
                path = query.Substring(0, q);
                queryString = query.Substring(q + 1);
            }
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0) return new GraphResult(null, "Graph query has no node: " + query);

            string node = segments[0] == "me" ? token.UserId : segments[0];
            if (node != token.UserId) return new GraphResult(null, "Unknown user: " + segments[0]);
            if (method != HttpMethod.GET) return new GraphResult(null, "Only reading is served: " + method);

            if (segments.Length == 2 && segments[1] == "picture")
                return new GraphResult(null, "No profile picture is stored for user " + node + ".");
            if (segments.Length > 1) return new GraphResult(null, "Unsupported edge: " + segments[1]);

            var profile = new Dictionary<string, object> { { "id", token.UserId }, { "name", name } };
            var fields = queryString.Split('&').Where(p => p.StartsWith("fields=")).Select(p => p.Substring(7)).FirstOrDefault();
            var data = new Dictionary<string, object> { { "id", token.UserId } };
            foreach (var f in fields == null ? profile.Keys.ToArray() : Uri.UnescapeDataString(fields).Split(','))
            {
                var field = f.Trim();
                if (field.Length == 0) continue;
                if (!profile.TryGetValue(field, out var value)) return new GraphResult(null, "Unknown field: " + field);
                data[field] = value;
            }
            return new GraphResult(data, null);
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            bool signedIn = IsLoggedIn;
            Later.Run(() =>
            {
                AppRequestResult result;
                if (!signedIn)
                    result = new AppRequestResult(false, "A signed-in user is needed to send requests.");
                else if (string.IsNullOrEmpty(message))
                    result = new AppRequestResult(false, "A request needs a message.");
                else
                    result = new AppRequestResult(true, null);
                callback?.Invoke(result);
            });
        }
    }

    /// Runs an answer on the next frame of the engine loop; an exception in it is logged, as a
    /// callback's exception would be in the player.
    internal static class Later
    {
        internal static void Run(Action act)
        {
            Action once = null;
            once = () =>
            {
                Engine.OnFrame -= once;
                try { act(); }
                catch (Exception e) { Debug.LogException(e); }
            };
            Engine.OnFrame += once;
        }
    }
}
