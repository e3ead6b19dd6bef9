// Stand-in for the engine's web requests (WWW, and the namespace UnityEngine.Networking): there is
// no network here, so every request to an address completes at once with an error and no content.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; }
        public WWW(string url) { this.url = url; }
        public override bool keepWaiting => false;
        public bool isDone => true;
        public string error => "Cannot connect to destination host: " + url;
        public string text => "";
        public byte[] bytes => new byte[0];
        /// No image arrived, so there is no texture.
        public Texture2D texture => null;
        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    /// The game's files import this namespace and call nothing in it.
    public class UnityWebRequest
    {
    }
}
