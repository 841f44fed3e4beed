/*
 * Gives an API class one connection to the host server and sends every remote call through it.
 * CreateConnection installs a BaseAPIConnectionBroker. When OnOpen runs, the broker picks an
 * in-process LocalBaseAPIConnection if the target host is this machine and a host server context
 * exists, and a SocketBaseAPIConnection otherwise. While that inner connection exists, the
 * broker's properties read from it. After a successful open they fall back to values copied into
 * the broker's own base, so they stay readable once the inner connection is released. The
 * connection must be created and opened before RemoteCall or RemoteSessionCall, which throw when
 * it is absent or not connected.
 */
using System;
using System.Runtime.InteropServices;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Common;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Client.BaseAPI
{
    public class BaseAPI
    {
		/// <summary>
		/// The single connection this API uses. It is null until CreateConnection runs or
		/// Connection is set, and null again after DeleteConnection.
		/// </summary>
		private BaseAPIConnection m_connection = null;
		
		public BaseAPI() 
		{
			m_connection = null;
		}

		public BaseAPIConnection Connection 
		{
			get { return m_connection; }
			set { m_connection = value; }
		}

		/// <summary>
		/// Builds a broker bound to this API and makes it the current connection, overwriting any
		/// earlier reference without closing it. The broker is not opened here.
		/// </summary>
		public BaseAPIConnection CreateConnection()
		{
			BaseAPIConnection dConnection = new BaseAPIConnectionBroker(this);
			m_connection = dConnection;

			return dConnection;
		}

		/// <summary>
		/// Closes and forgets the current connection. With none set it does nothing, so repeated
		/// calls have no further effect.
		/// </summary>
		public void DeleteConnection()
		{
			if (m_connection != null)
			{
				m_connection.Close();
				m_connection = null;
			}
		}

		/// <summary>
		/// Forwards the call to the connection with the given marshaling type
		/// </summary>
		private object RemoteCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList, MarshalMessageType CallType)
		{
			// Both checks are needed. A connection that was created but never opened, or that has
			// dropped, fails IsConnected and ends in the exception below instead of a send.
			if (m_connection != null && m_connection.IsConnected)
			{
				return m_connection.RemoteCall(TypeName, MethodName, Parameters, NullList, CallType);
 			}

			throw new SourceCode.Hosting.Exceptions.APICommunicationException(GetType().ToString() + ".RemoteCall", "Not Connected", null);
		}

		/// <summary>
		/// Overload for callers without a null list; it passes null in its place.
		/// </summary>
		private object RemoteCall(string TypeName, string MethodName, object[] Parameters, MarshalMessageType CallType)
		{
			return RemoteCall(TypeName, MethodName, Parameters, null, CallType);
		}
		
		/// <summary>
		/// Default version to marshal with the SDK type
		/// </summary>
		protected object RemoteCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList)
		{
			return RemoteCall(TypeName, MethodName, Parameters, NullList, MarshalMessageType.SDK);
		}

		/// <summary>
		/// Plain SDK call with no null list, the same as the overload above with NullList set to
		/// null.
		/// </summary>
		protected object RemoteCall(string TypeName, string MethodName, object[] Parameters)
		{
			return RemoteCall(TypeName, MethodName, Parameters, null, MarshalMessageType.SDK);
		}
		
		/// <summary>
		/// Allow all calls to BaseAPI with Type name to add the parameters, and automatically set the Session marshaling type
		/// </summary>
		protected object RemoteSessionCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList)
		{
			return RemoteCall(TypeName, MethodName, Parameters, NullList, MarshalMessageType.SDKSession);
		}

		/// <summary>
		/// Because Parameters is params, RemoteSessionCall(type, method, a, b) sends a two-element
		/// array. With no extra arguments the array is empty, not null.
		/// </summary>
		protected object RemoteSessionCall(string TypeName, string MethodName, params object[] Parameters)
		{
			return RemoteCall(TypeName, MethodName, Parameters, null, MarshalMessageType.SDKSession);
		}
	}

    /// <summary>
    /// All BaseAPI's will create a broker for the connection depending on the connection string.
    /// This class will delegate the connection operations to a more specific BaseAPI connection, 
    /// via the BaseAPI's host and port components of the connection string.
    /// </summary>
    internal class BaseAPIConnectionBroker : BaseAPIConnection
    {
        private object m_BaseAPI = null;
        /// <summary>
        /// True when the last OnOpen found the target host to be this machine.
        /// </summary>
        private bool m_IsLocal = false;

        /// <summary>
        /// The connection that does the real work. It is created in the first OnOpen and set back
        /// to null by OnClose.
        /// </summary>
        private BaseAPIConnection m_Connection = null;

        public override bool IsConnected
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_Connection != null) ? m_Connection.IsConnected : false; }
            [param: MarshalAs(UnmanagedType.U1)]
            protected internal set
            {
                // Each setter here and below updates both the inner connection and the broker's
                // base copy. The value then survives OnClose dropping the inner connection.
                if (m_Connection != null)
                {
                    m_Connection.IsConnected = value;
                }


                base.IsConnected = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override Exception LastException
        {
            // Unlike IsConnected, which reports false without an inner connection, the remaining
            // getters fall back to the base value. OnOpen fills that value on the last successful
            // connect.
            get { return (m_Connection != null) ? m_Connection.LastException : base.LastException; }
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.LastException = value;
                }


                base.LastException = value;
            }
        }


        public override string SecurityLabelName
        {
            get { return (m_Connection != null) ? m_Connection.SecurityLabelName : base.SecurityLabelName; }
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.SecurityLabelName = value;
                }


                base.SecurityLabelName = value;
            }
        }
        public override string AuthData
        {
            get { return (m_Connection != null) ? m_Connection.AuthData : base.AuthData; }
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.AuthData = value;
                }


                base.AuthData = value;
            }
        }

        public override bool Integrated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_Connection != null) ? m_Connection.Integrated : base.Integrated; }
            [param: MarshalAs(UnmanagedType.U1)]
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.Integrated = value;
                }


                base.Integrated = value;
            }
        }

        public override bool IsPrimaryLogin
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_Connection != null) ? m_Connection.IsPrimaryLogin : base.IsPrimaryLogin; }
            [param: MarshalAs(UnmanagedType.U1)]
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.IsPrimaryLogin = value;
                }


                base.IsPrimaryLogin = value;
            }
        }
        public override string Host
        {
            get { return (m_Connection != null) ? m_Connection.Host : base.Host; }
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.Host = value;
                }


                base.Host = value;
            }
        }
        public override uint Port
        {
            get { return (m_Connection != null) ? m_Connection.Port : base.Port; }
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.Port = value;
                }


                base.Port = value;
            }
        }

        public override bool IsAuthenticated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (m_Connection != null) ? m_Connection.IsAuthenticated : base.IsAuthenticated; }
            [param: MarshalAs(UnmanagedType.U1)]
            protected internal set
            {
                if (m_Connection != null)
                {
                    m_Connection.IsAuthenticated = value;
                }


                base.IsAuthenticated = value;
            }
        }

        protected internal override string SessionCookie
        {
            get { return (m_Connection != null) ? m_Connection.SessionCookie : base.SessionCookie; }
            set
            {
                if (m_Connection != null)
                {
                    m_Connection.SessionCookie = value;
                }


                base.SessionCookie = value;
            }
        }


        internal BaseAPIConnectionBroker(object baseAPI)
            : base(baseAPI)
        {
            // The flag stays false only if an assignment throws; the finally then disposes the
            // half-built object.
            bool blnFinalizeCalled = false;

            try
            {
                m_BaseAPI = baseAPI;
                m_IsLocal = false;

                blnFinalizeCalled = true;
            }
            finally
            {
                if (blnFinalizeCalled == false) { Dispose(true); }
            }
        }


        protected internal override int OnSendBuffer(byte[] sendBuff, int buffSize)
        {
            // Requires a prior OnOpen. Before it, or after OnClose, there is no inner connection
            // to forward to.
            return m_Connection.OnSendBuffer(sendBuff, buffSize);
        }

        protected internal override int OnReceiveBuffer(ref byte[] recvBuff)
        {
            return m_Connection.OnReceiveBuffer(ref recvBuff);
        }

        protected internal override BaseAPIConnection OnCreateConnection()
        {
            // Produces a fresh broker with no API attached.
            return new BaseAPIConnectionBroker(null);
        }


        protected internal override OpenResult OnOpen(SCConnectionStringBuilder connectionStringBuilder)
        {
            // The inner connection is chosen only when none exists, so a second OnOpen before
            // OnClose reuses it even if the host has changed.
            if (m_Connection == null)
            {
                // Non-null only when this code runs inside the host server process.
                IServerContext hostServerContext = HostServerContext.Current;

                // The host counts as local when it is empty, equals the machine name or
                // "localhost", or matches the server's NLB name, all ignoring case. For example,
                // "LOCALHOST" is local.
                m_IsLocal = (string.Equals(connectionStringBuilder.Host, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                    string.IsNullOrEmpty(connectionStringBuilder.Host) ||
                    string.Equals(connectionStringBuilder.Host, "localhost", StringComparison.OrdinalIgnoreCase) ||
                    (hostServerContext != null && string.Equals(connectionStringBuilder.Host, hostServerContext.NLBServerName, StringComparison.OrdinalIgnoreCase)));


                // A local host still gets a socket when there is no server context, because
                // LocalBaseAPIConnection takes its marshaling service from
                // HostServerContext.Current. A separate client process on the server machine
                // therefore connects over TCP.
                if (m_IsLocal && (hostServerContext != null))
                {
                    m_Connection = new LocalBaseAPIConnection(this);
                }
                else
                {
                    m_Connection = new SocketBaseAPIConnection(this);
                }
            }


            OpenResult openResult = m_Connection.OnOpen(connectionStringBuilder);

            // OpenResult is a flag set in which Connected may come combined with Authenticated, so
            // the bit is masked out instead of compared for equality.
            if ((openResult & OpenResult.Connected) == OpenResult.Connected)
            {
                // Written through base, not this class's setters, so the values are stored locally
                // without being pushed back into the inner connection.
                base.Host = m_Connection.Host;
                base.Port = m_Connection.Port;
                base.SecurityLabelName = m_Connection.SecurityLabelName;
                base.IsPrimaryLogin = m_Connection.IsPrimaryLogin;
                base.Integrated = m_Connection.Integrated;
                base.AuthData = m_Connection.AuthData;

                base.IsConnected = m_Connection.IsConnected;
                base.IsAuthenticated = m_Connection.IsAuthenticated;
            }


            return openResult;
        }


        /// <summary>
        /// Closes and releases the inner connection, so the next OnOpen chooses between local and
        /// socket again.
        /// </summary>
        protected internal override void OnClose()
        {
            if (m_Connection != null)
            {
                m_Connection.Close();
            }


            m_Connection = null;
        }
    }
}
