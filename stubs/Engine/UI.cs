// Stand-in for the Unity engine's UI module (Image, Slider), its events (UnityEvent<T>,
// UnityAction<T>) and its assertions; values only, nothing is drawn (not the real engine).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A list of listeners, invoked in the order added.</summary>
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            lock (listeners) listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            List<UnityAction<T0>> snapshot;
            lock (listeners) snapshot = new List<UnityAction<T0>>(listeners);
            foreach (var l in snapshot) l(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A UI picture; only its object is used.</summary>
    public class Image : MonoBehaviour
    {
    }

    /// <summary>A value slider; setting a different value invokes onValueChanged.</summary>
    public class Slider : MonoBehaviour
    {
        float current;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get { return current; }
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Named by a using only; nothing calls it.</summary>
    public static class Assert
    {
    }
}
