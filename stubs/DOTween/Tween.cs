// Stand-in for the DOTween tweening library (DG.Tweening): tweens, tweeners and sequences that the
// frame loop advances by Time.deltaTime, with delay, ease, loops, pause, backwards play, and that
// stop when the object they move is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public enum Ease { Linear, InSine, OutQuad, InBack, OutBack, OutQuint }

    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal Object target;
        internal bool hasTarget;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true;
        internal float elapsed;
        internal bool playing = true, backwards, started, complete, killed, inSequence;
        internal Action onComplete, onRewind;

        internal Tween(Object target, float duration)
        {
            this.target = target;
            hasTarget = !(target is null);
            this.duration = Math.Max(0f, duration);
        }

        /// The time from start to end, the delay and every loop included (infinite loops: -1).
        internal float FullDuration => loops < 0 ? -1f : delay + duration * loops;

        /// Moves the values to where the tween stands at `t` seconds from its start.
        internal void Goto(float t)
        {
            if (loops >= 0) t = Math.Min(t, FullDuration);
            elapsed = Math.Max(0f, t);
            if (elapsed < delay || elapsed <= 0)
            {
                if (started) Render(0f, false);
                return;
            }
            if (!started) { started = true; Startup(); }
            float inner = elapsed - delay;
            int loop;
            float pos;
            if (duration <= 0) { loop = Math.Max(0, loops - 1); pos = 0; }
            else
            {
                loop = (int)(inner / duration);
                pos = inner - loop * duration;
                if (loops >= 0 && loop >= loops) { loop = loops - 1; pos = duration; }
            }
            float frac = duration <= 0 ? 1f : pos / duration;
            Render(frac, loopType == LoopType.Yoyo && loop % 2 == 1);
        }

        /// Called once, when the tween first leaves its delay: takes its start values.
        internal virtual void Startup() { }

        /// Shows the tween at `frac` (0..1) of one loop; `reversed` for the way back of a yoyo.
        internal abstract void Render(float frac, bool reversed);

        internal bool TargetLost => hasTarget && target == null;

        /// One frame of play.
        internal void Step(float dt)
        {
            if (killed || !playing) return;
            if (TargetLost) { Kill(); return; }
            if (!backwards)
            {
                Goto(elapsed + dt);
                if (loops >= 0 && elapsed >= FullDuration)
                {
                    playing = false;
                    complete = true;
                    onComplete?.Invoke();
                    if (autoKill) Kill();
                }
            }
            else
            {
                Goto(elapsed - dt);
                if (elapsed <= 0)
                {
                    playing = false;
                    onRewind?.Invoke();
                }
            }
        }

        public void Kill()
        {
            killed = true;
            playing = false;
        }

        internal void Restart()
        {
            killed = false;
            complete = false;
            backwards = false;
            playing = true;
            Goto(0f);
            TweenManager.Add(this);
        }

        internal void PlayBackwards()
        {
            if (elapsed <= 0) return;
            killed = false;
            complete = false;
            backwards = true;
            playing = true;
            TweenManager.Add(this);
        }

        internal void TogglePause()
        {
            if (killed) return;
            playing = !playing;
        }
    }

    /// A tween of one value: it takes the value's start when it starts and moves it to its end.
    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        /// `startup` reads the start value and returns what sets the value at an eased fraction.
        internal Tweener(Object target, float duration, Func<Action<float>> startup) : base(target, duration)
        {
            this.startup = startup;
        }

        internal override void Startup() => apply = startup();

        internal override void Render(float frac, bool reversed)
        {
            if (apply == null || TargetLost) return;
            apply(Easing.Evaluate(ease, reversed ? 1f - frac : frac));
        }
    }

    /// Tweens played one after another on one time line.
    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();

        internal Sequence() : base(null, 0f) { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            if (t == null) return this;
            TweenManager.Remove(t);
            t.inSequence = true;
            t.autoKill = false;
            float length = t.FullDuration < 0 ? 0 : t.FullDuration;
            items.Add((duration, t));
            duration += length;
            return this;
        }

        internal override void Render(float frac, bool reversed)
        {
            float time = Easing.Evaluate(ease, reversed ? 1f - frac : frac) * duration;
            foreach (var (at, t) in items)
            {
                if (t.killed || time < at) continue;
                if (t.TargetLost) { t.Kill(); continue; }
                bool wasDone = t.complete;
                t.Goto(time - at);
                t.complete = t.elapsed >= t.FullDuration;
                if (t.complete && !wasDone) t.onComplete?.Invoke();
            }
        }
    }

    /// Advances every playing tween once a frame, after the scripts' Update.
    internal static class TweenManager
    {
        static readonly List<Tween> active = new List<Tween>();
        static int lastFrame = -1;

        internal static void Add(Tween t)
        {
            // Engine.Reset starts a new session and drops the frame hook: tweens of the old one go.
            if (Engine.FrameCount < lastFrame) active.Clear();
            lastFrame = Engine.FrameCount;
            if (t.inSequence || active.Contains(t)) return;
            active.Add(t);
            Engine.OnFrame -= Tick;
            Engine.OnFrame += Tick;
        }

        internal static void Remove(Tween t) => active.Remove(t);

        static void Tick()
        {
            lastFrame = Engine.FrameCount;
            foreach (var t in active.ToArray())
            {
                try { t.Step(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.Kill(); }
            }
            active.RemoveAll(t => t.killed);
        }
    }

    internal static class Easing
    {
        const float Back = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InBack: return t * t * ((Back + 1) * t - Back);
                case Ease.OutBack: { float u = t - 1; return u * u * ((Back + 1) * u + Back) + 1; }
                case Ease.OutQuint: { float u = 1 - t; return 1f - u * u * u * u * u; }
                default: return t;
            }
        }
    }
}
