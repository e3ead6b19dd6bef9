// Stand-in for the GameSparks SDK's pushed messages (GameSparks.Api.Messages): a script message the
// server sends to a signed-in player arrives through the static Listener.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public class ScriptMessage : GSData
    {
        public static Action<ScriptMessage> Listener;

        public ScriptMessage(Dictionary<string, object> data) : base(data) { }
    }
}
