// Stand-in for the Unity engine's MonoBehaviour: script messages found by name (Awake, OnEnable,
// Start, Update, OnGUI, OnDisable, OnDestroy, OnApplicationPause/Quit) and coroutines (not the real engine).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of the scripts. The engine calls their messages by name, private ones too.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        /// <summary>OnEnable has run and OnDisable has not run since.</summary>
        internal bool enabledState;
        internal bool started;

        internal override void ResetCloneState()
        {
            base.ResetCloneState();
            awoken = false;
            enabledState = false;
            started = false;
            destroyingComponent = false;
        }

        /// <summary>Runs Awake/OnEnable/OnDisable as the object's state now requires.</summary>
        internal void Refresh()
        {
            if (destroyed || owner == null) return;
            if (!awoken && !destroyingComponent && owner.activeInHierarchy)
            {
                awoken = true;
                Messages.Call(this, Messages.For(GetType()).Awake);
            }
            bool should = awoken && !destroyed && !destroyingComponent && enabledValue && owner.activeInHierarchy;
            if (should && !enabledState)
            {
                enabledState = true;
                Messages.Call(this, Messages.For(GetType()).OnEnable);
            }
            else if (!should && enabledState)
            {
                enabledState = false;
                Messages.Call(this, Messages.For(GetType()).OnDisable);
            }
        }

        /// <summary>Set while this component alone is being destroyed.</summary>
        internal bool destroyingComponent;

        /// <summary>Runs the routine now up to its first yield, then once per frame from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var co = new Coroutine(this, routine);
            EngineHost.AddCoroutine(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            EngineHost.StopCoroutines(this);
        }
    }

    /// <summary>Base of what a coroutine may yield.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine at the end of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A running coroutine; nested IEnumerators run as sub-coroutines.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, EndOfFrame, Other }

        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal volatile bool done;
        internal Wait wait;
        /// <summary>Frame number when the wait began (a next-frame wait resumes in a later frame).</summary>
        internal int waitFrame;
        internal Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Runs until the next yield that waits, or to the end.</summary>
        internal void Step()
        {
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFrame = Time.frameCount;
                waitFor = null;
                if (current is WaitForEndOfFrame) wait = Wait.EndOfFrame;
                else if (current is Coroutine c) { wait = Wait.Other; waitFor = c; }
                else wait = Wait.NextFrame;
                return;
            }
        }
    }

    /// <summary>The script messages of one type, looked up once by name (private ones too).</summary>
    internal sealed class Messages
    {
        static readonly ConcurrentDictionary<Type, Messages> cache = new ConcurrentDictionary<Type, Messages>();

        public MethodInfo Awake, OnEnable, Start, Update, OnGUI, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;

        public static Messages For(Type t)
        {
            return cache.GetOrAdd(t, Build);
        }

        static Messages Build(Type t)
        {
            return new Messages
            {
                Awake = Find(t, "Awake"),
                OnEnable = Find(t, "OnEnable"),
                Start = Find(t, "Start"),
                Update = Find(t, "Update"),
                OnGUI = Find(t, "OnGUI"),
                OnDisable = Find(t, "OnDisable"),
                OnDestroy = Find(t, "OnDestroy"),
                OnApplicationPause = Find(t, "OnApplicationPause", typeof(bool)),
                OnApplicationQuit = Find(t, "OnApplicationQuit"),
            };
        }

        static MethodInfo Find(Type t, string name, params Type[] args)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                    null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged, as the engine does, and does not escape.</summary>
        public static void Call(MonoBehaviour target, MethodInfo m, params object[] args)
        {
            if (m == null) return;
            try
            {
                object result = m.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
