/*
 * Builds one JSON test result per test run and keeps it saved as the run's events arrive. Each
 * TestRunnerReady notification registers end, error and IP-lookup handlers on the runner, creates
 * a fresh CollectorContext, and queues a base task that fills the app, device, user, config and
 * start sections and saves the result. Each handler captures the current context when it is called
 * and queues its work on the executor, where the work updates that same JSONResult. The IP-lookup
 * and upload tasks read the Start record stored by the base task, so they depend on running after
 * it. The upload end event and any error post ResultReady with the result.
 */
using System.Runtime.InteropServices;

namespace Jalvevan
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.NetworkInformation;
    using UnityEngine;
    using Assets.Jalvevan.Result;
    using Assets.Jalvevan.Util;
    using Prime31.MessageKit;
    using Jalvevan.Result;
    using Jalvevan.Server.Config.Generated;
    using Jalvevan.SharedSuite;
    using Jalvevan.SharedSuite.Generated;
    using Jalvevan.Store.DataModel;
    using Jalvevan.Util;
    using Jalvevan.Extensions;
    using JSONObject = JSONObject;

    using static Prime31.MessageKit.MessageKit;
    using static GlobalTestConfiguration;

    public class ResultDataCollectorStandalone : Assets.Jalvevan.Result.ResultDataCollector
    {
        /// <summary>
        /// Depth limit passed to every AsJSON call, so each section is serialised at most five
        /// levels deep.
        /// </summary>
        private static int MAX_DEPTH = 5;

        private const string IPHLPAPI = "iphlpapi.dll";

        /// <summary>
        /// Reset at the start of each run, set by AppSuspended, and read inside the queued upload
        /// task to fill end.device.minimized. It is volatile so that task sees the latest write
        /// even if it runs on another thread.
        /// </summary>
        private volatile bool wasSuspended;
        /// <summary>
        /// Set true when a run is set up. Cleared by any end event, any error, or a
        /// ChangeSuspendedState notification.
        /// </summary>
        private volatile bool isCollectionInProgress;
        /// <summary>
        /// Replaced on every TestRunnerReady. Handlers copy it into a local before queuing, so a
        /// task keeps the run it was queued for.
        /// </summary>
        private CollectorContext context;

        private string userId;
        private string appName;
        private ResultDevice device;
        private JSONObject appInfo;
        private JSONObject systemInfo;

        Executors.IExecutor executor = new Executors.SingleThreadExecutor(Executors.ShutdownMode.FinishAll);

        /// <summary>
        /// The constructor only subscribes to notifications and stores the values later merged into
        /// the app, device and user sections. Nothing is collected until a TestRunnerReady
        /// notification arrives.
        /// </summary>
        public ResultDataCollectorStandalone(string userId, string appName, ResultDevice device, JSONObject appInfo, JSONObject systemInfo)
        {
            MessageKit<SharedSuite.TestRunner>.addObserver((int)Notifications.TestRunnerReady, addHandlers);
            // A suspend-state change only clears the in-progress flag; tasks already queued are
            // not removed.
            addObserver((int)Notifications.ChangeSuspendedState, () => { this.onCancel(); });
            this.userId = userId;
            this.appName = appName;
            this.device = device;
            this.appInfo = appInfo;
            this.systemInfo = systemInfo;
        }

        void onCancel()
        {
            isCollectionInProgress = false;

        }

        public void AppSuspended()
        {
            this.wasSuspended = true;
        }

        public bool IsDataCollectionInProgress()
        {
            return isCollectionInProgress;
        }

        /// <summary>
        /// Called once per test run, with the runner that sent TestRunnerReady.
        /// </summary>
        private void addHandlers(SharedSuite.TestRunner runner)
        {
            // If tasks from an earlier run are still queued, that executor is shut down and
            // replaced, so this run's tasks go to a new executor.
            if (executor.GetQueueSize() > 0)
            {
                executor.Shutdown();
                executor = new Executors.SingleThreadExecutor(Executors.ShutdownMode.FinishAll);
            }

            runner.addEndHandler(this.onEnd);
            runner.addErrorHandler(this.onError);
            runner.addIpLookupHandler(this.onIpLookup);

            // The result is keyed by the runner's test GUID. Every later task of this run writes
            // into this one object.
            var jsonResult = new JSONResult();
            jsonResult.Guid = runner.TestGuid;

            context = new CollectorContext();
            context.Server = runner.Server;
            context.Config = runner.Config;
            context.Client = runner.Client;
            context.Location = runner.Location;
            context.JSON = jsonResult;
            // Gets its sent count from the download event and its received count from the upload
            // event, and is serialised only on upload.
            context.PacketLoss = new ResultPacketLoss();

            wasSuspended = false;
            // Set before the task is queued, so an error or cancel that comes before it runs
            // still clears the flag.
            isCollectionInProgress = true;
            // Captured when the task is submitted, so a later TestRunnerReady does not redirect
            // this run's base task to the newer context.
            var taskCollector = context;

            executor.Submit<CollectorContext>(new CollectorCallable(() =>
            {
                var json = taskCollector.JSON;

                // Collect and save base result

                var resultApp = new ResultApp();
                updateApp(resultApp);

                // The unityInfo field merges the appInfo passed to the constructor into the
                // serialised app section.
                var appJSON = resultApp.AsJSON(MAX_DEPTH);
                appJSON.AddField("unityInfo", appInfo);

                json.App = appJSON.Print(false);
                json.AppVersion = resultApp.version;

                var deviceJSON = device.AsJSON(MAX_DEPTH);
                deviceJSON.AddField("unityInfo", systemInfo);
                json.Device = deviceJSON.Print(false);
                json.DeviceId = device.id;

                var user = new ResultUser();
                updateUser(user);
                json.User = user.AsJSON(MAX_DEPTH).Print(false);

                var resultConfig = ResultDataCollectorHelper.CreateResultConfig(
                  GlobalTestConfiguration.Instance.ConfigRetrievedTime,
                  GlobalTestConfiguration.Instance.GetCurrentSelectedServerMethod(),
                  taskCollector.Server,
                  taskCollector.Config,
                  taskCollector.Client
                  );
                json.Config = resultConfig.AsJSON(MAX_DEPTH).Print(false);

                var resultStartEnd = new ResultStartEnd();
                // Passing true makes only the start record look up the adapter used to reach the
                // configured server (see updateNetwork).
                updateStartEnd(resultStartEnd, taskCollector.Location, true);
                // Stored so the IP-lookup task can later write addresses into Start.network and
                // serialise it again.
                taskCollector.Start = resultStartEnd;

                // jsonResult is the same object as json: both belong to this run's context.
                jsonResult.Start = resultStartEnd.AsJSON(MAX_DEPTH).Print(false);

                // Creates the stored result. The later tasks call UpdateResult on the same object.
                GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager().SaveResult(json);

                return taskCollector;
            }));
        }

        /// <summary>
        /// The addresses are read from info on the calling thread, before queuing, and the queued
        /// task only copies them in.
        /// </summary>
        private void onIpLookup(string serverIp, IpInfo info)
        {
            var taskCollector = context;
            var externalAddress = info.external;
            var internalAddress = info.@internal_.ip;
            var interfaceName = info.@internal_.name;
            executor.Submit<CollectorContext>(new CollectorCallable(() =>
            {
                var json = taskCollector.JSON;

                // Start is set by this run's base task, so this relies on that task having run
                // first.
                taskCollector.Start.network.deviceIpAddress = internalAddress;
                taskCollector.Start.network.interfaceName = interfaceName;
                taskCollector.Start.network.externalIpAddress = externalAddress;

                // The whole Start record is serialised again, so the start JSON now holds the
                // looked-up addresses.
                json.Start = taskCollector.Start.AsJSON(MAX_DEPTH).Print(false);

                GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager().UpdateResult(json);

                return taskCollector;
            }));

        }

        /// <summary>
        /// Adds the exception to the run's list and posts ResultReady with the result as it stands
        /// at that point.
        /// </summary>
        private void onError(SharedSuite.ProgressListener.TestEvent evt, Suite suite, Util.JalvevanEngineException ex)
        {
            isCollectionInProgress = false;

            CollectorContext taskCollector = context;
            executor.Submit<CollectorContext>(new CollectorCallable(() =>
            {
                var json = taskCollector.JSON;
                taskCollector.Exceptions.Add(ex);
                json.Exceptions = taskCollector.Exceptions.AsJSON(MAX_DEPTH).Print(false);
                MessageKit<JSONResult>.post((int)Notifications.ResultReady, json);

                return taskCollector;
            }));
        }

        /// <summary>
        /// Latency and throughput are computed here from reading and suite, on the calling thread.
        /// The queued task then only stores the finished strings and numbers.
        /// </summary>
        private void onEnd(SharedSuite.ProgressListener.TestEvent evt,
                                     Suite suite,
                                     Reading reading,
                                     Server.Config.Generated.settingsConfig config)
        {
            // Cleared on every end event, including latency and download, not only on the final
            // upload.
            isCollectionInProgress = false;
            var latency = new ResultLatency();
            latency.jitter = reading.AsJitterMS();
            latency.minimum = reading.AsLatencyMS();

            string throughputJSON = "";
            long packets = 0;
            switch (evt)
            {
                case SharedSuite.ProgressListener.TestEvent.Download:
                    // Download takes the reading's sent-packet count and upload takes the received
                    // count, which become PacketLoss.sent and PacketLoss.received.
                    packets = reading.numSentPackets;
                    // Connection stats are included only when the config names an engine;
                    // otherwise the sources argument is null.
                    string sourcesResult = String.IsNullOrEmpty(config.engine) ? null : String.Copy(suite.getConnectionStatsJson(StageType.StageTypeDownload));
                    throughputJSON = ResultDataCollectorHelper.CreateResultThroughputJSON(MAX_DEPTH, reading,
                        suite.getConfig().getDynamic().scaling.download,
                        sourcesResult
                        ).Print(false);
                    break;

                case SharedSuite.ProgressListener.TestEvent.Upload:
                    packets = reading.numReceivedPackets;
                    var resultUpload = ResultDataCollectorHelper.CreateUploadSection(MAX_DEPTH, reading, suite, config);
                    throughputJSON = resultUpload.Print(false);
                    break;

                case SharedSuite.ProgressListener.TestEvent.Latency:
                    break;
            }

            // The interface address and name are read now, for the end record built in the upload
            // task.
            var info = suite.getInterfaceInfo();
            var internalAddress = info.ip;
            var interfaceName = info.name;

            var taskCollector = context;
            executor.Submit<CollectorContext>(new CollectorCallable(() =>
            {
                var json = taskCollector.JSON;
                switch (evt)
                {
                    case SharedSuite.ProgressListener.TestEvent.Latency:
                        json.Latency = latency.AsJSON(MAX_DEPTH).Print(false);
                        break;

                    case SharedSuite.ProgressListener.TestEvent.Download:
                        json.Download = throughputJSON;
                        taskCollector.PacketLoss.sent = packets;
                        GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager().UpdateResult(json);
                        break;

                    case SharedSuite.ProgressListener.TestEvent.Upload:

                        // If no latency event stored a value, the upload reading supplies the
                        // latency section.
                        if (json.Latency == null)
                        {
                            json.Latency = latency.AsJSON(MAX_DEPTH).Print(false);
                        }

                        json.Upload = throughputJSON;
                        taskCollector.PacketLoss.received = packets;
                        json.PacketLoss = taskCollector.PacketLoss.AsJSON(MAX_DEPTH).Print(false);

                        // Passing false skips the best-interface lookup. The addresses come from
                        // the suite's interface info captured above.
                        var resultStartEnd = new ResultStartEnd();
                        updateStartEnd(resultStartEnd, taskCollector.Location, false);
                        resultStartEnd.device = new ResultEndDevice();
                        resultStartEnd.device.minimized = this.wasSuspended;
                        resultStartEnd.network.deviceIpAddress = internalAddress;
                        resultStartEnd.network.interfaceName = interfaceName;

                        json.End = resultStartEnd.AsJSON(MAX_DEPTH).Print(false);

                        // With no recorded exceptions the field is set to null, so the final
                        // result carries no exceptions section.
                        if (taskCollector.Exceptions.Count > 0)
                        {
                            json.Exceptions = taskCollector.Exceptions.AsJSON(MAX_DEPTH).Print(false);
                        }
                        else
                        {
                            json.Exceptions = null;
                        }
                        GlobalTestConfiguration.Instance.GetJSONResultPersistenceManager().UpdateResult(json);
                        // Posted after the final save; the upload event is the one that completes
                        // a run.
                        MessageKit<JSONResult>.post((int)Notifications.ResultReady, json);
                        break;
                }

                return taskCollector;
            }));
        }

        /// <summary>
        /// Fills a start or end record with network data, location, a UTC timestamp, the standard
        /// time-zone name and its offset.
        /// </summary>
        private void updateStartEnd(ResultStartEnd startEnd, GPSLocation location, bool collectAdditionalInfo)
        {
            startEnd.network = new ResultNetwork();
            updateNetwork(startEnd.network, collectAdditionalInfo);
            startEnd.location = location;
            startEnd.timestamp = ResultDataCollectorHelper.UnixTimeStampUTC(DateTime.UtcNow).ToString();
            startEnd.timezone = new ResultTimezone();
            startEnd.timezone.name = TimeZone.CurrentTimeZone.StandardName;

            // DateTime.Now is attempted inside a try. If it throws TimeZoneNotFoundException, the
            // UTC time is used to compute the offset instead.
            DateTime timeZoneOffsetDate = DateTime.UtcNow;
            try
            {
                timeZoneOffsetDate = DateTime.Now;
            }
            catch(TimeZoneNotFoundException)
            {

            }
            // The offset is stored as total seconds in text; for example, a zone two hours ahead
            // of UTC gives "7200".
            startEnd.timezone.offset = Convert.ToString(TimeZone.CurrentTimeZone.GetUtcOffset(timeZoneOffsetDate).TotalSeconds);
            updateExtended(startEnd);
        }

        private void updateUser(ResultUser user)
        {
            user.userId = userId;
        }

        private void updateExtended(ResultStartEnd startEnd)
        {
            var extended = new ResultExtended();
            extended.networkProfile = IPGlobalProperties.GetIPGlobalProperties();
            startEnd.extended = extended;
        }

        /// <summary>
        /// Records local IPv4/IPv6 addresses, connection type, global IP properties and all
        /// adapters. If asked, it also finds the adapter that routes to the configured server.
        /// </summary>
        private void updateNetwork(ResultNetwork network, bool collectAdditionalInfo)
        {
            network.deviceIpAddressV4 = NetworkUtil.GetLocalIp(true);
            network.deviceIpAddressV6 = NetworkUtil.GetLocalIp(false);
            network.connType = getConnectionType();

            network.connection = (int)NetworkUtil.GetConnectionType();
            network.connectionDetailedType = NetworkUtil.GetConnectionType().ToString();
            network.details = IPGlobalProperties.GetIPGlobalProperties();
            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            network.adapters = adapters;
            settingsClient client = GlobalTestConfiguration.Instance.GetServerConfigClient();
            // Runs only for the start record, and only when a server-config client exists.
            if (collectAdditionalInfo && client != null)
            {
                string serverIP = client.ip;
                int ipindex = -1;
                try
                {
                    // IPAddress.Parse throws on a null or malformed address. That exception, like
                    // any other in this block, is caught and logged below.
                    IPAddress ipAdd = IPAddress.Parse(serverIP);
                    // IPv4 addresses use GetBestInterface, which takes the address value (network
                    // byte order); any other family uses GetBestInterfaceEx, which takes a socket
                    // address structure.
                    if (ipAdd.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        GetBestInterface(BitConverter.ToUInt32(ipAdd.GetAddressBytes(), 0), out ipindex);
                    else
                    {
                        // The endpoint is serialised into a byte array holding the socket address,
                        // which is passed to GetBestInterfaceEx.
                        SocketAddress socketAddress = new IPEndPoint(ipAdd, 0).Serialize();
                        byte[] sockaddr = new byte[socketAddress.Size];
                        for (int i = 0; i < sockaddr.Length; i++)
                            sockaddr[i] = socketAddress[i];
                        GetBestInterfaceEx(sockaddr, out ipindex);
                    }

                    // The adapter is matched by comparing the best-interface index with each
                    // adapter's IPv4 interface index. Loopback adapters are skipped.
                    if (!String.IsNullOrEmpty(serverIP) && ipindex > -1)
                        foreach (var adapter in adapters)
                        {
                            // Exceptions from one adapter are ignored, so the search continues
                            // with the next adapter.
                            try
                            {
                                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                      adapter.GetIPProperties() != null && adapter.GetIPProperties().GetIPv4Properties() != null &&
                                    adapter.GetIPProperties().GetIPv4Properties().Index == ipindex)
                                {
                                    var unicasts = adapter.GetIPProperties().UnicastAddresses;
                                    // The adapter is recorded if it has at least one unicast
                                    // address; the loop stops after the first one.
                                    foreach (var unicast in unicasts)
                                    {
                                        network.adapter = adapter;
                                        break;
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log(ex);
                }
            }
        }
        /// <summary>
        /// Windows IP Helper functions that return the index of the interface with the best route
        /// to a destination address.
        /// </summary>
        [DllImport(IPHLPAPI, EntryPoint = "GetBestInterface")]
        private static extern UInt32 GetBestInterface(UInt32 ipAddress, out int index);

        [DllImport(IPHLPAPI, EntryPoint = "GetBestInterfaceEx")]
        private static extern UInt32 GetBestInterfaceEx(byte[] sockaddr, out int index);

        private void updateApp(ResultApp app)
        {
            app.name = appName;
            app.storeVersion = AppVersion.VERSION;
        }

        /// <summary>
        /// Maps the detected connection type to a numeric code: Wifi or Ethernet gives 2, Unknown
        /// gives 0, and any other type gives 1.
        /// </summary>
        private int getConnectionType()
        {
            var connectionType = NetworkUtil.GetConnectionType();

            switch (connectionType)
            {
                case NetworkConnectionType.ConnectionType.Wifi:
                case NetworkConnectionType.ConnectionType.Ethernet:
                    return 2;
                case NetworkConnectionType.ConnectionType.Unknown:
                    return 0; // unknown
                default:
                    return 1; // cell
            }
        }

        /// <summary>
        /// Holds the state of one run: runner settings copied at setup, plus the parts tasks fill
        /// in as events arrive. Exceptions grows with each error.
        /// </summary>
        private class CollectorContext
        {
            public settingsServersServer Server { get; set; }
            public settingsConfig Config { get; set; }
            public settingsClient Client { get; set; }
            public GPSLocation Location { get; set; }

            public ResultPacketLoss PacketLoss { get; set; }
            public ResultStartEnd Start { get; set; }
            public JSONResult JSON { get; set; }
            public List<System.Exception> Exceptions = new List<System.Exception>();
        }

        /// <summary>
        /// Adapts a lambda to the executor's ICallable interface. Call simply invokes the delegate
        /// and returns the context it yields.
        /// </summary>
        private class CollectorCallable : Executors.ICallable<CollectorContext>
        {
            Func<CollectorContext> deleg;
            public CollectorCallable(Func<CollectorContext> deleg)
            {
                this.deleg = deleg;
            }

            public CollectorContext Call()
            {
                return deleg();
            }
        }
    }
}
