namespace Assets.Jalvevan.Result
{
    /// <summary>
    /// Collects the detailed record of a test run (an interface: its implementation declares the
    /// members without override).
    /// </summary>
    public interface ResultDataCollector
    {
        /// <summary>
        /// The app went to the background during the run.
        /// </summary>
        void AppSuspended();

        bool IsDataCollectionInProgress();
    }
}
