// Stand-in for DOTween's shortcut extensions (DG.Tweening DOxxx methods on Unity components), a Unity plug-in absent here.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    // Every shortcut records its receiver as the target; start values are read when the tween starts.
    public static class ShortcutExtensions
    {
        static Vector3 L(Vector3 a, Vector3 b, float e) { return a + (b - a) * e; }
        static float L(float a, float b, float e) { return a + (b - a) * e; }

        static Tweener V3(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) {
            Vector3 s = Vector3.zero;
            return Tweener.Make(target, duration, () => s = get(), e => set(L(s, end, e)));
        }
        static Tweener F(object target, float duration, Func<float> get, Action<float> set, float end) {
            float s = 0;
            return Tweener.Make(target, duration, () => s = get(), e => set(L(s, end, e)));
        }

        /// <summary>
        /// snapping is ignored here, as in the X, Y and Z variants below, DOPunchPosition and
        /// DOSizeDelta, unlike DOTween, which rounds the tweened values to whole numbers when it is
        /// true.
        /// </summary>
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) {
            return V3(t, duration, () => t.localPosition, v => t.localPosition = v, endValue);
        }
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) {
            return F(t, duration, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue);
        }
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) {
            return F(t, duration, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue);
        }
        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false) {
            return F(t, duration, () => t.localPosition.z, z => { var p = t.localPosition; p.z = z; t.localPosition = p; }, endValue);
        }

        // Fast turns each Euler axis the short way; FastBeyond360 turns by the literal difference.
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            Vector3 s = Vector3.zero, c = Vector3.zero;
            return Tweener.Make(t, duration, () => {
                s = t.localRotation.eulerAngles;
                c = endValue - s;
                // Every mode other than Fast turns by the literal Euler difference here, unlike
                // DOTween's WorldAxisAdd and LocalAxisAdd, which add endValue to the current
                // rotation.
                if (mode == RotateMode.Fast) c = new Vector3(Shortest(c.x), Shortest(c.y), Shortest(c.z));
            }, e => t.localRotation = Quaternion.Euler(s + c * e));
        }
        static float Shortest(float d) {
            d %= 360;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) {
            return V3(t, duration, () => t.localScale, v => t.localScale = v, endValue);
        }
        public static Tweener DOScale(this Transform t, float endValue, float duration) {
            return DOScale(t, new Vector3(endValue, endValue, endValue), duration);
        }
        public static Tweener DOScaleY(this Transform t, float endValue, float duration) {
            return F(t, duration, () => t.localScale.y, y => { var v = t.localScale; v.y = y; t.localScale = v; }, endValue);
        }

        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) {
            return Segments(t, duration, Punch(punch, duration, vibrato, elasticity), () => t.localPosition, v => t.localPosition = v);
        }
        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) {
            return Segments(t, duration, Punch(punch, duration, vibrato, elasticity), () => t.localScale, v => t.localScale = v);
        }
        // Random turns of fading strength; it ends where it started.
        public static Tweener DOShakeRotation(this Transform t, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true) {
            int n = Steps(vibrato, duration);
            var offs = new Vector3[n];
            float mag = strength, decay = strength / n, ang = R(0, 360);
            for (int i = 0; i < n - 1; i++) {
                if (i > 0) ang = ang - 180 + R(-randomness, randomness);
                float a = R(-randomness, randomness) * MathF.PI / 180, r = ang * MathF.PI / 180;
                float x = mag * MathF.Cos(r);
                offs[i] = new Vector3(x * MathF.Cos(a), mag * MathF.Sin(r), -x * MathF.Sin(a));
                if (fadeOut) mag -= decay;
            }
            return Segments(t, duration, offs, () => t.localEulerAngles, v => t.localRotation = Quaternion.Euler(v));
        }
        static float R(float min, float max) { return min + (float)TweenManager.rnd.NextDouble() * (max - min); }

        static int Steps(int vibrato, float duration) { int n = (int)(vibrato * duration); return n < 2 ? 2 : n; }

        // DOTween's punch: alternating offsets of decaying strength, back to zero at the end.
        static Vector3[] Punch(Vector3 dir, float duration, int vibrato, float elasticity) {
            elasticity = elasticity > 1 ? 1 : elasticity < 0 ? 0 : elasticity;
            int n = Steps(vibrato, duration);
            float strength = dir.magnitude, decay = strength / n;
            var offs = new Vector3[n];
            for (int i = 0; i < n - 1; i++) {
                offs[i] = i == 0 ? dir : i % 2 != 0 ? -Clamp(dir, strength * elasticity) : Clamp(dir, strength);
                strength -= decay;
            }
            return offs;
        }
        static Vector3 Clamp(Vector3 v, float max) {
            float m = v.magnitude;
            return m > max && m > 0 ? v * (max / m) : v;
        }

        // Offsets from the start value, one segment each; segment i lasts in proportion to i+1 and is
        // eased on its own (as DOTween's Vector3Array tweens).
        static Tweener Segments(Transform t, float duration, Vector3[] offs, Func<Vector3> get, Action<Vector3> set) {
            int n = offs.Length;
            var durs = new float[n];
            float sum = 0;
            for (int i = 0; i < n; i++) sum += durs[i] = duration * (i + 1) / n;
            for (int i = 0; i < n; i++) durs[i] = sum > 0 ? durs[i] * duration / sum : 0;
            Vector3 s = Vector3.zero;
            Tweener tw = Tweener.Make(t, duration, () => s = get(), null);
            tw.raw = pos => {
                int i = 0;
                float acc = 0;
                while (i < n - 1 && pos > acc + durs[i]) acc += durs[i++];
                Vector3 a = i == 0 ? Vector3.zero : offs[i - 1];
                float r = durs[i] > 0 ? Math.Min(1, (pos - acc) / durs[i]) : 1;
                set(s + L(a, offs[i], EaseCurve.Eval(tw.ease, r)));
            };
            return tw;
        }

        // Straight lines from the current position through the points, eased over the path length.
        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear,
                PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null) {
            // pathType, pathMode, resolution and gizmoColor are ignored: a CatmullRom path still
            // runs in straight lines here, unlike DOTween, which curves through the points.
            Vector3[] pts = null;
            float[] cum = null;
            return Tweener.Make(t, duration, () => {
                pts = new Vector3[path.Length + 1];
                pts[0] = t.localPosition;
                Array.Copy(path, 0, pts, 1, path.Length);
                cum = new float[pts.Length];
                for (int i = 1; i < pts.Length; i++) cum[i] = cum[i - 1] + (pts[i] - pts[i - 1]).magnitude;
            }, e => {
                float d = e * cum[cum.Length - 1];
                int i = 1;
                while (i < pts.Length - 1 && cum[i] < d) i++;
                if (i >= pts.Length) { t.localPosition = pts[0]; return; }
                float len = cum[i] - cum[i - 1];
                t.localPosition = L(pts[i - 1], pts[i], len > 0 ? (d - cum[i - 1]) / len : 1);
            });
        }

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) {
            Vector2 s = Vector2.zero;
            return Tweener.Make(t, duration, () => s = t.sizeDelta, e => t.sizeDelta = s + (endValue - s) * e);
        }

        internal static Tweener GraphicColor(Graphic g, Color end, float duration, bool alphaOnly) {
            Color s = end;
            return Tweener.Make(g, duration, () => s = g.color, e => {
                Color c = g.color;
                if (!alphaOnly) { c.r = L(s.r, end.r, e); c.g = L(s.g, end.g, e); c.b = L(s.b, end.b, e); }
                c.a = L(s.a, end.a, e);
                g.color = c;
            });
        }
        public static Tweener DOColor(this Image target, Color endValue, float duration) {
            return GraphicColor(target, endValue, duration, false);
        }
        public static Tweener DOFade(this Text target, float endValue, float duration) {
            return GraphicColor(target, new Color(0, 0, 0, endValue), duration, true);
        }
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) {
            return F(target, duration, () => target.fillAmount, v => target.fillAmount = v, endValue);
        }

        // Look-ups by target (top-level tweens only, as in DOTween: nested ones belong to their sequence).
        public static int DOKill(this Component target, bool complete = false) { return TweenManager.ForTarget(target, t => t.Kill(complete)); }
        public static int DOComplete(this Component target, bool withCallbacks = false) { return DOTween.Complete(target, withCallbacks); }
        public static int DOPause(this Component target) { return TweenManager.ForTarget(target, t => t.playing = false); }
        public static int DOPlay(this Component target) { return TweenManager.ForTarget(target, t => t.DoPlay()); }
    }
}
