// Stand-in for the Unity engine's player loop: the life-cycle messages in Unity's order, the frame
// loop that the host drives, end-of-frame destruction and deferred scene loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static int SceneGeneration;

        /// Called once a frame after Update and the coroutines, before LateUpdate (tweens run here).
        public static event Action OnFrame;
        /// Called at the end of each frame, after destruction; scene loads run here.
        public static event Action OnEndOfFrame;
        public static int FrameCount { get; private set; }

        internal static void Register(GameObject g) => objects.Add(g);

        public static IEnumerable<GameObject> AllGameObjects() => objects.Where(g => !g.destroyed).ToList();
        public static IEnumerable<Component> AllComponents(bool includeInactive) =>
            objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).SelectMany(g => g.components.Where(c => !c.destroyed)).ToList();
        public static IEnumerable<GameObject> Roots() => objects.Where(g => !g.destroyed && g.transform.parent == null).ToList();

        /// Clears every object (for a new game session, as a fresh start of the player would).
        public static void Reset()
        {
            foreach (var g in objects.ToList()) DestroyNow(g);
            objects.Clear();
            pendingDestroy.Clear();
            OnFrame = null;
            OnEndOfFrame = null;
            Time.Reset();
            Input.Reset();
            FrameCount = 0;
        }

        internal static MethodInfo Method(Type t, string name)
        {
            if (methodCache.TryGetValue((t, name), out var m)) return m;
            for (var ty = t; ty != null && ty != typeof(MonoBehaviour); ty = ty.BaseType)
            {
                m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
                if (m != null) break;
            }
            methodCache[(t, name)] = m;
            return m;
        }

        internal static object CallMethod(Component c, string name, object arg, bool withArg = false)
        {
            var m = Method(c.GetType(), name);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        static void Message(MonoBehaviour b, string name, object arg = null)
        {
            var r = CallMethod(b, name, arg);
            if (r is System.Collections.IEnumerator e) b.StartCoroutine(e);
        }

        public static void SendMessage(GameObject g, string name, object arg)
        {
            // Scripts without the method are skipped silently, while the engine's SendMessage by
            // default logs an error when no script receives it.
            foreach (var c in g.components.OfType<MonoBehaviour>().ToList()) CallMethod(c, name, arg);
        }

        /// Sends a message such as OnApplicationPause to every active script.
        public static void Broadcast(string name, object arg = null)
        {
            foreach (var b in AllComponents(false).OfType<MonoBehaviour>()) if (b.enabled) CallMethod(b, name, arg);
        }

        internal static void OnAdded(Component c)
        {
            if (c.go.activeInHierarchy && c is MonoBehaviour b) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Message(b, "Awake");
                if (b.destroyed || !b.go.activeInHierarchy) return;
            }
            // OnEnable once per enabling, also when an OnEnable above re-activates this object.
            if (b.enabled && !b.enabledSent) { b.enabledSent = true; Message(b, "OnEnable"); }
        }

        internal static void Activate(GameObject g)
        {
            foreach (var t in g.transform.SelfAndDescendants(false).ToList())
                foreach (var b in t.go.components.OfType<MonoBehaviour>().ToList())
                    if (!b.destroyed && t.go.activeInHierarchy) Wake(b);
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var t in new[] { g.transform }.Concat(g.transform.children.SelectMany(c => c.SelfAndDescendants(false))).ToList())
                foreach (var b in t.go.components.OfType<MonoBehaviour>().ToList())
                {
                    foreach (var r in b.routines) r.done = true;
                    if (b.awoken && b.enabled && b.enabledSent) { b.enabledSent = false; Message(b, "OnDisable"); }
                }
        }

        internal static void EnabledChanged(Behaviour bh, bool value)
        {
            if (!(bh is MonoBehaviour b)) return;
            if (value) Wake(b);
            else if (b.awoken && b.enabledSent) { b.enabledSent = false; Message(b, "OnDisable"); }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            pendingDestroy.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                bool active = g.activeInHierarchy;
                foreach (var c in g.transform.children.ToList()) DestroyNow(c.go);
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active && b.enabledSent) { b.enabledSent = false; Message(b, "OnDisable"); }
                    if (b.awoken) Message(b, "OnDestroy");
                    b.destroyed = true;
                }
                foreach (var c in g.components) c.destroyed = true;
                g.transform.parentT?.children.Remove(g.transform);
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole object, while the engine refuses
                // and logs an error instead.
                if (c is Transform) { DestroyNow(c.go); return; }
                if (c is MonoBehaviour b && b.awoken)
                {
                    if (b.enabledSent) { b.enabledSent = false; Message(b, "OnDisable"); }
                    Message(b, "OnDestroy");
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static IEnumerable<MonoBehaviour> Live() =>
            objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => !b.destroyed && b.enabled && b.awoken).ToList();

        static void Each(string name)
        {
            foreach (var b in Live())
                if (b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy && Method(b.GetType(), name) != null) CallMethod(b, name, null);
        }

        static void Routines(Coroutine.Phase phase)
        {
            foreach (var b in objects.Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(x => x.routines.Count > 0).ToList())
            {
                foreach (var r in b.routines.ToList()) r.Step(phase);
                b.routines.RemoveAll(r => r.done);
            }
        }

        /// Runs one frame of the player loop.
        public static void Frame()
        {
            FrameCount++;
            Time.Advance();
            foreach (var b in Live())
                if (!b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy) { b.started = true; Message(b, "Start"); }
            // FixedUpdate runs exactly once a frame with one physics step, where the engine runs
            // it zero or more times a frame to keep pace with elapsed time.
            Each("FixedUpdate");
            Routines(Coroutine.Phase.Fixed);
            Physics2D.Step(Time.fixedDeltaTime);
            Each("Update");
            Routines(Coroutine.Phase.Update);
            OnFrame?.Invoke();
            Each("LateUpdate");
            Routines(Coroutine.Phase.EndOfFrame);
            foreach (var d in pendingDestroy.Where(p => p.at <= Time.time + 1e-4f).ToList())
            {
                pendingDestroy.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
            OnEndOfFrame?.Invoke();
        }

        /// Destroys every object of the old scene that is not kept across loads.
        public static void UnloadScene()
        {
            foreach (var g in objects.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToList()) DestroyNow(g);
            pendingDestroy.RemoveAll(p => p.obj.destroyed);
            SceneGeneration++;
        }
    }
}
