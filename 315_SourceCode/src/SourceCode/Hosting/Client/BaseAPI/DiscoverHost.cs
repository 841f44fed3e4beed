/*
 * Finds hosts on the local link by sending one UDP datagram to an IPv6 multicast group and reading
 * the replies through DiscoveryData. Seek sends a Search and collects the message of every
 * Discovered reply until receiving stops. Ping sends a Ping naming one host and reads a single
 * reply. Each packet is a 32-bit command, a 32-bit byte length and then UTF-8 text. Each call
 * opens its own socket and closes it in finally, so the methods share no state.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;

namespace SourceCode.Hosting.Client.BaseAPI
{
    public class DiscoverHost
    {
        public DiscoverHost()
        {
        }

        public static List<string> Seek(int port, int timeout)
        {
            Socket s = null;
            List<string> discoveredHosts = new List<string>();
            IPAddress iPAddress = IPAddress.Parse("FF02::1");

            s = null;
            IPEndPoint ip;
            DiscoveryData reply;

            try
            {
                int len = 0;

                s = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);

                // Clearing IPv6Only makes this a dual-mode socket, accepting IPv4 as well as IPv6
                // traffic.
                s.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                s.ReceiveTimeout = timeout;

                ip = new IPEndPoint(iPAddress, port);

                /*
                 * Build the Data for the Search using the DiscoveryData Class
                 */
                DiscoveryData data = new DiscoveryData();

                data.Command = DiscoveryCommand.Search;
                data.Message = null;

                byte[] tmp = new byte[1024];

                // A Search with a null message encodes as 8 bytes: the command, then a zero
                // length.
                tmp = data.ToByte();

                s.SendTo(tmp, ip);

                byte[] buffer = new byte[1024];

                do
                {
                    len = s.Receive(buffer);

                    // The buffer is reused across receives, but the parser reads only as many
                    // message bytes as the reply's own header gives, so leftovers from a longer
                    // earlier reply are ignored.
                    reply = new DiscoveryData(buffer);

                    // Other commands are skipped, including Null for a malformed reply; a host
                    // that answers twice is added twice.
                    if (reply.Command == DiscoveryCommand.Discovered)
                    {
                        discoveredHosts.Add(reply.Message);
                    }

                    // After the first reply the wait shrinks to a tenth, so 5000 ms becomes 500 ms
                    // and the search ends soon after replies stop.
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout / 10);

                } while (len != 0);
            }
            catch (SocketException ex)
            {
                // Only these two codes end the search quietly with what was collected; any other
                // error propagates after the socket is closed.
                if (ex.ErrorCode != 10060 && ex.ErrorCode != 10065)
                    throw;
            }
            finally
            {
                if (s != null)
                    s.Close();
            }

            return discoveredHosts;
        }

        public static string Ping(string host, int port, int timeout)
        {
            Socket s = null;
            string hostFound = null;
            IPAddress iPAddress = IPAddress.Parse("FF02::1");

            try
            {
                int len = 0;

                s = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);

                s.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                s.ReceiveTimeout = timeout;

                IPEndPoint ip = new IPEndPoint(iPAddress, port);

                /*
                 * Build the Data for the Ping using the DiscoveryData Class
                 */
                DiscoveryData data = new DiscoveryData();

                data.Command = DiscoveryCommand.Ping;
                // With a single item the message is exactly the host string, with no separator.
                data.AddMessageItem(host);

                byte[] tmp = new byte[1024];

                tmp = data.ToByte();

                s.SendTo(tmp, ip);

                byte[] buffer = new byte[1024];
                // Only one reply is read; a reply with any other command, or zero bytes, leaves
                // the result null.
                len = s.Receive(buffer);

                if (len != 0)
                {
                    DiscoveryData response = new DiscoveryData(buffer);

                    if (response.Command == DiscoveryCommand.PingReply)
                    {
                        hostFound = response.Message;
                    }
                }
            }
            catch (SocketException ex)
            {
                // These two codes return this fixed text, so callers see three outcomes: the reply
                // message, this text, or null.
                if (ex.ErrorCode != 10060 && ex.ErrorCode != 10065)
                    throw;
                else
                    hostFound = "No Host Found";
            }
            finally
            {
                if (s != null)
                    s.Close();
            }

            return hostFound;

        }
    }
}
