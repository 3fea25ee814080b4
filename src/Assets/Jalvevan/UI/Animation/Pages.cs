namespace Assets.Jalvevan.UI.Animation
{
    /// <summary>
    /// Titles under which the pages are registered with the NavigationManager.
    /// </summary>
    public static class Pages
    {
        public const string Gauge = "Gauge";
        public const string ServerSelection = "ServerSelection";
        public const string DebugSettings = "DebugSettings";
        public const string Results = "Results";
        public const string ResultDetail = "ResultDetail";
    }
}
