using System;
using System.Net.Sockets;
using System.Threading;
using SourceCode.Logging;



namespace SourceCode.Workflow.Runtime
	{
	public partial class SocketListener
	{
		public int					m_Port;

		bool						b_Running;
		UInt64						m_listenSocket;
		unsafe void					*m_hIOCP;
		Thread[]					m_WorkerThreads;
		ILogger						m_SCLogger;
		K2SocketListener 			m_CommsFramework;

		public unsafe SocketListener(K2SocketListener CommsFramework, ILogger SCLogger)
		{
			m_SCLogger = SCLogger;
			//Save Comms framework, for event fire back
			m_CommsFramework = CommsFramework;

			// Starts as -1, which Windows treats as INVALID_HANDLE_VALUE, until a completion port
			// is created.
			m_hIOCP = (void *) -1;
			m_Port = 5252;
			b_Running = true;
		}

		public void Stop()
		{
			b_Running = false;
			// Closing the listening socket before WSACleanup stops new connections before Winsock
			// is torn down.
			NativeMethods.closesocket(m_listenSocket);
			NativeMethods.WSACleanup();
		}


		// This function creates a new client socket with a suitable
		// socket flag which will be used for the WSARecv and WSASend
		// calls

		unsafe ulong CreateNewSocket()
		{
			// The overlapped flag is required so the socket can be used with WSARecv and WSASend
			// through a completion port.
			ulong clientSocket = NativeMethods.WSASocketW( NativeMethods.AF_INET, NativeMethods.SOCK_STREAM, 0, null, 0, NativeMethods.WSA_FLAG_OVERLAPPED );

			if( clientSocket == NativeMethods.INVALID_SOCKET )
			{
				// On INVALID_SOCKET, the WSA error code is logged and the logger throws.
				this.m_SCLogger.ThrowLogMessage(this.GetType().ToString() + ".CreateNewSocket", 28034,
					new String[] { NativeMethods.WSAGetLastError().ToString()} );
			}
			return clientSocket;
		}
	}
}
