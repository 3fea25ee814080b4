using System;
using System.Xml.Serialization;

namespace Jalvevan.Server.Config.Generated
{
    /// <summary>
    /// Root of the server config document (config.php), read with XmlSerializer. Every value is
    /// an attribute on its element.
    /// </summary>
    [XmlRoot("settings")]
    public class settings
    {
        public settingsClient client;
        public settingsConfig config;
        public settingsServers servers;
        public settingsTraceroute traceroute;
        public settingsPacketLoss packetloss;
        public settingsResultUpload resultupload;
    }

    /// <summary>
    /// The caller as the config server sees it: address, IP location and provider.
    /// </summary>
    public class settingsClient
    {
        [XmlAttribute] public string ip;
        [XmlAttribute] public string lat;
        [XmlAttribute] public string lon;
        [XmlAttribute] public string isp;
        [XmlAttribute] public string ispId;
    }

    public class settingsConfig
    {
        [XmlAttribute] public string tag;
        [XmlAttribute] public string engine;
        [XmlAttribute] public long downloadThreadCount;
        [XmlAttribute] public long uploadThreadCount;
        [XmlAttribute] public bool enableServerUploadMeasurement;
        public settingsConfigDynamic dynamic;
    }

    /// <summary>
    /// Dynamic stop and connection scaling parameters.
    /// </summary>
    public class settingsConfigDynamic
    {
        [XmlAttribute] public bool endStopEnabled;
        [XmlAttribute] public bool endReportEnabled;
        [XmlAttribute] public bool loggingEnabled;
        [XmlAttribute] public bool stopUseAverage;
        [XmlAttribute] public long femaPeriod;
        [XmlAttribute] public long semaPeriod;
        [XmlAttribute] public long stopCount;
        [XmlAttribute] public long stopDelta;
        [XmlAttribute] public bool enableDownloadConnScaling;
        [XmlAttribute] public long downloadConnScalingMinLatency;
        [XmlAttribute] public long downloadConnScalingMinBandwidth;
        [XmlAttribute] public long downloadConnScalingWindowSize;
        [XmlAttribute] public long downloadMaxConnections;
        [XmlAttribute] public bool enableUploadConnScaling;
        [XmlAttribute] public long uploadConnScalingMinLatency;
        [XmlAttribute] public long uploadConnScalingMinBandwidth;
        [XmlAttribute] public long uploadConnScalingWindowSize;
        [XmlAttribute] public long uploadMaxConnections;
    }

    public class settingsServers
    {
        [XmlElement("server")] public settingsServersServer[] server;
    }

    /// <summary>
    /// One test server. Two servers are equal when their ids are, so a favourite loaded from the
    /// database matches the config's entry.
    /// </summary>
    public class settingsServersServer
    {
        [XmlAttribute] public string id;
        [XmlAttribute] public string name;
        [XmlAttribute] public string sponsor;
        [XmlAttribute] public string lat;
        [XmlAttribute] public string lon;
        [XmlAttribute] public string host;
        [XmlAttribute] public string url;

        public override bool Equals(object obj)
        {
            settingsServersServer other = obj as settingsServersServer;
            return other != null && String.Equals(id, other.id);
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }

    public class settingsTraceroute
    {
    }

    public class settingsPacketLoss
    {
    }

    public class settingsResultUpload
    {
        [XmlAttribute] public string url;
    }
}
