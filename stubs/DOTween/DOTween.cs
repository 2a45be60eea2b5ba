// Stand-in for DOTween (DG.Tweening), a Unity plug-in absent here: tweens, sequences, eases, the ticker.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The values the game names, and the default OutQuad, in DOTween's order.
    public enum Ease {
        /// <summary>
        /// Only these values exist, so their integer values differ from DOTween's enum, which
        /// begins with Unset and has many more members.
        /// </summary>
        Linear, InSine, InOutSine, OutQuad, InCubic, OutCubic, InExpo, InOutExpo, InCirc, InBounce, OutBounce
    }
    public enum RotateMode { Fast, FastBeyond360 }
    public enum PathType { Linear }
    public enum PathMode { Full3D }

    public abstract class Tween
    {
        public object target;
        internal float duration, delay, elapsedDelay, position;
        /// <summary>
        /// The default is fixed here. In DOTween it comes from DOTween.defaultEaseType, which
        /// starts as OutQuad.
        /// </summary>
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true, active = true, playing = true, started, playedOnce, complete, backwards;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal Sequence parent;
        internal const float Eps = 1e-4f;

        internal virtual void Startup() { }
        // Applies the move of the playhead from `from` to `to` (seconds); cb: fire start/sequence callbacks.
        internal abstract void Apply(float from, float to, bool cb);

        // Moves the playhead, as DOTween's DoGoto: startup, OnStart, apply, OnUpdate, OnComplete.
        internal void Goto(float to, bool cb) {
            if (!started) { started = true; Startup(); }
            if (!playedOnce && cb) {
                playedOnce = true;
                Call(onStart);
                if (!active) return;
            }
            bool wasComplete = complete;
            float from = position;
            position = to < Eps ? 0 : to > duration - Eps ? duration : to;  // Eps: float sums of frame times
            complete = position >= duration;
            Apply(from, position, cb);
            if (!active) return;
            Call(onUpdate);
            if (complete && !wasComplete) {
                playing = false;
                Call(onComplete);
            }
        }

        // As DOTween's safe mode: an exception in a callback is reported and the tween goes on.
        internal static void Call(TweenCallback c) {
            if (c == null) return;
            try { c(); } catch (Exception e) { Engine.Error(e); }
        }

        internal void DoComplete(bool withCallbacks) {
            if (!active || complete) return;
            Goto(duration, withCallbacks);
            if (!active || !complete) return;  // OnComplete may have restarted it
            playing = false;
            if (autoKill && parent == null) Kill();
        }

        internal void DoPlay() {
            if (active && !playing && (backwards ? position > 0 : !complete)) playing = true;
        }

        public void Kill(bool complete = false) {
            if (!active) return;
            if (complete) {
                DoComplete(false);
                if (!active) return;
            }
            active = false;
            playing = false;
            TweenManager.tweens.Remove(this);
            Killed();
        }
        internal virtual void Killed() { }

        public void Complete(bool withCallbacks = false) { DoComplete(withCallbacks); }

        // Back to the start (start values stay those captured at the first start) and play.
        public void Restart() {
            if (!active) return;
            backwards = false;
            elapsedDelay = 0;
            if (position > 0 || !started) Goto(0, false);
            if (!active) return;
            complete = false;
            playing = true;
        }

        public void PlayForward() { backwards = false; DoPlay(); }
        public void PlayBackwards() { backwards = true; DoPlay(); }
        /// <summary>
        /// includeLoops is ignored because this stub has no loops. DOTween multiplies the duration
        /// by the loop count when includeLoops is true.
        /// </summary>
        public float Duration(bool includeLoops = true) { return duration; }
        /// <summary>
        /// includeLoops is ignored here as well. With no loops, the result is always the position
        /// within the single cycle.
        /// </summary>
        public float ElapsedPercentage(bool includeLoops = true) {
            return duration > 0 ? position / duration : (complete ? 1 : 0);
        }
        public YieldInstruction WaitForCompletion() { return new TweenWait(this); }

        sealed class TweenWait : YieldInstruction
        {
            readonly Tween _t;
            internal TweenWait(Tween t) { _t = t; }
            internal override bool KeepWaiting { get { return _t.active && !_t.complete; } }
        }
    }

    // A value tween: startup captures the start value, apply sets the value for an eased 0..1 ratio
    // (or, with raw, for the playhead in seconds, for multi-segment tweens that ease per segment).
    public sealed class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply, raw;

        internal static Tweener Make(object target, float duration, Action startup, Action<float> apply) {
            var t = new Tweener { target = target, duration = duration, startup = startup, apply = apply };
            TweenManager.Add(t);
            return t;
        }

        internal override void Startup() { if (startup != null) startup(); }
        internal override void Apply(float from, float to, bool cb) {
            if (raw != null) raw(to);
            else apply(EaseCurve.Eval(ease, duration > 0 ? to / duration : 1));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback cb; public bool fired; }
        readonly List<Item> _items = new List<Item>();

        internal Sequence() { ease = Ease.Linear; }  // as in DOTween, sequences are linear unless SetEase

        void Add(Item it) {
            int i = _items.Count;
            while (i > 0 && _items[i - 1].at > it.at) i--;
            _items.Insert(i, it);
            float end = it.at + (it.tween != null ? it.tween.duration : 0);
            if (end > duration) duration = end;
        }

        // The tween leaves the global ticker: the sequence drives it. Its delay becomes an offset.
        public Sequence Insert(float atPosition, Tween t) {
            TweenManager.tweens.Remove(t);
            t.parent = this;
            t.autoKill = false;
            t.playing = true;
            Add(new Item { at = atPosition + t.delay, tween = t });
            t.delay = t.elapsedDelay = 0;
            return this;
        }
        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) {
            Add(new Item { at = atPosition, cb = callback });
            return this;
        }
        internal override void Killed() { foreach (var it in _items) if (it.tween != null) it.tween.Kill(); }

        internal override void Apply(float from, float to, bool cb) {
            if (ease != Ease.Linear && duration > 0) {
                from = duration * EaseCurve.Eval(ease, from / duration);
                to = duration * EaseCurve.Eval(ease, to / duration);
            }
            var items = _items.ToArray();
            if (to >= from) {
                foreach (var it in items) {
                    if (!active) return;
                    if (it.cb != null) {
                        if (!it.fired && it.at <= to) { it.fired = true; if (cb) Call(it.cb); }
                        continue;
                    }
                    Tween t = it.tween;
                    if (!t.active || it.at > to || it.at + t.duration < from) continue;
                    if (TweenManager.Dead(t.target)) { t.active = false; continue; }  // skipped, the sequence goes on
                    t.Goto(to - it.at, cb);
                }
            } else {
                for (int i = items.Length - 1; i >= 0 && active; i--) {
                    var it = items[i];
                    if (it.cb != null) { if (it.at > to) it.fired = false; continue; }
                    Tween t = it.tween;
                    if (!t.active || !t.started || it.at > from || it.at + t.duration < to) continue;
                    if (TweenManager.Dead(t.target)) { t.active = false; continue; }
                    t.Goto(to - it.at, cb);
                }
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() {
            var s = new DG.Tweening.Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            float s = 0;
            return Tweener.Make(null, duration, () => s = getter(), e => setter(s + (endValue - s) * e));
        }

        /// <summary>
        /// Only the target is compared. This stub has no tween ids, whereas DOTween's Complete also
        /// matches a tween's id.
        /// </summary>
        public static int Complete(object targetOrId, bool withCallbacks = false) {
            return TweenManager.ForTarget(targetOrId, t => t.DoComplete(withCallbacks));
        }

        // True for live top-level tweens on that target, paused or delayed ones included.
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) {
            // As in Complete, only the target is matched; DOTween would also match an id.
            foreach (var t in TweenManager.tweens)
                if (t.active && Equals(t.target, targetOrId) && (!alsoCheckIfIsPlaying || t.playing)) return true;
            return false;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween { t.DoPlay(); return t; }
    }

    // The global ticker: top-level tweens advance on Engine.LateTick (scaled frame time).
    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        internal static System.Random rnd = new System.Random(0);

        static TweenManager() {
            // DOTween's default update type advances tweens in Update. This stub ticks them on
            // Engine.LateTick instead and also drops them all on Engine.Resetting, which DOTween
            // has no counterpart for.
            Engine.LateTick += Tick;
            Engine.Resetting += () => {
                foreach (var t in tweens) { t.active = false; t.playing = false; }
                tweens.Clear();
                rnd = new System.Random(0);
            };
        }

        internal static void Add(Tween t) { tweens.Add(t); }

        internal static bool Dead(object target) {
            var o = target as UnityEngine.Object;
            return (object)o != null && o == null;
        }

        internal static int ForTarget(object target, Action<Tween> act) {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && Equals(t.target, target)) { act(t); n++; }
            return n;
        }

        static void Tick(float dt) {
            if (dt <= 0) return;
            foreach (var t in tweens.ToArray()) {  // callbacks may add or kill tweens
                if (!t.active || t.parent != null) continue;
                if (Dead(t.target)) { t.Kill(); continue; }
                if (!t.playing) continue;
                float step = dt;
                if (!t.backwards && t.elapsedDelay < t.delay) {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay - Tween.Eps) continue;
                    step = t.elapsedDelay - t.delay;
                }
                t.Goto(t.backwards ? t.position - step : t.position + step, true);
                if (!t.active) continue;
                if (t.backwards && t.position <= 0) t.playing = false;
                if (t.complete && !t.backwards && t.autoKill) t.Kill();
            }
        }
    }

    // Robert Penner's curves, as DOTween's EaseManager evaluates them.
    internal static class EaseCurve
    {
        const float PI = MathF.PI;

        internal static float Eval(Ease e, float t) {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            switch (e) {
                case Ease.OutQuad: return 1 - MathF.Pow(1 - t, 2);
                case Ease.InCubic: return MathF.Pow(t, 3);
                case Ease.OutCubic: return 1 - MathF.Pow(1 - t, 3);
                case Ease.InSine: return 1 - MathF.Cos(t * PI / 2);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(PI * t) - 1);
                case Ease.InExpo: return MathF.Pow(2, 10 * (t - 1));
                case Ease.InOutExpo:
                    return t < 0.5f ? 0.5f * MathF.Pow(2, 10 * (2 * t - 1)) : 0.5f * (2 - MathF.Pow(2, -10 * (2 * t - 1)));
                case Ease.InCirc: return 1 - MathF.Sqrt(1 - t * t);
                case Ease.InBounce: return 1 - OutBounce(1 - t);
                case Ease.OutBounce: return OutBounce(t);
                default: return t;  // Linear
            }
        }

        static float OutBounce(float t) {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }
}
