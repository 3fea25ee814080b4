// Stand-in for the native network test library: its server and configuration types, as plain
// managed classes. Those that the SWIG wrappers pass to "native" calls have getCPtr.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Jalvevan.SharedSuite.Generated
{
    /// <summary>
    /// A test server: reached over HTTP at host:port.
    /// </summary>
    public class Server
    {
        public enum EndpointSelectMode
        {
            SELECT_ALL,
            SELECT_ONLY_ONE
        }

        public int id;
        public string url;
        public string host;
        public ushort port;
        public bool resolveEndpointDisableAAAA;
        public EndpointSelectMode resolveEndpointMode;

        public Server(string url, string host, ushort port)
        {
            this.url = url;
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Copies the server behind a "native" pointer; an owned pointer is freed.
        /// </summary>
        internal Server(IntPtr cPtr, bool cMemoryOwn)
        {
            Server native = libooklasuitePINVOKE.ServerFromPtr(cPtr, cMemoryOwn);
            if (native != null)
            {
                id = native.id;
                url = native.url;
                host = native.host;
                port = native.port;
                resolveEndpointDisableAAAA = native.resolveEndpointDisableAAAA;
                resolveEndpointMode = native.resolveEndpointMode;
            }
        }

        internal static HandleRef getCPtr(Server obj)
        {
            return libooklasuitePINVOKE.Ref(obj);
        }
    }

    public class VectorServerConfig : List<Server>
    {
        internal static HandleRef getCPtr(VectorServerConfig obj)
        {
            return libooklasuitePINVOKE.Ref(obj);
        }
    }

    public enum StageType
    {
        StageTypeLatency,
        StageTypeDownload,
        StageTypeUpload
    }

    public enum BandwidthMeasureMethod
    {
        BandwidthMeasureMethodClient,
        BandwidthMeasureMethodServer
    }

    /// <summary>
    /// The stand-in measures latency with HTTP requests only.
    /// </summary>
    public enum LatencyMethod
    {
        LatencyMethodHttp
    }

    public enum ThroughputClockType
    {
        Clock_Monotonic
    }

    /// <summary>
    /// One stage of a test, run in the order of SuiteConfig.stages.
    /// </summary>
    public class StageConfig
    {
        public StageType type;
        public BandwidthMeasureMethod primaryMeasureMethod;

        public StageConfig(StageType type)
        {
            this.type = type;
        }

        internal static HandleRef getCPtr(StageConfig obj)
        {
            return libooklasuitePINVOKE.Ref(obj);
        }
    }

    public class VectorStageConfig : List<StageConfig>
    {
    }

    public class ScalingConfig
    {
        public ConnectionScaling download = new ConnectionScaling();
        public ConnectionScaling upload = new ConnectionScaling();
    }

    public class DynamicConfig
    {
        public ScalingConfig scaling = new ScalingConfig();
    }

    /// <summary>
    /// A test's configuration: by default the latency, download and upload stages.
    /// </summary>
    public class SuiteConfig
    {
        public VectorStageConfig stages = new VectorStageConfig
        {
            new StageConfig(StageType.StageTypeLatency),
            new StageConfig(StageType.StageTypeDownload),
            new StageConfig(StageType.StageTypeUpload)
        };

        private readonly DynamicConfig dynamic = new DynamicConfig();

        public DynamicConfig getDynamic()
        {
            return dynamic;
        }

        internal static HandleRef getCPtr(SuiteConfig obj)
        {
            return libooklasuitePINVOKE.Ref(obj);
        }
    }

    public class ServerSelectionConfig
    {
        public byte serverCount = 1;
        public byte maxConcurrency = 4;
        public byte pingCount = 3;
        public LatencyMethod latencyMethod;
    }

    public class ISocketFactory
    {
        internal static HandleRef getCPtr(ISocketFactory obj)
        {
            return libooklasuitePINVOKE.Ref(obj);
        }
    }

    /// <summary>
    /// Makes the suite's worker threads (background threads).
    /// </summary>
    public class ThreadFactory
    {
        internal Thread newThread(ThreadStart start, string name)
        {
            return new Thread(start) { IsBackground = true, Name = name };
        }
    }

    public class SystemClock
    {
    }

    /// <summary>
    /// The suite's clock: monotonic, in microseconds.
    /// </summary>
    public class SuiteClock
    {
        private readonly ThroughputClockType type;
        private readonly SystemClock clock;

        public SuiteClock(ThroughputClockType type, SystemClock clock)
        {
            this.type = type;
            this.clock = clock;
        }

        internal long nowMicros()
        {
            return (long)(Stopwatch.GetTimestamp() * (1000000.0 / Stopwatch.Frequency));
        }
    }
}
