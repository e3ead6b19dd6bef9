// Stand-in for the GameSparks SDK's request classes (GameSparks.Api.Requests): each one collects
// its fields through fluent Set* methods and Send hands it to the connection (GS), whose answer
// comes back as the matching typed response.
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public abstract class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse>
    {
        protected readonly GSData request = new GSData();
        readonly Func<GSData, TResponse> makeResponse;

        protected GSTypedRequest(string requestClass, Func<GSData, TResponse> makeResponse)
        {
            request.BaseData["@class"] = requestClass;
            this.makeResponse = makeResponse;
        }

        protected TRequest Set(string key, object value)
        {
            request.BaseData[key] = value;
            return (TRequest)this;
        }

        /// <summary>
        /// Every answer, errors included, goes to this one callback, as in the SDK's one-callback
        /// Send; the SDK's other overload, which sends error answers to a separate callback, does
        /// not exist in this stub.
        /// </summary>
        public void Send(Action<TResponse> callback)
        {
            GS.Send(request, response =>
            {
                if (callback != null)
                {
                    callback(makeResponse(response));
                }
            });
        }
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base(".LogEventRequest", d => new LogEventResponse(d)) { }
        public LogEventRequest SetEventKey(string eventKey) => Set("eventKey", eventKey);
        public LogEventRequest SetEventAttribute(string key, string value) => Set(key, value);
        public LogEventRequest SetEventAttribute(string key, long value) => Set(key, value);
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest", d => new AuthenticationResponse(d))
        {
            // The SDK fills in the device's own id.
            Set("deviceId", DeviceId.Get());
        }
        public DeviceAuthenticationRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest() : base(".AuthenticationRequest", d => new AuthenticationResponse(d)) { }
        public AuthenticationRequest SetUserName(string userName) => Set("userName", userName);
        public AuthenticationRequest SetPassword(string password) => Set("password", password);
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest() : base(".RegistrationRequest", d => new RegistrationResponse(d)) { }
        public RegistrationRequest SetUserName(string userName) => Set("userName", userName);
        public RegistrationRequest SetPassword(string password) => Set("password", password);
        public RegistrationRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base(".FacebookConnectRequest", d => new AuthenticationResponse(d)) { }
        public FacebookConnectRequest SetAccessToken(string accessToken) => Set("accessToken", accessToken);
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base(".ChangeUserDetailsRequest", d => new ChangeUserDetailsResponse(d)) { }
        public ChangeUserDetailsRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class ListMessageRequest : GSTypedRequest<ListMessageRequest, ListMessageResponse>
    {
        public ListMessageRequest() : base(".ListMessageRequest", d => new ListMessageResponse(d)) { }
    }

    public class DismissMessageRequest : GSTypedRequest<DismissMessageRequest, DismissMessageResponse>
    {
        public DismissMessageRequest() : base(".DismissMessageRequest", d => new DismissMessageResponse(d)) { }
        public DismissMessageRequest SetMessageId(string messageId) => Set("messageId", messageId);
    }

    public class GetLeaderboardEntriesRequest : GSTypedRequest<GetLeaderboardEntriesRequest, LeaderboardsEntriesResponse>
    {
        public GetLeaderboardEntriesRequest() : base(".GetLeaderboardEntriesRequest", d => new LeaderboardsEntriesResponse(d)) { }
        public GetLeaderboardEntriesRequest SetLeaderboards(List<string> leaderboards) => Set("leaderboards", new List<object>(leaderboards));
    }

    /// The id this install signs in with: made once and kept with the player's preferences, so each
    /// data folder is one device.
    static class DeviceId
    {
        const string Key = "gamesparks.deviceid";

        public static string Get()
        {
            if (!UnityEngine.PlayerPrefs.HasKey(Key))
            {
                UnityEngine.PlayerPrefs.SetString(Key, UnityEngine.SystemInfo.deviceUniqueIdentifier + "-" + Guid.NewGuid().ToString("N"));
                UnityEngine.PlayerPrefs.Save();
            }
            return UnityEngine.PlayerPrefs.GetString(Key);
        }
    }
}
