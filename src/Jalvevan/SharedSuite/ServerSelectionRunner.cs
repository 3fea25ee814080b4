using Jalvevan.SharedSuite;
using Jalvevan.SharedSuite.Generated;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// Class for handling jalvevan server selection.
    /// </summary>
    class ServerSelectionRunner
    {
        // Parameter for settings about how we will perfom our server selection
        private readonly LatencyMethod method;  // The latency method we use to ping servers.
        /// <summary>
        /// The counts are narrowed to byte for the suite config, so values above 255 wrap around.
        /// </summary>
        private readonly short pingCount;        // How many pings to send to each server
        private readonly short serverCount;      // How many of the best latency servers to select
        private readonly short maxConcurrency;   // How may servers to ping concurrently
        private readonly bool isDisableAAAA;        // Disallow IPV6
        /// <summary>
        /// Any value other than 0 maps to SELECT_ONLY_ONE.
        /// </summary>
        private readonly int endpointMode;           // 0 selects all endpoints, otherwise only one

        // List of servers we will select from
        private readonly List<ServerConfig> servers;

        // The main act of server selection operations
        private ServerSelection serverSelection;

        // Objects needed for using the Jalvevan Suite
        private HttpFactory httpFactory;  // Returns a factory object for making HTTP(S) requests
        private Session session;        // This is the Jalvevan Suite object that we'll interact with

        public ServerSelectionRunner(LatencyMethod method, short pingCount, short serverCount,
                                     short maxConcurrency, bool isDisableAAAA, int endpointMode, List<ServerConfig> servers)
        {
            this.method = method;
            this.pingCount = pingCount;
            this.serverCount = serverCount;
            this.maxConcurrency = maxConcurrency;
            this.isDisableAAAA = isDisableAAAA;
            this.endpointMode = endpointMode;
            this.servers = servers;
        }

        /// <summary>
        /// Syncronously perform server selection.
        /// </summary>
        /// <return>The ServerConfig of the selected server, or null if failure.</returns>
        public ServerConfig RunSync()
        {
            // Prepare servers
            VectorServerConfig sConfig = new VectorServerConfig();
            // Only each server's id is carried through to selection, so ids must be unique to map
            // results back in GetSelectedServer.
            foreach (var server in servers)
            {
                var s = new SharedSuite.Generated.Server(server.GetUrl(), server.GetHost(), server.GetPort());
                s.id = server.GetId();

                s.resolveEndpointDisableAAAA = this.isDisableAAAA;
                s.resolveEndpointMode = (this.endpointMode == 0) ? SharedSuite.Generated.Server.EndpointSelectMode.SELECT_ALL :
                                                                   SharedSuite.Generated.Server.EndpointSelectMode.SELECT_ONLY_ONE;
                sConfig.Add(s);
            }

            // Prepare Jalvevan Session
            this.httpFactory = new HttpFactory();
            // Session wiring must be complete before setServerSelection and run are called.
            this.session = new Session(httpFactory);
            this.session.setServers(sConfig);
            this.session.setThreadFactory(new ThreadFactory());
            this.session.setClock(new SuiteClock(
                ThroughputClockType.Clock_Monotonic,    // For our Mono-based platform, always use a monotonic clock
                new SystemClock()                       // Use the system clock
            ));

            ServerSelectionConfig config = new ServerSelectionConfig();
            config.serverCount = (byte) serverCount;
            // With 0, maxConcurrency is left at the suite config default instead of being set to
            // zero.
            if (maxConcurrency != 0)
            {
                config.maxConcurrency = (byte) maxConcurrency;
            }

            config.latencyMethod = method;
            config.pingCount = (byte) pingCount;

            this.session.suite.setServerSelection(config);

            // Perform server selection - this is a blocking operation
            this.serverSelection = new ServerSelection(this.session);
            // Blocks until every server has been pinged.
            this.serverSelection.run();

            return GetSelectedServer();
        }

        /// <summary>
        /// Obtain the selected server after performing server selection. If server selection
        /// hasn't been performed, fails or can't match the selected server to a server in our configuration
        /// list, this function will return null.
        /// </summary>
        /// <return>Null if server selection has not been performed, failed or was not able to search for the matching server, otherwise return suite selected ServerConfig.</returns>
        public ServerConfig GetSelectedServer()
        {
            if (!IsSelectionSuccess())
            {
                return null;
            }

            // Get server ID of selected server
            SharedSuite.Generated.Server selectedServer = serverSelection.getResults().selectedServers[0];
            long id = selectedServer.id;

            // Match ID to known configurations
            foreach (var s in servers)
            {
                if (s.GetId() == id)
                {
                    return s;
                }
            }

            // Returns null when the suite picks an id that is not in the servers list.
            return null;
        }
        /// <summary>
        /// Unlike the other getters, this throws if RunSync has not been run, because
        /// serverSelection is still null.
        /// </summary>
        public VectorServerConfig GetSelectedServers()
        {
            return this.serverSelection.getResults().selectedServers;
        }
        /// <summary>
        /// Obtain the latency result detail of ping server.
        /// </summary>
        /// <return>An empty list if server selection has not been performed or failed, otherwise LatencyDetails item.</returns>
        public List<LatencyDetail> GetLatencyDetails()
        {
            if (!IsSelectionSuccess())
            {
                return new List<LatencyDetail>();
            }

            List<LatencyDetail> outDetails = new List<LatencyDetail>();

            var pingDetails = serverSelection.getResults().pingDetails;
            int totalDetailsCount = pingDetails.Count();
            for (int i = 0; i < totalDetailsCount; i++)
            {
                PingDetails d = pingDetails[i];

                ServerConfig serverConfig = new ServerConfig(d.server.id, d.server.url, d.server.host, d.server.port);
                SuiteError error = null;
                if (d.error != null)
                {
                    error = new SuiteError((int)d.error.code, d.error.description);
                }

                outDetails.Add(new LatencyDetail(serverConfig, d.latency, d.jitter, error, d.success));
            }

            return outDetails;
        }

        /// <summary>
        /// Return if server selection is success or not.
        /// </summary>
        /// <return>If server selection is not performed or failed, return false, otherwise return true.</returns>
        private bool IsSelectionSuccess()
        {
            // Any missing stage is treated as failure, so callers get null or an empty list rather
            // than an exception.
            if (this.serverSelection == null ||
                this.serverSelection.getResults() == null ||
                this.serverSelection.getResults().selectedServers == null ||
                this.serverSelection.getResults().selectedServers.Count == 0)
            {
                return false;
            }

            return true;
        }

        public class LatencyDetail
        {
            private readonly ServerConfig config;

            private readonly double latencyMillis;
            private readonly double jitterMillis;

            private readonly SuiteError error;
            private readonly bool isSuccess;

            public LatencyDetail(ServerConfig config, double latencyMillis, double jitterMillis, SuiteError error, bool isSuccess)
            {
                this.config = config;
                this.latencyMillis = latencyMillis;
                this.jitterMillis = jitterMillis;
                this.error = error;
                this.isSuccess = isSuccess;
            }

            public ServerConfig GetConfig() { return config; }
            public double GetLatencyMillis() { return latencyMillis; }
            public double GetJitterMillis() { return jitterMillis; }
            public SuiteError GetError() { return error; }
            public bool GetIsSuccess() { return isSuccess; }
        }

        /// <summary>
        /// The object contains code and description which generates by suite.
        /// </summary>
        public class SuiteError
        {
            private readonly int code;
            private readonly string description;

            public SuiteError(int code, string description)
            {
                this.code = code;
                this.description = description;
            }

            public int GetCode() { return this.code; }
            public string GetDescription() { return this.description; }
        }

        /// <summary>
        /// The server-related parameters required by the jalvevan suite.
        /// </summary>
        public class ServerConfig
        {
            private readonly int id;
            private readonly string url;
            private readonly string host;
            private readonly ushort port;

            public ServerConfig(int id, string url, string host, ushort port)
            {
                this.id = id;
                this.url = url;
                this.host = host;
                this.port = port;
            }

            public string GetUrl() { return this.url; }
            public string GetHost() { return this.host; }
            public ushort GetPort() { return this.port; }
            public int GetId() { return this.id; }
        }
    }
}
