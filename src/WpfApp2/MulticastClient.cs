/*
 * Opens one UDP socket on the given port on all local addresses. It then joins the multicast group
 * through each IPv4 address of every listed interface that is up.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WpfApp2
{
    /// <summary>
    /// A client of the bootloader's multicast group: binds the group's port shared and joins the group on every interface that is up
    /// </summary>
    public class MulticastClient
    {
        private UdpClient client = new UdpClient();

        public MulticastClient(string mcastIp, int port, bool reuseAddress, bool loopback, NetworkInterface[] nics)
        {
            // Both socket options must be set before Bind; with reuse on, other sockets can bind
            // the same port.
            client.ExclusiveAddressUse = !reuseAddress;
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, reuseAddress);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            client.MulticastLoopback = loopback;
            // Any failure, such as an unparsable group address, is only logged and stops the
            // remaining joins, while the socket stays bound.
            try
            {
                foreach (NetworkInterface nic in nics)
                {
                    if (nic.OperationalStatus != OperationalStatus.Up)
                        continue;
                    foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        // IPv6 addresses are skipped because the group is joined through an IPv4
                        // local address.
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            client.JoinMulticastGroup(IPAddress.Parse(mcastIp), ip.Address);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("MulticastClient join mcast group: " + e.ToString());
            }
        }
    }
}
