/*
 * Runs one speed test and turns its readings into a stored JalvevanResult. The constructor takes
 * config, client and location from GlobalTestConfiguration, makes a new test guid and adds its own
 * handlers to the ProgressListener before picking the server. Run builds a Session with at most
 * one server, runs the suite synchronously, and then reads what onEnd and the error and IP
 * handlers recorded during the run. findServer and hostPortOf turn config entries into the suite's
 * server types, dropping entries whose id or host:port does not parse.
 */
using Assets.Jalvevan.Util;
using Jalvevan.Analytics;
using Jalvevan.Server.Config.Generated;
using Jalvevan.SharedSuite.Generated;
using Jalvevan.Store;
using Jalvevan.Store.DataModel;
using Jalvevan.Util;
using System;
using System.Collections.Generic;

namespace Jalvevan.SharedSuite
{
    /// <summary>
    /// One speed test. The constructor picks the server (blocking when it has to select one);
    /// Run() tests it through the suite and saves the result. Both block: call them off the main
    /// thread.
    /// </summary>
    public class TestRunner
    {
        /// <summary>
        /// Owned by this runner; every add handler method subscribes to it, and Run registers it
        /// with the suite.
        /// </summary>
        private readonly ProgressListener listener;

        private Reading downloadReading;
        private Reading uploadReading;
        /// <summary>
        /// Set by any errored event; once set, Run saves nothing.
        /// </summary>
        private bool failed;
        private string internalIp;

        public settingsServersServer Server { get; private set; }
        public settingsConfig Config { get; private set; }
        public settingsClient Client { get; private set; }
        public GPSLocation Location { get; private set; }
        public string TestGuid { get; private set; }

        /// <summary>
        /// Takes the selected server, else the favourite, else selects one by latency. Server
        /// stays null when none can be found.
        /// </summary>
        public TestRunner()
        {
            GlobalTestConfiguration global = GlobalTestConfiguration.Instance;
            Config = global.GetServerConfigOptions();
            Client = global.GetServerConfigClient();
            Location = global.Location;
            TestGuid = Guid.NewGuid().ToString();

            listener = new ProgressListener(Config);
            // Added before any caller handler, so the readings are stored before a caller's end
            // handler sees the same event.
            listener.TestEventEnded += onEnd;
            listener.TestEventErrored += (evt, suite, ex) => failed = true;
            // The internal address reported by the suite fills the result's device and internal IP
            // fields.
            listener.TestEventIpLookup += (serverIp, info) => internalIp = info.internal_.ip;

            // An explicit selection wins, then the stored favourite; findServer runs, and blocks
            // for the latency probe, only when both are null.
            Server = global.GetSelectedServer() ?? global.GetFavoriteServer() ?? findServer();
        }

        public void addStartHandler(ProgressListener.TestEventStartHandler handler)
        {
            listener.TestEventStarted += handler;
        }

        public void addProgressHandler(ProgressListener.TestEventProgressHandler handler)
        {
            listener.TestEventProgressed += handler;
        }

        public void addEndHandler(ProgressListener.TestEventEndHandler handler)
        {
            listener.TestEventEnded += handler;
        }

        public void addErrorHandler(ProgressListener.TestEventErrorHandler handler)
        {
            listener.TestEventErrored += handler;
        }

        public void addIpLookupHandler(ProgressListener.TestEventIpLookupHandler handler)
        {
            listener.TestEventIpLookup += handler;
        }

        /// <summary>
        /// Runs the latency, download and upload stages against Server; when the upload stage
        /// completes without an error, saves the result.
        /// </summary>
        public void Run()
        {
            // Without a usable host:port the suite gets no server, and reports that as its error.
            VectorServerConfig servers = new VectorServerConfig();
            Pair<string, int> hostPort = Server == null ? null : hostPortOf(Server);
            if (hostPort != null)
            {
                // hostPortOf has range-checked the port, so the ushort cast cannot wrap; a
                // non-numeric config id becomes 0.
                SharedSuite.Generated.Server server = new SharedSuite.Generated.Server(Server.url, hostPort.First(), (ushort)hostPort.Second());
                int id;
                server.id = int.TryParse(Server.id, out id) ? id : 0;
                servers.Add(server);
            }

            Session session = new Session(new HttpFactory());
            session.setServers(servers);
            session.setThreadFactory(new ThreadFactory());
            session.setClock(new SuiteClock(ThroughputClockType.Clock_Monotonic, new SystemClock()));
            session.suite.addProgressListener(listener);

            DateTime started = DateTime.UtcNow;
            // Blocks until the suite finishes; listener events fire during the run and fill the
            // fields checked below.
            session.suite.run();
            // Without an upload reading nothing is saved; a missing download reading is allowed
            // and gives zero values through a new Reading.
            if (failed || uploadReading == null)
            {
                return;
            }

            long serverId;
            // A non-numeric id leaves serverId at 0, since TryParse sets its out value to 0 on
            // failure.
            long.TryParse(Server.id, out serverId);
            Reading download = downloadReading ?? new Reading();
            // LocationSrc casts GPSLocation's int by value, so both enums must keep the same
            // numbers; without a location, latitude and longitude are 0.
            JalvevanResult result = new JalvevanResult
            {
                Guid = TestGuid,
                Download = download.bandwidth,
                DownloadBytes = download.bytes,
                Upload = uploadReading.bandwidth,
                UploadBytes = uploadReading.bytes,
                Latency = uploadReading.latency,
                Jitter = uploadReading.jitter,
                PacketsSent = download.numSentPackets,
                PacketsReceived = uploadReading.numReceivedPackets,
                ServerId = serverId,
                ServerName = Server.name,
                Sponsor = Server.sponsor,
                ServerUrl = Server.url,
                ClientName = Client == null ? null : Client.isp,
                Latitude = Location == null ? 0 : Location.latitude,
                Longitude = Location == null ? 0 : Location.longitude,
                LocationSrc = Location == null ? JalvevanResult.LocationSource.Unknown : (JalvevanResult.LocationSource)Location.locationSrc,
                connectionType = NetworkUtil.GetConnectionType(),
                StartedDate = started,
                EndedDate = DateTime.UtcNow,
                PreDeviceIp = internalIp,
                InternalIp = internalIp,
                PublicIp = Client == null ? null : Client.ip,
                ExternalIp = Client == null ? null : Client.ip
            };

            ResultPersistenceManager persistence = GlobalTestConfiguration.Instance.GetResultPersistenceManager();
            if (persistence != null)
            {
                persistence.SaveResult(result);
            }
        }

        private void onEnd(ProgressListener.TestEvent evt, Suite suite, Reading reading, settingsConfig config)
        {
            // Only Download and Upload end events are kept; a later end event of the same kind
            // replaces the earlier reading.
            if (evt == ProgressListener.TestEvent.Download)
            {
                downloadReading = reading;
            }
            else if (evt == ProgressListener.TestEvent.Upload)
            {
                uploadReading = reading;
            }
        }

        /// <summary>
        /// Selects the config server with the lowest latency, stores it as the auto-selected server
        /// and records the outcome for analytics.
        /// </summary>
        private settingsServersServer findServer()
        {
            settingsServers servers = GlobalTestConfiguration.Instance.GetServers();
            Dictionary<int, settingsServersServer> byId = new Dictionary<int, settingsServersServer>();
            List<ServerSelectionRunner.ServerConfig> configs = new List<ServerSelectionRunner.ServerConfig>();
            // A missing server list is treated as empty, which leads to the failure path.
            foreach (settingsServersServer s in servers == null || servers.server == null ? new settingsServersServer[0] : servers.server)
            {
                int id;
                Pair<string, int> hostPort = hostPortOf(s);
                // Duplicate ids keep the first entry, so byId and configs stay in step; ids "5",
                // "5" and "x" give one candidate.
                if (int.TryParse(s.id, out id) && !byId.ContainsKey(id) && hostPort != null)
                {
                    byId[id] = s;
                    configs.Add(new ServerSelectionRunner.ServerConfig(id, s.url, hostPort.First(), (ushort)hostPort.Second()));
                }
            }

            // With no candidates the probe is skipped; a null result from RunSync is also treated
            // as failure.
            ServerSelectionRunner.ServerConfig selected = configs.Count == 0 ? null
                : new ServerSelectionRunner(LatencyMethod.LatencyMethodHttp, 3, 1, 0, false, 0, configs).RunSync();
            if (selected == null)
            {
                AnalyticsFactory.addEvent("findServerFailure");
                return null;
            }

            // The selected id came from configs, so it is a key of byId.
            settingsServersServer server = byId[selected.GetId()];
            GlobalTestConfiguration.Instance.SetAutoSelectedServer(server);
            AnalyticsFactory.addEvent("findServerSuccess", new Dictionary<string, string>
            {
                { "serverId", server.id },
                { "serverName", server.sponsor },
                { "serverLocation", server.name },
                { "ispId", Client == null ? null : Client.ispId },
                { "ispName", Client == null ? null : Client.isp }
            });
            return server;
        }

        /// <summary>
        /// The server's "host:port", or null when it is missing or the port is out of range.
        /// </summary>
        private static Pair<string, int> hostPortOf(settingsServersServer server)
        {
            // A host parsed to port 80 passes; port 0 or 70000 gives null, as does a null host.
            Pair<string, int> hostPort = server.host == null ? null : Url.getUrlPort(server.host);
            return hostPort != null && hostPort.Second() > 0 && hostPort.Second() <= ushort.MaxValue ? hostPort : null;
        }
    }
}
