using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using SourceCode.Logging;

namespace SourceCode.Workflow.Runtime
{
	////////////////////////////////////////////////////////////////////////////
	//
	//	This file represent all structures and enumeration related
	//	to the client side IOCP processing
	//
	///////////////////////////////////////////////////////////////////////////
	public partial class ClientConnection : IDisposable
	{
		#region  Client IOCP Structures

		//Enumerations that represent the 4 states of the client sockets
		// CONNECT 		->Socket is connecting to server
		// RECVHEADER		->Socket is receiving packet header from server
		// RECVPACKET		->Socket is receiving packet data from server
		// SENDPACKET		->Socket is sending packet to server

		internal enum IOCP_EVENT : uint
		{
            /// <summary>
            /// The values are single bits, so they could be combined as flags, though the switch
            /// below matches one value at a time.
            /// </summary>
            SENDPACKET = 8,
			RECVPACKET = 4,
			RECVHEADER = 2,
			CONNECT = 1
		}


		// This structure defines the packet header passed to and
		// received from clients
		//
		// The Target can be used to tell the host which class
		// the packet must be passed to for processing
		//
		// The DataSize tells the size of the data buffer
		// being sent

		internal struct SocketHeader
		{
			public byte	 Target;
			public UInt32 DataSize;
		};

		#endregion //  Client IOCP Structures

		#region Defines and Member variables
		object					m_Sync = new object();

		//Disposing Flags
		bool					m_Disposing = false;
		bool					m_Disposed = false;
		//A Suitable Logger
		ILogger					m_SCLogger;
		//Handle that keeps this instance reachable for the native callback
		GCHandle				m_PinnedHandle;
		bool					m_Pinned = false;

		//The Connected IP Address
		String					m_RemoteIP;

		//IOCP Handle
		unsafe void *m_hIOCP = null;


		//Socket Section
		UInt64 m_ClientSocket;

		//Section related to current state of client processing
		IOCP_EVENT					m_ClientEvent;
		unsafe _OVERLAPPED			*m_pClientOverlapped = null;

		//Data Buffer Section
		ValueType					m_SocketHeader;
		unsafe byte					*m_lpHeader = null;
		unsafe byte					*m_lpPacket = null;
		UInt32						m_PacketSize;
		UInt32						m_BytesReceived;


		IK2Connection				m_clientConnection;

		K2SocketListener			m_CommsFramework;
		#endregion //Defines and Member variables

        #region Properties
		public string ClientIPAddress
		{
			get
			{
				return m_RemoteIP;
			}
			set
			{
				m_RemoteIP = value;
			}
		}
		#endregion

		#region Methods

		// this function simply call to free methods residing in the COM object
		public void UnPinPointer()
		{
			// Freeing happens under m_Sync so it cannot race PinPointer allocating a new handle.
			lock(m_Sync)
			{
				if ( ! m_Disposed )
				{
					// The m_Pinned check keeps the handle from being freed twice.
					if ( m_Pinned )
						m_PinnedHandle.Free();
					m_Pinned = false;
				}
			}
		}

		// This method process the completion of an IOCP
		public void ProcessIOCPEvent( int EventBytes )
		{
			lock(m_Sync)
			{
				if (!m_Disposed)
				{
					//Check Event Type
					//Process Complete SEND Event
					//Process RECEIVE
					try
					{
						// After a connect or a completed send the state returns to RECVHEADER and
						// a fresh receive is posted with 0 bytes, so each connection always waits
						// for the next header.
						switch(m_ClientEvent)
						{
							case IOCP_EVENT.CONNECT:
								this.m_SCLogger.LogMessage(this.GetType().ToString() + ".ProcessICOPEvent", 8047, new String[]{m_RemoteIP});
								m_ClientEvent = IOCP_EVENT.RECVHEADER;
								ProcessReceive( 0 );
								break;

							case IOCP_EVENT.RECVHEADER:
							case IOCP_EVENT.RECVPACKET:
								this.m_SCLogger.LogMessage(this.GetType().ToString() + ".ProcessICOPEvent",
									8039, new String[] { EventBytes.ToString(), m_RemoteIP });
								// For header and packet states, EventBytes is the count just
								// transferred and ProcessReceive accumulates it.
								ProcessReceive( EventBytes );
								break;

							case IOCP_EVENT.SENDPACKET :
								this.m_SCLogger.LogMessage(this.GetType().ToString() + ".ProcessICOPEvent",
									8037, new String[] { EventBytes.ToString(), m_RemoteIP  });
								m_ClientEvent = IOCP_EVENT.RECVHEADER;
								ProcessReceive( 0 );
								break;
						}
					}
					catch (Exception e)
					{
						this.m_SCLogger.LogMessage(this.GetType().ToString() + ".ProcessReceive", 8060, new String[] { e.Message });
						// Any failure while processing a completion ends the connection, not just
						// the current packet.
						Dispose();
					}
				}
			}
		}

		void EnsureNotDisposed()
		{
			// Releases resources only once, and only when no dispose is already in progress.
			if(!m_Disposed && !m_Disposing)
				ReleaseResources();
		}

		#endregion //Methods

		#region  Internal Properties

		//The Client Socket Accessor
		internal ulong ClientSocket
		{
			get
			{
				return m_ClientSocket;
			}
		}

		//The Client IOCP Accessor
		internal unsafe void *ClientIOCPHandle
		{
			get
			{
				return m_hIOCP;
			}
			set
			{
				m_hIOCP = value;
			}
		}

		//The Client State Accessor
		internal IOCP_EVENT ClientEvent
		{
			get
			{
				return m_ClientEvent;
			}

			set
			{
				m_ClientEvent = value;
			}
		}

		//The Client Event Accessor
		internal unsafe _OVERLAPPED *ClientOverlapped
		{
			get
			{
				return m_pClientOverlapped;
			}
		}

		//Pins the pointer in memory for the remote callback APC call
		internal unsafe void* PinPointer()
		{
			void* ptr = (void*) 0 ;

			lock(m_Sync)
			{
				if ( !m_Disposed )
				{
					// Repeated calls reuse the same handle, so only one GCHandle exists per
					// connection until UnPinPointer frees it.
					if ( !m_Pinned )
					{
						GCHandle handle = GCHandle.Alloc( this );
						m_PinnedHandle = handle;
						m_Pinned = true;
					}
					IntPtr intPtr = GCHandle.ToIntPtr( m_PinnedHandle );
					// Returns a null pointer once the object is disposed, so callers must check it
					// before handing it to native code.
					ptr = intPtr.ToPointer();
				}
			}
			return ptr;
		}

		internal void SendPacket(ValueType sendHeader, byte[] sendBuffer )
		{
			//Build Packet Header and Buffer
			SendPacket(sendHeader, sendBuffer, 0, (int)((SocketHeader)sendHeader).DataSize );
		}

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
			    	EnsureNotDisposed();
			}
			else
				ReleaseResources();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion //Internal Methods
	}

}
