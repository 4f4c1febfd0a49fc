// Stand-in for the DOTween tweening library (DG.Tweening): tweens and sequences that play by
// themselves from the next frame, against game time, and leave their target at the end value.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, OutQuad, InExpo, OutExpo, OutCirc, OutQuint, OutBack, OutBounce }
    public enum LoopType { Restart }
    public enum RotateMode { Fast }

    public static class DOTween
    {
        static readonly List<Tween> playing = new List<Tween>();

        public static Sequence Sequence() { return Play(new Sequence()); }

        internal static T Play<T>(T tween) where T : Tween
        {
            tween.createdFrame = Engine.frame;
            playing.Add(tween);
            return tween;
        }

        internal static void Nest(Tween tween) { playing.Remove(tween); }
        internal static void KillAll() { playing.Clear(); }
        internal static bool Playing() { return playing.Any(t => !t.killed && !t.complete && t.loops != -1); }

        internal static void Update(float dt)
        {
            foreach (var t in playing.ToList())
                if (!t.killed && !t.complete && t.createdFrame < Engine.frame) Engine.Guard(() => t.Advance(dt));
            playing.RemoveAll(t => t.killed || t.complete);
        }
    }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1, completedLoops, createdFrame;
        internal bool killed, complete, started, isRelative;
        internal Ease ease = Ease.OutQuad;

        internal virtual void Startup() { }
        internal abstract void Goto(float position);
        internal abstract void Rewind();

        internal void StartOnce()
        {
            if (started) return;
            started = true;
            Startup();
        }

        internal void Advance(float dt)
        {
            StartOnce();
            elapsed += dt;
            while (elapsed >= duration)
            {
                Goto(duration);
                completedLoops++;
                if (duration <= 0 || loops != -1 && completedLoops >= loops)
                {
                    complete = true;
                    return;
                }
                elapsed -= duration;
                Rewind();
            }
            Goto(elapsed);
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InExpo: return t <= 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.OutQuint: return 1 - (float)Math.Pow(1 - t, 5);
                case Ease.OutBack: return 1 + 2.70158f * (float)Math.Pow(t - 1, 3) + 1.70158f * (float)Math.Pow(t - 1, 2);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + .75f;
                    if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + .9375f;
                    return 7.5625f * (t -= 2.625f / 2.75f) * t + .984375f;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public sealed class Tweener : Tween
    {
        // Given whether the tween is relative, reads the start value and returns the setter for a
        // fraction of the way to the end.
        readonly Func<bool, Action<float>> setup;
        Action<float> apply;

        internal Tweener(float duration, Func<bool, Action<float>> setup, Ease ease = Ease.OutQuad)
        {
            this.duration = duration;
            this.setup = setup;
            this.ease = ease;
        }

        internal override void Startup() { apply = setup(isRelative); }
        internal override void Goto(float position) { apply(duration <= 0 ? 1 : Evaluate(ease, Math.Min(1, position / duration))); }
        internal override void Rewind() { apply(0); }

        internal static Tweener Float(DOGetter<float> get, Action<float> set, float end, float duration)
        {
            return DOTween.Play(new Tweener(duration, relative =>
            {
                float from = get(), to = relative ? from + end : end;
                return p => set(from + (to - from) * p);
            }));
        }

        internal static Tweener Vector(DOGetter<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return DOTween.Play(new Tweener(duration, relative =>
            {
                Vector3 from = get(), to = relative ? from + end : end;
                return p => set(Vector3.Lerp(from, to, p));
            }));
        }

        // Moves around the start value by offset(p) and comes back to it at the end.
        internal static Tweener Vibrate(DOGetter<Vector3> get, Action<Vector3> set, float duration, Func<float, Vector3> offset)
        {
            return DOTween.Play(new Tweener(duration, _ =>
            {
                Vector3 from = get();
                return p => set(p >= 1 ? from : from + offset(p));
            }, Ease.Linear));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Entry> entries = new List<Entry>();
        float lastInsert;

        internal Sequence() { ease = Ease.Linear; }

        internal void Insert(float at, Tween tween)
        {
            DOTween.Nest(tween);
            entries.Add(new Entry { at = at, tween = tween });
            duration = Math.Max(duration, at + tween.duration * Math.Max(1, tween.loops));
        }

        internal void AddCallback(TweenCallback callback) { entries.Add(new Entry { at = duration, callback = callback }); }
        internal void AddInterval(float interval) { duration += interval; }

        internal float AppendPosition()
        {
            lastInsert = duration;
            return duration;
        }

        internal float JoinPosition() { return lastInsert; }

        /// <summary>
        /// The sequence's own ease is never applied: children are placed at the raw position, so
        /// SetEase on a Sequence has no effect here, unlike DOTween, where it eases the whole
        /// timeline.
        /// </summary>
        internal override void Goto(float position)
        {
            foreach (var e in entries.Where(e => e.at <= position))
            {
                if (e.callback != null)
                {
                    if (!e.fired)
                    {
                        e.fired = true;
                        e.callback();
                    }
                    continue;
                }
                var t = e.tween;
                if (t.complete) continue;
                t.StartOnce();
                float local = Math.Min(position - e.at, t.duration);
                t.Goto(local);
                if (local >= t.duration) t.complete = true;
            }
        }

        internal override void Rewind()
        {
            foreach (var e in Enumerable.Reverse(entries))
            {
                e.fired = false;
                if (e.tween == null || !e.tween.started) continue;
                e.tween.Rewind();
                e.tween.complete = false;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.AppendPosition(), t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Insert(s.JoinPosition(), t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(callback);
            return s;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.isRelative = isRelative;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Returns the tween unchanged; in DOTween, Play starts or resumes a paused tween, but here
        /// a tween always runs from the frame after it is created.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween { return t; }
        /// <summary>
        /// Only sets a flag, so the tween stays where it is and is dropped at the next update;
        /// DOTween's Kill also takes a complete argument, which this stub lacks.
        /// </summary>
        public static void Kill(this Tween t) { t.killed = true; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic g, float end, float duration)
        {
            return Tweener.Float(() => g.color.a, a => g.color = new Color(g.color.r, g.color.g, g.color.b, a), end, duration);
        }

        public static Tweener DOFade(this CanvasGroup g, float end, float duration)
        {
            return Tweener.Float(() => g.alpha, a => g.alpha = a, end, duration);
        }

        public static Tweener DOFade(this AudioSource s, float end, float duration)
        {
            return Tweener.Float(() => s.volume, v => s.volume = v, end, duration);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration)
        {
            return Tweener.Vector(() => t.localPosition, v => t.localPosition = v, end, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 end, float duration)
        {
            return Tweener.Vector(() => t.anchoredPosition, v => t.anchoredPosition = v, end, duration);
        }

        public static Tweener DOLocalMoveX(this Transform t, float end, float duration)
        {
            return Tweener.Float(() => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), end, duration);
        }

        public static Tweener DOLocalMoveY(this Transform t, float end, float duration)
        {
            return Tweener.Float(() => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), end, duration);
        }

        public static Tweener DOScale(this Transform t, Vector3 end, float duration)
        {
            return Tweener.Vector(() => t.localScale, v => t.localScale = v, end, duration);
        }

        public static Tweener DOScale(this Transform t, float end, float duration) { return t.DOScale(new Vector3(end, end, end), duration); }

        public static Tweener DOScaleX(this Transform t, float end, float duration)
        {
            return Tweener.Float(() => t.localScale.x, x => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z), end, duration);
        }

        public static Tweener DOScaleY(this Transform t, float end, float duration)
        {
            return Tweener.Float(() => t.localScale.y, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), end, duration);
        }

        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Tweener.Vector(() => t.rotation.eulerAngles, v => t.rotation = new Quaternion { eulerAngles = v }, end, duration);
        }

        /// <summary>
        /// Drives Transform.rotation through DORotate, whereas DOTween's DOLocalRotate tweens
        /// localRotation.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float duration) { return t.DORotate(end, duration); }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            // randomness and snapping are ignored: the offset follows a fixed sine and cosine path
            // instead of DOTween's random shake direction.
            return Tweener.Vibrate(() => t.localPosition, v => t.localPosition = v, duration, p =>
            {
                float amount = strength * (fadeOut ? 1 - p : 1), turn = p * vibrato * 2 * (float)Math.PI;
                return new Vector3((float)Math.Sin(turn), (float)Math.Cos(turn * 1.3f), 0) * amount;
            });
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            // elasticity is ignored; the punch is a fixed sine decaying to zero, whereas in
            // DOTween elasticity changes how far the value swings back.
            return Tweener.Vibrate(() => t.localScale, v => t.localScale = v, duration, p =>
                punch * ((1 - p) * (float)Math.Sin(p * vibrato * Math.PI)));
        }
    }
}
