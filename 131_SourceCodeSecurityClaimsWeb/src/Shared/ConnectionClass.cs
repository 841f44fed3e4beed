using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Xml;
using Newtonsoft.Json;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.OAuth;
using SourceCode.Security.OAuth.Common;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.Windows;
using SourceCode.Security.Web;
using SourceCode.Web;
using SC = SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Claims.Web.Shared
{
    public static class ConnectionClass
    {
        #region Constants

        /// <summary>
        /// Key used to indicate the AppPool principal.
        /// </summary>
        private const string BaseAPIConnectionAppPoolKey = "Forms.BaseAPIConnection.AppPool";
        
        /// <summary>
        /// Key used to indicate the User principal.
        /// </summary>
        private const string BaseAPIConnectionUserKey = "Forms.BaseAPIConnection.User";

        private const string CloudElementsLabel = "CE";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Cached reference to the Type.
        /// </summary>
        private static Type _baseAPIConnectionType;

        /// <summary>
        /// Cached reference to the GetConnectionSecurityContext method.
        /// </summary>
        private static MethodInfo _baseAPIConnectionType_GetConnectionSecurityContext;

        /// <summary>
        /// Cached reference to the ReleaseConnectionSecurityContext method.
        /// </summary>
        private static MethodInfo _baseAPIConnectionType_ReleaseConnectionSecurityContext;

        /// <summary>
        /// Cached reference to the SetConnectionSecurityContext method.
        /// </summary>
        private static MethodInfo _baseAPIConnectionType_SetConnectionSecurityContext;

        /// <summary>
        /// Synchronization object for the authentication tokens dictionary.
        /// </summary>
        private static object _authenticationTokensSync;

        private static string _defaultSecurityLabel;

        private static string[] _securityLabels;

        private static string[] _integratedLabels;

        private static string[] _nonIntegratedLabels;

        private static Dictionary<string, string> _identityFqn;

        private static Dictionary<string, string> _userPrincipalName;

        private static Dictionary<string, string> _userDisplayName;

        private static Dictionary<string, string> _groupDisplayName;

        private static IConnectionPool<BaseAPIConnection> _connectionPool;

        /// <summary>
        /// Credential tokens cached per identity name.
        /// </summary>
        private static Dictionary<string, string> AuthenticationTokens;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="ConnectionClass"/> class.
        /// </summary>
        static ConnectionClass()
        {
            AuthenticationSection section = ConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
            AuthenticationMode = section.Mode;
            if (section != null && AuthenticationMode == AuthenticationMode.Forms)
            {
                FormsDefaultUrl = section.Forms.DefaultUrl;
                FormsLoginUrl = section.Forms.LoginUrl;

                // Take the legacy value as the default
                FormsLogoutUrl = ConfigurationManager.AppSettings["Forms.Authentication.LogoutUrl"] ?? FormsLoginUrl.Replace("Login", "Logout");

                FormsTimeout = section.Forms.Timeout;
                SlidingExpiration = section.Forms.SlidingExpiration;
            }

            // Load/Parse the Settings
            UseClaimsToWindows = Boolean.Parse(ConfigurationManager.AppSettings["CustomMapToWindows"] ?? "true");
            UseConnectionPerRequest = Boolean.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPerRequest"] ?? "true");
            UseConnectionPooling = Boolean.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPooling"] ?? "true");
            // The default age is two hours. Zero disables age-based recycling in
            // GetPoolConnection.
            MaxConnectionPoolAge = TimeSpan.Parse(ConfigurationManager.AppSettings["Forms.MaxConnectionPoolAge"] ?? System.TimeSpan.FromHours(2).ToString());
            AuthenticationCookieName = ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Name"] ?? ".K2AUTH";
            // The setting is given in seconds. The default of 0 produces a session cookie.
            AuthenticationCookieDuration = TimeSpan.FromSeconds(Int32.Parse(ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Duration"] ?? "0"));
            // XmlConvert accepts only "true"/"false" or "1"/"0", which is why the value is
            // lower-cased first.
            TraceEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.ConnectionClass.TraceEnabled"] ?? "false").ToLowerInvariant());

            _identityFqn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _userPrincipalName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _userDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _groupDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            TraceCategory = typeof(ConnectionClass).FullName;

            _authenticationTokensSync = new object();
            AuthenticationTokens = new Dictionary<string, string>();

            // Cache Major Methods
            _baseAPIConnectionType = typeof(BaseAPIConnection);
            // These non-public BaseAPIConnection methods are looked up by reflection. All three
            // must be found before IsCredentialTokensSupported is set.
            _baseAPIConnectionType_GetConnectionSecurityContext = _baseAPIConnectionType.GetMethod(
                "GetConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(String) }, null);
            _baseAPIConnectionType_ReleaseConnectionSecurityContext = _baseAPIConnectionType.GetMethod(
                "ReleaseConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null);
            _baseAPIConnectionType_SetConnectionSecurityContext = _baseAPIConnectionType.GetMethod(
                "SetConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(String) }, null);

            // When any of the three is missing, token support stays off. In that case Get returns
            // null, Set returns false and Release returns false. Every connection then
            // re-authenticates, and released connections are disposed instead of being pooled.
            if (_baseAPIConnectionType_GetConnectionSecurityContext != null
                && _baseAPIConnectionType_ReleaseConnectionSecurityContext != null
                && _baseAPIConnectionType_SetConnectionSecurityContext != null)
            {
                IsCredentialTokensSupported = true;
            }

            if (ConfigurationManager.AppSettings["Forms.Authentication.Persistance"] != null)
            {
                // Persistence stays null when the setting is absent, so callers can tell "not
                // configured" apart from false.
                AuthenticationPersistance = XmlConvert.ToBoolean(ConfigurationManager.AppSettings["Forms.Authentication.Persistance"].ToLowerInvariant());
            }
            else
            {
                AuthenticationPersistance = null;
            }

            if (ConfigurationManager.AppSettings["Forms.Authentication.SessionKeepAlive"] != null)
            {
                SessionKeepAlive = XmlConvert.ToBoolean(ConfigurationManager.AppSettings["Forms.Authentication.SessionKeepAlive"].ToLowerInvariant());
            }
            else
            {
                SessionKeepAlive = false;
            }

            // Setup the application root
            ApplicationRoot = HttpRuntime.AppDomainAppVirtualPath;
            // The root always ends in a slash, so a relative path can be appended directly. The
            // site root "/" is left as it is.
            if (ApplicationRoot != "/")
            {
                ApplicationRoot += "/"; //ensure a trailing slash.
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the current file version for all  (caches the output from the built assembly).
        /// </summary>
        private static string CurrentFileVersion { get; set; }

        /// <summary>
        /// Gets or sets the Domain the machine is currently part of
        /// </summary>
        private static string CurrentDomain { get; set; }

        /// <summary>
        /// Gets the application root.
        /// </summary>
        /// <value>The application root.</value>
        public static string ApplicationRoot { get; set; }

        /// <summary>
        /// Gets or sets the authentication mode.
        /// </summary>
        /// <value>The authentication mode.</value>
        private static AuthenticationMode AuthenticationMode { get; set; }

        #region Forms configuration Settings

        /// <summary>
        /// Gets the cookie timeout.
        /// </summary>
        /// <value>The cookie timeout.</value>
        public static TimeSpan FormsTimeout { get; private set; }

        /// <summary>
        /// Gets the login default URL.
        /// </summary>
        /// <value>The login default URL.</value>
        public static string FormsDefaultUrl { get; private set; }

        /// <summary>
        /// Gets the forms login URL.
        /// </summary>
        /// <value>The forms login URL.</value>
        public static string FormsLoginUrl { get; private set; }

        /// <summary>
        /// Gets the forms logout URL.
        /// </summary>
        /// <value>The forms logout URL.</value>
        public static string FormsLogoutUrl { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [sliding expiration].
        /// </summary>
        /// <value><c>true</c> if [sliding expiration]; otherwise, <c>false</c>.</value>
        public static bool SlidingExpiration { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is forms.
        /// </summary>
        /// <value><c>true</c> if this instance is forms; otherwise, <c>false</c>.</value>
        public static bool IsForms
        {
            get
            {
                return AuthenticationMode == AuthenticationMode.Forms;
            }
        }

        #endregion Forms configuration Settings

        #region Custom configuration settings

        /// <summary>
        /// Gets a value indicating whether the current Identity is claims based.
        /// </summary>
        /// <value><c>true</c> if this instance is claims; otherwise, <c>false</c>.</value>
        public static bool IsClaims
        {
            get
            {
                if (HttpContext.Current == null || HttpContext.Current.User == null)
                {
                    return false;
                }

                return IsClaimsIdentity(HttpContext.Current.User.Identity);
            }
        }

        private static bool IsClaimsIdentity(IIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // Verify that it is Federated, as we want to exclude Windows users as well
            return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) &&
                !(identity is WindowsIdentity);
        }

        /// <summary>
        /// Gets a value indicating whether to use WCF Claims to Windows token resolution
        /// </summary>
        /// <value><c>true</c> if [use claims to windows]; otherwise, <c>false</c>.</value>
        public static bool UseClaimsToWindows { get; set; }

        /// <summary>
        /// Gets a value indicating whether a connection is created per http request.
        /// </summary>
        public static bool UseConnectionPerRequest { get; set; }

        /// <summary>
        /// Gets a value indicating whether connections should be pooled.
        /// </summary>
        public static bool UseConnectionPooling { get; set; }

        /// <summary>
        /// Gets the maximum age of a pooled connection before it is recycled.
        /// </summary>
        public static TimeSpan MaxConnectionPoolAge { get; set; }

        /// <summary>
        /// Gets the name for the authentication cookie used to store security tokens associated
        /// with an authenticated connection for the current user.
        /// </summary>
        public static string AuthenticationCookieName { get; set; }

        /// <summary>
        /// Gets the duration of the authentication cookie, or <see cref="TimeSpan.Zero"/> for
        /// a session cookie.
        /// </summary>
        private static TimeSpan AuthenticationCookieDuration { get; set; }

        /// <summary>
        /// Gets a value indicating whether credential tokens are supported.
        /// </summary>
        private static bool IsCredentialTokensSupported { get; set; }

        #endregion Custom configuration settings

        /// <summary>
        /// Gets a value indicating whether this assembly is running in <c>runtime</c> mode.
        /// </summary>
        public static bool IsRuntime { get; private set; }

        /// <summary>
        /// Gets a non-null value that indicates whether to persist the authentication
        /// credentials in the persisted layer to allow us to listen to events on the Server.
        /// </summary>
        public static bool? AuthenticationPersistance { get; private set; }

        /// <summary>
        /// Gets a value indicating whther the SharePoint session is kepted alive.
        /// </summary>
        /// <value><c>true</c> if keep the session alive on the SharePoint Webpart; otherwise, <c>false</c>.</value>
        public static bool SessionKeepAlive { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether trace messaging is enabled.
        /// </summary>
        private static bool TraceEnabled { get; set; }

        private static string TraceCategory { get; set; }

        /// <summary>
        /// Gets or sets the pool of BaseAPI connections.
        /// </summary>
        public static IConnectionPool<BaseAPIConnection> ConnectionPool
        {
            get
            {
                // The default pool is used lazily unless a pool was assigned earlier through the
                // setter.
                if (_connectionPool == null)
                {
                    _connectionPool = SourceCode.Web.ConnectionPool<BaseAPIConnection>.Default;
                }

                return _connectionPool;
            }
            set
            {
                _connectionPool = value;
            }
        }

        #endregion Properties

        #region Methods

        #region Connection Management

        /// <summary>
        /// Connects the specified connection.
        /// </summary>
        /// <param name="baseAPI">The BaseAPI connection.</param>
        private static void Connect(BaseAPI baseAPI)
        {
            Connect(baseAPI, false);
        }

        /// <summary>
        /// Connects the specified connection.
        /// </summary>
        /// <param name="baseAPI">The BaseAPI connection.</param>
        /// <param name="asAppPool">When <c>true</c>, open the connection using the app pool account.</param>
        private static void Connect(BaseAPI baseAPI, bool asAppPool)
        {
            HttpContext context = HttpContext.Current;
            BaseAPIConnection connection;

            // Share the connection per request
            if (UseConnectionPerRequest)
            {
                // Get the existing connection
                if (asAppPool)
                {
                    // App pool and user connections use separate request slots, so a call made as
                    // the app pool never reuses the user's connection, or the reverse.
                    connection = context.Items[BaseAPIConnectionAppPoolKey] as BaseAPIConnection;
                }
                else
                {
                    connection = context.Items[BaseAPIConnectionUserKey] as BaseAPIConnection;
                }

                // Make sure it is connected
                if (connection != null && connection.IsConnected && connection.IsAuthenticated)
                {
                    // Use the existing connection
                    baseAPI.Connection = connection;
                    return;
                }
            }

            // Create a new connection
            if (UseConnectionPooling)
            {
                // Get a Security Token, if one is available
                string credentialToken = asAppPool ? null : GetRequestCredentialToken(context);

                // Get a new connection from the Pool
                bool tokenApplied;
                // A pooled connection returned here is already authenticated, either by restoring
                // the caller's token or by a fresh logon.
                baseAPI.Connection = connection = GetPoolConnection(credentialToken, asAppPool, out tokenApplied);

                // Did we make a new connection which is Authenticated?
                if (!tokenApplied && !asAppPool && baseAPI.Connection.IsAuthenticated)
                {
                    // Save this token for future connections on this Connection
                    credentialToken = GetConnectionSecurityContext(baseAPI.Connection, credentialToken);
                    SetRequestCredentialToken(context, credentialToken);
                }
            }
            else
            {
                // Create a new connection
                connection = baseAPI.CreateConnection();

                // Connect or Authenticate
                OpenOrAuthenticate(connection, asAppPool);
            }

            // Check for a Per-Request connection
            if (UseConnectionPerRequest)
            {
                // Store in the request context
                if (asAppPool)
                {
                    // When connections are per request, they are released by Cleanup(HttpContext)
                    // at the end of the request, not by Cleanup(BaseAPI).
                    context.Items[BaseAPIConnectionAppPoolKey] = connection;
                }
                else
                {
                    context.Items[BaseAPIConnectionUserKey] = connection;
                }
            }
        }

        /// <summary>
        /// Handles the identity impersonation.
        /// Performs cleanup/restore after the action.
        /// </summary>
        /// <param name="asAppPool">if set to <c>true</c> [as app pool].</param>
        /// <param name="action">The action.</param>
        private static void HandleIdentityImpersonation(bool asAppPool, Action action)
        {
            if (asAppPool)
            {
                // Change the Thread Principal so all subsequent impersonations do not map correctly, which would re-map the AppPool account
                IPrincipal existing = Thread.CurrentPrincipal;

                // Impersonate(IntPtr.Zero) reverts the thread to the process (app pool) identity
                // for the duration of the using block. GetCurrent then returns that process
                // identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
                {
                    // The thread principal is set to the process identity so that code run inside
                    // the action sees the app pool account, not the request user.
                    Thread.CurrentPrincipal = new WindowsPrincipal(windowsIdentity);

                    try
                    {
                        action();
                    }
                    finally
                    {
                        Thread.CurrentPrincipal = existing;
                    }
                }

                return;
            }

            // Determine the current Identity
            WindowsIdentity currentIdentity = null;
            if (HttpContext.Current != null && HttpContext.Current.User != null)
            {
                currentIdentity = HttpContext.Current.User.Identity as WindowsIdentity;
            }

            // Only use Impersonation if we have a WindowsIdentity
            // Otherwise, just connect as the current context user (unless runtime)
            if (currentIdentity != null)
            {
                // Check if we should Use UPN instead of Impersonation (during Integrated claims token resolution)
                if (UseClaimsToWindows &&
                    (currentIdentity.ImpersonationLevel < TokenImpersonationLevel.Impersonation))
                {
                    // First, see if there is a Role Provider to lookup the UPN value
                    string upn = null;
                    if (String.IsNullOrEmpty(upn))
                    {
                        try
                        {
                            // Lookup the Current Users Domain first
                            string domain;
                            using (Domain current = Domain.GetCurrentDomain())
                            {
                                domain = current.Name;
                            }

                            // Domain name can be part of the name, so adjust it if we need to
                            if (currentIdentity.Name.Contains("\\"))
                            {
                                domain = currentIdentity.Name.Split('\\')[0];
                            }

                            using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, domain))
                            using (var user = UserPrincipal.FindByIdentity(principalContext, currentIdentity.Name))
                            {
                                upn = user.UserPrincipalName;
                            }
                        }
                        catch
                        {
                            // No Role provider - the UPN stays unknown and the call is refused
                            // below
                        }
                    }

                    // Check if we were able to find a UPN
                    if (!String.IsNullOrEmpty(upn))
                    {
                        // Ensure we are using the server identity, so we can have as much privilege when attempting a
                        // UPN logon as possible.
                        using (WindowsIdentity.Impersonate(IntPtr.Zero))
                        using (WindowsIdentity impersonatingIdentity = WindowsTokenClient.UpnLogon(upn))
                        {
                            // Impersonate the resulting Identity
                            using (impersonatingIdentity.Impersonate())
                            {
                                // Change the Thread Principal so all subsequent impersonations do not map correctly
                                IPrincipal existing = Thread.CurrentPrincipal;
                                try
                                {
                                    Thread.CurrentPrincipal = new WindowsPrincipal(impersonatingIdentity);

                                    action();
                                    return;
                                }
                                finally
                                {
                                    // The thread principal is restored in finally, so an exception
                                    // thrown from the action does not leave the impersonated
                                    // principal on the thread.
                                    Thread.CurrentPrincipal = existing;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(Properties.Resources.ErrorCouldNotDetermineUserPrincipalName);
                    }
                }
                else
                {
                    // Just impersonate
                    using (currentIdentity.Impersonate())
                    {
                        action();
                    }
                }
            }
            else
            {
                action();
            }
        }

        #endregion Connection Management

        #region Get Static Data

        /// <summary>
        /// Call the server for the list of security labels, with basic caching enabled.
        /// </summary>
        /// <returns>The list of Security Labels</returns>
        public static string[] GetSecurityLabels()
        {
            if (_securityLabels == null)
            {
                List<string> securityLabels = null;

                string value = ConfigurationManager.AppSettings["SecurityLabels"];
                if (!String.IsNullOrEmpty(value))
                {
                    securityLabels = new List<string>(value.Split(';'));
                }

                if (securityLabels == null)
                {
                    UserRoleManagerServer urmServer = new UserRoleManagerServer();
                    try
                    {
                        // Connect as AppPool instead of User
                        Connect(urmServer, true);

                        securityLabels = new List<string>(urmServer.GetLabels());
                    }
                    finally
                    {
                        Cleanup(urmServer);
                    }

                    string defaultLabel = GetDefaultSecurityLabel();

                    int defaultIndex = securityLabels.IndexOf(defaultLabel);
                    // The default label is moved only when it is present but not already first. An
                    // index of -1 means it is absent, and 0 means it is already first.
                    if (defaultIndex > 0)
                    {
                        // Remove the default from the list
                        securityLabels.Remove(defaultLabel);

                        // Insert the Default at the beginning of the list
                        securityLabels.Insert(0, defaultLabel);
                    }
                }

                // The exclusion list is semicolon-separated, like SecurityLabels. It applies to
                // both the configured list and the server list.
                value = ConfigurationManager.AppSettings["ExcludedSecurityLabels"];
                if (!String.IsNullOrEmpty(value))
                {
                    string[] excluded = value.Split(';');
                    foreach (string exclude in excluded)
                    {
                        if (securityLabels.Contains(exclude))
                        {
                            securityLabels.Remove(exclude);
                        }
                    }
                }

                // The CloudElementsLabel entry is always removed, whichever source the list came
                // from.
                if (securityLabels.Contains(CloudElementsLabel))
                {
                    securityLabels.Remove(CloudElementsLabel);
                }

                // The result is cached for the lifetime of the app domain, so configuration or
                // server changes only show up after a restart.
                _securityLabels = securityLabels.ToArray();
            }

            return _securityLabels;
        }

        #endregion Get Static Data

        /// <summary>
        /// Gets the current Domain
        /// </summary>
        public static string GetCurrentDomain()
        {
            if (CurrentDomain == null)
            {
                try
                {
                    // If the domain cannot be read, an empty string is cached so the lookup is not
                    // retried.
                    CurrentDomain = System.Environment.UserDomainName;
                }
                catch
                {
                    CurrentDomain = String.Empty;
                }
            }

            return CurrentDomain;
        }

        #region Request State

        private static string GetRequestCredentialToken(HttpContext context)
        {
            // Check for a cookie
            string credentialToken = null;
            string identityName = GetCurrentIdentityName();

            if (!String.IsNullOrEmpty(AuthenticationCookieName))
            {
                // Look up the previous authentication credentials from the Request Cookie
                HttpCookie authenticationCookie = context.Request.Cookies[AuthenticationCookieName];
                if (authenticationCookie != null && !String.IsNullOrEmpty(authenticationCookie.Value))
                {
                    try
                    {
                        // Decrypt the cookie value
                        string[] values = MachineKeyUtility.Decrypt(authenticationCookie.Value).Split(new char[1]);
                        
                        // The cookie is of the format {Ticks}\0{Username}\0{CredentialsToken}
                        // This match the SharePoint Role handler, as that was what was originaly being used (but then
                        // changed to store in the cache instead of in a cookie).
                        if (identityName.Equals(values[1], StringComparison.OrdinalIgnoreCase))
                        {
                            credentialToken = values[2];
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.Write(String.Format(Properties.Resources.ErrorFailedToDecryptToken, ex), TraceCategory);
                    }
                }
            }

            // Look up cookie-less credentials
            if (String.IsNullOrEmpty(credentialToken) && !String.IsNullOrEmpty(identityName))
            {
                // Access to the token table is locked because concurrent requests read and write
                // it.
                lock (_authenticationTokensSync)
                {
                    AuthenticationTokens.TryGetValue(identityName, out credentialToken);
                }
            }

            return credentialToken;
        }

        private static void SetRequestCredentialToken(HttpContext context, string credentialToken)
        {
            if (!String.IsNullOrEmpty(credentialToken))
            {
                string identityName = GetCurrentIdentityName();
                if (!String.IsNullOrEmpty(identityName))
                {
                    // Cache for UserImport
                    lock (_authenticationTokensSync)
                    {
                        // The token is stored in memory as well as in the cookie, so that
                        // cookie-less callers for the same identity can reuse it.
                        AuthenticationTokens[identityName] = credentialToken;
                    }

                    // The cookie is of the format {Ticks}\0{Username}\0{CredentialsToken}
                    // This match the SharePoint Role handler, as that was what was originaly being used (but then
                    // changed to store in the cache instead of in a cookie).
                    StringBuilder value = new StringBuilder();
                    value.Append(DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
                    value.Append('\0');
                    value.Append(identityName);
                    value.Append('\0');
                    value.Append(credentialToken);

                    string protectedValue = MachineKeyUtility.Encrypt(value.ToString());
                    HttpCookie authenticationCookie = new HttpCookie(AuthenticationCookieName, protectedValue);
                    authenticationCookie.HttpOnly = true;
                    // The cookie is limited to this application's virtual path.
                    authenticationCookie.Path = System.Web.HttpRuntime.AppDomainAppVirtualPath;

                    // If AuthenticationCookieDuration is 0 then we want a session cookie, otherwise we want 
                    // a persistent cookie the length of the specified duration.
                    if (!AuthenticationCookieDuration.Equals(TimeSpan.Zero))
                    {
                        authenticationCookie.Expires = DateTime.UtcNow.Add(AuthenticationCookieDuration);
                    }

                    context.Response.Cookies.Add(authenticationCookie);
                }
            }
        }

        /// <summary>
        /// Gets the current file version of this assembly, with basic caching enabled.
        /// </summary>
        /// <returns>The current file version</returns>
        public static string GetCurrentFileVersion()
        {
            if (CurrentFileVersion == null)
            {
                CurrentFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }

            return CurrentFileVersion;
        }

        /// <summary>
        /// Gets the name of the current identity.
        /// </summary>
        /// <returns>The current identity name.</returns>
        public static string GetCurrentIdentityName()
        {
            string identityName = null;

            // Try use the Current User
            IIdentity identity = null;
            if (HttpContext.Current != null && HttpContext.Current.User != null)
            {
                identity = HttpContext.Current.User.Identity;
            }

            // An anonymous HTTP user is skipped, and the thread principal is tried next. The
            // result is null when neither identity is authenticated.
            if (identity != null && identity.IsAuthenticated)
            {
                identityName = identity.Name;
            }

            // Try get the current thread identity?
            if (String.IsNullOrEmpty(identityName))
            {
                IPrincipal principal = Thread.CurrentPrincipal;
                if (principal != null)
                {
                    identity = principal.Identity;
                    if (identity != null && identity.IsAuthenticated)
                    {
                        identityName = identity.Name;
                    }
                }
            }

            return identityName;
        }
        
        #endregion Request State

        #region BaseAPI

        /// <summary>
        /// Opens the pool connection.
        /// </summary>
        /// <param name="credentialToken">The credential token.</param>
        /// <param name="asAppPool">When <c>true</c>, open the connection using the AppPool identity.</param>
        /// <param name="tokenApplied">Set to <c>true</c> if the token was applied.</param>
        /// <returns>The new pooled connection.</returns>
        private static BaseAPIConnection GetPoolConnection(string credentialToken, bool asAppPool, out bool tokenApplied)
        {
            BaseAPIConnection connection = null;
            tokenApplied = false;

            // Check to see if there is a connection currently available
            TimeSpan connectionStart;
            long duration = 0;
            // Setting MaxConnectionPoolAge to zero removes the age limit, because Int64.MaxValue
            // can never be reached.
            long maxAge = (MaxConnectionPoolAge == TimeSpan.Zero)
                ? Int64.MaxValue
                : MaxConnectionPoolAge.Ticks;

            // Pooled connections are taken one at a time. Any that are disconnected, older than
            // maxAge, or reject the token are disposed and the loop tries the next one. If the
            // pool runs dry, connection stays null and a fresh one is opened below.
            while (ConnectionPool.TryTake(String.Empty, out connection, out connectionStart))
            {
                // connectionStart is read as a tick count, so duration is the elapsed ticks since
                // the connection entered the pool. For example, with the default of two hours,
                // maxAge is 72,000,000,000 ticks.
                duration = DateTime.UtcNow.Ticks - connectionStart.Ticks;
                if (connection != null && connection.IsConnected && (duration < maxAge))
                {
                    // Found an available connection
                    try
                    {
                        // Try reusing the connection?
                        tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
                        // Leave the loop while still holding the connection. If it were not exited
                        // here, the connection would be disposed below.
                        break;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(String.Format(Properties.Resources.ErrorFailedToApplyTokenToConnection, ex.Message));
                    }
                }

                // Not available, close the connection, which will remove it from the pool
                connection?.Dispose();

                connection = null;
                duration = 0;
            }

            // Check if we didn't find a pooled connection
            if (connection == null)
            {
                // Create a new BaseAPI connection
                string connectionString = GetPoolConnectionString(false);
                connection = new BaseAPI().CreateConnection();
                connection.Open(connectionString);

                // We're reusing a connection, restore the servers auth token
                tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
            }

            return connection;
        }

        private static string GetPoolConnectionString(bool useWorkflowPort)
        {
            string host = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
            uint port = UInt32.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
            uint workflowPort = UInt32.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
            string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? String.Empty;
            string userAuthDataHeader = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? String.Empty;
            if (!String.IsNullOrEmpty(userAuthDataHeader))
            {
                // Check for a header-defined value
                authData = HttpContext.Current.Request.Headers[userAuthDataHeader] ?? authData;
            }
            
            // Read the KeepAlive interval, which defaults to 0
            int keepAlive = Int32.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

            // Setup the pool connection
            var connectionStringBuilder = new SCConnectionStringBuilder();
            connectionStringBuilder.Host = host;
            connectionStringBuilder.Port = useWorkflowPort ? workflowPort : port;
            // Pool connections are opened unauthenticated. Per-user authentication is added
            // afterwards, either through a credential token or through OpenOrAuthenticate.
            connectionStringBuilder.Authenticate = false;
            connectionStringBuilder.Integrated = false;
            connectionStringBuilder.IsPrimaryLogin = true;
            connectionStringBuilder.KeepAlive = keepAlive;

            return connectionStringBuilder.ConnectionString;
        }

        private static string GetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
        {
            if (IsCredentialTokensSupported)
            {
                if (String.IsNullOrEmpty(credentialToken))
                {
                    // An empty token is replaced by a new GUID, so the server context is always
                    // stored under some key. Callers receive the returned string, not this GUID.
                    credentialToken = Guid.NewGuid().ToString();
                }

                return _baseAPIConnectionType_GetConnectionSecurityContext.Invoke(connection, new object[] { credentialToken }) as string;
            }

            return null;
        }

        private static void OpenOrAuthenticate(BaseAPIConnection connection, bool asAppPool)
        {
            string connectionString;
            if (asAppPool)
            {
                connectionString = GetAppPoolConnectionString();
            }
            else
            {
                connectionString = GetConnectionString();
            }

            HandleIdentityImpersonation(asAppPool, () =>
            {
                // A connection that is already open is only authenticated with the new string,
                // which lets a pooled connection switch to the current user. A closed connection
                // is opened instead.
                if (connection.IsConnected)
                {
                    // Ensure we are Authenticated against this connection
                    connection.Authenticate(connectionString);
                }
                else
                {
                    // Open reusing the original connection string
                    connection.Open(connectionString);
                }
            });
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <returns>The connection string</returns>
        internal static string GetConnectionString()
        {
            return GetConnectionString(false);
        }

        internal static string GetConnectionString(bool useWorkflowPort)
        {
            // Load the values from the current configuration
            var connectionStringBuilder = new SCConnectionStringBuilder();
            string host = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
            uint port = UInt32.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
            uint workflowPort = UInt32.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
            string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? String.Empty;
            string userAuthDataHeader = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? String.Empty;
            if (!String.IsNullOrEmpty(userAuthDataHeader))
            {
                // Check for a header-defined value
                authData = HttpContext.Current.Request.Headers[userAuthDataHeader] ?? authData;
            }
            int keepAlive = Int32.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

            connectionStringBuilder.Host = host;
            connectionStringBuilder.Port = useWorkflowPort ? workflowPort : port;

            FormsIdentity identity = null;
            if (HttpContext.Current != null && HttpContext.Current.User != null)
            {
                identity = HttpContext.Current.User.Identity as FormsIdentity;
            }

            // The Forms.Identity allows us to use a user-specified username/password combination
            if (identity != null)
            {
                // Need to decrypt the username/password from the cookie
                FormsAuthenticationTicket ticket = identity.Ticket;

                AuthenticationCredentials credentials = AuthenticationHandler.BuildCredentials(
                    new AuthenticationHeader { UserName = identity.Name, Token = ticket.UserData });

                // User Name is in the format of SecurityLabel:[Domain\]User
                string name = credentials.UserName;
                // The user name has the form "Label:[Domain\]User". For example,
                // "CALRELIO:CORP\jdoe" gives label "CALRELIO", domain "CORP" and user "jdoe". A name
                // with no colon makes Substring(0, -1) throw.
                int colonIndex = name.IndexOf(':');
                int slashIndex = name.IndexOf('\\');
                string securityLabel = name.Substring(0, colonIndex);
                string domain;
                string user;
                // A backslash counts as the domain separator only when it comes after the colon.
                // For "CALRELIO:jdoe" the domain is null and the user is "jdoe".
                if (slashIndex > colonIndex)
                {
                    // The domain is the text between the colon and the backslash. For
                    // "CALRELIO:CORP\jdoe", colonIndex is 2 and slashIndex is 7, so the length is 7
                    // - 2 - 1 = 4, giving "CORP".
                    domain = name.Substring(colonIndex + 1, slashIndex - colonIndex - 1);
                    user = name.Substring(slashIndex + 1);
                }
                else
                {
                    domain = null;
                    user = name.Substring(colonIndex + 1);
                }

                connectionStringBuilder.UserID = user;
                connectionStringBuilder.Password = credentials.Password;

                connectionStringBuilder.SecurityLabelName = securityLabel;
                
                // Domain could be null
                if (!String.IsNullOrEmpty(domain)) 
                {
                    connectionStringBuilder.WindowsDomain = domain;
                }
            
                if (!String.IsNullOrEmpty(authData))
                {
                    connectionStringBuilder.AuthData = authData;
                }

                // Determine if we are authenticating against an integrated or nonintegrated label
                if (IsIntegratedLabel(securityLabel))
                {
                    connectionStringBuilder.Integrated = true;
                }
                else
                {
                    connectionStringBuilder.Integrated = false;
                }
            }
            else
            {
                // Without a forms identity there are no stored credentials, so the connection
                // falls back to integrated Windows authentication as the current thread identity.
                connectionStringBuilder.Integrated = true;
            }

            // Used to support reporting on unsuccessful logon attempts
            connectionStringBuilder.IsPrimaryLogin = true;
            
            // Enables the background KeepAlive Service
            connectionStringBuilder.KeepAlive = keepAlive;

            // Setup the connection with the configuration information
            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <returns>The connection string</returns>
        private static string GetAppPoolConnectionString()
        {
            return GetAppPoolConnectionString(false);
        }

        private static string GetAppPoolConnectionString(bool useWorkflowPort)
        {
            // Load the values from the current configuration
            var connectionStringBuilder = new SCConnectionStringBuilder();
            string host = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
            uint port = UInt32.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
            uint workflowPort = UInt32.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
            string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? String.Empty;
            string userAuthDataHeader = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? String.Empty;
            if (!String.IsNullOrEmpty(userAuthDataHeader))
            {
                // Check for a header-defined value
                authData = HttpContext.Current.Request.Headers[userAuthDataHeader] ?? authData;
            }

            // Read the KeepAlive interval, which defaults to 0
            int keepAlive = Int32.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

            connectionStringBuilder.Host = host;
            connectionStringBuilder.Port = useWorkflowPort ? workflowPort : port;

            if (!String.IsNullOrEmpty(authData))
            {
                connectionStringBuilder.AuthData = authData;
            }

            connectionStringBuilder.IsPrimaryLogin = true;
            connectionStringBuilder.Integrated = true;
            connectionStringBuilder.KeepAlive = keepAlive;

            // Setup the connection with the configuration information
            return connectionStringBuilder.ConnectionString;
        }

        #endregion BaseAPI

        #region Management Instances

        public static ClaimsManagement GetClaimsManagement(bool asAppPool = true)
        {
            ClaimsManagement claimsManagement = new ClaimsManagement();
            Connect(claimsManagement, asAppPool);

            return claimsManagement;
        }

        public static OAuthManagement GetOAuthManagement(bool asAppPool = true)
        {
            var oAuthManagement = new OAuthManagement();
            Connect(oAuthManagement, asAppPool);

            return oAuthManagement;
        }

        #endregion Management Instances

        public static void OpenConnectionForAuthentication()
        {
            bool tokenApplied;
            BaseAPIConnection connection = GetPoolConnection(null, false, out tokenApplied);
            CleanupSharedConnection(connection);
        }

        #region Label Info

        public static bool IsIntegratedLabel(string securityLabel)
        {
            if (_integratedLabels == null)
            {
                // The integrated list is comma-separated, unlike the semicolon-separated
                // SecurityLabels. When the setting is absent, the built-in default list applies.
                // Comparison ignores case.
                _integratedLabels = (ConfigurationManager.AppSettings["IntegratedSecurityLabels"] ?? "CALRELIO")
                    .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            foreach (string label in _integratedLabels)
            {
                if (String.Equals(securityLabel, label, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsNonIntegratedLabel(string securityLabel)
        {
            if (_nonIntegratedLabels == null)
            {
                string value = ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"];
                // When the setting is absent, the non-integrated labels are every known label that
                // is not integrated. Building them can therefore call the server through
                // GetSecurityLabels.
                if (value == null)
                {
                    // Default is all non-integrated
                    List<string> nonIntegratedLabels = new List<string>();
                    
                    string[] securityLabels = GetSecurityLabels();
                    foreach (string label in securityLabels)
                    {
                        if (!IsIntegratedLabel(label))
                        {
                            nonIntegratedLabels.Add(label);
                        }
                    }

                    _nonIntegratedLabels = nonIntegratedLabels.ToArray();
                }
                else
                {
                    _nonIntegratedLabels = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            foreach (string label in _nonIntegratedLabels)
            {
                if (String.Equals(securityLabel, label, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Label Info

        /// <summary>
        /// Attempts to apply a credential token to an existing connection
        /// </summary>
        /// <param name="connection">The connection context.</param>
        /// <param name="credentialToken">The credential token.</param>
        /// <param name="asAppPool">When <c>true</c>, open the connection using the AppPool identity</param>
        /// <returns><c>true</c> if the token was applied; otherwise <c>false</c>.</returns>
        private static bool TryCredentialToken(BaseAPIConnection connection, string credentialToken, bool asAppPool)
        {
            // Check if we have an existing ticket to apply
            if (String.IsNullOrEmpty(credentialToken) || !SetConnectionSecurityContext(connection, credentialToken))
            {
                // Re-authenticate, as the new WebPart may need modified credentials
                OpenOrAuthenticate(connection, asAppPool);

                return false;
            }

            return true;
        }

        private static bool SetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
        {
            if (IsCredentialTokensSupported)
            {
                if (String.IsNullOrEmpty(credentialToken))
                {
                    credentialToken = Guid.NewGuid().ToString();
                }

                return (bool)_baseAPIConnectionType_SetConnectionSecurityContext.Invoke(connection, new object[] { credentialToken });
            }

            return false;
        }

        /// <summary>
        /// Cleans up the per-request connections for the specified context.
        /// </summary>
        public static void Cleanup(HttpContext context)
        {
            // Make sure we are connecting on a per-request basis
            if (UseConnectionPerRequest)
            {
                // AppPool connection
                if (context.Items.Contains(BaseAPIConnectionAppPoolKey))
                {
                    BaseAPIConnection connection = context.Items[BaseAPIConnectionAppPoolKey] as BaseAPIConnection;
                    if (connection != null)
                    {
                        CleanupSharedConnection(connection);
                        context.Items.Remove(BaseAPIConnectionAppPoolKey);
                    }
                }

                // User connection
                if (context.Items.Contains(BaseAPIConnectionUserKey))
                {
                    BaseAPIConnection connection = HttpContext.Current.Items[BaseAPIConnectionUserKey] as BaseAPIConnection;
                    if (connection != null)
                    {
                        CleanupSharedConnection(connection);
                        context.Items.Remove(BaseAPIConnectionUserKey);
                    }
                }
            }
        }

        /// <summary>
        /// Cleanups the shared connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        private static void CleanupSharedConnection(BaseAPIConnection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (UseConnectionPooling)
            {
                // Queue the operation to a background thread, so the HTTP request can continue processing
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    // Return the connection to the server
                    bool released = false;
                    bool pooled = false;
                    try
                    {
                        released = ReleaseConnectionSecurityContext(connection);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(String.Format("Failed to release pooled connection: {0}", ex.Message));
                        released = false;
                    }

                    // A connection goes back into the pool only after its user security context
                    // has been released. This keeps one user's context from being handed to the
                    // next caller who takes it.
                    if (released)
                    {
                        pooled = ConnectionPool.TryAdd(String.Empty, connection);
                    }

                    // Connections that failed to release, or that the pool refused, are disposed
                    // so they are not leaked.
                    if (!pooled)
                    {
                        connection.Dispose();
                    }
                });
            }
            else
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Cleanup the specified BaseApi instance.
        /// </summary>
        /// <param name="api">The API.</param>
        public static void Cleanup(BaseAPI api)
        {
            // Make sure we are connecting per operation instead of per request
            if (!UseConnectionPerRequest)
            {
                CleanupInternal(api);
            }
        }

        /// <summary>
        /// Cleanup the specified BaseApi instance.
        /// </summary>
        /// <param name="api">The API.</param>
        private static void CleanupInternal(BaseAPI api)
        {
            if (null != api && null != api.Connection)
            {
                Cleanup(api.Connection);
                api.Connection = null;
            }
        }

        /// <summary>
        /// Cleanup the specified BaseApi connection.
        /// </summary>
        /// <param name="connection">The API.</param>
        public static void Cleanup(BaseAPIConnection connection)
        {
            // Make sure we are connecting per operation instead of per request
            if (!UseConnectionPerRequest)
            {
                CleanupInternal(connection);
            }
        }

        /// <summary>
        /// Cleanup the specified BaseApi connection.
        /// </summary>
        /// <param name="connection">The API.</param>
        private static void CleanupInternal(BaseAPIConnection connection)
        {
            // UseConnectionPerRequest is checked again here, so a per-request connection is never
            // disposed through this path.
            if (null != connection && !UseConnectionPerRequest)
            {
                connection.Dispose();
            }
        }

        /// <summary>
        /// Releases the connection security context and tickets.
        /// </summary>
        private static bool ReleaseConnectionSecurityContext(BaseAPIConnection connection)
        {
            if (IsCredentialTokensSupported)
            {
                return (bool)_baseAPIConnectionType_ReleaseConnectionSecurityContext.Invoke(connection, null);
            }

            return false;
        }
        
        public static string GetDefaultSecurityLabel()
        {
            // An empty result is not treated as cached, so a missing label is looked up again on
            // the next call.
            if (String.IsNullOrEmpty(_defaultSecurityLabel))
            {
                _defaultSecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"];
                if (String.IsNullOrEmpty(_defaultSecurityLabel))
                {
                    UserRoleManagerServer urmServer = new UserRoleManagerServer();
                    try
                    {
                        // Connect as AppPool instead of User
                        Connect(urmServer, true);

                        _defaultSecurityLabel = urmServer.GetDefaultLabelName();
                    }
                    finally
                    {
                        Cleanup(urmServer);
                    }
                }
            }

            return _defaultSecurityLabel;
        }

        public static SC.IUser GetUser(string userFqn)
        {
            UserRoleManagerServer urmServer = new UserRoleManagerServer();
            try
            {
                // Connect as AppPool instead of User
                Connect(urmServer, true);

                return urmServer.GetUser(userFqn, String.Empty);
            }
            finally
            {
                Cleanup(urmServer);
            }
        }

        public static string GetNiiForLabel(string label, string issuerName, bool claimTypeInfo)
        {
            var issuer = GetClaimsManagement().GetIssuers().Find(i => i.IssuerName.Equals(issuerName));

            ClaimTypeMapping claimTypeMapping = GetClaimsManagement().GetClaimTypeMapping(
                issuer.ID, label, claimTypeInfo);

            // Returns an empty string when there is no mapping or the mapping has no issuer value.
            if (claimTypeMapping != null && !String.IsNullOrEmpty(claimTypeMapping.NameIdentityIssuer))
            {
                return claimTypeMapping.NameIdentityIssuer;
            }
            
            return String.Empty;
        }
        #endregion Methods
    }
}
