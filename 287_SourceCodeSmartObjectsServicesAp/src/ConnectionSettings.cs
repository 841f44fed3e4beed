/*
 * Gives the rest of the code one shared, lazily opened connection to each of five server APIs, all
 * opened against the host-server connection string read from the application configuration. Each
 * getter builds its object on first read, opens its connection through HostServerConnection, and
 * keeps it in a static field so later reads reuse it. CategoryManager is fetched from the cached
 * CategoryServer on every read. Dispose closes whatever is still connected and clears every cached
 * field, including both connection string builders, so the next read reopens connections and
 * rereads the configuration.
 */
using System;
using System.Configuration;
using System.Linq;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// All members are static, so the cached connections are shared by every caller in the process
    /// until Dispose runs.
    /// </summary>
    internal class ConnectionSettings
    {
        private static Client.SmartObjectClientServer _smartObjectClientServer;
        private static SmartObjects.Management.SmartObjectManagementServer _smartObjectManagementServer;
        private static Services.Management.ServiceManagementServer _serviceManagementServer;
        private static Categories.Client.CategoryServer _categoryServer;
        private static Forms.Management.FormsManager _formsManager;
        private static Hosting.Client.BaseAPI.SCConnectionStringBuilder _hostServerConnectionStringBuilder;
        private static Hosting.Client.BaseAPI.SCConnectionStringBuilder _workflowConnectionStringBuilder;

        public static Client.SmartObjectClientServer SmartObjectClientServer
        {
            get
            {
                // The field is set only after Open returns, so if opening throws, the field stays
                // null and the next read tries again.
                if (_smartObjectClientServer == null)
                {
                    var client = new Client.SmartObjectClientServer();
                    // Caching is turned off on this client only; the management servers below get
                    // no such setting.
                    client.UseSmartObjectCaching = false;
                    client.CreateConnection();
                    // Reading HostServerConnection here can throw if the configuration entry is
                    // missing, and in that case no object is cached.
                    client.Connection.Open(HostServerConnection.ConnectionString);
                    _smartObjectClientServer = client;
                }
                return _smartObjectClientServer;
            }
        }

        public static SmartObjects.Management.SmartObjectManagementServer SmartObjectManagementServer
        {
            get
            {
                if (_smartObjectManagementServer == null)
                {
                    var server = new SmartObjects.Management.SmartObjectManagementServer();
                    server.CreateConnection();
                    server.Connection.Open(HostServerConnection.ConnectionString);
                    _smartObjectManagementServer = server;
                }
                return _smartObjectManagementServer;
            }
        }

        public static Services.Management.ServiceManagementServer ServiceManagementServer
        {
            get
            {
                if (_serviceManagementServer == null)
                {
                    var server = new Services.Management.ServiceManagementServer();
                    server.CreateConnection();
                    server.Connection.Open(HostServerConnection.ConnectionString);
                    _serviceManagementServer = server;
                }
                return _serviceManagementServer;
            }
        }

        public static Categories.Client.CategoryServer CategoryServer
        {
            get
            {
                if (_categoryServer == null)
                {
                    var server = new Categories.Client.CategoryServer();
                    server.CreateConnection();
                    server.Connection.Open(HostServerConnection.ConnectionString);
                    _categoryServer = server;
                }
                return _categoryServer;
            }
        }

        public static Categories.Client.CategoryManager CategoryManager
        {
            // Not cached: every read calls GetCategoryManager on the shared CategoryServer with
            // these fixed arguments, opening that server first if it is not open yet.
            get { return CategoryServer.GetCategoryManager(1, true); }
        }

        public static Forms.Management.FormsManager FormsManager
        {
            get
            {
                if (_formsManager == null)
                {
                    var server = new Forms.Management.FormsManager();
                    server.CreateConnection();
                    server.Connection.Open(HostServerConnection.ConnectionString);
                    _formsManager = server;
                }
                return _formsManager;
            }
        }

        public static Hosting.Client.BaseAPI.SCConnectionStringBuilder HostServerConnection
        {
            get
            {
                if (_hostServerConnectionStringBuilder == null)
                {
                    // Looks the entry up under the name held in
                    // Constants.ConnectionStrings_HostServer; a missing or empty entry throws and
                    // leaves the field null, so a later read checks the configuration again.
                    var conn = ConfigurationManager.ConnectionStrings[Constants.ConnectionStrings_HostServer];
                    if (conn == null || string.IsNullOrEmpty(conn.ConnectionString))
                    {
                        throw new Exception("Host Server connecting string missing from K2HostServer.exe.config file");
                    }
                    _hostServerConnectionStringBuilder = new Hosting.Client.BaseAPI.SCConnectionStringBuilder(conn.ConnectionString);
                }
                return _hostServerConnectionStringBuilder;
            }
        }

        public static Hosting.Client.BaseAPI.SCConnectionStringBuilder WorkflowConnection
        {
            get
            {
                if (_workflowConnectionStringBuilder == null)
                {
                    // Uses a literal entry name rather than a Constants field, and no getter in
                    // this class opens a connection with this builder.
                    var conn = ConfigurationManager.ConnectionStrings["WorkflowServer"];
                    if (conn == null || string.IsNullOrEmpty(conn.ConnectionString))
                    {
                        throw new Exception("Workflow Server connecting string missing from K2HostServer.exe.config file");
                    }
                    _workflowConnectionStringBuilder = new Hosting.Client.BaseAPI.SCConnectionStringBuilder(conn.ConnectionString);
                }
                return _workflowConnectionStringBuilder;
            }
        }

        /// <summary>
        /// Can be called more than once: when the fields are already null, every check fails and
        /// the method only reassigns nulls. A cached object whose connection is no longer connected
        /// is released without a Close call.
        /// </summary>
        public static void Dispose()
        {
            // The object, then its Connection, then IsConnected are tested in that order, so
            // short-circuiting never reads a property through a null reference.
            if (_smartObjectClientServer != null && _smartObjectClientServer.Connection != null && _smartObjectClientServer.Connection.IsConnected)
            {
                _smartObjectClientServer.Connection.Close();
            }
            if (_smartObjectManagementServer != null && _smartObjectManagementServer.Connection != null && _smartObjectManagementServer.Connection.IsConnected)
            {
                _smartObjectManagementServer.Connection.Close();
            }
            if (_serviceManagementServer != null && _serviceManagementServer.Connection != null && _serviceManagementServer.Connection.IsConnected)
            {
                _serviceManagementServer.Connection.Close();
            }
            if (_categoryServer != null && _categoryServer.Connection != null && _categoryServer.Connection.IsConnected)
            {
                _categoryServer.Connection.Close();
            }
            if (_formsManager != null && _formsManager.Connection != null && _formsManager.Connection.IsConnected)
            {
                _formsManager.Connection.Close();
            }
            // Fields are cleared whether or not a Close ran, so the next read of a getter creates
            // and opens a fresh object.
            _smartObjectClientServer = null;
            _smartObjectManagementServer = null;
            _serviceManagementServer = null;
            _categoryServer = null;
            _formsManager = null;
            // Dropping the builders makes the next read of HostServerConnection or
            // WorkflowConnection load them from the configuration again.
            _hostServerConnectionStringBuilder = null;
            _workflowConnectionStringBuilder = null;
        }

    }
}
