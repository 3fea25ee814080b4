// Stand-in for the native network test library: server selection. Each of the session's servers
// gets pingCount GETs of /latency.txt; the servers with the lowest latency are selected.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Jalvevan.SharedSuite.Generated
{
    /// <summary>
    /// One server's pings: latency (minimum) and jitter in ms; an error when no ping came back.
    /// </summary>
    public class PingDetails
    {
        public Server server;
        public double latency;
        public double jitter;
        public Error error;
        public bool success;
    }

    public class ServerSelectionResults
    {
        public VectorServerConfig selectedServers = new VectorServerConfig();
        public List<PingDetails> pingDetails = new List<PingDetails>();
    }

    public class ServerSelection
    {
        private readonly Session session;
        private ServerSelectionResults results;

        public ServerSelection(Session session)
        {
            this.session = session;
        }

        /// <summary>
        /// Null until run() has finished.
        /// </summary>
        public ServerSelectionResults getResults()
        {
            return results;
        }

        /// <summary>
        /// Blocks until every server has been pinged, maxConcurrency servers at a time.
        /// </summary>
        public void run()
        {
            ServerSelectionConfig config = session.suite.getServerSelection();
            List<Server> servers = session.getServers().ToList();
            PingDetails[] details = new PingDetails[servers.Count];
            ConcurrentQueue<int> queue = new ConcurrentQueue<int>(Enumerable.Range(0, servers.Count));

            int workers = System.Math.Max(1, System.Math.Min(config.maxConcurrency, servers.Count));
            List<Thread> threads = new List<Thread>();
            for (int w = 0; w < workers; w++)
            {
                Thread thread = session.getThreadFactory().newThread(() =>
                {
                    int index;
                    while (queue.TryDequeue(out index))
                    {
                        details[index] = ping(servers[index], System.Math.Max(1, (int)config.pingCount));
                    }
                }, "ServerSelection");
                threads.Add(thread);
                thread.Start();
            }
            threads.ForEach(t => t.Join());

            ServerSelectionResults selection = new ServerSelectionResults();
            selection.pingDetails.AddRange(details);
            selection.selectedServers.AddRange(details.Where(d => d.success).OrderBy(d => d.latency)
                .Take(System.Math.Max(1, (int)config.serverCount)).Select(d => d.server));
            results = selection;

            Server best = selection.selectedServers.FirstOrDefault();
            ILogger.log(LogLevel.LogLevelInfo, best == null
                ? string.Format("server selection: none of {0} servers answered", servers.Count)
                : string.Format("server selection: selected server {0} ({1}:{2}), latency {3:0.###} ms", best.id, best.host, best.port,
                    details.First(d => d.server == best).latency));
        }

        private PingDetails ping(Server server, int count)
        {
            List<long> rtts = new List<long>();
            Error error = null;
            string url = Suite.urlOf(server, "/latency.txt");
            for (int i = 0; i < count; i++)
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
            }

            PingDetails details = new PingDetails { server = server, success = rtts.Count > 0 };
            if (details.success)
            {
                details.latency = rtts.Min() / 1000.0;
                details.jitter = Suite.jitterOf(rtts) / 1000.0;
            }
            else
            {
                details.error = error;
            }
            return details;
        }
    }
}
