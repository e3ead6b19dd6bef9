// Stand-in for UnityEngine.SceneManagement: LoadScene is deferred to the end of the frame, destroys
// every object not kept with DontDestroyOnLoad and calls the builder that the host registered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => name != null;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();
        static string active, pending;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// The host registers how each scene is built.
        public static void Register(string name, Action build)
        {
            if (!builders.ContainsKey(name)) order.Add(name);
            builders[name] = build;
            Engine.OnEndOfFrame -= LoadPending;
        }

        public static Scene GetActiveScene() => new Scene { name = active, buildIndex = order.IndexOf(active ?? "") };

        public static void LoadScene(string name) { pending = name; Engine.OnEndOfFrame -= LoadPending; Engine.OnEndOfFrame += LoadPending; }
        public static void LoadScene(int index) => LoadScene(order[index]);
        public static void LoadScene(string name, LoadSceneMode mode) => LoadScene(name);

        /// Loads a scene now (the host's first scene, and deferred loads at the end of a frame).
        public static void LoadNow(string name)
        {
            if (!builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not in the build.");
            Engine.UnloadScene();
            active = name;
            builders[name]();
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        static void LoadPending()
        {
            Engine.OnEndOfFrame -= LoadPending;
            var n = pending; pending = null;
            if (n != null) LoadNow(n);
        }
    }
}
