namespace Jalvevan
{
    /// <summary>
    /// MessageKit ids of app-wide notifications (cast to int when posted or observed).
    /// </summary>
    public enum Notifications
    {
        /// <summary>A TestRunner is about to run (MessageKit&lt;TestRunner&gt;).</summary>
        TestRunnerReady = 10,
        /// <summary>The app was suspended or resumed.</summary>
        ChangeSuspendedState = 11,
        /// <summary>A collected JSONResult is complete (MessageKit&lt;JSONResult&gt;).</summary>
        ResultReady = 12,
        /// <summary>The server list should be loaded again.</summary>
        ServerListReload = 13
    }
}
