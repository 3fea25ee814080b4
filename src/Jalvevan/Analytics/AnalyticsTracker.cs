using System.Collections.Generic;

namespace Jalvevan.Analytics
{
    /// <summary>
    /// Records analytics events; attributes added are kept and sent with later events.
    /// </summary>
    public interface AnalyticsTracker
    {
        void addAttribute(string key, string value);

        void addEvent(string evt);

        void addEvent(string evt, Dictionary<string, string> attrs);

        string getAttributeValue(string key);

        /// <summary>
        /// A developer message, sent as a DevMetrics event.
        /// </summary>
        void logMessage(string message);
    }
}
