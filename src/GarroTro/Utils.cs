/*
 * Static helpers for IPv4 addresses. One checks a string's dotted format, and two search the
 * machine's network adapters: one finds the subnet mask for a known address, the other finds the
 * address of an adapter by its name. Both searches throw when nothing matches instead of returning
 * null, so callers must handle the exception.
 */
namespace GarroTro;

using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;

public class Utils
{
    public static bool ValidateIPv4(string ipString)
    {
        if (string.IsNullOrWhiteSpace(ipString))
        {
            return false;
        }

        string[] splitValues = ipString.Split('.');
        if (splitValues.Length != 4)
        {
            return false;
        }

        byte tempForParsing;

        return splitValues.All(r => byte.TryParse(r, out tempForParsing));
    }

    public static System.Net.IPAddress GetSubnetMask(System.Net.IPAddress address)
    {
        // Every adapter type is searched, not only Ethernet and wireless, and the first adapter
        // holding an IPv4 address equal to address supplies the mask.
        foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
        {
            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
            {
                if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    if (address.Equals(unicastIPAddressInformation.Address))
                    {
                        return unicastIPAddressInformation.IPv4Mask;
                    }
                }
            }
        }
        throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
    }

    public static System.Net.IPAddress GetNicIPAddress(string nicName)
    {
        foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
        {
            // Only Ethernet, GigabitEthernet and Wireless80211 adapters are considered, the same
            // kinds the settings adapter list shows.
            if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet)
            {
                foreach (var ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    // Returns the first IPv4 address of the first matching adapter with that name;
                    // nicName is trimmed, but the adapter name is not.
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && adapter.Name == nicName.Trim())
                    {
                        return System.Net.IPAddress.Parse(ip.Address.ToString());
                    }
                }
            }
        }
        throw new Exception(string.Format("Can't find IP address for '{0}' ", nicName));
    }
}
