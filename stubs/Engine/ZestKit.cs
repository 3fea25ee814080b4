// Stand-in for the Prime31 ZestKit tween package: linear float and Vector3 tweens on tween targets,
// ticked by the frame loop (not the real package).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.ZestKit
{
    public interface ITweenable
    {
        void start();
        void stop(bool bringToCompletion = false, bool bringToCompletionImmediately = false);
    }

    public interface ITween<T> : ITweenable
    {
        ITween<T> setCompletionHandler(Action<ITween<T>> completionHandler);
    }

    public interface ITweenTarget<T>
    {
        void setTweenedValue(T value);
        T getTweenedValue();
        object getTargetObject();
    }

    public abstract class AbstractTweenTarget<U, T> : ITweenTarget<T>
    {
        protected U _target;

        public abstract void setTweenedValue(T value);
        public abstract T getTweenedValue();

        public virtual object getTargetObject()
        {
            return _target;
        }
    }

    /// <summary>What ZestKit ticks.</summary>
    internal interface ITicking
    {
        bool Tick(float dt);
        object TargetObject { get; }
        bool Running { get; }
        void Abort();
    }

    /// <summary>A linear tween from a start value to a value over a duration in seconds.</summary>
    public abstract class Tween<T> : ITween<T>, ITicking
    {
        readonly ITweenTarget<T> target;
        readonly T to;
        readonly float duration;
        T from;
        float elapsed;
        Action<ITween<T>> completionHandler;
        internal volatile bool running;

        protected Tween(ITweenTarget<T> target, T to, float duration)
        {
            this.target = target;
            this.to = to;
            this.duration = duration;
        }

        protected abstract T Lerp(T a, T b, float t);

        public ITween<T> setCompletionHandler(Action<ITween<T>> completionHandler)
        {
            this.completionHandler = completionHandler;
            return this;
        }

        /// <summary>Starts (or restarts) the tween from the target's value; it advances each frame.</summary>
        public void start()
        {
            from = target.getTweenedValue();
            elapsed = 0;
            running = true;
            ZestKit.instance.Add(this);
        }

        /// <summary>Stops; with bringToCompletion the end value is set and the completion handler runs.</summary>
        public void stop(bool bringToCompletion = false, bool bringToCompletionImmediately = false)
        {
            if (!running) return;
            running = false;
            ZestKit.instance.Remove(this);
            if (bringToCompletion)
            {
                target.setTweenedValue(to);
                completionHandler?.Invoke(this);
            }
        }

        object ITicking.TargetObject { get { return target.getTargetObject(); } }
        bool ITicking.Running { get { return running; } }
        void ITicking.Abort() { running = false; }

        /// <summary>Advances by dt; true when finished.</summary>
        bool ITicking.Tick(float dt)
        {
            if (!running) return true;
            elapsed += dt;
            float t = duration <= 0 ? 1f : Mathf.Clamp(elapsed / duration, 0f, 1f);
            target.setTweenedValue(t >= 1f ? to : Lerp(from, to, t));
            if (t < 1f) return false;
            running = false;
            completionHandler?.Invoke(this);
            return true;
        }
    }

    public class FloatTween : Tween<float>
    {
        public FloatTween(ITweenTarget<float> target, float to, float duration) : base(target, to, duration)
        {
        }

        protected override float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
    }

    public class Vector3Tween : Tween<Vector3>
    {
        public Vector3Tween(ITweenTarget<Vector3> target, Vector3 to, float duration) : base(target, to, duration)
        {
        }

        protected override Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    /// <summary>The running tweens; EngineHost.Frame ticks them with Time.deltaTime.</summary>
    public class ZestKit
    {
        /// <summary>When on, a tween whose target object was destroyed is dropped instead of ticked.</summary>
        public static bool enableBabysitter;

        public static ZestKit instance { get; } = new ZestKit();

        readonly List<ITicking> tweens = new List<ITicking>();

        internal void Add(ITicking tween)
        {
            lock (tweens)
                if (!tweens.Contains(tween)) tweens.Add(tween);
        }

        internal void Remove(ITicking tween)
        {
            lock (tweens) tweens.Remove(tween);
        }

        /// <summary>Stops every running tween whose target object equals t; with bringToCompletion each ends at its end value.</summary>
        public void stopAllTweensWithTarget(object t, bool bringToCompletion = false)
        {
            foreach (var tween in Snapshot())
                if (Equals(tween.TargetObject, t)) ((ITweenable)tween).stop(bringToCompletion);
        }

        internal void Tick(float dt)
        {
            foreach (var tween in Snapshot())
            {
                bool finished = false, drop = false;
                try
                {
                    if (enableBabysitter && tween.TargetObject is UnityEngine.Object o && !o)
                        drop = true;
                    else
                        finished = tween.Tick(dt);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    drop = true;
                }
                if (drop) tween.Abort();
                // A completion handler may have restarted the tween.
                if (drop || (finished && !tween.Running))
                    lock (tweens) tweens.Remove(tween);
            }
        }

        internal void Clear()
        {
            lock (tweens) tweens.Clear();
        }

        List<ITicking> Snapshot()
        {
            lock (tweens) return new List<ITicking>(tweens);
        }
    }
}
