/*
 * Keeps live deployment sessions in a process-wide MemoryCache keyed by session name and mirrors
 * each one in the data store. Creating a session clears an earlier one of the same name for the
 * same owner, composes its MEF extensions, caches it under a permanent or sliding-expiry policy
 * and then asks the data store for its numeric id. Explicit closing and expiry both end by closing
 * the session object and its store record. Cache additions and removals run under a lock on the
 * cache object itself, and the cache, policies, composition services and marshaling are static, so
 * every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Design;
using System.IO;
using System.Threading;
using SourceCode.ComponentModel;
using static SourceCode.ComponentModel.LoggingData;
using SourceCode.ComponentModel.Services;
using SourceCode.ComponentModel.Services.Extensions;
using SourceCode.Deployment.Management;
using SourceCode.Deployment.Runtime.Extensibility;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Runtime.Services.SmartObjects;
using SourceCode.Server.Extensibility;
using SourceCode.Server.Extensibility.Configuration;
using System.Configuration;
using System.Runtime.Caching;
using System.Linq;
using SourceCode.Logging;

namespace SourceCode.Deployment.Runtime
{
    internal class SessionManager : ISessionManager, IDisposable
    {
        #region Members

        private const string SessionCacheName = "CALRELIO ServerSession Cache";

        /// <summary>
        /// Created by the first constructor and shared by every instance; it is also the lock
        /// object for all cache changes.
        /// </summary>
        private static MemoryCache _sessionCache;

        /// <summary>
        /// Replaced by each constructor and cleared by Dispose, and every instance's
        /// InitializeSession uses whichever object is current.
        /// </summary>
        private static CompositionServices _compositionServices;
        /// <summary>
        /// Built once by the first constructor, so its removal callback stays bound to that first
        /// instance, which handles expiry of every transient session.
        /// </summary>
        private static CacheItemPolicy _transientSessionCachePolicy;
        /// <summary>
        /// NotRemovable and without a callback, so permanent sessions stay until removed explicitly
        /// and never reach CacheItemRemovedCallback.
        /// </summary>
        private static CacheItemPolicy _permanentSessionCachePolicy;
        private ServiceContainer _serviceContainer;
        private IDataService _dataService;

        private static IServerMarshaling _serverMarshaling;

        #endregion

        #region Constructors
        static SessionManager()
        {

        }
        #endregion

        #region Construction

        internal SessionManager(IServiceProvider provider, IDataService dataService)
        {

            _serviceContainer = new ServiceContainer(provider);

            if (_dataService == null)
                _dataService = dataService;

            // Only the first construction creates the cache; later instances reuse it along with
            // every session already in it.
            if (_sessionCache == null)
                _sessionCache = new MemoryCache(SessionCacheName, null);

            // A fresh composition services object replaces the shared one. Its Init reads the host
            // port and setup file, and it logs rather than throws when the configuration manager
            // is missing or the setup file can't be loaded.
            _compositionServices = new CompositionServices();
            _compositionServices.Init(_serviceContainer.GetRequiredService<IServiceMarshalling>(), _serviceContainer.GetRequiredService<IServerMarshaling>());
            if (_transientSessionCachePolicy == null)
            {
                // The setting counts whole minutes: "20" gives a 20-minute sliding window, a
                // missing setting converts to 0, which is TimeSpan.Zero and means no sliding
                // expiration, and a non-numeric value throws from the constructor.
                var timeout = Convert.ToUInt64(ConfigurationManager.AppSettings["sessiontimeout"]);
                _transientSessionCachePolicy = new CacheItemPolicy();
                _transientSessionCachePolicy.SlidingExpiration = TimeSpan.FromMinutes(timeout);
                // Expiry and eviction of transient sessions land in CacheItemRemovedCallback,
                // which closes the session.
                _transientSessionCachePolicy.RemovedCallback = CacheItemRemovedCallback;
                _transientSessionCachePolicy.Priority = CacheItemPriority.Default;
            }
            if (_permanentSessionCachePolicy == null)
            {
                _permanentSessionCachePolicy = new CacheItemPolicy();
                _permanentSessionCachePolicy.Priority = CacheItemPriority.NotRemovable;
            }
            _serverMarshaling = provider.GetService<IServerMarshaling>();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Overload that hands the package stream to the new session; it follows the same clear,
        /// initialize and cache steps as the name-only overload, without the creation log entry.
        /// </summary>
        internal ServerSession CreateSession(string sessionName, Stream packageStream)
        {
            try
            {
                // Holding the cache lock across lookup, clearing and adding keeps two callers from
                // creating the same name at once; AddSessionToCache takes the same lock again,
                // which Monitor allows on the same thread.
                lock (_sessionCache)
                {
                    var existingSession = _sessionCache[sessionName] as ServerSession;
                    // The owner comes from the current marshaling context and decides whether an
                    // existing session with this name may be replaced.
                    FQName currentSessionOwner = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner;
                    // Throws SessionExistsException when another owner holds the name, which the
                    // catch below logs and rethrows.
                    ClearSession(sessionName, existingSession, currentSessionOwner);

                    ServerSession session = new ServerSession(_serviceContainer, sessionName, currentSessionOwner, packageStream);

                    // Extensions are composed before the session is cached, so a missing catalog
                    // configuration section throws here before anything new enters the cache.
                    InitializeSession(session);
                    // Caching also creates the data store record and sets SessionID, so the
                    // returned session is ready for deployment logging.
                    AddSessionToCache(session);
                    return session;
                }
            }
            catch (Exception e)
            {
                DeploymentServer.LogErrorMessage(String.Format("CreateSession(string sessionName, sessionOwner) sessionName: {0}", sessionName), e);
                throw;
            }
        }
        internal ServerSession CreateSession(string sessionName)
        {
            try
            {
                lock (_sessionCache)
                {
                    var existingSession = _sessionCache[sessionName] as ServerSession;
                    FQName currentSessionOwner = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner;
                    ClearSession(sessionName, existingSession, currentSessionOwner);

                    this.LogMessage(sessionName, new CodeLocation("SessionManager.cs", "internal ServerSession CreateSession(string sessionName)", 0), "Create Session");

                    ServerSession session = new ServerSession(_serviceContainer, sessionName, currentSessionOwner);

                    InitializeSession(session);
                    AddSessionToCache(session);

                    return session;
                }
            }
            catch (Exception e)
            {
                DeploymentServer.LogErrorMessage(String.Format("CreateSession(string sessionName, sessionOwner) SeesionName: {0}", sessionName), e);
                throw;
            }
        }
        /// <summary>
        /// Frees the name for the current owner or throws SessionExistsException. A cached session
        /// owned by the caller is removed, which closes it and its store record, while one owned by
        /// someone else throws with that owner's name. With nothing cached the data store is asked,
        /// which also covers sessions recorded by another server: a record from this server and
        /// owner is closed, and any other existing record throws.
        /// </summary>
        internal void ClearSession(string sessionName, ServerSession existingSession, FQName currentSessionOwner)
        {
            if (existingSession != null)
            {
                if (existingSession.SessionOwner.Equals(currentSessionOwner))
                {
                    this.RemoveSessionFromCache(sessionName);
                }
                else
                    throw new SessionExistsException(existingSession.Name, existingSession.SessionOwner.FQN);
            }
            else
            {
                var session = _dataService.OpenSession(sessionName);
                if (session.Exists)
                {
                    // The two branches compare owners differently: the cached case uses FQName
                    // equality, this one compares the stored owner string with the caller's FQN.
                    if (session.ServerId == DeploymentServer.CurrentServerId && session.Owner.Equals(currentSessionOwner.FQN))
                        _dataService.CloseSession(sessionName);
                    else
                        throw new SessionExistsException(sessionName, session.Owner);
                }
            }
        }

        /// <summary>
        /// The session is already cached and initialized before its mode becomes Edit, so
        /// initialization is the same as for a normal session.
        /// </summary>
        internal ServerSession CreateEditSession(string sessionName)
        {
            var session = this.CreateSession(sessionName);
            session.SessionMode = SessionMode.Edit;
            return session;
        }

        /// <summary>
        /// Writes the deployment start record only for a cached session with deployment logging on,
        /// passing a fixed intent value and the resource id as the stream id; the intent is
        /// rewritten later when the DeploymentIntent option changes. Unknown names are ignored.
        /// </summary>
        public void StartDeployment(string sessionName, int resourceId)
        {
            lock (_sessionCache)
            {
                var session = _sessionCache[sessionName] as ServerSession;

                if (session != null && session.DeploymentLoggingEnabled)
                    _dataService.StartDeployment(session.SessionID, session.Name, session.SessionOwner.FQN, session.NoAnalyze, 1, ((IDeployOptions)session).DeployAsSystem, resourceId);
            }
        }

        /// <summary>
        /// Stores the model's items only when the session is cached and logs deployments; otherwise
        /// it does nothing.
        /// </summary>
        public void CreateModelItems(string sessionName, IModel model)
        {
            var session = _sessionCache[sessionName] as ServerSession;

            if (session != null && session.DeploymentLoggingEnabled)
                _dataService.CreateModelItems(session.SessionID, model);
        }

        /// <summary>
        /// Builds a MEF container for the session from the primary catalog configuration section
        /// plus the catalog data type, and exports the session as IQueryContext so parts can import
        /// it. It fills the runtime and collation service collections, initializes each runtime
        /// service with the session and its name, and hands all three to the session.
        /// ComposeWithLogging logs composition errors rather than throwing, so the session is still
        /// created, while a missing configuration section throws.
        /// </summary>
        private CompositionContainer InitializeSession(ServerSession session)
        {
            // Initialize/Compose the Catalog of Collators/Extenstions
            TypeCatalog primaryCatalog = new TypeCatalog(typeof(DeploymentServer.DeploymentCatalogData));
            CompositionContainer container = _compositionServices.GetContainerInstance("sourceCode.runtime.primaryCatalog", primaryCatalog);
            container.ComposeExportedValue<IQueryContext>(session);
            RuntimeServiceCollection runtimeServices = new RuntimeServiceCollection();
            CollationServiceCollection collationServices = new CollationServiceCollection();
            _compositionServices.ComposeWithLogging(container, runtimeServices, collationServices);
            foreach (var service in runtimeServices.Services)
                service.Initialize(session, session.Name);

            session.InitializeRuntimeServices(container, runtimeServices, collationServices);
            // Read from the data store once per session; the start, model item, intent and log
            // time writes all check this flag.
            session.DeploymentLoggingEnabled = _dataService.ReadDeploymentLoggingSetting();

            return container;
        }

        /// <summary>
        /// Closes a cached session only when the caller owns it or the admin check returns true; an
        /// empty name, an unknown name or a missing owner does nothing. A forced full garbage
        /// collection runs on every call, whether or not a session was closed.
        /// </summary>
        internal void CloseSession(string sessionName)
        {
            if (!string.IsNullOrEmpty(sessionName))
            {
                var session = _sessionCache[sessionName] as ServerSession;
                FQName currentSessionOwner = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner;
                if (session != null && currentSessionOwner != null)
                {
                    // Asks the server singleton, under the default server session, whether the
                    // caller is an administrator; the returned object is cast straight to bool.
                    var verifyAdminUser = (bool)_serverMarshaling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { currentSessionOwner.FQN }, _serverMarshaling.GetSecurityManagerContext().GetDefaultServerSession());

                    if (session.SessionOwner.FQN.Equals(currentSessionOwner.FQN) | verifyAdminUser)
                    {
                        this.LogMessage(sessionName, new CodeLocation("SessionManager.cs", "internal void CloseSession(string sessionName)", 0), "Close session by user");
                        RemoveSessionFromCache(sessionName);
                    }
                }
            }
            System.GC.Collect(2, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Closes sessions from a snapshot list so removing entries doesn't disturb the
        /// enumeration. Each goes through CloseSession, so only sessions the current caller owns,
        /// or all of them when the caller passes the admin check, are closed, and each call forces
        /// a garbage collection.
        /// </summary>
        private void CloseAllSessions()
        {
            this.LogMessage(string.Empty, new CodeLocation("SessionManager.cs", "private void CloseAllSessions()", 0), "All Sesions to close");
            lock (_sessionCache)
            {
                if (_sessionCache != null)
                {
                    List<KeyValuePair<string, object>> toClose = _sessionCache.ToList();
                    foreach (var item in toClose)
                    {
                        var session = item.Value as ServerSession;
                        CloseSession(session.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new context holding this manager and the name on every call.
        /// </summary>
        public SessionContext GetSessionContext(string sessionName)
        {
            return new SessionContext(this, sessionName);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Interlocked.Exchange hands the service container to only one caller, so it is disposed
        /// once; the sessions CloseAllSessions may close are closed next. The static composition
        /// services reference is cleared for every instance until the next constructor sets it
        /// again, while the cache and any sessions left in it outlive this instance.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear the instance of the service container
                var container = Interlocked.Exchange(ref _serviceContainer, null);
                container?.Dispose();              

                //Close All idle sessions
                CloseAllSessions();
            }

            _dataService = null;
            _compositionServices = null;                    
            _serviceContainer = null;
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The SessionIsPermanent option picks the policy and defaults to permanent when unset.
        /// Removing an earlier entry first also closes that entry's store record, and it keeps Add
        /// from refusing an existing key. Only a successful Add subscribes the option event and
        /// creates a store session whose id becomes SessionID; a false result means neither
        /// happened.
        /// </summary>
        private bool AddSessionToCache(ServerSession session)
        {
            lock (_sessionCache)
            {
                // remove the session first (in case the session exists)
                RemoveSessionFromCache(session.Name);

                bool added = false;

                //Permanent session
                if (session.GetOption("SessionIsPermanent", true))
                    added = _sessionCache.Add(new CacheItem(session.Name, session), _permanentSessionCachePolicy);
                //Session With Expiration
                else
                    added = _sessionCache.Add(new CacheItem(session.Name, session), _transientSessionCachePolicy);

                if (added)
                {
                    session.OptionChangedEvent += SessionOptionChangedCallback;
                    // StartDeployment and the other logging writes look up this id through the
                    // session.
                    session.SessionID = _dataService.CreateSession(session.Name, session.SessionOwner.FQN);
                }

                return added;
            }
        }

        /// <summary>
        /// Removes and closes a cached session, and always closes the store record for the name
        /// even when nothing was cached. The removal reason is Removed, so CacheItemRemovedCallback
        /// ignores it and the session is closed here after the lock block. Returns true only if a
        /// session was in the cache.
        /// </summary>
        private bool RemoveSessionFromCache(string sessionName)
        {
            bool removed = false;
            ServerSession removedSession = null;

            lock (_sessionCache)
            {
                // MemoryCache.Remove returns the removed value, or null when the name isn't
                // cached.
                removedSession = (ServerSession)_sessionCache.Remove(sessionName, (String)null);
            }

            if (removedSession != null)
            {
                removed = true;
                // Unsubscribe the option changed event and close the server session object
                removedSession.OptionChangedEvent -= SessionOptionChangedCallback;
                removedSession.Close();
            }


            _dataService.CloseSession(sessionName);

            return removed;
        }

        /// <summary>
        /// Explicit removals are skipped because RemoveSessionFromCache already cleans those up.
        /// Expiry and eviction close the session and its data store record here.
        /// </summary>
        private void CacheItemRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            // Do not process sessions that were removed manually
            if (arguments.RemovedReason == CacheEntryRemovedReason.Removed)
                return;

            // Only entries added under the transient policy arrive here, since the permanent
            // policy has no callback; the reasons left after the check above include expiry and
            // eviction.
            ServerSession session = arguments.CacheItem.Value as ServerSession;

            if (session != null)
            {
                this.LogMessage(session.Name, new CodeLocation("SessionManager.cs", "private void CacheItemRemovedCallback(CacheEntryRemovedArguments arguments)", 0), "Close session by timeout");
                // The entry is already gone from the cache, so close the session object directly
                session.OptionChangedEvent -= SessionOptionChangedCallback;
                session.Close();
                // The store record is closed here as well, matching what RemoveSessionFromCache
                // does for explicit removals.
                _dataService.CloseSession(session.Name);
            }
        }

        /// <summary>
        /// Re-adds a cached session under the policy its SessionIsPermanent option now selects. The
        /// Remove here fires the callback with reason Removed, so the session isn't closed, and
        /// re-adding restarts a transient session's sliding window. An unknown name does nothing.
        /// </summary>
        internal void ResumeSession(string sessionName)
        {
            lock (_sessionCache)
            {
                ServerSession session = (ServerSession)_sessionCache.Remove(sessionName);
                if (session != null)
                {
                    if (session.GetOption("SessionIsPermanent", true))
                        _sessionCache.Add(new CacheItem(session.Name, session), _permanentSessionCachePolicy);
                    else
                        _sessionCache.Add(new CacheItem(session.Name, session), _transientSessionCachePolicy);
                }
            }
        }

        /// <summary>
        /// Moves a cached session to the permanent policy so it can't expire while its options
        /// change, returning it, or null if the name isn't cached.
        /// </summary>
        internal ServerSession SuspendSession(string sessionName)
        {
            //Use thread safe remove...for invalid option changed event, resume..
            lock (_sessionCache)
            {
                ServerSession session = (ServerSession)_sessionCache.Remove(sessionName);

                if (session != null)
                {
                    _sessionCache.Add(new CacheItem(session.Name, session), _permanentSessionCachePolicy);
                    return session;
                }
                return null;
            }
        }

        /// <summary>
        /// Setting SessionIsPermanent to false, for example, parks the entry under the permanent
        /// policy and then re-adds it under the transient one, which starts its sliding timeout.
        /// Changing DeploymentIntent writes the new intent to the store when logging is on,
        /// defaulting to Analyze. Other options, senders that aren't a ServerSession and other
        /// argument types are ignored.
        /// </summary>
        private void SessionOptionChangedCallback(Object sender, System.EventArgs eventArgs)
        {
            var session = sender as ServerSession;

            if (session == null)
                return;

            var e = eventArgs as SessionOptionChangedEventArgs;
            if (e == null)
                return;

            // Option:SessionIsPermanent == Remove the session from the tables that have been loaded. Load the session
            // into session tables for which it meant
            // 
            if (String.Compare(e.Option, "SessionIsPermanent") == 0)
            {
                SuspendSession(session.Name);
                ResumeSession(session.Name);
            }
            // Option: DeploymentIntent == Update the deploymentIntent value for an existing deployment log entry
            // 
            else if (String.Compare(e.Option, "DeploymentIntent") == 0)
            {
                if (session.DeploymentLoggingEnabled)
                {
                    // The enum is stored as its integer value.
                    var deploymentIntent = session.GetOption<DeploymentIntent>(e.Option, DeploymentIntent.Analyze);
                    _dataService.UpdateDeploymentIntent(session.SessionID, (int)deploymentIntent);
                }
            }
        }

        /// <summary>
        /// Writes the start time only for a cached session with logging enabled, looked up under
        /// the cache lock; otherwise nothing happens.
        /// </summary>
        public void UpdateDeploymentLogStartTime(string sessionName)
        {
            lock (_sessionCache)
            {
                var session = _sessionCache[sessionName] as ServerSession;
                if (session != null && session.DeploymentLoggingEnabled)
                    _dataService.UpdateDeploymentLogStartTime(session.SessionID);
            }
        }
        /// <summary>
        /// Same rule as the start time write.
        /// </summary>
        public void UpdateDeploymentLogEndTime(string sessionName)
        {
            lock (_sessionCache)
            {
                var session = _sessionCache[sessionName] as ServerSession;
                if (session != null && session.DeploymentLoggingEnabled)
                    _dataService.UpdateDeploymentLogEndTime(session.SessionID);
            }
        }
        /// <summary>
        /// Unlike the name-based methods, these take the store session id directly and write
        /// without checking the cache or the logging flag.
        /// </summary>
        public void LogItemDeploymentResult(int sessionId, uint modelItemID, ComponentModel.DeploymentResultStatus status, TimeSpan duration, string message, string stackTrace)
        {
            _dataService.WriteItemDeploymentResult(sessionId, modelItemID, status, duration, message, stackTrace);
        }
        public void LogItemDeployment(int sessionId, uint modelItemID, int sequenceNr, string targetItemName, string targetItemNamespace)
        {
            _dataService.WriteItemDeployment(sessionId, modelItemID, sequenceNr, targetItemName, targetItemNamespace);
        }

        /// <summary>
        /// Writes the comparison result for the given store session id, again without a logging
        /// check.
        /// </summary>
        public void WriteModelItemStatus(int sessionId, ComparisonResult result)
        {
            _dataService.WriteModelItemStatus(sessionId, result);
        }
        #endregion
    }
}
