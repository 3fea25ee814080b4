// Stand-in for the native network test library: the test suite. It measures for real, over the
// session's HTTP factory against the session's first server: a latency stage (pings of
// /latency.txt), a download stage (GETs of /download?size=N) and an upload stage (POSTs to /upload).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Jalvevan.SharedSuite.Generated
{
    public class Suite
    {
        /// <summary>
        /// Stand-in only: how long the download and upload stages send requests, in ms.
        /// </summary>
        public static int StageDurationMs = 2000;

        /// <summary>
        /// Stand-in only: the pings of the latency stage.
        /// </summary>
        public static int LatencyPingCount = 10;

        private const int Connections = 4;
        private const int ProgressIntervalMs = 250;
        private const long FirstTransferSize = 64 * 1024;
        private const long MaxTransferSize = 8 * 1024 * 1024;
        // A transfer quicker than this doubles the connection's next transfer.
        private const long TargetTransferMicros = 250000;

        private readonly Session session;
        private readonly List<IProgressListener> listeners = new List<IProgressListener>();
        private readonly ConcurrentDictionary<StageType, string> connectionStats = new ConcurrentDictionary<StageType, string>();
        private SuiteConfig config = new SuiteConfig();
        private ServerSelectionConfig serverSelection = new ServerSelectionConfig();
        private volatile StageType currentStage;
        private volatile InterfaceInfo interfaceInfo = new InterfaceInfo();

        internal Suite(Session session)
        {
            this.session = session;
        }

        public SuiteConfig getConfig()
        {
            return config;
        }

        public void setServerSelection(ServerSelectionConfig config)
        {
            serverSelection = config;
        }

        internal ServerSelectionConfig getServerSelection()
        {
            return serverSelection;
        }

        public void addProgressListener(IProgressListener listener)
        {
            listeners.Add(listener);
        }

        public StageType getCurrentStageType()
        {
            return currentStage;
        }

        /// <summary>
        /// The local interface that reaches the test server (known after the first stage).
        /// </summary>
        public InterfaceInfo getInterfaceInfo()
        {
            return interfaceInfo;
        }

        /// <summary>
        /// The per-connection stats of a finished stage as JSON ({"connections": [...]}); "" for a
        /// stage that has not run.
        /// </summary>
        public string getConnectionStatsJson(StageType type)
        {
            string json;
            return connectionStats.TryGetValue(type, out json) ? json : "";
        }

        /// <summary>
        /// Runs the configured stages against the session's first server, on the calling thread.
        /// Each stage reports progress, then complete; the IP lookup follows the first stage. A
        /// stage whose requests all fail reports error and ends the run.
        /// </summary>
        public void run()
        {
            Server server = session.getServers().FirstOrDefault();
            if (server == null)
            {
                fail("test", new Error(-1, "no server to test"));
                return;
            }

            Reading previous = new Reading();
            bool lookedUp = false;
            foreach (StageConfig stage in config.stages)
            {
                currentStage = stage.type;
                Reading reading = stage.type == StageType.StageTypeLatency
                    ? runLatency(server)
                    : runThroughput(server, stage.type == StageType.StageTypeUpload, previous);
                if (reading == null)
                {
                    return;
                }
                notify(l => l.complete(this, reading));
                previous = reading;

                if (!lookedUp)
                {
                    lookUpIp(server);
                    lookedUp = true;
                }
            }
        }

        private Reading runLatency(Server server)
        {
            SuiteClock clock = session.getClock();
            long start = clock.nowMicros();
            string url = urlOf(server, "/latency.txt");
            List<long> rtts = new List<long>();
            Error error = null;
            Reading reading = new Reading();
            notify(l => l.progress(this, reading));

            for (int sent = 1; sent <= Math.Max(1, LatencyPingCount); sent++)
            {
                Error failure;
                long rtt = session.send(Method.GET, url, null, out failure);
                if (rtt < 0)
                {
                    error = failure;
                }
                else
                {
                    rtts.Add(rtt);
                }
                reading = new Reading
                {
                    elapsed = (clock.nowMicros() - start) / 1000,
                    latency = rtts.Count == 0 ? 0 : rtts.Min(),
                    jitter = jitterOf(rtts),
                    numConnections = 1,
                    numSentPackets = sent,
                    numReceivedPackets = rtts.Count
                };
                if (rtt >= 0)
                {
                    Reading current = reading;
                    notify(l => l.progress(this, current));
                }
            }

            if (rtts.Count == 0)
            {
                return fail("latency", error);
            }
            ILogger.log(LogLevel.LogLevelInfo, string.Format("latency stage done: {0} µs, jitter {1} µs, {2} of {3} pings answered",
                reading.latency, reading.jitter, reading.numReceivedPackets, reading.numSentPackets));
            return reading;
        }

        private Reading runThroughput(Server server, bool upload, Reading previous)
        {
            string name = upload ? "upload" : "download";
            SuiteClock clock = session.getClock();
            long start = clock.nowMicros();
            long end = start + StageDurationMs * 1000L;
            notify(l => l.progress(this, carry(new Reading { numConnections = Connections }, previous)));

            ConcurrentDictionary<long, string> payloads = new ConcurrentDictionary<long, string>();
            Connection[] connections = new Connection[Connections];
            using (CountdownEvent done = new CountdownEvent(Connections))
            {
                for (int i = 0; i < Connections; i++)
                {
                    Connection connection = new Connection(session, server, upload, start, end, payloads);
                    connections[i] = connection;
                    session.getThreadFactory().newThread(() =>
                    {
                        try
                        {
                            connection.run();
                        }
                        finally
                        {
                            done.Signal();
                        }
                    }, name + " " + i).Start();
                }
                while (!done.Wait(ProgressIntervalMs))
                {
                    long sofar = connections.Sum(c => Interlocked.Read(ref c.bytes));
                    long micros = Math.Max(1, clock.nowMicros() - start);
                    notify(l => l.progress(this, carry(new Reading
                    {
                        bytes = sofar,
                        elapsed = micros / 1000,
                        bandwidth = sofar * 1000000 / micros,
                        numConnections = Connections
                    }, previous)));
                }
            }

            long bytes = connections.Sum(c => c.bytes);
            Error error = connections.Select(c => c.error).FirstOrDefault(e => e != null);
            if (bytes == 0)
            {
                return fail(name, error);
            }
            if (error != null)
            {
                ILogger.log(LogLevel.LogLevelWarn, name + " stage: some requests failed: " + error.description);
            }
            // Up to the end of the last transfer that completed.
            long elapsed = Math.Max(1, connections.Max(c => c.closedAt));
            Reading reading = carry(new Reading
            {
                bytes = bytes,
                elapsed = Math.Max(1, elapsed / 1000),
                bandwidth = bytes * 1000000 / elapsed,
                numConnections = connections.Count(c => c.bytes > 0)
            }, previous);
            connectionStats[upload ? StageType.StageTypeUpload : StageType.StageTypeDownload] = statsJson(server, connections);
            ILogger.log(LogLevel.LogLevelInfo, string.Format("{0} stage done: {1} bytes in {2} ms, {3} bytes/s over {4} connections",
                name, reading.bytes, reading.elapsed, reading.bandwidth, reading.numConnections));
            return reading;
        }

        /// <summary>
        /// The latency stage's latency, jitter and ping counts, carried on a later reading.
        /// </summary>
        private static Reading carry(Reading reading, Reading previous)
        {
            reading.latency = previous.latency;
            reading.jitter = previous.jitter;
            reading.numSentPackets = previous.numSentPackets;
            reading.numReceivedPackets = previous.numReceivedPackets;
            return reading;
        }

        /// <summary>
        /// One connection of a throughput stage: back-to-back transfers until the stage ends or
        /// three in a row fail. Times are µs since the stage started.
        /// </summary>
        private sealed class Connection
        {
            internal long bytes;
            internal long openedAt = -1;
            internal long closedAt;
            internal Error error;
            // {ms since the stage started, bytes so far} after each transfer
            internal readonly List<long[]> samples = new List<long[]>();

            private readonly Session session;
            private readonly Server server;
            private readonly bool upload;
            private readonly long start;
            private readonly long end;
            private readonly ConcurrentDictionary<long, string> payloads;

            internal Connection(Session session, Server server, bool upload, long start, long end, ConcurrentDictionary<long, string> payloads)
            {
                this.session = session;
                this.server = server;
                this.upload = upload;
                this.start = start;
                this.end = end;
                this.payloads = payloads;
            }

            internal void run()
            {
                SuiteClock clock = session.getClock();
                long size = FirstTransferSize;
                int failures = 0;
                while (clock.nowMicros() < end && failures < 3)
                {
                    if (openedAt < 0)
                    {
                        openedAt = clock.nowMicros() - start;
                    }
                    Error failure;
                    long rtt = upload
                        ? session.send(Method.POST, urlOf(server, "/upload"), payloads.GetOrAdd(size, n => new string('x', (int)n)), out failure)
                        : session.send(Method.GET, urlOf(server, "/download?size=" + size), null, out failure);
                    if (rtt < 0)
                    {
                        error = failure;
                        failures++;
                        continue;
                    }
                    failures = 0;
                    long total = Interlocked.Add(ref bytes, size);
                    closedAt = clock.nowMicros() - start;
                    samples.Add(new long[] { closedAt / 1000, total });
                    // Grows only while a transfer twice as long still ends before the stage does.
                    if (rtt < TargetTransferMicros && 2 * rtt < end - clock.nowMicros() && size < MaxTransferSize)
                    {
                        size *= 2;
                    }
                }
            }
        }

        /// <summary>
        /// The stage's connections as stats (times in ms since the stage started), in JSON.
        /// </summary>
        private static string statsJson(Server server, Connection[] connections)
        {
            List<ConnectionStats> all = new List<ConnectionStats>();
            using (ConnectionStatsList list = new ConnectionStatsList())
            {
                foreach (Connection c in connections.Where(c => c.openedAt >= 0))
                {
                    ConnectionStats stats = new ConnectionStats(0, null);
                    all.Add(stats);
                    stats.setOpenedAt(c.openedAt / 1000);
                    stats.setClosedAt(c.closedAt / 1000);
                    stats.setServer(server);
                    foreach (long[] s in c.samples)
                    {
                        using (ConnectionSample sample = new ConnectionSample(s[0], s[1]))
                        {
                            stats.addSample(sample, false);
                        }
                    }
                    list.push_back(new SWIGTYPE_p_boost__shared_ptrT_Ralretix__ConnectionStats_t(ConnectionStats.getCPtr(stats).Handle, false));
                }
                string json = libooklasuitePINVOKE.ptree_toJson(SWIGTYPE_p_boost__property_tree__ptree.getCPtr(list.toJsonTree()));
                all.ForEach(s => s.Dispose());
                return json;
            }
        }

        /// <summary>
        /// Reports the server's address and the local interface that reaches it (found by
        /// connecting a UDP socket, which sends nothing). With no answer of its own from the server
        /// the external address is the local one.
        /// </summary>
        private void lookUpIp(Server server)
        {
            string serverIp = server.host;
            InterfaceInfo local = new InterfaceInfo();
            try
            {
                IPAddress address = Dns.GetHostAddresses(server.host)
                    .OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).First();
                serverIp = address.ToString();
                using (Socket socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(address, server.port);
                    IPAddress localAddress = ((IPEndPoint)socket.LocalEndPoint).Address;
                    local.ip = localAddress.ToString();
                    NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                        .FirstOrDefault(n => n.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(localAddress)));
                    local.name = nic == null ? null : nic.Name;
                }
            }
            catch (Exception e)
            {
                ILogger.log(LogLevel.LogLevelWarn, "ip lookup failed: " + e.Message);
            }
            interfaceInfo = local;
            IpInfo info = new IpInfo { external = local.ip, internal_ = local };
            notify(l => l.ipLookupComplete(this, serverIp, info));
        }

        private Reading fail(string stage, Error error)
        {
            Error reported = new Error(error == null ? -1 : error.code,
                stage + " stage failed: " + (error == null ? "no answer" : error.description));
            ILogger.log(LogLevel.LogLevelError, reported.description);
            notify(l => l.error(this, reported));
            return null;
        }

        /// <summary>
        /// Calls each listener; a listener that throws is logged and does not stop the run.
        /// </summary>
        private void notify(Action<IProgressListener> call)
        {
            foreach (IProgressListener listener in listeners)
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    ILogger.log(LogLevel.LogLevelError, "progress listener failed: " + e.Message);
                }
            }
        }

        internal static string urlOf(Server server, string path)
        {
            string host = server.host != null && server.host.Contains(":") ? "[" + server.host + "]" : server.host;
            return "http://" + host + ":" + server.port + path;
        }

        /// <summary>
        /// The mean absolute difference of successive round trips; 0 with fewer than two.
        /// </summary>
        internal static long jitterOf(List<long> rtts)
        {
            if (rtts.Count < 2)
            {
                return 0;
            }
            long sum = 0;
            for (int i = 1; i < rtts.Count; i++)
            {
                sum += Math.Abs(rtts[i] - rtts[i - 1]);
            }
            return sum / (rtts.Count - 1);
        }
    }
}
