// Stand-in for the Google Analytics plug-in (GoogleAnalyticsV4 and its hit builders): hits are kept
// and printed on DispatchHits; nothing is sent (not the real plug-in).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>Custom dimensions (and metrics), in the order they were set.</summary>
public abstract class HitBuilder<T> where T : HitBuilder<T>
{
    readonly StringBuilder custom = new StringBuilder();

    public T SetCustomDimension(int index, string value)
    {
        return AppendCustom("cd", index, value);
    }

    protected T AppendCustom(string kind, int index, string value)
    {
        custom.Append(' ').Append(kind).Append(index).Append('=').Append(value);
        return (T)this;
    }

    protected string Custom { get { return custom.ToString(); } }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    string category, action, label;

    public EventHitBuilder SetEventCategory(string value) { category = value; return this; }
    public EventHitBuilder SetEventAction(string value) { action = value; return this; }
    public EventHitBuilder SetEventLabel(string value) { label = value; return this; }
    public EventHitBuilder SetCustomMetric(int index, string value) { return AppendCustom("cm", index, value); }

    /// <summary>e.g. "event category=Jalvevan action=Test Begin label= cd8=123 cm9=1".</summary>
    public override string ToString()
    {
        return "event category=" + category + " action=" + action + " label=" + label + Custom;
    }
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
    string screenName;

    public AppViewHitBuilder SetScreenName(string value) { screenName = value; return this; }

    /// <summary>e.g. "screen name=results cd18=".</summary>
    public override string ToString()
    {
        return "screen name=" + screenName + Custom;
    }
}

public class TimingHitBuilder
{
    string category, name;
    long interval;

    public TimingHitBuilder SetTimingCategory(string value) { category = value; return this; }
    public TimingHitBuilder SetTimingName(string value) { name = value; return this; }
    public TimingHitBuilder SetTimingInterval(long value) { interval = value; return this; }

    /// <summary>e.g. "timing category=config name=load interval=120".</summary>
    public override string ToString()
    {
        return "timing category=" + category + " name=" + name + " interval=" + interval;
    }
}

/// <summary>Keeps logged hits; DispatchHits prints them, one a line, and appends them to DispatchedHits.</summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    public string bundleVersion;
    /// <summary>Every hit dispatched so far.</summary>
    public List<string> DispatchedHits = new List<string>();
    readonly List<string> pending = new List<string>();

    public void StartSession() { }
    public void StopSession() { }

    public void LogEvent(EventHitBuilder builder) { Add(builder.ToString()); }
    public void LogScreen(AppViewHitBuilder builder) { Add(builder.ToString()); }
    public void LogTiming(TimingHitBuilder builder) { Add(builder.ToString()); }

    void Add(string hit)
    {
        lock (pending) pending.Add(hit);
    }

    public void DispatchHits()
    {
        List<string> hits;
        lock (pending)
        {
            hits = new List<string>(pending);
            pending.Clear();
        }
        foreach (var hit in hits)
        {
            Debug.Log("Analytics hit: " + hit);
            lock (DispatchedHits) DispatchedHits.Add(hit);
        }
    }
}
