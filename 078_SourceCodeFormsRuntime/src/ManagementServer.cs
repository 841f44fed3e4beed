/*
 * Serves management calls for forms, views, style profiles, control types, files, peers and user
 * settings through a shared Store. Most Ax methods unpack an ArchiveX payload, call a helper that
 * checks rights and steps out of session impersonation around integrated store calls, then return
 * the result through GetAx and GetData. Static services, the Store, the peer cache and the timers
 * are set up by the first Init, while each instance keeps its own session cookie, user and
 * containers. Cache changes go to load-balanced servers by broadcast and to peer sites by HTTP,
 * and SQL error text is mapped to typed exceptions.
 */
namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.Text;
    using System.Timers;
    using System.Xml;
    using SourceCode.Authorization.Interfaces;
    using SourceCode.Forms.Management;
    using SourceCode.Forms.Management.Filters;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.Logging;
    using SourceCode.Serialization;
    using FileInfo = SourceCode.Forms.Management.FileInfo;

    /// <summary>
    /// The hosting interfaces supply the entry points. Init sets up the instance and the shared
    /// state, RegisterSession binds the instance to a session cookie, and the object-count
    /// interface is served by GetUserObjectCount and ObjectType. Every static field is shared by
    /// all instances, so anything kept in a static is visible to every session at once.
    /// </summary>
    public class ManagementServer : IHostableServer, IHostableServerBase, IHostableType, IProvideObjectCount
    {
        #region Member Variables

        /// <summary>
        /// Full type name used in three places: as the prefix of every log source, as the target
        /// type for load-balanced broadcasts, and as the i parameter on peer notification URLs.
        /// Changing it changes all three.
        /// </summary>
        private const string TYPE = "SourceCode.Forms.Runtime.ManagementServer";
        /// <summary>
        /// Written as a signed byte at the start of every archive built by GetAx, so clients
        /// reading those results see this version first.
        /// </summary>
        private const ApiVersion VERSION = ApiVersion.V3;

        /// <summary>
        /// Joined with the host's assembly execution path when Init loads configuration.
        /// </summary>
        private const string CONFIG_FILE = "SourceCode.Forms.Runtime.config";
        /// <summary>
        /// Name of the plain-text error file that LogError appends to. It goes inside
        /// ErrorLoggingPath when that folder exists, and otherwise is resolved against the
        /// process's current directory.
        /// </summary>
        private const string ERROR_FILE = "SourceCode.Forms.Runtime.error";

        /// <summary>
        /// Server type that form, view and style profile definition requests are forwarded to
        /// through SessionMarshal, using this instance's session cookie.
        /// </summary>
        private const string CLIENT_SERVER_TYPE = "SourceCode.Forms.Runtime.ClientServer";

        /// <summary>
        /// Server type that CheckUserObjectRights asks for per-object rights.
        /// </summary>
        private const string AUTHORIZATION_SERVER_TYPE = "SourceCode.Authorization.Runtime.AuthorizationServer";

        /// <summary>
        /// Category server type. SetCategoryObject and DeleteCategoryObject call its create and
        /// delete methods only when categories are enabled and CheckForCategoryServer finds it
        /// hosted.
        /// </summary>
        private const string CATEGORY_SERVER_TYPE = "SourceCode.Categories.Runtime.CategoryServer";
        private const string CATEGORY_SERVER_CREATEMETHOD = "CreateObjectCategory";
        private const string CATEGORY_SERVER_UPDATEMETHOD = "UpdateCategoryDataName";
        private const string CATEGORY_SERVER_DELETEMETHOD = "DeleteObjectCategory";
        private const string CATEGORY_SERVER_EXISTSMETHOD = "GetCategoryDataById";
        private const string CATEGORY_SERVER_FINDCATEGORYIDBYPATHMETHOD = "FindCategoryIdByPathName";
        /// <summary>
        /// Category type names. DeleteContexts and DeployContexts map ContextType values to these.
        /// CheckUserObjectRights compares ContextType names against them case-insensitively, so
        /// they must match the enum member names.
        /// </summary>
        private const string CATEGORY_TYPE_FORM = "Form";
        private const string CATEGORY_TYPE_VIEW = "View";
        private const string CATEGORY_TYPE_STYLEPROFILE = "StyleProfile";

        /// <summary>
        /// Hosted service name that Init requires; if it is missing, shared setup fails and the
        /// failure is logged.
        /// </summary>
        private const string EVENT_SERVICE = "SourceCode.Hosting.Server.Services.EventService";
        /// <summary>
        /// Event source and event names. Init registers them if absent and subscribes
        /// OnSmartObjectChanged to both.
        /// </summary>
        private const string SMARTOBJECT_EVENT_TYPE = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";
        private const string SMARTOBJECT_DEPLOY_EVENT = "DeploySmartObjects";
        private const string SMARTOBJECT_DELETE_EVENT = "DeleteSmartObject";

        /// <summary>
        /// Server and method that report whether the session user is an administrator. A true
        /// answer adds a fixed marker entry to the user's container set in
        /// GetSessionUserContainers.
        /// </summary>
        private const string WORKFLOW_MANAGEMENT_SERVER_TYPE = "SourceCode.Workflow.Runtime.Management.WorkflowManagementHostServer";
        private const string WORKFLOW_MANAGEMENT_SERVER_ISCURRENTUSERADMIN_METHOD = "IsCurrentUserAdmin";

        /// <summary>
        /// Static, so one flag for the whole process: after the first successful Init, later
        /// instances skip all shared setup. It is set only at the end of that setup, so a failing
        /// Init leaves it false and the next Init tries again.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// Keep the static event subscriptions to one per process for each event, rather than one
        /// per instance.
        /// </summary>
        private static bool _subscribedToDeploySmoEvent;
        private static bool _subscribedToDeleteSmoEvent;

        /// <summary>
        /// Assembly name, file version and last write time. LogAssemblyInformation builds these on
        /// first use and reuses them after that.
        /// </summary>
        private static string[] _assemblyInfoParameters;

        /// <summary>
        /// Held per instance, but each timer is created only during the first Init (the purge timer
        /// through PurgeFiles), so the Elapsed handlers that run belong to that instance.
        /// </summary>
        private System.Timers.Timer _auditLogArchiveTimer;
        private System.Timers.Timer _filePurgeTimer;

        /// <summary>
        /// Set by RegisterSession and cleared by Init. While it is false, RevertToSelf and
        /// ImpersonateSessionUser do nothing and UserName returns null.
        /// </summary>
        internal bool _runningInSession;
        private string _sessionCookie;
        /// <summary>
        /// Lazily filled caches for the session user's name and container names. RegisterSession
        /// resets both to null, so a new session resolves them again.
        /// </summary>
        internal string _sessionUser;
        internal HashSet<string> _sessionUserContainers;

        /// <summary>
        /// Per-instance contexts captured in Init from the marshalling objects the host passes in.
        /// _securityManager drives impersonation and session credentials, and
        /// _loadBalancedServerManager carries cache-expiry broadcasts.
        /// </summary>
        private IServerMarshaling _serverMarshalling;
        private ISecurityManager _securityManager;
        /// <summary>
        /// Shared services, looked up once from the hosted services. LogMessage skips output while
        /// _logger is null, and the identity helpers return null while _identityService is null.
        /// </summary>
        private static SourceCode.Logging.Logger _logger;
        private static IIdentityService _identityService;
        private static IEventService _eventService;
        private ILoadBalancedServerManager _loadBalancedServerManager;

        /// <summary>
        /// Shared data access object, created once in Init from the configured connection string
        /// and command timeout and used by every instance.
        /// </summary>
        internal static Store _store;

        // Remote notification
        private const string HTTPS_SCHEME = "https";
        /// <summary>
        /// HTTP verb used for each peer notification request.
        /// </summary>
        private const string HTTP_GET_METHOD = "GET";
        /// <summary>
        /// Lock and per-peer failure counts used by HandleFailedRemoteNotification. Init creates
        /// the dictionary and the peer list only when remote cache notification is enabled.
        /// </summary>
        private static object _syncPeerRetries;
        private static IDictionary<string, int> _peerRetries;
        /// <summary>
        /// Peer URL list and the time it was last loaded. EnsurePeerCache reloads the list once
        /// CacheTimeout seconds have passed, and ClearPeerCache forces a reload by resetting the
        /// time to DateTime.MinValue.
        /// </summary>
        private static object _syncPeerCache;
        private static DateTime _peerCacheTimestamp;
        private static List<string> _peerCache;

        // Control synchronization
        private static object _syncControlType;
        /// <summary>
        /// Locks that EnsureControlTypeCache and EnsureThemeCache take when rebuilding the static
        /// caches. They are created in the static constructor, so they exist before any Init.
        /// </summary>
        private static object _syncTheme;

        // Purge files
        private readonly static TimeSpan _purgeFilesInterval;
        /// <summary>
        /// Purge settings read once in the static constructor and readonly afterwards. A change in
        /// appSettings takes effect only when the process starts again.
        /// </summary>
        private readonly static int _purgeFilesFlags;
        private readonly static TimeSpan _purgeFilesDateRange;
        private readonly static bool _purgeFilesEnabled;

        /// <summary>
        /// Fixed list of three type keys, each prefixed with Forms#, set once in the static
        /// constructor.
        /// </summary>
        private readonly static IReadOnlyList<string> _deployableTypes;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the type is first used. It reads the purge settings with these
        /// defaults: flags 4, interval 300 seconds, file age 3600 seconds, enabled true. XmlConvert
        /// throws FormatException on text that is not a valid integer or XML boolean. That surfaces
        /// as a TypeInitializationException and makes the whole type unusable in the process.
        /// </summary>
        static ManagementServer()
        {
            _syncControlType = new object();
            _syncTheme = new object();
            _deployableTypes = new List<string> { "Forms#Form", "Forms#View", "Forms#StyleProfile" };

            // The flags value is passed unchanged to Store.PurgeFiles on every purge run.
            _purgeFilesFlags = XmlConvert.ToInt32(ConfigurationManager.AppSettings["Forms.Runtime.PurgeFiles.Flags"] ?? "4");
            // The default of 300 gives a timer period of 300,000 milliseconds, so purge runs are
            // five minutes apart.
            _purgeFilesInterval = TimeSpan.FromSeconds(XmlConvert.ToInt32(ConfigurationManager.AppSettings["Forms.Runtime.PurgeFiles.Interval"] ?? "300"));
            // The default of 3600 makes OnFilePurgeTimerElapsed use a cutoff one hour before the
            // current UTC time.
            _purgeFilesDateRange = TimeSpan.FromSeconds(XmlConvert.ToInt32(ConfigurationManager.AppSettings["Forms.Runtime.PurgeFiles.Age"] ?? "3600"));
            // XmlConvert.ToBoolean accepts only true, false, 1 and 0 in lower case, so a
            // configured value such as True fails here.
            _purgeFilesEnabled = XmlConvert.ToBoolean(ConfigurationManager.AppSettings["Forms.Runtime.PurgeFiles.Enabled"] ?? "true");
        }

        #endregion

        #region Methods

        #region IHosteableServerBase

        /// <summary>
        /// Required by the hosting interface; this server keeps nothing from the key pair.
        /// </summary>
        void IHostableServerBase.RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
        }

        /// <summary>
        /// Puts the instance in session mode for the given cookie. Clearing the cached user name
        /// and containers makes UserName and the rights checks look them up again for this session,
        /// not the previous one.
        /// </summary>
        void IHostableServerBase.RegisterSession(string SessionCookie)
        {
            this._runningInSession = true;
            this._sessionCookie = SessionCookie;
            this._sessionUser = null;
            this._sessionUserContainers = null;
        }

        private bool _authRequired = true;
        /// <summary>
        /// Returns _authRequired, which is initialized to true.
        /// </summary>
        bool IHostableServerBase.RequiresAuthenticaton()
        {
            return this._authRequired;
        }

        #endregion

        #region IHosteableType

        /// <summary>
        /// Always stores this instance's marshalling contexts. Only while the static _initialized
        /// is false does it run the shared setup, in a fixed order: logger first so later steps can
        /// log, then identity service, configuration and features, translations, notification
        /// collections, Store, audit timer, event service with its subscriptions, and the purge
        /// timer. Any exception is logged as InitFailed and not rethrown, so the host sees Init
        /// return normally.
        /// </summary>
        void IHostableType.Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            // The argument checks sit inside the try, so a null context is logged as InitFailed
            // rather than thrown back to the host.
            try
            {
                // Validate parameters
                if (ServiceMarshalling == null)
                    throw new ArgumentNullException("ServiceMarshalling");
                if (ServerMarshaling == null)
                    throw new ArgumentNullException("ServerMarshaling");

                // Resets the session state; a later RegisterSession turns session mode on.
                this._runningInSession = false;
                this._sessionCookie = null;
                this._sessionUser = null;

                // Set marshaling contexts
                this._serverMarshalling = ServerMarshaling;
                // These contexts are needed by every instance, so they are taken before the
                // once-only block.
                this._securityManager = ServerMarshaling.GetSecurityManagerContext();
                this._loadBalancedServerManager = ServiceMarshalling.GetLoadBalancedServerManagerContext();

                if (!_initialized)
                {
                    // Lookup logging service
                    if (_logger == null)
                    {
                        // The logger is found under its type's full name. Without a hosted logger,
                        // shared setup stops here with an ApplicationException that the catch
                        // below logs.
                        if (ServiceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
                        {
                            _logger = (SourceCode.Logging.Logger)ServiceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());
                        }
                        else
                        {
                            throw new ApplicationException(Resources.Error.LoggerServiceNotHosted);
                        }
                    }

                    // Only the first instance to run shared setup writes these start and assembly
                    // messages.
                    this.LogMessage("Init", Message.InitStart);
                    this.LogAssemblyInformation("Init");

                    // Lookup identity service
                    if (_identityService == null)
                    {
                        if (ServiceMarshalling.IsServiceHosted(typeof(IIdentityService).ToString()))
                        {
                            _identityService = (IIdentityService)ServiceMarshalling.GetHostedService(typeof(IIdentityService).ToString());
                        }
                        else
                        {
                            throw new ApplicationException(Resources.Error.IdentityServiceNotHosted);
                        }
                    }

                    // Load configuration
                    IConfigurationManager configurationManager = null;
                    // Configuration is loaded once per process. Features is bound in the same step
                    // from the same configuration manager, and only if it is not loaded yet.
                    if (!Configuration.Settings.IsLoaded)
                    {
                        configurationManager = ServerMarshaling.GetConfigurationManagerContext();
                        Configuration.Load(Path.Combine(configurationManager.AssemblyExecutionPath, CONFIG_FILE));

                        if (!Features.IsLoaded())
                        {
                            Features.Bind(configurationManager);
                        }
                    }

                    // Initialize TranslationServiceManager
                    if (!TranslationServiceManager.Instance.IsLoaded())
                    {
                        TranslationServiceManager.Instance.Init(Features.UserTranslationEnabled(), Features.SystemTranslationEnabled());
                    }

                    // Initialize notification cache
                    if (Configuration.Settings.RemoteCacheNotification.Enabled)
                    {
                        // The retry dictionary and peer list exist only when remote notification
                        // is enabled at startup. The peer cache and retry helpers read these
                        // fields later.
                        _syncPeerRetries = new object();
                        _peerRetries = new Dictionary<string, int>();
                        _peerCache = new List<string>();
                    }

                    // Initialize synchronizers
                    _syncPeerCache = new object();

                    // Initialize connection
                    if (_store == null)
                    {
                        // Created only if no Store exists yet. GetUserObjectCount builds a
                        // temporary Store of its own if it runs before this point.
                        _store = new Store(Configuration.Settings.Data.ConnectionString, Configuration.Settings.Data.CommandTimeout);
                    }

                    // Initialize audit logging archive timer
                    this.LogMessage("Init", Message.AuditLogArchivingInterval, Configuration.Settings.Data.AuditLogArchiveInterval);
                    // The configured interval is in minutes. For example, 60 gives 60 * 60 * 1000
                    // = 3,600,000 milliseconds, one archive run per hour, and AutoReset keeps the
                    // timer firing at that period.
                    this._auditLogArchiveTimer = new System.Timers.Timer(Configuration.Settings.Data.AuditLogArchiveInterval * 60 * 1000);
                    this._auditLogArchiveTimer.Elapsed += this.OnAuditLogArchiveTimerElapsed;
                    this._auditLogArchiveTimer.AutoReset = true;
                    this._auditLogArchiveTimer.Enabled = true;

                    // Initialize event service
                    if (!ServiceMarshalling.IsServiceHosted(EVENT_SERVICE))
                    {
                        // The event service is required. Without it, shared setup stops and the
                        // failure is logged.
                        throw new ApplicationException(Resources.Error.EventServiceNotHosted);
                    }
                    _eventService = (IEventService)ServiceMarshalling.GetHostedService(EVENT_SERVICE);

                    // Register SmartObject deploy event
                    if (!_eventService.IsEventRegistered(SMARTOBJECT_EVENT_TYPE, SMARTOBJECT_DEPLOY_EVENT))
                    {
                        // The event is registered only if nobody has registered it yet. The static
                        // flag then limits this process to one subscription, and the deploy and
                        // delete events both call the same OnSmartObjectChanged handler.
                        _eventService.RegisterEvent(SMARTOBJECT_EVENT_TYPE, SMARTOBJECT_DEPLOY_EVENT);
                    }
                    if (!_subscribedToDeploySmoEvent)
                    {
                        _eventService.SubscribeEvent(SMARTOBJECT_EVENT_TYPE, SMARTOBJECT_DEPLOY_EVENT, this.OnSmartObjectChanged);
                        _subscribedToDeploySmoEvent = true;
                    }

                    // Register SmartObject delete event
                    if (!_eventService.IsEventRegistered(SMARTOBJECT_EVENT_TYPE, SMARTOBJECT_DELETE_EVENT))
                    {
                        _eventService.RegisterEvent(SMARTOBJECT_EVENT_TYPE, SMARTOBJECT_DELETE_EVENT);
                    }
                    if (!_subscribedToDeleteSmoEvent)
                    {
                        _eventService.SubscribeEvent(SMARTOBJECT_EVENT_TYPE, SMARTOBJECT_DELETE_EVENT, this.OnSmartObjectChanged);
                        _subscribedToDeleteSmoEvent = true;
                    }

                    // Starts the repeating file purge timer when purging is enabled; otherwise
                    // nothing is scheduled.
                    this.PurgeFiles();

                    // Set only after every step has succeeded. If a step throws earlier, the next
                    // Init retries shared setup, and steps guarded by null checks or flags are
                    // skipped on that retry.
                    _initialized = true;

                    this.LogMessage("Init", Message.InitDone);
                }
            }
            catch (Exception exception)
            {
                this.LogError("Init", exception, Message.InitFailed, exception.Message, exception.ToString());
            }
        }

        /// <summary>
        /// Only logs. The timers and event subscriptions created by Init are left running.
        /// </summary>
        void IHostableType.Unload()
        {
            this.LogMessage("Unload", Message.Unload);
        }

        #endregion

        #region Events

        /// <summary>
        /// Handler for both SmartObject deploy and delete events; the eventData argument is not
        /// read. When remote cache notification is enabled it sends m=smo to every peer. Failures
        /// are logged here so they never propagate back to the event service.
        /// </summary>
        public void OnSmartObjectChanged(object eventData)
        {
            if (Configuration.Settings.RemoteCacheNotification.Enabled)
            {
                try
                {
                    this.RemoteNotify("m=smo");
                }
                catch (Exception exception)
                {
                    this.LogError("OnSmartObjectChanged(object eventData)", exception, Message.RemoteNotifyFailed, "m=smo");
                }
            }
        }

        /// <summary>
        /// Audit timer handler, run on a thread-pool thread by System.Timers.Timer. SQL and other
        /// exceptions are logged and swallowed, so the timer keeps firing at its next period.
        /// </summary>
        private void OnAuditLogArchiveTimerElapsed(object source, ElapsedEventArgs e)
        {
            try
            {
                this.LogMessage("AuditLog", Message.AuditLogArchiving);
                _store.ArchiveAuditLogEntries();
                this.LogMessage("AuditLog", Message.AuditLogArchivingDone);
            }
            catch (SqlException sx)
            {
                this.LogError("OnAuditLogArchiveTimerElapsed(Object source, ElapsedEventArgs e)", sx, Message.SqlError);
            }
            catch (Exception x)
            {
                this.LogError("OnAuditLogArchiveTimerElapsed(Object source, ElapsedEventArgs e)", x, Message.Error);
            }
        }

        #endregion

        #region Cache

        /// <summary>
        /// Expires control type caches on the other load-balanced servers by broadcasting a call to
        /// ExpireControlTypeCacheAx on this type. It then runs the same method here, so this
        /// server's cache is expired without waiting for the broadcast.
        /// </summary>
        private void ExpireControlTypeCache()
        {
            this._loadBalancedServerManager.BroadcastMessage(TYPE, "ExpireControlTypeCacheAx", new object[0], new Type[0], DateTime.Now, 1, false);

            // This call is to make sure it does it locally and immediately
            this.ExpireControlTypeCacheAx();
        }

        /// <summary>
        /// MethodImplOptions.Synchronized locks on the instance for the call. The static
        /// ControlType cache is expired if it exists, and EnsureControlTypeCache rebuilds it on
        /// next use.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ExpireControlTypeCacheAx()
        {
            ControlType.Cache?.Expire();
        }

        /// <summary>
        /// Reloads translations using the current user and system translation feature flags, so a
        /// feature change is picked up on refresh.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ExpireTranslationCacheAx()
        {
            TranslationServiceManager.Instance.RefreshCache(Features.UserTranslationEnabled(), Features.SystemTranslationEnabled());
        }

        /// <summary>
        /// Expires translation caches on the load-balanced servers and locally. When notifyPeers is
        /// true it also sends m=translations&amp;remote=true to peer sites. It returns true
        /// whenever it completes; exceptions from the broadcast or the refresh propagate to the
        /// caller.
        /// </summary>
        public bool ExpireAllTranslationCachesAx(bool notifyPeers)
        {
            this._loadBalancedServerManager.BroadcastMessage(TYPE, "ExpireTranslationCacheAx", new object[0], new Type[0], DateTime.Now, 1, false);

            // This call is to make sure it does it locally and immediately
            this.ExpireTranslationCacheAx();

            // A failure to start a peer request is rethrown by RemoteNotify, so it reaches the
            // caller of this method.
            if (notifyPeers)
            {
                this.RemoteNotify("m=translations&remote=true");
            }

            return true;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Pattern shared by most store calls in this class. Log the request, step out of session
        /// impersonation when the Store uses integrated security so the database sees the service
        /// identity, call the store with the session user name, then impersonate the session user
        /// again. Found and not found are logged as separate messages, and SQL and other exceptions
        /// are logged and rethrown unchanged.
        /// </summary>
        public bool CheckFormExists(Guid guid)
        {
            try
            {
                this.LogMessage("CheckFormExists(Guid guid)", Message.CheckFormExists, this.UserName, guid);

                // RevertToSelf and ImpersonateSessionUser act only in session mode with a security
                // manager, so outside a session the store call runs under the thread's current
                // identity.
                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckFormExists(this.UserName, guid);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckFormExists(Guid guid)", Message.CheckFormExistsFound, this.UserName, guid);
                }
                else
                {
                    this.LogMessage("CheckFormExists(Guid guid)", Message.CheckFormExistsNotFound, this.UserName, guid);
                }

                return exists;
            }
            catch (SqlException sx)
            {
                this.LogError("CheckFormExists(Guid guid)", sx, Message.SqlError, guid);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckFormExists(Guid guid)", x, Message.Error, guid);
                throw;
            }
        }

        /// <summary>
        /// Same flow as the Guid overload, looking the form up by name instead.
        /// </summary>
        public bool CheckFormExists(string name)
        {
            try
            {
                this.LogMessage("CheckFormExists(string name)", Message.CheckFormExists, this.UserName, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckFormExists(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckFormExists(string name)", Message.CheckFormExistsFound, this.UserName, name);
                }
                else
                {
                    this.LogMessage("CheckFormExists(string name)", Message.CheckFormExistsNotFound, this.UserName, name);
                }

                return exists;
            }
            catch (SqlException sx)
            {
                this.LogError("CheckFormExists(string name)", sx, Message.SqlError, name);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckFormExists(string name)", x, Message.Error, name);
                throw;
            }
        }

        /// <summary>
        /// Existence check for views by Guid, with the same impersonation handling and the view log
        /// messages.
        /// </summary>
        public bool CheckViewExists(Guid guid)
        {
            try
            {
                this.LogMessage("CheckViewExists(Guid guid)", Message.CheckViewExists, this.UserName, guid);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckViewExists(this.UserName, guid);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckViewExists(Guid guid)", Message.CheckViewExistsFound, this.UserName, guid);
                }
                else
                {
                    this.LogMessage("CheckViewExists(Guid guid)", Message.CheckViewExistsNotFound, this.UserName, guid);
                }

                return exists;
            }
            catch (SqlException sx)
            {
                this.LogError("CheckViewExists(Guid guid)", sx, Message.SqlError, guid);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckViewExists(Guid guid)", x, Message.Error, guid);
                throw;
            }
        }

        /// <summary>
        /// View lookup by name; otherwise identical to the Guid overload.
        /// </summary>
        public bool CheckViewExists(string name)
        {
            try
            {
                this.LogMessage("CheckViewExists(string name)", Message.CheckViewExists, this.UserName, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckViewExists(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckViewExists(string name)", Message.CheckViewExistsFound, this.UserName, name);
                }
                else
                {
                    this.LogMessage("CheckViewExists(string name)", Message.CheckViewExistsNotFound, this.UserName, name);
                }

                return exists;
            }
            catch (SqlException sx)
            {
                this.LogError("CheckViewExists(string name)", sx, Message.SqlError, name);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckViewExists(string name)", x, Message.Error, name);
                throw;
            }
        }

        /// <summary>
        /// Style profile existence by Guid, with the same impersonation and logging as the form
        /// checks.
        /// </summary>
        public bool CheckStyleProfileExists(Guid guid)
        {
            try
            {
                this.LogMessage("CheckStyleProfileExists(Guid guid)", Message.CheckStyleProfileExists, this.UserName, guid);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckStyleProfileExists(this.UserName, guid);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckStyleProfileExists(Guid guid)", Message.CheckStyleProfileExistsFound, this.UserName, guid);
                }
                else
                {
                    this.LogMessage("CheckStyleProfileExists(Guid guid)", Message.CheckStyleProfileExistsNotFound, this.UserName, guid);
                }

                return exists;
            }
            catch (SqlException sx)
            {
                this.LogError("CheckStyleProfileExists(Guid guid)", sx, Message.SqlError, guid);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckStyleProfileExists(Guid guid)", x, Message.Error, guid);
                throw;
            }
        }

        /// <summary>
        /// Style profile existence by name, mirroring the Guid overload.
        /// </summary>
        public bool CheckStyleProfileExists(string name)
        {
            try
            {
                this.LogMessage("CheckStyleProfileExists(string name)", Message.CheckStyleProfileExists, this.UserName, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckStyleProfileExists(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckStyleProfileExists(string name)", Message.CheckStyleProfileExistsFound, this.UserName, name);
                }
                else
                {
                    this.LogMessage("CheckStyleProfileExists(string name)", Message.CheckStyleProfileExistsNotFound, this.UserName, name);
                }

                return exists;
            }
            catch (SqlException sx)
            {
                this.LogError("CheckStyleProfileExists(string name)", sx, Message.SqlError, name);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckStyleProfileExists(string name)", x, Message.Error, name);
                throw;
            }
        }

        /// <summary>
        /// The display name must be non-null and non-empty. That check runs before the try, so a
        /// violation throws without being logged. SQL errors go through HandleSqlException, which
        /// throws a typed exception when the error text maps to one. The Guid list and context type
        /// are handed to the store as given.
        /// </summary>
        public bool CheckDisplayNameExists(string cultureName, ContextType contextType, string displayName, IEnumerable<Guid> guids)
        {
            ThrowHelper.CheckNullOrEmpty(nameof(displayName), displayName);

            try
            {
                this.LogMessage("CheckDisplayNameExists(ContextType contextType, string displayName, IEnumerable<Guid> guids)", Message.CheckDisplayNameExists, this.UserName, displayName, contextType.ToString());

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                bool exists = _store.CheckDisplayNameExists(this.UserName, contextType, displayName, guids);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (exists)
                {
                    this.LogMessage("CheckDisplayNameExists(ContextType contextType, string displayName, IEnumerable<Guid> guids)", Message.CheckDisplayNameExistsFound, this.UserName, displayName, contextType.ToString());
                }
                else
                {
                    this.LogMessage("CheckDisplayNameExists(ContextType contextType, string displayName, IEnumerable<Guid> guids)", Message.CheckDisplayNameExistsNotFound, this.UserName, displayName, contextType.ToString());
                }

                return exists;
            }
            catch (SqlException sx)
            {
                // Unlike the plain existence checks, SQL failures here are translated into typed
                // exceptions instead of being rethrown as they are.
                this.HandleSqlException("CheckDisplayNameExists(ContextType contextType, string displayName, IEnumerable<Guid> guids)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckDisplayNameExists(ContextType contextType, string displayName, IEnumerable<Guid> guids)", x, Message.Error, displayName);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's list of view ids for the form and logs how many there are. SQL
        /// errors are translated by HandleSqlException.
        /// </summary>
        public List<Guid> GetViewIDsForForm(string cultureName, Guid formId)
        {
            try
            {
                this.LogMessage("GetViewIDsForForm(string cultureName, Guid formId)", Message.GetViewIDsForForm, this.UserName, formId);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                List<Guid> viewIds = _store.GetViewIDsForForm(this.UserName, formId);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("GetViewIDsForForm(string cultureName, Guid formId)", Message.GetViewIDsForFormDone, viewIds.Count);

                return viewIds;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetViewIDsForForm(string cultureName, Guid formId)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewIDsForForm(string cultureName, Guid formId)", x, Message.Error, formId);
                throw;
            }
        }

        /// <summary>
        /// The input bytes hold one Function. It is created from the archive, saved through
        /// CreateFunction, and the stored Function the store returns is written into a new
        /// versioned archive.
        /// </summary>
        public byte[] CreateFunctionAx(byte[] data)
        {
            try
            {
                this.LogMessage("CreateFunctionAx(byte[] data)", Message.CreateControlType, this.UserName);

                // Function.Create builds the item directly from the archive rather than loading
                // into a new instance, as the other payload readers do.
                SourceCode.Forms.Management.Filters.Function function = SourceCode.Forms.Management.Filters.Function.Create(new ArchiveX(data));
                function = this.CreateFunction(function);

                ArchiveX ax = ManagementServer.GetAx();
                function.Save(ax);

                this.LogMessage("CreateFunctionAx(byte[] data)", Message.CreateControlTypeDone, this.UserName);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("CreateFunctionAx(byte[] data)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CreateFunctionAx(byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are required before the store call, so a NotAuthorizedException leaves
        /// the store untouched. The returned item replaces the argument, so callers should use the
        /// result.
        /// </summary>
        public SourceCode.Forms.Management.Filters.Function CreateFunction(SourceCode.Forms.Management.Filters.Function item)
        {
            this.ValidateDesignerRights(nameof(this.CreateFunction), item.DisplayName);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.CreateFunction(this.UserName, item);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// The input archive is read in order: ControlTypeInfo first, then the FileInfoCollection.
        /// The result is written in the same order, using the item and files the store returns.
        /// Caches are expired afterwards through ClearControlTypeCache.
        /// </summary>
        public byte[] CreateControlTypeAx(string culture, byte[] data)
        {
            try
            {
                this.LogMessage("CreateControlTypeAx(string culture, byte[] data)", Message.CreateControlType, this.UserName);

                ArchiveX pax = new ArchiveX(data);

                ControlTypeInfo item = new ControlTypeInfo();
                item.Load(pax);

                FileInfoCollection files = new FileInfoCollection();
                files.Load(pax);

                // files is passed by ref, so the store can hand back a different collection, and
                // that collection is what gets serialized.
                item = this.CreateControlType(culture, item, ref files);

                ArchiveX rax = ManagementServer.GetAx();
                item.Save(rax);
                files.Save(rax);

                // Expiry happens after the result archive is built but before it is returned, so a
                // failure here is logged and the caller gets an exception even though the save
                // succeeded.
                this.ClearControlTypeCache(item);

                this.LogMessage("CreateControlTypeAx(string culture, byte[] data)", Message.CreateControlTypeDone, this.UserName);

                return GetData(rax);
            }
            catch (SqlException sx)
            {
                this.LogError("CreateControlTypeAx(string culture, byte[] data)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CreateControlTypeAx(string culture, byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Expires the caches and notifies peers unless the control's first implementation is
        /// marked as system. A null control, or one with no implementations, always triggers the
        /// expiry. Example: a control whose Implementations[0].IsSystem is true causes no broadcast
        /// and no peer request.
        /// </summary>
        private void ClearControlTypeCache(ControlTypeInfo control)
        {
            if (control == null
                || control.Implementations.Count == 0
                || !control.Implementations[0].IsSystem)
            {
                this.ExpireControlTypeCache();
                this.RemoteNotifyControlTypeUpdate(this.UserName);
            }
        }

        /// <summary>
        /// This method is meant for clearing control cache when modifications have been done manually within the db. It can only be
        /// called by administrators who have installed Control Modeler and deploys via the Control Modeler mostly to place back to default
        /// behavior. The AX method is for accessing it as a marshalled call.
        /// </summary>
        public void ClearControlTypeCacheAx()
        {
            // Errors from the broadcast or the local expiry are logged and rethrown; peer
            // notification failures are already logged inside RemoteNotifyControlTypeUpdate.
            try
            {
                this.LogMessage("ClearControlTypeCacheAx()", Message.ClearControlTypeCache, this.UserName);

                // Passing null always takes the expire-and-notify path of ClearControlTypeCache.
                this.ClearControlTypeCache(null);

                this.LogMessage("ClearControlTypeCacheAx()", Message.ClearControlTypeCacheDone, this.UserName);
            }
            catch (Exception x)
            {
                this.LogError("ClearControlTypeCacheAx()", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Only members of the configured administrator containers may create control types. The
        /// Actions value becomes the action text of the NotAuthorizedException.
        /// </summary>
        public ControlTypeInfo CreateControlType(string culture, ControlTypeInfo item, ref FileInfoCollection files)
        {
            this.ValidateAdminRights(Actions.CreateControlType, item.DisplayName);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.CreateControlType(this.UserName, culture, item, ref files);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// Deserializes the contexts and deletes them, with category cleanup, inside one
        /// transaction. It then sends peers a user version update with the clear output cache flag.
        /// The peer notification runs only after DeleteContexts has returned.
        /// </summary>
        public void DeleteContextsAx(byte[] contextData, string clientStack)
        {
            try
            {
                this.LogMessage("DeleteContextsAx(byte[] contextData, string clientStack)", Message.DeleteContexts, this.UserName);

                ContextCollection contexts = new ContextCollection();
                contexts.Load(new ArchiveX(contextData));

                // Rights checks and the transaction live in DeleteContexts, so internal callers
                // get the same checks.
                this.DeleteContexts(contexts, clientStack);

                this.RemoteNotifyUserVersionUpdate(this.UserName, isDelete: true);

                this.LogMessage("DeleteContextsAx(byte[] contextData, string clientStack)", Message.DeleteContextsDone, this.UserName, contexts.Count);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("DeleteContextsAx(byte[] contextData, string clientStack)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteContextsAx(byte[] contextData, string clientStack)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null collection. Designer rights are checked before
        /// the transaction opens, so a refusal never starts one.
        /// </summary>
        internal void DeleteContexts(ContextCollection contexts, string clientStack)
        {
            ThrowHelper.CheckNull<ContextCollection>(nameof(contexts), contexts);

            this.ValidateDesignerRights(nameof(this.DeleteContexts), "Contexts");

            using (var dac = _store.GetDac())
            {
                // Everything inside runs in a required ambient transaction. It commits only after
                // every deleted context's category entry has been removed, and an exception
                // anywhere skips the Commit.
                dac.ExecuteInTransaction(SourceCode.Data.AmbientTransactionOption.Required, (transaction) =>
                {
                    if (_store.IsIntegrated)
                        this.RevertToSelf();

                    var deletedContexts = _store.DeleteContexts(this.UserName, contexts, clientStack);

                    if (_store.IsIntegrated)
                        this.ImpersonateSessionUser();

                    // Only the contexts the store reports as deleted are processed. The type
                    // mapping runs even when categories are disabled, so a deleted context of any
                    // other ContextType throws InvalidContextType and the transaction is not
                    // committed.
                    foreach (var context in deletedContexts)
                    {
                        // Handle category disassociation
                        string type;
                        switch (context.ContextType)
                        {
                            case ContextType.Form:
                                type = CATEGORY_TYPE_FORM;
                                break;
                            case ContextType.View:
                                type = CATEGORY_TYPE_VIEW;
                                break;
                            case ContextType.StyleProfile:
                                type = CATEGORY_TYPE_STYLEPROFILE;
                                break;
                            default:
                                throw new Exception((string)string.Format(Resources.Error.InvalidContextType, context.ContextType));
                        }

                        if (Configuration.Settings.Categories.Enabled)
                        {
                            // The category object is identified by the Guid's string form together
                            // with the mapped type name.
                            this.DeleteCategoryObject(context.Guid.ToString(), type);
                        }
                    }

                    transaction.Commit();
                });
            }
        }

        /// <summary>
        /// Administrator-only. After the store removes the control type (replaceWith and platform
        /// are passed through), caches are expired unconditionally and peers are notified.
        /// </summary>
        public void DeleteControlType(string name, string replaceWith, string platform)
        {
            try
            {
                this.LogMessage("DeleteControlType(string name, string replaceWith)", Message.DeleteControlType, this.UserName, name, replaceWith);

                // The rights check sits inside the try, so a refusal is logged before it is
                // rethrown.
                this.ValidateAdminRights(Actions.DeleteControlType, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeleteControlType(this.UserName, name, replaceWith, platform);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.ClearControlTypeCache(null);

                this.LogMessage("DeleteControlType(string name, string replaceWith)", Message.DeleteControlTypeDone, this.UserName, name, replaceWith);
            }
            catch (SqlException sx)
            {
                this.LogError("DeleteControlType(string name, string replaceWith)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteControlType(string name, string replaceWith)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are required, and the function is removed from the store by name.
        /// </summary>
        public void DeleteFunction(string name)
        {
            try
            {
                this.LogMessage("DeleteFunction(string name)", Message.DeleteControlType, this.UserName, name);

                this.ValidateDesignerRights(nameof(this.DeleteFunction), name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeleteFunction(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("DeleteFunction(string name)", Message.DeleteControlTypeDone, this.UserName, name);
            }
            catch (SqlException sx)
            {
                this.LogError("DeleteFunction(string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteFunction(string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are required; the store removes the validation pattern by name under the
        /// service identity when integrated.
        /// </summary>
        public void DeleteValidationPattern(string name)
        {
            try
            {
                this.LogMessage("DeleteValidationPattern(string name)", Message.DeleteValidationPattern, this.UserName, name);

                this.ValidateDesignerRights(nameof(this.DeleteValidationPattern), name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeleteValidationPattern(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();
            }
            catch (SqlException sx)
            {
                this.LogError("DeleteValidationPattern(string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteValidationPattern(string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are required; the font is removed by name. A SqlException is logged and
        /// rethrown without translation.
        /// </summary>
        public void DeleteFont(string name)
        {
            try
            {
                this.LogMessage("DeleteFont(string name)", Message.DeleteFont, this.UserName, name);

                this.ValidateDesignerRights(nameof(this.DeleteFont), name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeleteFont(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();
            }
            catch (SqlException sx)
            {
                this.LogError("DeleteFont(string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteFont(string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are required; the formatting pattern is removed by name and completion
        /// is logged.
        /// </summary>
        public void DeleteFormattingPattern(string name)
        {
            try
            {
                this.LogMessage("DeleteFormattingPattern(string name)", Message.DeleteFormattingPattern, this.UserName, name);

                this.ValidateDesignerRights(nameof(this.DeleteFormattingPattern), name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeleteFormattingPattern(this.UserName, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("DeleteFormattingPattern(string name)", Message.DeleteFormattingPatternDone, this.UserName, name);
            }
            catch (SqlException sx)
            {
                this.LogError("DeleteFormattingPattern(string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteFormattingPattern(string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns at once when purging is disabled. Otherwise it creates a repeating timer with
        /// the configured interval, stores it in the static _filePurgeTimer and starts it. Init
        /// calls this once during shared setup.
        /// </summary>
        public void PurgeFiles()
        {
            if (!_purgeFilesEnabled)
                return;

            // TimeSpan.TotalMilliseconds is a double, which System.Timers.Timer accepts directly;
            // the default of 300 seconds gives 300000.
            _filePurgeTimer = new System.Timers.Timer(_purgeFilesInterval.TotalMilliseconds);
            _filePurgeTimer.Elapsed += this.OnFilePurgeTimerElapsed;
            _filePurgeTimer.AutoReset = true;
            _filePurgeTimer.Enabled = true;
            _filePurgeTimer.Start();
        }

        /// <summary>
        /// Computes the cutoff as the current UTC time minus the configured age. With the default
        /// of 3600 seconds, a run at 12:00 UTC passes 11:00 UTC, together with the flags, to
        /// Store.PurgeFiles. Errors are logged and swallowed so the timer continues.
        /// </summary>
        private void OnFilePurgeTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this.LogMessage("AuditLog", Message.PurgeFilesInfoStarting);
                // Negating the TimeSpan and adding it moves the cutoff back by the configured age.
                var purgeDate = DateTime.UtcNow.Add(-_purgeFilesDateRange);
                _store.PurgeFiles(_purgeFilesFlags, purgeDate);
                this.LogMessage("AuditLog", Message.PurgeFilesInfoDone);
            }
            catch (SqlException sx)
            {
                this.LogError("OnFileInfoPurgeTimerElapsed(Object source, ElapsedEventArgs e)", sx, Message.SqlError);
            }
            catch (Exception x)
            {
                this.LogError("OnFileInfoPurgeTimerElapsed(Object source, ElapsedEventArgs e)", x, Message.Error);
            }
        }

        /// <summary>
        /// Designer rights are checked outside the try, so a refusal is not logged here. The
        /// success message is logged only after the store call and the re-impersonation have both
        /// completed.
        /// </summary>
        public void DeleteFile(string hash)
        {
            this.ValidateDesignerRights(nameof(this.DeleteFile), nameof(this.DeleteFile));

            try
            {
                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeleteFile(hash);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();
            }
            catch (SqlException sx)
            {
                this.LogError("DeleteFile(byte[] data)", sx, Message.SqlError, hash);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeleteFile(byte[] data)", x, Message.Error, hash);
                throw;
            }

            this.LogMessage("DeleteFile(byte[] data)", Message.DeleteFileDeleted, this.UserName, hash);
        }

        /// <summary>
        /// Serializes the ControlTypeExplorer for the culture and platform into a versioned
        /// archive. The logged count is the number of control types.
        /// </summary>
        public byte[] GetControlTypesAx(string culture, string platform)
        {
            try
            {
                this.LogMessage("GetControlTypesAx(string culture)", Message.GetControlTypes, this.UserName, culture);

                ControlTypeExplorer explorer = this.GetControlTypes(culture, platform);

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetControlTypesAx(string culture)", Message.GetControlTypesDone, this.UserName, culture, explorer.ControlTypes.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetControlTypesAx(string culture)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetControlTypesAx(string culture)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Thin store wrapper; culture and platform reach the store unchanged, under the service
        /// identity when integrated.
        /// </summary>
        public ControlTypeExplorer GetControlTypes(string culture, string platform)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            ControlTypeExplorer explorer = _store.GetControlTypes(this.UserName, culture, platform);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Same shape as GetControlTypesAx, serializing a FunctionExplorer and logging the number
        /// of functions.
        /// </summary>
        public byte[] GetFunctionsAx(string culture)
        {
            try
            {
                this.LogMessage("GetFunctionsAx(string culture)", Message.GetControlTypes, this.UserName, culture);

                FunctionExplorer explorer = this.GetFunctions(culture);

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetFunctionsAx(string culture)", Message.GetControlTypesDone, this.UserName, culture, explorer.Functions.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetFunctionsAx(string culture)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFunctionsAx(string culture)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's FunctionExplorer for the culture without further filtering.
        /// </summary>
        public FunctionExplorer GetFunctions(string culture)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            var explorer = _store.GetFunctions(this.UserName, culture);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Returns null, not an empty array, when the form is not found, after logging
        /// GetFormNotFound.
        /// </summary>
        public byte[] GetFormAx(string culture, Guid guid)
        {
            try
            {
                this.LogMessage("GetFormAx(string culture, Guid guid)", Message.GetForm, this.UserName, culture, guid);

                FormInfo item = this.GetForm(culture, guid);

                // Only a found item is serialized, so callers must treat a null result as not
                // found.
                if (item != null)
                {
                    ArchiveX ax = ManagementServer.GetAx();
                    item.Save(ax);
                    ax.Update();

                    this.LogMessage("GetFormAx(string culture, Guid guid)", Message.GetFormDone, this.UserName, culture, guid);

                    return ManagementServer.GetData(ax);
                }
                else
                {
                    this.LogMessage("GetFormAx(string culture, Guid guid)", Message.GetFormNotFound, this.UserName, culture, guid);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetFormAx(string culture, Guid guid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFormAx(string culture, Guid guid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// The name lookup calls the store directly instead of going through a private helper, and
        /// also returns null when the form is missing.
        /// </summary>
        public byte[] GetFormAx(string culture, string name)
        {
            try
            {
                this.LogMessage("GetForm(string culture, string name)", Message.GetForm, this.UserName, culture, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                FormInfo item = _store.GetForm(this.UserName, culture, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (item != null)
                {
                    ArchiveX ax = ManagementServer.GetAx();
                    item.Save(ax);
                    ax.Update();

                    this.LogMessage("GetForm(string culture, string name)", Message.GetFormDone, this.UserName, culture, name);

                    return ManagementServer.GetData(ax);
                }
                else
                {
                    this.LogMessage("GetForm(string culture, string name)", Message.GetFormNotFound, this.UserName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetForm(string culture, string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetForm(string culture, string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes an Int32 total ahead of the explorer, so readers take the count first and then
        /// the forms. Application forms are fetched without their states.
        /// </summary>
        public byte[] GetApplicationFormsAx(string culture, byte[] criteriaData)
        {
            try
            {
                this.LogMessage("GetApplicationFormsAx(string culture, Criteria criteria)", Message.GetApplicationForms, this.UserName, culture);

                Criteria criteria = new Criteria();
                criteria.Load(new ArchiveX(criteriaData));

                // loadStates is false, so no GetStatesForContexts call is made for this listing.
                FormExplorer explorer = this.GetApplicationForms(culture, criteria, false);

                ArchiveX ax = ManagementServer.GetAx();
                ax.AddInt32(explorer.Criteria.TotalResults);
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetApplicationFormsAx(string culture, Criteria criteria)", Message.GetFormsDone, this.UserName, culture, explorer.Forms.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetApplicationFormsAx(string culture, Criteria criteria)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetApplicationFormsAx(string culture, Criteria criteria)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same layout as GetApplicationFormsAx: the total result count, then the explorer. States
        /// are loaded, because GetForms defaults loadStates to true.
        /// </summary>
        public byte[] GetFormsAx(string culture, byte[] criteriaData)
        {
            try
            {
                this.LogMessage("GetFormsAx(string culture, byte[] criteriaData)", Message.GetFormsByCriteria, this.UserName, culture);

                Criteria criteria = new Criteria();
                criteria.Load(new ArchiveX(criteriaData));

                FormExplorer explorer = this.GetForms(culture, criteria);

                ArchiveX ax = ManagementServer.GetAx();
                // TotalResults is read from the criteria object after the store call has run.
                ax.AddInt32(criteria.TotalResults);
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetFormsAx(string culture, byte[] criteriaData)", Message.GetFormsDone, this.UserName, culture, explorer.Forms.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetFormsAx(string culture, byte[] criteriaData)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFormsAx(string culture, byte[] criteriaData)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Adds an IsApplication = true condition by ANDing it onto the existing filter, so the
        /// caller's Criteria object keeps that combined filter afterwards. When loadStates is true,
        /// every returned form is marked StatesLoaded and its states are filled in by one
        /// GetStatesForContexts call covering all the form ids.
        /// </summary>
        public FormExplorer GetApplicationForms(string culture, Criteria criteria, bool loadStates = true)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            // Make sure that only include forms that should be included
            Equals applicationForm = new Equals(new PropertyExpression(FilterProperty.FormIsApplication), new ValueExpression(true));
            criteria.Filter = new And(criteria.Filter, applicationForm);

            // The numeric argument is passed to the store unchanged.
            FormExplorer explorer = _store.GetForms(this.UserName, culture, criteria, 128L);

            // StatesLoaded is set while the ids are collected, before the states are fetched; the
            // store call then fills states into the same FormInfo objects.
            if (loadStates)
            {
                List<Guid> contextGuids = new List<Guid>();
                foreach (FormInfo form in explorer.Forms)
                {
                    contextGuids.Add(form.Guid);
                    form.StatesLoaded = true;
                }

                _store.GetStatesForContexts(this.UserName, contextGuids, explorer.Forms);
            }

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Works like GetApplicationForms, but with no application filter and a different numeric
        /// argument to the store. The caller's criteria are not modified here.
        /// </summary>
        public FormExplorer GetForms(string culture, Criteria criteria, bool loadStates = true)
        {

            if (_store.IsIntegrated)
                this.RevertToSelf();

            FormExplorer explorer = _store.GetForms(this.UserName, culture, criteria, 33554432L);

            if (loadStates)
            {
                List<Guid> contextGuids = new List<Guid>();
                foreach (FormInfo form in explorer.Forms)
                {
                    contextGuids.Add(form.Guid);
                    form.StatesLoaded = true;
                }

                _store.GetStatesForContexts(this.UserName, contextGuids, explorer.Forms);
            }

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Builds an Or filter with one FormGuid equality per id and fetches with a Criteria built
        /// from 0, 0 and that filter. Duplicate ids add duplicate operands.
        /// </summary>
        private FormInfoCollection GetForms(string culture, Guid[] guids, bool loadStates = true)
        {
            Or or = new Or();
            foreach (Guid guid in guids)
            {
                or.Operands.Add(new Equals(new PropertyExpression(FilterProperty.FormGuid), new ValueExpression(guid)));
            }

            Criteria criteria = new Criteria(0, 0, or);
            return this.GetForms(culture, criteria, loadStates).Forms;
        }

        /// <summary>
        /// Single-form lookup by Guid. It returns null when the store finds nothing, and callers
        /// such as CheckUserObjectRights read DisplayName from the result.
        /// </summary>
        private FormInfo GetForm(string culture, Guid guid)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            FormInfo item = _store.GetForm(this.UserName, culture, guid);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// Reads the states of a single form id and returns them as a versioned StateCollection
        /// archive.
        /// </summary>
        public byte[] GetFormStatesAx(string culture, Guid formGuid)
        {
            try
            {
                this.LogMessage("GetFormStatesAx(Guid guid)", Message.GetFormStates, this.UserName, culture, formGuid);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                var states = _store.GetStatesForContexts(this.UserName, new Guid[] { formGuid });

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                ArchiveX ax = ManagementServer.GetAx();
                states.Save(ax);
                ax.Update();

                this.LogMessage("GetFormStatesAx(Guid guid)", Message.GetFormStatesDone, this.UserName, culture, states.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetFormStatesAx(Guid guid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFormStatesAx(Guid guid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Rejects a null id array, then returns the forms that use the given style profiles.
        /// </summary>
        public byte[] GetFormsForStyleProfilesAx(string culture, Guid[] styleProfileIDs)
        {
            ThrowHelper.CheckNull(nameof(styleProfileIDs), styleProfileIDs);
            return this.GetFormsForStyleProfiles(culture, styleProfileIDs);
        }

        /// <summary>
        /// The result archive starts with an Int32 count of the forms, followed by the saved
        /// explorer. Errors are logged with the style profile error messages.
        /// </summary>
        private byte[] GetFormsForStyleProfiles(string culture, Guid[] styleProfileIDs)
        {
            try
            {
                string userName = this.GetSessionUserName();

                this.LogMessage(nameof(this.GetFormsForStyleProfilesAx) + "(string culture, Guid[] styleProfileIDs)",
                    Message.GetStyleProfiles, userName, culture, styleProfileIDs != null ? styleProfileIDs.Length : 0);

                var forms = this.GetFormsForStyleProfilesInternal(culture, styleProfileIDs);
                var ax = GetAx();

                ax.AddInt32(forms.Forms.Count);
                forms.Save(ax);
                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError(nameof(this.GetFormsForStyleProfilesAx) + "(string culture, Guid[] styleProfileIDs)", sx, Message.GetStyleProfilesSqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError(nameof(this.GetFormsForStyleProfilesAx) + "(string culture, Guid[] styleProfileIDs)", x, Message.GetStyleProfilesError);
                throw;
            }
        }

        /// <summary>
        /// Store lookup of the forms for the given style profile ids, using the session user name
        /// and the usual integrated-mode identity switch.
        /// </summary>
        internal FormExplorer GetFormsForStyleProfilesInternal(string culture, Guid[] styleProfileIDs)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            var forms = _store.GetFormsForStyleProfiles(this.GetSessionUserName(), culture, styleProfileIDs);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return forms;
        }

        /// <summary>
        /// Returns null when the profile is not found; otherwise a versioned archive of the
        /// StyleProfileInfo.
        /// </summary>
        public byte[] GetStyleProfileAx(string culture, Guid guid)
        {
            try
            {
                this.LogMessage("GetStyleProfileAx(string culture, Guid guid)", Message.GetStyleProfile, this.UserName, culture, guid);

                StyleProfileInfo item = this.GetStyleProfile(culture, guid);

                if (item != null)
                {
                    ArchiveX ax = ManagementServer.GetAx();
                    item.Save(ax);
                    ax.Update();

                    this.LogMessage("GetStyleProfileAx(string culture, Guid guid)", Message.GetStyleProfileDone, this.UserName, culture, guid);

                    return ManagementServer.GetData(ax);
                }
                else
                {
                    this.LogMessage("GetStyleProfileAx(string culture, Guid guid)", Message.GetStyleProfileNotFound, this.UserName, culture, guid);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetStyleProfileAx(string culture, Guid guid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetStyleProfileAx(string culture, Guid guid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Name overload that calls the store directly and also returns null when nothing matches.
        /// </summary>
        public byte[] GetStyleProfileAx(string culture, string name)
        {
            try
            {
                this.LogMessage("GetStyleProfile(string culture, string name)", Message.GetStyleProfile, this.UserName, culture, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                StyleProfileInfo item = _store.GetStyleProfile(this.UserName, culture, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (item != null)
                {
                    ArchiveX ax = ManagementServer.GetAx();
                    item.Save(ax);
                    ax.Update();

                    this.LogMessage("GetStyleProfile(string culture, string name)", Message.GetStyleProfileDone, this.UserName, culture, name);

                    return ManagementServer.GetData(ax);
                }
                else
                {
                    this.LogMessage("GetStyleProfile(string culture, string name)", Message.GetFormNotFound, this.UserName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetStyleProfile(string culture, string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetStyleProfile(string culture, string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the criteria's total result count, then the style profile explorer, into a
        /// versioned archive.
        /// </summary>
        public byte[] GetStyleProfilesAx(string culture, byte[] criteriaData)
        {
            try
            {
                this.LogMessage("GetStyleProfilessAx(string culture, byte[] criteriaData)", Message.GetStyleProfilesByCriteria, this.UserName, culture);

                Criteria criteria = new Criteria();
                criteria.Load(new ArchiveX(criteriaData));

                StyleProfileExplorer explorer = this.GetStyleProfiles(culture, criteria);

                ArchiveX ax = ManagementServer.GetAx();
                ax.AddInt32(criteria.TotalResults);
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetStyleProfilessAx(string culture, byte[] criteriaData)", Message.GetStyleProfilesDone, this.UserName, culture, explorer.StyleProfiles.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetStyleProfilessAx(string culture, byte[] criteriaData)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetStyleProfilessAx(string culture, byte[] criteriaData)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Store call with the same numeric argument as GetForms.
        /// </summary>
        public StyleProfileExplorer GetStyleProfiles(string culture, Criteria criteria, bool loadStates = true)
        {

            if (_store.IsIntegrated)
                this.RevertToSelf();

            StyleProfileExplorer explorer = _store.GetStyleProfiles(this.UserName, culture, criteria, 33554432L);

            if (loadStates)
            {
                List<Guid> contextGuids = new List<Guid>();
                foreach (StyleProfileInfo form in explorer.StyleProfiles)
                {
                    contextGuids.Add(form.Guid);
                }
            }

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Or filter over StyleProfileGuid, built the same way as the form and view helpers;
        /// UndoStyleProfilesCheckOut uses it.
        /// </summary>
        private StyleProfileInfoCollection GetStyleProfiles(string culture, Guid[] guids)
        {
            Or or = new Or();
            foreach (Guid guid in guids)
            {
                or.Operands.Add(new Equals(new PropertyExpression(FilterProperty.StyleProfileGuid), new ValueExpression(guid)));
            }

            Criteria criteria = new Criteria(0, 0, or);
            return this.GetStyleProfiles(culture, criteria, true).StyleProfiles;
        }

        /// <summary>
        /// Single style profile by Guid, or null when the store finds none.
        /// </summary>
        private StyleProfileInfo GetStyleProfile(string culture, Guid guid)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            StyleProfileInfo item = _store.GetStyleProfile(this.UserName, culture, guid);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// Reverse of GetFormsForStyleProfilesAx: rejects a null id array and returns the style
        /// profiles used by the given forms, with their count written first.
        /// </summary>
        public byte[] GetStyleProfilesForFormsAx(string culture, Guid[] formIDs)
        {
            ThrowHelper.CheckNull(nameof(formIDs), formIDs);
            return this.GetStyleProfilesForForms(culture, formIDs);
        }

        private byte[] GetStyleProfilesForForms(string culture, Guid[] formGuids)
        {
            try
            {
                var userName = this.GetSessionUserName();

                this.LogMessage(nameof(this.GetStyleProfilesForFormsAx) + "(string culture, Guid[] formGuids)", 
                    Message.GetStyleProfiles, userName, culture, formGuids != null ? formGuids.Length : 0);

                var styles = this.GetStyleProfilesForFormsInternal(culture, formGuids);
                var ax = GetAx();

                ax.AddInt32(styles.StyleProfiles.Count);
                styles.Save(ax);
                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError(nameof(this.GetStyleProfilesForFormsAx) + "(string culture, Guid[] formGuids)", sx, Message.GetStyleProfilesSqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError(nameof(this.GetStyleProfilesForFormsAx) + "(string culture, Guid[] formGuids)", x, Message.GetStyleProfilesError);
                throw;
            }
        }

        /// <summary>
        /// Calls the store method exactly as it is named there, with the session user and culture.
        /// </summary>
        internal StyleProfileExplorer GetStyleProfilesForFormsInternal(string culture, Guid[] formGuids)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            var styles = _store.GetStyleProfilesForFroms(this.GetSessionUserName(), culture, formGuids);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return styles;
        }

        /// <summary>
        /// Layout: Int32 number of views, then for each view its Guid, an Int32 count and that many
        /// Guids. A null list is written as count 0. Example: view A with objects x and y and view
        /// B with a null list give 2, A, 2, x, y, B, 0. rights is passed to the store unchanged.
        /// </summary>
        public byte[] GetObjectsForViewsAx(string culture, Guid[] viewGuids, long rights)
        {
            try
            {
                this.LogMessage("GetObjectsForViewsAx(string culture, Guid viewGuid)", Message.GetObjectsForViews, this.UserName, culture, viewGuids.Length);

                IDictionary<Guid, List<Guid>> objects = this.GetObjectsForViews(culture, viewGuids, rights);

                int objectCount = 0;
                // Only the log message uses this total across all views.
                foreach (List<Guid> list in objects.Values)
                {
                    objectCount += list.Count;
                }

                this.LogMessage("GetObjectsForViewsAx(string culture, Guid viewGuid)", Message.GetObjectsForViewsDone, this.UserName, culture, objectCount);

                ArchiveX ax = ManagementServer.GetAx();
                ax.AddInt32(objects.Count);
                foreach (KeyValuePair<Guid, List<Guid>> pair in objects)
                {
                    ax.AddGuid(pair.Key);
                    if (pair.Value == null)
                    {
                        ax.AddInt32(0);
                    }
                    else
                    {
                        ax.AddInt32(pair.Value.Count);
                        foreach (Guid guid in pair.Value)
                        {
                            ax.AddGuid(guid);
                        }
                    }
                }

                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetObjectsForViewsAx(string culture, Guid viewGuid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetObjectsForViewsAx(string culture, Guid viewGuid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Store lookup under the service identity when integrated; the rights value passes
        /// straight through.
        /// </summary>
        private IDictionary<Guid, List<Guid>> GetObjectsForViews(string culture, Guid[] viewGuids, long rights)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            IDictionary<Guid, List<Guid>> objects = _store.GetObjectsForViews(this.UserName, culture, viewGuids, rights);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return objects;
        }

        /// <summary>
        /// Same layout as GetObjectsForViewsAx, with strings instead of Guids for each context's
        /// entries. A null processMethod is logged as all and passed to the store as null.
        /// </summary>
        public byte[] GetProcessesForContextsAx(string culture, Guid[] contextGuids, string processMethod)
        {
            try
            {
                this.LogMessage("GetProcessesForContextsAx(string culture, Guid[] contextGuids, string processMethod)", Message.GetProcessesForContexts, this.UserName, culture, contextGuids.Length, processMethod ?? "all");

                IDictionary<Guid, List<string>> processes = this.GetProcessesForContexts(culture, contextGuids, processMethod);

                int processCount = 0;
                foreach (List<string> pages in processes.Values)
                {
                    processCount += pages.Count;
                }

                this.LogMessage("GetProcessesForContextsAx(string culture, Guid[] contextGuids, string processMethod)", Message.GetProcessesForContextsDone, this.UserName, culture, processCount);

                ArchiveX ax = ManagementServer.GetAx();
                ax.AddInt32(processes.Count);
                foreach (KeyValuePair<Guid, List<string>> pair in processes)
                {
                    ax.AddGuid(pair.Key);
                    if (pair.Value == null)
                    {
                        ax.AddInt32(0);
                    }
                    else
                    {
                        ax.AddInt32(pair.Value.Count);
                        foreach (string name in pair.Value)
                        {
                            ax.AddString(name);
                        }
                    }
                }

                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetProcessesForContextsAx(string culture, Guid[] contextGuids, string processMethod)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetProcessesForContextsAx(string culture, Guid[] contextGuids, string processMethod)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Store lookup of the processes for the given context ids; processMethod is passed through
        /// unchanged.
        /// </summary>
        internal IDictionary<Guid, List<string>> GetProcessesForContexts(string culture, Guid[] pageGuids, string processMethod)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            IDictionary<Guid, List<string>> processes = _store.GetProcessesForContexts(this.UserName, culture, pageGuids, processMethod);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return processes;
        }

        /// <summary>
        /// Serializes the ThemeCollection for the culture and logs its count.
        /// </summary>
        public byte[] GetThemesAx(string culture)
        {
            try
            {
                this.LogMessage("GetThemesAx(string culture)", Message.GetThemes, this.UserName, culture);

                SourceCode.Forms.Management.ThemeCollection explorer = this.GetThemes(culture);

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetThemesAx(string culture)", Message.GetThemesDone, this.UserName, culture, explorer.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetThemesAx(string culture)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetThemesAx(string culture)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's theme collection for the culture.
        /// </summary>
        public SourceCode.Forms.Management.ThemeCollection GetThemes(string culture)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            SourceCode.Forms.Management.ThemeCollection explorer = _store.GetThemes(this.UserName, culture);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Serializes the validation patterns for the culture into a versioned archive; only the
        /// request is logged.
        /// </summary>
        public byte[] GetValidationPatternsAx(string culture)
        {
            try
            {
                this.LogMessage("GetValidationPatternsAx(string culture)", Message.GetValidationPatterns, this.UserName, culture);

                ValidationPatternExplorer explorer = this.GetValidationPatterns(culture);

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetValidationPatternsAx(string culture)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetValidationPatternsAx(string culture)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's ValidationPatternExplorer for the culture.
        /// </summary>
        public ValidationPatternExplorer GetValidationPatterns(string culture)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            ValidationPatternExplorer explorer = _store.GetValidationPatterns(this.UserName, culture);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Returns null when the view is not found; otherwise a versioned archive of the ViewInfo.
        /// </summary>
        public byte[] GetViewAx(string culture, Guid guid)
        {
            try
            {
                this.LogMessage("GetViewAx(string culture, Guid guid)", Message.GetView, this.UserName, culture, guid);

                ViewInfo item = this.GetView(culture, guid);

                if (item != null)
                {
                    ArchiveX ax = ManagementServer.GetAx();
                    item.Save(ax);
                    ax.Update();

                    this.LogMessage("GetViewAx(string culture, Guid guid)", Message.GetViewDone, this.UserName, culture, guid);

                    return ManagementServer.GetData(ax);
                }
                else
                {
                    this.LogMessage("GetViewAx(string culture, Guid guid)", Message.GetViewNotFound, this.UserName, culture, guid);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetViewAx(string culture, Guid guid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewAx(string culture, Guid guid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Name lookup that calls the store directly, with the same null-on-missing result as the
        /// Guid overload.
        /// </summary>
        public byte[] GetViewAx(string culture, string name)
        {
            try
            {
                this.LogMessage("GetViewAx(string culture, string name)", Message.GetView, this.UserName, culture, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                ViewInfo item = _store.GetView(this.UserName, culture, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                if (item != null)
                {
                    ArchiveX ax = ManagementServer.GetAx();
                    item.Save(ax);
                    ax.Update();

                    this.LogMessage("GetViewAx(string culture, string name)", Message.GetViewDone, this.UserName, culture, name);

                    return ManagementServer.GetData(ax);
                }
                else
                {
                    this.LogMessage("GetViewAx(string culture, string name)", Message.GetViewNotFound, this.UserName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetViewAx(string culture, string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewAx(string culture, string name)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads the states of a single view id and returns them as a versioned StateCollection
        /// archive.
        /// </summary>
        public byte[] GetViewStatesAx(string culture, Guid viewGuid)
        {
            try
            {
                this.LogMessage("GetViewStatesAx(string culture, Guid viewGuid)", Message.GetViewStates, this.UserName, culture, viewGuid);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                StateCollection states = _store.GetStatesForContexts(this.UserName, new Guid[] { viewGuid });

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                ArchiveX ax = ManagementServer.GetAx();
                states.Save(ax);
                ax.Update();

                this.LogMessage("GetViewStatesAx(string culture, Guid viewGuid)", Message.GetViewStatesDone, this.UserName, culture, states.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetViewStatesAx(string culture, Guid viewGuid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewStatesAx(string culture, Guid viewGuid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the criteria's total result count, then the view explorer, with states loaded by
        /// GetViews.
        /// </summary>
        public byte[] GetViewsAx(string culture, byte[] criteriaData)
        {
            try
            {
                this.LogMessage("GetViewsAx(string culture, byte[] criteriaData)", Message.GetViewsByCriteria, this.UserName, culture);

                Criteria criteria = new Criteria();
                criteria.Load(new ArchiveX(criteriaData));

                ViewExplorer explorer = this.GetViews(culture, criteria);

                ArchiveX ax = ManagementServer.GetAx();
                ax.AddInt32(criteria.TotalResults);
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetViewsAx(string culture, byte[] criteriaData)", Message.GetViewsDone, this.UserName, culture, explorer.Views.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetViewsAx(string culture, byte[] criteriaData)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewsAx(string culture, byte[] criteriaData)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Writes the Features settings into a plain ArchiveX, without the version header that
        /// GetAx adds, and without logging or error handling.
        /// </summary>
        public byte[] GetFeaturesAx()
        {
            ArchiveX ax = new ArchiveX();
            Features.Save(ax);
            ax.Update();
            return GetData(ax);
        }

        /// <summary>
        /// When loadStates is true, every returned view is marked StatesLoaded and its states are
        /// filled in by one store call covering all the view ids, as in GetForms.
        /// </summary>
        public ViewExplorer GetViews(string culture, Criteria criteria, bool loadStates = true)
        {

            if (_store.IsIntegrated)
                this.RevertToSelf();

            ViewExplorer explorer = _store.GetViews(this.UserName, culture, criteria, 33554432L);

            if (loadStates)
            {
                List<Guid> contextGuids = new List<Guid>();
                foreach (ViewInfo view in explorer.Views)
                {
                    contextGuids.Add(view.Guid);
                    view.StatesLoaded = true;
                }

                _store.GetStatesForContexts(this.UserName, contextGuids, explorer.Views);
            }

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Or filter over ViewGuid; UndoViewsCheckOut uses it to load views together with their
        /// states.
        /// </summary>
        private ViewInfoCollection GetViews(string culture, Guid[] guids, bool loadStates = true)
        {
            Or or = new Or();
            foreach (Guid guid in guids)
            {
                or.Operands.Add(new Equals(new PropertyExpression(FilterProperty.ViewGuid), new ValueExpression(guid)));
            }

            Criteria criteria = new Criteria(0, 0, or);
            return this.GetViews(culture, criteria, loadStates).Views;
        }

        /// <summary>
        /// Single view by Guid, or null. CheckUserObjectRights reads DisplayName from it.
        /// </summary>
        private ViewInfo GetView(string culture, Guid guid)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            ViewInfo item = _store.GetView(this.UserName, culture, guid);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// The collection's Explorer is what gets serialized; the logged count comes from the
        /// collection itself.
        /// </summary>
        public byte[] GetSubViewsAx(string culture, Guid guid)
        {
            try
            {
                this.LogMessage("GetSubViews(string culture, Guid guid)", Message.GetSubViews, this.UserName, culture, guid);

                ViewInfoCollection views = this.GetSubViews(culture, guid);
                ViewExplorer explorer = views.Explorer;

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetSubViews(string culture, Guid guid)", Message.GetSubViewsDone, this.UserName, culture, views.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetSubViews(string culture, Guid guid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetSubViews(string culture, Guid guid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Store lookup of the views contained in the given view.
        /// </summary>
        private ViewInfoCollection GetSubViews(string culture, Guid guid)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            ViewInfoCollection views = _store.GetSubViews(this.UserName, culture, guid);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return views;
        }

        /// <summary>
        /// Same as GetSubViewsAx for forms: the collection's Explorer is serialized.
        /// </summary>
        public byte[] GetSubFormsAx(string culture, Guid guid)
        {
            try
            {
                this.LogMessage("GetSubForms(string culture, Guid guid)", Message.GetSubForms, this.UserName, culture, guid);

                FormInfoCollection forms = this.GetSubForms(culture, guid);
                FormExplorer explorer = forms.Explorer;

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetSubForms(string culture, Guid guid)", Message.GetSubFormsDone, this.UserName, culture, forms.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetSubForms(string culture, Guid guid)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetSubForms(string culture, Guid guid)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Store lookup of the forms contained in the given item.
        /// </summary>
        private FormInfoCollection GetSubForms(string culture, Guid guid)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            FormInfoCollection forms = _store.GetSubForms(this.UserName, culture, guid);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return forms;
        }

        /// <summary>
        /// Resolve Guid to name
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="guid"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public string ResolveGuidToName(string culture, Guid guid, string itemType)
        {
            // Excludes checked-in versions from the lookup.
            return this.ResolveGuidToName(culture, guid, itemType, false);
        }

        /// <summary>
        /// Resolve Guid to name, included checked n versions.
        /// </summary>
        /// <param name="culture"></param>
        /// <param name="guid"></param>
        /// <param name="itemType"></param>
        /// <param name="includeCheckedIn"></param>
        /// <returns></returns>
        public string ResolveGuidToName(string culture, Guid guid, string itemType, bool includeCheckedIn)
        {
            // A null or empty name from the store becomes the Unknown resource text, so callers
            // never get null or empty back.
            if (_store.IsIntegrated)
                this.RevertToSelf();

            string name = _store.ResolveGuidToName(this.UserName, culture, guid, itemType, includeCheckedIn);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            if (!string.IsNullOrEmpty(name))
                return name;

            return Resources.Error.Unknown;
        }

        /// <summary>
        /// Returns whatever Guid the store returns. There is no fallback for unknown names, unlike
        /// ResolveGuidToName.
        /// </summary>
        public Guid ResolveNameToGuid(string culture, string name, string itemType)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            Guid guid = _store.ResolveNameToGuid(this.UserName, culture, name, itemType);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return guid;
        }

        /// <summary>
        /// Serializes the FontExplorer for the culture into a versioned archive.
        /// </summary>
        public byte[] GetFontsAx(string culture)
        {
            try
            {
                this.LogMessage("GetFontsAx(string culture)", Message.GetFonts, this.UserName, culture);

                FontExplorer explorer = this.GetFonts(culture);

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetFontsAx(string culture)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFontsAx(string culture)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's fonts for the culture.
        /// </summary>
        public FontExplorer GetFonts(string culture)
        {

            if (_store.IsIntegrated)
                this.RevertToSelf();

            FontExplorer explorer = _store.GetFonts(this.UserName, culture);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Returns a byte array containing the requested portion (offset, limit) of a file.
        /// </summary>
        /// <param name="hash">The hash value.</param>
        /// <param name="offset">The offset in the combined data contents.</param>
        /// <param name="bufferSize">Maximum bytes to return.</param>
        /// <returns>An array containing the bytes read; null if the hash cannot be found.</returns>
        public byte[] TryGetFileContents(string hash, long offset, int bufferSize)
        {
            // content is returned only after the try completes, because both catch blocks rethrow.
            byte[] content;

            try
            {
                this.LogMessage("TryGetFileContents(string hash, long offset, int bufferSize)", Message.TryGetFileContents, this.UserName);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                content = _store.TryGetFileContents(this.UserName, hash, offset, bufferSize);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();
            }
            catch (SqlException sx)
            {
                this.LogError("TryGetFileContents(string hash, long offset, int bufferSize)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("TryGetFileContents(string hash, long offset, int bufferSize)", x, Message.Error);
                throw;
            }

            return content;
        }

        /// <summary>
        /// Serializes the formatting patterns and logs their count.
        /// </summary>
        public byte[] GetFormattingPatternsAx(string culture)
        {
            try
            {
                this.LogMessage("GetFormattingPatternsAx(string culture)", Message.GetFormattingPatterns, this.UserName);

                FormattingPatternExplorer explorer = this.GetFormattingPatterns(culture);

                ArchiveX ax = ManagementServer.GetAx();
                explorer.Save(ax);
                ax.Update();

                this.LogMessage("GetFormattingPatternsAx(string culture)", Message.GetFormattingPatternsDone, this.UserName, explorer.FormattingPatterns.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetFormattingPatternsAx(string culture)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFormattingPatternsAx(string culture)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's formatting patterns for the culture.
        /// </summary>
        public FormattingPatternExplorer GetFormattingPatterns(string culture)
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            FormattingPatternExplorer explorer = _store.GetFormattingPatterns(this.UserName, culture);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return explorer;
        }

        /// <summary>
        /// Returns null when no file exists for the hash. Designer rights are checked inside
        /// GetFileInfo, so a refusal is logged here before it is rethrown.
        /// </summary>
        public byte[] GetFileInfoAx(string hash)
        {
            try
            {
                this.LogMessage("GetFileInfoAx(string hash)", Message.GetFile, this.UserName);

                FileInfo item = this.GetFileInfo(hash);
                if (item == null)
                {
                    return null;
                }

                ArchiveX ax = ManagementServer.GetAx();
                item.Save(ax);
                ax.Update();

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetFileInfoAx(string hash)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFileInfoAx(string hash)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// The store lookup is by hash alone, without the session user name.
        /// </summary>
        private FileInfo GetFileInfo(string hash)
        {
            this.ValidateDesignerRights(nameof(this.GetFileInfo), nameof(this.GetFileInfo));

            if (_store.IsIntegrated)
                this.RevertToSelf();

            FileInfo item = _store.GetFileInfo(hash);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// Same archive order as CreateControlTypeAx: item then files in, item then files out.
        /// Caches are expired after the save unless the control's first implementation is marked as
        /// system.
        /// </summary>
        public byte[] SaveControlTypeAx(string culture, byte[] data)
        {
            try
            {
                this.LogMessage("SaveControlTypeAx(string culture, byte[] data)", Message.SaveControlType, this.UserName);

                ArchiveX pax = new ArchiveX(data);

                ControlTypeInfo item = new ControlTypeInfo();
                item.Load(pax);

                FileInfoCollection files = new FileInfoCollection();
                files.Load(pax);

                // The store may return a different item and a different files collection, and both
                // are serialized.
                item = this.SaveControlType(culture, item, ref files);

                ArchiveX rax = ManagementServer.GetAx();
                item.Save(rax);
                files.Save(rax);

                pax.Update();

                // Clear control cache for any tenant
                this.ClearControlTypeCache(item);

                this.LogMessage("SaveControlTypeAx(string culture, byte[] data)", Message.SaveControlTypeDone, this.UserName);

                return GetData(rax);
            }
            catch (SqlException sx)
            {
                this.LogError("SaveControlTypeAx(string culture, byte[] data)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SaveControlTypeAx(string culture, byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Only members of the administrator containers may save control types.
        /// </summary>
        public ControlTypeInfo SaveControlType(string culture, ControlTypeInfo item, ref FileInfoCollection files)
        {
            this.ValidateAdminRights(Actions.SaveControlType, item.DisplayName);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.SaveControlType(this.UserName, culture, item, ref files);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// Function saved from the archive under designer rights, and the stored version is
        /// returned in a versioned archive.
        /// </summary>
        public byte[] SaveFunctionAx(byte[] data)
        {
            try
            {
                this.LogMessage("SaveFunctionAx(byte[] data)", Message.SaveControlType, this.UserName);

                ArchiveX pax = new ArchiveX(data);
                SourceCode.Forms.Management.Filters.Function item = SourceCode.Forms.Management.Filters.Function.Create(pax);

                item = this.SaveFunction(item);

                ArchiveX rax = ManagementServer.GetAx();
                item.Save(rax);

                pax.Update();

                this.LogMessage("SaveFunctionAx(byte[] data)", Message.SaveControlTypeDone, this.UserName);

                return GetData(rax);
            }
            catch (SqlException sx)
            {
                this.LogError("SaveFunctionAx(byte[] data)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SaveFunctionAx(byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are checked against the function's display name before the store call.
        /// </summary>
        public SourceCode.Forms.Management.Filters.Function SaveFunction(SourceCode.Forms.Management.Filters.Function item)
        {
            this.ValidateDesignerRights(nameof(this.SaveFunction), item.DisplayName);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.SaveFunction(this.UserName, item);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// dataType is cast to ControlDataType without a range check, because a C# enum cast
        /// accepts any int. Administrator rights are required, and the check sits inside the try,
        /// so a refusal is logged.
        /// </summary>
        public void SetDefaultControlType(int dataType, string controlTypeName)
        {
            try
            {
                this.LogMessage("SetDefaultControlType(int dataType, string controlTypeName)", Message.SetDefaultControlType, this.UserName, (ControlDataType)dataType, controlTypeName);

                this.ValidateAdminRights(Actions.SetDefaultControlType, controlTypeName);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.SetDefaultControlType(this.UserName, (ControlDataType)dataType, controlTypeName);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("SetDefaultControlType(int dataType, string controlTypeName)", Message.SetDefaultControlTypeDone, this.UserName, (ControlDataType)dataType, controlTypeName);
            }
            catch (SqlException sx)
            {
                this.LogError("SetDefaultControlType(int dataType, string controlTypeName)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SetDefaultControlType(int dataType, string controlTypeName)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same as SetDefaultControlType, but for the read-only default, with its own Actions value
        /// in the rights check.
        /// </summary>
        public void SetDefaultReadOnlyControlType(int dataType, string controlTypeName)
        {
            try
            {
                this.LogMessage("SetDefaultReadOnlyControlType(int dataType, string controlTypeName)", Message.SetDefaultControlType, this.UserName, (ControlDataType)dataType, controlTypeName);

                this.ValidateAdminRights(Actions.SetDefaultReadOnlyControlType, controlTypeName);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.SetDefaultReadOnlyControlType(this.UserName, (ControlDataType)dataType, controlTypeName);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("SetDefaultReadOnlyControlType(int dataType, string controlTypeName)", Message.SetDefaultControlTypeDone, this.UserName, (ControlDataType)dataType, controlTypeName);
            }
            catch (SqlException sx)
            {
                this.LogError("SetDefaultReadOnlyControlType(int dataType, string controlTypeName)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SetDefaultReadOnlyControlType(int dataType, string controlTypeName)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// A Font is loaded from the archive, saved by SetFont under designer rights, and returned
        /// in a versioned archive. SQL errors go through HandleSqlException, so a FONTEXISTS error
        /// text becomes FontExistsException.
        /// </summary>
        public byte[] SetFontAx(byte[] data)
        {
            try
            {
                this.LogMessage("SetFontAx(byte[] data)", Message.SetFont, this.UserName);

                ArchiveX pax = new ArchiveX(data);

                Font item = new Font();
                item.Load(pax);

                item = this.SetFont(item);

                ArchiveX rax = ManagementServer.GetAx();
                item.Save(rax);

                pax.Update();

                return GetData(rax);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("SetFontAx(byte[] data)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SetFontAx(byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are checked against the font name; the store returns the saved font.
        /// </summary>
        private Font SetFont(Font item)
        {
            this.ValidateDesignerRights(nameof(this.SetFont), item.Name);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.SetFont(this.UserName, item);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// A formatting pattern loaded from the archive is saved under designer rights, and the
        /// stored version is returned.
        /// </summary>
        public byte[] SaveFormattingPatternAx(byte[] data)
        {
            try
            {
                this.LogMessage("SaveFormattingPatternAx(byte[] data)", Message.SaveFormattingPattern, this.UserName);

                ArchiveX pax = new ArchiveX(data);

                SourceCode.Forms.Management.FormattingPattern item = new SourceCode.Forms.Management.FormattingPattern();
                item.Load(pax);

                item = this.SaveFormattingPattern(item);

                ArchiveX rax = ManagementServer.GetAx();
                item.Save(rax);

                this.LogMessage("SaveFormattingPatternAx(byte[] data)", Message.SaveFormattingPatternDone, this.UserName);

                return GetData(rax);
            }
            catch (SqlException sx)
            {
                this.LogError("SaveFormattingPatternAx(byte[] data)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SaveFormattingPatternAx(byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// The rights check uses the pattern's Name.
        /// </summary>
        public SourceCode.Forms.Management.FormattingPattern SaveFormattingPattern(SourceCode.Forms.Management.FormattingPattern item)
        {
            this.ValidateDesignerRights(nameof(this.SaveFormattingPattern), item.Name);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.SaveFormattingPattern(this.UserName, item);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        /// <summary>
        /// Stores the file metadata read from the archive; nothing is returned.
        /// </summary>
        public void SetFileAx(byte[] data)
        {
            try
            {
                this.LogMessage("SetFileAx(byte[] data)", Message.SetFile, this.UserName);

                ArchiveX pax = new ArchiveX(data);

                FileInfo item = new FileInfo();
                item.Load(pax);

                this.SetFile(item);
            }
            catch (SqlException sx)
            {
                this.LogError("SetFileAx(byte[] data)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SetFileAx(byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Designer rights are checked against the file name before the store call.
        /// </summary>
        private void SetFile(FileInfo item)
        {
            this.ValidateDesignerRights(nameof(this.SetFile), item.Name);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            _store.SetFile(this.UserName, item);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();
        }

        /// <summary>
        /// Writes one chunk of content at the given offset for the hash; isLastWrite is passed to
        /// the store unchanged.
        /// </summary>
        public void SetFileContents(string hash, byte[] data, long offset, bool isLastWrite)
        {
            try
            {
                this.LogMessage(" SetFileContents(string hash, byte[] data, long offset)", Message.SetFileContents, this.UserName);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.SetFileContents(this.UserName, hash, data, offset, isLastWrite);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();
            }
            catch (SqlException sx)
            {
                this.LogError(" SetFileContents(string hash, byte[] data, long offset)", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError(" SetFileContents(string hash, byte[] data, long offset)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Profile of the session user, including group and role containers.
        /// </summary>
        public byte[] GetUserProfileAx()
        {
            return this.GetUserProfileAx(null, true);
        }

        public byte[] GetUserProfileAx(string userName, bool includeContainers)
        {
            try
            {
                // A null or empty name means the session user; outside a session that is also
                // null.
                if (string.IsNullOrEmpty(userName))
                    userName = this.UserName;

                this.LogMessage("GetUserProfile", Message.GetUserProfile, userName);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                // Returns null, after logging not found, when the store has no profile for the
                // name.
                User user = _store.GetUserProfile(userName);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                // userIdentity is passed by reference to both lookups, so the identity is resolved
                // at most once for this profile.
                if (user != null)
                {
                    ICachedIdentity userIdentity = null;

                    // Get the user properties
                    IDictionary<string, object> properties = GetUserProperties(userName, ref userIdentity);

                    // Get the user containters
                    ICollection<ICachedIdentity> containers = includeContainers ? this.GetUserContainers(userName, ref userIdentity) : null;

                    // Add the properties
                    if (properties != null && properties.Count > 0)
                    {
                        foreach (KeyValuePair<string, object> property in properties)
                        {
                            // Skips empty keys and null values, and stores each value as its
                            // ToString text.
                            if (!string.IsNullOrEmpty(property.Key) && property.Value != null)
                            {
                                user.Properties.Add(property.Key, property.Value.ToString());
                            }
                        }
                    }

                    // Add the containers
                    if (containers != null && containers.Count > 0)
                    {
                        foreach (ICachedIdentity container in containers)
                        {
                            // Only groups and roles are copied, as fully qualified names; other
                            // container types are ignored.
                            if (container.Type == IdentityType.Group)
                            {
                                user.Groups.Add(container.FullyQualifiedName.FQN);
                            }
                            else if (container.Type == IdentityType.Role)
                            {
                                user.Roles.Add(container.FullyQualifiedName.FQN);
                            }
                        }
                    }

                    // Built with a plain ArchiveX, so this result has no version header.
                    ArchiveX ax = new ArchiveX();
                    user.Save(ax);
                    ax.Update();

                    this.LogMessage("GetUserProfile", Message.GetUserProfileDone, userName);

                    return GetData(ax);
                }
                else
                {
                    this.LogMessage("GetUserProfile", Message.GetUserProfileNotFound, userName);
                }

                return null;
            }
            catch (SqlException sx)
            {
                this.LogError("GetUserProfile", sx, Message.GetUserProfileSqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetUserProfile", x, Message.GetUserProfileError);
                throw;
            }
        }

        /// <summary>
        /// Layout: Int32 count, then each key string followed by its time converted to UTC.
        /// DateTime.ToUniversalTime treats Unspecified values as local time. There is no version
        /// header.
        /// </summary>
        public byte[] GetUserVersionsAx()
        {
            try
            {
                this.LogMessage("GetUserVersionsAx", Message.GetUserVersions);

                IDictionary<string, DateTime> StyleProfiles = this.GetUserVersions();

                ArchiveX ax = new ArchiveX();
                ax.AddInt32(StyleProfiles.Count);
                foreach (KeyValuePair<string, DateTime> pair in StyleProfiles)
                {
                    ax.AddString(pair.Key);
                    ax.AddDateTime(pair.Value.ToUniversalTime());
                }

                ax.Update();

                this.LogMessage("GetUserVersionsAx", Message.GetUserVersionsDone, StyleProfiles.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetUserVersionsAx", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetUserVersionsAx", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Reads all user versions from the store; no user name is passed.
        /// </summary>
        internal IDictionary<string, DateTime> GetUserVersions()
        {
            if (_store.IsIntegrated)
                this.RevertToSelf();

            IDictionary<string, DateTime> user = _store.GetUserVersions();

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return user;
        }

        /// <summary>
        /// Returns the stored string for the session user; type is passed to the store as an int.
        /// </summary>
        public string GetUserSetting(int type, Guid context, string name)
        {
            try
            {
                this.LogMessage("GetUserSetting(int type, Guid context, string name)", Message.GetUserSetting, this.UserName, name);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                string value = _store.GetUserSetting(this.UserName, type, context, name);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("GetUserSetting(int type, Guid context, string name)", Message.GetUserSettingDone, this.UserName, name);

                return value;
            }
            catch (SqlException sx)
            {
                this.LogError("GetUserSetting(int type, Guid context, string name)", sx, Message.GetUserSettingSqlError, this.UserName, name);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetUserSetting(int type, Guid context, string name)", x, Message.GetUserSettingError, this.UserName, name);
                throw;
            }
        }

        /// <summary>
        /// Layout: Int32 count, then for each context its Guid followed by the saved setting value.
        /// type is cast to SettingType. userName is declared before the try so the catch blocks can
        /// log it.
        /// </summary>
        public byte[] GetUserSettingsForContexts(int type, Guid[] contexts)
        {
            string userName = null;
            try
            {
                userName = this.GetSessionUserName();

                if (_store.IsIntegrated)
                    RevertToSelf();

                var dict = _store.GetUserSettingsForContexts(userName, (SettingType)type, contexts);

                if (_store.IsIntegrated)
                    ImpersonateSessionUser();

                ArchiveX ax = new ArchiveX();

                ax.AddInt32(dict.Count);
                foreach (var kvp in dict)
                {
                    ax.AddGuid(kvp.Key);
                    kvp.Value.Save(ax);
                }

                ax.Update();

                return ManagementServer.GetData(ax);
            }
            catch (SqlException sx)
            {
                this.LogError(
                    nameof(this.GetUserSettingsForContexts)
                    + "(int type, Guid context, string name)",
                    sx, Message.SqlError, userName);

                throw;
            }
            catch (Exception x)
            {
                this.LogError(
                    nameof(this.GetUserSettingsForContexts)
                    + "(int type, Guid context, string name)",
                    x, Message.Error, userName);

                throw;
            }
        }

        /// <summary>
        /// After the store saves the setting, peers get a user setting update. A failure of that
        /// notification is logged inside RemoteNotifyUserSettingUpdate and not thrown.
        /// </summary>
        public void SetUserSetting(int type, Guid context, string name, string value)
        {
            try
            {
                this.LogMessage("SetUserSetting(int type, Guid context, string name, string value)", Message.SetUserSetting, this.UserName, name, value);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.SetUserSetting(this.UserName, type, context, name, value);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                // Clear the remote cache to ensure the user is saved in all caches
                this.RemoteNotifyUserSettingUpdate(this.UserName);

                this.LogMessage("SetUserSetting(int type, Guid context, string name, string value)", Message.SetUserSettingDone, this.UserName, name, value);
            }
            catch (SqlException sx)
            {
                this.LogError("SetUserSetting(int type, Guid context, string name, string value)", sx, Message.SetUserSettingSqlError, name);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SetUserSetting(int type, Guid context, string name, string value)", x, Message.SetUserSettingError, name);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's current UTC time and touches no state.
        /// </summary>
        public DateTime Ping()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// The requested name must be non-null and non-empty; that check runs before the try, so a
        /// violation is not logged. The store returns the name to use.
        /// </summary>
        public string GetUniqueName(string cultureName, ContextType contextType, string requestedName)
        {
            ThrowHelper.CheckNullOrEmpty(nameof(requestedName), requestedName);

            try
            {
                this.LogMessage("GetUniqueName(ContextType contextType, string requestedName)", Message.GetUniqueName, this.UserName, requestedName, contextType.ToString());

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                string name = _store.GetUniqueName(this.UserName, contextType, requestedName);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("GetUniqueName(ContextType contextType, string requestedName)", Message.GetUniqueNameDone, this.UserName, name, contextType.ToString());

                return name;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetUniqueName(ContextType contextType, string requestedName)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetUniqueName(ContextType contextType, string requestedName)", x, Message.Error, requestedName);
                throw;
            }
        }

        /// <summary>
        /// A null url throws before anything is logged. After the store saves the peer,
        /// ClearPeerCache makes the next EnsurePeerCache reload the list.
        /// </summary>
        public void SetPeer(string url)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url), Resources.Error.ArgumentNull);

            try
            {
                this.LogMessage("SetPeer(string url)", Message.SetPeer, this.UserName, url);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.SetPeer(this.UserName, url);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                // Clear the peer cache to ensure it's reloaded,
                this.ClearPeerCache();

                this.LogMessage("SetPeer(string url)", Message.SetPeerDone, this.UserName, url);
            }
            catch (SqlException sx)
            {
                this.LogError("SetPeer(string url)", sx, Message.SetPeerSqlError, this.UserName, url);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SetPeer(string url)", x, Message.SetPeerError, this.UserName, url);
                throw;
            }
        }

        /// <summary>
        /// Reloads the peer list if it is stale, then writes an Int32 count followed by each URL. A
        /// missing or empty list is written as count 0. There is no version header.
        /// </summary>
        public byte[] GetPeersAx()
        {
            try
            {
                this.LogMessage("GetPeersAx()", Message.GetPeers, this.UserName);

                this.EnsurePeerCache();

                List<string> peers;
                if (_peerCache != null && _peerCache.Count > 0)
                {
                    peers = _peerCache;
                }
                else
                {
                    peers = new List<string>();
                }

                ArchiveX pax = new ArchiveX();
                pax.AddInt32(peers.Count);
                foreach (string peer in peers)
                {
                    pax.AddString(peer);
                }
                pax.Update();

                this.LogMessage("GetPeersAx()", Message.GetPeersDone, this.UserName, peers.Count);

                return GetData(pax);
            }
            catch (SqlException sx)
            {
                this.LogError("GetPeersAx()", sx, Message.SqlError);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetPeersAx()", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Called from EnsurePeerCache, which also reverts first. The inner ImpersonateSessionUser
        /// restores impersonation before the outer one repeats it.
        /// </summary>
        private List<string> GetPeers()
        {
            try
            {
                if (_store.IsIntegrated)
                    this.RevertToSelf();

                List<string> peers = _store.GetPeers(this.UserName);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                return peers;
            }
            catch (SqlException sx)
            {
                this.LogError("GetPeers()", sx, Message.GetPeerSqlError, this.UserName);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetPeers()", x, Message.GetPeerError, this.UserName);
                throw;
            }
        }

        /// <summary>
        /// A null url throws before logging. After the store removes the peer, the cache is cleared
        /// so the next use reloads it. HandleFailedRemoteNotification also calls this method.
        /// </summary>
        public void DeletePeer(string url)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url), Resources.Error.ArgumentNull);

            try
            {
                this.LogMessage("DeletePeer(string url)", Message.DeletePeer, this.UserName, url);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.DeletePeer(this.UserName, url);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                // Clear the peer cache to ensure it's reloaded,
                this.ClearPeerCache();

                this.LogMessage("DeletePeer(string url)", Message.DeletePeerDone, this.UserName, url);
            }
            catch (SqlException sx)
            {
                this.LogError("DeletePeer(string url)", sx, Message.DeletePeerSqlError, this.UserName, url);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeletePeer(string url)", x, Message.DeletePeerError, this.UserName, url);
                throw;
            }
        }

        /// <summary>
        /// Double-checked reload: the age is tested before and after taking the lock, so only one
        /// thread reloads. Example: with CacheTimeout 300 and the last load at 10:00:00, a call at
        /// 10:04:59 (299 seconds) keeps the cache and one at 10:05:00 reloads. The first call
        /// always reloads because the timestamp starts at DateTime.MinValue.
        /// </summary>
        private void EnsurePeerCache()
        {
            if ((DateTime.Now - _peerCacheTimestamp).TotalSeconds >= Configuration.Settings.CacheTimeout)
            {
                lock (_syncPeerCache)
                {
                    // Repeated inside the lock because another thread may have finished a reload
                    // while this one waited.
                    if ((DateTime.Now - _peerCacheTimestamp).TotalSeconds >= Configuration.Settings.CacheTimeout)
                    {
                        if (_store.IsIntegrated)
                            this.RevertToSelf();

                        _peerCache = this.GetPeers();
                        _peerCacheTimestamp = DateTime.Now;

                        if (_store.IsIntegrated)
                            this.ImpersonateSessionUser();
                    }
                }
            }
        }

        /// <summary>
        /// Empties the current list in place and resets the timestamp, so the next EnsurePeerCache
        /// reloads from the store.
        /// </summary>
        private void ClearPeerCache()
        {
            if (_peerCache != null)
            {
                _peerCache.Clear();
            }
            _peerCacheTimestamp = DateTime.MinValue;
        }

        /// <summary>
        /// Object rights are checked before anything is logged or changed: every context must grant
        /// ModifyObject to the session user. Designer rights are checked next, then the store
        /// checks the contexts in, and peers get a user version update.
        /// </summary>
        public void CheckInContextsAx(byte[] contextData, string clientStack)
        {
            try
            {
                ContextCollection contexts = new ContextCollection();
                contexts.Load(new ArchiveX(contextData));

                // Check user rights on objects
                this.CheckUserObjectRights(contexts, GeneralRights.ModifyObject);

                this.LogMessage("CheckInContextsAx(byte[] contextData, string clientStack)", Message.CheckInContexts, contexts.Count, this.UserName);

                this.ValidateDesignerRights("CheckInContexts", "ContextData");

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.CheckInContexts(this.UserName, contexts, clientStack);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.RemoteNotifyUserVersionUpdate(this.UserName);

                this.LogMessage("CheckInContextsAx(byte[] contextData, string clientStack)", Message.CheckInContextsDone, contexts.Count, this.UserName);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("CheckInContextsAx(byte[] contextData, string clientStack)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckInContextsAx(byte[] contextData, string clientStack)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Validation only: the store checks the contexts for the session user, with no rights
        /// checks and no peer notification.
        /// </summary>
        public void ValidateCheckedInContextsAx(byte[] contextData)
        {
            try
            {
                this.LogMessage("ValidateCheckedInContextsAx(byte[] contextData)", Message.ValidateCheckedInContexts, this.UserName);

                ArchiveX ax = new ArchiveX(contextData);

                ContextCollection contexts = new ContextCollection();
                contexts.Load(ax);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.ValidateCheckedInContexts(this.UserName, contexts);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("ValidateCheckedInContextsAx(byte[] contextData)", Message.ValidateCheckedInContextsDone, this.UserName, contexts.Count);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("ValidateCheckedInContextsAx(byte[] contextData)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("ValidateCheckedInContextsAx(byte[] contextData)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same order as check-in. The designer rights failure names the contexts, joined with
        /// commas.
        /// </summary>
        public void CheckOutContextsAx(byte[] contextData, string clientStack)
        {
            try
            {
                ContextCollection contexts = new ContextCollection();
                contexts.Load(new ArchiveX(contextData));

                // Check user rights on objects
                this.CheckUserObjectRights(contexts, GeneralRights.ModifyObject);

                this.LogMessage("CheckOutContextsAx(byte[] contextData, string clientStack)", Message.CheckOutContexts, contexts.Count, this.UserName);

                this.ValidateDesignerRights("CheckOutContexts", string.Join(", ", contexts.Select(x => x.Name)));

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.CheckOutContexts(this.UserName, contexts, clientStack);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.RemoteNotifyUserVersionUpdate(this.UserName);

                this.LogMessage("CheckOutContextsAx(byte[] contextData, string clientStack)", Message.CheckOutContextsDone, contexts.Count, this.UserName);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("CheckOutContextsAx(byte[] contextData, string clientStack)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("CheckOutContextsAx(byte[] contextData, string clientStack)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// The arguments are checked before the try, so a null or empty definition throws without
        /// error logging. Inside, the static control type and theme caches are made current,
        /// designer rights and per-object ModifyObject rights are checked, and the store deploy and
        /// category updates run in one transaction. The returned archive holds the deployed
        /// contexts, and peers are notified afterwards.
        /// </summary>
        public byte[] DeployContexts(string definition, string categoryPath, bool checkIn, string clientStack, bool skipValidation = false)
        {
            this.LogMessage("DeployContexts(string definition, string categoryPath, bool checkIn, string clientStack, bool skipValidation)", Message.DeployContexts, this.UserName);

            if (definition == null)
                throw new ArgumentNullException(nameof(definition), Resources.Error.ArgumentNull);
            if (definition.Equals(String.Empty))
                throw new ArgumentException(Resources.Error.ArgumentEmpty, nameof(definition));

            try
            {
                // Both static caches are made current before the definition is parsed, so expired
                // caches are reloaded here rather than during the transaction.
                this.EnsureControlTypeCache();
                this.EnsureThemeCache();

                this.ValidateDesignerRights("DeployContexts", "DeployContexts");

                Definitions definitions = new Definitions();
                definitions.FromXml(definition);

                // DeploymentData is derived from the parsed definitions, while the store also
                // receives the raw definition text.
                DeploymentData deploymentData = DeploymentData.Load(definitions);

                ContextCollection contexts = new ContextCollection();
                // Category names use DisplayName when it is set, and Name otherwise. The
                // dictionary indexer overwrites, so an id that appears twice keeps the last name
                // while the context list holds both entries.
                Dictionary<Guid, string> catDataInfos = new Dictionary<Guid, string>();
                foreach (Form form in definitions.Forms)
                {
                    contexts.Add(new Context(ContextType.Form, form.Guid, form.Name));
                    catDataInfos[form.Guid] = !string.IsNullOrEmpty(form.DisplayName) ? form.DisplayName : form.Name;
                }

                foreach (View view in definitions.Views)
                {
                    contexts.Add(new Context(ContextType.View, view.Guid, view.Name));
                    catDataInfos[view.Guid] = !string.IsNullOrEmpty(view.DisplayName) ? view.DisplayName : view.Name;
                }

                foreach (StyleProfile item in definitions.StyleProfiles)
                {
                    contexts.Add(new Context(ContextType.StyleProfile, item.Guid, item.Name));
                    catDataInfos[item.Guid] = !string.IsNullOrEmpty(item.DisplayName) ? item.DisplayName : item.Name;
                }

                // The rights check covers every form, view and style profile in the definition
                // before any database write.
                this.CheckUserObjectRights(contexts, GeneralRights.ModifyObject);

                using (var dac = _store.GetDac())
                {
                    dac.ExecuteInTransaction(SourceCode.Data.AmbientTransactionOption.Required, (transaction) =>
                    {
                        // Read inside the transaction and passed to the store as its last
                        // argument.
                        var logDefinition = Configuration.Settings.Deployment.DefinitionLoggingEnabled;

                        if (_store.IsIntegrated)
                            this.RevertToSelf();

                        _store.Deploy(this.UserName, definition, deploymentData, checkIn, clientStack, skipValidation, logDefinition);

                        if (_store.IsIntegrated)
                            this.ImpersonateSessionUser();

                        if (Configuration.Settings.Categories.Enabled)
                        {
                            // Handle category association and set
                            foreach (var context in contexts)
                            {
                                // Starts as the view type, so a context type not listed below is
                                // categorized as a view.
                                string type = CATEGORY_TYPE_VIEW;
                                switch (context.ContextType)
                                {
                                    case ContextType.Form:
                                        type = CATEGORY_TYPE_FORM;
                                        break;
                                    case ContextType.View:
                                        type = CATEGORY_TYPE_VIEW;
                                        break;
                                    case ContextType.StyleProfile:
                                        type = CATEGORY_TYPE_STYLEPROFILE;
                                        break;
                                }

                                // The display name collected earlier is looked up by the context's
                                // Guid, and the same categoryPath is used for every item.
                                this.SetCategoryObject(type, context.Guid.ToString(), catDataInfos[context.Guid], categoryPath);
                            }
                        }

                        transaction.Commit();
                    });
                }

                ArchiveX ax = ManagementServer.GetAx();
                contexts.Save(ax);

                this.LogMessage("DeployContexts(string definition, string categoryPath, bool checkIn, string clientStack, bool skipValidation)", Message.DeployContextsDone, this.UserName, definitions.Views.Count, definitions.Forms.Count);

                // Runs only after the transaction has committed and the result has been built.
                this.RemoteNotifyUserVersionUpdate(this.UserName);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                // The definition text is included in the SQL error log entry.
                this.HandleSqlException("DeployContexts(string definition, string categoryPath, bool checkIn, string clientStack, bool skipValidation)", sx, definition);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("DeployContexts(string definition, string categoryPath, bool checkIn, string clientStack, bool skipValidation)", definition, x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Defaults: apply global rules and keep partial extended rules, without merging system
        /// events.
        /// </summary>
        public string GetFormDefinition(string culture, Guid guid, int version)
        {
            return this.GetFormDefinition(culture, guid, version, true, true, false);
        }

        /// <summary>
        /// Keeps partial extended rules, unlike the name overload with the same parameters.
        /// </summary>
        public string GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules)
        {
            return this.GetFormDefinition(culture, guid, version, applyGlobalRules, true, false);
        }

        /// <summary>
        /// Forwards the request to the client server type under this session's cookie. The result
        /// is cast with as, so a non-string answer becomes null.
        /// </summary>
        public string GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            try
            {
                this.LogMessage("GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetFormDefinition, this.UserName, culture, guid, version);

                string definition = _serverMarshalling.SessionMarshal(CLIENT_SERVER_TYPE, nameof(this.GetFormDefinition), new object[] { culture, guid, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents }, this._sessionCookie) as string;

                this.LogMessage("GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetFormDefinitionDone, this.UserName, culture, guid, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same defaults as the Guid overload with three parameters.
        /// </summary>
        public string GetFormDefinition(string culture, string name, int version)
        {
            return this.GetFormDefinition(culture, name, version, true, true, false);
        }

        /// <summary>
        /// Passes false for keepPartialExtendedRules, whereas the Guid overload with this signature
        /// passes true.
        /// </summary>
        public string GetFormDefinition(string culture, string name, int version, bool applyGlobalRules)
        {
            return this.GetFormDefinition(culture, name, version, applyGlobalRules, false, false);
        }

        /// <summary>
        /// Forwards to the client server with the name in place of the Guid; the same as-cast null
        /// rule applies.
        /// </summary>
        public string GetFormDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            try
            {
                this.LogMessage("GetFormDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetFormDefinition, this.UserName, culture, name, version);

                string definition = _serverMarshalling.SessionMarshal(CLIENT_SERVER_TYPE, nameof(this.GetFormDefinition), new object[] { culture, name, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents }, this._sessionCookie) as string;

                this.LogMessage("GetFormDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetFormDefinitionDone, this.UserName, culture, name, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetFormDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetFormDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Read from the store, not from the client server, unlike the form, view and style profile
        /// definitions.
        /// </summary>
        public string GetStateDefinition(string culture, Guid guid, int version)
        {
            try
            {
                this.LogMessage("GetStateDefinition(string culture, Guid guid, int version)", Message.GetStateDefinition, this.UserName, culture, guid, version);

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                string definition = _store.GetStateDefinition(this.UserName, culture, guid, version);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.LogMessage("GetStateDefinition(string culture, Guid guid, int version)", Message.GetStateDefinitionDone, this.UserName, culture, guid, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetStateDefinition(string culture, Guid guid, int version)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetStateDefinition(string culture, Guid guid, int version)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Forwarded to the client server with only culture, Guid and version; there are no rule
        /// options.
        /// </summary>
        public string GetStyleProfileDefinition(string culture, Guid guid, int version)
        {
            try
            {
                this.LogMessage("GetStyleProfileDefinition(string culture, Guid guid, int version)", Message.GetStyleProfileDefinition, this.UserName, culture, guid, version);

                string definition = _serverMarshalling.SessionMarshal(CLIENT_SERVER_TYPE, nameof(this.GetStyleProfileDefinition), new object[] { culture, guid, version }, this._sessionCookie) as string;

                this.LogMessage("GetStyleProfileDefinition(string culture, Guid guid, int version)", Message.GetStyleProfileDefinitionDone, this.UserName, culture, guid, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetStyleProfileDefinition(string culture, Guid guid, int version)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetStyleProfileDefinition(string culture, Guid guid, int version)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Name overload, also forwarded to the client server.
        /// </summary>
        public string GetStyleProfileDefinition(string culture, string name, int version)
        {
            try
            {
                this.LogMessage("GetStyleProfileDefinition(string culture, string name, int version)", Message.GetStyleProfileDefinition, this.UserName, culture, name, version);

                string definition = _serverMarshalling.SessionMarshal(CLIENT_SERVER_TYPE, nameof(this.GetStyleProfileDefinition), new object[] { culture, name, version }, this._sessionCookie) as string;

                this.LogMessage("GetStyleProfileDefinition(string culture, string name, int version)", Message.GetStyleProfileDefinitionDone, this.UserName, culture, name, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetStyleProfileDefinition(string culture, string name, int version)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetStyleProfileDefinition(string culture, string name, int version)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Defaults: apply global rules, keep partial extended rules, do not merge system events.
        /// </summary>
        public string GetViewDefinition(string culture, Guid guid, int version)
        {
            return this.GetViewDefinition(culture, guid, version, true, true, false);
        }

        /// <summary>
        /// Keeps partial extended rules, unlike the name overload with this signature.
        /// </summary>
        public string GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules)
        {
            return this.GetViewDefinition(culture, guid, version, applyGlobalRules, true, false);
        }

        /// <summary>
        /// Forwards to the client server under this session's cookie; a non-string result becomes
        /// null.
        /// </summary>
        public string GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            try
            {
                this.LogMessage("GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewDefinition, this.UserName, culture, guid, version);

                string definition = _serverMarshalling.SessionMarshal(CLIENT_SERVER_TYPE, nameof(this.GetViewDefinition), new object[] { culture, guid, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents }, this._sessionCookie) as string;

                this.LogMessage("GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewDefinitionDone, this.UserName, culture, guid, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same defaults as the Guid overload with three parameters.
        /// </summary>
        public string GetViewDefinition(string culture, string name, int version)
        {
            return this.GetViewDefinition(culture, name, version, true, true, false);
        }

        /// <summary>
        /// Passes false for keepPartialExtendedRules, whereas the Guid overload passes true.
        /// </summary>
        public string GetViewDefinition(string culture, string name, int version, bool applyGlobalRules)
        {
            return this.GetViewDefinition(culture, name, version, applyGlobalRules, false, false);
        }

        /// <summary>
        /// Name-based forward to the client server with all three rule options.
        /// </summary>
        public string GetViewDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            try
            {
                this.LogMessage("GetViewDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewDefinition, this.UserName, culture, name, version);

                string definition = _serverMarshalling.SessionMarshal(CLIENT_SERVER_TYPE, nameof(this.GetViewDefinition), new object[] { culture, name, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents }, this._sessionCookie) as string;

                this.LogMessage("GetViewDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewDefinitionDone, this.UserName, culture, name, version);

                return definition;
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("GetViewDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("GetViewDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Checks happen before the store is touched, in this order: every id must exist, none may
        /// be checked in, and all must be checked out by the session user, compared
        /// case-insensitively. Only then are designer rights checked and the checkouts undone.
        /// Forms that are not checked out are reported ahead of forms held by another user.
        /// </summary>
        public void UndoFormsCheckOut(Guid[] guids, string clientStack)
        {
            try
            {
                this.LogMessage("UndoFormsCheckOut(Guid[] guids, string clientStack)", Message.UndoFormsCheckOut, this.UserName, guids.Length);

                // Loads with a null culture and with states. The count comparison catches missing
                // ids. For example, ids [A, A] with A present give one result against two ids and
                // throw FormsNotFoundException with an empty list.
                FormInfoCollection existingCollection = this.GetForms(null, guids);
                if (existingCollection.Count != guids.Length)
                {
                    var notfoundForms = new List<Guid>();
                    foreach (Guid guid in guids)
                    {
                        if (!existingCollection.Contains(guid))
                        {
                            notfoundForms.Add(guid);
                        }
                    }

                    this.LogMessage("UndoFormsCheckOut(Guid[] guids, string clientStack)", Message.FormsNotFound, this.UserName, guids.Length);
                    throw new FormsNotFoundException(notfoundForms.ToArray());
                }

                // Both exceptions collect every offending form before either is thrown, so the
                // caller sees the full list for one kind of problem.
                FormsNotCheckedOutException notCheckedOutExceptions = new FormsNotCheckedOutException();
                FormsCheckedOutByOtherUserException checkedOutByOtherUserExceptions = new FormsCheckedOutByOtherUserException();

                foreach (FormInfo item in existingCollection)
                {
                    if (!item.IsCheckedOut)
                    {
                        this.LogMessage("UndoFormsCheckOut(Guid[] guids, string clientStack)", Message.FormNotCheckedOut, this.UserName, item.Name);
                        notCheckedOutExceptions.Forms.Add(new FormsNotCheckedOutException.FormInfo(item.Guid, item.Name));
                    }
                    else if (!item.CheckedOutBy.Equals(this.UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.LogMessage("UndoFormsCheckOut(Guid[] guids, string clientStack)", Message.FormCheckedOutByOtherUser, this.UserName, item.Name, item.CheckedOutBy);
                        checkedOutByOtherUserExceptions.Forms.Add(new FormsCheckedOutByOtherUserException.FormInfo(item.Guid, item.Name, item.CheckedOutBy));
                    }
                }

                // Only one exception is thrown, so when both kinds of problem exist, forms held by
                // another user are not reported.
                if (notCheckedOutExceptions.Forms.Count > 0)
                {
                    throw notCheckedOutExceptions;
                }
                else if (checkedOutByOtherUserExceptions.Forms.Count > 0)
                {
                    throw checkedOutByOtherUserExceptions;
                }

                // The rights check comes after the state checks, so a user without rights still
                // learns which forms are not found or not checked out.
                this.ValidateDesignerRights(nameof(this.UndoFormsCheckOut), "Forms");

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.UndoFormsCheckOut(this.UserName, guids, clientStack);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.RemoteNotifyUserVersionUpdate(this.UserName);

                this.LogMessage("UndoFormsCheckOut(Guid[] guids, string clientStack)", Message.UndoFormsCheckOutDone, this.UserName, guids.Length);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("UndoFormsCheckOut(Guid[] guids, string clientStack)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("UndoFormsCheckOut(Guid[] guids, string clientStack)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same sequence as UndoFormsCheckOut for views: existence, checkout state and owner,
        /// designer rights, store call, peer notification.
        /// </summary>
        public void UndoViewsCheckOut(Guid[] guids, string clientStack)
        {
            try
            {
                this.LogMessage("UndoViewsCheckOut(Guid[] guids, string clientStack)", Message.UndoViewsCheckOut, this.UserName, guids.Length);

                ViewInfoCollection existingCollection = this.GetViews(null, guids);
                if (existingCollection.Count != guids.Length)
                {
                    var notfoundViews = new List<Guid>();
                    foreach (Guid guid in guids)
                    {
                        if (!existingCollection.Contains(guid))
                        {
                            notfoundViews.Add(guid);
                        }
                    }

                    this.LogMessage("UndoViewsCheckOut(Guid[] guids, string clientStack)", Message.ViewsNotFound, this.UserName, guids.Length);
                    throw new ViewsNotFoundException(notfoundViews.ToArray());
                }

                ViewsNotCheckedOutException notCheckedOutExceptions = new ViewsNotCheckedOutException();
                ViewsCheckedOutByOtherUserException checkedOutByOtherUserExceptions = new ViewsCheckedOutByOtherUserException();

                foreach (ViewInfo item in existingCollection)
                {
                    if (!item.IsCheckedOut)
                    {
                        this.LogMessage("UndoViewsCheckOut(Guid[] guids, string clientStack)", Message.ViewNotCheckedOut, this.UserName, item.Name);
                        notCheckedOutExceptions.Views.Add(new ViewsNotCheckedOutException.ViewInfo(item.Guid, item.Name));
                    }
                    else if (!item.CheckedOutBy.Equals(this.UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.LogMessage("UndoViewsCheckOut(Guid[] guids, string clientStack)", Message.ViewCheckedOutByOtherUser, this.UserName, item.Name, item.CheckedOutBy);
                        checkedOutByOtherUserExceptions.Views.Add(new ViewsCheckedOutByOtherUserException.ViewInfo(item.Guid, item.Name, item.CheckedOutBy));
                    }
                }

                if (notCheckedOutExceptions.Views.Count > 0)
                {
                    throw notCheckedOutExceptions;
                }
                else if (checkedOutByOtherUserExceptions.Views.Count > 0)
                {
                    throw checkedOutByOtherUserExceptions;
                }

                this.ValidateDesignerRights(nameof(this.UndoViewsCheckOut), "Views");

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.UndoViewsCheckOut(this.UserName, guids, clientStack);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.RemoteNotifyUserVersionUpdate(this.UserName);

                this.LogMessage("UndoViewsCheckOut(Guid[] guids, string clientStack)", Message.UndoViewsCheckOutDone, this.UserName, guids.Length);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("UndoViewsCheckOut(Guid[] guids, string clientStack)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("UndoViewsCheckOut(Guid[] guids, string clientStack)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Same sequence as UndoFormsCheckOut for style profiles.
        /// </summary>
        public void UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)
        {
            try
            {
                this.LogMessage("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", Message.UndoStyleProfilesCheckOut, this.UserName, guids.Length);

                StyleProfileInfoCollection existingCollection = this.GetStyleProfiles(null, guids);
                if (existingCollection.Count != guids.Length)
                {
                    var notfoundStyleProfiles = new List<Guid>();
                    foreach (Guid guid in guids)
                    {
                        if (!existingCollection.Contains(guid))
                        {
                            notfoundStyleProfiles.Add(guid);
                        }
                    }

                    this.LogMessage("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", Message.StyleProfilesNotFound, this.UserName, guids.Length);
                    throw new StyleProfilesNotFoundException(notfoundStyleProfiles.ToArray());
                }

                StyleProfilesNotCheckedOutException notCheckedOutExceptions = new StyleProfilesNotCheckedOutException();
                StyleProfilesCheckedOutByOtherUserException checkedOutByOtherUserExceptions = new StyleProfilesCheckedOutByOtherUserException();

                foreach (StyleProfileInfo item in existingCollection)
                {
                    if (!item.IsCheckedOut)
                    {
                        this.LogMessage("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", Message.StyleProfileNotCheckedOut, this.UserName, item.Name);
                        notCheckedOutExceptions.StyleProfiles.Add(new StyleProfilesNotCheckedOutException.StyleProfileInfo(item.Guid, item.Name));
                    }
                    else if (!item.CheckedOutBy.Equals(this.UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.LogMessage("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", Message.StyleProfileCheckedOutByOtherUser, this.UserName, item.Name, item.CheckedOutBy);
                        checkedOutByOtherUserExceptions.StyleProfiles.Add(new StyleProfilesCheckedOutByOtherUserException.StyleProfileInfo(item.Guid, item.Name, item.CheckedOutBy));
                    }
                }

                if (notCheckedOutExceptions.StyleProfiles.Count > 0)
                {
                    throw notCheckedOutExceptions;
                }
                else if (checkedOutByOtherUserExceptions.StyleProfiles.Count > 0)
                {
                    throw checkedOutByOtherUserExceptions;
                }

                this.ValidateDesignerRights(nameof(this.UndoStyleProfilesCheckOut), "StyleProfiles");

                if (_store.IsIntegrated)
                    this.RevertToSelf();

                _store.UndoStyleProfilesCheckOut(this.UserName, guids, clientStack);

                if (_store.IsIntegrated)
                    this.ImpersonateSessionUser();

                this.RemoteNotifyUserVersionUpdate(this.UserName);

                this.LogMessage("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", Message.UndoStyleProfilesCheckOutDone, this.UserName, guids.Length);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("UndoStyleProfilesCheckOut(Guid[] guids, string clientStack)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Asks the authorization server for the session user's rights on every context id in one
        /// call, then tests each context. Ids absent from the answer pass. On the first context
        /// that lacks a required right, UnauthorizedActionException is thrown with the user's
        /// identity id, name, the rights, the object's display name and its type.
        /// </summary>
        private void CheckUserObjectRights(ContextCollection contexts, GeneralRights rights)
        {
            List<Guid> guids = new List<Guid>();
            foreach (Context context in contexts)
            {
                guids.Add(context.Guid);
            }

            // The answer is cast directly to a Dictionary of Guid to long; its values are rights
            // bit masks.
            Dictionary<Guid, long> objectRightsdictionary = (Dictionary<Guid, long>)_serverMarshalling.SessionMarshal(AUTHORIZATION_SERVER_TYPE, "GetObjectsRights", new object[] { this.UserName, IdentityType.User, Guid.Empty, Guid.Empty, guids }, this._sessionCookie);
            foreach (Context context in contexts)
            {
                // A present id must hold every bit of the requested rights. Stored 6 with
                // requested 2 passes, because 6 & 2 == 2, while requested 8 fails, because 6 & 8
                // == 0.
                if (objectRightsdictionary.ContainsKey(context.Guid) && ((objectRightsdictionary[context.Guid] & (long)rights) != (long)rights))
                {
                    string displayName = string.Empty;

                    // The identity and display name are looked up only on failure, to build the
                    // exception.
                    ICachedIdentity userIdentity = _identityService.GetIdentityFromName(new FQName(this.UserName), IdentityType.User, null);

                    // The display name is found with the invariant culture's name, through the
                    // same store helpers the Get methods use.
                    if (string.Equals(context.ContextType.ToString(), CATEGORY_TYPE_VIEW, StringComparison.OrdinalIgnoreCase))
                    {
                        displayName = GetView(CultureInfo.InvariantCulture.ToString(), context.Guid).DisplayName;
                    }

                    if (string.Equals(context.ContextType.ToString(), CATEGORY_TYPE_FORM, StringComparison.OrdinalIgnoreCase))
                    {
                        displayName = GetForm(CultureInfo.InvariantCulture.ToString(), context.Guid).DisplayName;
                    }

                    if (string.Equals(context.ContextType.ToString(), CATEGORY_TYPE_STYLEPROFILE, StringComparison.OrdinalIgnoreCase))
                    {
                        displayName = GetStyleProfile(CultureInfo.InvariantCulture.ToString(), context.Guid).DisplayName;
                    }

                    throw new UnauthorizedActionException(userIdentity.ID, this.UserName, rights, displayName, context.ContextType.ToString());
                }
            }
        }

        /// <summary>
        /// Does nothing when categories are disabled; otherwise it requires the category server to
        /// be hosted.
        /// </summary>
        private void CheckForCategoryServer()
        {
            if (!Configuration.Settings.Categories.Enabled)
                return;

            if (!_serverMarshalling.IsServerHosted(CATEGORY_SERVER_TYPE))
            {
                throw new InvalidOperationException(Resources.Error.CategoryServerNotHosted);
            }
        }

        /// <summary>
        /// Runs only when categories are enabled, and throws if the category server is not hosted.
        /// It reverts to self whatever the Store mode, and the finally block always
        /// re-impersonates. For a non-null path it sends the Guid text, type, name, path and false
        /// to the create method.
        /// </summary>
        private void SetCategoryObject(string type, string data, string name, string path)
        {
            if (!Configuration.Settings.Categories.Enabled)
                return;

            this.CheckForCategoryServer();

            this.RevertToSelf();

            try
            {
                object[] arguments = new object[] { data, type };
                // Only the non-null path branch reaches the category server.
                if (path != null)
                {
                    // null path means retain current category.
                    arguments = new object[] { data, type, name, path, false };
                    this._serverMarshalling.SessionMarshal(CATEGORY_SERVER_TYPE, CATEGORY_SERVER_CREATEMETHOD, arguments, this._sessionCookie);
                }
            }
            catch (Exception x)
            {
                this.LogError("SetCategoryObject", x, Message.SetCategoryObjectError, type, data, name, path);
                throw;
            }
            finally
            {
                this.ImpersonateSessionUser();
            }
        }

        /// <summary>
        /// Sends 0, the Guid text and the type to the delete method outside impersonation, and
        /// re-impersonates in finally. Errors are logged and rethrown, which aborts the enclosing
        /// DeleteContexts transaction.
        /// </summary>
        private void DeleteCategoryObject(string data, string type)
        {
            if (!Configuration.Settings.Categories.Enabled)
                return;

            this.CheckForCategoryServer();
            this.RevertToSelf();
            try
            {
                object[] arguments = new object[] { 0, data, type };
                this._serverMarshalling.SessionMarshal(CATEGORY_SERVER_TYPE, CATEGORY_SERVER_DELETEMETHOD, arguments, this._sessionCookie);
            }
            catch (Exception x)
            {
                this.LogError("DeleteCategoryObject", x, Message.DeleteCategoryObjectError, data);
                throw;
            }
            finally
            {
                this.ImpersonateSessionUser();
            }
        }

        /// <summary>
        /// A validation pattern loaded from the archive is saved under designer rights. SQL errors
        /// go through HandleSqlException, so a VALIDATIONPATTERNEXISTS error text becomes
        /// ValidationPatternExistsException.
        /// </summary>
        public byte[] SetValidationPatternAx(byte[] data)
        {
            try
            {
                this.LogMessage("SaveValidationPatternAx(byte[] data)", Message.SaveValidationPattern, this.UserName);

                ArchiveX pax = new ArchiveX(data);

                SourceCode.Forms.Management.ValidationPattern item = new SourceCode.Forms.Management.ValidationPattern();
                item.Load(pax);

                item = this.SetValidationPattern(item);

                ArchiveX rax = ManagementServer.GetAx();
                item.Save(rax);

                pax.Update();

                return GetData(rax);
            }
            catch (SqlException sx)
            {
                this.HandleSqlException("SaveValidationPatternAx(byte[] data)", sx);
                throw;
            }
            catch (Exception x)
            {
                this.LogError("SaveValidationPatternAx(byte[] data)", x, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// The rights check uses the pattern's Name.
        /// </summary>
        private SourceCode.Forms.Management.ValidationPattern SetValidationPattern(SourceCode.Forms.Management.ValidationPattern item)
        {
            this.ValidateDesignerRights(nameof(this.SetValidationPattern), item.Name);

            if (_store.IsIntegrated)
                this.RevertToSelf();

            item = _store.SetValidationPattern(this.UserName, item);

            if (_store.IsIntegrated)
                this.ImpersonateSessionUser();

            return item;
        }

        #endregion

        #region Support Methods
        /// <summary>
        /// Every versioned result starts with VERSION as a signed byte, ahead of anything the
        /// caller adds.
        /// </summary>
        internal static ArchiveX GetAx()
        {
            ArchiveX ax = new ArchiveX();
            ax.AddVersion((sbyte)ManagementServer.VERSION);
            return ax;
        }

        /// <summary>
        /// Copies only the written part of the archive buffer. Example: an archive whose Position
        /// is 37 yields a 37-byte array taken from offset 0, whatever the buffer's capacity.
        /// </summary>
        internal static byte[] GetData(ArchiveX ax)
        {
            byte[] data = new byte[ax.Position];
            Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Position);
            return data;
        }

        /// <summary>
        /// Null outside a session, so store calls and log messages then receive null.
        /// </summary>
        private string UserName
        {
            get
            {
                return this.GetSessionUserName();
            }
        }

        /// <summary>
        /// Resolves the session's primary credentials once per session and caches their fully
        /// qualified name. Failures are logged and rethrown.
        /// </summary>
        private string GetSessionUserName()
        {
            try
            {
                // Check if running in a session
                if (this._runningInSession)
                {
                    if (this._sessionUser == null)
                    {
                        // The security manager resolves the credentials from this instance's
                        // session cookie, so RegisterSession must have run.
                        this._sessionUser = _securityManager.GetSessionPrimaryCredentials(this._sessionCookie).FullyQualifiedName.FQN;
                    }
                    return this._sessionUser;
                }

                return null;
            }
            catch (Exception x)
            {
                this.LogError("GetSessionUserName", x, Message.GetSessionUserNameError);
                throw;
            }
        }

        /// <summary>
        /// Built once per session: the fully qualified names of the user's recursive containers in
        /// a case-insensitive set. A fixed administrators marker is added when the workflow
        /// management server reports the user as an administrator. The rights checks match
        /// configured container names against this set.
        /// </summary>
        private HashSet<string> GetSessionUserContainers()
        {
            if (this._sessionUserContainers == null)
            {
                ICachedIdentity userIdentity = null;
                ICollection<ICachedIdentity> userContainers = this.GetUserContainers(this.UserName, ref userIdentity);
                var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach(ICachedIdentity container in userContainers)
                {
                    result.Add(container.FullyQualifiedName.FQN);
                }

                // The workflow server call runs with this session's cookie and no arguments, and
                // its answer is cast to bool.
                if ((bool)_serverMarshalling.SessionMarshal(WORKFLOW_MANAGEMENT_SERVER_TYPE, WORKFLOW_MANAGEMENT_SERVER_ISCURRENTUSERADMIN_METHOD, null, this._sessionCookie))
                {
                    result.Add("<K2Administrators>");
                }

                this._sessionUserContainers = result;
            }

            return this._sessionUserContainers;
        }

        /// <summary>
        /// Resolves the identity only if the caller did not pass one in, and returns its
        /// properties. When there is no identity service, it returns null without touching
        /// impersonation.
        /// </summary>
        private IDictionary<string, Object> GetUserProperties(string userName, ref ICachedIdentity userIdentity)
        {
            IDictionary<string, Object> properties = null;

            try
            {
                // Check if the identity support is enabled
                if (_identityService != null)
                {
                    // Identity lookups run outside impersonation whatever the Store mode;
                    // impersonation is restored before returning.
                    this.RevertToSelf();

                    // Get the user identity
                    if (userIdentity == null)
                    {
                        userIdentity = _identityService.GetIdentityFromName(new FQName(userName), IdentityType.User, null);
                    }

                    // Get the user properties
                    if (userIdentity != null)
                    {
                        properties = userIdentity.Properties;
                    }

                    this.ImpersonateSessionUser();
                }

                return properties;
            }
            catch (Exception x)
            {
                this.LogError("GetUserProperties", x, Message.GetUserPropertiesError);
                throw;
            }
        }

        /// <summary>
        /// Gets the user's recursive containers. If none of them is a group and the identity's
        /// container cache status is NotFound, the identity and its containers are resolved and the
        /// containers are read again.
        /// </summary>
        private ICollection<ICachedIdentity> GetUserContainers(string userName, ref ICachedIdentity userIdentity)
        {
            ICollection<ICachedIdentity> containers = null;

            try
            {
                // Check if the identity support is enabled
                if (_identityService != null)
                {
                    this.RevertToSelf();

                    // Get the user identity
                    if (userIdentity == null)
                    {
                        userIdentity = _identityService.GetIdentityFromName(new FQName(userName), IdentityType.User, null);
                    }

                    // Get the user containers
                    if (userIdentity != null)
                    {
                        // Get the list of the container ids for this identity from the cache
                        containers = _identityService.GetIdentityContainers(userIdentity, IdentitySearchOptions.Recursive);
                    }

                    // Check if the list of identity containers contains any groups
                    bool found = false;
                    // A single group among the containers is enough to skip the extra resolve.
                    foreach (ICachedIdentity container in containers)
                    {
                        if (container.Type == IdentityType.Group)
                        {
                            found = true;
                            break;
                        }
                    }

                    // If there are no identity containers and no groups and if the container cache status is NotInitialized, just resolve to initialize the containers
                    if (!found && userIdentity.ContainersCacheStatus == IdentityCacheStatus.NotFound)
                    {
                        _identityService.ResolveIdentity(userIdentity, IdentityResolveOptions.Identity | IdentityResolveOptions.Containers);
                        containers = _identityService.GetIdentityContainers(userIdentity, IdentitySearchOptions.Recursive);
                    }

                    this.ImpersonateSessionUser();
                }

                return containers;
            }
            catch (Exception x)
            {
                this.LogError("GetUserContainers", x, Message.GetUserContainersError);
                throw;
            }
        }

        /// <summary>
        /// Both helpers act only in session mode with a security manager; otherwise the current
        /// thread identity is left unchanged.
        /// </summary>
        private void RevertToSelf()
        {
            if (this._runningInSession && this._securityManager != null)
            {
                this._securityManager.RevertSessionUserToSelf(this._sessionCookie);
            }
        }

        /// <summary>
        /// Restores the session user's impersonation through the security manager after a store or
        /// identity call.
        /// </summary>
        private void ImpersonateSessionUser()
        {
            if (this._runningInSession && this._securityManager != null)
            {
                this._securityManager.ImpersonateSessionUser(this._sessionCookie);
            }
        }

        /// <summary>
        /// Asks the security manager for the connection string bound to this session cookie.
        /// </summary>
        private string GetSessionConnnectionString()
        {
            return this._serverMarshalling.GetSecurityManagerContext().GetSessionConnectionString(this._sessionCookie);
        }

        /// <summary>
        /// An empty DesignerContainers list lets everyone through. Otherwise the user passes if any
        /// configured container is in the session container set, compared case-insensitively; for
        /// example, a configured Designers entry matches a user container named designers.
        /// Otherwise NotAuthorizedException names the user, action and object.
        /// </summary>
        internal void ValidateDesignerRights(string action, string objectName)
        {
            this.LogMessage("ValidateDesignerRights", Message.ValidateDesignerRights);

            var containers = Configuration.Settings.Security.DesignerContainers;

            if (containers.Count == 0)
                return;

            // The container set is resolved only when a list is configured, so an empty list
            // avoids the identity and workflow server calls.
            HashSet<string> userContainers = this.GetSessionUserContainers();
            foreach (string container in containers)
            {
                if (userContainers.Contains(container))
                    return;
            }

            this.LogMessage("ValidateDesignerRights", Message.ValidateDesignerRightsRequired);

            throw new NotAuthorizedException(this.UserName, action, objectName);
        }

        /// <summary>
        /// Administrator check for the create control type action that returns false instead of
        /// throwing.
        /// </summary>
        public bool HasControlDeploymentRights()
        {
            return this.ValidateAdminRights(Actions.CreateControlType, String.Empty, false);
        }

        /// <summary>
        /// Same rule as ValidateDesignerRights, but against AdministratorContainers, and it returns
        /// true when the user is allowed. With throwException false, a refusal returns false
        /// instead of throwing.
        /// </summary>
        internal bool ValidateAdminRights(Actions action, string objectName, bool throwException = true)
        {
            this.LogMessage(nameof(this.ValidateAdminRights), Message.ValidateAdminRights);

            var containers = Configuration.Settings.Security.AdministratorContainers;

            if (containers.Count == 0)
                return true;

            var userContainers = this.GetSessionUserContainers();
            foreach (string container in containers)
            {
                if (userContainers.Contains(container))
                    return true;
            }

            this.LogMessage(nameof(this.ValidateAdminRights), Message.ValidateAdminRightsRequired);

            if (throwException)
                throw new NotAuthorizedException(this.UserName, action.ToString(), objectName);

            return false;
        }

        /// <summary>
        /// Reads the executing assembly's name, file version and last write time once, formatting
        /// the time with the sortable s pattern (year-month-dayThour:minute:second), then logs all
        /// three.
        /// </summary>
        private void LogAssemblyInformation(string method)
        {
            if (_assemblyInfoParameters == null)
            {
                Assembly compiledAssemblyInfo = System.Reflection.Assembly.GetExecutingAssembly();

                string assemblyPath = compiledAssemblyInfo.Location;
                string assemblyName = compiledAssemblyInfo.GetName().Name;
                string assemblyVersion = FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion;
                string assemblyLastWrite = File.GetLastWriteTime(assemblyPath).ToString("s");

                _assemblyInfoParameters = new string[] { assemblyName, assemblyVersion, assemblyLastWrite };
            }

            this.LogMessage(method, Message.DisplayAssemblyInformation, _assemblyInfoParameters);
        }

        /// <summary>
        /// Prefixes the method with TYPE and passes the message's numeric value. Any exception,
        /// including one from argument conversion, is swallowed, so logging never breaks a call.
        /// </summary>
        private void LogMessage(string method, Message message, params object[] arguments)
        {
            try
            {
                string[] stringArguments = LogConvertToStrings(arguments);
                if (_logger != null)
                {
                    _logger.LogMessage(ManagementServer.TYPE + "." + method, (long)message, stringArguments);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Overload without a definition text; it delegates with null.
        /// </summary>
        private void LogError(string method, Exception exception, Message message, params object[] arguments)
        {
            this.LogError(method, null, exception, message, arguments);
        }

        /// <summary>
        /// Builds one summary line, and when error logging is enabled appends it with any SQL error
        /// details, the exception text and the definition to the error file. Afterwards the logger
        /// records the exception. Every exception inside is swallowed.
        /// </summary>
        private void LogError(string method, string definition, Exception exception, Message message, params object[] arguments)
        {
            try
            {
                string[] stringArguments = LogConvertToStrings(arguments);

                // The message argument formats as the enum member's name, not its number, in the
                // summary line.
                string shortMessage = string.Format("{0}: [ERR] Source:<{1}.{2}> Message=<{3}> Arguments=<{4}>", DateTime.Now.ToString("s"), ManagementServer.TYPE, method, message, string.Join(", ", stringArguments));

                if (Configuration.Settings.ErrorLoggingEnabled)
                {
                    StringBuilder text = new StringBuilder();
                    text.AppendLine();
                    text.Append(DateTime.Now.ToString("o"));
                    text.Append(": ");
                    text.AppendLine(shortMessage);

                    if (exception != null)
                    {
                        #region SqlCode
                        // For a SqlException, each SqlError's server, number, procedure, line and
                        // message are written before the full exception text.
                        var sqlException = exception as SqlException;

                        if (sqlException != null)
                        {
                            foreach (SqlError err in sqlException.Errors)
                            {
                                text.Append("SQL Error - Server: ");
                                text.Append(err.Server);
                                text.Append(" Number: ");
                                text.Append(err.Number);
                                text.Append(" Procedure: ");
                                text.Append(err.Procedure);
                                text.Append(" LineNumber: ");
                                text.Append(err.LineNumber);
                                text.Append(" Message:");
                                text.AppendLine(err.Message);
                            }
                        }
                        #endregion

                        text.AppendLine(exception.ToString());
                    }

                    if (!string.IsNullOrEmpty(definition))
                    {
                        text.AppendLine("Definition:");
                        text.AppendLine(definition);
                    }

                    // The write runs under the process identity, because
                    // WindowsIdentity.Impersonate with IntPtr.Zero reverts impersonation until the
                    // using block ends. The lock on the logger instance serializes appends from
                    // concurrent calls.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                    {
                        lock (_logger)
                        {
                            if (Directory.Exists(Configuration.Settings.ErrorLoggingPath))
                            {
                                File.AppendAllText(Path.Combine(Configuration.Settings.ErrorLoggingPath, ManagementServer.ERROR_FILE), text.ToString());
                            }
                            else
                            {
                                File.AppendAllText(ManagementServer.ERROR_FILE, text.ToString());
                            }
                        }
                    }
                }

                if (_logger != null)
                {
                    // Management exceptions logged with the generic Error message are recorded at
                    // Info in the logger; the error file above still records them.
                    if (exception is FormsManagementException)
                    {
                        // Change some messages to info level
                        if (message == Message.Error)
                        {
                            message = Message.Info;
                        }
                    }

                    _logger.LogExceptionMsg(ManagementServer.TYPE + "." + method, (long)message, stringArguments, exception);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A null array gives null, null entries become the text null, strings pass through as they
        /// are, and other values use ToString.
        /// </summary>
        private static string[] LogConvertToStrings(object[] arguments)
        {
            if (arguments == null)
                return null;

            string[] stringArguments = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                {
                    stringArguments[i] = "null";
                }
                else if (arguments[i] is string)
                {
                    stringArguments[i] = (string)arguments[i];
                }
                else
                {
                    stringArguments[i] = arguments[i].ToString();
                }
            }

            return stringArguments;
        }

        /// <summary>
        /// Logs the error, then always throws: a typed exception built from the message when one
        /// maps, otherwise the original SqlException.
        /// </summary>
        private void HandleSqlException(string method, SqlException sx, string definition = null)
        {
            if (definition != null)
            {
                this.LogError(method, definition, sx, Message.SqlError);
            }
            else
            {
                this.LogError(method, sx, Message.SqlError, sx.Message);
            }

            // The context key is the message text before its first comma, upper-cased. Example: a
            // message starting NotFound,View,... gives NOTFOUND. With no comma, or a comma at
            // position 0, the whole message is used.
            int commaIndex = sx.Message.IndexOf(',');
            string errorContext;
            if (commaIndex > 0)
                errorContext = sx.Message.Substring(0, commaIndex).ToUpperInvariant();
            else
                errorContext = sx.Message.ToUpperInvariant();

            Exception exception = null;
            try
            {
                List<SqlError> originalErrors = new List<SqlError>();
                foreach (SqlError error in sx.Errors)
                {
                    int errorNumber = error.Number;
                    // Skip parallel errors - generated by the FOR TRANSACTION statement
                    if (errorNumber == 266)
                        continue;

                    originalErrors.Add(error);
                }

                // With exactly one remaining error, an error numbered 50000 is kept. With several,
                // errors numbered 50000 whose text starts with the context are dropped, and the
                // other 50000 errors are kept. When the context is NOTAUTHORIZED every remaining
                // error is kept, whatever its number, because the OR sits outside the AND.
                bool singleError = originalErrors.Count == 1;
                List<string> errors = new List<string>();
                foreach (SqlError error in originalErrors)
                {
                    // Remove any standard error in the list that matches the error context. This is to 
                    // prevent the returning of duplicate error messages. Keep errors where the error context
                    // exists in the SQL error message or where the error context is a Business rule error.
                    if (error.Number == 50000 && (singleError || !error.Message.ToUpperInvariant().StartsWith(errorContext)) || errorContext.Equals("NOTAUTHORIZED", StringComparison.InvariantCultureIgnoreCase))
                    {
                        errors.Add(error.Message);
                    }
                }

                // A mapping failure is logged and leaves exception null, so the original
                // SqlException is thrown instead.
                exception = ManagementServer.GetCustomException(errorContext, errors);
            }
            catch (Exception x)
            {
                this.LogError("GetCustomException(string errorContext, List<string> errors)", x, Message.Error);
            }

            // If an exception was not found
            if (exception != null)
            {
                throw exception;
            }

            throw sx;
        }

        /// <summary>
        /// Maps the context key to a typed exception; unknown keys return null. Most branches parse
        /// each error as a CSV record with an exact field count and add one context per error.
        /// </summary>
        internal static Exception GetCustomException(string errorContext, List<string> errors)
        {
            Exception exception = null;
            switch (errorContext)
            {
                case "NOTCHECKEDIN":
                    NotCheckedInException checkedInException = new NotCheckedInException();

                    // Four fields: context type, Guid, name and display name.
                    int noOfComponentsCheckedIn = 4;
                    foreach (string error in errors)
                    {
                        string[] splitParams;
                        Guid guid;
                        string name;
                        string displayName;
                        ManagementServer.ParseCustomException(error, noOfComponentsCheckedIn, out splitParams, out guid, out name, out displayName);

                        // Field 0 is matched to the exception's own ContextType enum by prefix.
                        NotCheckedInException.ContextType contextType = ManagementServer.GetContextType<NotCheckedInException.ContextType>(splitParams[0]);
                        checkedInException.Contexts.Add(new NotCheckedInException.ContextInfo(guid, name, displayName, contextType));
                    }

                    exception = checkedInException;
                    break;
                case "NOTCHECKEDOUT":
                    NotCheckedOutException notCheckedOutException = new NotCheckedOutException();

                    int noOfComponentsNotCheckedOut = 4;
                    foreach (string error in errors)
                    {
                        string[] splitParams;
                        Guid guid;
                        string name;
                        string displayName;
                        ManagementServer.ParseCustomException(error, noOfComponentsNotCheckedOut, out splitParams, out guid, out name, out displayName);

                        NotCheckedOutException.ContextType contextType = ManagementServer.GetContextType<NotCheckedOutException.ContextType>(splitParams[0]);
                        notCheckedOutException.Contexts.Add(new NotCheckedOutException.ContextInfo(guid, name, displayName, contextType));
                    }

                    exception = notCheckedOutException;
                    break;
                case "NOTFOUND":
                    NotFoundException notFoundException = new NotFoundException();

                    int noOfComponentsnotFound = 4;
                    foreach (string error in errors)
                    {
                        string[] splitParams;
                        Guid guid;
                        string name;
                        string displayName;
                        ManagementServer.ParseCustomException(error, noOfComponentsnotFound, out splitParams, out guid, out name, out displayName);

                        NotFoundException.ContextType contextType = ManagementServer.GetContextType<NotFoundException.ContextType>(splitParams[0]);
                        notFoundException.Contexts.Add(new NotFoundException.ContextInfo(guid, name, displayName, contextType));
                    }

                    exception = notFoundException;
                    break;
                case "CHECKEDOUTBYOTHERUSER":
                    CheckedOutByOtherUserException checkedOutByOtherUserException = new CheckedOutByOtherUserException();

                    // Five fields; the fifth is the user holding the checkout, with empty text
                    // becoming null.
                    int noOfComponentsCheckedOutByOtherUser = 5;
                    foreach (string error in errors)
                    {
                        string[] splitParams;
                        Guid guid;
                        string name;
                        string displayName;
                        ManagementServer.ParseCustomException(error, noOfComponentsCheckedOutByOtherUser, out splitParams, out guid, out name, out displayName);

                        CheckedOutByOtherUserException.ContextType contextType = ManagementServer.GetContextType<CheckedOutByOtherUserException.ContextType>(splitParams[0]);

                        // Get the user (fifth value)
                        string user = splitParams[4];
                        if (string.IsNullOrEmpty(user)) user = null;

                        checkedOutByOtherUserException.Contexts.Add(new CheckedOutByOtherUserException.ContextInfo(guid, name, displayName, contextType, user));
                    }

                    exception = checkedOutByOtherUserException;
                    break;

                case "NOTAUTHORIZED":
                    // Only the first error is used. It needs at least four fields, and fields 1 to
                    // 3 become the user, action and object names. With no errors the result stays
                    // null.
                    int noOfNotAuthorized = 4;
                    NotAuthorizedException notAuthorizedException = null;

                    foreach (string error in errors)
                    {
                        string[] splitParams = CsvHelper.ParseRecord(error);
                        if (notAuthorizedException == null)
                        {
                            // If possible include the UserName, ActionName, and ObjectName in the message
                            if (splitParams.Length < noOfNotAuthorized)
                            {
                                throw new ArgumentException(String.Format("Expected {0} parameters but found {1} parameters", noOfNotAuthorized, splitParams.Length), "sqlError");
                            }

                            notAuthorizedException = new NotAuthorizedException(splitParams[1], splitParams[2], splitParams[3]);
                        }
                    }

                    exception = notAuthorizedException;
                    break;
                case "INUSE":
                    InUseException inUseException = new InUseException();

                    // Nine fields: context type, Guid, name and display name, then the referenced
                    // context's type, Guid, name, display name and category path. Empty referenced
                    // texts become null.
                    int noOfComponentsInUse = 9;
                    foreach (string error in errors)
                    {
                        string[] splitParams;
                        Guid guid;
                        string name;
                        string displayName;
                        ManagementServer.ParseCustomException(error, noOfComponentsInUse, out splitParams, out guid, out name, out displayName);

                        InUseException.ContextType contextType = ManagementServer.GetContextType<InUseException.ContextType>(splitParams[0]);
                        InUseException.ContextType referencedContextType = ManagementServer.GetContextType<InUseException.ContextType>(splitParams[4]);
                        Guid referencedGuid;
                        GuidHelper.TryParse(splitParams[5], out referencedGuid);
                        string referencedName = splitParams[6];
                        if (string.IsNullOrEmpty(referencedName)) referencedName = null;

                        string referencedDisplayName = splitParams[7];
                        if (string.IsNullOrEmpty(referencedDisplayName)) referencedDisplayName = null;

                        string referencedCategoryPath = splitParams[8];
                        if (string.IsNullOrEmpty(referencedCategoryPath)) referencedCategoryPath = null;

                        inUseException.Contexts.Add(new InUseException.ContextInfo(contextType, guid, name, displayName, referencedContextType, referencedGuid, referencedName, referencedDisplayName, referencedCategoryPath));
                    }

                    exception = inUseException;
                    break;
                case "ARGUMENTNULLOREMPTY":
                    // Takes the second comma-separated part of the first error as the argument
                    // name, or UNKNOWN when it is missing. With no errors, errors[0] throws, and
                    // HandleSqlException falls back to the SqlException.
                    string[] splitError = errors[0].Split(new char[] { ',' });
                    if (splitError.Length > 1 && !string.IsNullOrEmpty(splitError[1]))
                    {
                        exception = ThrowHelper.ArgumentNullOrEmptyException(splitError[1]);
                    }
                    else
                    {
                        exception = ThrowHelper.ArgumentNullOrEmptyException("UNKNOWN");
                    }
                    break;
                case "VALIDATIONPATTERNEXISTS":
                    string vpName = null;
                    // The name follows the key and one separator character. Example:
                    // VALIDATIONPATTERNEXISTS,Email has a 23-character key, so the name starts at
                    // index 24 and is Email. A message of 24 characters or fewer gives UNKNOWN.
                    int nameIndex = errorContext.Length + 1;
                    if (errors.Count > 0 && errors[0].Length > nameIndex)
                    {
                        vpName = errors[0].Substring(errorContext.Length + 1);
                    }

                    if (!string.IsNullOrEmpty(vpName))
                    {
                        exception = new ValidationPatternExistsException(vpName);
                    }
                    else
                    {
                        exception = new ValidationPatternExistsException("UNKNOWN");
                    }
                    break;
                case "FONTEXISTS":
                    string fontName = null;
                    // Same rule: the key is 10 characters, so FONTEXISTS,Arial yields Arial from
                    // index 11.
                    int fontNameIndex = errorContext.Length + 1;
                    if (errors.Count > 0 && errors[0].Length > fontNameIndex)
                    {
                        fontName = errors[0].Substring(errorContext.Length + 1);
                    }

                    if (!string.IsNullOrEmpty(fontName))
                    {
                        exception = new FontExistsException(fontName);
                    }
                    else
                    {
                        exception = new FontExistsException("UNKNOWN");
                    }
                    break;
            }

            return exception;
        }

        /// <summary>
        /// Throws ArgumentException unless the record has exactly the expected number of fields.
        /// Field 1 is parsed as a Guid, and fields 2 and 3 are the name and display name, with
        /// empty values turned into null. Field 0 is left for the caller's context type.
        /// </summary>
        internal static void ParseCustomException(string sqlError, int expectedNoOfParameters, out string[] splitParams, out Guid guid, out string name, out string displayName)
        {
            guid = Guid.Empty;
            splitParams = CsvHelper.ParseRecord(sqlError);
            if (splitParams.Length != expectedNoOfParameters)
            {
                throw new ArgumentException(String.Format("Expected {0} parameters but found {1} parameters", expectedNoOfParameters, splitParams.Length), "sqlError");
            }

            GuidHelper.TryParse(splitParams[1], out guid);
            name = splitParams[2];
            if (string.IsNullOrEmpty(name)) name = null;

            displayName = splitParams[3];
            if (string.IsNullOrEmpty(displayName)) displayName = null;
        }

        /// <summary>
        /// Returns the first enum member whose name starts with the text, ignoring case, in
        /// Enum.GetNames order. Example: View matches a member named View, and an empty string
        /// matches the first member. Throws a plain Exception when T is not an enum or nothing
        /// matches.
        /// </summary>
        internal static T GetContextType<T>(string type)
              where T : struct, IConvertible
        {
            Type etype = typeof(T);
            if (etype.IsEnum)
            {
                string[] names = Enum.GetNames(etype);
                foreach (string name in names)
                {
                    if (name.StartsWith(type, StringComparison.InvariantCultureIgnoreCase))
                        return (T)Enum.Parse(etype, name);
                }
            }

            throw new Exception("ErrorArgumentInvalid");
        }

        #endregion

        #region Cache

        /// <summary>
        /// Double-checked: the lock is taken only when the cache is missing or expired, and the
        /// test is repeated inside. The cache is keyed by Guid with the name as a case-insensitive
        /// alternate key, and expires after CacheTimeout seconds.
        /// </summary>
        internal void EnsureControlTypeCache()
        {
            if (ControlType.Cache == null || ControlType.Cache.IsExpired)
            {
                lock (_syncControlType)
                {
                    if (ControlType.Cache == null || ControlType.Cache.IsExpired)
                    {
                        // The loader delegate captures this instance, so later refreshes use its
                        // session user name and impersonation helpers.
                        var cache = new Cache<Guid, string, ControlType>(TimeSpan.FromSeconds(Configuration.Settings.CacheTimeout), delegate ()
                        {
                            if (_store.IsIntegrated)
                                this.RevertToSelf();

                            ControlTypeCollection controls = _store.GetControlTypesForRuntime(this.GetSessionUserName(), null, null);

                            if (_store.IsIntegrated)
                                this.ImpersonateSessionUser();

                            var cacheEntries = new List<CacheEntry<Guid, string, ControlType>>();
                            foreach (ControlType control in controls)
                            {
                                cacheEntries.Add(new CacheEntry<Guid, string, ControlType>
                                {
                                    Key = control.Guid,
                                    AlternateKey = control.Name,
                                    Item = control
                                });
                            }

                            return cacheEntries;
                        }, true, null, StringComparer.OrdinalIgnoreCase);

                        cache.Refresh();

                        // Only assign the new cache once it has been loaded to avoid other threads using the unloaded cache
                        ControlType.Cache = cache;
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as EnsureControlTypeCache, for themes: double-checked lock, loaded before it
        /// is published, Guid key with a case-insensitive name key.
        /// </summary>
        internal void EnsureThemeCache()
        {
            if (Theme.Cache == null || Theme.Cache.IsExpired)
            {
                lock (_syncTheme)
                {
                    if (Theme.Cache == null || Theme.Cache.IsExpired)
                    {
                        var cache = new Cache<Guid, string, Theme>(TimeSpan.FromSeconds(Configuration.Settings.CacheTimeout), delegate ()
                        {
                            if (_store.IsIntegrated)
                                this.RevertToSelf();

                            ThemeCollection themes = _store.GetThemesForRuntime(this.GetSessionUserName(), null);

                            if (_store.IsIntegrated)
                                this.ImpersonateSessionUser();

                            var cacheEntries = new List<CacheEntry<Guid, string, Theme>>();
                            foreach (Theme theme in themes)
                            {
                                cacheEntries.Add(new CacheEntry<Guid, string, Theme>
                                {
                                    Key = theme.Guid,
                                    AlternateKey = theme.Name,
                                    Item = theme
                                });
                            }

                            return cacheEntries;
                        }, true, null, StringComparer.OrdinalIgnoreCase);

                        cache.Refresh();

                        // Only assign the new cache once it has been loaded to avoid other threads using the unloaded cache
                        Theme.Cache = cache;
                    }
                }
            }
        }

        /// <summary>
        /// Counts objects under the process identity. It uses the shared Store when Init has
        /// created one, and otherwise a new Store built from configuration.
        /// </summary>
        public int GetUserObjectCount()
        {
            int count;

            // Yield extra security
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var store = ManagementServer._store
                    ?? new Store(Configuration.Settings.Data.ConnectionString, Configuration.Settings.Data.CommandTimeout);

                if (store.IsIntegrated)
                    this.RevertToSelf();

                count = store.GetUserObjectCount();

                if (store.IsIntegrated)
                    this.ImpersonateSessionUser();
            }

            return count;
        }

        /// <summary>
        /// Reports forms as the object type being counted.
        /// </summary>
        public LicensedObjectType ObjectType
        {
            get { return LicensedObjectType.Form; }
        }

        #endregion

        #region Remote Notification

        /// <summary>
        /// Query: the user parameter with the escaped user name, then the method parameter set to
        /// the control type value. Uri.EscapeUriString throws on a null name, so outside a session
        /// this fails and is logged here instead of thrown.
        /// </summary>
        private void RemoteNotifyControlTypeUpdate(string username)
        {
            if (!Configuration.Settings.RemoteCacheNotification.Enabled)
                return;

            try
            {
                StringBuilder queryString = new StringBuilder();
                queryString.Append(string.Format("{0}={1}", Configuration.Settings.RemoteCacheNotification.UserParameterName, Uri.EscapeUriString(username)));
                queryString.Append(string.Format("&{0}={1}", Configuration.Settings.RemoteCacheNotification.MethodParameterName, Configuration.Settings.RemoteCacheNotification.ControlTypeParameterName));

                this.RemoteNotify(queryString.ToString());
            }
            catch (Exception x)
            {
                this.LogError("RemoteNotifyControlTypeUpdate(string username)", x, Message.RemoteNotifyControlTypeUpdateFailed, this.UserName);
            }
        }

        /// <summary>
        /// Same query shape, with the user version method value. A delete adds the clear output
        /// cache parameter set to 1.
        /// </summary>
        private void RemoteNotifyUserVersionUpdate(string username, bool isDelete = false)
        {
            if (!Configuration.Settings.RemoteCacheNotification.Enabled)
                return;

            try
            {
                StringBuilder queryString = new StringBuilder();
                queryString.Append(string.Format("{0}={1}", Configuration.Settings.RemoteCacheNotification.UserParameterName, Uri.EscapeUriString(username)));
                queryString.Append(string.Format("&{0}={1}", Configuration.Settings.RemoteCacheNotification.MethodParameterName, Configuration.Settings.RemoteCacheNotification.UserVersionParameterName));

                if (isDelete)
                {
                    queryString.Append(string.Format("&{0}=1", Configuration.Settings.RemoteCacheNotification.ClearOutputCacheParameterName));
                }

                this.RemoteNotify(queryString.ToString());
            }
            catch (Exception x)
            {
                this.LogError(nameof(this.RemoteNotifyUserVersionUpdate) + "(string username, bool isDelete = false)", x, Message.RemoteNotifyUserVersionUpdateFailed, this.UserName);
            }
        }

        /// <summary>
        /// Same query shape, with the user setting method value; failures are logged and not
        /// thrown.
        /// </summary>
        private void RemoteNotifyUserSettingUpdate(string username)
        {
            if (!Configuration.Settings.RemoteCacheNotification.Enabled)
                return;

            try
            {
                StringBuilder queryString = new StringBuilder();
                queryString.Append(string.Format("{0}={1}", Configuration.Settings.RemoteCacheNotification.UserParameterName, Uri.EscapeUriString(username)));
                queryString.Append(string.Format("&{0}={1}", Configuration.Settings.RemoteCacheNotification.MethodParameterName, Configuration.Settings.RemoteCacheNotification.UserSettingParameterName));

                this.RemoteNotify(queryString.ToString());
            }
            catch (Exception x)
            {
                this.LogError("RemoteNotifyUserSettingUpdate(string username)", x, Message.RemoteNotifyUserSettingUpdateFailed, this.UserName);
            }
        }

        /// <summary>
        /// Notify all peer sites of any server cache updates
        /// </summary>
        /// <param name="queryString">QueryString parameters to pass to the remote notification page</param>
        private void RemoteNotify(string queryString)
        {
            // Sends the query to each cached peer asynchronously. A failure to start a request is
            // logged, counted against the peer and rethrown, which ends the loop for this call.
            // Failures reported in the callback are only logged.
            this.EnsurePeerCache();

            foreach (string peer in _peerCache)
            {
                StringBuilder queryUrl = new StringBuilder(peer);
                if (!peer.EndsWith("/"))
                    queryUrl.Append("/");
                queryUrl.Append(Configuration.Settings.RemoteCacheNotification.CachePage);

                // The URL is the peer, a slash if missing, the cache page, then the query, _t with
                // the current UTC ticks, and i with TYPE. Example: peer P and cache page C with
                // query m=smo give P/C?m=smo&_t=<ticks>&i=<TYPE>.
                Uri uri = new Uri(string.Format("{0}?{1}&_t={2}&i={3}", queryUrl, queryString, DateTime.UtcNow.Ticks, ManagementServer.TYPE), UriKind.RelativeOrAbsolute);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                // A null Proxy sends the request directly without any proxy, and gzip responses
                // are decompressed.
                request.Proxy = null;
                request.Method = ManagementServer.HTTP_GET_METHOD;
                request.AutomaticDecompression = DecompressionMethods.GZip;

                try
                {
                    // The callback uses this copy of the peer URL for failure counting.
                    string url = peer;

                    // The callback runs on a thread-pool thread. It reads the body when possible,
                    // records the status and description only for non-OK responses, and disposes
                    // the response. On an exception it counts the failure and logs an error if the
                    // peer was removed, or a warning if not.
                    request.BeginGetResponse(delegate (IAsyncResult result)
                    {
                        HttpWebResponse response = null;
                        int status = -1;
                        string description = null;
                        string message = null;
                        Exception exception = null;
                        try
                        {
                            response = (HttpWebResponse)request.EndGetResponse(result);
                            Stream stream = response.GetResponseStream();
                            if (stream != null)
                            {
                                using (StreamReader sr = new StreamReader(stream))
                                {
                                    message = sr.ReadToEnd();
                                }
                            }
                        }
                        catch (WebException x)
                        {
                            // A WebException may carry the error response, whose status is then
                            // logged; its Response can also be null.
                            response = (HttpWebResponse)x.Response;
                            exception = x;
                        }
                        catch (Exception x)
                        {
                            exception = x;
                        }
                        finally
                        {
                            if (response != null)
                            {
                                if (response.StatusCode != HttpStatusCode.OK)
                                {
                                    status = (int)response.StatusCode;
                                    description = response.StatusDescription;
                                }
                                ((IDisposable)response).Dispose();
                            }
                        }

                        if (exception != null)
                        {
                            Message m = HandleFailedRemoteNotification(url)
                                ? Message.RemoteNotifyError
                                : Message.RemoteNotifyWarning;
                            this.LogError("RemoteNotify(string queryString)", exception, m, uri.ToString(), status, description, message);
                        }
                    }, request);
                }
                catch (Exception x)
                {
                    // The failure is counted before rethrowing, so repeated start failures can
                    // also remove the peer.
                    this.LogError("RemoteNotify(string queryString)", x, Message.RemoteNotifyFailed, uri.ToString());
                    HandleFailedRemoteNotification(peer);
                    throw;
                }
            }
        }

        /// <summary>
        /// Counts failures per peer URL under the lock. When the count reaches RetryLimit, the peer
        /// is deleted from the store and the peer cache is cleared. Example: with RetryLimit 3, the
        /// first two failures return false and the third returns true.
        /// </summary>
        private bool HandleFailedRemoteNotification(string peerUrl)
        {
            bool deleted = false;
            int retryCount;
            lock (_syncPeerRetries)
            {
                if (_peerRetries.TryGetValue(peerUrl, out retryCount))
                {
                    retryCount++;
                    _peerRetries[peerUrl] = retryCount;
                }
                else
                {
                    _peerRetries.Add(peerUrl, 1);
                    retryCount = 1;
                }
            }

            // The comparison runs outside the lock, on the count captured inside it.
            if (retryCount >= Configuration.Settings.RemoteCacheNotification.RetryLimit)
            {
                this.DeletePeer(peerUrl);
                deleted = true;
            }

            return deleted;
        }

        #endregion

        #endregion

        #region Nested Types

        /// <summary>
        /// Action names for the administrator checks; the value's ToString becomes the action text
        /// in NotAuthorizedException.
        /// </summary>
        internal enum Actions
        {
            CreateControlType,
            SaveControlType,
            DeleteControlType,
            SetDefaultControlType,
            SetDefaultReadOnlyControlType
        }

        /// <summary>
        /// Event numbers passed to the logger as long. LogError prints the member name in the error
        /// file and may swap Error for Info.
        /// </summary>
        private enum Message
        {
            GeneralError = 1,
            GeneralWarning = 5,
            GeneralInfo = 10,
            GeneralDebug = 15,
            
            InitStart = 22001,
            InitDone = 22002,
            InitFailed = 22003,
            DisplayAssemblyInformation = 22004,
            Error = 22005,
            SqlError = 22006,
            GetSessionUserNameError = 22007,
            GetUserPropertiesError = 22008,
            HostServerConfigFileNotFound = 22009,
            Info = 22010,
            GetUserContainersError = 22011,

            AuditLogArchivingInterval = 22014,
            AuditLogArchiving = 22015,
            AuditLogArchivingDone = 22016,

            Unload = 22999,

            ValidateDesignerRights = 22026,
            ValidateDesignerRightsRequired = 22027,
            ValidateAdminRights = 22028,
            ValidateAdminRightsRequired = 22029,

		    GetUserProfile = 22070,
            GetUserProfileError = 22071,
            GetUserProfileSqlError = 22072,
            GetUserProfileDone = 22371,
            GetUserProfileNotFound = 22372,

            GetUserVersions = 22075,
            GetUserVersionsDone = 22076,

            GetUserSetting = 22080,
            GetUserSettingError = 22081,
            GetUserSettingSqlError = 22082,
            GetUserSettingDone = 22373,

            SetUserSetting = 22090,
            SetUserSettingError = 22091,
            SetUserSettingSqlError = 22092,
            SetUserSettingDone = 22374,

            SetPeer = 22331,
            SetPeerError = 22332,
            SetPeerSqlError = 22121,
            SetPeerDone = 22122,

            GetPeers = 22123,
            GetPeerError = 22124,
            GetPeerSqlError = 22341,
            GetPeersDone = 22342,

            DeletePeer = 22343,
            DeletePeerError = 22344,
            DeletePeerSqlError = 22128,
            DeletePeerDone = 22129,

		    RemoteNotifyControlTypeUpdateFailed = 22053,
            RemoteNotifyUserVersionUpdateFailed = 22054,
            RemoteNotifyUserSettingUpdateFailed = 22055,
            RemoteNotifyError = 22392,
            RemoteNotifyFailed = 22393,
            RemoteNotifyWarning = 22056,

		    GetUniqueName = 22040,
            GetUniqueNameDone = 22041,

            CheckDisplayNameExists = 22042,
            CheckDisplayNameExistsFound = 22043,
            CheckDisplayNameExistsNotFound = 22044,

		    SetCategoryObjectError = 22057,
            DeleteCategoryObjectError = 22058,

		    DeployContexts = 22102,
            DeployContextsDone = 22357,

		    GetFormDefinition = 22112,
            GetViewDefinition = 22113,
            GetStyleProfileDefinition = 22114,
            GetStateDefinition = 22116,
            GetFormDefinitionDone = 22362,
            GetViewDefinitionDone = 22363,
            GetStyleProfileDefinitionDone = 22364,
            GetStateDefinitionDone = 22365,

            CheckInState = 22126,
            CheckInStateDone = 22345,

		    CheckInContexts = 22125,
            CheckInContextsDone = 22390,

            ValidateCheckedInContexts = 22160,
            ValidateCheckedInContextsDone = 22161,

            CheckOutState = 22136,
            CheckOutStateDone = 22350,

		    CheckOutContexts = 22138,
            CheckOutContextsDone = 22396,

            UndoStateCheckOut = 22146,
            UndoFormsCheckOut = 22402,
            UndoViewsCheckOut = 22403,
            UndoStyleProfilesCheckOut = 22404,

		    UndoStateCheckOutDone = 22355,
            UndoFormsCheckOutDone = 22406,
            UndoViewsCheckOutDone = 22407,
            UndoStyleProfilesCheckOutDone = 22408,

            FormNotCheckedOut = 22422,
            ViewNotCheckedOut = 22423,
            StyleProfileNotCheckedOut = 22424,

		    FormCheckedOutByOtherUser = 22426,
            ViewCheckedOutByOtherUser = 22427,
            StyleProfileCheckedOutByOtherUser = 22428,

            FormsNotFound = 22432,
            ViewsNotFound = 22433,
            StyleProfilesNotFound = 22434,

            CheckFormExists = 22222,
            CheckViewExists = 22223,
            CheckFileExists = 22224,
            CheckStyleProfileExists = 22225,
            CheckFormExistsFound = 22226,
            CheckViewExistsFound = 22227,
            CheckFileExistsFound = 22228,
            CheckStyleProfileExistsFound = 22229,
            CheckFormExistsNotFound = 22230,
            CheckViewExistsNotFound = 22231,
            CheckFileExistsNotFound = 22232,
            CheckStyleProfileExistsNotFound = 22233,

            DeleteContexts = 22339,
            DeleteContextsDone = 22389,

            CreateControlType = 22241,
            DeleteControlType = 22242,
            GetControlTypes = 22243,
            SaveControlType = 22244,
            SetDefaultControlType = 22245,
            ClearControlTypeCache = 22246,
            CreateControlTypeDone = 22366,
            DeleteControlTypeDone = 22367,
            GetControlTypesDone = 22368,
            SaveControlTypeDone = 22369,
            SetDefaultControlTypeDone = 22370,
            ClearControlTypeCacheDone = 22471,

		    GetForm = 22271,
            GetApplicationForms = 22278,
            GetFormsByCriteria = 22279,
            GetFormStates = 22276,
            GetFormDone = 22303,
            GetFormNotFound = 22304,
            GetFormsDone = 22305,
            GetFormStatesDone = 22306,

		    GetObjectsForViews = 22301,
            GetObjectsForViewsDone = 22322,

		    GetProcessesForContexts = 22325,
            GetProcessesForContextsDone = 22326,

		    GetView = 22291,
            GetViewDone = 22308,
            GetViewNotFound = 22309,
            GetViewsDone = 22310,
            GetViewsByCriteria = 22299,
            GetViewStates = 22296,
            GetViewStatesDone = 22321,
            GetSubViews = 22298,
            GetSubViewsDone = 22323,
            GetSubForms = 22292,
            GetSubFormsDone = 22324,
            GetViewIDsForForm = 22327,
            GetViewIDsForFormDone = 22328,

		    CreateValidationPattern = 22211,
            DeleteValidationPattern = 22212,
            GetValidationPatterns = 22213,
            SaveValidationPattern = 22214,

		    SetFont = 22491,
            DeleteFont = 22492,
            GetFonts = 22493,

		    GetThemes = 22065,
            GetThemesDone = 22068,

		    SetFile = 22501,
            TryGetFileContents = 22502,
            SetFileContents = 22503,
            PurgeFilesInfoStarting = 22504,
            PurgeFilesInfoDone = 22505,
            DeleteFile = 22506,
            DeleteFileDeleted = 22507,
            GetFile = 22509,

            SaveFormattingPattern = 22020,
            SaveFormattingPatternDone = 22021,
            DeleteFormattingPattern = 22022,
            DeleteFormattingPatternDone = 22023,
            GetFormattingPatterns = 22024,
            GetFormattingPatternsDone = 22025,

            GetStyleProfile = 22380,
            GetStyleProfilesByCriteria = 22381,
            GetStyleProfileDone = 22382,
            GetStyleProfileNotFound = 22383,
            GetStyleProfilesDone = 22384,
            GetStyleProfileError = 22385,
            GetStyleProfileSqlError = 22386,
            GetStyleProfiles = 22387,
            GetStyleProfilesError = 22388,
            GetStyleProfilesSqlError = 22394,
            GetStyleProfilesNotFound = 22395
        }

        #endregion
    }
}
