// Stand-in for DOTween's entry points (DG.Tweening): DOTween.To and DOTween.Sequence, the shortcut
// extensions the game calls on Transform and AudioSource, and SetEase.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// Tweens a value with no object behind it from startValue to endValue through setter.
        public static Tweener To(Action<float> setter, float startValue, float endValue, float duration) =>
            Start(new Tweener(null, duration, () => t => setter(startValue + (endValue - startValue) * t)));

        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        internal static T Start<T>(T t) where T : Tween
        {
            TweenManager.Add(t);
            return t;
        }

        /// A tween of `target` that moves a value read by get and written by set to end.
        internal static Tweener Vector(Component target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            Start(new Tweener(target, duration, () =>
            {
                var from = get();
                return t => set(Vector3.LerpUnclamped(from, end, t));
            }));

        internal static Tweener Float(Component target, Func<float> get, Action<float> set, float end, float duration) =>
            Start(new Tweener(target, duration, () =>
            {
                var from = get();
                return t => set(from + (end - from) * t);
            }));
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// These move shortcuts (DOMove, DOLocalMove, DOLocalMoveX) take no snapping argument,
        /// unlike DOTween, where each takes an optional bool snapping that rounds the tweened
        /// values to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration) =>
            DOTween.Vector(tr, () => tr.position, v => tr.position = v, endValue, duration);

        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration) =>
            DOTween.Vector(tr, () => tr.localPosition, v => tr.localPosition = v, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform tr, float endValue, float duration) =>
            DOTween.Float(tr, () => tr.localPosition.x, x => { var p = tr.localPosition; p.x = x; tr.localPosition = p; }, endValue, duration);

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration) =>
            DOTween.Vector(tr, () => tr.localScale, v => tr.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform tr, float endValue, float duration) =>
            DOScale(tr, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform tr, float endValue, float duration) =>
            DOTween.Float(tr, () => tr.localScale.y, y => { var s = tr.localScale; s.y = y; tr.localScale = s; }, endValue, duration);

        public static Tweener DOFade(this AudioSource source, float endValue, float duration) =>
            DOTween.Float(source, () => source.volume, v => source.volume = v, endValue, duration);

        public static Tweener DOPitch(this AudioSource source, float endValue, float duration) =>
            DOTween.Float(source, () => source.pitch, v => source.pitch = v, endValue, duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }
}
