// Replacement for DG.Tweening (DOTween), which no package registry serves: tweens that really run. They
// advance every frame from a component that this replacement adds to the scene itself.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode { Fast }
    public enum LoopType { Restart, Yoyo }
    public enum Ease { OutQuad, InOutCubic }

    public class Tween
    {
        internal System.Action<float> apply;
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal object id;
        internal bool killed;

        internal void Advance(float deltaTime)
        {
            elapsed += deltaTime;
            int loop = (int)(elapsed / duration);
            float t = elapsed / duration - loop;
            if (loops >= 0 && loop >= loops) { loop = loops - 1; t = 1; killed = true; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            apply(ease == Ease.InOutCubic ? (t < 0.5f ? 4 * t * t * t : 1 - System.MathF.Pow(2 - 2 * t, 3) / 2) : 1 - (1 - t) * (1 - t));
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new();

        void Update()
        {
            foreach (var tween in tweens.ToArray()) if (!tween.killed) tween.Advance(Time.deltaTime);
            tweens.RemoveAll(tween => tween.killed);
        }
    }

    public static class DOTween
    {
        static DOTweenComponent _runner;

        // Runs from the value that the target has now to where apply takes it at 1.
        internal static Tween To(System.Action<float> apply, float duration)
        {
            if (_runner == null || _runner.gone) _runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            var tween = new Tween { apply = apply, duration = duration };
            _runner.tweens.Add(tween);
            return tween;
        }

        public static void Kill(object id) => _runner?.tweens.ForEach(tween => tween.killed |= Equals(tween.id, id));
    }

    public static class ShortcutExtensions
    {
        public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            Vector3 from = target.localEulerAngles;
            // RotateMode is ignored and the angles are blended straight, unlike DOTween's Fast
            // mode, which takes the shortest way: 350 to 10 here turns back 340 degrees through
            // 180 instead of forward 20. Here every start value is taken when the tween is made,
            // while DOTween takes it when the tween starts.
            return DOTween.To(t => target.localEulerAngles = from + (endValue - from) * t, duration);
        }

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.position;
            return DOTween.To(t => target.position = from + (endValue - from) * t, duration);
        }

        public static Tween DOMoveX(this Transform target, float endValue, float duration)
        {
            float from = target.position.x;
            return DOTween.To(t => target.position = new Vector3(from + (endValue - from) * t, target.position.y, target.position.z), duration);
        }

        public static Tween DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color from = target.color;
            return DOTween.To(t => target.color = Color.Lerp(from, endValue, t), duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Tween SetLoops(this Tween tween, int loops, LoopType loopType) { tween.loops = loops; tween.loopType = loopType; return tween; }
        public static Tween SetEase(this Tween tween, Ease ease) { tween.ease = ease; return tween; }
        public static Tween SetId(this Tween tween, object id) { tween.id = id; return tween; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween tween) { if (tween != null) tween.killed = true; }
    }
}
