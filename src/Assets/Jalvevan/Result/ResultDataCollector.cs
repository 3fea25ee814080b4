namespace Assets.Jalvevan.Result
{
    /// <summary>
    /// Collects the detailed record of a test run (ResultDataCollectorStandalone).
    /// </summary>
    public interface ResultDataCollector
    {
    }
}
