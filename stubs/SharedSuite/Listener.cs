// Stand-in for the native network test library: what a test reports (readings, IP lookup,
// errors) to its progress listeners, and the logger it writes to.
namespace Jalvevan.SharedSuite.Generated
{
    public class DynamicStopReading
    {
        public bool stopped;
        public long bytes;
        public long elapsed;
        public long bandwidth;
    }

    /// <summary>
    /// A stage's measurement: bytes, elapsed ms, bandwidth in bytes/s, latency and jitter in µs.
    /// The latency stage's latency, jitter and ping counts are carried on the later readings.
    /// </summary>
    public class Reading
    {
        public long bytes;
        public long elapsed;
        public long bandwidth;
        public long latency;
        public long jitter;
        public int numConnections;
        public long numSentPackets;
        public long numReceivedPackets;
        public DynamicStopReading dynamicStop = new DynamicStopReading();
        public Reading secondaryReading;
    }

    /// <summary>
    /// A local interface: its address and name.
    /// </summary>
    public class InterfaceInfo
    {
        public string ip;
        public string name;
    }

    public class IpInfo
    {
        public string external;
        public InterfaceInfo internal_;
    }

    public class InvalidTimestampNotice
    {
    }

    public abstract class IProgressListener
    {
        public abstract void progress(Suite suite, Reading reading);

        public abstract void complete(Suite suite, Reading reading);

        public abstract void ipLookupComplete(Suite suite, string serverIp, IpInfo ipInfo);

        public abstract void error(Suite suite, Error error);

        public abstract void invalidTimestamp(Suite suite, InvalidTimestampNotice notice);

        public abstract void serverVersion(Suite suite, uint major, uint minor, uint patch, string buildString);
    }

    public enum LogLevel
    {
        LogLevelDebug,
        LogLevelInfo,
        LogLevelWarn,
        LogLevelError
    }

    public abstract class IUnityLogger
    {
        public abstract string getLogLevelName(LogLevel level);

        public abstract void logFormatted(LogLevel level, string log);
    }

    /// <summary>
    /// The library's log: lines go to the logger instance, if one is set.
    /// </summary>
    public class ILogger
    {
        private static volatile IUnityLogger instance;

        public static void setLoggerInstance(IUnityLogger logger)
        {
            instance = logger;
        }

        internal static void log(LogLevel level, string message)
        {
            IUnityLogger logger = instance;
            if (logger != null)
            {
                logger.logFormatted(level, "[" + logger.getLogLevelName(level) + "] " + message);
            }
        }
    }
}
