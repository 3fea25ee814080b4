// Stand-in-only host API for the engine stand-in (the real engine has no such class): the frame
// loop, prefab templates, simulated pointer/key input, pause, quit and a reset for tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>What a host program (or a test) calls to drive the engine stand-in.</summary>
    public static class EngineHost
    {
        /// <summary>Guards the object registry, hierarchies, component lists and coroutines.</summary>
        internal static readonly object Sync = new object();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static bool quitDone;

        /// <summary>
        /// One frame: Start for components not started yet, Update, coroutines, tweens, OnGUI, then
        /// the end of the frame (WaitForEndOfFrame resumes, pending Destroy done).
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();

            var behaviours = ActiveBehaviours();
            foreach (var mb in behaviours)
            {
                if (mb.enabledState && !mb.started && !mb.destroyed)
                {
                    mb.started = true;
                    Messages.Call(mb, Messages.For(mb.GetType()).Start);
                }
            }
            foreach (var mb in behaviours)
                if (mb.enabledState && mb.started && !mb.destroyed)
                    Messages.Call(mb, Messages.For(mb.GetType()).Update);

            RunCoroutines(false);
            Prime31.ZestKit.ZestKit.instance.Tick(Time.deltaTime);

            foreach (var mb in ActiveBehaviours())
                if (mb.enabledState && mb.started && !mb.destroyed)
                    Messages.Call(mb, Messages.For(mb.GetType()).OnGUI);

            RunCoroutines(true);
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>
        /// Runs frames until condition is true or timeoutSeconds of real time have passed, sleeping
        /// about 5 ms between frames; each frame's deltaTime is the real time since the last one
        /// (at most 0.1 s). Returns the condition's value.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var clock = Stopwatch.StartNew();
            TimeSpan last = clock.Elapsed;
            while (true)
            {
                if (condition()) return true;
                if (clock.Elapsed.TotalSeconds >= timeoutSeconds) return condition();
                Thread.Sleep(5);
                TimeSpan now = clock.Elapsed;
                float dt = (float)Math.Min(0.1, Math.Max(0.001, (now - last).TotalSeconds));
                last = now;
                Frame(dt);
            }
        }

        /// <summary>Runs n frames of the default length, without sleeping.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        /// <summary>
        /// Registers what Resources.Load&lt;GameObject&gt;(path) returns. The template becomes inactive
        /// and leaves the scene (build it under an inactive root so that its Awake never runs).
        /// </summary>
        public static void RegisterPrefab(string path, GameObject template)
        {
            template.isTemplate = true;
            template.activeSelfValue = false;
            RefreshTree(template);
            lock (Sync) prefabs[NormalizePath(path)] = template;
        }

        /// <summary>
        /// OnPointerClick on each active, enabled IPointerClickHandler of go; if go has none, on those
        /// of the nearest parent that has one (as the engine's event system does).
        /// </summary>
        public static void Click(GameObject go, Vector2 position = default)
        {
            var data = new PointerEventData { position = position, pressEventCamera = Camera.main };
            SendPointer<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        /// <summary>Moves the mouse to position and sends OnPointerEnter.</summary>
        public static void Hover(GameObject go, Vector2 position)
        {
            Input.mousePosition = position;
            var data = new PointerEventData { position = position, pressEventCamera = Camera.main };
            SendPointer<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
        }

        /// <summary>Sends OnPointerExit.</summary>
        public static void Leave(GameObject go)
        {
            var data = new PointerEventData { position = Input.mousePosition, pressEventCamera = Camera.main };
            SendPointer<IPointerExitHandler>(go, h => h.OnPointerExit(data));
        }

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.Press(key);
        }

        /// <summary>OnApplicationPause(paused) on every active, enabled script.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in ActiveBehaviours())
                if (mb.enabledState)
                    Messages.Call(mb, Messages.For(mb.GetType()).OnApplicationPause, paused);
        }

        /// <summary>OnApplicationQuit on active scripts, then OnDisable/OnDestroy on every live object. Once.</summary>
        public static void Quit()
        {
            if (quitDone) return;
            quitDone = true;
            foreach (var mb in ActiveBehaviours())
                if (mb.enabledState)
                    Messages.Call(mb, Messages.For(mb.GetType()).OnApplicationQuit);
            foreach (var go in ObjectsSnapshot())
                if (!go.destroyed && ReferenceEquals(go.transform.parentTransform, null))
                    DestroyNow(go);
        }

        /// <summary>
        /// For tests: drops every object (no callbacks), prefabs, coroutines, MessageKit observers,
        /// ZestKit tweens, input state and clipboard; time starts again; PlayerPrefs reloads from its file.
        /// </summary>
        public static void Reset()
        {
            List<GameObject> dropped;
            lock (Sync)
            {
                dropped = new List<GameObject>(objects);
                objects.Clear();
                coroutines.Clear();
                pendingDestroys.Clear();
                prefabs.Clear();
                quitDone = false;
            }
            foreach (var go in dropped)
            {
                go.destroyed = true;
                foreach (var c in go.ComponentsSnapshot()) c.destroyed = true;
            }
            Prime31.MessageKit.MessageKitTables.ClearAll();
            Prime31.ZestKit.ZestKit.instance.Clear();
            Input.ResetState();
            GUIUtility.ResetState();
            Cursor.visible = true;
            Time.ResetState();
            PlayerPrefs.Reload();
        }

        // ---- internals used by the other stand-in types ----

        internal static void Register(GameObject go)
        {
            lock (Sync) objects.Add(go);
        }

        internal static List<GameObject> ObjectsSnapshot()
        {
            lock (Sync) return new List<GameObject>(objects);
        }

        internal static GameObject GetPrefab(string path)
        {
            lock (Sync) return prefabs.TryGetValue(NormalizePath(path), out var go) ? go : null;
        }

        internal static string NormalizePath(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>Runs Awake/OnEnable/OnDisable where the tree's state now requires them.</summary>
        internal static void RefreshTree(GameObject root)
        {
            foreach (var go in root.Subtree(true))
                foreach (var c in go.ComponentsSnapshot())
                    if (c is MonoBehaviour mb) mb.Refresh();
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            var result = new List<MonoBehaviour>();
            foreach (var go in ObjectsSnapshot())
                if (go.activeInHierarchy)
                    foreach (var c in go.ComponentsSnapshot())
                        if (c is MonoBehaviour mb) result.Add(mb);
            return result;
        }

        static void SendPointer<T>(GameObject go, Action<T> send) where T : class
        {
            for (Transform t = go.transform; !ReferenceEquals(t, null); t = t.parentTransform)
            {
                var handlers = new List<T>();
                foreach (var c in t.gameObject.ComponentsSnapshot())
                {
                    if (!(c is T h)) continue;
                    bool usable = c is MonoBehaviour mb ? mb.enabledState : c.gameObject.activeInHierarchy;
                    if (usable) handlers.Add(h);
                }
                if (handlers.Count == 0) continue;
                foreach (var h in handlers)
                {
                    try { send(h); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return;
            }
        }

        internal static void AddCoroutine(Coroutine co)
        {
            lock (Sync) coroutines.Add(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            lock (Sync)
                foreach (var co in coroutines)
                    if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            List<Coroutine> snapshot;
            lock (Sync)
            {
                coroutines.RemoveAll(c => c.done || c.owner.destroyed);
                snapshot = new List<Coroutine>(coroutines);
            }
            foreach (var co in snapshot)
            {
                if (co.done || co.owner.destroyed) continue;
                if (co.owner.owner == null || !co.owner.owner.activeInHierarchy) continue; // paused
                bool due;
                if (endOfFrame) due = co.wait == Coroutine.Wait.EndOfFrame;
                else if (co.wait == Coroutine.Wait.NextFrame) due = co.waitFrame < Time.frameCount;
                else if (co.wait == Coroutine.Wait.Other) due = co.waitFor == null || co.waitFor.done;
                else due = false;
                if (due) co.Step();
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            lock (Sync) pendingDestroys.Add(obj);
        }

        static void ProcessDestroys()
        {
            List<Object> due;
            lock (Sync)
            {
                due = new List<Object>(pendingDestroys);
                pendingDestroys.Clear();
            }
            foreach (var obj in due) DestroyNow(obj);
        }

        /// <summary>OnDisable then OnDestroy (for awoken scripts), then the object is gone.</summary>
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = go.Subtree(true);
                foreach (var g in tree) g.destroying = true;
                foreach (var g in tree)
                    foreach (var c in g.ComponentsSnapshot())
                        if (c is MonoBehaviour mb) mb.Refresh();
                foreach (var g in tree)
                    foreach (var c in g.ComponentsSnapshot())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                            Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                go.transform.SetParentNoRefresh(null);
                lock (Sync)
                {
                    foreach (var g in tree)
                    {
                        objects.Remove(g);
                        g.destroyed = true;
                        foreach (var c in g.ComponentsSnapshot()) c.destroyed = true;
                    }
                }
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) return;
                if (comp is MonoBehaviour mb)
                {
                    mb.destroyingComponent = true;
                    mb.Refresh();
                    if (mb.awoken) Messages.Call(mb, Messages.For(mb.GetType()).OnDestroy);
                }
                comp.gameObject?.DetachComponent(comp);
                comp.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }
    }
}
