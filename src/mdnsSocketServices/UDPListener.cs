/*
 * Listens for UDP datagrams on a shared port and can join a multicast group. The constructor binds
 * the socket; startListen starts an async receive loop in which each datagram re-arms the receive
 * and then raises msgReceived with the bytes and the sender. Each send uses a short-lived
 * UdpClient bound to the same local endpoint, which ReuseAddress allows. Dispose closes the
 * listening socket, and the pending receive then ends through ObjectDisposedException.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

namespace mdnsSocketServices
{
    public class UDPListener : IDisposable
    {
        // create a listener that host consumers can use to respond to 'data received' events
        public UdpClient client = new UdpClient();
        public event EventHandler<MessageEventArgs> msgReceived;
        public event EventHandler<MessageEventArgs> msgQueryReceived;
        public event EventHandler<MessageEventArgs> msgAnswerReceived;

        public IPEndPoint localEp = new IPEndPoint(IPAddress.Any, 5353);
        public IPAddress multicastaddress = IPAddress.Parse("224.0.0.251");

        public UDPListener(string ip, int port, bool multicast)
        {
            // With an empty name only an interface whose name is empty matches, otherwise the
            // socket binds to IPAddress.Any.
            localEp = new IPEndPoint(getLocalEndpoint(""), port);

            multicastaddress = IPAddress.Parse(ip);
            client.ExclusiveAddressUse = false;
            // ReuseAddress is set before Bind so that other sockets, including those in sendBytes,
            // can bind the same port.
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.ExclusiveAddressUse = false;
            client.Client.Bind(localEp);
            if (multicast)
            {
                client.JoinMulticastGroup(multicastaddress);
            }
        }

        public IPAddress getLocalEndpoint(string nicName)
        {
            // Only Ethernet interfaces are checked; the result is the last IPv4 address of the
            // named interface, or Any if none matches.
            IPAddress rv = IPAddress.Any;

         foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
         {
            if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
            {
               foreach (UnicastIPAddressInformation addrInfo in netInterface.GetIPProperties().UnicastAddresses)
               {
                  if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                  {
                            Console.WriteLine("desired Nic {0}, looping nic {1}", nicName, netInterface.Name);
                            if (netInterface.Name == nicName.Trim())
                            {
                                Console.WriteLine(" b Found Nic Name {0}", nicName);
                                rv = IPAddress.Parse(addrInfo.Address.ToString());
                            }
                  }
               }
            }
         }
            return rv;
        }

        public void startListen()
        {
            // Call once after construction; each completed receive starts the next.
            client.BeginReceive(recv, client);
        }
        
        // single send
        public async Task sendString(string message, string destip, int srcport, int destport, bool multicast)
        {
            byte[] bytearray;
            bytearray = Encoding.ASCII.GetBytes(message);
            await sendBytes(bytearray, destip, srcport, destport, multicast);
        }

        public async Task sendBytes(byte[] message, string ip, int srcport, int destport, bool multicast)
        {
            // A fresh client per send binds to localEp, so datagrams leave from the listening
            // port.
            using (var client = new UdpClient())
            {
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.ExclusiveAddressUse = false;
                client.Client.Bind(localEp);

                if (multicast)
                {
                    client.JoinMulticastGroup(multicastaddress);  // only join multicast ip group if checked
                }

                // Connect fixes the destination, so SendAsync needs no endpoint.
                client.Connect(ip, destport);

                // Sends a message to the host asynchronously.
                await client.SendAsync(message, message.Length);
                client.Client.Shutdown(SocketShutdown.Send);
                client.Client.Close();
            }
        }

        public void Dispose()
        {
            client.Close();
        }

        public void recv(IAsyncResult res)
        {
            // Only a placeholder; EndReceive overwrites it with the sender's address.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 5353);

            byte[] received;
            try
            {
                // Any exception other than ObjectDisposedException escapes, and the receive is not
                // restarted.
                received = client.EndReceive(res, ref RemoteIpEndPoint);
            }
            catch (ObjectDisposedException)
            {
                // the listener was disposed while this receive was pending
                return;
            }

            // restart the listener  
            client.BeginReceive(recv, null);
            
            // Raised after re-arming, on a thread-pool callback thread rather than the UI thread.
            OnMsgReceived(EventArgs.Empty, received, RemoteIpEndPoint);
        }

        public virtual void OnMsgReceived(EventArgs e, byte[] Message, IPEndPoint remoteIP)
        {
            // an event handler can invoke this method passing it the message received, for sub handlers
            // to process the message.
            EventHandler<MessageEventArgs> handler = msgReceived;
            // The local copy keeps a handler that unsubscribes between the null check and the call
            // from causing a null call.
            if (handler != null)
                handler(this, new MessageEventArgs(Message, remoteIP));
        }
    }

    /// <summary>
    /// Carries a received datagram and its sender to msgReceived handlers.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public byte[] Message { get; set; }
        public IPEndPoint RemoteEndPoint { get; set; }

        public MessageEventArgs(byte[] message, IPEndPoint remoteEndPoint)
        {
            Message = message;
            RemoteEndPoint = remoteEndPoint;
        }
    }
}
