using System;

namespace Jalvevan.Store.DataModel
{
    /// <summary>
    /// Classifies connection types into the Wifi, Ethernet, Cellular and Unknown groups used when
    /// showing and storing results.
    /// </summary>
    public static class NetworkConnectionType
    {
        public enum ConnectionType
        {
            Unknown,    // Unknown Connection
            Cell,       // Generic Cell Connection
            Wifi,       // 802.11 Wi-Fi Connection
            Gprs,       // Cellular networks using GSM technology
            Edge,       // Cellular networks using GSM technology
            Umts,       // Cellular networks using WCDMA technology
            Cdma,       // Cellular networks using CDMA technology
            Evdo0,      // Cellular networks using Evolution Data Optimized version 0 technology
            EvdoA,      // Cellular networks using Evolution Data Optimized version A technology
            OnexRTT,    // Cellular networks using 1xRTT technology
            Hsdpa,      // Cellular networks using High Speed Downlink Packet Access technology
            Hspa,       // Cellular networks using High Speed Packet Access technology
            Hspap,      // Cellular networks using High Speed Packet Access technology
            Iden,       // Cellular networks using Intergrated Digital Enhanced Network technology
            Ehrpd,      // Cellular networks using Evolved High Rate Packet Data technology
            EvdoB,      // Cellular networks using Evolution Data Optimized version B technology
            Lte,        // Cellular networks using Long Term Evolution technology
            Hsupa,      // Cellular networks using High Speed Uplink Packet Access technology
            WiMax,      // Cellular networks using WiMax technology
            Ethernet    // An Ethernet network Connection
        }

        /// <summary>
        /// Every value other than Wifi and Unknown counts as cellular, so Ethernet also returns
        /// true here; check isEthernet first where that matters.
        /// </summary>
        public static bool isCell(ConnectionType connectionType)
        {
            return !(connectionType == ConnectionType.Wifi || connectionType == ConnectionType.Unknown);
        }

        public static bool isWifi(ConnectionType connectionType)
        {
            return connectionType == ConnectionType.Wifi;
        }

        public static bool isEthernet(ConnectionType connectionType)
        {
            return connectionType == ConnectionType.Ethernet;
        }

        /// <summary>
        /// Ethernet gets its own label, but every other non-Wifi, non-Unknown value (including
        /// WiMax) falls to "Cellular".
        /// </summary>
        public static String AsString(ConnectionType type)
        {
            switch (type)
            {
                case ConnectionType.Wifi:
                    return "Wifi";
                case ConnectionType.Ethernet:
                    return "Ethernet";
                case ConnectionType.Unknown:
                    return "Unknown";
                default:
                    return "Cellular";
            }
        }
    }

    /// <summary>
    /// Field names are the JSON keys only for Unity serialization; the result table stores these as
    /// "name"/"sponsor" objects instead.
    /// </summary>
    [Serializable]
    public class SecondaryServer
    {
        public string mServerName;
        public string mSponsor;

        public SecondaryServer(string serverName, string sponsor)
        {
            this.mServerName = serverName;
            this.mSponsor = sponsor;
        }

        public string getServerName()
        {
            return this.mServerName;
        }

        public string getSponsor()
        {
            return this.mSponsor;
        }
    }
}
