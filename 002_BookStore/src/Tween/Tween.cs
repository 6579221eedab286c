// The project's tween library: time-based value, move, scale and rotate animations with tags and
// targets, run every frame by a hidden runner object. Callers write Tween.Value(...),
// Tween.Delay(...), Tween.Move/Scale/Rotate(target, ...), Tween.Stop(...), and name the tween
// types as Tween.Base, Tween.TweenFloat, Tween.TweenVector3, Tween.TweenScale, Tween.Ease,
// Tween.EaseType (and TweenRotate), so Tween is a global class with those types nested in it.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Tween
{
    static readonly List<Base> running = new List<Base>();
    static Runner runner;

    /// <summary>Tweens a float, 0 to 1 unless From/To say otherwise.</summary>
    public static TweenFloat Value(float tweenTime, float delay = 0f)
    {
        return new TweenFloat(tweenTime, delay);
    }

    /// <summary>Calls action once after seconds; it is the tween's completion.</summary>
    public static Base Delay(float seconds, Action action)
    {
        return new Base(seconds, 0f).OnComplete(action);
    }

    /// <summary>Moves the transform of target (a GameObject or Component), local by default.</summary>
    public static TweenVector3 Move(object target, float tweenTime, float delay = 0f)
    {
        return new TweenVector3(target, tweenTime, delay);
    }

    public static TweenScale Scale(object target, float tweenTime, float delay = 0f)
    {
        return new TweenScale(target, tweenTime, delay);
    }

    public static TweenRotate Rotate(object target, float tweenTime, float delay = 0f)
    {
        return new TweenRotate(target, tweenTime, delay);
    }

    /// <summary>Stops the running tweens of target; their OnFinal runs, OnComplete does not.</summary>
    public static void Stop(object target)
    {
        foreach (Base t in Find(target, null)) t.Stop();
    }

    /// <summary>Stops the running tweens that carry tag, whatever their target.</summary>
    public static void Stop(string tag)
    {
        foreach (Base t in running.ToArray())
            if (t.HasTag(tag)) t.Stop();
    }

    public static void Stop(object target, string tag)
    {
        foreach (Base t in Find(target, tag)) t.Stop();
    }

    /// <summary>Holds the running tweens that carry tag (a paused scene's "scene-&lt;id&gt;") where they are.</summary>
    public static void Pause(string tag)
    {
        foreach (Base t in running)
            if (t.HasTag(tag)) t.Pause();
    }

    public static void Unpause(string tag)
    {
        foreach (Base t in running)
            if (t.HasTag(tag)) t.Unpause();
    }

    /// <summary>Jumps the matching tweens to their end and completes them.</summary>
    public static void Finish(object target, string tag)
    {
        foreach (Base t in Find(target, tag)) t.Finish();
    }

    public static bool IsRunning(object target, string tag)
    {
        return Find(target, tag).Count > 0;
    }

    public static void Iterate(object target, Action<Base> action)
    {
        foreach (Base t in Find(target, null)) action(t);
    }

    static List<Base> Find(object target, string tag)
    {
        return running.FindAll(t => t.target == target && (tag == null || t.HasTag(tag)));
    }

    internal static void Add(Base t)
    {
        if (runner == null)
        {
            // No runner yet, or the engine was reset: tweens of a destroyed runner are dropped.
            running.Clear();
            var go = new GameObject("Tween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Runner>();
        }
        running.Add(t);
    }

    internal static void Remove(Base t)
    {
        running.Remove(t);
    }

    /// <summary>Advances every running tween by the frame's game time, or real time for RealTime ones.</summary>
    class Runner : MonoBehaviour
    {
        void Update()
        {
            foreach (Base t in running.ToArray())
                if (t.IsActive) t.Step(t.realTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    /// <summary>Ease names accepted by Ease(EaseType); TransformAction parses them from book data.</summary>
    public enum EaseType
    {
        easeLinear, OutBack,
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
        easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
        easeInBounce, easeOutBounce, easeInOutBounce, easeInCirc, easeOutCirc, easeInOutCirc,
        easeInExpo, easeOutExpo, easeInOutExpo, easeInSine, easeOutSine, easeInOutSine
    }

    /// <summary>
    /// A tween's timing: an optional delay, then legs of tweenTime each. PingPong adds a leg back
    /// to the start; Loop repeats forever. A Delay is a bare Base.
    /// </summary>
    public class Base
    {
        public bool loop;
        public bool pingpong;
        internal object target;
        internal bool realTime;
        readonly List<string> tags = new List<string>();
        float duration, delay, wait, elapsed;
        bool active, paused, begun, reversed;
        Func<float, float> ease = Tween.Ease.linear;
        Action onComplete, onFinal, onRepeat, onReverse, onStart;

        internal Base(float duration, float delay)
        {
            this.duration = duration;
            this.delay = delay;
        }

        internal bool IsActive { get { return active; } }

        internal bool HasTag(string tag)
        {
            return tags.Contains(tag);
        }

        public Base Start()
        {
            if (active) return this;
            active = true;
            begun = reversed = false;
            elapsed = 0f;
            wait = delay;
            Add(this);
            // A tween of no length and no delay jumps to its end at once.
            if (duration <= 0f && delay <= 0f && !loop && !pingpong) Step(0f);
            return this;
        }

        /// <summary>Ends the tween where it is; OnFinal runs.</summary>
        public void Stop()
        {
            if (active) End(false);
        }

        /// <summary>Jumps to the end value and completes: OnFinal, then OnComplete.</summary>
        public void Finish()
        {
            if (!active) return;
            if (!begun) Begin();
            Apply(pingpong ? 0f : 1f);
            End(true);
        }

        public void Pause() { paused = true; }
        public void Unpause() { paused = false; }

        public Base Target(object target) { this.target = target; return this; }
        public Base Tags(params string[] tags) { this.tags.AddRange(tags); return this; }
        public Base Loop { get { loop = true; return this; } }
        public Base PingPong { get { pingpong = true; return this; } }
        public Base RealTime { get { realTime = true; return this; } }
        public Base SetLoop(bool loop) { this.loop = loop; return this; }
        public Base SetPingPong(bool pingpong) { this.pingpong = pingpong; return this; }
        public Base Time(float tweenTime) { duration = tweenTime; return this; }
        public Base Ease(Func<float, float> ease) { this.ease = ease; return this; }

        public Base Ease(EaseType type)
        {
            string name = type.ToString();
            name = name == "easeLinear" ? "linear" : name.StartsWith("ease") ? name : "ease" + name;
            return Ease((Func<float, float>)Delegate.CreateDelegate(typeof(Func<float, float>), typeof(Tween.Ease).GetMethod(name)));
        }

        public Base OnComplete(Action action) { onComplete += action; return this; }
        /// <summary>Runs whenever the tween ends, completed or stopped, before OnComplete.</summary>
        public Base OnFinal(Action action) { onFinal += action; return this; }
        public Base OnRepeat(Action action) { onRepeat += action; return this; }
        public Base OnReverse(Action action) { onReverse += action; return this; }
        public Base OnStart(Action action) { onStart += action; return this; }

        /// <summary>Called once the delay has passed, to read start values.</summary>
        protected virtual void Begin() { }

        /// <summary>Applies progress k (eased, 0 = from, 1 = to).</summary>
        protected virtual void Apply(float k) { }

        /// <summary>True once the target (or the animated transform) is a destroyed Object.</summary>
        protected virtual bool Dead()
        {
            var o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        internal void Step(float dt)
        {
            if (paused) return;
            if (Dead())
            {
                // The target is gone: dropped without callbacks, which would reach destroyed objects.
                active = false;
                Remove(this);
                return;
            }
            if (wait > 0f)
            {
                wait -= dt;
                if (wait > 0f) return;
                dt = -wait;
            }
            if (!begun)
            {
                begun = true;
                Begin();
                if (onStart != null) onStart();
                if (!active) return;
            }
            elapsed += dt;
            while (elapsed >= duration)
            {
                if (pingpong && !reversed)
                {
                    reversed = true;
                    elapsed -= duration;
                    if (onReverse != null) onReverse();
                }
                else if (loop)
                {
                    reversed = false;
                    elapsed -= duration;
                    if (onRepeat != null) onRepeat();
                }
                else
                {
                    Apply(pingpong ? 0f : 1f);
                    End(true);
                    return;
                }
                if (!active) return;
                if (duration <= 0f)
                {
                    elapsed = 0f;
                    break;
                }
            }
            float k = duration > 0f ? elapsed / duration : 1f;
            Apply(ease(reversed ? 1f - k : k));
        }

        void End(bool complete)
        {
            active = false;
            Remove(this);
            if (onFinal != null) onFinal();
            if (complete && onComplete != null) onComplete();
        }
    }
}
