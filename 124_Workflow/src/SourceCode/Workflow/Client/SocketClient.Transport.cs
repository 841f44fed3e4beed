using System;
using System.Net;
using System.Net.Sockets;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// The transport half of the socket client. Each message travels as an 8-byte header, the
	/// message type as a UInt32 then the payload length as a UInt32, followed by the payload.
	/// </summary>
	internal partial class SocketClient : IDisposable
	{
		internal Socket m_Socket;

		/// <summary>
		/// Connects to the first address of the host in the asked family (-1 for any); a timeout
		/// above zero, in milliseconds, bounds the connect and each send and receive.
		/// </summary>
		internal System.UInt64 InternalConnect(string host, string port, int timeout, int flags)
		{
			int portNumber = Convert.ToInt32(port);
			SocketException lastError = null;
			foreach (IPAddress address in Dns.GetHostAddresses(host))
			{
				if (flags != -1 && (int)address.AddressFamily != flags)
					continue;
				Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				socket.NoDelay = true;
				try
				{
					if (timeout > 0)
					{
						socket.SendTimeout = timeout;
						socket.ReceiveTimeout = timeout;
						IAsyncResult result = socket.BeginConnect(address, portNumber, null, null);
						if (!result.AsyncWaitHandle.WaitOne(timeout))
							throw new SocketException((int)SocketError.TimedOut);
						socket.EndConnect(result);
					}
					else
					{
						socket.Connect(address, portNumber);
					}
					m_Socket = socket;
					return (System.UInt64)socket.Handle.ToInt64();
				}
				catch (SocketException ex)
				{
					socket.Close();
					lastError = ex;
				}
			}
			throw new ClientException("Unable to connect to " + host + ":" + port + ".", lastError);
		}

		public virtual void Send(ClientMessage Msg, int Start, int Length)
		{
			if (m_Socket == null)
				throw new ClientException(Global.m_RM.GetString("ConnectionNotOpen"));
			byte[] packet = new byte[8 + Length];
			BitConverter.GetBytes((uint)Msg.m_MessageType).CopyTo(packet, 0);
			BitConverter.GetBytes((uint)Length).CopyTo(packet, 4);
			System.Buffer.BlockCopy(Msg.m_Buffer, Start, packet, 8, Length);
			int sent = 0;
			while (sent < packet.Length)
				sent += m_Socket.Send(packet, sent, packet.Length - sent, SocketFlags.None);
		}

		public virtual ClientMessage Receive()
		{
			if (m_Socket == null)
				throw new ClientException(Global.m_RM.GetString("ConnectionNotOpen"));
			byte[] header = ReceiveBytes(8);
			byte[] data = ReceiveBytes((int)BitConverter.ToUInt32(header, 4));
			return new ClientMessage((MessageType)header[0], data);
		}

		private byte[] ReceiveBytes(int length)
		{
			byte[] buffer = new byte[length];
			int received = 0;
			while (received < length)
			{
				int count = m_Socket.Receive(buffer, received, length - received, SocketFlags.None);
				if (count == 0)
					throw new ClientException(Global.m_RM.GetString("ConnectionClosed"));
				received += count;
			}
			return buffer;
		}

		public virtual void Close()
		{
			Socket socket = m_Socket;
			m_Socket = null;
			m_Sock = 0;
			if (socket != null)
				socket.Close();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
