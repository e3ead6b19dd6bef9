// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): FB.Init, sign-in and sign-out,
// the current access token, Graph API requests and game requests, with their result types.
// There is no Facebook here: a sign-in answers "cancelled" and a game request answers "cancelled"
// unless a test's own call (FB.TestSignIn, FB.TestAnswerNextRequest) has set the next one to
// succeed. Every answer arrives on a later frame, as the SDK's dialogs and requests answer later.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public enum OGActionType { SEND, ASKFOR, TURN }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public class AccessToken
    {
        /// The token of the signed-in user, or null when nobody is signed in.
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public DateTime ExpirationTime { get; }
        public IEnumerable<string> Permissions { get; }
        public string UserId { get; }

        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
        }
    }

    internal abstract class ResultBase : IResult
    {
        public string Error { get; protected set; }
        public IDictionary<string, object> ResultDictionary { get; protected set; }
        public bool Cancelled { get; protected set; }
        public string RawResult => ResultDictionary == null ? null : Json.Serialize(ResultDictionary);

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
                d["granted_permissions"] = token.Permissions.Cast<object>().ToList();
                d["expiration_timestamp"] = new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds();
            }
            if (cancelled) d["cancelled"] = true;
            if (error != null) d["error"] = error;
            Fill(d, cancelled, error);
        }
    }

    internal sealed class GraphResult : ResultBase, IGraphResult
    {
        public Texture2D Texture { get; }

        internal GraphResult(IDictionary<string, object> data, string error)
        {
            var d = data ?? new Dictionary<string, object>();
            if (error != null) d["error"] = new Dictionary<string, object> { { "message", error } };
            Fill(d, false, error);
        }
    }

    internal sealed class AppRequestResult : ResultBase, IAppRequestResult
    {
        public string RequestID { get; }
        public IEnumerable<string> To { get; }

        internal AppRequestResult(string requestId, IList<string> to, bool cancelled, string error)
        {
            RequestID = requestId;
            To = to;
            var d = new Dictionary<string, object>();
            if (requestId != null)
            {
                d["request"] = requestId;
                d["to"] = to.Cast<object>().ToList();
            }
            if (cancelled) d["cancelled"] = true;
            if (error != null) d["error"] = error;
            Fill(d, cancelled, error);
        }
    }

    public static class FB
    {
        static bool initStarted;
        static (string userId, string name)? nextSignIn;
        static string[] nextRequestRecipients;
        static string signedInName;
        static int requestCounter;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => IsInitialized && AccessToken.CurrentAccessToken != null;

        /// Test switch: the next LogInWithReadPermissions succeeds as this user instead of being
        /// cancelled. It is used up by that one sign-in.
        public static void TestSignIn(string userId, string name)
        {
            if (string.IsNullOrEmpty(userId)) throw new ArgumentException("a user id is needed", nameof(userId));
            nextSignIn = (userId, name ?? string.Empty);
        }

        /// Test switch: the next AppRequest made while signed in is sent to these friends instead of
        /// being cancelled (when the request names its recipients itself, those are used). It is
        /// used up by that one request.
        public static void TestAnswerNextRequest(params string[] recipientIds)
        {
            if (recipientIds == null || recipientIds.Length == 0) throw new ArgumentException("at least one recipient is needed", nameof(recipientIds));
            nextRequestRecipients = recipientIds;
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
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            bool ready = initStarted;
            var perms = (permissions ?? new[] { "public_profile" }).ToList();
            var user = nextSignIn;
            if (ready) nextSignIn = null;
            Later.Run(() =>
            {
                LoginResult result;
                if (!ready || !IsInitialized)
                {
                    result = new LoginResult(null, false, "FB.Init() has not completed.");
                }
                else if (user.HasValue)
                {
                    var now = DateTime.Now;
                    var token = new AccessToken(Guid.NewGuid().ToString("N"), user.Value.userId, now.AddDays(60), perms);
                    AccessToken.CurrentAccessToken = token;
                    signedInName = user.Value.name;
                    result = new LoginResult(token, false, null);
                }
                else
                {
                    result = new LoginResult(null, true, null);
                }
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            signedInName = null;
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
            SendRequest(message, to, excludeIds, maxRecipients, callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            SendRequest(message, to, null, null, callback);
        }

        static void SendRequest(string message, IEnumerable<string> to, IEnumerable<string> excludeIds, int? maxRecipients, FacebookDelegate<IAppRequestResult> callback)
        {
            bool signedIn = IsLoggedIn;
            var chosen = nextRequestRecipients;
            if (signedIn) nextRequestRecipients = null;
            var named = to?.ToList();
            Later.Run(() =>
            {
                AppRequestResult result;
                if (!signedIn)
                    result = new AppRequestResult(null, null, false, "A signed-in user is needed to send requests.");
                else if (string.IsNullOrEmpty(message))
                    result = new AppRequestResult(null, null, false, "A request needs a message.");
                else if (chosen == null)
                    result = new AppRequestResult(null, null, true, null);
                else
                {
                    IEnumerable<string> recipients = named != null && named.Count > 0 ? named : chosen;
                    if (excludeIds != null) recipients = recipients.Except(excludeIds);
                    if (maxRecipients.HasValue) recipients = recipients.Take(maxRecipients.Value);
                    var list = recipients.Distinct().ToList();
                    if (list.Count == 0)
                        result = new AppRequestResult(null, null, true, null);
                    else
                    {
                        requestCounter++;
                        result = new AppRequestResult(DateTime.Now.Ticks.ToString() + requestCounter, list, false, null);
                    }
                }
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
