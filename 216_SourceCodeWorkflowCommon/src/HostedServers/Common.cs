using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Client;

namespace SourceCode.Workflow.Common.HostedServers
{
    /// <summary>
    /// Base for hosted-server helpers. It closes the connection on Dispose only when it opened that
    /// connection itself.
    /// </summary>
    public abstract class Common : IDisposable
    {
        /// <summary>
        /// Hosted Server Type
        /// </summary>
        public enum HostedServer
        {
            /// <summary>
            /// Unknown
            /// </summary>
            Unknown,
            /// <summary>
            /// CategoryServer
            /// </summary>
            CategoryServer,
            /// <summary>
            /// SmartObjectManagementServer
            /// </summary>
            SmartObjectManagementServer,
            /// <summary>
            /// SmartObjectClientServer
            /// </summary>
            SmartObjectClientServer,
            /// <summary>
            /// K2Server
            /// </summary>
            K2Server
        }

        internal BaseAPIConnection _connection = null;

        /// <summary>
        /// Set only by the constructors that open their own connection; a connection passed in by
        /// the caller is left open.
        /// </summary>
        private bool _disposeConnection = false;

        /// <summary>
        /// Get or set the connection
        /// </summary>
        public BaseAPIConnection Connection
        {
            get { return this._connection; }
            private set { this._connection = value; }
        }

        /// <summary>
        /// Initializes a new instance of the HostedServers class.
        /// </summary>
        protected Common()
        { }

        /// <summary>
        /// Initializes a new instance of the HostedServers class.
        /// </summary>
        /// <param name="serverName">Name of server on which K2 server is installed.</param>
        /// <param name="serverPort">Port on which K2 server is installed.</param>
        public Common(string serverName, Int32 serverPort)
            : this(GetConnection(GetConnectionString(serverName, serverPort)))
        {
            _disposeConnection = true;
        }

        /// <summary>
        /// Initializes a new instance of the HostedServers class.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        public Common(string connectionString)
            : this(GetConnection(connectionString))
        {           
            _disposeConnection = true;
        }

        /// <summary>
        /// Initializes a new instance of the HostedServers class.
        /// </summary>
        /// <param name="connection">Connection object.</param>
        public Common(BaseAPIConnection connection)
        {
            this.Connection = connection;
        }

        /// <summary>
        /// Gets connectionstring.
        /// </summary>
        /// <param name="serverName">Name of server on which K2 server is installed.</param>
        /// <param name="serverPort">Port on which K2 server is installed.</param>
        /// <param name="userid">The userid.</param>
        /// <param name="password">The password.</param>
        /// <param name="securitylabelname">The securitylabelname.</param>
        /// <returns>Connection string.</returns>
        public static string GetConnectionString(string serverName, Int32 serverPort, string userid, string password, string securitylabelname)
        {
            // Builds an explicit-login connection string; the credentials are placed in it as
            // given.
            SCConnectionStringBuilder constr =
                new SCConnectionStringBuilder();

            constr.Host = serverName;
            // Convert.ToUInt32 throws OverflowException for a negative port.
            constr.Port = Convert.ToUInt32(serverPort);
            constr.UserID = userid;
            constr.Password = password;
            constr.SecurityLabelName = securitylabelname;

            return constr.ConnectionString;
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="serverName">Name of server on which K2 server is installed.</param>
        /// <param name="serverPort">Port on which K2 server is installed.</param>
        /// <returns>Connection string.</returns>
        public static string GetConnectionString(string serverName, Int32 serverPort)
        {
            SCConnectionStringBuilder constr =
                new SCConnectionStringBuilder();

            constr.Host = serverName;
            constr.Port = Convert.ToUInt32(serverPort);
            // Integrated, primary login: the connection uses the current Windows identity.
            constr.Integrated = true;
            constr.IsPrimaryLogin = true;
            
            return constr.ConnectionString;
        }

        /// <summary>
        /// Gets a connection
        /// </summary>
        /// <param name="connectionstring">Connection string</param>
        /// <returns>Connection</returns>
        public static BaseAPIConnection GetConnection(string connectionstring)
        {
            // Opens the connection right away; the caller owns it and must close it.
            BaseAPI conAPI = new BaseAPI();
            conAPI.CreateConnection();
            conAPI.Connection.Open(connectionstring);
            return conAPI.Connection;
        }

        /// <summary>
        /// Checks if a hosted server is online
        /// </summary>
        /// <param name="connectionstring">Connection string</param>
        /// <param name="hostedServer">Hosted server to check for</param>
        /// <returns>Flag indicating if the hosted server is available</returns>
        public static bool CheckIfServerHosted(string connectionstring, HostedServer hostedServer)
        {
            // With this overload the opened connection is disposed once the check ends.
            return CheckIfServerHosted(GetConnection(connectionstring), hostedServer);
        }

        /// <summary>
        /// Checks if a hosted server is online
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="hostedServer">Hosted server to check for</param>
        /// <returns>Flag indicating if the hosted server is available</returns>
        public static bool CheckIfServerHosted(BaseAPIConnection connection, HostedServer hostedServer)
        {
            return CheckIfServerHosted(connection, hostedServer, false);
        }

        /// <summary>
        /// Checks if a hosted server is online
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="hostedServer">Hosted server to check for</param>
        /// <param name="keepAlive">Wether to keep the connection alive</param>
        /// <returns>Flag indicating if the hosted server is available</returns>
        public static bool CheckIfServerHosted(BaseAPIConnection connection, HostedServer hostedServer, bool keepAlive)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            ManagementAPI mapi = new ManagementAPI();
            mapi.Connection = connection;
            // using on null is allowed and does nothing, so keepAlive leaves the connection open.
            // Otherwise it is disposed even when the check returns true early.
            using (keepAlive ? null : mapi.Connection)
                foreach (string server in mapi.ListHostedServers())
                    if (GetHostedServerFromString(server) == hostedServer)
                        return true;

            return false;
        }

        /// <summary>
        /// Converts a hosted server string to the HostedServer enum
        /// </summary>
        /// <param name="hostedServer">Hosted server string</param>
        /// <returns>HostedServer Enum for Servername String</returns>
        public static HostedServer GetHostedServerFromString(string hostedServer)
        {
            HostedServer function = HostedServer.Unknown;
            // Matching is exact and case-sensitive; any name not listed maps to Unknown.
            switch (hostedServer)
            {
                case "SourceCode.Categories.Runtime.CategoryServer":
                    function = HostedServer.CategoryServer;
                    break;
                case "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer":
                    function = HostedServer.SmartObjectManagementServer;
                    break;
                case "SourceCode.SmartObjects.Runtime.SmartObjectClientServer":
                    function = HostedServer.SmartObjectClientServer;
                    break;
                case "K2Server":
                    function = HostedServer.K2Server;
                    break;
            }

            return function;
        }

        #region IDisposable Members

        private bool disposedValue = false;

        /// <summary>
        /// Flag indicating if the object is disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return disposedValue; }
        }

        /// <summary>
        /// Dispose flagged by disposing
        /// </summary>
        /// <param name="disposing"> Flag indicating if the object is disposing </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (_connection != null && _disposeConnection == true)
                    {
                        _connection.Close();
                        _connection.Dispose();
                    }
                }
            }
            // Set even on a finalizer-style call, so a later Dispose(true) will not close the
            // connection.
            this.disposedValue = true;
        }

        /// <summary>
        /// Dispose object
        /// </summary>
        public void Dispose()
        {
            // No GC.SuppressFinalize call is made, since the class has no finalizer.
            Dispose(true);
        }

        #endregion
    }
}
