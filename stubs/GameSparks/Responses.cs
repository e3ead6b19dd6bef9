// Stand-in for the GameSparks SDK's response classes (GameSparks.Api.Responses): typed views over
// the data the server answered with (errors, script data, the fields the game reads).
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class GSTypedResponse
    {
        protected readonly GSData response;

        public GSTypedResponse(GSData response)
        {
            this.response = response;
        }

        public IDictionary<string, object> JSONData => response.BaseData;
        public bool HasErrors => response.ContainsKey("error");
        public GSData Errors => response.GetGSData("error");
        public GSData ScriptData => response.GetGSData("scriptData");
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData response) : base(response) { }
        public string UserId => response.GetString("userId");
        public string DisplayName => response.GetString("displayName");
    }

    public class RegistrationResponse : AuthenticationResponse
    {
        public RegistrationResponse(GSData response) : base(response) { }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData response) : base(response) { }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        public ChangeUserDetailsResponse(GSData response) : base(response) { }
    }

    public class DismissMessageResponse : GSTypedResponse
    {
        public DismissMessageResponse(GSData response) : base(response) { }
    }

    public class ListMessageResponse : GSTypedResponse
    {
        public ListMessageResponse(GSData response) : base(response) { }

        public IEnumerable<GSData> MessageList =>
            (response.GetObjectList("messageList") ?? new List<object>()).OfType<Dictionary<string, object>>().Select(m => new GSData(m));
    }

    /// Entries of several leaderboards for one player, keyed by leaderboard short code.
    public class LeaderboardsEntriesResponse : GSTypedResponse
    {
        public LeaderboardsEntriesResponse(GSData response) : base(response) { }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData response) : base(response) { }

        public IEnumerable<_LeaderboardData> Data =>
            (response.GetObjectList("data") ?? new List<object>()).OfType<Dictionary<string, object>>().Select(e => new _LeaderboardData(new GSData(e)));

        public class _LeaderboardData : GSTypedResponse
        {
            public _LeaderboardData(GSData entry) : base(entry) { }
            public long? Rank => response.GetLong("rank");
            public string UserName => response.GetString("userName");
            public string UserId => response.GetString("userId");
            public string Country => response.GetString("country");
            public GSData ExternalIds => response.GetGSData("externalIds") ?? new GSData();
        }
    }
}
