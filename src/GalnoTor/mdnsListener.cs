/*
 * Wraps one UDP socket that binds a port with address reuse, can join a multicast group on IPv4
 * addresses, and raises msgReceived with the raw bytes and sender of each datagram. The
 * constructor does the setup in a fixed order: it turns off connection-reset reporting, then
 * binds, then joins the group. startListen arms the first asynchronous receive, and recv re-arms
 * after each datagram until Dispose closes the socket. Datagrams are sent from the same socket,
 * either as text encoded in Windows-1252 or as raw bytes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

namespace GalnoTor
{
    /// <summary>
    /// Carries one received datagram as raw bytes, together with the endpoint it came from.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public byte[] Message { get; set; }
        public System.Net.IPEndPoint RemoteEndPoint { get; set; }

        public MessageEventArgs(byte[] message, System.Net.IPEndPoint remoteEndPoint)
        {
            this.Message = message;
            this.RemoteEndPoint = remoteEndPoint;
        }
    }

    public class mdnsListener : IDisposable
    {
        /// <summary>
        /// Holds the client and the endpoint for the asynchronous receive callback, because
        /// BeginReceive passes only a single state object through to recv.
        /// </summary>
        public class UdpState
        {
            public UdpClient u;
            public IPEndPoint e;
        }
        public event EventHandler<MessageEventArgs> msgReceived;
        public event EventHandler<MessageEventArgs> msgQueryReceived;
        public event EventHandler<MessageEventArgs> msgAnswerReceived;
        public IPEndPoint localEp;
        /// <summary>
        /// Created when the field is initialised, so the socket already exists when the constructor
        /// sends it the IOControl call and sets its options.
        /// </summary>
        public UdpClient client = new UdpClient();
        public IPAddress multicastaddress;
        public IPAddress localIPAddr;
        public string _nicName = "";

        private const int SIO_UDP_CONNRESET = -1744830452;

        /// <summary>
        /// Setup throws if mcastIp cannot be parsed or if binding fails twice. A failure while
        /// joining the multicast group is only written to the console.
        /// </summary>
        public mdnsListener(string mcastIp, int port, bool isMulticast, string nicName)
        {
            _nicName = nicName.Trim();
            // IOControlCode has no member for SIO_UDP_CONNRESET, so the raw control code is passed
            //http://msdn.microsoft.com/en-us/library/system.net.sockets.socket.ioctl.aspx
            client.Client.IOControl(SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);

            this.multicastaddress = IPAddress.Parse(mcastIp);
            this.localIPAddr = IPAddress.Any;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            // When the adapter matches, its IPv4 address is logged. The bind
                            // address still stays IPAddress.Any.
                            if (adapter.Name == _nicName.Trim())
                            {
                                Console.WriteLine(" b Found Nic Name {0} using >>{1}<<", _nicName, ip.Address.ToString());
                                this.localIPAddr = IPAddress.Any;
                            }
                        }
                    }
                }
            }
            this.localEp = new IPEndPoint(this.localIPAddr, port);
            client.ExclusiveAddressUse = false;
            // Address reuse has to be set before Bind, so that other sockets can share this port,
            // for example another listener on the standard multicast DNS port.
            client.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
            client.ExclusiveAddressUse = false;
            try
            {
                client.Client.Bind(this.localEp);
            }
            catch (Exception)
            {
                // If the first bind fails, it is retried on the wildcard address. A second failure
                // is not caught and propagates out of the constructor.
                this.localIPAddr = IPAddress.Any;
                this.localEp = new IPEndPoint(this.localIPAddr, port);
                client.Client.Bind(this.localEp);
            }
            try
            {
                if (isMulticast == true)
                {
                    System.Console.WriteLine("Multicast init:");
                    foreach (var item in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        Console.WriteLine("  {0} {1} {2}", item.Name, item.OperationalStatus, item.NetworkInterfaceType);
                        foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                // The group is joined once for each IPv4 address of every
                                // interface that is up, so multicast traffic arrives from all of
                                // them. One failing join ends the remaining joins, because the try
                                // block wraps the whole loop.
                                if (item.OperationalStatus.ToString().ToUpper()  == "UP")
                                {
                                    Console.WriteLine("    Nic:{0} Stat:{1} ip:{2} mc:{3}", item.Name, item.OperationalStatus, ip.Address.ToString(), multicastaddress);
                                    client.JoinMulticastGroup(this.multicastaddress, IPAddress.Parse(ip.Address.ToString())); //your local ip adddress.
                                }
                            }
                        }
                         
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("mdnsListener join mcast group: " + e.ToString());
            }
        }
        /// <summary>
        /// Starts the receive loop and must be called after construction. Later receives are armed
        /// by recv itself.
        /// </summary>
        public void startListen()
        {
            UdpState s = new UdpState();
            s.e = localEp;
            s.u = client;
            client.BeginReceive(new AsyncCallback(recv), s);
        }
        /// <summary>
        /// A null or empty address sends nothing. SendAsync is not awaited, so the method returns
        /// before the datagram goes out, and send errors never reach the caller.
        /// </summary>
        public void mdnsSender(string message, string mcastIp, int port)
        {
            if (string.IsNullOrEmpty(mcastIp))
                return;
            System.Net.IPEndPoint mdnsEp = new IPEndPoint(System.Net.IPAddress.Parse(mcastIp), port);

            Byte[] dataBytes = Encoding.GetEncoding("Windows-1252").GetBytes(message);
            client.SendAsync(dataBytes, dataBytes.Length, mdnsEp);
        }
        /// <summary>
        /// Unlike mdnsSender, this has no empty-address check, so a null or malformed address makes
        /// IPAddress.Parse throw.
        /// </summary>
        public void sendBytes(byte[] b, string mcastIp, int port)
        {
            System.Net.IPEndPoint mdnsEp = new IPEndPoint(System.Net.IPAddress.Parse(mcastIp), port);
            client.SendAsync(b, b.Length, mdnsEp);
        }
        /// <summary>
        /// Sends one datagram to ip:port from this listener's own socket, so that the reply comes back to it.
        /// </summary>
        public void SendUnicast(byte[] data, string ip, int port, int srcPort)
        {
            // This send is synchronous, so socket errors are thrown to the caller.
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(ip), port));
        }
        public void Dispose()
        {
            // Closing the socket ends the pending receive. recv then fails to re-arm and the loop
            // stops.
            client.Close();
            client.Dispose();
        }
        public void recv(IAsyncResult res)
        {
            UdpClient u = ((UdpState)res.AsyncState).u;
            IPEndPoint e = ((UdpState)res.AsyncState).e;
            try
            {
                Byte[] receiveBytes = u.EndReceive(res, ref e);
                if (receiveBytes.Length > 0)
                    OnMsgReceived(EventArgs.Empty, receiveBytes, e);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
           
            UdpState newState = new UdpState();
            newState.e = e;
            newState.u = u;
            try
            {
                // The receive is re-armed even after an error. If the socket has been closed this
                // throws, the exception is dropped, and listening ends.
                client.BeginReceive(new AsyncCallback(recv), newState);
            }
            catch (Exception)
            {
            }
        }
        #region EventHandlers
        public virtual void OnMsgReceived(EventArgs e, byte[] Message, IPEndPoint remoteIP)
        {
            // Copying the delegate to a local first means that a handler unsubscribing between the
            // null check and the call cannot cause a null invocation.
            EventHandler<MessageEventArgs> handler = msgReceived;
            if (handler != null)
                handler(this, new MessageEventArgs(Message, remoteIP));
        }
        public virtual void OnQryReceived(EventArgs e, byte[] Message, IPEndPoint remoteIP)
        {
            EventHandler<MessageEventArgs> handler = msgQueryReceived;
            if (handler != null)
                handler(this, new MessageEventArgs(Message, remoteIP));
        }
        public virtual void OnAnsReceived(EventArgs e, byte[] Message, IPEndPoint remoteIP)
        {
            EventHandler<MessageEventArgs> handler = msgAnswerReceived;
            if (handler != null)
                handler(this, new MessageEventArgs(Message, remoteIP));

        }

        #endregion
    }
}
