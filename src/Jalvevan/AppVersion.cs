namespace Jalvevan
{
    /// <summary>
    /// The app's version, as stored in the preferences and sent with results and analytics.
    /// </summary>
    public static class AppVersion
    {
        public const string VERSION = "1.1.0";
    }
}
