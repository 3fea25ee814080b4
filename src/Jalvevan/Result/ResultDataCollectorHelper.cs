/*
 * Builds the pieces of a test result record: a config summary from the server settings, throughput
 * JSON from speed readings, and an upload section that may hold both client- and server-measured
 * values. CreateUploadSection calls CreateResultThroughputJSON for each upload reading. That
 * method adds stop and scaling sub-objects only when the reading stopped early or scaling was
 * enabled. CreateResultConfig takes its retrieval time from UnixTimeStampUTC, and the remaining
 * classes are plain field holders for the record's sections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Jalvevan.Extensions;
using Jalvevan.SharedSuite;
using static Jalvevan.SharedSuite.ProgressListener;
using Jalvevan.SharedSuite.Generated;
using Jalvevan.Util;
using Jalvevan.Server.Config.Generated;
using Jalvevan.Store.DataModel;

namespace Jalvevan.Result
{
    public class ResultDataCollectorHelper
    {
        public static ResultConfig CreateResultConfig(DateTime timestamp,
                                                      GlobalTestConfiguration.SelectedServerMethod method, 
                                                      settingsServersServer server, 
                                                      settingsConfig config, 
                                                      settingsClient client)
        {
            // Milliseconds since the Unix epoch, as text. For example, 1970-01-01 00:00:02 UTC
            // becomes 2000.
            string retrievedAt = UnixTimeStampUTC(timestamp).ToString();
            ResultConfig resultConfig = new ResultConfig()
            {
                server = new ResultServer()
                {
                    id = server.id,
                    selectionMethod = method.ToString()
                },
                externalIp = client.ip,
                retrievedAt = retrievedAt,
                testMethod = "tcp",
                configTag = config.tag
            };

            // stop stays null unless the dynamic config enables stopping or reporting. Either flag
            // alone is enough to fill every stop field.
            resultConfig.stop = null;
            if (config.dynamic.endStopEnabled || config.dynamic.endReportEnabled)
            {
                resultConfig.stop = new ResultStopConfig()
                {
                    femaPeriod = config.dynamic.femaPeriod,
                    semaPeriod = config.dynamic.semaPeriod,
                    stopCount = config.dynamic.stopCount,
                    stopDelta = config.dynamic.stopDelta,
                    stopEnabled = config.dynamic.endStopEnabled,
                    reportEnabled = config.dynamic.endReportEnabled,
                    loggingEnabled = config.dynamic.loggingEnabled,
                    useAverageForStopCalculation = config.dynamic.stopUseAverage
                };
            }

            // startConns always records the configured thread count. scaling is filled only when
            // connection scaling is enabled for that direction and otherwise stays null; upload
            // below follows the same rule with its own settings.
            resultConfig.download = new ResultThroughputConfig()
            {
                startConns = config.downloadThreadCount,
                scaling = null
            };

            if (config.dynamic.enableDownloadConnScaling)
            {
                resultConfig.download.scaling = new ResultScalingConfig()
                {
                    enabled = config.dynamic.enableDownloadConnScaling,
                    minLatencyToEnable = config.dynamic.downloadConnScalingMinLatency,
                    minBandwidthToEnable = config.dynamic.downloadConnScalingMinBandwidth,
                    estimatedWindowSize = config.dynamic.downloadConnScalingWindowSize,
                    maxConnections = config.dynamic.downloadMaxConnections
                };
            }

            resultConfig.upload = new ResultThroughputConfig()
            {
                startConns = config.uploadThreadCount,
                scaling = null
            };

            if (config.dynamic.enableUploadConnScaling == true)
            {
                resultConfig.upload.scaling = new ResultScalingConfig()
                {
                    enabled = config.dynamic.enableUploadConnScaling,
                    minLatencyToEnable = config.dynamic.uploadConnScalingMinLatency,
                    minBandwidthToEnable = config.dynamic.uploadConnScalingMinBandwidth,
                    estimatedWindowSize = config.dynamic.uploadConnScalingWindowSize,
                    maxConnections = config.dynamic.uploadMaxConnections
                };
            }

            return resultConfig;
        }

        public static JSONObject CreateResultThroughputJSON(int max_depth, Reading reading, ConnectionScaling scalingConfig, string downloadConnectionStats)
        {
            // The reading's bandwidth is stored as speed. The same bytes, elapsed and speed shape
            // is reused for the stop sub-object below.
            JSONObject jsonObject = new ResultThroughput()
                                    {
                                        bytes = reading.bytes,
                                        elapsed = reading.elapsed,
                                        speed = reading.bandwidth
                                    }.AsJSON(max_depth);

            if (!string.IsNullOrEmpty(downloadConnectionStats))
            {
                JSONObject downloadStats = null;
                try
                {
                    // Each top-level field of the parsed stats is copied onto the throughput
                    // object under its own key.
                    downloadStats = new JSONObject(downloadConnectionStats, 100, false, false);

                    foreach (string key in downloadStats.keys)
                    {
                        jsonObject.AddField(key, downloadStats.GetField(key));
                    }
                }
                catch (System.Exception e)
                { 
                    // A parse or copy error is only reported through addDevMessage. The object is
                    // still returned, along with any fields copied before the error.
                    Jalvevan.Analytics.AnalyticsFactory.addDevMessage(e.ToString());
                }
            }

            DynamicStopReading dynamicStopReading = reading.dynamicStop;
            // The stop object records the bytes, time and speed where the dynamic stop triggered,
            // and it is added only when the stop did trigger.
            if (dynamicStopReading.stopped)
            {
                jsonObject.AddField("stop", new ResultThroughput()
                {
                    bytes = dynamicStopReading.bytes,
                    elapsed = dynamicStopReading.elapsed,
                    speed = dynamicStopReading.bandwidth
                }.AsJSON(max_depth));
            }

            // Whether scaling is reported depends on the suite's scaling config, not on the
            // reading. finalConns is the reading's numConnections.
            if (scalingConfig.enabled)
            {
                jsonObject.AddField("scaling", new ResultScaling()
                {
                    finalConns = reading.numConnections
                }.AsJSON(max_depth));
            }

            return jsonObject;
        }

        public static JSONObject CreateUploadSection(int MAX_DEPTH, Reading reading, Suite suite, settingsConfig config)
        {
            // Primary names the server only when a secondary reading exists and this flag is on.
            // For example, with a secondary reading and the flag off, a server section is still
            // added but primary stays client.
            bool useServerMethod = config.enableServerUploadMeasurement;

            JSONObject uploadSection = new JSONObject();

            // No connection stats are passed for upload, so these sections hold only the reading's
            // own fields plus stop and scaling.
            JSONObject clientSection = CreateResultThroughputJSON(MAX_DEPTH, reading, suite.getConfig().getDynamic().scaling.upload, null); 
            uploadSection.AddField("client", clientSection);
            if (null != reading.secondaryReading)
            {
                JSONObject serverSection = CreateResultThroughputJSON(MAX_DEPTH, reading.secondaryReading, suite.getConfig().getDynamic().scaling.upload, null); 
                uploadSection.AddField("server", serverSection);

                uploadSection.AddField("primary", (useServerMethod) ? "server" : "client");
            }
            else
            {
                uploadSection.AddField("primary", "client");
            }

            return uploadSection;
        }

        public static long UnixTimeStampUTC(DateTime time)
        {
            // DateTime subtraction ignores Kind, so the Unspecified epoch acts as UTC.
            // ToUniversalTime treats a Local or Unspecified input as local time first, and the
            // cast drops fractional milliseconds.
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        public static bool GetServerUploadEnabled(VectorStageConfig configs)
        {
            bool useServerMethod = false;

            // Each upload stage overwrites the flag, so the last upload stage in the vector
            // decides. With no upload stage the result is false.
            foreach (StageConfig config in configs)
            {
                if (config.type == StageType.StageTypeUpload)
                {
                    useServerMethod = (config.primaryMeasureMethod == BandwidthMeasureMethod.BandwidthMeasureMethodServer);
                }
            }

            return useServerMethod;
        }
    }

    public class ResultApp
    {
        public string version;
        public string name;
        public string storeVersion;

        public ResultApp()
        {
            // Only version is filled here; name and storeVersion stay null until a caller sets
            // them.
            version = AppVersion.VERSION;
        }
    }

    public class ResultDevice
    {
        /// <summary>
        /// platform defaults to windows; every other field is null until filled.
        /// </summary>
        public string platform = "windows";
        public string systemFamily;
        public string version;
        public string architecture;
        public string manufacturer;
        public string model;
        public string id;
    }

    public class ResultUser
    {
        public string userId;
    }

    public class ResultServer
    {
        public string id;
        public string selectionMethod;
    }

    /// <summary>
    /// stop and each direction's scaling are null when the matching feature is disabled, so readers
    /// must expect those sections to be missing.
    /// </summary>
    public class ResultConfig
    {
        public string retrievedAt;
        public ResultServer server;
        public ResultStopConfig stop;
        public ResultThroughputConfig download;
        public ResultThroughputConfig upload;
        /// <summary>
        /// Defaults to tcp; CreateResultConfig also sets it explicitly.
        /// </summary>
        public string testMethod = "tcp";
        public string externalIp;
        public string configTag;
    }

    public class ResultStopConfig
    {
        public long femaPeriod;
        public long semaPeriod;
        public long stopCount;
        public long stopDelta;
        public bool stopEnabled;
        public bool reportEnabled;
        public bool loggingEnabled;
        public bool useAverageForStopCalculation;
    }

    public class ResultThroughputConfig
    {
        public long startConns;
        public ResultScalingConfig scaling;
    }

    public class ResultScalingConfig
    {
        public bool enabled;
        public long minLatencyToEnable;
        public long minBandwidthToEnable;
        public long estimatedWindowSize;
        public long maxConnections;
    }

    public class ResultNetwork
    {
        public int connType;
        public int connection;
        public string connectionDetailedType;
        public System.Object details;
        public string deviceIpAddressV4;
        public string deviceIpAddressV6;
        public string interfaceName;
        public string deviceIpAddress;
        public string externalIpAddress;
        public ResultNetworkWifi wifi;
        public System.Object adapter;
        public System.Object adapters;
    }

    public class ResultNetworkWifi
    {
        public string bssid;
        public string ssid;
        public System.Object scan; 
    }

    public class ResultEndDevice
    {
        public bool minimized;
    }

    /// <summary>
    /// Filled from a Reading's bytes, elapsed and bandwidth, both for the whole measurement and for
    /// its dynamic stop point.
    /// </summary>
    public class ResultThroughput
    {
        public long bytes;
        public long elapsed;
        public long speed;
    }

    public class ResultScaling
    {   
        public long finalConns;
    }

    public class ResultUtilization
    {
        public int CPU;
        public int MEM; 
    }

    public class ResultStartEnd
    {
        public ResultEndDevice device;
        public GPSLocation location;
        public string timestamp;
        public ResultTimezone timezone;
        public ResultNetwork network;
        public ResultExtended extended;
        public ResultUtilization utilization;
    }

    public class ResultTimezone
    {
        public string name;
        public string offset;
    }

    public class ResultExtended
    {
        public System.Object networkProfile;
        public System.Object connectionCost;
        public System.Object dataPlanStatus;
        public List<string> networkNames;
        public string wwanConnectionProfileDetails;
        public System.Object signalBars;
        public System.Object hostNames;
        public System.Object connectionProfiles;
        public System.Object lanIdentifiers;
        public System.Object versionInfo;
        public string deviceForm;
        public System.Object packageCurrent;
        public System.Object clientDeviceInformation;
    }

    public class ResultLatency
    {   
        public float minimum;
        public float jitter;
    }

    public class ResultPacketLoss
    {   
        public long sent;
        public long received;
    }
} //Jalvevan.Result
