// Stand-in for the Unity engine's Object base class: names, Destroy, Instantiate and the
// "destroyed objects compare equal to null" rule (not the real engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. Destroyed objects compare equal to null.</summary>
    public class Object
    {
        string objName = "";
        /// <summary>Set once the deferred destruction has happened (end of frame, Quit).</summary>
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return objName; }
        internal virtual void SetName(string value) { objName = value ?? ""; }

        /// <summary>True while the object exists (not null, not destroyed).</summary>
        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null), bNull = ReferenceEquals(b, null);
            if (aNull && bNull) return true;
            if (bNull) return !IsAlive(a);
            if (aNull) return !IsAlive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            if (other == null) return !IsAlive(this);
            return false;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsAlive(obj)) EngineHost.ScheduleDestroy(obj);
        }

        /// <summary>Clones an object; a GameObject or Component clones its whole hierarchy.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null);
        }

        /// <summary>Clones into parent; the clone keeps the original's position.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // In the engine this overload by default keeps the original's local position under the
            // new parent, so the clone's world position follows the parent.
            return (T)CloneObject(original, parent);
        }

        internal Object ShallowClone()
        {
            return (Object)MemberwiseClone();
        }

        /// <summary>Called on a fresh clone, before references are remapped.</summary>
        internal virtual void ResetCloneState()
        {
            destroyed = false;
        }

        static Object CloneObject(Object original, Transform parent)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = (original as GameObject) ?? (original as Component)?.gameObject;
            if (go == null)
            {
                Object copy = original.ShallowClone();
                copy.ResetCloneState();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneHierarchy(go, map, true);
            clone.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform))
                    Remap(c, map);
            foreach (var pair in map)
                if (pair.Value is Component c)
                    c.OnCloned();
            EngineHost.Register(clone);
            if (!ReferenceEquals(parent, null)) clone.transform.SetParentNoRefresh(parent);
            EngineHost.RefreshTree(clone);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, bool isRoot)
        {
            var dst = new GameObject(src.name, false);
            dst.tag = src.tag;
            dst.activeSelfValue = isRoot && src.isTemplate ? true : src.activeSelfValue;
            dst.transform.position = src.transform.position;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var comp in src.ComponentsSnapshot())
            {
                if (comp is Transform) continue;
                // MemberwiseClone copies every field, private non-serialized ones included,
                // whereas the engine copies only serialized fields and leaves the others at the
                // values a new instance gets.
                var copy = (Component)comp.ShallowClone();
                copy.ResetCloneState();
                copy.owner = dst;
                dst.AttachComponent(copy);
                map[comp] = copy;
            }
            foreach (var child in src.transform.ChildrenSnapshot())
            {
                var childClone = CloneHierarchy(child.gameObject, map, false);
                childClone.transform.SetParentNoRefresh(dst.transform);
            }
            return dst;
        }

        /// <summary>Points fields that reference objects inside the cloned hierarchy at their clones.</summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            // All instance reference fields are remapped here, not only serialized ones. Only
            // direct references, one-dimensional arrays and List<T> fields are handled, while the
            // engine also remaps references inside nested serializable classes.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType) continue;
                    object value = f.GetValue(c);
                    if (value == null) continue;
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                    }
                    else if (value is Array arr && !arr.GetType().GetElementType().IsValueType && arr.Rank == 1)
                    {
                        if (!AnyMapped(arr, map)) continue;
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType
                             && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (!AnyMapped(list, map)) continue;
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var e in list)
                            copy.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        static bool AnyMapped(IEnumerable items, Dictionary<Object, Object> map)
        {
            foreach (var e in items)
                if (e is Object o && map.ContainsKey(o)) return true;
            return false;
        }
    }

    /// <summary>Marks a private field as serialized (JsonUtility writes it).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
