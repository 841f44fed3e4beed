/*
 * Implements the client side of a request/reply protocol with a host server over a byte transport
 * that a subclass supplies through the abstract On* members. Almost every operation follows one
 * pattern: take the m_SyncRoot lock, build a request with CreateClientAx (the version comes first,
 * then the operation's fields), call Update, send it with SendData under a MarshalMessageType, and
 * read the reply with ReceiveData. The reply's message type then selects one of three outcomes:
 * the expected "Complete" result, a server exception rethrown here, or an unexpected-type error.
 * Open, the authentication and session calls, and Close keep the connection state in fields: host,
 * port, login flags, authentication result, session cookie and cached server info. Open must
 * succeed before requests are made, and ResumeSession needs a closed connection because it opens
 * one itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace SourceCode.Hosting.Client.BaseAPI
{
	/// <summary>
	/// A connection to the Host Server  
	/// </summary>
	public abstract partial class BaseAPIConnection : IDisposable
	{
		/// <summary>
		/// The privately cached security package set. This defaults to a value of Kerberos,NTLM
		/// </summary>
		string m_SecurityPackages;
		
		/// <summary> 
		/// Stores the value of the remote Host server
		/// </summary>
		string m_Host; 

		/// <summary>
		/// Stores the Security Label Name that users within the socket session will use to identify themselves at the server
		/// </summary>
		string m_SecurityLabelName;

		/// <summary>
		/// Stores the authentication data that users within the socket session will use to identify themselves at the server
		/// </summary>
		string m_AuthData; 

		/// <summary>
		/// Stores whether the authentication should occur at a Primary Security level or Security label level
		/// </summary>
		bool m_IsPrimaryLogin; 

		/// <summary>
		/// Stores whether the current authentication should occur from directly passed credentials or NTAuthentication static server credentials
		/// </summary>
		bool m_Integrated; 

		/// <summary> 
		/// Stores whether there is an existing and alive socket connection or not
		/// </summary>
		bool m_IsConnected;

		/// <summary>
		/// Stores whether the Socket has been authenticated or not
		/// </summary>
		bool m_IsAuthenticated;

		/// <summary>
		/// Stores the value of the Session Identifier for this particular session
		/// </summary>
		string m_SessionCookie; 

		/// <summary> 
		/// Stores the last exception if any
		/// </summary>
		[NonSerialized]
		Exception m_LastException; 

		/// <summary>
		/// Stores the value ofthe remote Host port
		/// </summary>
		uint m_Port; 

		/// <summary>
		/// Stores the instance of the user object that holds this instance for cross referencing
		/// </summary>
		object m_BaseAPI; 

		/// <summary> 
		/// Stores the SyncRoot for thread synchronizing connection access
		/// </summary>
		object m_SyncRoot; 

		/// <summary>
		/// Stores an instance of the client side representation of the ServerInfo
		/// </summary>
		ServerInfo m_ServerInfo; 

		/// <summary>
		/// Transport hooks a subclass provides. OnSendBuffer takes the bytes and their count. The
		/// other four receive bytes, open the link, close it, and create a fresh connection of the
		/// same concrete kind.
		/// </summary>
		protected internal abstract int   OnSendBuffer(byte[] sendBuff, int buffSize);
		/// <summary>
		/// ReceiveData passes an array already sized to exactly what it wants: 16 bytes for a
		/// header, or the header's DataSize for a payload. It then reads the array after the call,
		/// so the implementation must fill it. The ref parameter lets the implementation hand back
		/// a replacement array.
		/// </summary>
		protected internal abstract int   OnReceiveBuffer(ref byte[] recvBuff);
		/// <summary>
		/// The result is a flag set. Open masks it with OpenResult.Open and
		/// OpenResult.Authenticated separately, so a value carrying both marks the connection open
		/// and authenticated. Open never sets IsConnected itself; it only reads it.
		/// </summary>
		protected internal abstract OpenResult OnOpen(SCConnectionStringBuilder connectionStringBuilder);
		/// <summary>
		/// Close calls this while holding the lock. Close clears IsConnected and the cached
		/// ServerInfo even when this throws.
		/// </summary>
		protected internal abstract void  OnClose();
		/// <summary>
		/// EncryptString uses this to get a second, short-lived connection, so the key request
		/// never disturbs this instance's session.
		/// </summary>
		protected internal abstract BaseAPIConnection OnCreateConnection();

		/// <summary>
		/// Generic remote invocation. The request is the version, type name, method name and
		/// parameter count. When the count is above zero, it adds the array of runtime types, each
		/// value written according to its type, and the null flags. A GeneralComplete reply holds a
		/// bool saying whether a value follows, then the value. The lock covers the whole
		/// send/receive pair, so two threads using one connection cannot interleave requests and
		/// read each other's replies.
		/// </summary>
		internal object RemoteCall(string TypeName, string MethodName, object[] Parameters, bool[] NullList, MarshalMessageType CallType)
		{

			SourceCode.Serialization.ArchiveX AuxArchive = null;
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
            object Return = null;
            int count = 0;
            // A null Parameters array counts as zero parameters, so only the names and a count of
            // 0 are sent.
            if (Parameters != null) count = Parameters.Length;
			
			Monitor.Enter(m_SyncRoot);
			try
			{
				int ParameterCount = count;
				
				bool[] resolvedNullList = null;
				
				// Without an explicit list, every parameter is flagged not-null. The array stays
				// empty when there are no parameters, which satisfies the length check below.
				if (NullList != null)
					resolvedNullList = NullList;
				else
				{
					resolvedNullList = new bool[count];
					for(int i = 0; i < ParameterCount; i++)
						resolvedNullList[i] = false;
				}

				// The check runs before anything is built or sent. For example, three parameters
				// with a two-entry NullList throw here and the server sees nothing.
				if (resolvedNullList.Length != ParameterCount)
					throw new Exception("Null List count does not match Parameter count");
				
				AuxArchive = CreateClientAx();

				AuxArchive.AddString (TypeName);
				AuxArchive.AddString (MethodName);
				AuxArchive.AddInt32 (ParameterCount);

				if (ParameterCount > 0)
				{
					// Every element of Parameters must be a real object, because GetType is called
					// on each one. Nullness travels separately in the flag array.
					System.Type[] Types = new Type[ParameterCount];
					
					for(int i = 0; i < ParameterCount; i++)
						Types[i] = Parameters[i].GetType();
					
					AuxArchive.AddTypeArray(Types);

					for(int i = 0; i < ParameterCount; i++)
					{
						object Param = Parameters[i];
						AuxArchive.AddTypeOf(Param.GetType(), Param);
					}

					// The null flags are written last and only when parameters exist, so the
					// server reads them after all the values.
					AuxArchive.AddBoolArray(resolvedNullList);
				}

				// Every send in this class calls Update after the last Add and before reading
				// Size, which becomes the length argument to SendData.
				AuxArchive.Update();

				SendData(CallType, 0, (uint)AuxArchive.Size, AuxArchive);

				// ReceiveData fills HeaderData with a boxed DataHeader. Its MessageType decides
				// how the rest of ReturnArchive is read.
				ReturnArchive = ReceiveData(ref HeaderData);
				MarshalMessageType Type = (MarshalMessageType)((DataHeader)HeaderData).MessageType;
				switch (Type)
				{
					case MarshalMessageType.GeneralComplete:
						// When the server reports no return value, the call yields null, the same
						// as a method returning null.
						bool hasreturn = ReturnArchive.GetBool();
						if (hasreturn)
							Return = ReturnArchive.GetObject();
                        else
                            Return = null;
                        break;
					case MarshalMessageType.GeneralException:
						// The server's exception object is deserialized and thrown here as-is. The
						// finally block still disposes the archives and releases the lock.
						throw (Exception)ReturnArchive.GetObject();
					default:
                        throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
				}
			}
			finally
			{
				// Cleanup runs on success and failure. The lock is released last, so no other
				// thread can start an exchange while this one's buffers are still being disposed.
				if (AuxArchive != null)
					((IDisposable)AuxArchive).Dispose();
				if (ReturnArchive != null)
					((IDisposable)ReturnArchive).Dispose();
				if (HeaderData is IDisposable)
					((IDisposable)HeaderData).Dispose();

				Monitor.Exit(m_SyncRoot);
			}
			return Return;
		}

		internal object RemoteCall(string TypeName, string MethodName, object[] Parameters, MarshalMessageType CallType)
		{ 
			// Without a NullList every parameter is treated as not-null.
			return RemoteCall(TypeName, MethodName, Parameters, null, CallType);

		}
		/// <summary>
		/// Retrieves the Credential token for the connection
		/// </summary>
		internal string GetConnectionSecurityContext(string credentialToken)
		{
			ValueType HeaderData = null;
			// The default value is returned only if the reply path leaves it untouched. Every
			// non-complete reply type throws instead.
			string resultCred = "";
			Monitor.Enter(m_SyncRoot);
			try
			{

				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

				AuxArchive.AddString(credentialToken);
				AuxArchive.Update();

				SendData(MarshalMessageType.GetConnSecCtxt, 0, (uint)AuxArchive.Size, AuxArchive);

				SourceCode.Serialization.ArchiveX ReturnArchive = ReceiveData(ref HeaderData);

				try
				{
					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.GetConnectionSecurityContextComplete:
							resultCred = ReturnArchive.GetString();
							break;

						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();

						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					if (HeaderData is IDisposable) ((IDisposable)HeaderData).Dispose();
				}
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return resultCred;
		}
		
		internal string GetConnectionSecurityContext()
		{
			// Each call sends a new random Guid string as the token, so no two requests carry the
			// same token.
			Guid g = Guid.NewGuid();
			return GetConnectionSecurityContext(g.ToString());
		}
		/// <summary>
		/// Sets the connection credentials to use the specified credential token. This is private and used internally only.
		/// </summary>
		/// <param name="credentialToken">The token that was retrieved from an existing connection</param>
		[return: MarshalAs(UnmanagedType.U1)]
		internal bool SetConnectionSecurityContext(string credentialToken)
		{
			ValueType HeaderData = null;
            bool ret = false;

            Monitor.Enter(m_SyncRoot);
            try
            {
                SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

                AuxArchive.AddString(credentialToken);
                AuxArchive.Update();

                SendData(MarshalMessageType.SetConnSecCtxt, 0, (uint)AuxArchive.Size, AuxArchive);

                SourceCode.Serialization.ArchiveX ReturnArchive = ReceiveData(ref HeaderData);

                try
                {
                    switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
                    {
                        case MarshalMessageType.SetConnectionSecurityContextComplete:
                            ret = ReturnArchive.GetBool();
                            break;

                        case MarshalMessageType.GeneralException:
                            throw (Exception)ReturnArchive.GetObject();

                        default:
                            throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
                    }
                }
                finally
                {
                    if (HeaderData is IDisposable) ((IDisposable)HeaderData).Dispose();
                }
            }
            finally
            {
                Monitor.Exit(m_SyncRoot);
            }

			// This runs only after a reply of the expected type. A server exception or transport
			// failure skips it, so IsAuthenticated keeps its earlier value in those cases.
			IsAuthenticated = ret;
			return ret;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal bool ReleaseConnectionSecurityContext()
		{
			ValueType HeaderData = null;
			bool result = false;

			Monitor.Enter(m_SyncRoot);
			try
			{

				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

				// The request's only content after the version is a single true bool. The reply's
				// bool becomes the result.
				AuxArchive.AddBool(true);
				AuxArchive.Update();

				SendData(MarshalMessageType.ReleaseConnSecCtxt, 0, (uint)AuxArchive.Size, AuxArchive);

				SourceCode.Serialization.ArchiveX ReturnArchive = ReceiveData(ref HeaderData);

				try
				{
					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.ReleaseConnectionSecurityContextComplete:
							result = ReturnArchive.GetBool();
							break;

						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();

						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					if (HeaderData is IDisposable)
						((IDisposable)HeaderData).Dispose();
				}
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return result;
		}

		/// <summary>
		/// Creates an instance of archive req'd by the client and sets the correct Version value
		/// </summary>
		/// <returns></returns>
		internal SourceCode.Serialization.ArchiveX CreateClientAx()
		{
			// The version is always the first field of every request this class builds.
			SourceCode.Serialization.ArchiveX temp = new SourceCode.Serialization.ArchiveX();
			temp.AddVersion(Versions.Current);
			return temp;
		}
		#region SESSION Functions
		/// <summary>
		/// Opens a connection to the remote host server using the specified connection string.
		/// If the connection is already open, nothing is done.
		/// </summary>
		/// <param name="connectionString">The connection string describing the host, port and credentials</param>
		/// <returns>True if the connection is open, false otherwise</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Open(string connectionString)
		{
			bool opened = false;
			Monitor.Enter(m_SyncRoot);
			try
			{
				SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder(connectionString);
				if (!IsConnected)
				{
					OpenResult openResult = OnOpen(connectionStringBuilder);

					// The stored connection details are updated only when the transport reports
					// the link open. A failed open leaves the previous values in place.
					if ((openResult & OpenResult.Open) == OpenResult.Open)
					{
						Host = connectionStringBuilder.Host;
						Port = connectionStringBuilder.Port;
						SecurityLabelName = connectionStringBuilder.SecurityLabelName;
						IsPrimaryLogin = connectionStringBuilder.IsPrimaryLogin;
						Integrated = connectionStringBuilder.Integrated;
						AuthData = connectionStringBuilder.AuthData;
						// IsAuthenticated comes straight from the Authenticated flag. An open but
						// unauthenticated result sets it to false.
						IsAuthenticated = ((openResult & OpenResult.Authenticated) == OpenResult.Authenticated);
					}

					opened = ((openResult & OpenResult.Open) == OpenResult.Open) ? true : false;
				}
				else
				{
					opened = true;
				}

			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return opened;
		}

		/// <summary>
		/// Closes the remote host server connection
		/// </summary>
		public void Close()
		{
			Monitor.Enter(m_SyncRoot);
			try
			{
				// Any exception from OnClose propagates to the caller after the finally block has
				// reset the state.
				OnClose();
			}
			finally
			{
				// Consumers of API should expect IsConnected == false always 
				// in case of exception while trying to close the connection.
				IsConnected = false;

				// Reset the server info object, in case of another connection.
				m_ServerInfo = null;

				Monitor.Exit(m_SyncRoot);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool Authenticate([MarshalAs(UnmanagedType.U1)]bool IsPrimaryLogin)
		{
			SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder();
			connectionStringBuilder.IsPrimaryLogin = IsPrimaryLogin;
			return Authenticate(connectionStringBuilder.ConnectionString);
		}
		[return: MarshalAs(UnmanagedType.U1)]
		private bool Authenticate()
		{
			// Same as above, but with an entirely default connection string.
			SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder();
			return Authenticate(connectionStringBuilder.ConnectionString);
		}

		/// <summary>Determines server's round-trip communication time. Not exactly accurate to hardware standpoint, but good approximation</summary>
		/// <returns>Round trip time</returns>
		public TimeSpan Ping()
		{
			// The stopwatch starts before the lock is taken. The measured time therefore includes
			// waiting for other threads' exchanges on this connection, building the request, and
			// disposing the buffers.
			Stopwatch stopWatch = Stopwatch.StartNew();
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			Monitor.Enter(m_SyncRoot);
			try
			{

				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

				try
				{
					// The ping request's only content is a single true bool. A PingComplete reply
					// carries nothing that is read.
					AuxArchive.AddBool(true);
					AuxArchive.Update();

					SendData(MarshalMessageType.Ping, 0, (uint)AuxArchive.Size, AuxArchive);

					ReturnArchive = ReceiveData(ref HeaderData);

					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.PingComplete:
							break;

						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();

						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					// Stopping in the inner finally freezes the time even on failure. The elapsed
					// value is only returned when the reply was PingComplete; otherwise the
					// exception propagates.
					stopWatch.Stop();

					if (AuxArchive != null)
						((IDisposable)AuxArchive).Dispose();
					if (ReturnArchive != null)
						((IDisposable)ReturnArchive).Dispose();
					if (HeaderData is IDisposable)
						((IDisposable)HeaderData).Dispose();
				}
				return stopWatch.Elapsed;
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
		}

		/// <summary>
		/// Returns the current session cookie id.
		/// </summary>
		/// <returns>The connection session id</returns>
        [Obsolete("Use DisconnectSession() instead.", true)]
		public string GetResumableSessionCookie()
		{
			// The Obsolete attribute has error set to true, so any compiled call to this member is
			// rejected. The body only forwards to GetSessionCookie.
			return GetSessionCookie();
		}

		/// <summary>
		/// Returns the current session cookie id without stopping the heart beat.
		/// </summary>
		/// <returns>The connection session id</returns>
		public string GetSessionCookie()
		{
			SourceCode.Serialization.ArchiveX AuxArchive = null;
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			string s = "";
			Monitor.Enter(m_SyncRoot);
			try
			{
				AuxArchive = CreateClientAx();
				// The request sends a single false bool after the version. A SessionCookieComplete
				// reply carries the cookie string.
				AuxArchive.AddBool(false);
				AuxArchive.Update();

				SendData(MarshalMessageType.SessionCookie, 0, (uint)AuxArchive.Size, AuxArchive);

				ReturnArchive = ReceiveData(ref HeaderData);
				switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
				{
					case MarshalMessageType.SessionCookieComplete:
						s = ReturnArchive.GetString();
						break;

					case MarshalMessageType.GeneralException:
						throw (Exception)ReturnArchive.GetObject();

					default:
						throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
				}
			}
			finally
			{
				if (AuxArchive != null)
					((IDisposable)AuxArchive).Dispose();
				if (ReturnArchive != null)
					((IDisposable)ReturnArchive).Dispose();
				if (HeaderData is IDisposable)
					((IDisposable)HeaderData).Dispose();

				Monitor.Exit(m_SyncRoot);
			}
			return s;
		}

        /// <summary>
        /// Disconnects the archive session without restricting connectivity. The active connection is closed and a subsequent <see cref="ResumeSession(string)"/> must be called before more calls can be made.
        /// </summary>
        /// <returns>
        /// The connection session id
        /// </returns>
        public string DisconnectSession() 
        {
            SourceCode.Serialization.ArchiveX AuxArchive = null;
            SourceCode.Serialization.ArchiveX ReturnArchive = null;
            ValueType HeaderData = null;
            string sessionCookie = string.Empty;
            Monitor.Enter(m_SyncRoot);
            try
            {
                AuxArchive = CreateClientAx();
                AuxArchive.Update();

                SendData(MarshalMessageType.DisconnectSession, 0, (uint)AuxArchive.Size, AuxArchive);

                ReturnArchive = ReceiveData(ref HeaderData);
                switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
                {
                    case MarshalMessageType.DisconnectSessionComplete:
                        sessionCookie = ReturnArchive.GetString();
                        break;

                    case MarshalMessageType.GeneralException:
                        throw (Exception)ReturnArchive.GetObject();

                    default:
                        throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
                }
            }
            finally
            {
                if (AuxArchive != null)
                    ((IDisposable)AuxArchive).Dispose();
                if (ReturnArchive != null)
                    ((IDisposable)ReturnArchive).Dispose();
                if (HeaderData is IDisposable)
                    ((IDisposable)HeaderData).Dispose();

                Monitor.Exit(m_SyncRoot);
            }
            return sessionCookie;
        }

        /// <summary>
		/// Resumes an existing resumable session, using the specified cookie Guid.
		/// </summary>
		/// <param name="sessionCookie">The session id</param>
		/// <returns>True if reuse was made, false otherwise</returns>
        [Obsolete("Use ResumeSession(string connectionString, string sessionCookie) instead.", true)]
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ResumeSession(string sessionCookie)
		{
			ValueType HeaderData = null;
			bool result = false;

			Monitor.Enter(m_SyncRoot);
			try
			{
				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

				AuxArchive.AddString(sessionCookie);
				AuxArchive.Update();

				SendData(MarshalMessageType.SessionResume, 0, (uint)AuxArchive.Size, AuxArchive);

				SourceCode.Serialization.ArchiveX ReturnArchive = ReceiveData(ref HeaderData);

				try
				{
					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.SessionResumeComplete:
							result = ReturnArchive.GetBool();
							break;

						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();

						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					if (HeaderData is IDisposable)
						((IDisposable)HeaderData).Dispose();
				}
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return result;
		}

		/// <summary>
		/// Resumes an existing resumable session, using the specified cookie Guid.
		/// </summary>
		/// <param name="connectionString"/>
		/// <param name="sessionCookie">Resumable session cookie</param>
		/// <returns>True if reuse was made, false otherwise</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ResumeSession(string connectionString, string sessionCookie)
		{
			// Requires a closed connection because this method opens its own. A connection that is
			// already open throws before the cookie is even parsed.
			if (IsConnected)
				throw new InvalidOperationException("Cannot resume a session on an open connection. Please close the connection first");

			ValueType HeaderData = null;
			SourceCode.Serialization.ArchiveX ReturnArchive;

			// ValidateSessionCookie throws on any malformed cookie. The host and port taken from
			// the cookie then overwrite any host and port in the supplied connection string.
			Uri cookieUri = ValidateSessionCookie(sessionCookie);
			SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder(connectionString);
			SetHostFromCookieUri(connectionStringBuilder, cookieUri);

			// If Open reports failure, this returns false and no resume request is ever sent.
			if (!Open(connectionStringBuilder.ConnectionString))
			{
				return false;
			}

			bool result = false;

			Monitor.Enter(m_SyncRoot);
			try
			{
				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

				// ValidateSessionCookie guarantees exactly two segments. For a cookie with the
				// expected scheme, host server, port 5555 and path /abc, Segments is "/" and
				// "abc", so only abc is sent.
				string cookieGuid = cookieUri.Segments[1];
				
				AuxArchive.AddString(cookieGuid);
				AuxArchive.Update();

				SendData(MarshalMessageType.SessionResume, 0, (uint)AuxArchive.Size, AuxArchive);

				ReturnArchive = ReceiveData(ref HeaderData);

				try
				{
					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.SessionResumeComplete:
							result = ReturnArchive.GetBool();
							break;

						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();

						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					if (HeaderData is IDisposable)
						((IDisposable)HeaderData).Dispose();
				}

				if (result)
				{
					// Only the bare path segment is stored as SessionCookie, not the full cookie
					// Uri. A false result leaves SessionCookie unchanged.
					SessionCookie = cookieGuid;
				}
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return result;
		}

		/// <summary>
		/// Ends Archive Session
		/// </summary>
		/// <param name="sessionCookie">The session ID.</param>
		/// <returns>True if success, false otherwise</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool EndSession(string sessionCookie)
		{
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			bool result = false;

			Monitor.Enter(m_SyncRoot);
			try
			{
				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();

				try
				{
					// The cookie text is sent as given; nothing here parses or validates it,
					// unlike ResumeSession.
					AuxArchive.AddString(sessionCookie);
					AuxArchive.Update();

					SendData(MarshalMessageType.SessionEnd, 0, (uint)AuxArchive.Size, AuxArchive);

					ReturnArchive = ReceiveData(ref HeaderData);

					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.SessionEndComplete:
							result = ReturnArchive.GetBool();
							break;
						
						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();

						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					if (ReturnArchive != null)
						((IDisposable)ReturnArchive).Dispose();
					if (AuxArchive != null)
						((IDisposable)AuxArchive).Dispose();
					if (HeaderData is IDisposable)
						((IDisposable)HeaderData).Dispose();
				}
				
				if (result)
				{
					// The stored cookie is cleared only when the server confirms the end. A false
					// reply keeps it.
					SessionCookie = null;
				}
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return result;
		}

		/// <summary>
		/// Returns a delegation ticket for the given security label name. Optionally a valid UTC till date for the 
		/// ticket can be passed. The number of permissible uses for this ticket can also be passed.
		/// </summary>
		/// <param name="securityLabelName">The required security label name</param>
		/// <param name="expiry">The expiry datetime to be used</param>
		/// <param name="uses">The number of times the ticket can be used</param>
		/// <returns>The ticket</returns>
        [Obsolete("GetDelegationTicket(string, string, DateTime, int) is no longer supported.", true)]
		public string GetDelegationTicket(string userID, string securityLabelName, ValueType expiry, int uses)
		{
            // Obsolete with error set to true, and it always throws, so no caller can get a ticket
            // through this member.
            throw new NotSupportedException();
        }

		/// <summary>
		/// Opens a separate connection via OnCreateConnection to the given host and port, with
		/// Authenticate false and primary login. It fetches the server's RSA public key XML through
		/// KeyRequest, then always closes and disposes that connection. Finally it RSA-encrypts the
		/// UTF-8 bytes of data and returns Base64 text. This instance's own connection state is not
		/// touched.
		/// </summary>
		public string EncryptString(string hostServer, int port, string data)
		{
            BaseAPIConnection connection = null;
            string returnText = "";
            string xmlKey = null;
            try
            {
                connection = OnCreateConnection();
                SCConnectionStringBuilder conStringBuilder = new SCConnectionStringBuilder();
                conStringBuilder.Host = hostServer;
                conStringBuilder.Port = (uint)port;
                conStringBuilder.Authenticate = false;
                conStringBuilder.IsPrimaryLogin = true;
                connection.Open(conStringBuilder.ToString());
                xmlKey = connection.KeyRequest();
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    ((IDisposable)connection).Dispose();
                }
            }

            CspParameters cspParams = new CspParameters();
            // UseMachineKeyStore places the provider's key container in the machine store instead
            // of the current user's profile.
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams))
            {
                rsa.FromXmlString(xmlKey);
                // Passing false selects PKCS#1 v1.5 padding rather than OAEP. With a 2048-bit key,
                // the input may be at most 245 bytes and the output is 256 bytes, which is 344
                // Base64 characters.
                returnText = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(data), false));
            }
            return returnText;
        }

		#endregion

		#region Properties
		/// <summary>
		/// Determines if the connection to the remote host is currently open.
		/// </summary>
		virtual public bool IsConnected
		{
			// MarshalAs U1 marshals the bool as a single byte for interop callers; the same
			// attributes appear on the other bool members. The setter is protected internal, so
			// only derived classes or this assembly change the connected state.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_IsConnected; }
			[param: MarshalAs(UnmanagedType.U1)]
			protected internal set { m_IsConnected = value; }
		}

		/// <summary>
		/// Returns the last exception if any exist.
		/// </summary>
		[XmlIgnore]
		virtual public Exception LastException
		{
			get { return m_LastException; }
			protected internal set { m_LastException = value; }
		}

		/// <summary>
		/// Gets or sets the currently selected security label that user credentials will be authenticated at
		/// </summary>
		virtual public string SecurityLabelName
		{
			get { return m_SecurityLabelName; }
			protected internal set { m_SecurityLabelName = value; }
		}
		
		/// <summary>
		/// Gets or sets the Authentication data
		/// </summary>
		virtual public string AuthData
		{
			get { return m_AuthData; }
			protected internal set { m_AuthData = value; }
		}

		
		/// <summary>
		/// Gets or sets whether the authentication should be against the integrated system's static credentials and not the 
		/// UserId and password provided.
		/// </summary>
		virtual public bool Integrated
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_Integrated; }
			[param: MarshalAs(UnmanagedType.U1)]
			protected internal set { m_Integrated = value; }
		}

		/// <summary>
		/// Gets or sets whether or not the connection should authenticate at the Primary login level or at the securityLabel level
		/// </summary>
		virtual public bool IsPrimaryLogin
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_IsPrimaryLogin; }
			[param: MarshalAs(UnmanagedType.U1)]
			protected internal set { m_IsPrimaryLogin = value; }
		}
		
		/// <summary>
		/// Returns a value that represents the remote Host that this connection reference
		/// </summary>
		virtual public string Host
		{
			get { return m_Host; }
			protected internal set { m_Host = value; }
		}
		
		/// <summary>
		/// Returns a value that represents the remote Host port that this connection reference
		/// </summary>
		virtual public uint Port
		{
			get { return m_Port; }
			protected internal set { m_Port = value; }
		}

		/// <summary>
		/// Returns a value that represents whether this connection has been authenticated 
		/// at the primary level of the Host. Integrated connections are considered authenticated if they have a valid connection 
		/// since they are automatically authenticated by the server
		/// </summary>
		virtual public bool IsAuthenticated
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_IsAuthenticated; }
			[param: MarshalAs(UnmanagedType.U1)]
			protected internal set { m_IsAuthenticated = value; }
		}

		/// <summary>
		/// Gets an instance of an IServerInfo object representing the remote server. If there is no active connection, null is returned.
		/// </summary>
		virtual public SourceCode.Hosting.Server.Interfaces.IServerInfo ServerInfo
		{
			// Fetches and caches the server description on first use. A disconnected connection
			// skips the request and returns the cached value, which is null after Close. The next
			// access after a reconnect queries the server again.
			get
			{
                SourceCode.Serialization.ArchiveX AuxArchive = null;
                SourceCode.Serialization.ArchiveX ReturnArchive = null;
				ValueType HeaderData = null;
				//If we have already retrieved the Server Info there is no need to query the server again
				if ((m_ServerInfo == null)&&(IsConnected))
				{
					Monitor.Enter(m_SyncRoot);
					try
					{
						AuxArchive = CreateClientAx();
						AuxArchive.Update();

						SendData(MarshalMessageType.ServerInfo, 0, (uint)AuxArchive.Size, AuxArchive);

						ReturnArchive = ReceiveData(ref HeaderData);
						switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
						{
							case MarshalMessageType.GeneralException:
								throw (Exception)ReturnArchive.GetObject();

							case MarshalMessageType.ServerInfoComplete:
                                // The reply archive is handed to ServerInfo.Load, which reads the
                                // server description from it.
                                ServerInfo si = new ServerInfo();
                                m_ServerInfo = si;
                                si.Load(ReturnArchive);
							    break;

							default:
								throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
						}
					}
					finally
					{
						if (AuxArchive != null)
							((IDisposable)AuxArchive).Dispose();
						if (HeaderData is IDisposable)
							((IDisposable)HeaderData).Dispose();
						if (ReturnArchive != null)
							((IDisposable)ReturnArchive).Dispose();

						Monitor.Exit(m_SyncRoot);
					}
					return m_ServerInfo;
				}
				else
					return m_ServerInfo;
			}
		}

		#endregion

		#region Construction
		/// <summary>
		/// c'tor
		/// </summary>
		protected internal BaseAPIConnection(object baseAPI)
		{
			// This one lock object guards every exchange on the connection. Monitor is re-entrant,
			// so nested calls on the same thread, such as ProviderAuthentication calling
			// KeyRequest or ReceiveData calling Close, do not deadlock.
			m_SyncRoot = new object();
			
			m_BaseAPI = baseAPI;
			
			m_IsConnected = false;
			m_IsAuthenticated = false;

			m_LastException = null;
			// This default is fixed at construction. The connection string does not change it in
			// any path shown here.
			m_SecurityPackages = "Kerberos,NTLM";
		}
		#endregion

        #region Protected Methods
        /// <summary>
        /// Gets or sets the value of the sessions id attribute
        /// </summary>
        protected internal virtual string SessionCookie
        {
            // After a successful two-argument ResumeSession this holds the bare Guid segment. A
            // successful EndSession sets it to null.
            get { return m_SessionCookie; }
            set { m_SessionCookie = value; }
        }
        #endregion Protected Methods

        #region Private Methods
		void ValidateConnection()
		{
			// Throws an APICommunicationException with the text Not Connected whenever IsConnected
			// is false.
			if (!IsConnected)
				throw new SourceCode.Hosting.Exceptions.APICommunicationException("SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection.ValidateConnection", "Not Connected", null);
		}

		/// <summary>
		/// Checks the cookie in order. It must be a well-formed absolute Uri, which throws
		/// ArgumentOutOfRangeException if not; the later checks throw plain Exception. The scheme
		/// must have valid syntax and match the one expected scheme, ignoring case. The host must
		/// be a recognisable host name or address. The port must be written explicitly. The path
		/// must be exactly one segment. Each failure message starts with the cookie text.
		/// </summary>
		Uri ValidateSessionCookie(string cookie)
		{
			Uri cookieUri = null;

			bool wellFormedUriString = Uri.IsWellFormedUriString(cookie, System.UriKind.Absolute);
			string templateMessage = "Invalid session cookie '{0}'. It should be a well formed Uri string.";
			if(!wellFormedUriString)
			{
				throw new ArgumentOutOfRangeException(string.Format(templateMessage, cookie));
			}

			bool valid = Uri.TryCreate(cookie, System.UriKind.Absolute, out cookieUri);
			if(!valid)
			{
				throw new Exception(string.Format(templateMessage, cookie));
			}

			valid = Uri.CheckSchemeName(cookieUri.Scheme);
			if(!valid)
			{
				throw new Exception(String.Concat(string.Format(templateMessage, cookie), " The scheme is invalid."));
			}

            if (!string.Equals(cookieUri.Scheme, "k2-tcp", StringComparison.OrdinalIgnoreCase))
			{
				throw new Exception(String.Concat(string.Format(templateMessage, cookie), string.Format(" The scheme is invalid. The expected scheme is '{0}'.", "k2-tcp")));
			}
			
			UriHostNameType hostType = Uri.CheckHostName(cookieUri.Host);
			if(hostType == UriHostNameType.Unknown)
			{
				throw new Exception(String.Concat(string.Format(templateMessage, cookie), " The host is invalid."));
			}

			// IsDefaultPort is true when the cookie does not state a port for this scheme, so a
			// cookie without an explicit port is rejected.
			if(cookieUri.IsDefaultPort)
			{
				throw new Exception(String.Concat(string.Format(templateMessage, cookie), " The Port was not specified"));
			}

			// Two segments means a single path segment after the root. A path of / gives one
			// segment and /a/b gives three; both are rejected.
			if(cookieUri.Segments.Length != 2)
			{
				throw new Exception(String.Concat(string.Format(templateMessage, cookie), " The Path is invalid"));
			}

			return cookieUri;
		}

		void SetHostFromCookieUri(SCConnectionStringBuilder connectionStringBuilder, Uri cookieUri)
		{
			// The host and port always come from the cookie, replacing whatever the caller's
			// connection string said.
			connectionStringBuilder.Host = cookieUri.Host;
			connectionStringBuilder.Port = (uint)cookieUri.Port;
		}

		/// <summary>
		/// Reads one reply as a 16-byte header, an optional extra 16-byte block, then a payload of
		/// DataSize bytes wrapped in an ArchiveX. The header is handed to the caller through hd as
		/// soon as it is parsed. Any failure, including a bad signature, closes the connection and
		/// is rethrown as APICommunicationException, so afterwards IsConnected is false and a new
		/// Open is required.
		/// </summary>
		private SourceCode.Serialization.ArchiveX ReceiveData(ref System.ValueType hd)
		{
			byte[] mbuffer = new byte[16];
			int bytesReceived = 0;

			SourceCode.Serialization.ArchiveX resultArchive = null;

			try
			{
				bytesReceived = OnReceiveBuffer(ref mbuffer);
				ValueType hData = (ValueType)ReadDataHeader(mbuffer);
				hd = hData;
				// When the header carries the EnableETW flag, a further 16-byte block follows it.
				// That block is read and set aside so the next read takes the payload.
				if ((((DataHeader)hData).MessageFlags & MarshalMessageFlags.EnableETW) == MarshalMessageFlags.EnableETW)
				{
					byte[] bc = new byte[16];
					bytesReceived = OnReceiveBuffer(ref bc);
				}

				//Now Process Response
				ValueType HeaderData = hd;
				DataHeader dh = (DataHeader)HeaderData;

				// A header whose signature field differs from the fixed constant is rejected
				// before any payload is read. The catch below then closes the connection.
				if (dh.HeaderSignature != 1145586515u)
					throw new Exception("Invalid Packet Header Received!!");

				// The payload buffer is sized exactly from the header, so the transport is asked
				// for precisely DataSize bytes.
				mbuffer = new byte[dh.DataSize];
				bytesReceived = OnReceiveBuffer(ref mbuffer);
				resultArchive = new SourceCode.Serialization.ArchiveX(mbuffer);
			}
			catch (Exception e)
			{
				// Close takes m_SyncRoot, which the calling method already holds on this thread.
				// Monitor's re-entrancy lets this proceed.
				Close();
				throw new SourceCode.Hosting.Exceptions.APICommunicationException("SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection.ReceiveBuffer", "Error Receiving Buffer:" + e.Message, e);
			}
			return resultArchive;
		}

		// Request the public key for password encryption
		private string KeyRequest()
		{
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			string encryptedKey = "";
			Monitor.Enter(m_SyncRoot);
			try
			{
				SourceCode.Serialization.ArchiveX AuxArchive = CreateClientAx();
				try
				{
					AuxArchive.AddInt16((short)SCASKeyExchange.SendKeyData);
					AuxArchive.Update();
					SendData(MarshalMessageType.KeyExchange, 0, (uint)AuxArchive.Size, AuxArchive);
					ReturnArchive = ReceiveData(ref HeaderData);
					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.KeyExchangeComplete:
							if(ReturnArchive.GetInt16() == (short)SCASKeyExchange.ReceivedKeyData)
							{
								encryptedKey = ReturnArchive.GetString();
							}
							break;
						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();
						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
				finally
				{
					if (AuxArchive != null)
						((IDisposable)AuxArchive).Dispose();
					if (ReturnArchive != null)
						((IDisposable)ReturnArchive).Dispose();
					if (HeaderData is IDisposable)
						((IDisposable)HeaderData).Dispose();
				}
			}
			finally
			{
				Monitor.Exit(m_SyncRoot);
			}
			return encryptedKey;
		}

		/// <summary>
		/// Performs client side authentication and encryption prior to sending logon credentials
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ProviderAuthentication(SCConnectionStringBuilder connectionStringBuilder, MarshalMessageType authenticationType)
		{
			SourceCode.Serialization.ArchiveX AuxArchive = null;
			RSACryptoServiceProvider rsaForEncryptPw;
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			IsAuthenticated = false;
			Monitor.Enter(m_SyncRoot);
			try
			{				
				string xmlKey = KeyRequest();
				CspParameters cspParams = new CspParameters();
				cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
				using (rsaForEncryptPw = new RSACryptoServiceProvider(cspParams))
				{
					rsaForEncryptPw.FromXmlString(xmlKey);
					AuxArchive = CreateClientAx();
					if(!connectionStringBuilder.EncryptedPassword)
					{
						// This overwrites the caller's builder. Afterwards its Password holds the
						// Base64 RSA ciphertext, and that is what goes into the connection string
						// sent below.
						connectionStringBuilder.Password = Convert.ToBase64String(rsaForEncryptPw.Encrypt(Encoding.UTF8.GetBytes(connectionStringBuilder.Password), false));
					}
					
					// authenticationType contains Authenticate or AuthenticateSecurityLabel
					AuxArchive.AddString((string)connectionStringBuilder.ConnectionString);
					AuxArchive.Update();
					SendData(authenticationType, 0, (uint)AuxArchive.Size, AuxArchive);
					ReturnArchive = ReceiveData(ref HeaderData);

					switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
					{
						case MarshalMessageType.AuthenticateComplete:
						case MarshalMessageType.AuthenticateSecurityLabelComplete:
							// Either completion type is accepted, because the same reply shape
							// serves both primary and security-label authentication.
							IsAuthenticated = (ReturnArchive.GetInt16() == (short)AuthResult.Authenticated) ? true : false;
							break;
						case MarshalMessageType.GeneralException:
							throw (Exception)ReturnArchive.GetObject();
						default:
							throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
					}
				}
			}
			finally
			{
				if (AuxArchive != null)
					((IDisposable)AuxArchive).Dispose();
				if (ReturnArchive != null)
					((IDisposable)ReturnArchive).Dispose();
				if (HeaderData is IDisposable)
					((IDisposable)HeaderData).Dispose();

				Monitor.Exit(m_SyncRoot);	
			}
			return IsAuthenticated;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool IIdentityAuthentication(SCConnectionStringBuilder connectionStringBuilder)
		{
			SourceCode.Serialization.ArchiveX AuxArchive = null;
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			IsAuthenticated = false;

			Monitor.Enter(m_SyncRoot);
			try
			{
				IIdentity tthis = System.Threading.Thread.CurrentPrincipal.Identity;
				AuxArchive = CreateClientAx();
				string tthisFullName = tthis.GetType().FullName;
				AuxArchive.AddString(tthisFullName);
				// The comparison is an exact, case-insensitive match on the type's full name. Only
				// a plain ClaimsIdentity is sent as claims XML; derived identity types have other
				// full names and go through AddObject.
				if (String.Compare(tthisFullName, "System.Security.Claims.ClaimsIdentity", true) == 0) // ClaimsIdentity is not serializable so add custom claims code here
				{
					string claimsXml = ClaimHelper.GetClaimsIdentityXml(tthis);
					AuxArchive.AddString(claimsXml);
				}
				else
				{
					AuxArchive.AddObject(tthis);
				}

				AuxArchive.AddString(connectionStringBuilder.ConnectionString);
				AuxArchive.Update();
				SendData(MarshalMessageType.AuthenticationClaims, 0, (uint)AuxArchive.Size, AuxArchive);
				
				ReturnArchive = ReceiveData(ref HeaderData);
				switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
				{
					case MarshalMessageType.AuthenticateClaimsComplete:
						IsAuthenticated = (ReturnArchive.GetInt16() == (short)AuthResult.Authenticated) ? true : false;
						break;
					case MarshalMessageType.GeneralException:
						throw (Exception)ReturnArchive.GetObject();
					default:
						throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
				}
			}
			finally
			{
				if (AuxArchive != null)
					((IDisposable)AuxArchive).Dispose();
				if (ReturnArchive != null)
					((IDisposable)ReturnArchive).Dispose();
				if (HeaderData is IDisposable)
					((IDisposable)HeaderData).Dispose();

				Monitor.Exit(m_SyncRoot);
			}
			
			return IsAuthenticated;
		}

		/// <summary>
		/// Produces the raw marshalled bytes of a structure. It allocates an unmanaged block of
		/// Marshal.SizeOf bytes, marshals the object into it, and copies the block into a managed
		/// array. The block is freed in finally even when marshalling throws.
		/// </summary>
		byte[] StructureToByteArray(object obj)
		{        
			int len = Marshal.SizeOf(obj);
			byte [] arr = new byte[len];
			
			IntPtr ptr = Marshal.AllocHGlobal(len);

			try
			{
				Marshal.StructureToPtr(obj, ptr, true);
				Marshal.Copy(ptr, arr, 0, len);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
			return arr;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool ImpersonateInternal(string userName, ImpersonationType impType, [MarshalAs(UnmanagedType.U1)] bool clientAuthenticated)
		{
			SourceCode.Serialization.ArchiveX AuxArchive = null;
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			bool b = true;

			Monitor.Enter(m_SyncRoot);
			try
			{
				AuxArchive = CreateClientAx();
				AuxArchive.AddString(userName);
				AuxArchive.AddInt16((Int16)impType);
				AuxArchive.AddBool(clientAuthenticated);
				AuxArchive.Update();
				SendData(MarshalMessageType.SessionImpersonate, 0, (uint)AuxArchive.Size, AuxArchive);

				ReturnArchive = ReceiveData(ref HeaderData);

				switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
				{
					case MarshalMessageType.SessionImpersonateComplete:
						b = ReturnArchive.GetBool();
						break;
					case MarshalMessageType.GeneralException:
						throw (Exception)ReturnArchive.GetObject();
					default:
						throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
				}
			}
			finally
			{
				if (AuxArchive != null)
					((IDisposable)AuxArchive).Dispose();
				if (ReturnArchive != null)
					((IDisposable)ReturnArchive).Dispose();
				if (HeaderData is IDisposable)
					((IDisposable)HeaderData).Dispose();

				Monitor.Exit(m_SyncRoot);
			}
			
			return b;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		bool ValidateAuthenticatedCredentials(string userName)
		{
			SourceCode.Serialization.ArchiveX AuxArchive = null;
			SourceCode.Serialization.ArchiveX ReturnArchive = null;
			ValueType HeaderData = null;
			bool b = false;

			Monitor.Enter(m_SyncRoot);
			try
			{
				AuxArchive = CreateClientAx();
				AuxArchive.Update();
				SendData(MarshalMessageType.SessionData, 0, (uint)AuxArchive.Size, AuxArchive);

				ReturnArchive = ReceiveData(ref HeaderData);

				switch ((MarshalMessageType)((DataHeader)HeaderData).MessageType)
				{
					case MarshalMessageType.SessionDataComplete:
						//All Done with Send - Check if operation was succesfull
						if ( ReturnArchive.GetBool() )
						{
							if ( ReturnArchive.GetBool() )
							{
								//User Information
								string hostUserName = (string)ReturnArchive.GetString();
								string domainName = (string)ReturnArchive.GetString();
								string impersonationName = (string)ReturnArchive.GetString();
								bool isReadOnly = ReturnArchive.GetBool();
								bool isRestricted = ReturnArchive.GetBool();

								// A read-only, unrestricted session passes regardless of name.
								// Otherwise the names must match ignoring case, so a host user svc
								// matches userName SVC but not svc2.
								if( isReadOnly && !isRestricted )
									b = true;
								else
									b = ((string.Compare(hostUserName, userName, true) == 0) ? true : false);
							}
						}
						break;
					case MarshalMessageType.GeneralException:
						throw (Exception)ReturnArchive.GetObject();
					default:
						throw new Exception(String.Format(null, "Received Unexpected MessageType: {0}", ((MarshalMessageType)((DataHeader)HeaderData).MessageType)).ToString());
				}
			}
			finally
			{
				if (AuxArchive != null)
				{
					((IDisposable)AuxArchive).Dispose();
				}
				if (ReturnArchive != null)
				{
					((IDisposable)ReturnArchive).Dispose();
				}
				if (HeaderData is IDisposable)
				{
					((IDisposable)HeaderData).Dispose();
				}
				Monitor.Exit(m_SyncRoot);
			}
			return b;
		}
		#endregion

		#region IDisposable Members
		virtual protected void Dispose([MarshalAs(UnmanagedType.U1)]bool safeToDisposeManagedResources)
		{
			// Managed cleanup runs only when called with true, as from Dispose(). A call with
			// false releases nothing here.
			if (safeToDisposeManagedResources)
			{
				ReleaseManagedResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Finalization is suppressed because Dispose(true) has already done the cleanup.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
