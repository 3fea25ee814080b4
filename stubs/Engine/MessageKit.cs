// Stand-in for the Prime31 MessageKit package: observers keyed by int message ids, one table per
// message signature, run on the posting thread (not the real package).
using System;
using System.Collections.Generic;

namespace Prime31.MessageKit
{
    /// <summary>Observer lists per message id; posting runs a snapshot, so observers may add or remove.</summary>
    internal sealed class ObserverTable<TDelegate> where TDelegate : Delegate
    {
        readonly Dictionary<int, List<TDelegate>> table = new Dictionary<int, List<TDelegate>>();

        public ObserverTable()
        {
            MessageKitTables.Register(Clear);
        }

        public void Add(int messageType, TDelegate handler)
        {
            lock (table)
            {
                if (!table.TryGetValue(messageType, out var list)) table[messageType] = list = new List<TDelegate>();
                list.Add(handler);
            }
        }

        public void Remove(int messageType, TDelegate handler)
        {
            lock (table)
                if (table.TryGetValue(messageType, out var list)) list.Remove(handler);
        }

        public List<TDelegate> Snapshot(int messageType)
        {
            lock (table)
                return table.TryGetValue(messageType, out var list) ? new List<TDelegate>(list) : new List<TDelegate>();
        }

        void Clear()
        {
            lock (table) table.Clear();
        }
    }

    /// <summary>Every observer table, so that EngineHost.Reset can clear them all.</summary>
    internal static class MessageKitTables
    {
        static readonly List<Action> clears = new List<Action>();

        public static void Register(Action clear)
        {
            lock (clears) clears.Add(clear);
        }

        public static void ClearAll()
        {
            List<Action> all;
            lock (clears) all = new List<Action>(clears);
            foreach (var c in all) c();
        }
    }

    public static class MessageKit
    {
        static readonly ObserverTable<Action> observers = new ObserverTable<Action>();

        public static void addObserver(int messageType, Action handler) { observers.Add(messageType, handler); }
        public static void removeObserver(int messageType, Action handler) { observers.Remove(messageType, handler); }

        public static void post(int messageType)
        {
            foreach (var h in observers.Snapshot(messageType)) h();
        }
    }

    public static class MessageKit<T>
    {
        static readonly ObserverTable<Action<T>> observers = new ObserverTable<Action<T>>();

        public static void addObserver(int messageType, Action<T> handler) { observers.Add(messageType, handler); }
        public static void removeObserver(int messageType, Action<T> handler) { observers.Remove(messageType, handler); }

        public static void post(int messageType, T param)
        {
            foreach (var h in observers.Snapshot(messageType)) h(param);
        }
    }

    public static class MessageKit<T, U>
    {
        static readonly ObserverTable<Action<T, U>> observers = new ObserverTable<Action<T, U>>();

        public static void addObserver(int messageType, Action<T, U> handler) { observers.Add(messageType, handler); }

        public static void post(int messageType, T firstParam, U secondParam)
        {
            foreach (var h in observers.Snapshot(messageType)) h(firstParam, secondParam);
        }
    }
}
