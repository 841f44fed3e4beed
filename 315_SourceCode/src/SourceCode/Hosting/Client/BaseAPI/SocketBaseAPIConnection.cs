/*
 * Connects the client to the host server over TCP. OnOpen resolves the host, preferring an IPv4
 * address mapped into a dual-mode IPv6 socket, then connects and optionally sets keep-alive timing
 * from the connection string. It authenticates afterwards when asked. OnSendBuffer and
 * OnReceiveBuffer loop until the requested byte counts are reached, and OnClose shuts down and
 * releases the socket. Open accepts only a primary login with a host and a non-zero port.
 */
using System.Net.Sockets;
using System.Net;

namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// Socket based connection implementation to the Host Server
    /// </summary>
    internal class SocketBaseAPIConnection : BaseAPIConnection
	{
		/// <summary>
		/// Null until OnOpen connects and again after OnClose; the send and receive methods need it
		/// set.
		/// </summary>
		private System.Net.Sockets.Socket m_ConnectionSocket = null;
		
		internal SocketBaseAPIConnection(object baseAPI)
			: base(baseAPI)
		{
            bool blnFinalizeCalled = false;

			try
			{
				m_ConnectionSocket = null;

                blnFinalizeCalled = true;
			}
			finally
			{
                if (blnFinalizeCalled == false) { Dispose(true); }
			}
		}

        protected internal override BaseAPIConnection OnCreateConnection()
        {
            return new SocketBaseAPIConnection(null);
        }


        protected internal override OpenResult OnOpen(SCConnectionStringBuilder connectionStringBuilder)
        {
            OpenResult openResult = OpenResult.Unknown;

            // An instance that is already connected skips socket setup and only runs
            // authentication again if requested.
            if (!IsConnected)
            {
                if (connectionStringBuilder.IsPrimaryLogin)
                {
                    if (!string.IsNullOrEmpty(connectionStringBuilder.Host) && connectionStringBuilder.Port != 0)
                    {

                        // An IPv6 socket with IPv6Only off accepts both IPv6 and IPv4-mapped
                        // addresses, which is why GetIPAddressByName maps IPv4 results.
                        m_ConnectionSocket = new Socket(AddressFamily.InterNetworkV6,
                            SocketType.Stream, ProtocolType.Tcp);
                        //we want to connect over IPv6, but also to IPv4
                        m_ConnectionSocket.SetSocketOption(
                            SocketOptionLevel.IPv6,
                            SocketOptionName.IPv6Only, false);

                        IPAddress ipAddress = GetIPAddressByName(connectionStringBuilder.Host);

                        // With no usable address the method returns Unknown without connecting or
                        // throwing.
                        if (ipAddress != null)
                        {
                            m_ConnectionSocket.Connect(ipAddress, (int)connectionStringBuilder.Port);

                            m_ConnectionSocket.SetSocketOption(SocketOptionLevel.Tcp,
                                    SocketOptionName.Debug, true);

                            //Enable KeepAlive
                            //
                            var keepAliveInMilliseconds = (uint)(connectionStringBuilder.KeepAlive * 1000);//convert to milliseconds
                            // KeepAlive is in seconds; 0 leaves the system keep-alive settings
                            // unchanged.
                            if (keepAliveInMilliseconds > 0)
                            {
                                // Three 32-bit little-endian fields for the KeepAliveValues
                                // control code: an on flag, the idle time and the retry interval,
                                // the last two set to the same milliseconds. KeepAlive 30 gives
                                // 30000 = 0x7530, stored as 30 75 00 00 at offsets 4 and 8.
                                byte[] keepAliveValues = new byte[ 3 * sizeof(uint)];

                                const byte enableKeepAliveIndex = 0;
                                const byte keepAliveTimeIndex = sizeof(uint); //index 4
                                const byte keepAliveIntervalIndex = 2 * sizeof(uint);//index 8

                                keepAliveValues[enableKeepAliveIndex + 0] = 1;
                                keepAliveValues[enableKeepAliveIndex + 1] = 0;
                                keepAliveValues[enableKeepAliveIndex + 2] = 0;
                                keepAliveValues[enableKeepAliveIndex + 3] = 0;
                                
                                keepAliveValues[keepAliveTimeIndex + 3] = (byte)(keepAliveInMilliseconds >> (3 * 8));
                                keepAliveValues[keepAliveIntervalIndex + 3] = keepAliveValues[keepAliveTimeIndex + 3];

                                keepAliveValues[keepAliveTimeIndex + 2] = (byte)(keepAliveInMilliseconds >> (2 * 8));
                                keepAliveValues[keepAliveIntervalIndex + 2] = keepAliveValues[keepAliveTimeIndex + 2];

                                keepAliveValues[keepAliveTimeIndex + 1] = (byte)(keepAliveInMilliseconds >> (1 * 8));
                                keepAliveValues[keepAliveIntervalIndex + 1] = keepAliveValues[keepAliveTimeIndex + 1];

                                keepAliveValues[keepAliveTimeIndex + 0] = (byte)(keepAliveInMilliseconds >> (0 * 8));
                                keepAliveValues[keepAliveIntervalIndex + 0] = keepAliveValues[keepAliveTimeIndex + 0];

                                m_ConnectionSocket.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);
                            }

                            IsConnected = true;
                            openResult = OpenResult.Connected;
                        }
                    }
                    else
                        throw new Exceptions.AuthenticationException(GetType().ToString() + ".Open",
                            "Open Failed : Host and/or Port invalid",
                            Exceptions.AuthExceptionCode.AuthenticationFailed, connectionStringBuilder.SecurityLabelName);
                }
                else
                    throw new Exceptions.AuthenticationException(GetType().ToString() + ".Open",
                        "Open Failed : Open may only be called on a primary login",
                        Exceptions.AuthExceptionCode.AuthenticationFailed, connectionStringBuilder.SecurityLabelName);
            }

            // Runs whether or not this call connected; a false return leaves Authenticated unset.
            if (connectionStringBuilder.Authenticate)
            {
                if (Authenticate(connectionStringBuilder.ToString())) openResult |= OpenResult.Authenticated;
            }


            return openResult;
        }

		
        protected internal override void OnClose()
		{
			try
			{
                if (m_ConnectionSocket != null)
				{
					// DontLinger makes Close return without waiting on unsent data. The finally
					// releases and clears the socket even if shutdown throws.
					m_ConnectionSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);
					m_ConnectionSocket.Shutdown(SocketShutdown.Both);
					m_ConnectionSocket.Close();
				}
			}
			finally
			{
                if (m_ConnectionSocket != null) { m_ConnectionSocket.Dispose(); }
				m_ConnectionSocket = null;
			}
		}

        protected internal override int OnSendBuffer(byte[] sendBuff, int buffSize)
        {
            int sent = 0;
            // Send may take fewer bytes than offered, so this loops until all buffSize bytes are
            // out and returns buffSize.
            while (sent < buffSize)
                sent += m_ConnectionSocket.Send(sendBuff, sent, buffSize - sent, SocketFlags.None);
            return sent;
        }

        /// <summary>
        /// Fills the whole buffer; the server closing the connection first is an error.
        /// </summary>
        protected internal override int OnReceiveBuffer(ref byte[] recvBuff)
        {
            int received = 0;
            while (received < recvBuff.Length)
            {
                // Unlike the local connection, this always fills recvBuff completely, blocking
                // across as many reads as needed.
                int count = m_ConnectionSocket.Receive(recvBuff, received, recvBuff.Length - received, SocketFlags.None);
                // Receive returning 0 means the peer closed the stream.
                if (count == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                received += count;
            }
            return received;
        }


        private IPAddress GetIPAddressByName(string serverName)
        {
            IPAddress[] addressList = Dns.GetHostAddresses(serverName);

            //prefer the first IPv4 address, mapped to IPv6; otherwise use the first IPv6 address
            foreach (IPAddress ipAddress in addressList)
            {
                if(ipAddress.AddressFamily == AddressFamily.InterNetwork) 
                    return IPAddress.Parse("::FFFF:" + ipAddress.ToString());
            }

            foreach (IPAddress ipAddress in addressList)
            {
                if(ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                    return ipAddress;
            }

            return null;
        }
    }
}
