using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BlobStorage
{
    // The addresses of this machine's network interfaces that are up (DatagramSocket picks a local IPv6
    // address of the remote scope among them).
    internal static class LocalAddressList
    {
        // the IPv6 addresses when ipv6, else the IPv4 ones
        public static ArrayList pq(bool ipv6)
        {
            ArrayList result = new ArrayList();
            AddressFamily family = ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up) continue;
                foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == family) result.Add(unicast.Address);
                }
            }
            return result;
        }
    }
}
