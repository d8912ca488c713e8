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

    public class Tweener : Tween { }

    public class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        void Update()
        {
            foreach (var tween in tweens.ToArray()) if (!tween.killed) tween.Advance(Time.deltaTime);
            tweens.RemoveAll(tween => tween.killed);
        }
    }

    public static class DOTween
    {
        static DOTweenComponent _runner;

        internal static Tweener To(System.Action<float> apply, float duration)
        {
            if (_runner == null || _runner.gone) _runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            var tween = new Tweener { apply = apply, duration = duration };
            _runner.tweens.Add(tween);
            return tween;
        }

        public static int Kill(object id)
        {
            int killed = 0;
            if (_runner != null) foreach (var tween in _runner.tweens) if (!tween.killed && Equals(tween.id, id)) { tween.killed = true; killed++; }
            return killed;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 from = target.localEulerAngles;
            return DOTween.To(t => target.localEulerAngles = Vector3.Lerp(from, endValue, t), duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.position;
            return DOTween.To(t => target.position = Vector3.Lerp(from, endValue, t), duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            float from = target.position.x;
            return DOTween.To(t => target.position = new Vector3(from + (endValue - from) * t, target.position.y, target.position.z), duration);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color from = target.color;
            return DOTween.To(t => target.color = Color.Lerp(from, endValue, t), duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween { tween.loops = loops; tween.loopType = loopType; return tween; }
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween { tween.ease = ease; return tween; }
        public static T SetId<T>(this T tween, object id) where T : Tween { tween.id = id; return tween; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween tween, bool complete = false) { if (tween != null) tween.killed = true; }
    }
}
