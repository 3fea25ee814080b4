/*
 * Static entry point that forwards analytics calls to whichever AnalyticsTracker is assigned to
 * Tracker, so callers need no reference to a concrete tracker.
 */
using UnityEngine;
using System.Collections.Generic;

using Jalvevan.Util;

namespace Jalvevan.Analytics
{
    public class AnalyticsFactory
    {
        /// <summary>
        /// While this is null, addEvent and the tracker half of addDevMessage do nothing, so events
        /// raised earlier are dropped, not kept.
        /// </summary>
        public static AnalyticsTracker Tracker
        {
            get;
            set;
        }

        public static void addEvent(string evt)
        {
            if (Tracker != null)
            {
                Tracker.addEvent(evt);
            }
        }

        public static void addEvent(string evt, Dictionary<string, string> attributes)
        {
            if (Tracker != null)
            {
                Tracker.addEvent(evt, attributes);
            }
        }

        //this is used when you want add analytic events but only for debugging within the DevMetric namespace
        public static void addDevMessage(string message)
        {
            // The message goes to the Unity error log only in debug builds, but it reaches the
            // tracker in any build once a tracker is set.
            if (Debug.isDebugBuild)
            {
                Debug.LogError(message);
            }
            if (Tracker != null)
            {
                Tracker.logMessage(message);
            }
        }
    }

}
