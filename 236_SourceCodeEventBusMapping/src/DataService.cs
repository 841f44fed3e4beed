/*
 * Keeps one Workflow Management connection per scope, reference-counted so that nested operations
 * share it instead of each opening its own. AddRef opens the connection on the first reference and
 * hands it to the management, user-role and event bus clients. Dispose closes it and clears those
 * clients when the count drops back to zero. Connections are opened under the process identity,
 * with Thread.CurrentPrincipal swapped and then restored. GetCurrentSharingSettings needs the
 * shared ManagementServer, so an AddRef must be outstanding when it is called.
 */
using System;
using SourceCode.Workflow.Management;
using SourceCode.Hosting.Client.BaseAPI;
using System.Threading;
using System.Security.Principal;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.EventBus.ClientAPI;
using System.Configuration;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.EventBus.Mapping
{
    /// <summary>
    /// Holds a reference-counted Workflow Management server connection
    /// </summary>
    partial class DataService
    {
        /// <summary>
        /// The scope used by the DataService lookups; OpenConnection creates it lazily and then
        /// adds a reference on each call.
        /// </summary>
        [ThreadStatic]
        internal ServerConnectionScope.IServerConnectionScope _currentScope;

        internal class ServerConnectionScope :  ServerConnectionScope.IServerConnectionScope
        {

            #region Members
            /// <summary>
            /// Read once from the HostServer entry of the application configuration. It serves both
            /// the shared connection and the one-off connections opened in GetUserStatus and
            /// DataService.GetUser.
            /// </summary>
            internal readonly string _connectionString;
            BaseAPIConnection _connection;
            /// <summary>
            /// Outstanding AddRef calls not yet matched by Dispose. For example, two AddRef calls
            /// take it from 0 to 1, which opens the connection, and then to 2, which reuses it; two
            /// Dispose calls go 2 to 1 and then 1 to 0, which closes it.
            /// </summary>
            int _count;
            #endregion

            #region Accessors
            public WorkflowManagementServer ManagementServer { get; set; }
            public UserRoleManagerServer URMServer { get; set; }
            public Client EventBusClient { get; set; }
            #endregion

            #region Ctor
            public ServerConnectionScope()
            {
                var m = ConfigurationManager.ConnectionStrings["HostServer"];

                // A missing entry throws here, so a scope never exists without a connection
                // string.
                if (m == null)
                    throw new ConfigurationErrorsException("HostServer");

                _connectionString = m.ConnectionString;
            }
            #endregion

            #region Methods
            public void Dispose()
            {
                lock (this)
                {

                    // Only the release that reaches zero tears down; earlier releases leave the
                    // connection open for the other holders.
                    if (--_count == 0)
                    {
                        if (_connection != null)
                            _connection.Dispose();

                        _connection = null;

                        // Nulling these makes GetUserStatus and DataService.GetUser fall back to
                        // opening temporary connections.
                        ManagementServer = null;
                        URMServer = null;
                        EventBusClient = null;
                    }
                }
            }

            #region Workflow Management

            public UserStatuses GetUserStatus(string userName)
            {
                var result = UserStatuses.Available;

                // With no shared ManagementServer, a temporary connection is opened under the
                // process identity and disposed after this single lookup.
                if (ManagementServer == null)
                {
                    var current = Thread.CurrentPrincipal;

                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        try
                        {
                            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                            var management = new WorkflowManagementServer();
                            using (var connection = management.CreateConnection())
                            {
                                connection.Open(_connectionString);

                                result = management.GetUserStatus(userName);
                            }
                        }
                        finally
                        {
                            // Runs even when opening or the lookup throws, so the caller's
                            // principal is restored.
                            if (current != null)
                                Thread.CurrentPrincipal = current;
                        }
                    }
                }
                else
                    result = ManagementServer.GetUserStatus(userName);
                return result;
            }

            public WorklistShares GetCurrentSharingSettings(string userName, ShareType shareType)
            {
                // There is no null fallback here, unlike GetUserStatus.
                return ManagementServer.GetCurrentSharingSettings(userName, shareType);
            }
            #endregion

            public void AddRef()
            {
                lock (this)
                {
                    // Only the first reference builds the clients and opens the connection.
                    if (++_count == 1)
                    {
                        ManagementServer = new WorkflowManagementServer();
                        URMServer = new UserRoleManagerServer();
                        EventBusClient = new Client();

                        IPrincipal current = Thread.CurrentPrincipal;

                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        {
                            try
                            {
                                Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                                // One connection object is shared by all three clients, so the
                                // Dispose at count zero ends them together.
                                EventBusClient.Connection = URMServer.Connection = _connection = ManagementServer.CreateConnection();

                                _connection.Open(_connectionString);
                            }
                            catch
                            {
                                // Releases this reference, so the next AddRef opens a new connection.
                                Dispose();
                                throw;
                            }
                            finally
                            {
                                if (current != null)
                                    Thread.CurrentPrincipal = current;
                            }
                        }
                    }
                }
            }
      
            #endregion

            /// <summary>
            /// DataService holds the scope through this interface; DataService.GetUser casts it
            /// back to ServerConnectionScope to read _connectionString.
            /// </summary>
            public interface IServerConnectionScope : IDisposable
            {
                WorkflowManagementServer ManagementServer { get; set; }
                UserRoleManagerServer URMServer { get; set; }
                Client EventBusClient { get; set; }

                UserStatuses GetUserStatus(string userName);
                WorklistShares GetCurrentSharingSettings(string userName, SourceCode.Workflow.Management.ShareType shareType);

                void AddRef();
            }
        }
    }
}
