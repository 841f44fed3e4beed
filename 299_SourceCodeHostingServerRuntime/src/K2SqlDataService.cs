#region

using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Common.Data;

using System.Data;
using System.Data.SqlClient;
using SourceCode.Hosting.Server.Interfaces;
using System.Runtime.InteropServices;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    #region K2SqlDataService
    /// <summary>
    /// Shared data access helper that provides a generic gateway to quering the host server database store.
    /// </summary>
    internal class K2SqlDataService : IK2DataService {

        #region Internal Members

        /// <summary>
        /// One connection shared by all calls. The methods that run their own commands lock on this
        /// object, because a SqlConnection cannot run two readers at once.
        /// </summary>
        internal SqlConnection m_Connection;

        internal HostSecurityManager m_SecManager;

        internal ILoadBalancedServerManager m_LoadBalancedServerManager;

        internal IFramework m_FrameWorkContext;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the K2SqlDataService class
        /// </summary>
        /// <param name="connection">SqlConnection instance to use for quering data</param>
        /// <param name="frameWorkContext">Framework Context instance used to retrieve the Security Manager</param>
        public K2SqlDataService(SqlConnection connection, IFramework frameWorkContext) {
            m_FrameWorkContext = frameWorkContext;
            // The cast throws InvalidCastException if the framework returns some other
            // ISecurityManager implementation. The internal methods below need the concrete class.
            m_SecManager = (HostSecurityManager) frameWorkContext.GetSecurityManagerContext();
            m_LoadBalancedServerManager = m_FrameWorkContext.GetLoadBalancedServerManagerContext();
            m_Connection = connection;
        }

        /// <summary>
        /// Direct calling method to retrieve the Default Security Label (like ntdomain)
        /// </summary>
        /// <returns>String representing the Default Security Label</returns>
        public virtual string GetDefaultSecurityLabel() {
            return(m_SecManager.GetDefaultSecurityLabelInternal());
        }

        /// <summary>
        /// Direct calling method to retrieve the Security Label ID (like ntdomain for a specific security label)
        /// </summary>
        /// <returns>String representing the Security Label ID</returns>
        public virtual string GetSecurityLabelID(string securityLabelName) {
            return(m_SecManager.GetSecurityLabelIDInternal(securityLabelName));
        }

        /// <summary>
        /// Retrieves the credential id of the credential requested. 
        /// </summary>
        /// <param name="sessionCookie">A session identifier</param>
        /// <param name="credential">Credential Object</param>
        /// <param name="createIfNotExist">Whether the credential should be created if it does not exist</param>
        /// <returns>Credential ID if found, Guid.Empty otherwise</returns>
        public virtual Guid GetCredentialID(string sessionCookie, ICredential credential, [MarshalAs(UnmanagedType.U1)] bool createIfNotExist) {
            return (m_SecManager.GetCredentialIDInternal(sessionCookie, credential, createIfNotExist));
        }

        /// <summary>
        /// Retrieves the credential guid associated with the fully qualified name
        /// </summary>
        /// <param name="fqn">User to retrieve credentials for</param>
        /// <returns>Guid representing the credential id</returns>
        public virtual Guid GetCredentialGuid(FQName fqn) {
            return (m_SecManager.GetCredentialGuidInternal(fqn));
        }

        /// <summary>
        /// Direct calling method to retrieve the application mappings of a specific user
        /// </summary>
        /// <param name="user">User to retrieve the mappings for.</param>
        /// <param name="application">Application to retrieve the mappings for.</param>
        /// <param name="domain">Domain of the user.</param>
        /// <returns>DataSet containing the application mappings</returns>
        public virtual DataSet SelectApplicationMappings(string user, string application, string domain) {
            SqlParameter userNameParameter = new SqlParameter("@username", user);            
            SqlParameter applicationParameter = new SqlParameter("@application", application);
            SqlParameter domainParameter = new SqlParameter("@domain", domain);
            SqlParameter[] contextParameters = new SqlParameter[] { userNameParameter, applicationParameter, domainParameter };
            // Runs through SqlHelper under the connection lock, like the methods that
            // build their own SqlCommand.
            lock (m_Connection) {
                return (SqlHelper.ExecuteDataset(m_Connection, CommandType.StoredProcedure, "SelectApplicationMappings_Auth",
                                                 contextParameters));
            }
        }

        /// <summary>
        /// Direct calling method to retrieve the object mappings of a specific user.
        /// </summary>
        /// <param name="user">User to retrieve the mappings for.</param>
        /// <param name="objectUid">Unique identifier of the object.</param>
        /// <param name="application">Application to retrieve the mappings for.</param>
        /// <param name="domain">Domain of the user.</param>
        /// <returns>DataSet containing the object mappings</returns>
        public virtual DataSet SelectObjectMappings(string user, string objectUid, string application, string domain) {
            SqlParameter userNameParameter = new SqlParameter("@username", user);
            SqlParameter objectUidParameter = new SqlParameter("@objectUID", objectUid);
            SqlParameter applicationParameter = new SqlParameter("@application", application);
            SqlParameter domainParameter = new SqlParameter("@domain", domain);
            SqlParameter[] contextParameters = new SqlParameter[] { userNameParameter, objectUidParameter, applicationParameter, domainParameter };

            lock (m_Connection) {
                return (SqlHelper.ExecuteDataset(m_Connection, CommandType.StoredProcedure, "SelectObjectMappings_Auth",
                                                 contextParameters));
            }
        }


        /// <summary>
        /// Direct calling method to cache or insert an encrypted credential or a collection of encrypted credentials 
        /// </summary>
        /// <param name="SessionCookie">A session identifier</param>
        /// <param name="credential">Credential Object</param>
        /// <param name="CredentialsToCache">Encrypted representation of the credential to be cached</param>
        /// <param name="cachePassword">Whether the password of the encrypted credential should be saved</param>
        /// <returns>True if cache is successful, false otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool CacheCredentials(string SessionCookie, ICredential credential,
                                             EncryptedCredentials CredentialsToCache, [MarshalAs(UnmanagedType.U1)] bool cachePassword) {
            return
                (
                    m_SecManager.CacheCredentialsInternal(SessionCookie, credential, CredentialsToCache,
                                                          cachePassword));
        }

        /// <summary>
        /// Removes the association between the current server and a primary credential
        /// </summary>
        /// <param name="primaryCredentialID">ID of the primary credential</param>
        /// <returns>Boolean TRUE if the store returned a result, FALSE otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RemoveServerCredential(Guid primaryCredentialID) {
            // returnObj starts as true, so the comparison below yields true exactly when the
            // procedure returned at least one row.
            bool returnObj = (true);

            SqlCommand cmd = null;

            SqlDataReader reader = null;

            if (m_Connection == null) {
                throw new Exception("HostServer DB not connected..");
            }

            // Locks so concurrent callers cannot interleave commands on the shared connection.
            lock (m_Connection) {
                try {
                    using (cmd = new SqlCommand()) {
                        cmd.Connection = m_Connection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[HostServer].[RemoveServerCredential]";
                        cmd.Parameters.Clear();
                        // The server ID is read inside the lock, just before the command runs.
                        cmd.Parameters.AddWithValue("@ServerID", m_LoadBalancedServerManager.CurrentServerId);
                        cmd.Parameters.AddWithValue("@PrimaryCredentialID", primaryCredentialID);

                        reader = cmd.ExecuteReader();

                        returnObj = ((reader.Read() == returnObj) ? (true) : (false));
                    }
                } finally {
                    // The reader is closed here rather than in the using block, so the connection
                    // is free for the next caller even if Read throws.
                    if (reader != null) {
                        if (!reader.IsClosed) {
                            reader.Close();
                        }
                    }
                }

                return (returnObj);
            }
        }

        /// <summary>
        /// Associates a primary credential with the current server
        /// </summary>
        /// <param name="primaryCredentialID">ID of the primary credential</param>
        /// <returns>Boolean TRUE if the store returned a result, FALSE otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool AddServerCredential(Guid primaryCredentialID) {
            // As in RemoveServerCredential, the result is true only when the procedure returns a
            // row.
            bool returnObj = (true);

            SqlCommand cmd = null;

            SqlDataReader reader = null;

            if (m_Connection == null) {
                throw new Exception("HostServer DB not connected..");
            }

            lock (m_Connection) {
                try {
                    using (cmd = new SqlCommand()) {
                        cmd.Connection = m_Connection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[HostServer].[AddServerCredential]";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@ServerID", m_LoadBalancedServerManager.CurrentServerId);
                        cmd.Parameters.AddWithValue("@PrimaryCredentialID", primaryCredentialID);

                        reader = cmd.ExecuteReader();

                        // Any returned row counts as success; the values it holds are not
                        // examined.
                        returnObj = ((reader.Read() == returnObj) ? (true) : (false));
                    }
                } finally {
                    if (reader != null) {
                        if (!reader.IsClosed) {
                            reader.Close();
                        }
                    }
                }

                return (returnObj);
            }
        }

        /// <summary>
        /// Creates a Primary and Secondary Credential
        /// </summary>
        public virtual ICredentialSet CreateCredentialSetForUser(string sessionCookie, ICredential credential) {
            return (m_SecManager.CreateCredentialSetForUserInternal(sessionCookie, credential));
        }

        /// <summary>
        /// Checks with the credential store whether the Primary Credential is expired
        /// </summary>
        /// <param name="primaryCredential">The primary credential to check</param>
        /// <returns>True if the store returns a positive result for the credential, false otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool GetExpiredCredential(ICredential primaryCredential) {
            bool returnObj = (true);

            SqlCommand cmd = null;

            SqlDataReader reader = null;

            if (m_Connection == null) {
                throw new Exception("HostServer DB not connected..");
            }

            lock (m_Connection) {
                try {
                    // Negated session timeout; not used by the command below.
                    int defaultTimeOut = -m_FrameWorkContext.GetSessionTimeout();
                    using (cmd = new SqlCommand()) {
                        cmd.Connection = m_Connection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[HostServer].[GetExpiredCredential]";
                        cmd.Parameters.Clear();
                        Guid cpid = primaryCredential.ID;
                        cmd.Parameters.AddWithValue("@PrimaryCredentialID", cpid);

                        DateTime LastAccessDateUTC = primaryCredential.CredentialLastAccessUtc;
                                        
                        cmd.Parameters.AddWithValue("@LastAccessDateUTC", LastAccessDateUTC);
                        DateTime CredentialTimeoutUTC = primaryCredential.CredentialExpirationUtc;
                        cmd.Parameters.AddWithValue("@CredentialTimeoutUTC", CredentialTimeoutUTC);
                    
                        reader = cmd.ExecuteReader();

                        // No row means the store gave no answer, and that is treated as not
                        // expired. The early return still closes the reader in the finally.
                        if (reader.Read() != returnObj) {
                            return false;
                        }
                    
                        // The first column must be an integer; any positive count means expired.
                        // For example, 0 gives false and 3 gives true.
                        returnObj = (reader.GetInt32(0) > 0) ? true : false;
                    }

                } finally {
                    if (reader != null) {
                        if (!reader.IsClosed) {
                            reader.Close();
                        }
                    }
                }
                
                return (returnObj);
            }
        }

        /// <summary>
        /// Inserts a new Credential Record into the Database
        /// </summary>
        /// <param name="sessionCookie">A session identifier</param>
        /// <param name="credential">Credential Object to insert</param>
        /// <returns>True if the credential was created, false otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool CreateCredential(string sessionCookie, ICredential credential) {
            return (m_SecManager.CreateCredentialInternal(sessionCookie, credential));
        }

        /// <summary>
        /// Initializes the cryptography used by the security manager
        /// </summary>
        public virtual void InitializeCryptography() {
            m_SecManager.InitializeCryptographyInternal();
        }

        /// <summary>
        /// Caches the credential passed in. Used to cache cred object returned by a native auth provider
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool CacheNativeCredentials(string SessionCookie, ICredential credential) {
            return (m_SecManager.CacheNativeCredentialsInternal(SessionCookie, credential));
        }
        /// <summary>
        /// Removes the Primary Credential along with all Pins associated with it
        /// </summary>
        /// <param name="primaryCredentialID">ID of the primary credential</param>
        /// <param name="label">The SSO label.</param>
        /// <returns>True if the store returned a result, false otherwise</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RemoveCredential(Guid primaryCredentialID, string label) {
            bool returnObj = (true);

            SqlCommand cmd = null;

            SqlDataReader reader = null;

            if (m_Connection == null) {
                throw new Exception("HostServer DB not connected..");
            }

            lock (m_Connection) {
                try {
                    using (cmd = new SqlCommand()) {
                        cmd.Connection = m_Connection;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[HostServer].[RemoveCachedCredential]";
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@PrimaryCredentialID", primaryCredentialID);
                        cmd.Parameters.AddWithValue("@SSOLabel", label);

                        reader = cmd.ExecuteReader();
                        // true if the procedure returns any row, false if it returns none.
                        returnObj = ((reader.Read() == returnObj) ? (true) : (false));
                    }
                } finally {
                    if (reader != null) {
                        if (!reader.IsClosed) {
                            reader.Close();
                        }
                    }
                }

                return (returnObj);
            }
        }

        /// <summary>
        /// Removes the Secondary Credential. Called for deleting a single 'username/password' pair
        /// </summary>
        /// <param name="fqn"> FQN of user</param>
        /// <param name="labels">The SSO labels.</param>
        /// <returns>Bool, if secondary password removed.</returns>
        /// <exception cref="Exception">Thrown when the database connection is not set.</exception>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RemoveCredentialPassword(FQName fqn, IEnumerable<string> labels) {
            // Unlike the reader-based methods, success here depends on rows affected. A procedure
            // that runs SET NOCOUNT ON reports -1 and so returns false.
            bool returnObj = false;

            SqlCommand cmd = null;

            if (m_Connection == null) {
                throw new Exception("HostServer DB not connected..");
            }

            // Build the DataTable for the SSO Labels
            System.Data.DataTable dt = new System.Data.DataTable("tvpTable");
            //If the domain is not set, use the default
            if (!fqn.HasLabel) {
                // Changes the caller's fqn, so the caller will see the default label afterwards.
                fqn.Label = GetDefaultSecurityLabel();
            }
            
            dt.Columns.Add("Value");
            // An empty labels collection sends an empty table. A null collection throws before the
            // lock is taken.
            foreach (string label in labels) {
                dt.Rows.Add(label);
            }
            
            lock (m_Connection) {
                using (cmd = new SqlCommand()) {
                    cmd.Connection = m_Connection;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[HostServer].[RemoveCredentialPassword]";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@UserName", fqn.FullName);
                    cmd.Parameters.AddWithValue("@SecurityLabel", fqn.Label);
                    // Structured sends the DataTable as a table-valued parameter; without it
                    // AddWithValue cannot infer the SQL type.
                    cmd.Parameters.AddWithValue("@SSOLabel", dt).SqlDbType = System.Data.SqlDbType.Structured;

                    returnObj = (cmd.ExecuteNonQuery() > 0);
                }
                return (returnObj);
            }
        }
        #endregion
    }

    #endregion
}
