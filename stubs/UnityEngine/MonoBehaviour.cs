// Stand-in for the Unity engine's MonoBehaviour and coroutines (yield null, WaitForSeconds,
// WaitUntil, WaitWhile, WaitForEndOfFrame, nested IEnumerators and Coroutines), Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines are stacks of enumerators stepped by phase: StartCoroutine runs a routine at once
    /// to its first yield, and each later Step resumes it only when what it yielded is ready in
    /// that phase. Nested enumerators run inline on the same stack.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledSent;
        [NonSerialized] internal readonly List<Coroutine> routines = new List<Coroutine>();

        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            routines.Add(c);
            c.Step(Coroutine.Phase.Update);
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopCoroutine(IEnumerator e) { foreach (var c in routines) if (c.Runs(e)) c.done = true; }
        /// <summary>
        /// This matches by the enumerator method's name however the routine started; Unity's string
        /// form stops only routines started by name.
        /// </summary>
        public void StopCoroutine(string methodName) { foreach (var c in routines) if (c.methodName == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in routines) c.done = true; }

        /// <summary>
        /// Invoke runs as a coroutine here, so StopCoroutine and StopAllCoroutines cancel it; in
        /// Unity only CancelInvoke does.
        /// </summary>
        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time));

        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Engine.CallMethod(this, methodName, null);
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitUntil : YieldInstruction { internal Func<bool> pred; public WaitUntil(Func<bool> pred) { this.pred = pred; } }
    public sealed class WaitWhile : YieldInstruction { internal Func<bool> pred; public WaitWhile(Func<bool> pred) { this.pred = pred; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, EndOfFrame, Fixed }
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal string methodName;
        object waitingOn;
        float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            methodName = routine?.GetType().Name;
            if (methodName != null && methodName.StartsWith("<")) methodName = methodName.Substring(1, methodName.IndexOf('>') - 1);
        }

        internal bool Runs(IEnumerator e) => stack.Contains(e);

        bool Ready(Phase phase)
        {
            switch (waitingOn)
            {
                case null: return phase == Phase.Update;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.Fixed;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= resumeAt - 1e-4f;
                case WaitForSecondsRealtime _: return phase == Phase.Update && Time.unscaledTime >= resumeAt - 1e-4f;
                case WaitUntil w: return phase == Phase.Update && w.pred();
                case WaitWhile w: return phase == Phase.Update && !w.pred();
                case Coroutine c: return c.done;
                case IEnumerator _: return true;
                default: return phase == Phase.Update;
            }
        }

        /// Runs the routine on to its next yield when what it waits for is ready in this phase.
        internal void Step(Phase phase)
        {
            if (done) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (!Ready(phase)) return;
            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top != null && top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (y is CustomYieldInstruction cy) { waitingOn = new WaitWhile(() => cy.keepWaiting); return; }
                waitingOn = y;
                if (y is WaitForSeconds ws) resumeAt = Time.time + ws.seconds;
                if (y is WaitForSecondsRealtime wr) resumeAt = Time.unscaledTime + wr.seconds;
                if (y is Coroutine c && c.done) { waitingOn = null; continue; }
                return;
            }
            done = true;
        }
    }
}
