/*
 * Reads the machine's network interfaces to report a local IP address and a coarse connection
 * type. Both methods skip interfaces that are down and the loopback interface. Both return a
 * default when nothing matches or when NetworkInformationException is thrown.
 */
using Jalvevan.Store.DataModel;
using System.Net.NetworkInformation;
using UnityEngine;

namespace Assets.Jalvevan.Util
{
    public class NetworkUtil
    {
        /// <summary>
        /// With the default false, the method looks for IPv6 addresses; pass true for IPv4. Each
        /// match overwrites the one before it, so the last matching address in enumeration order
        /// wins. The result is null if none is found.
        /// </summary>
        public static string GetLocalIp(bool isIPV4 = false)
        {
            string networkLocalIp = null;
            try
            {
                foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Discard inactive connections and loopback interface
                    if (item.OperationalStatus != OperationalStatus.Up || item.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (isIPV4 && ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            networkLocalIp = ip.Address.ToString();
                        }
                        else if (!isIPV4 && ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                        {
                            networkLocalIp = ip.Address.ToString();
                        }
                    }
                }
            }
            catch (NetworkInformationException) { }
            return networkLocalIp;
        }

        /// <summary>
        /// The last up, non-loopback interface whose type is listed decides the result. With
        /// Ethernet enumerated before Wireless80211, the result is Wifi. Types that are not listed,
        /// such as Ppp or Tunnel, leave the earlier value, and the result is Unknown if none match.
        /// </summary>
        public static global::Jalvevan.Store.DataModel.NetworkConnectionType.ConnectionType GetConnectionType()
        {
            NetworkConnectionType.ConnectionType result = NetworkConnectionType.ConnectionType.Unknown;
            try
            {
                foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Discard inactive connections and loopback interface
                    if (item.OperationalStatus != OperationalStatus.Up || item.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;

                    switch (item.NetworkInterfaceType)
                    {
                        // All these wired types, including ISDN and every DSL variant, are
                        // reported as Ethernet.
                        case NetworkInterfaceType.Ethernet:
                        case NetworkInterfaceType.BasicIsdn:
                        case NetworkInterfaceType.PrimaryIsdn:
                        case NetworkInterfaceType.Ethernet3Megabit:
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.Isdn:
                        case NetworkInterfaceType.FastEthernetFx:
                        case NetworkInterfaceType.AsymmetricDsl:
                        case NetworkInterfaceType.RateAdaptDsl:
                        case NetworkInterfaceType.SymmetricDsl:
                        case NetworkInterfaceType.VeryHighSpeedDsl:
                        case NetworkInterfaceType.GigabitEthernet:
                        case NetworkInterfaceType.MultiRateSymmetricDsl:
                            result = NetworkConnectionType.ConnectionType.Ethernet;
                            break;
                        case NetworkInterfaceType.Wireless80211:
                            result = NetworkConnectionType.ConnectionType.Wifi;
                            break;
                    }
                }
            }
            catch (NetworkInformationException) { }
            return result;
        }
    }
}
