/*
 * Collects analytics hits from any thread and sends them to Google Analytics from Unity's Update
 * loop. Each addEvent call first merges its attributes into one long-lived map. It then maps the
 * event name to a hit whose label, custom dimensions and metrics are read from that merged map,
 * with the two lookup tables supplying the dimension and metric indices. Hits wait in three queues
 * guarded by lockObject, and Update drains each non-empty queue and then calls DispatchHits. The
 * map is never cleared, so a key set by one event keeps its value for later events until it is
 * overwritten.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Jalvevan.Analytics
{
    public class AnalyticsTrackerGA : MonoBehaviour, AnalyticsTracker
    {
        /// <summary>
        /// Must be assigned, through the inspector or SetAnalytics, before any hit is queued,
        /// because Update calls it whenever a queue has items.
        /// </summary>
        public GoogleAnalyticsV4 googleAnalytics;
        private Queue<EventHitBuilder> eventQueue;
        private Queue<AppViewHitBuilder> viewQueue;
        Queue<TimingHitBuilder> timingQueue;
        /// <summary>
        /// Guards the three queues and the attributes map. C# locks are reentrant, so the nested
        /// locks taken when addEvent(evt) calls addEvent(evt, attrs), then addAttributes and
        /// addAttribute, do not deadlock.
        /// </summary>
        private object lockObject;
        /// <summary>
        /// Accumulates across all events. A later value replaces an earlier one for the same key,
        /// but no key is ever removed.
        /// </summary>
        private Dictionary<string,string> attributes;
        /// <summary>
        /// Maps an attribute name to the index passed to SetCustomDimension. A name missing from
        /// this table yields index 0 through safeVal.
        /// </summary>
        Dictionary<string,int> CUSTOM_DIMENSION_STRING = new Dictionary<string, int>()
        {
            {"carrierName", 5},
            {"carrierId", 6},
            {"resultId", 7},
            {"ispId", 8},
            {"ispName", 9},
            {"serverDistance", 10},
            {"serverId", 11},
            {"serverName", 12},
            {"connectionType", 15},
            {"serverLocation", 16},
            {"serverSelectMethod", 17},
            {"installDate", 18},
            {"sessionId", 21},
            {"resultSharedService", 28},
        };

        /// <summary>
        /// Maps an attribute name to the index passed to SetCustomMetric, looked up the same way as
        /// the dimension table.
        /// </summary>
        Dictionary<string,int> CUSTOM_METRIC_STRING = new Dictionary<string, int>()
        {
            {"resultDownload", 1},
            {"resultUpload", 2},
            {"resultPing", 3},
            {"testCompleteAndUploaded", 8},
            {"testBegun", 9},
            {"testFailures", 10},
            {"testCompleteNotUploaded", 12}
        };

        public void SetAnalytics(GoogleAnalyticsV4 googleAnalytics)
        {
            this.googleAnalytics = googleAnalytics;
        }
        
        public AnalyticsTrackerGA()
        {
            eventQueue = new Queue<EventHitBuilder>();
            viewQueue = new Queue<AppViewHitBuilder>();
            timingQueue = new Queue<TimingHitBuilder>();
            lockObject = new object();
            attributes = new Dictionary<string, string>();
        }

        public void addAttribute(string key, string value)
        {
            lock (lockObject)
            {
                attributes[key] = value;
            }
        }

        public void addAttributes(Dictionary<string, string> attrs)
        {
            lock (lockObject)
            {
                // Iterates a copy so the loop never enumerates a dictionary it is writing to. That
                // case arises when addEvent(evt) passes the attributes map itself.
                foreach (var item in new Dictionary<string, string>(attrs))
                {
                    addAttribute(item.Key, item.Value);
                }
            }
        }

        public void addEvent(string evt)
        {
            lock (lockObject)
            {
                // Sends the name with the attributes gathered so far; merging the map into itself
                // changes no values.
                addEvent(evt, attributes);
            }
        }

        public void addEvent(string evt, Dictionary<string, string> attrs)
        {   
            // Merging happens before the switch, so the hit reads both the new values and earlier
            // ones. For example, a serverSelectMethod value added by some earlier call still fills
            // that dimension on beginTest, whose recorder attributes do not include it.
            addAttributes(attrs);
            lock (lockObject)
            {
                // Both builders are created on every call, but at most one is queued; an unmatched
                // name leaves both unused.
                EventHitBuilder ehb = new EventHitBuilder();
                AppViewHitBuilder avhb = new AppViewHitBuilder();
                // Names not listed here, such as "failUploadTest",
                // still merge their attributes but queue no hit.
                switch(evt)
                {
                    case "tapAboutPageLink":
                        ehb.SetEventCategory("About Page")
                            .SetEventAction("Link Tap")
                            .SetEventLabel(safeVal<string>(attributes, "aboutPageLink"));
                        eventQueue.Enqueue(ehb);
                        break;
                    case "openScreen":
                        // A screen view, not an event hit, so it goes to viewQueue and is later
                        // sent with LogScreen.
                        avhb.SetScreenName(safeVal<string>(attributes, "screenName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "installDate"), safeVal<string>(attributes, "installDate"));
                            viewQueue.Enqueue(avhb);
                        break;                
                    case "tapTestShare":
                        // The label is fixed. The result id and speeds merged in by the recorder
                        // stay in the map but are not sent with this hit.
                        ehb.SetEventCategory("Sharing")
                            .SetEventAction("Share Tap")
                            .SetEventLabel("jalvevan");
                        eventQueue.Enqueue(ehb);
                        break;
                    case "findServerSuccess":
                        ehb.SetEventCategory("serverSearch")
                            .SetEventAction(evt)
                            .SetEventLabel(safeVal<string>(attributes, "serverId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispId"), safeVal<string>(attributes, "ispId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispName"), safeVal<string>(attributes, "ispName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverId"), safeVal<string>(attributes, "serverId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverName"), safeVal<string>(attributes, "serverName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverLocation"), safeVal<string>(attributes, "serverLocation"));
                        eventQueue.Enqueue(ehb);
                        break;
                    // A failure hit carries only category and action, with no label, dimensions or
                    // metrics.
                    case "findServerFailure":
                        ehb.SetEventCategory("serverSearch")
                            .SetEventAction(evt);
                        eventQueue.Enqueue(ehb);
                        break;
                    // beginTest, completeTest and failTest carry the same six dimensions. They
                    // differ in action and in which metric is set to 1, so each hit counts once
                    // toward its own metric.
                    case "beginTest":
                        ehb.SetEventCategory("Jalvevan")
                            .SetEventAction("Test Begin")
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispId"), safeVal<string>(attributes, "ispId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispName"), safeVal<string>(attributes, "ispName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverId"), safeVal<string>(attributes, "serverId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverName"), safeVal<string>(attributes, "serverName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverLocation"), safeVal<string>(attributes, "serverLocation"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverSelectMethod"), safeVal<string>(attributes, "serverSelectMethod"))
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "testBegun"), "1");
                        eventQueue.Enqueue(ehb);
                        break;
                    case "completeTest":
                        ehb.SetEventCategory("Jalvevan")
                            .SetEventAction("Test Complete - On Device")
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispId"), safeVal<string>(attributes, "ispId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispName"), safeVal<string>(attributes, "ispName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverId"), safeVal<string>(attributes, "serverId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverName"), safeVal<string>(attributes, "serverName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverLocation"), safeVal<string>(attributes, "serverLocation"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverSelectMethod"), safeVal<string>(attributes, "serverSelectMethod"))
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "testCompleteNotUploaded"), "1");
                        eventQueue.Enqueue(ehb);
                        break;  
                    case "uploadTest":
                        // Result values are passed as the strings held in the attributes map. They
                        // are empty when the recorder had no value, and null when the key was
                        // never added.
                        ehb.SetEventCategory("Jalvevan")
                            .SetEventAction("Test Complete - Uploaded")
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "resultDownload"), safeVal<string>(attributes, "resultDownload"))
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "resultUpload"), safeVal<string>(attributes, "resultUpload"))
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "resultPing"), safeVal<string>(attributes, "resultPing"))
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "testCompleteAndUploaded"), "1");
                        eventQueue.Enqueue(ehb);
                        break;
                    case "failTest":
                        // Label example: errorCode 3 and message timeout give "3 - null -
                        // timeout". A missing key formats as empty text.
                        ehb.SetEventCategory("Jalvevan")
                            .SetEventAction("Test Fail")
                            .SetEventLabel(string.Format("{0} - null - {1}", safeVal<string>(attributes, "errorCode"), safeVal<string>(attributes, "message")))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispId"), safeVal<string>(attributes, "ispId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "ispName"), safeVal<string>(attributes, "ispName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverId"), safeVal<string>(attributes, "serverId"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverName"), safeVal<string>(attributes, "serverName"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverLocation"), safeVal<string>(attributes, "serverLocation"))
                            .SetCustomDimension(safeVal<int>(CUSTOM_DIMENSION_STRING, "serverSelectMethod"), safeVal<string>(attributes, "serverSelectMethod"))
                            .SetCustomMetric(safeVal<int>(CUSTOM_METRIC_STRING, "testFailures"), "1");
                        eventQueue.Enqueue(ehb);
                        break;
                    // Four settings events share one hit shape: the event name itself is the
                    // action and the serverId attribute is the label.
                    case "selectServer":
                    case "selectServerAuto":
                    case "setPreferredServer":
                    case "unsetPreferredServer":
                        ehb.SetEventCategory("User Settings")
                            .SetEventAction(evt)
                            .SetEventLabel(safeVal<string>(attributes, "serverId"));
                        eventQueue.Enqueue(ehb);
                        break;
                    case "deleteResults":
                        // The label is the fixed text resultDetails. The deleted result's id and
                        // speeds merged into the map are not sent with this hit.
                        ehb.SetEventCategory("Result Deletion")
                            .SetEventAction(evt)
                            .SetEventLabel("resultDetails");
                        eventQueue.Enqueue(ehb);
                        break;
                }
            }
        }

        /// <summary>
        /// Timing hits bypass the attributes map and go straight to their own queue.
        /// </summary>
        public void addTiming(string category, string name, long timing)
        {
            lock (lockObject)
            {
                timingQueue.Enqueue(new TimingHitBuilder()
                                        .SetTimingCategory(category)
                                        .SetTimingName(name)
                                        .SetTimingInterval(timing));
            }
        }

        public string getAttributeValue(string key)
        {
            // Unlike safeVal, this throws KeyNotFoundException when the key has never been added.
            return attributes[key];
        }

        T safeVal<T>(Dictionary<string,T> dict,string key)
        {
            // TryGetValue sets t to default on a miss, so an absent key gives null for strings and
            // 0 for dimension and metric indices.
            T t = default(T);
            dict.TryGetValue(key, out t);
            return t;
        }

        public void logMessage(string message)
        {
            // The builder is built outside the lock because only the enqueue touches shared state.
            // The message becomes the action of a DevMetrics event.
            EventHitBuilder ehb = new EventHitBuilder();
            ehb.SetEventCategory("DevMetrics")
            .SetEventAction(message);
            lock (lockObject)
            {
                eventQueue.Enqueue(ehb);
            }
        }

        void Update()
        {
            // Count is checked before locking as a cheap test. The while loop rechecks under the
            // lock, so items added between the two are still drained.
            if (eventQueue.Count > 0)
            {
                lock (lockObject)
                {
                    while (eventQueue.Count > 0)
                    {
                        EventHitBuilder ehb = eventQueue.Dequeue();
                        // Null entries are skipped here; the view and timing loops pass every
                        // dequeued entry on.
                        if (null != ehb)
                        {
                            googleAnalytics.LogEvent(ehb);
                        }
                    }
                }
                // DispatchHits runs after the lock is released, once per non-empty queue, so a
                // single frame can dispatch up to three times.
                googleAnalytics.DispatchHits();
            }
            if (viewQueue.Count > 0)
            {
                lock (lockObject)
                {
                    while (viewQueue.Count > 0)
                    {
                        AppViewHitBuilder avhb = viewQueue.Dequeue();
                        googleAnalytics.LogScreen(avhb);
                    }
                }
                googleAnalytics.DispatchHits();
            }
            if (timingQueue.Count > 0)
            {
                lock(lockObject)
                {
                    while(timingQueue.Count > 0)
                    {
                        TimingHitBuilder thb = timingQueue.Dequeue();

                        googleAnalytics.LogTiming(thb);
                    }
                }
                googleAnalytics.DispatchHits();
            }
        }
    }
}
