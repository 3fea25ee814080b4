/*
 * Holds one test run's results as an SQLite row, plus read-only values derived from the stored
 * fields on each access. The [Ignore] properties are not stored; samples and secondary servers are
 * persisted only as the JSON string columns, which their array properties parse on every get and
 * rebuild on every set. ThroughputSample is one elapsed-time and byte-count pair, written into
 * those sample strings with JsonUtility.
 */
using SQLite;
using System;
using System.Linq;
using UnityEngine;
using Jalvevan.Extensions;

namespace Jalvevan.Store.DataModel
{
    /// <summary>
    /// Generic container for a result from a jalvevan exectution that can store results attributes (saved attributes)
    /// as well as derived metrics
    /// </summary>
    public class JalvevanResult
    {
        // Result-defining fields
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string Guid { get; set; }

        public NetworkConnectionType.ConnectionType connectionType { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public float Accuracy { get; set; }

        [Indexed]
        public long Download { get; set; }

        public long DownloadBytes { get; set; }

        public long Upload { get; set; }

        public long UploadBytes { get; set; }

        /// <summary>
        /// LatencyMS divides this by 1000, so a stored 25000 reads as 25.
        /// </summary>
        public long Latency { get; set; }
        public long ServerId { get; set; }

        public String ServerName { get; set; }

        public String ClientName { get; set; }

        public String Sponsor { get; set; }

        public String ServerUrl { get; set; }

        /// <summary>
        /// JitterMS also divides by 1000, so 4000 reads as 4.
        /// </summary>
        public float Jitter { get; set; }

        public long PacketsSent { get; set; }

        public long PacketsReceived { get; set; }

        [Indexed]
        public DateTime StartedDate { get; set; }

        public DateTime EndedDate { get; set; }

        public string PreDeviceIp { get; set; }

        public String PublicIp { get; set; }

        public String ExternalIp { get; set; }

        public String InternalIp { get; set; }

        public String downloadSamples { get; set; }

        public String uploadSamples { get; set; }

        public String downloadSecondaryServers { get; set; }

        public long ResultId { get; set; }

        public LocationSource LocationSrc { get; set; }

        // Derived metrics (not saved)
        [Ignore]
        public float LatencyMS => Latency / 1000f;

        /// <summary>
        /// The factor of 8 treats Download as bytes per second and the result as decimal megabits;
        /// for example, 2,500,000 gives 8 × 2,500,000 / 1,000,000 = 20.
        /// </summary>
        [Ignore]
        public float DownloadMbps => (8f * Download) / 1000000;

        [Ignore]
        public float UploadMbps => (8f * Upload) / 1000000;

        /// <summary>
        /// Decimal megabytes, not binary: 1,500,000 bytes reads as 1.5.
        /// </summary>
        [Ignore]
        public float DownloadMB => (float) DownloadBytes / 1000000;

        [Ignore]
        public float UploadMB => (float) UploadBytes / 1000000;

        [Ignore]
        public float JitterMS => Jitter / 1000;

        /// <summary>
        /// When nothing was sent, the result is 0 rather than a division by zero; otherwise, for
        /// example, 200 sent and 190 received gives (10 / 200) × 100 = 5.
        /// </summary>
        [Ignore]
        public float PacketlossPercentage => PacketsSent == 0 ? 0 : ((float) (PacketsSent - PacketsReceived) / PacketsSent) * 100;

        [Ignore]
        public SecondaryServer[] DownloadSecondaryServers
        {
            get
            {
                // A null or empty column yields null, not an empty array, so callers must check
                // for null.
                if (string.IsNullOrEmpty(this.downloadSecondaryServers))
                {
                    return null;
                }
                JSONObject serversJSON = new JSONObject(this.downloadSecondaryServers);
                SecondaryServer[] servers = new SecondaryServer[serversJSON.Count];
                for (int i = 0; i < serversJSON.Count; i++)
                {
                    JSONObject serverJSON = serversJSON[i];
                    string serverName;
                    // A missing name or sponsor field falls back to the empty string given as the
                    // default.
                    serverJSON.GetField(out serverName, "name", "");
                    string sponsor;
                    serverJSON.GetField(out sponsor, "sponsor", "");
                    servers[i] = new SecondaryServer(serverName, sponsor);
                }
                return servers;
            }
            set
            {
                // The array is built by hand, with a comma only between elements, so two servers
                // give [a,b] and an empty array gives []. The value must not be null.
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                stringBuilder.Append("[");
                for (int i = 0; i < value.Length; i++)
                {
                    SecondaryServer secondaryServer = value[i];
                    JSONObject serverJSON = new JSONObject();
                    serverJSON.AddField("name", secondaryServer.getServerName());
                    serverJSON.AddField("sponsor", secondaryServer.getSponsor());
                    stringBuilder.Append(serverJSON.Print(false));
                    if (i + 1 < value.Length)
                    {
                        stringBuilder.Append(",");
                    }
                }
                stringBuilder.Append("]");
                this.downloadSecondaryServers = stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Reading goes through the getJsonArray extension, while writing joins each sample's
        /// JsonUtility JSON into an array (JsonUtility writes no top-level array), so the stored
        /// format must match what that extension parses.
        /// </summary>
        [Ignore]
        public ThroughputSample[] DownloadSamples
        {
            get
            {
                return this.downloadSamples.getJsonArray<ThroughputSample>();
            }
            set
            {
                // The setter replaces the whole stored string, and the value must not be null.
                this.downloadSamples = "[" + string.Join(",", value.Select(sample => JsonUtility.ToJson(sample))) + "]";
            }
        }

        [Ignore]
        public ThroughputSample[] UploadSamples
        {
            get
            {
                return this.uploadSamples.getJsonArray<ThroughputSample>();
            }
            set
            {
                this.uploadSamples = "[" + string.Join(",", value.Select(sample => JsonUtility.ToJson(sample))) + "]";
            }
        }

        /// <summary>
        /// Unknown is the first member, so a row whose LocationSrc was never set reads as Unknown.
        /// </summary>
        public enum LocationSource
        {
            Unknown,
            Gps,
            Ip
        }
    }

    /// <summary>
    /// Fields are private and marked [SerializeField], so JsonUtility writes them.
    /// </summary>
    [Serializable]
    public class ThroughputSample
    {
        /// <summary>
        /// These field names are the keys that JsonUtility writes into the stored sample strings.
        /// Renaming them changes the stored format, and samples already saved in existing rows
        /// would no longer map back.
        /// </summary>
        [SerializeField]
        private long mElapsedTimeMillis;

        [SerializeField]
        private long mTotalBytes;

        public ThroughputSample(long elapsedTimeMillis, long totalBytes)
        {
            this.mElapsedTimeMillis = elapsedTimeMillis;
            this.mTotalBytes = totalBytes;
        }

        public long getElapsedTimeMillis()
        {
            return this.mElapsedTimeMillis;
        }

        public long getTotalBytes()
        {
            return this.mTotalBytes;
        }
    }
}
