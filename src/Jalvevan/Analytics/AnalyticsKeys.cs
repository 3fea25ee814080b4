/*
 * Holds the strings shared with the analytics tracker: two attribute names, the three values of
 * the server-select-method attribute, and four server-selection event names.
 */
namespace Jalvevan.Analytics
{
    /// <summary>
    /// Attribute names, attribute values and event names that the tracker reads.
    /// </summary>
    public static class AnalyticsKeys
    {
        public const string KEY_SERVER_ID = "serverId";
        /// <summary>
        /// Its value is one of the three constants below.
        /// </summary>
        public const string KEY_ATTRIBUTE_SERVER_SELECT_METHOD = "serverSelectMethod";

        // Values of KEY_ATTRIBUTE_SERVER_SELECT_METHOD
        public const string SERVER_SELECTION_AUTO = "auto";
        public const string SERVER_SELECTION_SELECTED = "selected";
        public const string SERVER_SELECTION_PREFERRED = "preferred";

        public static class Event
        {
            public const string SELECT_SERVER = "selectServer";
            public const string SELECT_SERVER_AUTO = "selectServerAuto";
            public const string SET_PREFERRED_SERVER = "setPreferredServer";
            public const string UNSET_PREFERRED_SERVER = "unsetPreferredServer";
        }
    }
}
