// Stand-in for the Unity engine's services: Time from the frame loop, Debug, Application,
// PlayerPrefs and persistentDataPath in one data folder the host chooses, seedable Random, Input
// set by the host, Screen, the orthographic portrait Camera, RemoteSettings with no remote values.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime => time;
        public static float realtimeSinceStartup => time;
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public const float FrameLength = 1f / 60f;
        /// <summary>
        /// Each frame lasts exactly FrameLength and timeScale is never read, so scaled and unscaled
        /// times match and setting timeScale to 0 pauses nothing, whereas Unity scales deltaTime
        /// and time by it; realtimeSinceStartup likewise counts frames, not the clock.
        /// </summary>
        internal static void Advance() { deltaTime = FrameLength; time += FrameLength; frameCount++; }
        internal static void Reset() { deltaTime = 0; time = 0; frameCount = 0; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// Where script logs go; the host leaves it null so that only errors are printed.
        public static Action<string> LogSink;
        public static bool isDebugBuild => false;
        public static void Log(object m) { LogSink?.Invoke(m?.ToString()); Application.Raise(m?.ToString(), "", LogType.Log); }
        /// <summary>
        /// Warnings are passed on as LogType.Log, so a logMessageReceived handler never sees
        /// LogType.Warning, unlike Unity.
        /// </summary>
        public static void LogWarning(object m) => Log(m);
        public static void LogError(object m) { Console.Error.WriteLine("error: " + m); Application.Raise(m?.ToString(), "", LogType.Error); }
        public static void LogException(Exception e) { Console.Error.WriteLine("exception: " + e); Application.Raise(e.Message, e.StackTrace, LogType.Exception); }
        public static void Break() { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string m, string st, LogType t) => logMessageReceived?.Invoke(m, st, t);

        public static string dataFolder = Path.Combine(Path.GetTempPath(), "game-data");
        public static string persistentDataPath => dataFolder;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string identifier = "com.puzzle.animals";
        public static string version = "1.0";
        public static int targetFrameRate { get; set; } = 60;
        /// Addresses the game opened, newest last.
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Nothing is opened: the address is only recorded and printed, where Unity hands it to the
        /// system.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Console.WriteLine("open url: " + url); }
        public static void Quit() => Console.WriteLine("quit");
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string file => Path.Combine(Application.dataFolder, "playerprefs.json");
        static Dictionary<string, object> D
        {
            get
            {
                if (data == null)
                    data = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
                return data;
            }
        }
        /// Forgets what was read, so the next call reads the data folder again.
        public static void Reload() => data = null;
        public static bool HasKey(string k) => D.ContainsKey(k);
        public static void DeleteKey(string k) => D.Remove(k);
        public static int GetInt(string k, int d = 0) => D.TryGetValue(k, out var v) ? Convert.ToInt32(v) : d;
        public static float GetFloat(string k, float d = 0) => D.TryGetValue(k, out var v) ? Convert.ToSingle(v) : d;
        public static string GetString(string k, string d = "") => D.TryGetValue(k, out var v) ? v?.ToString() : d;
        public static void SetFloat(string k, float v) => D[k] = v;
        public static void SetString(string k, string v) => D[k] = v;
        public static void Save()
        {
            Directory.CreateDirectory(Application.dataFolder);
            File.WriteAllText(file, JsonConvert.SerializeObject(D));
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        /// <summary>
        /// The result lies from min up to but not including max, while Unity's float Range can also
        /// return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static float value => (float)rng.NextDouble();
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        public static bool GetMouseButton(int b) => held[b];
        public static bool GetMouseButtonDown(int b) => down[b];
        public static bool GetMouseButtonUp(int b) => up[b];
        public static int touchCount => held[0] ? 1 : 0;
        /// The host presses or releases a button for the coming frame.
        public static void SetButton(int b, bool pressed)
        {
            if (pressed && !held[b]) down[b] = true;
            if (!pressed && held[b]) up[b] = true;
            held[b] = pressed;
        }
        internal static void EndFrame() { for (int i = 0; i < 3; i++) { down[i] = false; up[i] = false; } }
        internal static void Reset() { EndFrame(); for (int i = 0; i < 3; i++) held[i] = false; }
    }

    public static class Screen
    {
        public static int width = 1080, height = 1920;
        public static float dpi = 326;
    }

    public static class RemoteSettings
    {
        public static int GetInt(string key, int d = 0) => d;
        public static bool GetBool(string key, bool d = false) => d;
        public static string GetString(string key, string d = "") => d;
        public static float GetFloat(string key, float d = 0) => d;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier = "device-0001";
        public static string deviceModel = "stand-in";
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 12f;
        public Color backgroundColor;
        public static Camera main
        {
            get
            {
                foreach (var c in Engine.AllComponents(false)) if (c is Camera cam && cam.enabled && cam.tag == "MainCamera") return cam;
                return null;
            }
        }
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>
        /// The orthographic flag and the camera's rotation are not read: points are always mapped
        /// as for an upright orthographic camera, and ScreenPointToRay always points along +z,
        /// where Unity follows the projection and rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * w, c.y + (p.y / Screen.height * 2 - 1) * h, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(((p.x - c.x) / w + 1) / 2 * Screen.width, ((p.y - c.y) / h + 1) / 2 * Screen.height, p.z - c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
        public Ray ScreenPointToRay(Vector3 p) { var o = ScreenToWorldPoint(p); o.z = transform.position.z; return new Ray(o, Vector3.forward); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }
}
