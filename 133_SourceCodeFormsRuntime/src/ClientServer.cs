/*
 * Hosts the forms runtime as a server object. The host calls Init to set up static services shared
 * by every instance: logger, identity service, configuration, translation, store and environment
 * ids. It may then call RegisterSession so later calls run for a session user. Public methods read
 * forms, views, style profiles, themes, patterns, user profiles and settings from the shared
 * FormsStore and return them as ArchiveX byte buffers or as XML or JSON strings, logging start,
 * done, not-found and error messages. When the store is integrated, each store call sits between
 * RevertToSelf and ImpersonateSessionUser, so the query runs under the service identity. Control
 * type and theme caches are rebuilt lazily under double-checked locks, and some SQL errors are
 * turned into UnauthorizedActionException.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;
using SourceCode.Client.BackgroundTasks;
using SourceCode.Data.Exceptions;
using SourceCode.Forms.Client.Email;
using SourceCode.Forms.Management;
using SourceCode.Forms.Runtime.Eventing;
using SourceCode.Forms.Runtime.Logger;
using SourceCode.Forms.Runtime.ObjectModel;
using SourceCode.Forms.Runtime.Resources;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.MessageBus;
using SourceCode.MessageBus.Server;
using SourceCode.Serialization;
using SourceCode.Forms.Translation;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// Each instance carries its own session state (cookie, cached user name, security manager),
    /// while the static fields are shared by all instances and are filled once by the first Init
    /// that completes without an exception.
    /// </summary>
    public class ClientServer : IHostableServer
    {
        #region Private and internal fields

        /// <summary>
        /// Prefix for every log source: LogMessage and LogError send TYPE + "." + method, for
        /// example TYPE + ".Init".
        /// </summary>
        private const string TYPE = "SourceCode.Forms.Runtime.ClientServer";
        /// <summary>
        /// Key used by SendEmail to look up the message bus among the hosted services on first use.
        /// </summary>
        private const string MESSAGE_BUS_SERVICE = "SourceCode.MessageBus.Server.MessageBusService";
        /// <summary>
        /// Format version written at the start of archives made through CreateAx.
        /// </summary>
        private const int VERSION = 2;
        /// <summary>
        /// File name joined with the configuration manager's AssemblyExecutionPath in Init to
        /// locate the configuration to load.
        /// </summary>
        private const string CONFIG_FILE = "SourceCode.Forms.Runtime.config";
        /// <summary>
        /// File that LogError appends to when error logging is enabled. It goes inside
        /// ErrorLoggingPath when that directory exists, otherwise this bare name resolves against
        /// the process's current directory.
        /// </summary>
        private const string ERROR_FILE = "SourceCode.Forms.Runtime.error";

        /// <summary>
        /// Set only as the last step of a successful Init. If any step throws, it stays false and
        /// the next Init runs the setup again. Steps already done are not repeated, because each
        /// one tests its own static field first.
        /// </summary>
        private static bool _initialized;
        /// <summary>
        /// Lock object for rebuilding ControlType.Cache; kept separate from the theme lock so the
        /// two caches can be rebuilt at the same time.
        /// </summary>
        private static object _syncControlType = new object();
        /// <summary>
        /// Lock object for rebuilding Theme.Cache.
        /// </summary>
        private static object _syncTheme = new object();
        /// <summary>
        /// Assembly name, file version and last write time, computed on the first
        /// LogAssemblyInformation call and reused for every later one.
        /// </summary>
        private static string[] _assemblyInfoParameters;

        /// <summary>
        /// Never changed in this class, so RequiresAuthenticaton always reports true.
        /// </summary>
        private bool _authRequired = true;
        /// <summary>
        /// True only between RegisterSession and the next Init. Every impersonation call and the
        /// session user lookup do nothing when it is false.
        /// </summary>
        internal bool _runningInSession;
        /// <summary>
        /// Cookie handed to the security manager for credential lookup, revert and impersonation
        /// calls.
        /// </summary>
        private string _sessionCookie;
        /// <summary>
        /// Fully qualified name of the session user, resolved on first use. Cleared by
        /// RegisterSession and Init so a new session never reuses the previous user.
        /// </summary>
        internal string _sessionUser;
        /// <summary>
        /// Kept from Init so SendEmail can look up the message bus service later.
        /// </summary>
        private IServiceMarshalling _serviceMarshalling;
        /// <summary>
        /// Obtained from the server marshaling context on every Init. RevertToSelf and
        /// ImpersonateSessionUser skip their work while it is null.
        /// </summary>
        private ISecurityManager _securityManager;

        /// <summary>
        /// Shared by all instances. Until Init sets it, LogMessage writes nothing and LogError
        /// skips the logger call.
        /// </summary>
        private static SourceCode.Logging.Logger _logger;
        /// <summary>
        /// Looked up lazily by the first SendEmail and then shared by all instances.
        /// </summary>
        private static IMessageBusService _messageBusService;
        /// <summary>
        /// Required by Init. GetUserProperties and GetUserContainers return null when it is absent.
        /// </summary>
        private static IIdentityService _identityService;
        /// <summary>
        /// Single store shared by all instances, built from the configured connection string and
        /// command timeout.
        /// </summary>
        internal static FormsStore _store;
        /// <summary>
        /// Copied from the load balanced server manager in Init and passed to the logger built in
        /// GetForm, GetView and GetStyleProfile.
        /// </summary>
        internal static Guid EnvironmentGuid { get; private set; }
        /// <summary>
        /// Server id from the same manager, passed when GetForm and GetView open their logging
        /// scopes.
        /// </summary>
        internal static int CurrentServerId { get; private set; }
        #endregion

        #region IHostableServerBase Implementation

        /// <summary>
        /// The key pair is accepted and ignored.
        /// </summary>
        void IHostableServerBase.RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
        }

        /// <summary>
        /// Switches the instance into session mode. Clearing _sessionUser makes the next
        /// GetSessionUserName ask the security manager for the new cookie's credentials instead of
        /// returning the previous user.
        /// </summary>
        void IHostableServerBase.RegisterSession(string SessionCookie)
        {
            _runningInSession = true;
            _sessionCookie = SessionCookie;
            _sessionUser = null;
        }

        /// <summary>
        /// Always true; see _authRequired.
        /// </summary>
        bool IHostableServerBase.RequiresAuthenticaton()
        {
            return _authRequired;
        }
        #endregion

        #region IHostableType Implementation

        /// <summary>
        /// Checks its arguments and resets the per-instance session state, then runs the
        /// process-wide setup once. Every exception, including the argument checks, is caught and
        /// reported with InitFailed and not rethrown, so the host sees Init return normally. When
        /// the setup fails, _initialized stays false and the next Init retries.
        /// </summary>
        void IHostableType.Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            try
            {
                if (ServiceMarshalling == null)
                {
                    throw new ArgumentNullException("ServiceMarshalling");
                }

                if (ServerMarshaling == null)
                {
                    throw new ArgumentNullException("ServerMarshaling");
                }

                // Resetting session state here means an instance reused by the host starts outside
                // any session until RegisterSession is called again.
                _serviceMarshalling = ServiceMarshalling;
                _runningInSession = false;
                _sessionCookie = null;
                _sessionUser = null;
                // Fetched on every Init, outside the one-time block, so each instance gets its own
                // security manager context.
                _securityManager = ServerMarshaling.GetSecurityManagerContext();
                if (!_initialized)
                {
                    if (_logger == null)
                    {
                        // The logger is obtained before anything else so the messages that follow
                        // reach the log. If it is not hosted, the ApplicationException goes to the
                        // catch, where LogError can still append to the error file but cannot call
                        // the logger.
                        if (ServiceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
                        {
                            _logger = (SourceCode.Logging.Logger)ServiceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());
                        }
                        else
                        {
                            throw new ApplicationException(Error.LoggerServiceNotHosted);
                        }
                    }
                    // Start message followed by the assembly name, file version and timestamp, so
                    // each log begins with the binary that produced it.
                    LogMessage("Init", Message.InitStart);
                    LogAssemblyInformation("Init");

                    // Get identity service.
                    if (_identityService == null)
                    {
                        // A missing identity service aborts the setup like a missing logger,
                        // leaving _initialized false.
                        if (ServiceMarshalling.IsServiceHosted(typeof(IIdentityService).ToString()))
                        {
                            _identityService = (IIdentityService)ServiceMarshalling.GetHostedService(typeof(IIdentityService).ToString());
                        }
                        else
                        {
                            throw new ApplicationException(Error.IdentityServiceNotHosted);
                        }
                    }

                    // Load configuration
                    if (!Configuration.Settings.IsLoaded)
                    {
                        var configurationManager = ServerMarshaling.GetConfigurationManagerContext();
                        Configuration.Load(Path.Combine(configurationManager.AssemblyExecutionPath, CONFIG_FILE));

                        if (!Features.IsLoaded())
                        {
                            Features.Bind(configurationManager);
                        }
                    }
                    // Must run after Features is bound, because both translation flags passed here
                    // come from Features.
                    if (!TranslationServiceManager.Instance.IsLoaded())
                    {
                        TranslationServiceManager.Instance.Init(Features.UserTranslationEnabled(), Features.SystemTranslationEnabled());
                    }

                    // Initialize store
                    if (_store == null)
                    {
                        // Built after configuration because it reads Data.ConnectionString and
                        // Data.CommandTimeout from the loaded settings.
                        _store = new FormsStore(Configuration.Settings.Data.ConnectionString, Configuration.Settings.Data.CommandTimeout);
                    }

                    // Environment guid and server id are copied into static properties so the
                    // logging scopes in GetForm and GetView can use them without another lookup.
                    var loadBalancedServerManager = ServiceMarshalling.GetLoadBalancedServerManagerContext();
                    EnvironmentGuid = loadBalancedServerManager.Environment.Guid;
                    CurrentServerId = loadBalancedServerManager.CurrentServerId;

                    // Set only after every step above has finished, so a partial setup is
                    // completed by a later Init.
                    _initialized = true;
                    LogMessage("Init", Message.InitDone);
                }
            }
            catch (Exception ex)
            {
                // Full exception text goes into the message arguments as well as the exception
                // itself, so the error file records both.
                LogError("Init", ex, Message.InitFailed, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Only logs. Static services, caches and the store stay alive for other instances.
        /// </summary>
        void IHostableType.Unload()
        {
            LogMessage("Unload", Message.Unload);
        }

        #endregion

        #region Authorization

        /// <summary>
        /// Same value as GetSessionUserName: null outside a session.
        /// </summary>
        private string UserName
        {
            get { return GetSessionUserName(); }
        }

        //
        // Get user name of the session user.
        //
        private string GetSessionUserName()
        {
            // Outside a session it returns null without contacting the security manager. Inside a
            // session the first call resolves the fully qualified name from the cookie's primary
            // credentials and caches it in _sessionUser. Lookup failures are logged and rethrown.
            try
            {
                if (_runningInSession)
                {
                    if (_sessionUser == null)
                    {
                        _sessionUser = _securityManager.GetSessionPrimaryCredentials(_sessionCookie).FullyQualifiedName.FQN;
                    }
                    return _sessionUser;
                }
                return null;
            }
            catch (Exception ex)
            {
                LogError("GetSessionUserName", ex, Message.GetSessionUserNameError);
                throw;
            }
        }

        /// <summary>
        /// Returns the identity's property dictionary, or null when there is no identity service or
        /// no identity matches. The ref parameter lets GetUserProfileAx pass the same identity to
        /// GetUserContainers and skip a second lookup by name. The lookup runs under the service
        /// identity and impersonation is restored before returning.
        /// </summary>
        private IDictionary<string, object> GetUserProperties(string userName, ref ICachedIdentity userIdentity)
        {
            IDictionary<string, object> properties = null;
            try
            {
                if (_identityService != null)
                {
                    RevertToSelf();
                    if (userIdentity == null)
                    {
                        // Looks up the name only if the caller has not already supplied the
                        // identity; the result is written back through the ref.
                        userIdentity = _identityService.GetIdentityFromName(new FQName(userName), IdentityType.User, null);
                    }
                    if (userIdentity != null)
                    {
                        properties = userIdentity.Properties;
                    }
                    ImpersonateSessionUser();
                }
                return properties;
            }
            catch (Exception ex)
            {
                LogError("GetUserProperties", ex, Message.GetUserPropertiesError);
                throw;
            }
        }

        /// <summary>
        /// Returns the identity's groups and roles, resolving them first when needed. It reverts to
        /// the service identity for the identity service calls, reuses or fills the ref identity,
        /// and restores impersonation before returning. Null means no identity service, no identity
        /// or no container list; errors are logged and rethrown.
        /// </summary>
        private ICollection<ICachedIdentity> GetUserContainers(string userName, ref ICachedIdentity userIdentity)
        {
            ICollection<ICachedIdentity> containers = null;
            try
            {
                if (_identityService != null)
                {
                    RevertToSelf();

                    if (userIdentity == null)
                    {
                        userIdentity = _identityService.GetIdentityFromName(new FQName(userName), IdentityType.User, null);
                    }

                    if (userIdentity != null)
                    {
                        containers = _identityService.GetIdentityContainers(userIdentity, IdentitySearchOptions.IncludeGroups | IdentitySearchOptions.IncludeRoles);
                    }

                    // When the list holds at least one group it is returned as read. When it holds
                    // none (only roles, or empty) and the identity's container cache status is
                    // NotFound, containers are resolved with WaitForUpdatedResults and read again.
                    // Example: a list with two roles and status NotFound triggers one resolve and
                    // one re-read; the same list with any other status is returned unchanged.
                    if (containers != null)
                    {
                        // resolve containers, if they don't exist already
                        bool containerResolved = false;
                        foreach (ICachedIdentity container in containers)
                        {
                            if (container.Type == IdentityType.Group)
                            {
                                containerResolved = true;
                                break;
                            }
                        }

                        if (!containerResolved)
                        {
                            if (userIdentity.ContainersCacheStatus == IdentityCacheStatus.NotFound)
                            {
                                _identityService.ResolveIdentity(userIdentity, IdentityResolveOptions.Containers | IdentityResolveOptions.WaitForUpdatedResults);
                                containers = _identityService.GetIdentityContainers(userIdentity, IdentitySearchOptions.IncludeGroups | IdentitySearchOptions.IncludeRoles);
                            }
                        }
                    }

                    ImpersonateSessionUser();
                }
                return containers;
            }
            catch (Exception ex)
            {
                LogError("GetUserContainers", ex, Message.GetUserContainersError);
                throw;
            }
        }

        /// <summary>
        /// Ends impersonation of the session user. Outside a session, or without a security
        /// manager, it does nothing, so callers may call it unconditionally.
        /// </summary>
        private void RevertToSelf()
        {
            if (_runningInSession && (_securityManager != null))
            {
                _securityManager.RevertSessionUserToSelf(_sessionCookie);
            }
        }

        /// <summary>
        /// Counterpart of RevertToSelf; the two calls are always paired around store or identity
        /// service work.
        /// </summary>
        private void ImpersonateSessionUser()
        {
            if (_runningInSession && (_securityManager != null))
            {
                _securityManager.ImpersonateSessionUser(_sessionCookie);
            }
        }
        #endregion

        #region Logging

        /// <summary>
        /// The "s" format gives a sortable timestamp such as 2000-01-31T13:45:00, so file times
        /// from different servers sort correctly as text.
        /// </summary>
        private void LogAssemblyInformation(string method)
        {
            if (_assemblyInfoParameters == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                string location = assembly.Location;
                string assemblyName = assembly.GetName().Name;
                string assemblyVersion = FileVersionInfo.GetVersionInfo(location).FileVersion;
                string assemblyLastModified = File.GetLastWriteTime(location).ToString("s");
                _assemblyInfoParameters = new string[] { assemblyName, assemblyVersion, assemblyLastModified };
            }
            LogMessage(method, Message.DisplayAssemblyInformation, _assemblyInfoParameters);
        }

        /// <summary>
        /// Turns the arguments into strings and forwards them with the message id as a long. Every
        /// exception is swallowed, so logging never breaks the operation that called it, and
        /// nothing is written before Init has set the logger.
        /// </summary>
        private void LogMessage(string method, Message message, params object[] arguments)
        {
            try
            {
                string[] args = LogConvertToStrings(arguments);
                if (_logger != null)
                {
                    _logger.LogMessage(TYPE + "." + method, (long)message, args);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds one error line, optionally appends it with exception details to the error file,
        /// then sends it to the logger. Like LogMessage it swallows every exception, so a failure
        /// while logging never replaces the error being reported.
        /// </summary>
        private void LogError(string method, Exception exception, Message message, params object[] arguments)
        {
            try
            {
                string[] args = LogConvertToStrings(arguments);
                // The enum is formatted by name and the arguments are joined with ", ". Example:
                // method "Init", message InitFailed and arguments {"x", "y"} give
                // "...Source:<TYPE.Init> Message=<InitFailed> Arguments=<x, y>".
                string messageString = string.Format("{0}: [ERR] Source:<{1}.{2}> Message=<{3}> Arguments=<{4}>", DateTime.Now.ToString("s"), TYPE, method, message, string.Join(", ", args));

                // The file write depends only on configuration, not on whether the logger is set.
                if (Configuration.Settings.ErrorLoggingEnabled)
                {
                    StringBuilder exMessage = new StringBuilder();
                    exMessage.AppendLine();
                    exMessage.Append(DateTime.Now.ToString("o"));
                    exMessage.Append(": ");
                    exMessage.AppendLine(messageString);
                    if (exception != null)
                    {
                        // For a SqlException each SqlError gets its own line with server, number,
                        // procedure, line and message, followed by the full exception text.
                        if (exception is SqlException sx)
                        {
                            foreach (SqlError error in sx.Errors)
                            {
                                exMessage.Append("SQL Error - Server: ");
                                exMessage.Append(error.Server);
                                exMessage.Append(" Number: ");
                                exMessage.Append(error.Number);
                                exMessage.Append(" Procedure: ");
                                exMessage.Append(error.Procedure);
                                exMessage.Append(" LineNumber: ");
                                exMessage.Append(error.LineNumber);
                                exMessage.Append(" Message:");
                                exMessage.AppendLine(error.Message);
                            }
                        }

                        exMessage.AppendLine(exception.ToString());
                    }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'WindowsIdentity.Impersonate(nint)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                    // Impersonating IntPtr.Zero reverts to the process identity while the using
                    // block runs, so the error file is written with the service account rather
                    // than the session user.
                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'WindowsIdentity.Impersonate(nint)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                    {
                        // Synchronous writing of the error log, so messages don't get garbled
                        lock (_logger)
                        {
                            // Falls back to the bare file name when the configured directory does
                            // not exist; the directory is never created here.
                            if (Directory.Exists(Configuration.Settings.ErrorLoggingPath))
                            {
                                File.AppendAllText(Path.Combine(Configuration.Settings.ErrorLoggingPath, ERROR_FILE), exMessage.ToString());
                            }
                            else
                            {
                                File.AppendAllText(ERROR_FILE, exMessage.ToString());
                            }
                        }
                    }
                }

                // The logger receives the original exception object, while the file receives its
                // text.
                if (_logger != null)
                {
                    _logger.LogExceptionMsg(TYPE + "." + method, (long)message, args, exception);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps a params array to strings for the logger. A null array stays null, a null element
        /// becomes the text "null", strings pass through unchanged and anything else uses ToString.
        /// Example: {null, 5, "x"} becomes {"null", "5", "x"}.
        /// </summary>
        private static string[] LogConvertToStrings(object[] arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            string[] args = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                {
                    args[i] = "null";
                }
                else if (arguments[i] is string s)
                {
                    args[i] = s;
                }
                else
                {
                    args[i] = arguments[i].ToString();
                }
            }
            return args;
        }
        #endregion

        #region Cache handling

        /// <summary>
        /// Creates a new <see cref="ArchiveX"/> instance and updates it with the binary version.
        /// </summary>
        internal static ArchiveX CreateAx()
        {
            ArchiveX ax = new ArchiveX();
            ax.AddVersion(VERSION);
            return ax;
        }

        /// <summary>
        /// Reads archived data from an <see cref="ArchiveX"/> instance.
        /// </summary>
        internal static byte[] GetData(ArchiveX ax)
        {
            // Copies only the first Position bytes, because the archive's Buffer may be longer
            // than the data written. Example: with Position 120 the result is exactly 120 bytes,
            // whatever the buffer's length.
            byte[] buffer = new byte[ax.Position];
            Buffer.BlockCopy(ax.Buffer, 0, buffer, 0, ax.Position);
            return buffer;
        }

        /// <summary>
        /// Rebuilds the shared control type cache when it is missing or expired. The second check
        /// inside the lock stops several threads that saw an expired cache from each rebuilding it.
        /// The new cache is filled by Refresh before it is published, so readers never see an empty
        /// replacement.
        /// </summary>
        internal void EnsureControlTypeCache()
        {
            if ((ControlType.Cache == null) || ControlType.Cache.IsExpired)
            {
                lock (_syncControlType)
                {
                    // Check again to make sure another thread did not already create the cache 
                    if ((ControlType.Cache == null) || ControlType.Cache.IsExpired)
                    {
                        // Entries expire after CacheTimeout seconds. Each control type is keyed by
                        // Guid with its Name as alternate key, and the OrdinalIgnoreCase comparer
                        // is passed so name lookups ignore case.
                        Cache<Guid, string, ControlType> controlTypeCache = new Cache<Guid, string, ControlType>(
                            TimeSpan.FromSeconds(Configuration.Settings.CacheTimeout), () =>
                            {
                                // The loader runs on the instance that built the cache, so it uses
                                // that instance's session user and impersonation. It asks the
                                // store for all control types with no culture and no platform.
                                if (_store.IsIntegrated)
                                {
                                    RevertToSelf();
                                }

                                ControlTypeCollection controlTypes = _store.GetControlTypes(GetSessionUserName(), null, null);
                                if (_store.IsIntegrated)
                                {
                                    ImpersonateSessionUser();
                                }

                                List<CacheEntry<Guid, string, ControlType>> cacheEntries = new List<CacheEntry<Guid, string, ControlType>>();
                                foreach (var item in controlTypes)
                                {
                                    cacheEntries.Add(new CacheEntry<Guid, string, ControlType> { Key = item.Guid, AlternateKey = item.Name, Item = item });
                                    //Get ControlTypeProperties to load into object when translation is enabled.
                                    //We need to do that here, so that they exist in cache and are avaliable for translation (no "N+1 problem").
                                    if (Features.UserTranslationEnabled() || Features.SystemTranslationEnabled())
                                    {
                                        var temp = item.ControlTypeProperties;
                                    }
                                }
                                return cacheEntries;
                            }, true, null, StringComparer.OrdinalIgnoreCase);

                        // Loads entries now, while still holding the lock, instead of leaving the
                        // first reader to load them.
                        controlTypeCache.Refresh();

                        ControlType.Cache = controlTypeCache;
                    }
                }
            }
        }

        /// <summary>
        /// Same double-checked rebuild as the control type cache, for themes. Entries are keyed by
        /// Guid with Name as alternate key, and the loader asks the store for themes with no
        /// culture. Unlike control types, no extra properties are preloaded.
        /// </summary>
        private void EnsureThemeCache()
        {
            if ((Theme.Cache == null) || Theme.Cache.IsExpired)
            {
                lock (_syncTheme)
                {
                    // Check again to make sure another thread did not already create the cache 
                    if ((Theme.Cache == null) || Theme.Cache.IsExpired)
                    {
                        Cache<Guid, string, Theme> themeCache = new Cache<Guid, string, Theme>(
                            TimeSpan.FromSeconds(Configuration.Settings.CacheTimeout), () =>
                            {
                                if (_store.IsIntegrated)
                                {
                                    RevertToSelf();
                                }

                                ThemeCollection themes = _store.GetThemes(GetSessionUserName(), null);
                                if (_store.IsIntegrated)
                                {
                                    ImpersonateSessionUser();
                                }

                                List<CacheEntry<Guid, string, Theme>> cacheEntries = new List<CacheEntry<Guid, string, Theme>>();
                                foreach (var item in themes)
                                {
                                    cacheEntries.Add(new CacheEntry<Guid, string, Theme> { Key = item.Guid, AlternateKey = item.Name, Item = item });
                                }
                                return cacheEntries;
                            }, true, null, StringComparer.OrdinalIgnoreCase);

                        themeCache.Refresh();

                        Theme.Cache = themeCache;
                    }
                }
            }
        }
        #endregion

        #region Public server methods
        //----------------------- MAIL -----------------------

        public void SendEmail(byte[] parameters)
        {
            MessageBusMessage message = new MessageBusMessage(MailMessage.Deserialize(parameters));

            if (_messageBusService == null)
            {
                if (_serviceMarshalling.IsServiceHosted(MESSAGE_BUS_SERVICE))
                {
                    _messageBusService = (IMessageBusService)_serviceMarshalling.GetHostedService(MESSAGE_BUS_SERVICE);
                }
                else
                {
                    throw new ApplicationException(Error.MessageBusServiceNotHosted);
                }
            }
            RevertToSelf();
            _messageBusService.Send(message);
            ImpersonateSessionUser();
        }

        //----------------------- GET -----------------------

        public byte[] GetControlTypes(string culture, string platform)
        {
            try
            {
                string userName = GetSessionUserName();

                LogMessage("GetControlTypes(string culture, string platform)", Message.GetControlTypes, userName, culture);

                ControlTypeCollection controlTypes;

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                    controlTypes = _store.GetControlTypes(userName, culture, platform);
                    ImpersonateSessionUser();
                }
                else
                {
                    controlTypes = _store.GetControlTypes(userName, culture, platform);
                }

                if (controlTypes != null)
                {
                    ArchiveX ax = new ArchiveX();
                    controlTypes.Save(ax);
                    ax.Update();

                    LogMessage("GetControlTypes(string culture, string platform)", Message.GetControlTypesDone, userName, culture, controlTypes.Count);
                    return GetData(ax);
                }
                LogMessage("GetControlTypes(string culture, string platform)", Message.GetControlTypesNotFound, userName, culture);

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetControlTypes(string culture, string platform)", sx, Message.GetControlTypesSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetControlTypes(string culture, string platform)", ex, Message.GetControlTypesError);
                throw;
            }
        }

        /// <summary>
        /// Guid lookup: the name is passed as null so the shared implementation selects by guid.
        /// </summary>
        public byte[] GetFormAx(string culture, Guid guid, int version, string state, bool loadViews)
        {
            return GetFormAx(culture, guid, null, version, state, loadViews);
        }

        /// <summary>
        /// Name lookup: the guid is passed as Guid.Empty and the name selects the form.
        /// </summary>
        public byte[] GetFormAx(string culture, string name, int version, string state, bool loadViews)
        {
            return GetFormAx(culture, Guid.Empty, name, version, state, loadViews);
        }

        /// <summary>
        /// Loads the form with global rules applied, partial extended rules dropped, system events
        /// merged, execute rights enforced and translation on. The archive holds the form saved for
        /// stateName, then the loadViews flag, then the views only when the flag is true, so a
        /// reader must read the flag to know whether views follow. Example: loadViews false gives
        /// form data followed by one false value.
        /// </summary>
        private byte[] GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)
        {
            try
            {
                string userName = GetSessionUserName();
                Form form = GetForm(culture, guid, name, version, true, false, true, false, true);

                if (form != null)
                {
                    ArchiveX ax = new ArchiveX();
                    form.Save(ax, stateName);
                    ax.AddBool(loadViews);
                    if (loadViews)
                    {
                        form.Views.Save(ax);
                    }
                    ax.Update();

                    LogMessage("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", Message.GetFormDone, userName, culture, form.Guid);
                    return GetData(ax);
                }
                else if (name == null)
                {
                    LogMessage("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", Message.GetFormNotFound, userName, culture, guid);
                }
                else
                {
                    LogMessage("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", Message.GetFormNotFound, userName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                if (name == null)
                {
                    LogError("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", sx, Message.GetFormSqlError, guid.ToString());
                }
                else
                {
                    LogError("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", sx, Message.GetFormSqlError, name);
                }
                throw;
            }
            catch (Exception ex)
            {
                if (name == null)
                {
                    LogError("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", ex, Message.GetFormError, guid.ToString());
                }
                else
                {
                    LogError("GetFormAx(string culture, Guid guid, string name, int version, string stateName, bool loadViews)", ex, Message.GetFormError, name);
                }
                throw;
            }
        }

        /// <summary>
        /// XML definition of a form by guid. The last two options default to dropping partial
        /// extended rules and merging system events.
        /// </summary>
        public string GetFormDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules = false, bool mergeSystemEvents = true)
        {
            return GetFormDefinition(culture, guid, null, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents);
        }

        public string GetFormDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules = false, bool mergeSystemEvents = true)
        {
            return GetFormDefinition(culture, Guid.Empty, name, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents);
        }

        /// <summary>
        /// Unlike GetFormAx, this call ignores execute rights and skips translation, so the XML
        /// holds the form as stored, with the chosen global rule options applied.
        /// </summary>
        private string GetFormDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            try
            {
                string userName = GetSessionUserName();
                Form form = GetForm(culture, guid, name, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents, true, false);

                if (form != null)
                {
                    string xmlString = form.ToXml();
                    // Log messages name the form when a non-empty name was given, otherwise use
                    // the guid text, along with the version.
                    LogMessage("GetFormDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetFormDone, userName, culture, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);

                    return xmlString;
                }
                LogMessage("GetFormDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetFormNotFound, userName, culture, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetFormDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx, Message.GetFormSqlError, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetFormDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", ex, Message.GetFormError, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);
                throw;
            }
        }

        /// <summary>
        /// Central form pipeline. It opens a logging scope, fetches by guid when the name is null
        /// or empty and by name otherwise, optionally applies global rules, optionally translates,
        /// and returns the form or null. The finally block closes the scope on every path,
        /// including exceptions. SQL errors go through HandleSqlException, which may replace them
        /// with an authorization exception.
        /// </summary>
        private Form GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)
        {
            SmartFormLogger logger = new SmartFormLogger(EnvironmentGuid);

            FormLoggingScope formScope = null;

            Form form = null;
            try
            {
                string userName = GetSessionUserName();
                formScope = logger.GetFormStart(CurrentServerId, userName);

                if (string.IsNullOrEmpty(name))
                {
                    LogMessage("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", Message.GetForm, userName, culture, guid, version);
                    form = GetFormInternal(culture, guid, version, ignoreExecuteRights);
                }
                else
                {
                    LogMessage("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", Message.GetForm, userName, culture, name, version);
                    form = GetFormInternal(culture, name, version, ignoreExecuteRights);
                }

                if (applyGlobalRules && (form != null))
                {
                    // The form's own Views collection is passed as the view cache, so views
                    // already attached to the form are reused by the rule helper instead of being
                    // read again. Form lookups start from an empty collection.
                    ApplyGlobalRules(culture, form, keepPartialExtendedRules, form.Views, new FormCollection(), mergeSystemEvents, ignoreExecuteRights);
                }

                // Translate the form.
                if (form != null && translate)
                {
                    // The control type cache is checked again just before translating, because it
                    // may have expired since the fetch and the cached control types are what
                    // translation works with.
                    EnsureControlTypeCache();
                    TranslationServiceManager.Instance.Translate(form, culture);
                }

                if (form != null)
                {
                    return form;

                }
                if (name == null)
                {
                    LogMessage("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", Message.GetFormNotFound, userName, culture, guid);
                }
                else
                {
                    LogMessage("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", Message.GetFormNotFound, userName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                // HandleSqlException always throws, either a mapped exception or the original
                // SqlException, so callers receive the mapped exception when there is one.
                HandleSqlException("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", sx);
                throw;
            }
            catch (Exception ex)
            {
                if (name == null)
                {
                    LogError("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", ex, Message.GetFormError, guid.ToString());
                }
                else
                {
                    LogError("GetForm(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)", ex, Message.GetFormError, name);
                }
                throw;
            }
            finally
            {
                if (formScope != null)
                {
                    // Closes the scope with whatever is known. The guid is the loaded form's or
                    // else the requested one, the name is the form's, then the requested name,
                    // then empty, and IsSystem is false when no form was loaded.
                    logger.GetFormStop(formScope, form?.Guid ?? guid, form?.Name ?? name ?? string.Empty, form?.IsSystem ?? false);
                }
            }
        }

        /// <summary>
        /// Rejects a null array before any work; the name array is passed as null so only guids
        /// select forms.
        /// </summary>
        public byte[] GetFormsAx(string culture, Guid[] guids, bool applyGlobalRules)
        {
            ThrowHelper.CheckNull("guids", guids);
            return GetForms(culture, guids, null, applyGlobalRules, false);
        }

        public byte[] GetFormsAx(string culture, string[] names, bool applyGlobalRules)
        {
            ThrowHelper.CheckNull("names", names);
            return GetForms(culture, null, names, applyGlobalRules, false);
        }

        /// <summary>
        /// Loads several forms in one store call. When global rules are requested, every loaded
        /// form is first added to the form cache, so rules on one form can find the others without
        /// another store read. One view cache is shared across all forms, so views loaded for one
        /// form are reused for the next, and each form is translated after its rules. Translation
        /// happens only on that path. When nothing is found, a serialized empty collection is
        /// returned, never null.
        /// </summary>
        private byte[] GetForms(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRule)
        {
            try
            {
                string userName = GetSessionUserName();
                // The logged count comes from the guid array when present, otherwise from the name
                // array. The public overloads ensure exactly one of them is non-null.
                LogMessage("GetFormsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRule)", Message.GetForms, userName, culture, guids != null ? guids.Length : names.Length);

                FormCollection forms = GetFormsInternal(culture, guids, names);

                if (forms != null && forms.Count > 0)
                {
                    if (applyGlobalRules)
                    {
                        FormCollection cache = new FormCollection();
                        ViewCollection cacheView = new ViewCollection();

                        //We add all the forms in the cache, so that newly created views
                        //can be found in the cache for the second pass
                        foreach (Form form in forms)
                        {
                            cache.Add(form);
                        }
                        // The control type cache is checked once before the loop, not for each
                        // form.
                        EnsureControlTypeCache();
                        foreach (Form form in forms)
                        {
                            ApplyGlobalRules(culture, form, keepPartialExtendedRule, cacheView, cache, true);
                            TranslationServiceManager.Instance.Translate(form, culture);
                        }
                    }

                    ArchiveX ax = new ArchiveX();
                    forms.Save(ax);
                    ax.Update();

                    LogMessage("GetFormsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRule)", Message.GetFormsDone, userName, culture, forms.Count);

                    return GetData(ax);
                }
                // The empty result is still a valid archive of an empty collection, so clients can
                // deserialize it the same way as a full result.
                LogMessage("GetFormsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRule)", Message.GetFormsNotFound, userName, culture);

                {
                    ArchiveX ax = new ArchiveX();
                    forms = new FormCollection();
                    forms.Save(ax);
                    ax.Update();
                    return GetData(ax);
                }
            }
            catch (SqlException sx)
            {
                LogError("GetFormsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRule)", sx, Message.GetFormsSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetFormsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRule)", ex, Message.GetFormsError);
                throw;
            }
        }

        /// <summary>
        /// Warms the theme and control type caches, then reads one form by guid under the service
        /// identity when the store is integrated. The rule provider also calls this to load forms
        /// referenced by global rules.
        /// </summary>
        private Form GetFormInternal(string culture, Guid guid, int version, bool ignoreExecuteRights)
        {
            EnsureThemeCache();
            EnsureControlTypeCache();

            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            // The user name usually comes from _sessionUser. On the first call of a session it is
            // resolved here, while reverted to the service identity.
            Form form = _store.GetForm(GetSessionUserName(), culture, guid, version, ignoreExecuteRights);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return form;
        }

        /// <summary>
        /// Same as the guid overload, but the form is selected by name.
        /// </summary>
        private Form GetFormInternal(string culture, string name, int version, bool ignoreExecuteRights)
        {
            EnsureThemeCache();
            EnsureControlTypeCache();

            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            Form form = _store.GetForm(GetSessionUserName(), culture, name, version, ignoreExecuteRights);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return form;
        }

        /// <summary>
        /// Bulk counterpart used by GetForms; either array may be null and is passed to the store
        /// as given.
        /// </summary>
        internal FormCollection GetFormsInternal(string culture, Guid[] guids, string[] names)
        {
            EnsureThemeCache();
            EnsureControlTypeCache();

            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            FormCollection form = _store.GetForms(GetSessionUserName(), culture, guids, names);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return form;
        }

        /// <summary>
        /// Guid lookup of a serialized style profile; the name is passed as null.
        /// </summary>
        public byte[] GetStyleProfileAx(string culture, Guid guid, int version)
        {
            return GetStyleProfileAx(culture, guid, null, version);
        }

        /// <summary>
        /// Name lookup of a serialized style profile; the guid is passed as Guid.Empty.
        /// </summary>
        public byte[] GetStyleProfileAx(string culture, string name, int version)
        {
            return GetStyleProfileAx(culture, Guid.Empty, name, version);
        }

        /// <summary>
        /// Serializes the profile from GetStyleProfile into a fresh archive, or returns null when
        /// none is found. Errors are logged with the guid when no name was given, otherwise with
        /// the name, and rethrown.
        /// </summary>
        private byte[] GetStyleProfileAx(string culture, Guid guid, string name, int version)
        {
            try
            {
                string userName = GetSessionUserName();
                StyleProfile styleProfile = GetStyleProfile(culture, guid, name, version);

                if (styleProfile != null)
                {
                    ArchiveX ax = new ArchiveX();
                    styleProfile.Save(ax);
                    ax.Update();

                    LogMessage("GetStyleProfileAx(string culture, Guid guid, string name, int version)", Message.GetStyleProfileDone, userName, culture, styleProfile.Guid);
                    return GetData(ax);
                }
                else if (name == null)
                {
                    LogMessage("GetStyleProfileAx(string culture, Guid guid, string name, int version)", Message.GetStyleProfileNotFound, userName, culture, guid);
                }
                else
                {
                    LogMessage("GetStyleProfileAx(string culture, Guid guid, string name, int version)", Message.GetStyleProfileNotFound, userName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                if (name == null)
                {
                    LogError("GetStyleProfileAx(string culture, Guid guid, string name, int version)", sx, Message.GetStyleProfileSqlError, guid.ToString());
                }
                else
                {
                    LogError("GetStyleProfileAx(string culture, Guid guid, string name, int version)", sx, Message.GetStyleProfileSqlError, name);
                }
                throw;
            }
            catch (Exception ex)
            {
                if (name == null)
                {
                    LogError("GetStyleProfileAx(string culture, Guid guid, string name, int version)", ex, Message.GetStyleProfileError, guid.ToString());
                }
                else
                {
                    LogError("GetStyleProfileAx(string culture, Guid guid, string name, int version)", ex, Message.GetStyleProfileError, name);
                }
                throw;
            }
        }

        /// <summary>
        /// JSON definition of a style profile selected by name.
        /// </summary>
        public string GetStyleProfileDefinition(string culture, string name, int version)
        {
            return GetStyleProfileDefinition(culture, Guid.Empty, name, version);
        }

        /// <summary>
        /// Passes string.Empty rather than null as the name. GetStyleProfile still selects by guid
        /// because it tests with IsNullOrEmpty.
        /// </summary>
        public string GetStyleProfileDefinition(string culture, Guid guid, int version)
        {
            return GetStyleProfileDefinition(culture, guid, string.Empty, version);
        }

        /// <summary>
        /// Same lookup as GetStyleProfileAx, but it returns the profile's JSON text. Log messages
        /// identify it by name when non-empty, otherwise by guid, together with the version.
        /// </summary>
        private string GetStyleProfileDefinition(string culture, Guid guid, string name, int version)
        {
            try
            {
                string userName = GetSessionUserName();
                StyleProfile styleProfile = GetStyleProfile(culture, guid, name, version);

                if (styleProfile != null)
                {
                    string json = styleProfile.ToJson();
                    LogMessage("GetStyleProfileDefinition(string culture, Guid guid, string name, int version)", Message.GetStyleProfileDone, userName, culture, (string.IsNullOrEmpty(name)) ? guid.ToString() : name, version);

                    return json;
                }
                LogMessage("GetStyleProfileDefinition(string culture, Guid guid, string name, int version)", Message.GetStyleProfileNotFound, userName, culture, (string.IsNullOrEmpty(name)) ? guid.ToString() : name, version);

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetStyleProfileDefinition(string culture, Guid guid, string name, int version)", sx, Message.GetStyleProfileSqlError, (string.IsNullOrEmpty(name)) ? guid.ToString() : name, version);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetStyleProfileDefinition(string culture, Guid guid, string name, int version)", ex, Message.GetStyleProfileError, (string.IsNullOrEmpty(name)) ? guid.ToString() : name, version);
                throw;
            }
        }

        /// <summary>
        /// Selects by name when it is non-empty, otherwise by guid, and returns the profile or
        /// null. Unlike forms and views, no caches are warmed and no logging scope is opened. SQL
        /// errors go through HandleSqlException, and other errors are logged and rethrown.
        /// </summary>
        private StyleProfile GetStyleProfile(string culture, Guid guid, string name, int version)
        {
            SmartFormLogger logger = new SmartFormLogger(EnvironmentGuid);

            StyleProfile styleProfile = null;
            try
            {
                string userName = GetSessionUserName();

                if (string.IsNullOrEmpty(name))
                {
                    LogMessage("GetStyleProfile(string culture, Guid guid, string name, int version)", Message.GetStyleProfile, userName, culture, guid, version);
                    styleProfile = GetStyleProfileInternal(culture, guid, version);
                }
                else
                {
                    LogMessage("GetStyleProfile(string culture, Guid guid, string name, int version)", Message.GetStyleProfile, userName, culture, name, version);
                    styleProfile = GetStyleProfileInternal(culture, name, version);
                }

                if (styleProfile != null)
                {
                    return styleProfile;
                }
                if (name == null)
                {
                    LogMessage("GetStyleProfile(string culture, Guid guid, string name, int version)", Message.GetStyleProfileNotFound, userName, culture, guid);
                }
                else
                {
                    LogMessage("GetStyleProfile(string culture, Guid guid, string name, int version)", Message.GetStyleProfileNotFound, userName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                HandleSqlException("GetStyleProfile(string culture, Guid guid, string name, int version)", sx);
                throw;
            }
            catch (Exception ex)
            {
                if (name == null)
                {
                    LogError("GetStyleProfile(string culture, Guid guid, string name, int version)", ex, Message.GetStyleProfileError, guid.ToString());
                }
                else
                {
                    LogError("GetStyleProfile(string culture, Guid guid, string name, int version)", ex, Message.GetStyleProfileError, name);
                }
                throw;
            }
        }

        /// <summary>
        /// Rejects a null guid array; names are passed as null.
        /// </summary>
        public byte[] GetStyleProfilesAx(string culture, Guid[] guids)
        {
            ThrowHelper.CheckNull("guids", guids);
            return GetStyleProfiles(culture, guids, null);
        }

        /// <summary>
        /// Rejects a null name array; guids are passed as null.
        /// </summary>
        public byte[] GetStyleProfilesAx(string culture, string[] names)
        {
            ThrowHelper.CheckNull("names", names);
            return GetStyleProfiles(culture, null, names);
        }

        /// <summary>
        /// Loads several style profiles in one store call and serializes them. An empty or null
        /// result still yields a serialized empty collection rather than null, matching GetForms.
        /// </summary>
        private byte[] GetStyleProfiles(string culture, Guid[] guids, string[] names)
        {
            try
            {
                string userName = GetSessionUserName();
                LogMessage("GetStyleProfilesAx(string culture, Guid[] guids, string[] names)", Message.GetStyleProfiles, userName, culture, guids != null ? guids.Length : names.Length);

                StyleProfileCollection styleProfiles = GetStyleProfilesInternal(culture, guids, names);

                if (styleProfiles != null && styleProfiles.Count > 0)
                {
                    ArchiveX ax = new ArchiveX();
                    styleProfiles.Save(ax);
                    ax.Update();

                    LogMessage("GetStyleProfilesAx(string culture, Guid[] guids, string[] names)", Message.GetStyleProfilesDone, userName, culture, styleProfiles.Count);
                    return GetData(ax);
                }
                LogMessage("GetStyleProfilesAx(string culture, Guid[] guids, string[] names)", Message.GetStyleProfilesNotFound, userName, culture);

                {
                    ArchiveX ax = new ArchiveX();
                    styleProfiles = new StyleProfileCollection();
                    styleProfiles.Save(ax);
                    ax.Update();
                    return GetData(ax);
                }
            }
            catch (SqlException sx)
            {
                LogError("GetStyleProfilesAx(string culture, Guid[] guids, string[] names)", sx, Message.GetStyleProfilesSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetStyleProfilesAx(string culture, Guid[] guids, string[] names)", ex, Message.GetStyleProfilesError);
                throw;
            }
        }

        /// <summary>
        /// Store read for one profile by guid, wrapped in revert and impersonate when the store is
        /// integrated.
        /// </summary>
        private StyleProfile GetStyleProfileInternal(string culture, Guid guid, int version)
        {
            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            StyleProfile form = _store.GetStyleProfile(GetSessionUserName(), culture, guid, version);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return form;
        }

        /// <summary>
        /// Store read for one profile by name, with the same identity switching.
        /// </summary>
        private StyleProfile GetStyleProfileInternal(string culture, string name, int version)
        {
            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            StyleProfile form = _store.GetStyleProfile(GetSessionUserName(), culture, name, version);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return form;
        }

        /// <summary>
        /// Bulk store read for style profiles; either array may be null.
        /// </summary>
        internal StyleProfileCollection GetStyleProfilesInternal(string culture, Guid[] guids, string[] names)
        {
            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            StyleProfileCollection form = _store.GetStyleProfiles(GetSessionUserName(), culture, guids, names);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return form;
        }

        /// <summary>
        /// Reads the culture's validation patterns and serializes the collection. The count is
        /// logged on completion, and errors are logged under their own ids and rethrown.
        /// </summary>
        public byte[] GetValidationPatterns(string culture)
        {
            try
            {
                string userName = GetSessionUserName();

                LogMessage("GetValidationPatterns(string culture)", Message.GetValidationPatterns, userName, culture);

                ValidationPatternCollection validationPatterns;

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                    validationPatterns = _store.GetValidationPatterns(userName, culture);
                    ImpersonateSessionUser();
                }
                else
                {
                    validationPatterns = _store.GetValidationPatterns(userName, culture);
                }

                ArchiveX ax = new ArchiveX();
                validationPatterns.Save(ax);
                ax.Update();

                LogMessage("GetValidationPatterns(string culture)", Message.GetValidationPatternsDone, userName, culture, validationPatterns.Count);
                return GetData(ax);
            }
            catch (SqlException sx)
            {
                LogError("GetValidationPatterns(string culture)", sx, Message.GetValidationPatternsSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetValidationPatterns(string culture)", ex, Message.GetValidationPatternsError);
                throw;
            }
        }

        /// <summary>
        /// Store read for one view by guid. Only the control type cache is warmed, never the theme
        /// cache. The rule provider uses this to load views referenced by global rules.
        /// </summary>
        private View GetViewInternal(string culture, Guid guid, int version, bool ignoreExecuteRights)
        {
            EnsureControlTypeCache();

            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            View view = _store.GetView(GetSessionUserName(), culture, guid, version, ignoreExecuteRights);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return view;
        }

        /// <summary>
        /// Store read for one view by name, with the same cache warm-up and identity switching.
        /// </summary>
        private View GetViewInternal(string culture, string name, int version, bool ignoreExecuteRights)
        {
            EnsureControlTypeCache();

            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            View view = _store.GetView(GetSessionUserName(), culture, name, version, ignoreExecuteRights);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return view;
        }

        /// <summary>
        /// Guid lookup with the caller choosing whether the view is translated.
        /// </summary>
        public byte[] GetViewAx(string culture, Guid guid, int version, string state, bool translate)
        {
            return GetViewAx(culture, guid, null, version, state, translate);
        }

        public byte[] GetViewAx(string culture, string name, int version, string state, bool translate)
        {
            return GetViewAx(culture, Guid.Empty, name, version, state, translate);
        }

        /// <summary>
        /// Four-argument overloads always translate the view.
        /// </summary>
        public byte[] GetViewAx(string culture, Guid guid, int version, string state)
        {
            return GetViewAx(culture, guid, null, version, state, true);
        }

        public byte[] GetViewAx(string culture, string name, int version, string state)
        {
            return GetViewAx(culture, Guid.Empty, name, version, state, true);
        }

        /// <summary>
        /// Loads the view with global rules applied, partial extended rules dropped, system events
        /// merged and execute rights enforced, then serializes it. A view that is not found is
        /// returned as null. Log and error messages use the guid and version, which stay Guid.Empty
        /// for name lookups.
        /// </summary>
        private byte[] GetViewAx(string culture, Guid guid, string name, int version, string state, bool translate)
        {
            try
            {
                string userName = GetSessionUserName();
                View view = GetView(culture, guid, name, version, true, false, true, false, translate);

                if (view != null)
                {
                    ArchiveX ax = new ArchiveX();
                    view.Save(ax);
                    ax.Update();

                    LogMessage("GetViewAx(string culture, Guid guid, string name, int version, string state, bool translate)", Message.GetViewDone, userName, culture, guid);
                    return GetData(ax);
                }
                LogMessage("GetViewAx(string culture, Guid guid, string name, int version, string state, bool translate)", Message.GetViewNotFound, userName, culture, guid);

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetViewAx(string culture, Guid guid, string name, int version, string state, bool translate)", sx, Message.GetViewSqlError, guid, version);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetViewAx(string culture, Guid guid, string name, int version, string state, bool translate)", ex, Message.GetViewError, guid, version);
                throw;
            }
        }

        /// <summary>
        /// XML definition of a view by guid; all rule options are supplied by the caller.
        /// </summary>
        public string GetViewDefinition(string culture, Guid guid, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            return GetViewDefinition(culture, guid, null, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents);
        }

        public string GetViewDefinition(string culture, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            return GetViewDefinition(culture, Guid.Empty, name, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents);
        }

        /// <summary>
        /// Execute rights are ignored and no translation is applied, mirroring GetFormDefinition.
        /// Messages name the view by name when given, otherwise by guid.
        /// </summary>
        private string GetViewDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)
        {
            try
            {
                string userName = GetSessionUserName();
                View view = GetView(culture, guid, name, version, applyGlobalRules, keepPartialExtendedRules, mergeSystemEvents, true, false);

                if (view != null)
                {
                    string xmlString = view.ToXml();
                    LogMessage("GetViewDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewDone, userName, culture, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);
                    return xmlString;
                }
                LogMessage("GetViewDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewNotFound, userName, culture, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);
                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetViewDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx, Message.GetViewSqlError, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetViewDefinition(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", ex, Message.GetViewError, string.IsNullOrEmpty(name) ? guid.ToString() : name, version);
                throw;
            }
        }

        /// <summary>
        /// Central view pipeline. It warms the control type cache, opens a logging scope, selects
        /// by guid or name, optionally applies global rules with fresh, empty view and form caches,
        /// optionally translates, and closes the scope in the finally block on every path. Unlike
        /// GetForm, SQL errors are only logged and rethrown here, without mapping to an
        /// authorization exception.
        /// </summary>
        private View GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents, bool ignoreExecuteRights, bool translate)
        {
            SmartFormLogger logger = new SmartFormLogger(EnvironmentGuid);
            ViewLoggingScope viewScope = null;

            View view = null;
            try
            {
                string userName = GetSessionUserName();

                EnsureControlTypeCache();
                viewScope = logger.GetViewStart(CurrentServerId, userName);

                if (string.IsNullOrEmpty(name))
                {
                    LogMessage("GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetView, userName, culture, guid, version);
                    view = GetViewInternal(culture, guid, version, ignoreExecuteRights);
                }
                else
                {
                    LogMessage("GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetView, userName, culture, name, version);
                    view = GetViewInternal(culture, name, version, ignoreExecuteRights);
                }

                if (applyGlobalRules && (view != null))
                {
                    ApplyGlobalRules(culture, view, keepPartialExtendedRules, new ViewCollection(), new FormCollection(), mergeSystemEvents);
                }

                // Translate the view after assembling it.
                if (view != null && translate == true)
                {
                    EnsureControlTypeCache();
                    TranslationServiceManager.Instance.Translate(view, culture);
                }

                if (view != null)
                {
                    return view;
                }
                if (name == null)
                {
                    LogMessage("GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewNotFound, userName, culture, guid);
                }
                else
                {
                    LogMessage("GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", Message.GetViewNotFound, userName, culture, name);
                }

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", sx, Message.GetViewSqlError, guid, version);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetView(string culture, Guid guid, string name, int version, bool applyGlobalRules, bool keepPartialExtendedRules, bool mergeSystemEvents)", ex, Message.GetViewError, guid, version);
                throw;
            }
            finally
            {
                if (viewScope != null)
                {
                    // Same fallback order as the form scope: the loaded view's guid and name, then
                    // the requested values, then an empty name.
                    logger.GetViewStop(viewScope, view?.Guid ?? guid, view?.Name ?? name ?? string.Empty, view?.IsSystem ?? false);
                }
            }
        }

        /// <summary>
        /// Rejects a null guid array; names are passed as null.
        /// </summary>
        public byte[] GetViewsAx(string culture, Guid[] guids, bool applyGlobalRules)
        {
            ThrowHelper.CheckNull("guids", guids);
            return GetViews(culture, guids, null, applyGlobalRules, false);
        }

        public byte[] GetViewsAx(string culture, string[] names, bool applyGlobalRules)
        {
            ThrowHelper.CheckNull("names", names);
            return GetViews(culture, null, names, applyGlobalRules, false);
        }

        /// <summary>
        /// Loads several views at once. With global rules, all views are added to the view cache
        /// first so rules can reuse them, and one form cache is shared across the loop; each view
        /// is then translated. Only a null result takes the not-found path, so an empty collection
        /// is serialized through the main branch and logged as done with count 0.
        /// </summary>
        private byte[] GetViews(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRules)
        {
            try
            {
                string userName = GetSessionUserName();
                LogMessage("GetViewsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRules)", Message.GetViews, userName, culture, guids != null ? guids.Length : names.Length);

                ViewCollection views = GetViewsInternal(culture, guids, names);

                if (views != null)
                {
                    if (applyGlobalRules)
                    {
                        FormCollection cache = new FormCollection();
                        ViewCollection cacheView = new ViewCollection();
                        
                        //We add all the views in the cache, so that newly created forms
                        //can be found in the cache for the second pass
                        foreach (View view in views)
                        {
                            cacheView.Add(view);
                        }
                        EnsureControlTypeCache();
                        foreach (View view in views)
                        {
                            ApplyGlobalRules(culture, view, keepPartialExtendedRules, cacheView, cache, true);
                            TranslationServiceManager.Instance.Translate(view, culture);
                        }
                    }

                    ArchiveX ax = new ArchiveX();
                    views.Save(ax);
                    ax.Update();

                    LogMessage("GetViewsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRules)", Message.GetViewsDone, userName, culture, views.Count);
                    return GetData(ax);
                }
                LogMessage("GetViewsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRules)", Message.GetViewsNotFound, userName, culture);

                {
                    ArchiveX ax = new ArchiveX();
                    views = new ViewCollection();
                    views.Save(ax);
                    ax.Update();
                    return GetData(ax);
                }
            }
            catch (SqlException sx)
            {
                LogError("GetViewsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRules)", sx, Message.GetViewsSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetViewsAx(string culture, Guid[] guids, string[] names, bool applyGlobalRules, bool keepPartialExtendedRules)", ex, Message.GetViewsError);
                throw;
            }
        }

        /// <summary>
        /// Bulk view read under the service identity, after warming the control type cache.
        /// </summary>
        internal ViewCollection GetViewsInternal(string culture, Guid[] guids, string[] names)
        {
            EnsureControlTypeCache();

            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            ViewCollection views = _store.GetViews(GetSessionUserName(), culture, guids, names);
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return views;
        }

        /// <summary>
        /// Reads themes straight from the store for the given culture; the shared theme cache is
        /// neither read nor refreshed here. A null result is returned as null.
        /// </summary>
        public byte[] GetThemesAx(string culture)
        {
            try
            {
                string userName = GetSessionUserName();

                LogMessage("GetThemesAx(string culture)", Message.GetThemes, userName, culture);

                ThemeCollection themes;

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                    themes = _store.GetThemes(userName, culture);
                    ImpersonateSessionUser();
                }
                else
                {
                    themes = _store.GetThemes(userName, culture);
                }

                if (themes != null)
                {
                    ArchiveX ax = new ArchiveX();
                    themes.Save(ax);
                    ax.Update();

                    LogMessage("GetThemesAx(string culture)", Message.GetThemesDone, userName, culture, themes.Count);
                    return GetData(ax);
                }
                LogMessage("GetThemesAx(string culture)", Message.GetThemesNotFound, userName, culture);

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetThemesAx(string culture)", sx, Message.GetThemesSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetThemesAx(string culture)", ex, Message.GetThemesError);
                throw;
            }
        }

        /// <summary>
        /// Profile of the current session user, including groups and roles.
        /// </summary>
        public byte[] GetUserProfileAx()
        {
            return GetUserProfileAx(null, true);
        }

        /// <summary>
        /// An empty or missing name falls back to the session user, which is null outside a
        /// session. It reads the stored profile, then merges identity properties and, when asked,
        /// containers before serializing. A profile missing from the store returns null without
        /// contacting the identity service.
        /// </summary>
        public byte[] GetUserProfileAx(string userName, bool includeContainers)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                {
                    userName = UserName;
                }

                LogMessage("GetUserProfile", Message.GetUserProfile, userName);

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                }
                User user = _store.GetUserProfile(userName);
                if (_store.IsIntegrated)
                {
                    ImpersonateSessionUser();
                }

                if (user != null)
                {
                    // Get custom profile properties
                    ICachedIdentity userIdentity = null;
                    // The identity starts as null, is filled by GetUserProperties and then reused
                    // by GetUserContainers, so the user is looked up by name only once.
                    IDictionary<string, object> customProperties = GetUserProperties(userName, ref userIdentity);

                    // Get containers (e.g. groups)
                    ICollection<ICachedIdentity> containers = includeContainers ? GetUserContainers(userName, ref userIdentity) : null;

                    // Only pairs with a non-empty key and a non-null value are added, and each
                    // value is stored as its ToString text.
                    if (customProperties != null && customProperties.Count > 0)
                    {
                        foreach (var propertyValuePair in customProperties)
                        {
                            if (!string.IsNullOrEmpty(propertyValuePair.Key) && propertyValuePair.Value != null)
                                user.Properties.Add(propertyValuePair.Key, propertyValuePair.Value.ToString());
                        }

                    }

                    // Groups and roles are added by fully qualified name. Containers of any other
                    // type are skipped.
                    if (containers != null && containers.Count > 0)
                    {
                        foreach (ICachedIdentity container in containers)
                        {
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

                    ArchiveX ax = new ArchiveX();
                    user.Save(ax);
                    ax.Update();

                    LogMessage("GetUserProfile", Message.GetUserProfileDone, userName);
                    return GetData(ax);
                }
                LogMessage("GetUserProfile", Message.GetUserProfileNotFound, userName);

                return null;
            }
            catch (SqlException sx)
            {
                LogError("GetUserProfile", sx, Message.GetUserProfileSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetUserProfile", ex, Message.GetUserProfileError);
                throw;
            }
        }

        /// <summary>
        /// The archive layout is a count followed by one name and one UTC timestamp per user.
        /// Example: two users give 2, name1, time1, name2, time2. The data does not depend on the
        /// session user.
        /// </summary>
        public byte[] GetUserVersionsAx()
        {
            try
            {
                LogMessage("GetUserVersionsAx", Message.GetUserVersions);

                IDictionary<string, DateTime> userVersions = GetUserVersions();
                ArchiveX ax = new ArchiveX();
                ax.AddInt32(userVersions.Count);
                foreach (var userVersion in userVersions)
                {
                    ax.AddString(userVersion.Key);
                    // Converted to UTC so every reader gets the same instant whatever the server's
                    // time zone.
                    ax.AddDateTime(userVersion.Value.ToUniversalTime());
                }
                ax.Update();

                LogMessage("GetUserVersionsAx", Message.GetUserVersionsDone, userVersions.Count);

                return GetData(ax);
            }
            catch (SqlException sx)
            {
                LogError("GetUserVersionsAx", sx, Message.SqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetUserVersionsAx", ex, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Store read of all user versions under the service identity when the store is integrated.
        /// </summary>
        internal IDictionary<string, DateTime> GetUserVersions()
        {
            if (_store.IsIntegrated)
            {
                RevertToSelf();
            }

            IDictionary<string, DateTime> userVersions = _store.GetUserVersions();
            if (_store.IsIntegrated)
            {
                ImpersonateSessionUser();
            }

            return userVersions;
        }

        /// <summary>
        /// Settings of one type for the session user within one context, serialized as a
        /// collection. The type is passed to the store as a plain int.
        /// </summary>
        public byte[] GetUserSettingsAx(int type, Guid context)
        {
            try
            {
                string userName = GetSessionUserName();

                LogMessage("GetUserSettingsAx(int type, Guid context, string name)", Message.GetUserSettings, userName, type, context);

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                }

                SettingCollection settings = _store.GetUserSettings(userName, type, context);
                if (_store.IsIntegrated)
                {
                    ImpersonateSessionUser();
                }

                ArchiveX ax = new ArchiveX();
                settings.Save(ax);
                ax.Update();

                LogMessage("GetUserSettingsAx(int type, Guid context, string name)", Message.GetUserSettingsDone, userName, type, context, settings.Count);
                return GetData(ax);
            }
            catch (SqlException sx)
            {
                LogError("GetUserSettingsAx(int type, Guid context, string name)", sx, Message.SqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetUserSettingsAx(int type, Guid context, string name)", ex, Message.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the store's value for one named setting. userName is declared outside the try so
        /// the catch blocks can log it; it is still null there if the name lookup itself failed.
        /// </summary>
        public string GetUserSetting(int type, Guid context, string name)
        {
            string userName = null;
            try
            {
                userName = GetSessionUserName();
                LogMessage("GetUserSetting(int type, Guid context, string name)", Message.GetUserSetting, userName, name);
                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                }

                string value = _store.GetUserSetting(userName, type, context, name);
                if (_store.IsIntegrated)
                {
                    ImpersonateSessionUser();
                }

                LogMessage("GetUserSetting(int type, Guid context, string name)", Message.GetUserSettingDone, userName, name);
                return value;
            }
            catch (SqlException sx)
            {
                LogError("GetUserSetting(int type, Guid context, string name)", sx, Message.GetUserSettingSqlError, userName, name);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetUserSetting(int type, Guid context, string name)", ex, Message.GetUserSettingError, userName, name);
                throw;
            }
        }

        /// <summary>
        /// Reads settings for several contexts in one store call; the int type is cast to
        /// SettingType. The archive holds the number of contexts, then for each context its guid
        /// followed by its saved setting collection. No start or done messages are logged.
        /// </summary>
        public byte[] GetUserSettingsForContexts(int type, Guid[] contexts)
        {
            string userName = null;

            try
            {
                userName = GetSessionUserName();

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                }

                IDictionary<Guid, SettingCollection> settings = _store.GetUserSettingsForContexts(userName, (SettingType)type, contexts);
                if (_store.IsIntegrated)
                {
                    ImpersonateSessionUser();
                }

                var ax = new ArchiveX();
                ax.AddInt32(settings.Count);
                foreach (var item in settings)
                {
                    ax.AddGuid(item.Key);
                    item.Value.Save(ax);
                }

                ax.Update();
                return GetData(ax);
            }
            catch (SqlException sx)
            {
                LogError("GetUserSettingsForContexts(int type, Guid context, string name)", sx, Message.SqlError, userName);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetUserSettingsForContexts(int type, Guid context, string name)", ex, Message.Error, userName);
                throw;
            }
        }

        /// <summary>
        /// Writes one named setting for the session user. The start message includes the value,
        /// while the done and error messages carry only user and name.
        /// </summary>
        public void SetUserSetting(int type, Guid context, string name, string value)
        {
            string userName = null;

            try
            {
                userName = GetSessionUserName();

                LogMessage("SetUserSetting(int type, Guid context, string name, string value)", Message.SetUserSetting, userName, name, value);

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                }
                _store.SetUserSetting(userName, type, context, name, value);
                if (_store.IsIntegrated)
                {
                    ImpersonateSessionUser();
                }

                LogMessage("SetUserSetting(int type, Guid context, string name, string value)", Message.SetUserSettingDone, userName, name);
            }
            catch (SqlException sx)
            {
                LogError("SetUserSetting(int type, Guid context, string name, string value)", sx, Message.SetUserSettingSqlError, userName, name);
                throw;
            }
            catch (Exception ex)
            {
                LogError("SetUserSetting(int type, Guid context, string name, string value)", ex, Message.SetUserSettingError, userName, name);
                throw;
            }
        }

        /// <summary>
        /// Reads the culture's formatting patterns and serializes them, following the same
        /// integrated-store pattern as GetValidationPatterns.
        /// </summary>
        public byte[] GetFormattingPatternsAx(string culture)
        {
            try
            {
                string userName = GetSessionUserName();

                LogMessage("GetFormattingPatternsAx(string culture)", Message.GetFormattingPatterns, userName);

                FormattingPatternCollection formattingPatterns;

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                    formattingPatterns = _store.GetFormattingPatterns(userName, culture);
                    ImpersonateSessionUser();
                }
                else
                {
                    formattingPatterns = _store.GetFormattingPatterns(userName, culture);
                }

                ArchiveX ax = new ArchiveX();
                formattingPatterns.Save(ax);
                ax.Update();

                LogMessage("GetFormattingPatternsAx(string culture)", Message.GetFormattingPatternsDone, userName, formattingPatterns.Count);
                return GetData(ax);
            }
            catch (SqlException sx)
            {
                LogError("GetFormattingPatternsAx(string culture)", sx, Message.GetFormattingPatternsSqlError);
                throw;
            }
            catch (Exception ex)
            {
                LogError("GetFormattingPatternsAx(string culture)", ex, Message.GetFormattingPatternsError);
                throw;
            }
        }

        /// <summary>
        /// Serializes the feature flags loaded during Init, with no store access, logging or error
        /// handling.
        /// </summary>
        public byte[] GetFeaturesAx()
        {
            ArchiveX ax = new ArchiveX();
            Features.Save(ax);
            ax.Update();
            return GetData(ax);
        }

        /// <summary>
        /// An empty ViewID raises an argument error before the try, so it is not logged. An empty
        /// action instance id, an empty subform id or a missing user returns false without querying
        /// the store. Example: outside a session the user name is null, so the result is false.
        /// Otherwise the store's answer is logged and returned.
        /// </summary>
        public bool CheckSubtypeExistsAx(Guid ActionInstanceID, Guid ViewID, Guid SubformID)
        {
            string userName = GetSessionUserName();
            if (ViewID.Equals(Guid.Empty))
            {
                ThrowHelper.ArgumentNull("ViewID");
            }

            //Fall back to false if we don't have enough informations to judge.
            if (ActionInstanceID.Equals(Guid.Empty) || SubformID.Equals(Guid.Empty) || string.IsNullOrEmpty(userName))
            {
                return false;
            }
            
            try
            {
                LogMessage("CheckSubtypeExistsAx(Guid ActionInstanceID, Guid ViewID, Guid SubformID)", Message.CheckSubtypeValidation, ActionInstanceID, ViewID, SubformID);

                if (_store.IsIntegrated)
                {
                    RevertToSelf();
                }
                bool valid = _store.CheckSubtypeExists(ActionInstanceID, ViewID, SubformID, userName);
                if (_store.IsIntegrated)
                {
                    ImpersonateSessionUser();
                }

                LogMessage("CheckSubtypeExistsAx(Guid ActionInstanceID, Guid ViewID, Guid SubformID)", Message.CheckSubtypeValidationDone, ActionInstanceID, ViewID, SubformID, valid);
                return valid;
            }
            catch (SqlException sx)
            {
                LogError("CheckSubtypeExistsAx(Guid ActionInstanceID, Guid ViewID, Guid SubformID)", sx, Message.CheckSubtypeValidationSqlError, ActionInstanceID, ViewID, SubformID);
                throw;
            }
            catch (Exception ex)
            {
                LogError("CheckSubtypeExistsAx(Guid ActionInstanceID, Guid ViewID, Guid SubformID)", ex, Message.CheckSubtypeValidationError, ActionInstanceID, ViewID, SubformID);
                throw;
            }
        }

        /// <summary>
        /// Returns the server's UTC time without touching the store or the session.
        /// </summary>
        public DateTime Ping()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Client errors with an exception go through LogError, so they reach the error file as
        /// well as the logger.
        /// </summary>
        public void LogClientError(string method, Exception exception)
        {
            LogError(method, exception, Message.GeneralError);
        }

        /// <summary>
        /// Text-only client errors go straight to the logger with the method text as given, without
        /// the TYPE prefix and without the error file.
        /// </summary>
        public void LogClientError(string method, string errorMessage)
        {
            _logger.LogErrorMessage(method, errorMessage);
        }

        /// <summary>
        /// Logs the SqlException, then takes its error context: the text before the first comma,
        /// upper-cased, or the whole message when there is no comma or the comma comes first.
        /// Example: "NotAuthorized,a,b" gives "NOTAUTHORIZED". After filtering the errors, it
        /// throws the mapped exception when one is built, otherwise the original one.
        /// </summary>
        private void HandleSqlException(string method, SqlException sx)
        {
            LogError(method, sx, Message.SqlError, sx.Message);

            int i = sx.Message.IndexOf(',');
            string errorContext;
            if (i > 0)
            {
                errorContext = (sx.Message.Substring(0, i)).ToUpperInvariant();
            }
            else
            {
                errorContext = sx.Message.ToUpperInvariant();
            }

            Exception customException = null;

            // Throw custom exceptions here
            try
            {
                List<SqlError> errorsToParse = new List<SqlError>();
                foreach (SqlError sqlError in sx.Errors)
                {
                    // Exclude SQL warning: "This query has been canceled due to lack of memory or lack of sufficient privileges. Retry with less data or contact your system administrator."
                    if (sqlError.Number != 266)
                    {
                        errorsToParse.Add(sqlError);
                    }
                }

                // True when exactly one error remains after filtering, which lets that error pass
                // even when its text starts with the context.
                bool cmdenableMultipleResults = errorsToParse.Count == 1;
                List<string> errors = new List<string>();
                foreach (SqlError sqlError in errorsToParse)
                {
                    // Keeps an error when its number is 50000 and it is either the only one or
                    // does not start with the context, and keeps every error when the context is
                    // NOTAUTHORIZED. Example: with context NOTAUTHORIZED and two errors both
                    // starting with it, the first clause fails for each but both are kept through
                    // the second.
                    if ((sqlError.Number == 50000) && (cmdenableMultipleResults || !sqlError.Message.ToUpperInvariant().StartsWith(errorContext)) || errorContext.Equals("NOTAUTHORIZED", StringComparison.InvariantCultureIgnoreCase))
                    {
                        errors.Add(sqlError.Message);
                    }
                }
                customException = GetCustomException(errorContext, errors);
            }
            catch (Exception ex)
            {
                LogError("GetCustomException(string errorContext, List<string> errors)", ex, Message.Error);
            }

            if (customException != null)
            {
                throw customException;
            }
            throw sx;
        }

        /// <summary>
        /// Only the NOTAUTHORIZED context produces an exception; any other context returns null.
        /// Each error is parsed as a CSV record, but only the first record builds the exception and
        /// later ones are ignored.
        /// </summary>
        private static Exception GetCustomException(string errorContext, List<string> errors)
        {
            Exception exception = null;

            if (errorContext == "NOTAUTHORIZED")
            {
                int expectedNoOfParameters = 4;
                UnauthorizedActionException unauthEx = null;
                foreach (string sqlError in errors)
                {
                    string[] splitParams = CsvHelper.ParseRecord(sqlError);
                    if (unauthEx == null)
                    {
                        // The first record needs at least 4 fields, otherwise ArgumentException.
                        // Field 0 is not used. Field 2 is parsed as a GeneralAction name, and an
                        // unknown name makes Enum.Parse throw. Example: a 4-field record uses the
                        // three-argument constructor with fields 1, 2 and 3; a record with 5 or
                        // more fields also passes field 4.
                        if (splitParams.Length < expectedNoOfParameters)
                        {
                            throw new ArgumentException(string.Format("Expected {0} parameters but found {1} parameters", expectedNoOfParameters, splitParams.Length), nameof(sqlError));
                        }

                        if (splitParams.Length >= 5)
                        {
                            unauthEx = new UnauthorizedActionException(splitParams[1], (GeneralAction)Enum.Parse(typeof(GeneralAction), splitParams[2]), splitParams[3], splitParams[4]);
                        }
                        else
                        {
                            unauthEx = new UnauthorizedActionException(splitParams[1], (GeneralAction)Enum.Parse(typeof(GeneralAction), splitParams[2]), splitParams[3]);
                        }
                    }
                }
                exception = unauthEx;
            }

            return exception;
        }

        private static void ParseCustomException(string sqlError, int expectedNoOfParameters, out string[] splitParams, out Guid guid, out string name, out string displayName)
        {
            guid = Guid.Empty;
            splitParams = CsvHelper.ParseRecord(sqlError);
            if (splitParams.Length != expectedNoOfParameters)
            {
                throw new ArgumentException(string.Format("Expected {0} parameters but found {1} parameters", expectedNoOfParameters, splitParams.Length), nameof(sqlError));
            }
            GuidHelper.TryParse(splitParams[1], out guid);
            name = splitParams[2];
            if (string.IsNullOrEmpty(name))
            {
                name = null;
            }
            displayName = splitParams[3];
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = null;
            }
        }

        /// <summary>
        /// Wraps the given caches in a provider at version 0 and lets a Helper apply the rules to
        /// the form or view. Both are disposed afterwards. Disposal only clears the provider's own
        /// references, so the caller's collections stay usable across several calls, as GetForms
        /// and GetViews rely on.
        /// </summary>
        private void ApplyGlobalRules(string culture, Eventing.IStateContainer item, bool keepPartialExtendedRules, ViewCollection viewCache, FormCollection formCache, bool mergeSystemEvents, bool ignoreExecuteRights = false)
        {
            using (GlobalRuleInfoProvider globalRuleInfoProvider = new GlobalRuleInfoProvider(this, culture, 0, viewCache, formCache))
            {
                using (Helper helper = new Helper(globalRuleInfoProvider))
                {
                    helper.ApplyGlobalRules(item, keepPartialExtendedRules, mergeSystemEvents, ignoreExecuteRights);
                }
            }
        }
        #endregion

        #region GlobalRuleInfoProvider

        /// <summary>
        /// Gives the rule helper forms and views by guid and remembers every one it loads, so
        /// repeated references in one pass are read from the store once. Loads go through the
        /// owning server's internal getters and so use that instance's session and impersonation.
        /// </summary>
        private class GlobalRuleInfoProvider : IGlobalRulesInfoProvider, IDisposable
        {
            private ClientServer _server;
            private readonly string _culture;
            private readonly int _version;
            private ViewCollection _viewCache;
            private FormCollection _formCache;

            // Make empty constructor private to prevent unassigned fields.
            private GlobalRuleInfoProvider()
            {
                _viewCache = new ViewCollection();
                _formCache = new FormCollection();
            }

            /// <summary>
            /// A null server or a negative version is rejected; the culture is not checked.
            /// </summary>
            internal GlobalRuleInfoProvider(ClientServer server, string culture, int version) : this()
            {
                if (server == null)
                {
                    throw new ArgumentNullException(nameof(server));
                }
                if (version < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(version));
                }
                _server = server;
                _culture = culture;
                _version = version;
            }

            /// <summary>
            /// This constructor allows to provided an existing viewCache so that previously cached view
            /// do not need to be retrieved again from the store.
            /// </summary>
            internal GlobalRuleInfoProvider(ClientServer server, string culture, int version, ViewCollection viewCache, FormCollection formCache) : this(server, culture, version)
            {
                // A null cache is replaced with a new empty one, so lookups never run against
                // null.
                _viewCache = viewCache?? new ViewCollection();
                _formCache = formCache?? new FormCollection();
            }

            /// <summary>
            /// Forms are loaded with execute rights ignored. Only forms that were found are cached,
            /// so a missing guid is read from the store again on every call.
            /// </summary>
            public Form GetForm(Guid guid)
            {
                Form form;
                if (!_formCache.Contains(guid))
                {
                    form = _server.GetFormInternal(_culture, guid, _version, true);
                    if (form != null)
                    {
                        _formCache.Add(form);
                    }
                }
                else
                {
                    form = _formCache[guid];
                }
                return form;
            }

            /// <summary>
            /// Loads with execute rights enforced. The cache is keyed by guid only, so a view
            /// already cached through the other overload is returned as it was loaded then.
            /// </summary>
            public View GetView(Guid guid)
            {
                View view;
                if (!_viewCache.Contains(guid))
                {
                    view = _server.GetViewInternal(_culture, guid, _version, false);
                    if (view != null)
                    {
                        _viewCache.Add(view);
                    }
                }
                else
                {
                    view = _viewCache[guid];
                }
                return view;
            }

            /// <summary>
            /// Same caching as the overload above, with the rights flag chosen by the caller for
            /// views not yet cached.
            /// </summary>
            public View GetView(Guid guid, bool ignoreExecuteRights)
            {
                View view;
                if (!_viewCache.Contains(guid))
                {
                    view = _server.GetViewInternal(_culture, guid, _version, ignoreExecuteRights);
                    if (view != null)
                    {
                        _viewCache.Add(view);
                    }
                }
                else
                {
                    view = _viewCache[guid];
                }
                return view;
            }

            /// <summary>
            /// Only drops references; the collections themselves are not cleared, and further calls
            /// on the provider would find null fields.
            /// </summary>
            public void Dispose()
            {
                _server = null;
                _viewCache = null;
                _formCache = null;
            }
        }
        #endregion

        #region Message

        /// <summary>
        /// Message ids are sent to the logger as longs, and LogError writes the member name into
        /// the error file text. Each operation has its own block of consecutive values for start,
        /// error, SQL error, done and not-found messages.
        /// </summary>
        private enum Message
        {
            GeneralError = 1,
            GeneralWarning = 5,
            GeneralInfo = 10,
            GeneralDebug = 15,

            InitStart = 21001,
            InitDone = 21002,
            InitFailed = 21003,
            DisplayAssemblyInformation = 21004,
            Error = 21005,
            SqlError = 21006,
            GetSessionUserNameError = 21007,
            GetUserPropertiesError = 21008,
            GetUserContainersError = 21011,
            Unload = 21999,

            GetControlTypes = 21030,
            GetControlTypesError = 21031,
            GetControlTypesSqlError = 21032,
            GetControlTypesDone = 21033,
            GetControlTypesNotFound = 21034,

            GetValidationPatterns = 21035,
            GetValidationPatternsError = 21036,
            GetValidationPatternsSqlError = 21037,
            GetValidationPatternsDone = 21038,

            GetForm = 21040,
            GetFormError = 21041,
            GetFormSqlError = 21042,
            GetFormDone = 21043,
            GetFormNotFound = 21044,

            GetForms = 21045,
            GetFormsError = 21046,
            GetFormsSqlError = 21047,
            GetFormsDone = 21048,
            GetFormsNotFound = 21049,

            GetView = 21050,
            GetViewError = 21051,
            GetViewSqlError = 21052,
            GetViewDone = 21053,
            GetViewNotFound = 21054,

            GetViews = 21055,
            GetViewsError = 21056,
            GetViewsSqlError = 21057,
            GetViewsDone = 21058,
            GetViewsNotFound = 21059,

            GetUserProfile = 21070,
            GetUserProfileError = 21071,
            GetUserProfileSqlError = 21072,
            GetUserProfileDone = 21073,
            GetUserProfileNotFound = 21074,

            GetUserVersions = 21075,
            GetUserVersionsDone = 21076,

            GetUserSettings = 21078,
            GetUserSettingsDone = 21079,

            GetUserSetting = 21080,
            GetUserSettingError = 21081,
            GetUserSettingSqlError = 21082,
            GetUserSettingDone = 21083,
            GetUserSettingNotFound = 21084,

            SetUserSetting = 21090,
            SetUserSettingError = 21091,
            SetUserSettingSqlError = 21092,
            SetUserSettingDone = 21093,

            GetThemes = 21105,
            GetThemesError = 21106,
            GetThemesSqlError = 21107,
            GetThemesDone = 21108,
            GetThemesNotFound = 21109,

            GetFormattingPatterns = 21110,
            GetFormattingPatternsDone = 21111,
            GetFormattingPatternsSqlError = 21112,
            GetFormattingPatternsError = 21113,

            CheckSubtypeValidation = 21114,
            CheckSubtypeValidationDone = 21115,
            CheckSubtypeValidationSqlError = 21116,
            CheckSubtypeValidationError = 21117,

            GetStyleProfile = 21120,
            GetStyleProfileError = 21121,
            GetStyleProfileSqlError = 21122,
            GetStyleProfileDone = 21123,
            GetStyleProfileNotFound = 21124,

            GetStyleProfiles = 21125,
            GetStyleProfilesError = 21126,
            GetStyleProfilesSqlError = 21127,
            GetStyleProfilesDone = 21128,
            GetStyleProfilesNotFound = 21129,
        }
        #endregion
    }
}
