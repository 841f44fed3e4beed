/*
 * Keeps the client sessions in a dictionary keyed by session cookie, and every reader and writer
 * locks on that dictionary. Init must run first: it stores the SQL connection, picks a data
 * service and fetches the load-balancing and security managers from the framework context.
 * Hosted-server queries look the session up by cookie and forward to its HostSessionData.
 * DisconnectedSessionWorker ends expired disconnected sessions in a polling loop until
 * StopSessions clears the running flag, and Dispose calls StopSessions. GetTypeRegRSAKeyPair
 * reads, or creates on first use, a key pair stored per hosted type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using SourceCode.Hosting;
using SourceCode.Hosting.Server.Interfaces;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SourceCode.Hosting.Server.Runtime
{
	/// <summary>
	/// HostSessionManager Class to provide Session Services for individual clients
	/// </summary>
	internal partial class HostSessionManager : HostBase, ISessionManager
	{
		/// <summary>
		/// Keyed by session cookie. The dictionary itself is the lock object for all access,
		/// because the expiry worker walks it while callers read it.
		/// </summary>
		private IDictionary<string, IHostSession> m_SessionList;
		private SqlConnection m_SQLCon = null;
		private IK2DataService m_SqlDataService = null;
		private ILoadBalancedServerManager m_LoadBalancedServerManager = null;
		/// <summary>
		/// Loop condition for DisconnectedSessionWorker. The worker sets it to true on entry and
		/// StopSessions sets it to false.
		/// </summary>
		private bool m_bRunning = false;

		private ISecurityManager m_SecurityManager;
		/// <summary>
		/// The worker sleeps on this between passes. Setting it starts the next pass at once
		/// instead of after the 30-second timeout.
		/// </summary>
		private AutoResetEvent m_ExpireSessionsEvent;

		private void StopSessions()
		{
			// The worker only checks the cleared flag after its current wait returns, so it may
			// run one more pass.
			this.m_bRunning = false;
			EndSessions();
		}

		public void Init(SqlConnection sqlCon, IK2DataService dataService)
		{
			this.m_SQLCon = sqlCon;
			// With no data service supplied, a K2SqlDataService is built over the same connection.
			if (dataService == null)
				m_SqlDataService = new K2SqlDataService(sqlCon, m_FrameWorkContext);
			else
				m_SqlDataService = dataService;

			m_LoadBalancedServerManager = m_FrameWorkContext.GetLoadBalancedServerManagerContext();
			m_SecurityManager = m_FrameWorkContext.GetSecurityManagerContext();
		}

		public void Init(SqlConnection sqlCon)
		{
			this.Init(sqlCon, null);
		}

		/// <summary>
		/// Public method to query for a session based on SessionCookie pass into the method.
		/// </summary>
		/// <param name="sessionCookie"></param>
		/// <returns></returns>
		public virtual IHostSession GetActiveSession(string sessionCookie)
		{
			IHostSession session = null;
			lock (m_SessionList)
			{
				m_SessionList.TryGetValue(sessionCookie, out session);
			}
			return session;
		}

		/// <summary>
		/// Public property to obtain a snapshot of all active sessions.
		/// </summary>
		public virtual IEnumerable<IHostSession> ActiveSessions
		{
			get
			{
				// Copying under the lock gives callers a snapshot they can enumerate after the
				// lock is released, even while sessions are added or ended.
				IList<IHostSession> list = new List<IHostSession>();
				lock (this.m_SessionList)
				{
					foreach (IHostSession session in this.m_SessionList.Values)
						list.Add(session);
				}
				return list;
			}
		}

		/// <summary>
		/// Public property to get or set the session cookie of the current logical call.
		/// </summary>
		public virtual string CurrentSessionCookie
		{
			// Logical call-context data flows along the logical call, so the cookie set here is
			// visible to code running later in the same call.
			get { return (string) CallContext.LogicalGetData("HostSessionManager.CurrentSessionCookie"); }
			set { CallContext.LogicalSetData("HostSessionManager.CurrentSessionCookie", value); }
		}

		public virtual FQName CurrentSessionOwner
		{
			// Resolves the cookie through the security manager's primary credentials for that
			// session.
			get { return m_SecurityManager.GetSessionPrimaryCredentials((string) CallContext.GetData("HostSessionManager.CurrentSessionCookie")).FullyQualifiedName; }
		}

		/// <summary>
		/// Public method to query for the state of the session.
		/// </summary>
		/// <param name="SessionCookie"></param>
		/// <returns></returns>
		public virtual bool IsSessionActive(string SessionCookie)
		{
			lock (m_SessionList)
			{
				return this.m_SessionList.ContainsKey(SessionCookie);
			}
		}

		/// <summary>
		/// Public method to return a hosted server based on type name.
		/// </summary>
		/// <param name="SessionCookie"></param>
		/// <param name="HostedServerTypeName"></param>
		/// <returns></returns>
		public virtual object GetHostedSessionServer(string SessionCookie, string HostedServerTypeName)
		{
			object server = null;

			// Returns null both when the cookie is not active and when the type is not hosted on
			// that session.
			if (IsSessionServerHosted(SessionCookie, HostedServerTypeName))
			{
				lock (m_SessionList) server = ((HostSessionData) m_SessionList[SessionCookie]).GetHostedServer(HostedServerTypeName);
			}
			return server;
		}
		
		/// <summary>
		/// Public method to check if the associates session has the server hosted.
		/// </summary>
		/// <param name="SessionCookie"></param>
		/// <param name="HostedServerTypeName"></param>
		/// <returns></returns>
		public virtual bool IsSessionServerHosted(string SessionCookie, string HostedServerTypeName)
		{
			bool hosted = false;

			if (IsSessionActive(SessionCookie))
			{
				lock (m_SessionList) hosted = ((HostSessionData) m_SessionList[SessionCookie]).IsServerHosted(HostedServerTypeName);
			}
			return hosted;
		}

		/// <summary>
		/// Public method to enum servers hosted on the session.
		/// </summary>
		/// <param name="SessionCookie"></param>
		/// <returns></returns>
		public virtual string[] ListHostedSessionServers(string SessionCookie)
		{
			string[] list = null;

			if (IsSessionActive(SessionCookie))
			{
				lock (m_SessionList) list = ((HostSessionData) m_SessionList[SessionCookie]).ListHostedServers();
			}
			// An unknown cookie yields null, not an empty array.
			return list;
		}

		/// <summary>
		/// Public method to return Session Count.
		/// </summary>
		/// <returns></returns>
		public virtual int GetActiveSessionCount()
		{
			return m_SessionList.Count;
		}

	    /// <summary>
	    /// Public method to get the claims version from the session to use for outgoing claims
	    /// </summary>
	    /// <param name="SessionCookie"></param>
	    /// <returns></returns>
	    public virtual ushort GetSessionClaimsVersion(string SessionCookie)
	    {
                // Returns 0 when the cookie is unknown or the session is not authenticated.
                // Otherwise it returns the primary credential's version cast to ushort.
                lock (m_SessionList)
                {
                    IHostSession session;
                    m_SessionList.TryGetValue(SessionCookie, out session);
                    if ((session != null) && (session.Authenticated == true))
                    {
                        return (ushort)session.Owner.PrimaryCredential.Version;
                    }
                }
	        return 0;
	    }

	    /// <summary>
		/// Public method to End this session.
		/// </summary>
		public void EndSessions()
		{
			lock (m_SessionList)
			{
				if (m_SessionList.Count > 0)
				{
					// The keys are copied first because removing entries while enumerating Keys
					// would throw InvalidOperationException. Each cookie goes through EndSession
					// and is then removed.
					string[] sessionList = new string[m_SessionList.Count];
					m_SessionList.Keys.CopyTo(sessionList, 0);
					foreach (string SessionCookie in sessionList)
					{
						EndSession(SessionCookie);
						m_SessionList.Remove(SessionCookie);
					}
				}
			}
		}

		// Gets the RSA RSAKeyHash for the Connection Class Name
		private string GetTypeRegRSAKeyPair(string HostServerTypeName)
		{
			// Returns the stored RSAPrivateKeyPair text for the type name. If no row exists, it
			// creates a 1024-bit RSA key, inserts the hash, class name, private XML and public
			// XML, and returns the private XML.
			SqlDataReader rdr = null;
			SqlCommand cmd = null;
			string RSAPrivKey = "";
			string retVal = null;
            System.Security.Cryptography.RSACryptoServiceProvider RSAService = null;

			// Init must have supplied a connection first.
			if (this.m_SQLCon == null)
				throw new Exception("HostServer DB not connected..");

			// The shared connection is locked so only one caller at a time runs a reader or insert
			// on it.
			lock (this.m_SQLCon)
			{
				try
				{
					string sqlString = "select * from [HostableServerRegistration] where [ObjectClassName] = @ObjectClassName ";
					cmd = new SqlCommand();
					cmd.Connection = this.m_SQLCon;
					cmd.CommandType = CommandType.Text;
					cmd.CommandText = sqlString;
					cmd.Parameters.AddWithValue("@ObjectClassName", HostServerTypeName);

					rdr = cmd.ExecuteReader();

					if (rdr.Read())
					{
						// A DBNull column converts to an empty string here.
						retVal = RSAPrivKey = rdr["RSAPrivateKeyPair"].ToString();
						#region Close Data Reader
						if (rdr != null && !rdr.IsClosed)
						{
							// Cancelling before Close stops the reader from draining any remaining
							// rows.
							cmd.Cancel();
							rdr.Close();
						}
						#endregion
						return retVal;
					}
					else
					{
						// The reader has to be closed before the same connection runs the insert.
						if (rdr != null && !rdr.IsClosed)
						{
							cmd.Cancel();
							rdr.Close();
						}

						// The values are positional, so the table's column order must be hash,
						// class name, private key pair, public key.
						sqlString = "Insert into [HostableServerRegistration] values (@RSAKeyHash, @ObjectClassName, @RSAPrivateKeyPair, @RSAPublicKey)";
						cmd.CommandText = sqlString;

                        RSAService = new RSACryptoServiceProvider(1024);

						byte[] encPK;
						string strEncPK;
						HashAlgorithm hashService;
						// The framework's FIPS setting picks the hash algorithm applied to the
						// UTF-8 bytes of the private key XML.
						if (m_FrameWorkContext.GetFips())
						{
							hashService = new SHA1CryptoServiceProvider();
						}
						else
						{
							hashService = new MD5CryptoServiceProvider();
						}

						RSAPrivKey = RSAService.ToXmlString(true);
						string strRSAPubKey = RSAService.ToXmlString(false);

                        
						encPK = Encoding.UTF8.GetBytes(RSAPrivKey);
						// BitConverter gives text like "0A-FF" for bytes 0x0A, 0xFF, and removing
						// the hyphens leaves "0AFF". SHA1 gives 40 characters and MD5 gives 32.
						strEncPK = BitConverter.ToString(hashService.ComputeHash(encPK)).Replace("-", "");
						// Cleared because @ObjectClassName was already added for the select.
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@RSAKeyHash", strEncPK);
						cmd.Parameters.AddWithValue("@ObjectClassName", HostServerTypeName);
						cmd.Parameters.AddWithValue("@RSAPrivateKeyPair",RSAPrivKey);
						cmd.Parameters.AddWithValue("@RSAPublicKey", strRSAPubKey);
						cmd.ExecuteNonQuery();
						retVal = RSAPrivKey;
					}
				}
				finally
				{
					#region Close Data Reader
					// This also runs after the early return on a found row, so the command is
					// disposed on every path.
					if (rdr != null && !rdr.IsClosed)
					{
						rdr.Close();
					}

					if (cmd != null)
					{
						cmd.Dispose();
					}

                    if (RSAService != null)
                    {
                        RSAService.Clear();
                    }
					#endregion
				}
			}
			return retVal;
		}

		private void DisconnectedSessionWorker()
		{
			// Loops until StopSessions clears the flag.
			this.m_bRunning = true;
			while(this.m_bRunning)
			{
				lock (m_SessionList)
				{
					if (m_SessionList.Count > 0)
					{
						string[] sessionList = new string[m_SessionList.Count];
						m_SessionList.Keys.CopyTo(sessionList, 0);
						foreach(string SessionCookie in sessionList)
						{
							IHostSession session = m_SessionList[SessionCookie];
							if (session.Disconnected)
							{
								DateTime currDate = DateTime.Now;
								DateTime expiryDate = session.ExpiryDate;
								// A negative result means the expiry is earlier than now: an
								// expiry of 10:00:00 checked at 10:00:30 ends the session.
								// DateTime.Now is local time, so ExpiryDate must be local too.
								if (DateTime.Compare(expiryDate, currDate) < 0)
									EndSession(SessionCookie);
							}
						}
					}
				}
				// The lock is released before waiting, so other callers are not blocked during the
				// 30 seconds.
				m_ExpireSessionsEvent.WaitOne(30000); //30 second check
			}
		}

        /// <summary>
        /// When disposing, the base disposal sits in finally so it still runs if ending sessions
        /// throws. Finalization skips the sessions entirely.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					StopSessions();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
