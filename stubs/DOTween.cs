// Stand-in for DOTween (DG.Tweening): real tweens on game time, advanced by the engine each frame. To and the
// shortcuts Parade calls, eases, delays, ids, callbacks, Sequences (Append, Join, AppendCallback) and Kill.
// A tween lands exactly on its end value, then calls OnComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
    public struct NoOptions { }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener
    {
        readonly DOGetter<T1> getter;
        readonly DOSetter<T1> setter;
        readonly Func<T1, T1, float, T1> lerp;
        readonly T1 end;
        T1 start;
        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T1 end, float duration, Func<T1, T1, float, T1> lerp)
        {
            this.getter = getter; this.setter = setter; this.end = end; this.duration = duration; this.lerp = lerp;
        }
        internal override void Begin() => start = getter();
        internal override void Apply(float t) => setter(t >= 1 ? end : lerp(start, end, t));
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    /// <summary>
    /// This stub has only these ten eases; DOTween defines many more, such as the Back, Elastic and
    /// Bounce families.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutQuart, OutExpo, InOutExpo }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal float delay, duration, position;
        internal Ease ease = Ease.OutQuad;
        internal object id, target;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal bool started, finished, killed;
        internal Sequence owner;
        internal abstract void Begin();
        internal abstract void Apply(float easedT);
        internal virtual float Length => delay + duration;

        /// 時間線上の位置へ進め、終わったら true
        internal bool Goto(float pos)
        {
            if (killed || finished) return finished;
            position = pos;
            if (position < delay) return false;
            if (!started)
            {
                started = true;
                Call(onStart);
                Engine_Guard(Begin);
            }
            float t = duration <= 0 ? 1 : Mathf.Clamp01((position - delay) / duration);
            Engine_Guard(() => Apply(t >= 1 ? 1 : Eases.Evaluate(ease, t)));
            Call(onUpdate);
            if (t >= 1)
            {
                finished = true;
                Call(onComplete);
            }
            return finished;
        }
        internal void Call(TweenCallback c) { if (c != null) Engine_Guard(() => c()); }
        /// DOTween の safe mode: tween の中の例外（消えた相手など）は警告にして、その tween を止める
        internal void Engine_Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                killed = true;
                UnityEngine.Debug.LogWarning("DOTween safe mode: tween killed after " + e.GetType().Name + ": " + e.Message);
            }
        }
        internal bool TargetGone => target is UnityEngine.Object o && !o;
    }

    public class Tweener : Tween
    {
        internal override void Begin() { }
        internal override void Apply(float easedT) { }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        readonly List<KeyValuePair<float, TweenCallback>> callbacks = new List<KeyValuePair<float, TweenCallback>>();
        float lastStart, end;
        internal Sequence() { ease = Ease.Linear; }
        internal override float Length => delay + end;
        bool Accepts => !killed && !started;
        internal Sequence Add(float at, Tween t)
        {
            if (!Accepts || t == null) return this;
            DOTween.active.Remove(t);
            t.owner = this;
            items.Add(new KeyValuePair<float, Tween>(at, t));
            lastStart = at;
            end = Math.Max(end, at + t.Length);
            duration = end;
            return this;
        }
        internal Sequence Append(Tween t) => Add(end, t);
        internal Sequence Join(Tween t) => Add(lastStart, t);
        internal Sequence AppendCallback(TweenCallback c)
        {
            if (Accepts) callbacks.Add(new KeyValuePair<float, TweenCallback>(end, c));
            return this;
        }
        internal override void Begin() { }
        internal override void Apply(float t)
        {
            float inner = t * end;
            foreach (var item in items) if (inner >= item.Key) item.Value.Goto(inner - item.Key);
            foreach (var cb in callbacks.ToList()) if (inner >= cb.Key) { callbacks.Remove(cb); Call(cb.Value); }
        }
    }

    static class Eases
    {
        internal static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - Mathf.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - Mathf.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) / 2;
                case Ease.OutQuart: return 1 - Mathf.Pow(1 - t, 4);
                case Ease.OutExpo: return t == 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
                case Ease.InOutExpo: return t == 0 ? 0 : t == 1 ? 1 : t < 0.5f ? Mathf.Pow(2, 20 * t - 10) / 2 : (2 - Mathf.Pow(2, -20 * t + 10)) / 2;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        static DOTween() { UnityEngine.Engine.HostReset += () => active.Clear(); }

        internal static T Add<T>(T t) where T : Tween { active.Add(t); return t; }
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Add(new TweenerCore<int, int, NoOptions>(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * t)));
        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Add(new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Add(new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, Vector3.LerpUnclamped));
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Add(new TweenerCore<Color, Color, ColorOptions>(getter, setter, endValue, duration, Color.Lerp));
        internal static TweenerCore<Quaternion, Quaternion, QuaternionOptions> To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration) =>
            Add(new TweenerCore<Quaternion, Quaternion, QuaternionOptions>(getter, setter, endValue, duration, Quaternion.Slerp));
        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object targetOrId, bool complete = false)
        {
            var hit = active.Where(t => Equals(t.id, targetOrId) || (t.target != null && ReferenceEquals(t.target, targetOrId))).ToList();
            foreach (var t in hit) t.Kill(complete);
            return hit.Count;
        }

        /// エンジンが毎フレーム進める
        internal static void Update(float dt)
        {
            foreach (var t in active.ToList())
            {
                if (t.killed || t.TargetGone) { active.Remove(t); continue; }
                if (t.Goto(t.position + dt) || t.killed) active.Remove(t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            if (t.owner != null) t.owner.duration = Math.Max(t.owner.duration, t.Length);
            return t;
        }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) => s.Append(t);
        public static Sequence Join(this Sequence s, Tween t) => s.Join(t);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.AppendCallback(callback);
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete && !t.finished) t.Goto(t.Length);
            t.killed = true;
        }
    }

    public static class ShortcutExtensions
    {
        static T On<T>(T tween, object target) where T : Tween { tween.target = target; return tween; }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform t, Vector3 end, float duration) =>
            On(DOTween.To(() => t.localScale, v => t.localScale = v, end, duration), t);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform t, float end, float duration) => DOScale(t, Vector3.one * end, duration);
        public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform t, float end, float duration) =>
            On(DOTween.To(() => t.localScale.x, v => t.localScale = new Vector3(v, t.localScale.y, t.localScale.z), end, duration), t);
        public static TweenerCore<float, float, FloatOptions> DOScaleZ(this Transform t, float end, float duration) =>
            On(DOTween.To(() => t.localScale.z, v => t.localScale = new Vector3(t.localScale.x, t.localScale.y, v), end, duration), t);
        /// <summary>
        /// The snapping argument is ignored here; in DOTween, true rounds the tweened values to
        /// whole numbers. The same holds for DOLocalMove and DOLocalMoveZ.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform t, Vector3 end, float duration, bool snapping = false) =>
            On(DOTween.To(() => t.position, v => t.position = v, end, duration), t);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform t, Vector3 end, float duration, bool snapping = false) =>
            On(DOTween.To(() => t.localPosition, v => t.localPosition = v, end, duration), t);
        public static TweenerCore<float, float, FloatOptions> DOLocalMoveZ(this Transform t, float end, float duration, bool snapping = false) =>
            On(DOTween.To(() => t.localPosition.z, v => t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, v), end, duration), t);
        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(t, end, duration, mode, false);
        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(t, end, duration, mode, true);
        static Tweener Rotate(Transform t, Vector3 end, float duration, RotateMode mode, bool local)
        {
            if (mode == RotateMode.Fast)
                return local ? DOLocalRotateQuaternion(t, Quaternion.Euler(end), duration) : DORotateQuaternion(t, Quaternion.Euler(end), duration);
            // FastBeyond360: 角度をそのまま進め、何周でも回る
            return On(DOTween.To(() => local ? t.localEulerAngles : t.eulerAngles, v => { if (local) t.localEulerAngles = v; else t.eulerAngles = v; }, end, duration), t);
        }
        public static Tweener DORotateQuaternion(this Transform t, Quaternion end, float duration) =>
            On(DOTween.To(() => t.rotation, v => t.rotation = v, end, duration), t);
        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion end, float duration) =>
            On(DOTween.To(() => t.localRotation, v => t.localRotation = v, end, duration), t);
        /// <summary>
        /// Here each hop is an |sin| arc of height jumpPower laid over a straight line, and
        /// snapping is ignored. DOTween instead moves X and Z linearly and builds the hops from
        /// yoyo-looped OutQuad moves on Y.
        /// </summary>
        public static Sequence DOJump(this Transform t, Vector3 end, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            float p = 0;
            var move = DOTween.To(() => p, v =>
            {
                p = v;
                var flat = Vector3.LerpUnclamped(start, end, v);
                flat.y += jumpPower * Mathf.Abs(Mathf.Sin(numJumps * Mathf.PI * v));
                t.position = flat;
            }, 1f, duration).SetEase(Ease.Linear).OnStart(() => start = t.position);
            return On(DOTween.Sequence().Append(move), t);
        }
        /// <summary>
        /// The elasticity argument is ignored here, and the shake is a sine that fades linearly to
        /// zero. In DOTween, elasticity controls how far the punch swings back past the start.
        /// </summary>
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Vector3 start = Vector3.zero;
            return On(DOTween.To(() => 0f, v => t.localScale = start + punch * Mathf.Sin(v * vibrato * Mathf.PI) * (1 - v), 1f, duration)
                .SetEase(Ease.Linear).OnStart(() => start = t.localScale).OnComplete(() => t.localScale = start), t);
        }
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material m, Color end, float duration) =>
            On(DOTween.To(() => m.color, v => m.color = v, end, duration), m);
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
