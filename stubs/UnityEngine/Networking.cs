// Stand-in for the engine's web requests (WWW and UnityEngine.Networking.UnityWebRequest): there is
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
    public class UnityWebRequestAsyncOperation : YieldInstruction
    {
        public UnityWebRequest webRequest { get; internal set; }
        public bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; }
        public string method { get; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => error != null;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET");

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            isDone = true;
            error = "Cannot connect to destination host";
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public void Dispose() { }
    }
}
