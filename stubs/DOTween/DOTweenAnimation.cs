// Stand-in for DOTween's DOTweenAnimation component (DG.Tweening): a tween set up on an object in
// the scene (what it moves, to where, how long, delay, ease, loops) that plays forward on its own,
// and that scripts restart or play backwards.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum DOTweenAnimationType { Move, LocalMove, Scale }

    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType = DOTweenAnimationType.LocalMove;
        public Vector3 endValueV3;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool autoPlay = true;
        /// What the scene wires to the end of a forward play and to the return to the start.
        [NonSerialized] public Action onComplete, onRewind;

        [NonSerialized] Tween tween;

        void Awake()
        {
            Create();
            if (!autoPlay) tween.TogglePause();
        }

        void Create()
        {
            if (tween != null) return;
            var tr = transform;
            switch (animationType)
            {
                case DOTweenAnimationType.Move: tween = tr.DOMove(endValueV3, duration); break;
                case DOTweenAnimationType.Scale: tween = tr.DOScale(endValueV3, duration); break;
                default: tween = tr.DOLocalMove(endValueV3, duration); break;
            }
            tween.delay = delay;
            tween.ease = easeType;
            tween.loops = loops;
            tween.loopType = loopType;
            tween.autoKill = false;
            tween.onComplete = () => onComplete?.Invoke();
            tween.onRewind = () => onRewind?.Invoke();
        }

        /// Plays again from the start values taken when it first played, or (fromHere) from where
        /// the object stands now.
        public void DORestart(bool fromHere = false)
        {
            Create();
            if (fromHere) tween.started = false;
            tween.Restart();
        }

        /// Plays back from where it stands to its start.
        public void DOPlayBackwards()
        {
            Create();
            tween.PlayBackwards();
        }

        void OnDestroy() => tween?.Kill();
    }
}
