/*
 * Serves deployment requests against sessions held on the running hosting server. Resource uploads
 * are buffered per resource id in memory streams and reach the data service only on commit.
 * Session calls look up a session context by name from the shared session manager, act on the
 * session inside a using block, and mostly return null or an empty result when no session is
 * found. Data that crosses the wire is serialized to byte arrays with one shared formatter. Many
 * calls switch to the process identity first, and several take the session's own locks while
 * reading state that other calls change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Design;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Runtime.Serialization;
namespace SourceCode.Deployment.Runtime
{
    /// <summary>
    /// Local implementation of IDeploymentServer.
    /// Targeted on the currently running instance of the Hosting Server
    /// </summary>
    internal class DeploymentServerLocal : IDeploymentServer, IDisposable, IServiceProvider
    {
        /// <summary>
        /// Gives access to the marshaling context, from which OpenSession reads the current session
        /// owner.
        /// </summary>
        IServerMarshaling _serverMarshaling;
        /// <summary>
        /// Static and created only when still null, so every instance shares the data service built
        /// by the first constructor, with that constructor's server id and logger.
        /// </summary>
        static IDataService _dataService = null;
        /// <summary>
        /// Maps a resource id to the bytes written for it so far; a stream exists from
        /// CreateResource until Dispose clears the map, and each commit replaces it with a fresh
        /// one.
        /// </summary>
        readonly Dictionary<int, MemoryStream> _bufferedStreams = new Dictionary<int, MemoryStream>();
        /// <summary>
        /// Static, so all instances share one session manager; each constructor replaces it with a
        /// new one bound to that instance.
        /// </summary>
        static SessionManager _sessionManager;
        /// <summary>
        /// Fallback provider for every GetService request other than ISessionManager.
        /// </summary>
        readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// One formatter shared by all calls, used to turn SessionData, SyncState and
        /// DeploymentPlan objects into byte arrays and to decode incoming SyncState bytes.
        /// </summary>
        static readonly IFormatter _formatter = new FastBinaryFormatter();

        private const string _errorSource = "DeploymentServer";

        /// <summary>Creates the deployment server, which maintains a list of valid/open sessions and associates calls with them.</summary>
        /// <param name="provider">The service provider.</param>
        /// <param name="serverId">The id of the hosting server being targeted.</param>
        public DeploymentServerLocal(IServiceProvider provider, int serverId)
        {
            // A null provider fails here rather than at the first service lookup below.
            if (provider == null)
                throw new ArgumentNullException("provider");

            _serviceProvider = provider;
            _serverMarshaling = provider.GetService<IServerMarshaling>();
            var sm = provider.GetService<IServiceMarshalling>();
            
            // The data service is built only when none exists yet, using the logger hosted by the
            // service marshaller; later constructors reuse it and ignore their own serverId.
            if(_dataService == null)
                _dataService = new SqlDataService(serverId, (ILogger)sm.GetHostedService(typeof(ILogger)));
            // Created after the data service is ensured, and handed this instance, which also
            // implements IServiceProvider.
            _sessionManager = new SessionManager(this, _dataService);
        }

        /// <summary>Creates a new resource in the Deployment Server.</summary>
        /// <param name="resourceName">The name of the resource to create. Resource names must be unique.</param>
        /// <returns>The id of the newly created resource.</returns>
        public int CreateResource(string resourceName)
        {
            // The data service allocates the id, and it must not already be in the buffer map,
            // because Dictionary.Add throws ArgumentException on a duplicate key.
            int resourceID = _dataService.CreateResource(resourceName);

            //prepare the memory buffer
            var stream = new MemoryStream();
            // Locked because commits and Dispose also change the buffer map.
            lock (_bufferedStreams)
                _bufferedStreams.Add(resourceID, stream);

            return resourceID;
        }

        /// <summary>Writes the data in a <see cref="byte"/> array to the specified resource.</summary>
        /// <param name="resourceID">The unique id of the resource that will recieve the data.</param>
        /// <param name="buffer">The data to write.</param>
        public void WriteToResource(int resourceID, byte[] buffer)
        {
            // Null or empty buffers are ignored, so they never require a buffered stream to exist.
            if (buffer == null || buffer.Length == 0)
                return;

            // Writing to an id that was never created, or after Dispose cleared the map, fails
            // with StreamNotFound.
            if (!_bufferedStreams.ContainsKey(resourceID))
                throw new InvalidOperationException(Resources.StreamNotFound);

            // Appends at the stream's end. For example, writing 100 bytes and then 50 bytes leaves
            // 150 buffered bytes for the commit.
            _bufferedStreams[resourceID].Write(buffer, 0, buffer.Length);
        }

        /// <summary>Commits a writing transaction to a resource.</summary>
        /// <param name="resourceID">The unique id of the resource that was being written.</param>
        public void CommitWriteToResource(int resourceID)
        {
            // All buffered bytes go to the data service in one call and the stream is disposed
            // afterwards; an id with no buffer throws KeyNotFoundException from the indexer.
            using (_bufferedStreams[resourceID])
            {
                // ToArray copies every byte written, whatever the stream position.
                _dataService.WriteToResource(resourceID, _bufferedStreams[resourceID].ToArray());
            }

            // A new empty stream replaces the disposed one, so later writes to the same id start a
            // fresh batch instead of hitting a closed stream.
            lock (_bufferedStreams)
                _bufferedStreams[resourceID] = new MemoryStream();
        }

        /// <summary>Fetches the stream data of the specified resource.</summary>
        /// <param name="resourceID">The unique id of the resource in question.</param>
        public Stream GetResource(int resourceID)
        {
            // Reads straight from the data service, so bytes that are still buffered and not yet
            // committed are not included.
            return _dataService.GetResource(resourceID);
        }

        /// <summary>Fetches the stream data of the specified resource and removes it from the database.</summary>
        /// <param name="resourceID">The unique id of the resource in question.</param>
        /// <returns>Returns the stream of the given resource</returns>
        Stream GrabResource(int resourceID)
        {
            // Unlike GetResource, this goes through the data service's grab call.
            var stream = _dataService.GrabResource(resourceID);
            // Rewound so the caller reads from the first byte, whatever position the data service
            // left the stream at.
            stream.Position = 0;

            return stream;
        }

        /// <summary>Creates a new session and associates it with the provided name.</summary>
        /// <param name="sessionName">The session name to use. Session names must be globally unique.</param>
        /// <returns>SessionData structure that contains basic session info.</returns>
        public SessionData CreateSession(string sessionName)
        {
            // New sessions are always wrapped with ValidateAll, whatever options OpenSession is
            // later given.
            return new SessionData(_sessionManager.CreateSession(sessionName), OpenSessionOptions.ValidateAll);
        }

        /// <summary>Creates a new session, associates it with the provided name and marks the session as an edit session, rather than a deployment session.</summary>
        /// <param name="sessionName">The session name to use. Session names must be globally unique.</param>
        /// <returns>SessionData structure that contains basic session info.</returns>
        public SessionData CreateEditSession(string sessionName)
        {
            // Same as CreateSession, except that the session manager's edit-session call creates
            // the session.
            return new SessionData(_sessionManager.CreateEditSession(sessionName), OpenSessionOptions.ValidateAll);
        }

        /// <summary>Opens the session associated with the passed sessionName.</summary>
        /// <param name="sessionName">The Session Name.</param>
        public byte[] OpenSession(string sessionName, OpenSessionOptions options)
        {
            // Impersonating a zero token runs the session work under the process identity, and the
            // caller's identity comes back when the block ends.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The context is disposed when the block ends, including on the return and throw
                // paths below.
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    if (context.Session != null)
                    {
                        var session = context.Session;
                        // The owner name comes from the hosting server's marshaling context for
                        // the current call.
                        string contextUsername = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner.FQN;

                        // see if the session is owned by the current user
                        if (session == null || string.IsNullOrEmpty(contextUsername) || !session.SessionOwner.FQN.Equals(contextUsername, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidOperationException(Resources.SessionDoesNotExistError);
                        }

                        // Locking the session keeps out other code that locks it, such as
                        // CreateDeploymentPlan, while its data is captured.
                        lock (session)
                        {
                            using (var ms = new MemoryStream())
                            {
                                // The options decide what SessionData captures; the result leaves
                                // as serialized bytes.
                                SessionData data = new SessionData(session, options);
                                _formatter.Serialize(ms, data);
                                byte[] retVal = ms.ToArray();

                                return retVal;
                            }
                        }
                    }
                    // A name with no session gives null rather than an error.
                    return null;
                }
            }
        }

        /// <summary>Fetches an array of deployment counts [successes | failures] for the specified session.</summary>
        /// <param name="sessionName">The session name associated with the data to be retrieved.</param>
        /// <returns>An array of deployment counts [successes | failures]</returns>
        public object[] GetDeploymentResults(string sessionName)
        {
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    using (var context = _sessionManager.GetSessionContext(sessionName))
                    {
                        var session = context.Session;
                        if (session == null)
                            return null;

                        // DeploymentSync is the same lock GetProgress takes for deployment
                        // progress, so the count sees a results list that is not changing.
                        lock (session.DeploymentSync)
                        {
                            uint successes = 0;
                            uint failures = 0;
                            // Only Success and Failure entries are counted, and any other status
                            // is skipped. For example, Success, Failure, Success plus one other
                            // status give [2, 1].
                            for (int i = 0; i < session.DeploymentResults.Count; i++)
                            {
                                var result = session.DeploymentResults[i];

                                if (result.Result == DeploymentResultStatus.Failure)
                                    failures++;
                                else if (result.Result == DeploymentResultStatus.Success)
                                    successes++;
                            }

                            // The counts are boxed as uint, so callers must unbox them as uint,
                            // not int.
                            return new object[] { successes, failures };
                        }
                    }
                }
            }
            catch (TargetInvocationException ti)
            {
                // Callers receive the inner exception instead of the TargetInvocationException
                // wrapper.
                throw ti.InnerException;
            }
        }

        /// <summary>Fetches the specified progress of the specified session, based on the provided session mode. Progress is accumulative.</summary>
        /// <param name="sessionName">The session name associated with the data to be retrieved.</param>
        /// <param name="mode">The mode that the session is in (Edit = Package progress, Deploy = Deployment progress, UploadResources = Upload progress).</param>
        /// <returns>The specified progress result data.</returns>
        public ProgressResult GetProgress(string sessionName, SessionMode mode)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    var session = context.Session;

                    if (session == null)
                        return null;

                    // Each mode reads its progress under the lock that guards it: ModelSync for
                    // package progress and DeploymentSync for deployment progress. Upload progress
                    // is read without a lock.
                    switch (mode)
                    {
                        case SessionMode.Edit:
                            lock (session.ModelSync)
                                return session.PackageProgress;
                        case SessionMode.Deploy:
                            lock (session.DeploymentSync)
                                return session.DeploymentProgress;
                        case SessionMode.UploadResources:
                            return session.UploadProgress;
                    }
                }
            }

            // A mode not listed above, or a missing session, gives null.
            return null;
        }

        /// <summary>Cancels the in-progress comparison transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelComparisonForSession(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    // Cancelling a session that does not exist does nothing; the other cancel
                    // calls below behave the same way.
                    if (context.Session != null)
                        context.Session.CancelCompare();
                }
            }
        }

        /// <summary>Cancels the in-progress validation transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelValidationForSession(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    if (context.Session != null)
                        context.Session.CancelValidate();
                }
            }
        }

        /// <summary>Cancels the in-progress deployment transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelDeploymentForSession(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    if (context.Session != null)
                        context.Session.CancelDeploy();
                }
            }
        }

        /// <summary>Cancels the package resource transaction on the specified session.</summary>
        /// <param name="sessionName">The session name to cancel.</param>
        public void CancelPackageForSession(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    if (context.Session != null)
                        context.Session.CancelPackageItems();
                }
            }
        }

        /// <summary>Closes an open session on the server.</summary>
        /// <param name="sessionName">The session name to close.</param>
        public void CloseSession(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Closing goes straight to the session manager, with no context lookup here.
                _sessionManager.CloseSession(sessionName);
            }
        }

        /// <summary>Sends an encoded state to the specified session. If the session is mis-configured an exception is thrown.</summary>
        /// <param name="sessionName">The session name to send the encoded state to.</param>
        /// <param name="stateBytes">The state for the server.</param>
        /// <returns>A serialized <see cref="T:SyncState" /> object.</returns>
        public byte[] Send(string sessionName, byte[] stateBytes)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    if (context.Session != null)
                    {
                        // stateBytes must hold a SyncState written by this kind of formatter; a
                        // null array makes the MemoryStream constructor throw
                        // ArgumentNullException.
                        using (var ms = new MemoryStream(stateBytes))
                        {

                            // The cast throws InvalidCastException if the bytes hold a different
                            // type.
                            var initialState = (SyncState)_formatter.Deserialize(ms);
                            if (initialState != null)
                            {
                                // The session answers with its own state, which is serialized back
                                // for the caller.
                                var returnedState = context.Session.Send(initialState);
                                using (var retVal = new MemoryStream())
                                {
                                    _formatter.Serialize(retVal, returnedState);
                                    return retVal.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            // Null comes back when no session exists or the decoded state is null.
            return null;
        }

        /// <summary>Adds a property to the session Model derived from the session name.</summary>
        /// <param name="key">The property key.</param>
        /// <param name="value">The property value.</param>
        /// <param name="sessionName">The session name associated to the session Model in question.</param>
        public void AddModelProperty(string key, string value, string sessionName)
        {
            // The model property calls do not switch identity, unlike the session lifecycle calls
            // above.
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                    context.Session.Model.ModelProperties[key] = value;
            }
        }

        /// <summary>Removes a previously added model property from the session Model derived from the session name.</summary>
        /// <param name="key">The property key.</param>
        /// <param name="sessionName">The session name associated to the model the property was added to.</param>
        public void RemoveModelProperty(string key, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                // Removing stores null under the key instead of deleting the entry.
                if (context.Session != null)
                    context.Session.Model.ModelProperties[key] = null;
            }
        }

        /// <summary>Replaces an existing model property or adds a new one if the key doesn't already exist to the session Model derived from the session name.</summary>
        /// <param name="key">The property key.</param>
        /// <param name="value">The property value.</param>
        /// <param name="sessionName">The session name associated to the session Model in question.</param>
        public void SetModelProperty(string key, string value, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                // Assigning by key adds the entry or overwrites an existing one.
                context.Session.Model.ModelProperties[key] = value;
            }
        }

        /// <summary>Gets the item as defined by the associated Options object.</summary>
        /// <param name="options">The options used to specify the type and how the results should be returned.</param>
        /// <param name="sessionName">The associated session name.</param>
        /// <returns>Result of the get.</returns>
        public GetItemResult GetItem(GetItemOptions options, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                    return context.Session.GetItem(options);
                // A missing session yields an empty result object, never null.
                return new GetItemResult();
            }
        }

        /// <summary>Expires an item in the cache</summary>
        /// <param name="item">The reference of the item to be expired</param>
        /// <param name="sessionName">Session the item belongs to.</param>
        public void ExpireItemCache(TypedItemRefBase item, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                    context.Session.ExpireItemCache(item);
            }
        }

        /// <summary>Expires all items in the cache</summary>
        /// <param name="sessionName">Session to clear.</param>
        public void ClearCache(string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                    context.Session.ClearCache();
            }
        }

        /// <summary>Fetches a list of items based on the specified options.</summary>
        /// <param name="options">FindItemOptions</param>
        /// <param name="sessionName">The session to uses</param>
        /// <returns>FindItemResult result</returns>
        public FindItemsResult FindItems(QueryItemOptions options, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                {
                    var result = context.Session.FindItems(options);
                    if (result != null)
                    {
                        // A RowCount below 1 means no limit. Otherwise the list is cut to the
                        // first RowCount items; for example, 12 found with RowCount 5 returns the
                        // first 5.
                        return options.RowCount < 1 ? result : new FindItemsResult(result.Result.Take(options.RowCount).ToArray(options.RowCount));
                    }
                }
            }
            // A missing session or a null result gives an empty result object.
            return new FindItemsResult();
        }

        /// <summary>When the session is in edit mode, it represents the ComplexTypes defined in a subscription to the SourceCode Geneva base class library.</summary>
        /// <param name="sessionName">The current Session Name.</param>
        /// <returns>ComplexType.</returns>
        public IEnumerable<ComplexType> GetBaseTypes(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    // The enumeration is materialized with ToArray while the context is still
                    // open, so it never runs after the using block ends.
                    if (context.Session != null)
                        return context.Session.GetBaseTypes().ToArray();
                }
                return Enumerable.Empty<ComplexType>();
            }
        }

        /// <summary>Gets the item associated with member.</summary>
        /// <param name="memberRef">MemberRef.</param>
        /// <param name="sessionName">The session name associated with the context object and session.</param>
        /// <returns>Item.</returns>
        public Stream GetItemDefinition(MemberRefBase memberRef, string sessionName)
        {
            // Here the context is fetched before the identity switch, so the lookup runs under the
            // caller's identity and only the definition read runs under the process identity.
            using (SessionContext context = _sessionManager.GetSessionContext(sessionName))
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    if (context.Session != null)
                        return context.Session.GetItemDefinition(memberRef);
                }
                // Null when the session is missing.
                return null;
            }
        }

        /// <summary>Retrieves all versions of a given item found in the valid resource configurations.</summary>
        /// <param name="memberRef">The item to find all versions of.</param>
        /// <param name="sessionName">The session name associated with the context object and session.</param>
        /// <returns>An ItemVersions object containing a list of items that are of the same type as the one provided, including it.</returns>
        public ItemVersions GetItemVersions(MemberRefBase memberRef, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                    return context.Session.GetItemVersions(memberRef);
                // Null when the session is missing, as in GetReferenceInfo below.
                return null;
            }
        }

        /// <summary>Fetches a dependency tree based on the valid resource configurations in the Session.</summary>
        /// <param name="options">The options for the search.</param>
        /// <param name="sessionName">Session Name to use.</param>
        /// <returns>List of dependency objects.</returns>
        public IValidationResults GetReferenceInfo(QueryValidationOptions options, string sessionName)
        {
            using (var context = _sessionManager.GetSessionContext(sessionName))
            {
                if (context.Session != null)
                    return context.Session.GetReferenceInfo(options);
                return null;
            }
        }

        /// <summary>Sets an option associated for the session. This is used on the server-side.</summary>
        /// <param name="sessionName">The session name to use with this setting.</param>
        /// <param name="setting">The setting name.</param>
        /// <param name="value">The value.</param>
        public void SetSessionOption(string sessionName, string setting, object value)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    // Options reach the session only when it exists; an unknown name is ignored.
                    if (context.Session != null)
                        context.Session.SetOption(setting, value);
                }
            }
        }

        /// <summary>Creates a Deployment Plan that takes into account dependencies of resources in the deployment bundle.</summary>
        /// <param name="sessionName">The session's name.</param>
        /// <returns><see cref="T:SourceCode.Deployment.Management.DeploymentPlan"/>.</returns>
        public byte[] CreateDeploymentPlan(string sessionName)
        {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (var context = _sessionManager.GetSessionContext(sessionName))
                {
                    if (context.Session != null)
                    {
                        var session = context.Session;
                        // Holds the session lock, as OpenSession does, while the plan is built and
                        // serialized.
                        lock (session)
                        {
                            using (var ms = new MemoryStream())
                            {
                                // The plan is serialized so it can be returned through the same
                                // byte-array interface as OpenSession.
                                DeploymentPlan plan = session.CreateDeploymentPlan(sessionName);
                                _formatter.Serialize(ms, plan);
                                return ms.ToArray();
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>Releases all resources used by the class.</summary>
        public void Dispose()
        {
            // Runs the managed cleanup and then tells the garbage collector that no finalizer call
            // is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Releases all resources used by the class.</summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Interlocked.Exchange takes the shared manager and clears the field in one step,
                // so when two instances dispose at once only one of them receives and disposes it.
                SessionManager sm = Interlocked.Exchange(ref _sessionManager, null);
                if (sm != null)
                    sm.Dispose();

                if (_sessionManager != null)
                    _sessionManager.Dispose();

                _sessionManager = null;

                // Clearing the buffers discards any uncommitted resource data, and later writes to
                // those ids fail with StreamNotFound.
                lock (_bufferedStreams)
                    _bufferedStreams.Clear();
            }
        }

        /// <summary>Returns an object that represents a service provided by this instance.</summary>
        /// <returns>An object that represents a service provided by this instance.</returns>
        /// <param name="serviceType">The service type.</param>
        public object GetService(Type serviceType)
        {
            // Session manager requests are answered from the shared field, which is null after
            // Dispose.
            if (typeof(ISessionManager) == serviceType)
                return _sessionManager;

            // Every other service type goes to the provider given to the constructor.
            if (_serviceProvider != null)
                return _serviceProvider.GetService(serviceType);

            return null;
        }

    }
}
