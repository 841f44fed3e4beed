/*
 * Forwards every deployment request to the hosting server that owns the named session. Each call
 * asks the shared data service which server holds the session, then reuses or opens a cached
 * connection to that server. It then invokes the method of the same name on the deployment server
 * type there, with the original arguments in the same order. CallShouldRedirect lets a router
 * decide whether that hop is needed at all, and Dispose closes every connection opened along the
 * way.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Logging;
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.Runtime
{
    /// <summary>
    /// Remote implementation of IDeploymentServer.
    /// Forwards the requests to the target Hosting Server instance using the Hosting Server client API
    /// </summary>
    internal class DeploymentServerRemote : IDeploymentServer, IDisposable
    {
        /// <summary>
        /// The type name sent with every remote call, so the other server dispatches to its
        /// deployment server.
        /// </summary>
        private const string ServerType = "SourceCode.Deployment.Runtime.DeploymentServer";
        /// <summary>
        /// Id of this server, compared with a session's recorded server id to decide on
        /// redirection.
        /// </summary>
        private int _serverId;
        /// <summary>
        /// One builder reused for every connection; only its Host is changed before each new one is
        /// opened.
        /// </summary>
        private SCConnectionStringBuilder _connectionStringBuilder;
        /// <summary>
        /// Static and created only by the first constructor, so all instances share it along with
        /// that constructor's server id and logger.
        /// </summary>
        private static IDataService _dataService;
        /// <summary>
        /// Open connections keyed by server name; an entry is added on first use and stays until
        /// Dispose.
        /// </summary>
        private Dictionary<string, DeploymentServerConnection> _deploymentServerConnections;

        /// <summary>
        /// The constructor has a link that holds information concerning hostservers and the sessions they manage.
        /// </summary>
        /// <param name="serverId">Id of local server.</param>
        /// <param name="logger">A logger implementation.</param>
        public DeploymentServerRemote(int serverId, ILogger logger)
        {
            //set the server id
            _serverId = serverId;
            
            //set up the shared data service
            if(_dataService == null)
                _dataService = new SqlDataService(_serverId, logger);

            // The HostServer entry supplies everything but the host. A missing entry becomes null
            // through ?. and is rejected together with the empty case.
            string connString = ConfigurationManager.ConnectionStrings["HostServer"]?.ConnectionString;
            if (string.IsNullOrEmpty(connString))
                throw new ConfigurationErrorsException();

            // Parsed once here; the Host value is swapped per target server later.
            _connectionStringBuilder = new SCConnectionStringBuilder(connString);
            // Starts empty; connections are opened lazily by the first call that needs each
            // server.
            _deploymentServerConnections = new Dictionary<string, DeploymentServerConnection>();
        }

        /// <summary>Used by DSRouter to determine if the call needs to be redirected to another deployment endpoint.</summary>
        /// <param name="sessionName">The name of the session.</param>
        /// <returns>True if the call needs to be forwarded, false if it can be handled by the local DeploymentServer instance.</returns>
        public bool CallShouldRedirect(string sessionName)
        {
            var data = _dataService.OpenSession(sessionName);
            // Redirect only when the session is recorded and owned by another server id; an
            // unknown session, or one on this server, is handled locally. Example: with this id 1,
            // a session on server 2 gives true and a session on server 1 gives false.
            if (data.Exists && data.ServerId != _serverId)
            {
                return true;
            }
            return false;
        }

        /// <summary>Fetches the correct host server for the session and returns a valid, open connection to it.</summary>
        /// <param name="sessionName">Name of session associated to the call.</param>
        /// <returns>An open, valid connection to the local Deployment Server instance.</returns>
        private DeploymentServerConnection OpenConnectionToDesiredDeploymentServer(string sessionName)
        {
            var data = _dataService.OpenSession(sessionName);
            // Every forwarded call requires a recorded session, so an unknown name throws
            // ArgumentException, including for CreateSession and CreateEditSession below.
            if (!data.Exists)
            {
                throw new ArgumentException();
            }

            // The first call for a server name opens a connection, and later calls for sessions on
            // that server reuse it.
            if (!_deploymentServerConnections.ContainsKey(data.ServerName))
            {
                // Host is overwritten on the shared builder before the new connection reads it.
                _connectionStringBuilder.Host = data.ServerName;
                // The connection opens in its constructor, so a failed open throws here before
                // anything is added to the cache.
                _deploymentServerConnections.Add(data.ServerName, new DeploymentServerConnection(_connectionStringBuilder));
            }
            // Keyed by server name, not id, so two names for one server would hold two
            // connections.
            return _deploymentServerConnections[data.ServerName];
        }

        /// <summary>Creates a new session and associates it with the provided name.</summary>
        /// <param name="sessionName">The session name to use. Session names must be globally unique.</param>
        /// <returns>SessionData structure that contains basic session info.</returns>
        public SessionData CreateSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The method name and argument order mirror the local implementation's CreateSession;
            // the result is cast to SessionData.
            return conn.RemoteSessionCall<SessionData>(ServerType, "CreateSession", new object[]{sessionName});
        }

        /// <summary>Creates a new session, associates it with the provided name and marks the session as an edit session, rather than a deployment session.</summary>
        /// <param name="sessionName">The session name to use. Session names must be globally unique.</param>
        /// <returns>SessionData structure that contains basic session info.</returns>
        public SessionData CreateEditSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Same forwarding as CreateSession, using the edit-session method name.
            return conn.RemoteSessionCall<SessionData>(ServerType, "CreateEditSession", new object[]{sessionName});
        }

        /// <summary>Opens the session associated with the specified name.</summary>
        /// <param name="sessionName">The name of the current session.</param>
        /// <param name="options">The <see cref="SourceCode.Deployment.Management.OpenSessionOptions"/> to use.</param>
        /// <returns>A byte array that represents the session.</returns>
        public byte[] OpenSession(string sessionName, OpenSessionOptions options)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The owning server returns the serialized session bytes, which are passed back
            // unchanged.
            return conn.RemoteSessionCall<byte[]>(ServerType, "OpenSession", new object[]{sessionName, options});
        }

        /// <summary>Fetches an array of deployment counts [successes | failures] for the specified session.</summary>
        /// <param name="sessionName">The session name associated with the data to be retrieved.</param>
        /// <returns>An array of deployment counts [successes | failures]</returns>
        public object[] GetDeploymentResults(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The array holds the owning server's success and failure counts.
            return conn.RemoteSessionCall<object[]>(ServerType, "GetDeploymentResults", new object[]{sessionName});
        }

        /// <summary>Fetches the specified progress of the specified session, based on the provided session mode. Progress is accumulative.</summary>
        /// <param name="sessionName">The session name associated with the data to be retrieved.</param>
        /// <param name="mode">The mode that the session is in (Edit, Deploy, UploadResources).</param>
        /// <returns>The specified progress result data.</returns>
        public ProgressResult GetProgress(string sessionName, SessionMode mode)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The mode is sent alongside the name, so the owning server picks which progress to
            // read.
            return conn.RemoteSessionCall<ProgressResult>(ServerType, "GetProgress", new object[]{sessionName, mode});
        }

        /// <summary>Cancels the in-progress comparison transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelComparisonForSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The cancel and close calls discard whatever the remote call returns.
            conn.RemoteSessionCall(ServerType, "CancelComparisonForSession", new object[]{sessionName});
        }

        /// <summary>Cancels the in-progress validation transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelValidationForSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Forwards the validation cancel to the owning server.
            conn.RemoteSessionCall(ServerType, "CancelValidationForSession", new object[]{sessionName});
        }

        /// <summary>Cancels the in-progress deployment transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelDeploymentForSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Forwards the deployment cancel to the owning server.
            conn.RemoteSessionCall(ServerType, "CancelDeploymentForSession", new object[]{sessionName});
        }

        /// <summary>Cancels the package resource transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelPackageForSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Forwards the package cancel to the owning server.
            conn.RemoteSessionCall(ServerType, "CancelPackageForSession", new object[]{sessionName});
        }

        /// <summary>Closes an open session on the server.</summary>
        /// <param name="sessionName">The session name to close.</param>
        public void CloseSession(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // CloseSession also needs the session record to exist, so closing an unknown name
            // throws.
            conn.RemoteSessionCall(ServerType, "CloseSession", new object[]{sessionName});
        }

        /// <summary>Sends an encoded state to the specified session. If the session is mis-configured an exception is thrown.</summary>
        /// <param name="sessionName">The session name to send the encoded state to.</param>
        /// <param name="stateBytes">The state for the server.</param>
        /// <returns>A byte array that represents the state returned by the server.</returns>
        public byte[] Send(string sessionName, byte[] stateBytes)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // stateBytes is forwarded still serialized, and decoding happens on the owning server.
            return conn.RemoteSessionCall<byte[]>(ServerType, "Send", new object[]{sessionName, stateBytes});
        }

        /// <summary>Adds a property to the session Model derived from the session name.</summary>
        /// <param name="key">The property key.</param>
        /// <param name="value">The property value.</param>
        /// <param name="sessionName">The session name associated to the session Model in question.</param>
        public void AddModelProperty(string key, string value, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The argument order here is key, value, name, matching the local method rather than
            // putting the name first.
            conn.RemoteSessionCall(ServerType, "AddModelProperty", new object[]{key, value, sessionName});
        }

        /// <summary>Removes a previously added model property from the session Model derived from the session name.</summary>
        /// <param name="key">The property key.</param>
        /// <param name="sessionName">The session name associated to the model the property was added to.</param>
        public void RemoveModelProperty(string key, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Key first and name second, matching the local RemoveModelProperty.
            conn.RemoteSessionCall(ServerType, "RemoveModelProperty", new object[]{key, sessionName});
        }

        /// <summary>Replaces an existing model property or adds a new one if the key doesn't already exist to the session Model derived from the session name.</summary>
        /// <param name="key">The property key.</param>
        /// <param name="value">The property value.</param>
        /// <param name="sessionName">The session name associated to the session Model in question.</param>
        public void SetModelProperty(string key, string value, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Same order as AddModelProperty: key, value, name.
            conn.RemoteSessionCall(ServerType, "SetModelProperty", new object[]{key, value, sessionName});
        }

        /// <summary>Sets an option associated for the session. This is used on the server-side.</summary>
        /// <param name="sessionName">The session name to use with this setting.</param>
        /// <param name="setting">The setting name.</param>
        /// <param name="value">The value.</param>
        public void SetSessionOption(string sessionName, string setting, object value)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Here the session name comes first, again following the local method's order.
            conn.RemoteSessionCall(ServerType, "SetSessionOption", new object[]{sessionName, setting, value});
        }

        /// <summary>Gets the item as defined by the associated Options object.</summary>
        /// <param name="options">The options used to specify the type and how the results should be returned.</param>
        /// <param name="sessionName">The associated session name.</param>
        /// <returns>Result of the get.</returns>
        public GetItemResult GetItem(GetItemOptions options, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Options go first and the name second, as in the local GetItem.
            return conn.RemoteSessionCall<GetItemResult>(ServerType, "GetItem", new object[]{options, sessionName});
        }

        /// <summary>Expires an item in the cache</summary>
        /// <param name="item">The refernece of the item to be expired</param>
        /// <param name="sessionName">Session the item belongs to.</param>
        public void ExpireItemCache(TypedItemRefBase item, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The item reference is sent as an argument for the owning server's cache.
            conn.RemoteSessionCall(ServerType, "ExpireItemCache", new object[] {item, sessionName});
        }

        /// <summary>Expires all items in the cache</summary>
        /// <param name="sessionName">Session to clear.</param>
        public void ClearCache(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Clears the cache on the server that owns the session, not on this one.
            conn.RemoteSessionCall(ServerType, "ClearCache", new object[] { sessionName });
        }

        /// <summary>Fetches a list of items based on the specified options.</summary>
        /// <param name="options">FindItemOptions</param>
        /// <param name="sessionName">The session to uses</param>
        /// <returns>FindItemResult result</returns>
        public FindItemsResult FindItems(QueryItemOptions options, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The owning server applies the RowCount trim, so results arrive already cut.
            return conn.RemoteSessionCall<FindItemsResult>(ServerType, "FindItems", new object[]{options, sessionName});
        }

        /// <summary>When the session is in edit mode, it represents the ComplexTypes defined in a subscription to the SourceCode Geneva base class library.</summary>
        /// <param name="sessionName">The current Session Name.</param>
        /// <returns>ComplexType.</returns>
        public IEnumerable<ComplexType> GetBaseTypes(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The result is cast to IEnumerable of ComplexType; any other returned type throws
            // InvalidCastException.
            return conn.RemoteSessionCall<IEnumerable<ComplexType>>(ServerType, "GetBaseTypes", new object[]{sessionName});
        }

        /// <summary>Gets the item associated with member.</summary>
        /// <param name="memberRef">MemberRef.</param>
        /// <param name="sessionName">The session name associated with the context object and session.</param>
        /// <returns>Item.</returns>
        public Stream GetItemDefinition(MemberRefBase memberRef, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // This method only casts the returned object to Stream.
            return conn.RemoteSessionCall<Stream>(ServerType, "GetItemDefinition", new object[]{memberRef, sessionName});
        }

        /// <summary>Retrieves all versions of a given item found in the valid resource configurations.</summary>
        /// <param name="memberRef">The item to find all versions of.</param>
        /// <param name="sessionName">The session name associated with the context object and session.</param>
        /// <returns>An ItemVersions object containing a list of items that are of the same type as the one provided, including it.</returns>
        public ItemVersions GetItemVersions(MemberRefBase memberRef, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // The reference is sent as given, and the versions come from the owning server's
            // configuration.
            return conn.RemoteSessionCall<ItemVersions>(ServerType, "GetItemVersions", new object[]{memberRef, sessionName});
        }

        /// <summary>Fetches a dependency tree based on the valid resource configurations in the Session.</summary>
        /// <param name="options">The options for the search.</param>
        /// <param name="sessionName">Session Name to use.</param>
        /// <returns>List of dependency objects.</returns>
        public IValidationResults GetReferenceInfo(QueryValidationOptions options, string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Options go first and the name second, as in the local GetReferenceInfo.
            return conn.RemoteSessionCall<IValidationResults>(ServerType, "GetReferenceInfo", new object[]{options, sessionName});
        }

        /// <summary>Creates a Deployment Plan that takes into account dependencies of resources in the deployment bundle.</summary>
        /// <param name="sessionName">The session's name.</param>
        /// <returns><see cref="T:SourceCode.Deployment.Management.DeploymentPlan"/>.</returns>
        public byte[] CreateDeploymentPlan(string sessionName)
        {
            DeploymentServerConnection conn = OpenConnectionToDesiredDeploymentServer(sessionName);
            // Returns the plan still serialized, as produced by the owning server.
            return conn.RemoteSessionCall<byte[]>(ServerType, "CreateDeploymentPlan", new object[]{sessionName});
        }

        /// <summary>Releases all resources used by <see cref="T:DeploymentServerRemote"/>.</summary>
        public void Dispose()
        {
            // Every cached connection is disposed; the dictionary itself is left as it is.
            foreach (KeyValuePair<string, DeploymentServerConnection> conn in _deploymentServerConnections)
            {
                conn.Value.Dispose();
            }
        }
    }
}
