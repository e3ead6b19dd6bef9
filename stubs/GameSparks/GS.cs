// Stand-in for the GameSparks SDK's connection (GameSparks.Core.GS and the GameSparksUnity object
// that keeps it running): it connects on first use and becomes available on the next frame (requests
// sent before that wait for it), hands each request to the game-server stand-in (GameServer) with
// the session's signed-in player, answers through the request's callback on a later frame and
// pushes new messages to ScriptMessage.Listener.
using System;
using System.Collections.Generic;
using System.Globalization;
using GameSparks.Api.Messages;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        class Pending
        {
            public int frame;
            public GSData data;
            public Action<GSData> callback;
        }

        static GSConnection connection;
        static bool available;
        static string authToken;
        static readonly List<Pending> pending = new List<Pending>();
        static readonly List<Pending> waiting = new List<Pending>();
        static readonly HashSet<string> SignInRequests = new HashSet<string>
        {
            ".DeviceAuthenticationRequest", ".AuthenticationRequest", ".RegistrationRequest", ".FacebookConnectRequest"
        };

        /// Raised with true when the connection comes up and with false when it goes down.
        public static Action<bool> GameSparksAvailable;

        public static bool Available
        {
            get
            {
                Connect();
                return available;
            }
        }

        public static bool Authenticated => Available && authToken != null;

        /// Drops the session, the requests and the answers not yet given, and connects again on a
        /// later frame.
        public static void Reset()
        {
            authToken = null;
            pending.Clear();
            waiting.Clear();
            if (available)
            {
                available = false;
                GameSparksAvailable?.Invoke(false);
            }
            Connect();
        }

        static void Connect()
        {
            if (connection == null)
            {
                // A new connection (first use, or the old object was destroyed) starts a new session.
                available = false;
                authToken = null;
                pending.Clear();
                waiting.Clear();
                var go = new GameObject("GameSparks");
                UnityEngine.Object.DontDestroyOnLoad(go);
                connection = go.AddComponent<GSConnection>();
            }
        }

        /// Requests sent while the connection is down wait for it; the server handles each request
        /// when it is sent and the answer goes back on a later frame.
        internal static void Send(GSData request, Action<GSData> callback)
        {
            Connect();
            if (!available)
            {
                waiting.Add(new Pending { data = request, callback = callback });
                return;
            }
            if (SignInRequests.Contains(request.GetString("@class")))
            {
                // The real server places the player by the connection's address; here the device's
                // region setting stands for it.
                request.BaseData["location"] = DeviceCountry();
            }
            var response = new GSData(GameServer.Handle(authToken, request.BaseData));
            if (!response.ContainsKey("error") && response.ContainsKey("authToken"))
            {
                authToken = response.GetString("authToken");
            }
            pending.Add(new Pending { frame = Time.frameCount, data = response, callback = callback });
        }

        static string DeviceCountry()
        {
            var region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            return region == "IV" ? string.Empty : region;
        }

        internal static void Update()
        {
            if (!available)
            {
                available = true;
                GameSparksAvailable?.Invoke(true);
                var requests = new List<Pending>(waiting);
                waiting.Clear();
                foreach (var r in requests)
                {
                    Send(r.data, r.callback);
                }
            }

            // Answers go out on a frame after the one their request was sent in, oldest first.
            while (pending.Count > 0 && pending[0].frame < Time.frameCount)
            {
                var p = pending[0];
                pending.RemoveAt(0);
                try
                {
                    p.callback?.Invoke(p.data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (authToken != null && ScriptMessage.Listener != null && Time.time >= connection.nextMessagePoll)
            {
                connection.nextMessagePoll = Time.time + 1f;
                foreach (var message in GameServer.TakeNewMessages(authToken))
                {
                    try
                    {
                        ScriptMessage.Listener?.Invoke(new ScriptMessage(message));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    /// The object that runs the connection each frame, as the SDK's GameSparksUnity object does.
    internal class GSConnection : MonoBehaviour
    {
        internal float nextMessagePoll;

        void Update()
        {
            GS.Update();
        }
    }
}
