using Jalvevan.SharedSuite.Generated;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// A reading's values in the units the pages show.
    /// </summary>
    public static class ReadingExtensions
    {
        /// <summary>
        /// Latency, from microseconds to milliseconds.
        /// </summary>
        public static float AsLatencyMS(this Reading reading)
        {
            return reading.latency / 1000f;
        }

        /// <summary>
        /// Jitter, from microseconds to milliseconds.
        /// </summary>
        public static float AsJitterMS(this Reading reading)
        {
            return reading.jitter / 1000f;
        }

        /// <summary>
        /// Bandwidth, from bytes per second to megabits per second.
        /// </summary>
        public static float AsSpeedMbps(this Reading reading)
        {
            return reading.bandwidth * 8f / 1000000f;
        }
    }
}
