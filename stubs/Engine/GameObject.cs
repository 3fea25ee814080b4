// Stand-in for the Unity engine's GameObject/Component/Transform model: hierarchy, activation and
// component look-ups (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named node of the scene: a Transform plus components, active or not.</summary>
    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        /// <summary>A registered prefab template: never part of the scene.</summary>
        internal bool isTemplate;
        /// <summary>Being torn down by a deferred Destroy or by Quit.</summary>
        internal bool destroying;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            transform = new Transform();
            transform.owner = this;
            components.Add(transform);
            if (register) EngineHost.Register(this);
        }

        public bool activeSelf { get { return activeSelfValue; } }

        /// <summary>True when this object and all its parents are active and it is in the scene.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                Transform t = transform;
                while (true)
                {
                    GameObject g = t.owner;
                    if (!g.activeSelfValue || g.destroying || g.destroyed) return false;
                    Transform p = t.parentTransform;
                    if (ReferenceEquals(p, null)) return !g.isTemplate;
                    t = p;
                }
            }
        }

        /// <summary>Activates or deactivates; OnEnable/OnDisable run where activeInHierarchy changes.</summary>
        public void SetActive(bool value)
        {
            if (destroyed) return;
            activeSelfValue = value;
            EngineHost.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds a component; on an active object its Awake and OnEnable run at once.</summary>
        public Component AddComponent(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type == typeof(Transform) || type.IsAbstract)
                throw new ArgumentException("Cannot add component of type " + type);
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            AttachComponent(c);
            if (c is MonoBehaviour mb) mb.Refresh();
            return c;
        }

        internal void AttachComponent(Component c)
        {
            lock (EngineHost.Sync) components.Add(c);
        }

        internal void DetachComponent(Component c)
        {
            lock (EngineHost.Sync) components.Remove(c);
        }

        internal List<Component> ComponentsSnapshot()
        {
            lock (EngineHost.Sync) return new List<Component>(components);
        }

        public T GetComponent<T>()
        {
            foreach (var c in ComponentsSnapshot())
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var c in ComponentsSnapshot())
                if (c is T t && !c.destroyed) result.Add(t);
            return result.ToArray();
        }

        /// <summary>Depth first, this object first; inactive objects only with includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var go in Subtree(includeInactive))
            {
                T t = go.GetComponent<T>();
                if (t != null) return t;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (var go in Subtree(includeInactive))
                result.AddRange(go.GetComponents<T>());
            return result.ToArray();
        }

        /// <summary>This object and its descendants, depth first, self first.</summary>
        internal List<GameObject> Subtree(bool includeInactive = true)
        {
            var result = new List<GameObject>();
            if (includeInactive || activeInHierarchy) Collect(this, includeInactive, result);
            return result;
        }

        static void Collect(GameObject go, bool includeInactive, List<GameObject> result)
        {
            result.Add(go);
            foreach (var child in go.transform.ChildrenSnapshot())
                if (includeInactive || child.gameObject.activeInHierarchy)
                    Collect(child.gameObject, includeInactive, result);
        }

        /// <summary>The first active object in the scene with this name, or null.</summary>
        public static GameObject Find(string name)
        {
            foreach (var go in EngineHost.ObjectsSnapshot())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner?.transform; } }

        internal override string GetName() { return owner != null ? owner.name : base.GetName(); }
        internal override void SetName(string value)
        {
            if (owner != null) owner.name = value; else base.SetName(value);
        }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }

        /// <summary>Called on a clone after Instantiate remapped its references.</summary>
        internal virtual void OnCloned()
        {
        }
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        /// <summary>Toggles OnEnable/OnDisable on an active object.</summary>
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                enabledValue = value;
                if (this is MonoBehaviour mb) mb.Refresh();
            }
        }
    }

    /// <summary>Position and place in the hierarchy. Positions are stored per transform (world space).</summary>
    public sealed class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 position { get; set; }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentTransform, null)) t = t.parentTransform;
                return t;
            }
        }

        public int childCount
        {
            get { lock (EngineHost.Sync) return children.Count; }
        }

        /// <summary>Moves under parent (null = scene root); the stored position is kept either way.</summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            SetParentNoRefresh(parent);
            EngineHost.RefreshTree(owner);
        }

        internal void SetParentNoRefresh(Transform parent)
        {
            lock (EngineHost.Sync)
            {
                if (!ReferenceEquals(parentTransform, null)) parentTransform.children.Remove(this);
                parentTransform = parent;
                if (!ReferenceEquals(parent, null)) parent.children.Add(this);
            }
        }

        internal List<Transform> ChildrenSnapshot()
        {
            lock (EngineHost.Sync) return new List<Transform>(children);
        }

        /// <summary>Enumerates the child transforms (a snapshot).</summary>
        public IEnumerator GetEnumerator()
        {
            return ChildrenSnapshot().GetEnumerator();
        }
    }
}
