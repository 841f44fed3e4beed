/*
 * Builds and opens authenticated connections from a web application to a host server and its
 * workflow port, running either as the request's user or as the application pool's process
 * account. The static constructor reads web.config once into static settings. Connect then tries
 * three sources in turn: a connection cached in HttpContext.Items, a shared pool whose connections
 * are re-authenticated with a cached credential token, or a new connection.
 * HandleIdentityImpersonation runs every open or authenticate call under the matching Windows
 * identity. Static dictionaries, each locked on access, cache names, labels and tokens for the
 * AppDomain's life.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Xml;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Exceptions;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.Web;
using SourceCode.Security.Windows;
using SourceCode.Web;
using IClaimsIdentity = Microsoft.IdentityModel.Claims.IClaimsIdentity;
using IUser = SourceCode.Hosting.Server.Interfaces.IUser;
using IGroup = SourceCode.Hosting.Server.Interfaces.IGroup;
using SOConnection = SourceCode.Data.SmartObjectsClient.SOConnection;
using Connection = SourceCode.Workflow.Client.Connection;
using ConnectionSetup = SourceCode.Workflow.Client.ConnectionSetup;
using ServerProviderResources = SourceCode.WebDesigner.ServerProvider.Properties.Resources;

namespace SourceCode.WebDesigner.ServerProvider
{
  /// <summary>
  /// Util class for connecting to K2.
  /// </summary>
  public static class ConnectionClass
  {
    #region Constants

    /// <summary>
    /// Keys into HttpContext.Items. The first two hold the per-request connection for each identity
    /// mode. The third flags the current request to run as the application pool, and only the key's
    /// presence is read, never its value.
    /// </summary>
    private const string BaseAPIConnectionAppPoolKey = "Forms.BaseAPIConnection.AppPool";
    private const string BaseAPIConnectionUserKey = "Forms.BaseAPIConnection.User";
    private const string ConnectAsAppPoolKey = "Forms.ConnectAsAppPool";
    /// <summary>
    /// Constant for the security label that Cloud Elements requests were authenticating under.
    /// </summary>
    private const string CloudElementsLabel = "CE";

    #endregion

    #region Private Static Fields

    // BaseAPIConnection methods exposed via reflection
    private static Type _baseAPIConnectionType;
    /// <summary>
    /// Non-public BaseAPIConnection methods, looked up once by reflection in the static
    /// constructor. Each stays null when the loaded assembly has no method with that exact
    /// signature, and credential tokens are enabled only when all three were found.
    /// </summary>
    private static MethodInfo _baseAPIConnectionType_GetConnectionSecurityContext;
    private static MethodInfo _baseAPIConnectionType_ReleaseConnectionSecurityContext;
    private static MethodInfo _baseAPIConnectionType_SetConnectionSecurityContext;

    /// <summary>
    /// Lock object for AuthenticationTokens, which holds both per-user tokens and the app pool
    /// token, keyed by identity name. Every read and write of that dictionary goes through this
    /// lock.
    /// </summary>
    private static object _authenticationTokensSync;
    /// <summary>
    /// Label settings, each filled on first use and then kept for the AppDomain's life. A later
    /// change to the configuration or the server is therefore seen only after a restart, except
    /// that an empty default label is looked up again.
    /// </summary>
    private static string _defaultSecurityLabel;
    private static string[] _securityLabels;
    private static string[] _integratedLabels;
    private static string[] _nonIntegratedLabels;
    /// <summary>
    /// Caches the names of security labels and the method (by id) that they are permitted to call.
    /// </summary>
    private static Dictionary<string, List<int>> _secLabelMethods;
    /// <summary>
    /// The app pool's Windows account name and its server fully qualified name, each computed once.
    /// An empty string means the lookup ran and found nothing, so it is not retried.
    /// </summary>
    private static string _appPoolIdentityName;
    private static string _appPoolIdentityFqn;
    /// <summary>
    /// Shared caches that are never pruned and are locked individually on each access. All are
    /// case-insensitive except _windowsIdentityName.
    /// </summary>
    private static Dictionary<string, string> _identityFqn;
    private static Dictionary<string, string> _windowsIdentityName;
    private static Dictionary<string, string> _userPrincipalName;
    private static Dictionary<string, string> _userDisplayName;
    private static Dictionary<string, string> _groupDisplayName;
    /// <summary>
    /// _connectAsAppPoolAlways mirrors the ConnectAsAppPool appSetting and forces app pool
    /// connections for every request. _credentialTokenServerVariables stays null unless the setting
    /// lists names, and null turns off binding cookie tokens to request values.
    /// </summary>
    private static bool _connectAsAppPoolAlways;
    private static List<String> _credentialTokenServerVariables;
    /// <summary>
    /// Connection pools used when K2 credential tokens are supported.
    /// </summary>
    private static IConnectionPool<BaseAPIConnection> _connectionPools;
    /// <summary>
    /// Dictionary containing authentication tokens for users.
    /// </summary>
    private static Dictionary<string, string> AuthenticationTokens;

    #endregion

    #region Constructors

    /// <summary>
    /// Runs once per AppDomain, before the class is first used. A malformed setting makes
    /// bool.Parse, TimeSpan.Parse or int.Parse throw. Because this is a static constructor, the
    /// whole type then fails with a TypeInitializationException for the rest of the AppDomain's
    /// life.
    /// </summary>
    static ConnectionClass()
    {
      var authenticationSection = ConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
      if (authenticationSection != null)
      {
        // Forms settings are read only when a system.web/authentication section exists. Otherwise
        // the Forms properties keep their defaults: null URLs, a zero timeout and no sliding
        // expiration.
        ConnectionClass.AuthenticationMode = authenticationSection.Mode;
        if (authenticationSection.Forms != null)
        {
          ConnectionClass.FormsDefaultUrl = authenticationSection.Forms.DefaultUrl;
          ConnectionClass.FormsLoginUrl = authenticationSection.Forms.LoginUrl;
          // With no explicit logout URL, the login URL is reused with a case-sensitive replace. A
          // login URL of ~/Account/Login.aspx gives ~/Account/Logout.aspx, while a URL without the
          // exact text "Login" comes back unchanged.
          ConnectionClass.FormsLogoutUrl = ConfigurationManager.AppSettings["Forms.Authentication.LogoutUrl"] ?? ConnectionClass.FormsLoginUrl.Replace("Login", "Logout");
          ConnectionClass.FormsTimeout = authenticationSection.Forms.Timeout;
          ConnectionClass.SlidingExpiration = authenticationSection.Forms.SlidingExpiration;
        }
      }

      // Each flag falls back to the default shown when its appSetting is absent. bool.Parse
      // accepts only "true" or "false" in any letter case, and throws on anything else.
      _connectAsAppPoolAlways = bool.Parse(ConfigurationManager.AppSettings["ConnectAsAppPool"] ?? "false");
      ConnectionClass.UseClaimsToWindows = bool.Parse(ConfigurationManager.AppSettings["CustomMapToWindows"] ?? "true");
      ConnectionClass.UseConnectionPerRequest = bool.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPerRequest"] ?? "true");
      ConnectionClass.UseConnectionPooling = bool.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPooling"] ?? "true");
      ConnectionClass.MaxConnectionPoolAge = TimeSpan.Parse(ConfigurationManager.AppSettings["Forms.MaxConnectionPoolAge"] ?? "02:00:00");
      ConnectionClass.UseConnectionPoolingPerUser = bool.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPoolingPerUser"] ?? "true");
      // XmlConvert.ToBoolean accepts only lower-case true, false, 1 and 0, which is why the value
      // is lower-cased first. This setting and the trace flag therefore also accept 1 or 0, unlike
      // the bool.Parse settings above.
      ConnectionClass.HttpOnlyCookie = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.UseHttpOnlyPoolingCookie"] ?? "true").ToLower());
      // Per-user pool limits default to ten minutes of age and ten seconds between liveness
      // checks. TimeSpan.Parse reads the hh:mm:ss form shown.
      ConnectionClass.MaxUserConnectionPoolAge = TimeSpan.Parse(ConfigurationManager.AppSettings["Forms.MaxUserConnectionPoolAge"] ?? "00:10:00");
      ConnectionClass.MinUserConnectionPoolPingAge = TimeSpan.Parse(ConfigurationManager.AppSettings["Forms.MinUserConnectionPoolPingAge"] ?? "00:00:10");
      ConnectionClass.AuthenticationCookieName = ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Name"] ?? ".K2AUTH";
      // The setting is in whole seconds: 3600 gives one hour. The default of 0 leaves the
      // credential cookie written by SetRequestCredentialToken without an Expires value.
      ConnectionClass.AuthenticationCookieDuration = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Duration"] ?? "0"));

      ConnectionClass.TraceEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.ConnectionClass.TraceEnabled"] ?? "false").ToLowerInvariant());

      // Map from SF identity name to K2 identity fqn
      ConnectionClass._identityFqn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      // Map from Windows identity name to the user principal name
      ConnectionClass._userPrincipalName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      // Map from K2 user fqn to the user's display name
      ConnectionClass._userDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      // Map from K2 group fqn to SF group name (user-friendly from the Role Manager, to display in the UI)
      ConnectionClass._groupDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      // Map from user's SID to the Windows identity name.
      // Note: we don't make this one case-insensitive since we use the SID which is always in the same (uppercase) format.
      ConnectionClass._windowsIdentityName = new Dictionary<string, string>();

      // Trace category
      ConnectionClass.TraceCategory = typeof (ConnectionClass).FullName;

      // Lookups use NonPublic | Instance with exact parameter types. A renamed or re-typed method
      // therefore yields null instead of throwing here.
      ConnectionClass._authenticationTokensSync = new object();
      ConnectionClass.AuthenticationTokens = new Dictionary<string, string>();
      ConnectionClass._baseAPIConnectionType = typeof (BaseAPIConnection);
      ConnectionClass._baseAPIConnectionType_GetConnectionSecurityContext = ConnectionClass._baseAPIConnectionType.GetMethod("GetConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] {typeof (string)}, null);
      ConnectionClass._baseAPIConnectionType_ReleaseConnectionSecurityContext = ConnectionClass._baseAPIConnectionType.GetMethod("ReleaseConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null);
      ConnectionClass._baseAPIConnectionType_SetConnectionSecurityContext = ConnectionClass._baseAPIConnectionType.GetMethod("SetConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] {typeof (string)}, null);
      // Tokens are enabled only when Forms.UseCredentialTokens (default true) is on and all three
      // reflected methods exist. Otherwise the token helpers return null or false without invoking
      // anything.
      if (XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.UseCredentialTokens"] ?? "true").ToLowerInvariant()) && ConnectionClass._baseAPIConnectionType_GetConnectionSecurityContext != null && ConnectionClass._baseAPIConnectionType_ReleaseConnectionSecurityContext != null && ConnectionClass._baseAPIConnectionType_SetConnectionSecurityContext != null)
      {
        ConnectionClass.IsCredentialTokensSupported = true;
      }

      // Set application root to IIS virtual path
      ConnectionClass.ApplicationRoot = HttpRuntime.AppDomainAppVirtualPath;

      // Normalize if root
      if (ConnectionClass.ApplicationRoot == "/")
      {
        // An application at the site root reports "/". It is stored as empty so that
        // ApplicationRoot + "/path" gives "/path" rather than "//path".
        ConnectionClass.ApplicationRoot = string.Empty;
      }

      // The list is upper-cased, split on commas or semicolons, and trimmed. "remote_addr;
      // http_host" becomes REMOTE_ADDR and HTTP_HOST. An empty value or NONE leaves the list null,
      // which turns the check off.
      var credentialTokenServerVariablesValue = (ConfigurationManager.AppSettings["Forms.Authentication.CredentialTokenServerVariables"] ?? "").ToUpperInvariant();
      if (!string.IsNullOrEmpty(credentialTokenServerVariablesValue) && credentialTokenServerVariablesValue != "NONE")
      {
        ConnectionClass._credentialTokenServerVariables = new List<string>();
        foreach (var credentialTokenServerVariable in credentialTokenServerVariablesValue.Split(new[] {',', ';'}))
        {
          ConnectionClass._credentialTokenServerVariables.Add(credentialTokenServerVariable.Trim());
        }
      }

      if (ConnectionClass._secLabelMethods == null)
      {
        ConnectionClass._secLabelMethods = new Dictionary<string, List<int>>();
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the cached current file version.
    /// </summary>
    /// <value>The cached current file version.</value>
    private static string CurrentFileVersion { get; set; }

    /// <summary>
    /// Gets or sets the cached current domain.
    /// </summary>
    /// <value>The cached current domain.</value>
    private static string CurrentDomain { get; set; }

    /// <summary>
    /// Gets or sets the cached current site's virtual path.
    /// <para/>
    /// e.g. for http://server.example/formsdev, the ApplicationRoot value will be "/FormsDev".
    /// </summary>
    /// <value>The cached current site's virtual path</value>
    public static string ApplicationRoot { get; set; }

    /// <summary>
    /// Determines the way in which the runtime authentication mode is to be configured.
    /// </summary>
    /// <value>The mode.</value>
    private static AuthenticationMode AuthenticationMode { get; set; }

    /// <summary>
    /// Gets or sets the length of time after which an authenticating forms cookie is expired. The default is 30 minutes.
    /// </summary>
    /// <value>The length of time after which an authenticating forms cookie is expired.</value>
    public static TimeSpan FormsTimeout { get; private set; }

    /// <summary>
    /// Gets or sets the default URL for returning the user to the requested resource after the user has been authenticated.
    /// </summary>
    /// <value>The authentication default URL.</value>
    public static string FormsDefaultUrl { get; private set; }

    /// <summary>
    /// Gets or sets the URL to which the request is redirected for logon, if no authentication cookies are found.
    /// </summary>
    /// <value>The URL to which the request is redirected for logon, if no authentication cookies are found.</value>
    public static string FormsLoginUrl { get; private set; }

    /// <summary>
    /// Gets or sets the URL to which the request is redirected for logout.
    /// <para/>
    /// If not specified in configuration, the url will be based on <see cref="FormsLoginUrl"/> where "Login" is replaced with "Logout".
    /// </summary>
    /// <value>The URL to which the request is redirected for logout.</value>
    public static string FormsLogoutUrl { get; private set; }

    /// <summary>
    /// Gets or sets the sliding expiration flag.
    /// </summary>
    /// <value>The sliding expiration flag.</value>
    public static bool SlidingExpiration { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is windows.
    /// </summary>
    /// <value><c>true</c> if this instance is windows; otherwise, <c>false</c>.</value>
    public static bool IsWindows
    {
      // Both IsWindows and IsForms are false when no authentication section was read. In that case
      // the mode keeps its default value, None.
      get { return ConnectionClass.AuthenticationMode == AuthenticationMode.Windows; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is forms.
    /// </summary>
    /// <value><c>true</c> if this instance is forms; otherwise, <c>false</c>.</value>
    public static bool IsForms
    {
      get { return ConnectionClass.AuthenticationMode == AuthenticationMode.Forms; }
    }

    /// <summary>
    /// Indicates whether the current user was authenticated using WIF (Windows Identity Framework) with ADFS
    /// </summary>
    /// <value>true if the current user was authenticated using WIF (Windows Identity Framework) with ADFS</value>
    public static bool IsClaims
    {
      get
      {
        // Outside a request, or before a user is attached, the answer is false rather than an
        // exception.
        if (HttpContext.Current == null || HttpContext.Current.User == null || HttpContext.Current.User.Identity == null)
        {
          return false;
        }
        return IsClaimsIdentity(HttpContext.Current.User.Identity);
      }
    }

    /// <summary>
    /// Determines whether the given identity is a claims-based identity.
    /// </summary>
    /// <param name="identity">The identity to check</param>
    /// <returns><c>true</c> if the identity is claims-based; otherwise, <c>false</c>.</returns>
    private static bool IsClaimsIdentity(IIdentity identity)
    {
      if (identity == null)
      {
        throw new ArgumentNullException("identity");
      }

      // Only the authentication type "Federation" counts as claims-based, compared without regard
      // to case.
      return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets a value indicating whether the connect as app pool setting was enabled.
    /// </summary>
    /// <value><c>true</c> if connect as app pool setting was enabled; otherwise, <c>false</c>.</value>
    public static bool ConnectAsAppPoolSetting
    {
      get { return ConnectionClass._connectAsAppPoolAlways; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to connect as the app pool user instead of the current user.
    /// </summary>
    /// <value><c>true</c> if [connect as app pool]; otherwise, <c>false</c>.</value>
    public static bool ConnectAsAppPool
    {
      // The request flag lives in HttpContext.Items, so it lasts only for the current request and
      // every new request starts without it. The configuration flag overrides it and cannot be
      // switched off through this property.
      get { return ConnectionClass._connectAsAppPoolAlways || (HttpContext.Current != null && HttpContext.Current.Items.Contains(ConnectAsAppPoolKey)); }
      set
      {
        // Setting false removes the key, because the getter tests only whether the key is present,
        // so a stored false would still read as true. Outside a request the setter does nothing.
        if (value && HttpContext.Current != null)
        {
          HttpContext.Current.Items[ConnectAsAppPoolKey] = true;
        }
        else if (HttpContext.Current != null)
        {
          HttpContext.Current.Items.Remove(ConnectAsAppPoolKey);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use Windows claims instead of SourceCode.Security.UserRoleManager.Client.MapToWindows for Windows identity user names.
    /// </summary>
    /// <value><c>true</c> if to use Windows claims instead of SourceCode.Security.UserRoleManager.Client.MapToWindows for Windows identity user names; otherwise, <c>false</c>.</value>
    public static bool UseClaimsToWindows { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to maintain a separate connection per request.
    /// </summary>
    /// <value><c>true</c> if to maintain a separate connection per request; otherwise, <c>false</c>.</value>
    public static bool UseConnectionPerRequest { get; set; }

    /// <summary>
    /// Indicates whether to pool connections instead of opening them on demand for each request, the UseCredentialTokens App.config value must also be true
    /// </summary>
    /// <value><c>true</c> if to pool connections; otherwise, <c>false</c>.</value>
    public static bool UseConnectionPooling { get; set; }

    /// <summary>
    /// Indicates whether to pool connections based on user
    /// </summary>
    /// <value><c>true</c> to have separate connection pools for each user; otherwise, <c>false</c> to have a shared connection pool.</value>
    public static bool UseConnectionPoolingPerUser { get; set; }

    /// <summary>
    /// Maximum connection pool age
    /// <para/>
    /// Pooled connections older than this will be disposed and a new connection created.
    /// <para/>
    /// <see cref="TimeSpan.Zero"/> means "indefinitely".
    /// </summary>
    /// <value>The maximum connection pool age.</value>
    public static TimeSpan MaxConnectionPoolAge { get; set; }

    /// <summary>
    /// Maximum connection pool age in per-user mode
    /// <para/>
    /// Pooled connections older than this will be disposed in favour of a new connection.
    /// <para/>
    /// <see cref="TimeSpan.Zero"/> means "indefinitely".
    /// </summary>
    /// <value>The maximum connection pool age.</value>
    public static TimeSpan MaxUserConnectionPoolAge { get; set; }

    /// <summary>
    /// Minimum amount of time between checking if pooled connections in per-user mode (independently for each user) are still open.
    /// </summary>
    /// <value>The minimum amount of time between checking if pooled connections for each user are still open.</value>
    public static TimeSpan MinUserConnectionPoolPingAge { get; set; }

    /// <summary>
    /// Indicates whether to have the pooling cookie marked as HttpOnly, mitigating potential security risk
    /// </summary>
    public static bool HttpOnlyCookie { get; set; }

    /// <summary>
    /// The name of the cookie used for authentication
    /// </summary>
    /// <remarks>
    /// The default cookie name is ".K2AUTH"
    /// </remarks>
    public static string AuthenticationCookieName { get; set; }

    /// <summary>
    /// The duration before the re-authentication cookie is expired.
    /// </summary>
    /// <remarks>Default value is 0 seconds, which means that the cookie will not be set.</remarks>
    public static TimeSpan AuthenticationCookieDuration { get; set; }

    /// <summary>
    /// Indicates whether the current K2 version supports credential tokens
    /// </summary>
    private static bool IsCredentialTokensSupported { get; set; }

    /// <summary>
    /// True if Runtime logs in as part of an operation
    /// </summary>
    public static bool IsRuntime { get; internal set; }

    /// <summary>
    /// True if AuthenticationPersistence setting is enabled.
    /// </summary>
    public static bool? AuthenticationPersistence { get; private set; }

    /// <summary>
    /// True if SessionKeepAlive setting is enabled
    /// </summary>
    public static bool SessionKeepAlive { get; private set; }

    /// <summary>
    /// Indicates whether tracing is enabled for this class.
    /// </summary>
    private static bool TraceEnabled { get; set; }

    /// <summary>
    /// Casching for trace category
    /// </summary>
    private static string TraceCategory { get; set; }

    /// <summary>
    /// Gets the connection pool
    /// </summary>
    public static IConnectionPool<BaseAPIConnection> ConnectionPool
    {
      // The default pool is assigned on first read. Assigning null makes the next read fall back
      // to the default again. Neither the get nor the set is locked.
      get { return ConnectionClass._connectionPools ?? (ConnectionClass._connectionPools = ConnectionPool<BaseAPIConnection>.Default); }
      set { ConnectionClass._connectionPools = value; }
    }

    #endregion

    #region Public Methods

    #region GetAppPoolIdentityName

    /// <summary>
    /// Returns the IIS AppPool user name as reported by WindowsIdentity.GetCurrent()
    /// of the current thread. Intentionally disables impersonation at the thread level.
    /// </summary>
    public static string GetAppPoolIdentityName()
    {
      // Computed once. The thread reverts to the process token for the lookup, so the result is
      // the pool account even on an impersonating thread. The earlier impersonation is restored
      // when the using block ends.
      if (ConnectionClass._appPoolIdentityName == null)
      {
        using (WindowsIdentity.Impersonate(IntPtr.Zero))
        {
          using (var currentIdentity = WindowsIdentity.GetCurrent())
          {
            ConnectionClass._appPoolIdentityName = currentIdentity != null ? currentIdentity.Name : string.Empty;
          }
        }
      }
      return ConnectionClass._appPoolIdentityName;
    }

    #endregion

    #region GetAppPoolUser

    /// <summary>
    /// Returns the IIS AppPool username, if available.
    /// Temporarily replaces the current thread identity to use AppPoolIdentity.
    /// In classic mode, this is the user logged into Windows on the node server (Network Service, SYSTEM, or the machine account, e.g.).
    /// It appears the ApplicationPoolIdentity is the preferred way to consume configure the username.
    /// For more information, see http://msdn.microsoft.com/en-us/library/ms172640.aspx.
    /// </summary>
    public static string GetAppPoolUser()
    {
      // The pool account's fully qualified name is looked up once. An empty string is cached on
      // failure, so later calls do not retry.
      if (_appPoolIdentityFqn == null)
      {
        // The account name and the caller's principal and request flag are captured first, so the
        // finally block can restore exactly the state it found.
        var identityName = GetAppPoolIdentityName();
        var principal = Thread.CurrentPrincipal;
        var connectAsAppPool = HttpContext.Current != null && HttpContext.Current.Items.Contains(ConnectAsAppPoolKey);
        try
        {
          // Forcing app pool mode makes the FormsClient that GetIdentityFqn creates connect with
          // the app pool connection string. The WindowsPrincipal set here matches the reverted
          // process token. If the account name is already in the _identityFqn cache, no connection
          // is made at all.
          ConnectAsAppPool = true;
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
          {
            // Temporarily reset thread identity to app pool identity
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

            // Now lookup via sc identity fqn
            _appPoolIdentityFqn = GetIdentityFqn(identityName) ?? String.Empty;
          }
        }
        finally
        {
          // Restore to HTTP request user identity
          ConnectAsAppPool = connectAsAppPool;
          // Restores both pieces of state even when the lookup throws. The impersonation itself
          // was already undone by the using block.
          Thread.CurrentPrincipal = principal;
        }
      }

      return ConnectionClass._appPoolIdentityFqn;
    }

    #endregion

    #region GetCurrentFileVersion

    /// <summary>
    /// Gets the version of the assembly.
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentFileVersion()
    {
      if (CurrentFileVersion == null)
      {
        // Reads the file version resource of this assembly's file on disk, once. The string is
        // cached for the AppDomain's life.
        CurrentFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
      }
      return CurrentFileVersion;
    }
    #endregion

    #region GetIdentityName

    /// <summary>
    /// Returns the terminal server name of the current HTTP context.
    /// </summary>
    public static string GetIdentityName(HttpContextBase httpContext, bool checkThreadIdentity)
    {
      // Returns null when there is no context or Items collection.
      if (httpContext == null || httpContext.Items == null)
      {
        return null;
      }

      string identityName = null;

      // Return cached value
      if (ConnectAsAppPool)
      {
        // The cache key depends on ConnectAsAppPool, so a name cached in one mode is never read in
        // the other.
        identityName = httpContext.Items["SFIdentityNameAppPool"] as string;
      }
      else
      {
        identityName = httpContext.Items["SFIdentityName"] as string;
      }

      // Get from thread
      if (string.IsNullOrEmpty(identityName))
      {
        if (httpContext.User != null)
        {
          // The name is resolved from the principal only when the cache is empty. The raw name is
          // cached, and AugmentIdentityName is applied on every return.
          identityName = GetIdentityName(httpContext.User);

          // Cache it
          if (ConnectAsAppPool)
          {
            httpContext.Items["SFIdentityNameAppPool"] = identityName;
          }
          else
          {
            httpContext.Items["SFIdentityName"] = identityName;
          }
        }
      }

      return AugmentIdentityName(identityName);
    }

    /// <summary>
    /// Returns the terminal server name of the specified user identity
    /// </summary>
    public static string GetIdentityName(IPrincipal user)
    {
      string identityName = null;

      // Use User identity
      var identity = user != null ? user.Identity : null;
      // An unauthenticated request user falls through to the thread principal below.
      if (identity != null && identity.IsAuthenticated)
      {
        var type = identity.AuthenticationType;
        // Negotiate and NTLM logons backed by a WindowsIdentity are cached by SID string. The
        // first name seen for a SID is kept for the AppDomain's life.
        if (type.Equals("Negotiate", StringComparison.OrdinalIgnoreCase) ||
          type.Equals("NTLM", StringComparison.OrdinalIgnoreCase))
        {
          if (identity is WindowsIdentity windowsIdentity && windowsIdentity.User != null)
          {
            var sid = windowsIdentity.User.Value;
            lock (_windowsIdentityName)
            {
              if (!_windowsIdentityName.TryGetValue(sid, out identityName))
              {
                // Look it up
                identityName = identity.Name;
                _windowsIdentityName[sid] = identityName;
              }
            }
          }
        }

        // Other authentication types, and Windows identities without a SID, use Identity.Name
        // directly.
        if (string.IsNullOrEmpty(identityName))
        {
          identityName = identity.Name;
        }
      }

      // Use Thread identity instead
      if (string.IsNullOrEmpty(identityName))
      {
        // The thread's identity replaces identity even when it is not authenticated. The claims
        // search below then examines the thread's identity rather than the request's.
        var threadPrincipal = Thread.CurrentPrincipal;
        if (threadPrincipal != null)
        {
          identity = threadPrincipal.Identity;
          if (identity != null && identity.IsAuthenticated)
          {
            identityName = identity.Name;
          }
        }
      }

      // Last resort: the name-identifier claim, checked on the System.Security.Claims model and on
      // the older IClaimsIdentity model. The first matching claim wins, and null is returned when
      // no step finds a name.
      if (identity != null && string.IsNullOrEmpty(identityName))
      {
        // Look up email from claims
        if (identity is ClaimsIdentity claimsIdentity)
        {
          foreach (var claim in claimsIdentity.Claims)
          {
            if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
            {
              identityName = claim.Value;
              break;
            }
          }
        }
        else
        {
          var claimid = identity as IClaimsIdentity;
          if (claimid != null)
          {
            foreach (var claim in claimid.Claims)
            {
              if (claim.ClaimType == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
              {
                identityName = claim.Value;
                break;
              }
            }
          }
        }
      }

      return identityName;
    }

    /// <summary>
    /// Gets the current identity name.
    /// If not in an online request, then the returned identity name is the current user account running the current .NET CLR process.
    /// </summary>
    public static string GetCurrentIdentityName()
    {
      // Applies the same steps as GetIdentityName(IPrincipal) to HttpContext.Current, inlined
      // here. It reads and writes the same Items keys as GetIdentityName(HttpContextBase), so both
      // share one per-request value.
      var httpContext = HttpContext.Current;
      if (httpContext == null || httpContext.Items == null)
      {
        return null;
      }

      string identityName = null;

      // Return cached value
      if (ConnectAsAppPool)
      {
        identityName = httpContext.Items["SFIdentityNameAppPool"] as string;
      }
      else
      {
        identityName = httpContext.Items["SFIdentityName"] as string;
      }

      // Get from thread
      if (string.IsNullOrEmpty(identityName) && httpContext.User != null)
      {
        // Use User identity
        var identity = httpContext.User.Identity;
        if (identity != null && identity.IsAuthenticated)
        {
          var type = identity.AuthenticationType;
          if (type.Equals("Negotiate", StringComparison.OrdinalIgnoreCase) ||
            type.Equals("NTLM", StringComparison.OrdinalIgnoreCase))
          {
            if (identity is WindowsIdentity windowsIdentity && windowsIdentity.User != null)
            {
              var sid = windowsIdentity.User.Value;
              lock (_windowsIdentityName)
              {
                if (!_windowsIdentityName.TryGetValue(sid, out identityName))
                {
                  // Look it up
                  identityName = identity.Name;
                  _windowsIdentityName[sid] = identityName;
                }
              }
            }
          }

          if (string.IsNullOrEmpty(identityName))
          {
            identityName = identity.Name;
          }
        }

        // Use Thread identity instead
        if (string.IsNullOrEmpty(identityName))
        {
          var threadPrincipal = Thread.CurrentPrincipal;
          if (threadPrincipal != null)
          {
            identity = threadPrincipal.Identity;
            if (identity != null && identity.IsAuthenticated)
            {
              identityName = identity.Name;
            }
          }
        }

        if (identity != null && string.IsNullOrEmpty(identityName))
        {
          // Look up email from claims
          if (identity is ClaimsIdentity claimsIdentity)
          {
            foreach (var claim in claimsIdentity.Claims)
            {
              if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
              {
                identityName = claim.Value;
                break;
              }
            }
          }
          else
          {
            var claimid = identity as IClaimsIdentity;
            if (claimid != null)
            {
              foreach (var claim in claimid.Claims)
              {
                if (claim.ClaimType == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
                {
                  identityName = claim.Value;
                  break;
                }
              }
            }
          }
        }

        // Cache it
        if (ConnectAsAppPool)
        {
          httpContext.Items["SFIdentityNameAppPool"] = identityName;
        }
        else
        {
          httpContext.Items["SFIdentityName"] = identityName;
        }
      }

      return AugmentIdentityName(identityName);
    }

    /// <summary>
    /// Removes every case-sensitive occurrence of the fixed prefix in the Replace call, wherever it
    /// appears in the name. Null and empty names pass through unchanged.
    /// </summary>
    private static string AugmentIdentityName(string identityName)
    {
      if (!string.IsNullOrEmpty(identityName))
      {
        identityName = identityName.Replace("live.com#", "");
      }
      return identityName;
    }

    #endregion

    #region GetUser

    /// <summary>
    /// Returns the User fqn of the specified HTTP context.
    /// </summary>
    public static string GetUser(HttpContextBase httpContext, bool checkThreadIdentity)
    {
      // GetIdentityName(HttpContextBase) has already augmented the name, so it goes straight to
      // the fqn lookup.
      var identityName = GetIdentityName(httpContext, checkThreadIdentity);
      return GetIdentityFqn(identityName);
    }

    /// <summary>
    /// Returns the User fqn of the specified user identity
    /// </summary>
    public static string GetUser(IPrincipal user)
    {
      // This overload of GetIdentityName does not augment, hence the explicit call.
      var identityName = GetIdentityName(user);
      identityName = AugmentIdentityName(identityName);
      return GetIdentityFqn(identityName);
    }

    /// <summary>
    /// Returns the K2 User Fqn based on the thread's user Identity.Name property (may be null).
    /// </summary>
    public static string GetCurrentUser()
    {
      var identityName = GetCurrentIdentityName();
      return GetIdentityFqn(identityName);
    }

    /// <summary>
    /// Maps an identity name to a fully qualified name through the _identityFqn cache. On a miss it
    /// connects a FormsClient as the current mode's identity and reads that connection's user. The
    /// result describes whoever the connection authenticated as, not a search for identityName, and
    /// is cached under identityName. Empty results are not cached and are retried on the next call.
    /// </summary>
    private static string GetIdentityFqn(string identityName)
    {
      string identityFqn = null;

      if (!string.IsNullOrEmpty(identityName))
      {
        // Match session to scidentity
        lock (_identityFqn)
        {
          // The lock covers only the dictionary access. Two threads that miss at the same time may
          // both query the server, and the later write replaces the earlier one.
          _identityFqn.TryGetValue(identityName, out identityFqn);
        }

        if (string.IsNullOrEmpty(identityFqn))
        {
          var forms = GetFormsClient();

          // Lookup user
          User user = forms.User;

          if (user != null)
          {
            // Set fqn
            identityFqn = user.FQN;
            if (!string.IsNullOrEmpty(identityFqn))
            {
              // Cache fqn
              lock (_identityFqn)
              {
                _identityFqn[identityName] = identityFqn;
              }

              // Set display name, as a bonus
              Object displayName = user.DisplayName;
              if (!string.IsNullOrEmpty(displayName as string))
              {
                lock (_userDisplayName)
                {
                  _userDisplayName[identityFqn] = (string)displayName;
                }
              }
            }
          }
        }
      }

      return identityFqn;
    }

    /// <summary>
    /// Gets the user domain of the current process.
    /// </summary>
    public static string GetCurrentDomain()
    {
      if (CurrentDomain == null)
      {
        try
        {
          // Any exception from Environment.UserDomainName caches an empty string, so later calls
          // do not try again.
          CurrentDomain = Environment.UserDomainName;
        }
        catch
        {
          CurrentDomain = string.Empty;
        }
      }

      return CurrentDomain;
    }

    #endregion

    #region Connection String
    /// <summary>
    /// Host-port connection string for the current request's identity. It is used to authenticate
    /// the user, not the app pool.
    /// </summary>
    public static string GetHostServerConnectionString()
    {
      return GetConnectionString();
    }

    public static string GetWorkflowServerConnectionString()
    {
      // Override so the Workflow client can handle the secondary connection
      return GetConnectionString(true);
    }

    /// <summary>
    /// Gets the connection string.
    /// </summary>
    /// <returns>The host server connection string.</returns>
    private static string GetConnectionString()
    {
      return GetConnectionString(false);
    }

    /// <summary>
    /// Gets the connection string.
    /// </summary>
    /// <returns>The server connection string.</returns>
    private static string GetConnectionString(bool useWorkflowPort)
    {
      SCConnectionStringBuilder connectionStringBuilder = null;

      connectionStringBuilder = new SCConnectionStringBuilder();

      // Connect using application settings from web.config
      var hostServerName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
      // The host defaults to localhost and the ports to 5555 and 5252. uint.Parse uses the
      // invariant culture and throws on a non-numeric setting.
      var hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
      var workflowServerPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
      var authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
      // When UserAuthDataHeader names a request header, that header's value replaces
      // DefaultAuthData. With no request, or no such header, the configured default stays.
      var userAuthDataHeaderName = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
      if (!string.IsNullOrEmpty(userAuthDataHeaderName))
      {
        authData = HttpContext.Current?.Request.Headers[userAuthDataHeaderName] ?? authData;
      }

      // KeepAlive is an integer from config, default 0, copied unchanged into the builder.
      var keepAliveInterval = int.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

      connectionStringBuilder.Host = hostServerName;
      connectionStringBuilder.Port = useWorkflowPort ? workflowServerPort : hostServerPort;
      // The request identity decides the credentials. An identity that
      // K2AuthenticationIdentity.TryCast accepts supplies user, password, domain and label. A
      // FormsIdentity has its ticket turned into credentials. Anything else, including no request
      // at all, connects integrated with no explicit credentials. That last case relies on the
      // Windows identity set by HandleIdentityImpersonation.
      if (K2AuthenticationIdentity.TryCast(HttpContext.Current, out var k2AuthIdentity))
      {
        // Logged in with K2 (label-encoded username)
        SetAuthenticationData(connectionStringBuilder, k2AuthIdentity, authData);
        connectionStringBuilder.Integrated = IsIntegratedLabel(k2AuthIdentity.Label);
      }
      else if (TryCastIdentity<FormsIdentity>(HttpContext.Current, out var formsIdentity))
      {
        // Logged in with another provider (token-based)
        SetAuthenticationData(connectionStringBuilder, formsIdentity, authData);
        // In the forms branch the label was just parsed from the ticket credentials into the
        // builder, so it is read back from there.
        connectionStringBuilder.Integrated = IsIntegratedLabel(connectionStringBuilder.SecurityLabelName);
      }
      else
      {
        // Logged in with Windows
        connectionStringBuilder.Integrated = true;
      }
      // Every string built here is marked as a primary login. AuthenticateSecondary is the only
      // place in this class that clears it.
      connectionStringBuilder.IsPrimaryLogin = true;

      connectionStringBuilder.KeepAlive = keepAliveInterval;

      return connectionStringBuilder.ConnectionString;
    }

    /// <summary>
    /// Gets the identity of the current context.
    /// </summary>
    /// <remarks>
    /// In runtime designer projects, the http context can be null.
    /// </remarks>
    /// <typeparam name="T">The class type that is expected.</typeparam>
    /// <param name="httpContext">The current http context.</param>
    /// <param name="identity">The identity of the class type expected, or null if it cannot be determined.</param>
    /// <returns>Whether the identity could be retrieved.</returns>
    private static bool TryCastIdentity<T>(HttpContext httpContext, out T identity)
      where T : class, IIdentity
    {
      // Null-conditional access makes a missing context, user or identity, or an identity of
      // another type, all yield false.
      identity = httpContext?.User?.Identity as T;
      return identity != null;
    }

    /// <summary>
    /// Gets the connection string for the connection pool.
    /// <para/>
    /// The connection pool does not authenticate.
    /// </summary>
    /// <returns>The server connection string.</returns>
    private static string GetPoolConnectionString(bool useWorkflowPort)
    {
      // Connect using application settings from web.config
      var hostServerName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
      var hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
      var workflowServerPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
      var authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
      var userAuthDataHeaderName = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
      var keepAliveInterval = int.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

      // Unlike GetConnectionString, this reads HttpContext.Current without a null check. It
      // therefore needs a live request whenever UserAuthDataHeader is set.
      if (!string.IsNullOrEmpty(userAuthDataHeaderName))
      {
        authData = HttpContext.Current.Request.Headers[userAuthDataHeaderName] ?? authData;
      }

      // Same host, port and keep-alive as GetConnectionString, but with no credentials and
      // Authenticate=false, so Open only establishes the session. GetPoolConnection authenticates
      // afterwards, by token or through OpenOrAuthenticate.
      var connectionStringBuilder = new SCConnectionStringBuilder
      {
        Host = hostServerName,
        Port = useWorkflowPort ? workflowServerPort : hostServerPort,
        Authenticate = false,
        Integrated = false, // use explicit credentials
        IsPrimaryLogin = true,
        KeepAlive = keepAliveInterval
      };

      return connectionStringBuilder.ConnectionString;
    }

    /// <summary>
    /// Gets the connection string for the app pool.
    /// IntegratedSecurityLabels must be empty or case-insensitive exclusive in relation to NonIntegratedSecurityLabels
    /// </summary>
    /// <returns>The application pool connection string.</returns>
    public static string GetAppPoolConnectionString()
    {
      // Host-port variant, used by OpenOrAuthenticate and GetEnvironmentSettingsManagerInstance
      // for app pool connections.
      return GetAppPoolConnectionString(false);
    }

    /// <summary>
    /// Gets the connection string for the app pool.
    /// IntegratedSecurityLabels must be empty or case-insensitive exclusive in relation to NonIntegratedSecurityLabels
    /// </summary>
    /// <returns>The application pool connection string.</returns>
    public static string GetAppPoolConnectionString(bool useWorkflowPort)
    {
      SCConnectionStringBuilder connectionStringBuilder = null;

      try
      {
        connectionStringBuilder = new SCConnectionStringBuilder();

        // Connect using defaults from web.config
        var explicitAuthUser = ConfigurationManager.AppSettings["ExplictAuthUser"] ?? "";
        var explicitAuthUserPassword = ConfigurationManager.AppSettings["ExplictAuthUserPassword"] ?? "";
        var nonIntegratedSecLabels = ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"] ?? ""; // Optional
        // Only the text before the first ';' is used, so "A;B" gives "A". An unset setting gives
        // an empty label, which keeps the connection integrated below.
        var nonIntegratedSecLabel = nonIntegratedSecLabels.Split(new[] { ';' })[0];
        var hostServerName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
        var hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
        var workflowServerPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
        // DefaultAuthData is used exactly as configured. The request-header override applied to
        // user connections does not apply to the pool account.
        var authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";

        var keepAliveInterval = int.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

        connectionStringBuilder.Host = hostServerName;
        if (useWorkflowPort)
        {
          connectionStringBuilder.Port = workflowServerPort;
        }
        else
        {
          connectionStringBuilder.Port = hostServerPort;
        }

        if (!string.IsNullOrEmpty(authData))
        {
          connectionStringBuilder.AuthData = authData;
        }
        connectionStringBuilder.IsPrimaryLogin = true;

        // Integrated is the default, so the string connects as the process's Windows account.
        // Explicit credentials replace it only when both a user name and a label are configured.
        connectionStringBuilder.Integrated = true;
        if (!String.IsNullOrEmpty(explicitAuthUser) && !string.IsNullOrEmpty(nonIntegratedSecLabel))
        {
          connectionStringBuilder.Integrated = false;
          connectionStringBuilder.SecurityLabelName = nonIntegratedSecLabel;
          connectionStringBuilder.UserID = explicitAuthUser;
          connectionStringBuilder.Password = explicitAuthUserPassword;
        }
        connectionStringBuilder.KeepAlive = keepAliveInterval;
      }
      catch
      {
        throw;
      }

      return connectionStringBuilder.ConnectionString;
    }

    #endregion

    #region SetAuthenticationData

    /// <summary>
    /// Sets the connection string authorization details using K2 authentication data.
    /// </summary>
    /// <param name="connectionStringBuilder"></param>
    /// <param name="identity">The identity from the http context.</param>
    /// <param name="authData"></param>
    private static void SetAuthenticationData(SCConnectionStringBuilder connectionStringBuilder, K2AuthenticationIdentity identity, string authData)
    {
      // Copies the credentials from the label-encoded identity. Domain and auth data are set only
      // when non-empty, so the builder's defaults otherwise stand.
      connectionStringBuilder.UserID = identity.Name;
      connectionStringBuilder.Password = identity.Password;
      if (!string.IsNullOrEmpty(identity.Domain))
      {
        connectionStringBuilder.WindowsDomain = identity.Domain;
      }

      connectionStringBuilder.SecurityLabelName = identity.Label;
      if (!string.IsNullOrEmpty(authData))
      {
        connectionStringBuilder.AuthData = authData;
      }
    }

    private static void SetAuthenticationData(SCConnectionStringBuilder connectionStringBuilder, FormsIdentity identity, string authData)
    {
      // The forms ticket's UserData, together with the identity name, is handed to
      // AuthenticationHandler.BuildCredentials. That call returns label-prefixed credentials.
      var ticket = identity.Ticket;

      // Use ADFS token
      var header = new AuthenticationHeader
      {
        UserName = identity.Name,
        Token = ticket.UserData
      };
      var credentials = AuthenticationHandler.BuildCredentials(header);
      var userName = credentials.UserName;
      var colon = userName.IndexOf(':');
      var backslash = userName.IndexOf('\\');
      var label = userName.Substring(0, colon);
      String domain;
      String login;
      if (backslash > colon)
      {
        domain = userName.Substring(colon + 1, backslash - colon - 1);
        login = userName.Substring(backslash + 1);
      }
      else
      {
        domain = null;
        login = userName.Substring(colon + 1);
      }
      connectionStringBuilder.UserID = login;
      connectionStringBuilder.Password = credentials.Password;
      if (!String.IsNullOrEmpty(domain))
      {
        connectionStringBuilder.WindowsDomain = domain;
      }
      connectionStringBuilder.SecurityLabelName = label;
      if (!String.IsNullOrEmpty(authData))
      {
        connectionStringBuilder.AuthData = authData;
      }
    }
    #endregion

    #region OpenOrAuthenticate

    /// <summary>
    /// The connection string is built first, under the thread's normal identity, because it reads
    /// the request user and configuration. Only the open or authenticate call runs under the
    /// Windows identity chosen by HandleIdentityImpersonation, which integrated logons depend on.
    /// </summary>
    private static void OpenOrAuthenticate(BaseAPIConnection connection, bool asAppPool)
    {
      // Use this connection string unless we're already connected
      String connectionString = null;
      if (asAppPool)
      {
        connectionString = ConnectionClass.GetAppPoolConnectionString();
      }
      else
      {
        connectionString = ConnectionClass.GetConnectionString();
      }

      HandleIdentityImpersonation(asAppPool, () =>
      {
        // An already open connection, such as one taken from the pool, is re-authenticated on its
        // existing session rather than opened again.
        if (connection.IsConnected)
        {
          connection.Authenticate(connectionString);
        }
        else
        {
          connection.Open(connectionString);
        }
      });
    }

    /// <summary>
    /// Adds a second set of credentials to an already connected BaseAPIConnection. It starts from
    /// the current request's primary connection string for host, port and keep-alive. It then
    /// overrides label, user, password, password caching and auth data from the supplied
    /// credentials. Unlike the other paths, it runs without HandleIdentityImpersonation.
    /// </summary>
    public static void AuthenticateSecondary(BaseAPIConnection baseApiConnection, SecondaryAuthenticationCredentials credentials)
    {
      // Build the connection string
      var secondaryConnectionStringBuilder = new SCConnectionStringBuilder(GetConnectionString())
      {
        Authenticate = true,
        IsPrimaryLogin = false, // first call to authenticate with service.
        Integrated = false,
        SecurityLabelName = credentials.ProviderName,
        UserID = credentials.Username,
        Password = credentials.Password,
        CachePassword = credentials.CacheCredentials,
        AuthData = credentials.AuthData
      };

      baseApiConnection.Authenticate(secondaryConnectionStringBuilder.ConnectionString);
    }
    #endregion

    #region Connection Pool

    #region TryCredentialToken

    /// <summary>
    /// Returns true only when a non-empty token was accepted by SetConnectionSecurityContext.
    /// Otherwise the connection is fully authenticated from a connection string and false is
    /// returned, which tells Connect to mint and store a new token. Exceptions from the reflected
    /// call are not caught here.
    /// </summary>
    private static bool TryCredentialToken(BaseAPIConnection connection, string credentialToken, bool asAppPool)
    {
      // Attempt to use the K2 credential token to quickly reauthenticate the connection
      if (string.IsNullOrEmpty(credentialToken) || !SetConnectionSecurityContext(connection, credentialToken))
      {
        // Could not reauthenticate using the K2 credential token, so reauthenticate with the username and password
        // The Timeout setting should also have been set above
        OpenOrAuthenticate(connection, asAppPool);
        return false;
      }
      return true;
    }

    #endregion

    #region GetPoolConnection

    /// <summary>
    /// Hands back an open, authenticated connection that the caller now owns. tokenApplied reports
    /// whether it was authenticated with a credential token rather than a connection string.
    /// </summary>
    private static BaseAPIConnection GetPoolConnection(bool asAppPool, out bool tokenApplied, out string credentialToken)
    {
      BaseAPIConnection connection = null;
      tokenApplied = false;
      credentialToken = null;

      TimeSpan connectionConnectionTime;
      var connectionTooOld = 0L;
      // A zero MaxConnectionPoolAge means no limit, mapped to long.MaxValue so the age test below
      // always passes. The default of two hours is 72,000,000,000 ticks.
      var connectionMaxAge = ConnectionClass.MaxConnectionPoolAge == TimeSpan.Zero ? long.MaxValue : ConnectionClass.MaxConnectionPoolAge.Ticks;

      // Try to reuse a connection from the connection pool
      if (connection == null)
      {
        // Remove old items
        while (ConnectionClass.ConnectionPool.TryTake(string.Empty, out connection, out connectionConnectionTime))
        {
          // This connection "is as of" X time ago
          connectionTooOld = DateTime.UtcNow.Ticks - connectionConnectionTime.Ticks;
          // A pooled entry is kept only if it exists, is still connected and is younger than the
          // limit. The value from TryTake is read as a tick count and subtracted from the current
          // UTC ticks. Entries are taken from the empty-string key, which is the shared pool.
          if (connection != null && connection.IsConnected && (connectionTooOld < connectionMaxAge))
          {
            try
            {
              // If applying the token throws, the error is traced and the entry falls through to
              // disposal. The loop then tries the next pooled entry.
              tokenApplied = ConnectionClass.TryCredentialToken(connection, credentialToken, asAppPool);
              // Found a good candidate, use it
              break;
            }
            catch (Exception exception)
            {
              Trace.WriteLine(string.Format(ServerProviderResources.ErrorFailedToApplyTokenToConnection, exception.ToString()));
            }
          }
          // The connection has expired and cannot be reused
          connection?.Dispose();
          // Every rejected or failed entry is disposed rather than put back, so stale connections
          // leave the pool here.
          connection = null;
          connectionTooOld = 0L;
        }
      }

      // If there are no connections available to reuse
      if (connection == null)
      {
        // Create the connection without authenticating
        var connectionString = ConnectionClass.GetPoolConnectionString(false);
        // When the pool gives nothing usable, a new connection is opened with the credential-free
        // pool string. It is then authenticated by token or by the full connection string.
        connection = new BaseAPI().CreateConnection();

        // Open and authenticate the connection
        connection.Open(connectionString);

        // Authenticate the connection with the token or username/password
        tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
      }
      // The connection is not returned to the pool here; ownership passes to the caller.
      return connection;
    }
    #endregion

    #region GetConnectionSecurityContext

    /// <summary>
    /// Invokes the method via reflection from the K2 assembly, if the method is available in the current K2 version.
    /// <para/>
    /// Generates and returns a new token for the given credential.
    /// This new token can be returned to the client and cached on the client for fast reauthentication with SetConnectionSecurityContext.
    /// GetConnectionSecurityContext and SetConnectionSecurityContext should be used exclusively.
    /// You must retain control of the token and never expose it to other users
    /// </summary>
    /// <param name="connection">The connection to use for the token</param>
    /// <param name="credentialToken">The credential token string. The maximum length is 38 characters and cannot contain spaces.</param>
    /// <returns>A unique string that can be used to quickly reauthenticate the credential. The duration the token is valid is the same as K2Connection.ConnectionSecurityContextDuration</returns>
    private static string GetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
    {
      // Return K2 credential token
      if (ConnectionClass.IsCredentialTokensSupported)
      {
        // With no token name supplied, a new 36-character GUID string is used. The reflected
        // result is cast with as, so a non-string result becomes null.
        if (string.IsNullOrEmpty(credentialToken))
        {
          credentialToken = Guid.NewGuid().ToString();
        }
        return ConnectionClass._baseAPIConnectionType_GetConnectionSecurityContext.Invoke(connection, new object[] {credentialToken}) as string;
      }
      // Method not supported
      return null;
    }
    #endregion

    #region ReleaseConnectionSecurityContext

    /// <summary>
    /// Invokes the method via reflection from the K2 assembly, if the method is available in the current K2 version.
    /// <para/>
    /// Returns true if the security context for the stored token can be closed. There must be no other open tokens that have been generated and stored using GetConnectionSecurityContext.
    /// Use this method to reset the default credential back to the default.
    /// GetConnectionSecurityContext and SetConnectionSecurityContext should be used exclusively.
    /// You must retain control of the token and never expose it to other users
    /// </summary>
    /// <param name="connection">The connection to use for the token</param>
    /// <returns>true if the security context for the stored token can be closed</returns>
    private static bool ReleaseConnectionSecurityContext(BaseAPIConnection connection)
    {
      // The && short-circuit skips invoking a null MethodInfo when tokens are unsupported. The
      // reflected result is unboxed as bool.
      return ConnectionClass.IsCredentialTokensSupported && ((bool)ConnectionClass._baseAPIConnectionType_ReleaseConnectionSecurityContext.Invoke(connection, null));
    }
    #endregion

    #region SetConnectionSecurityContext

    /// <summary>
    /// Invokes the method via reflection from the K2 assembly, if the method is available in the current K2 version.
    /// <para/>
    /// Reauthenticates the connection using the token cached from GetConnectionSecurityContext.
    /// Throws SourceCode.Hosting.Exceptions.FaultException with SecurityContextNameNotFound or SecurityContextExpired
    /// Returns false if the method failed to authenticate with the token
    /// GetConnectionSecurityContext and SetConnectionSecurityContext should be used exclusively.
    /// You must retain control of the token and never expose it to other users
    /// </summary>        
    /// <param name="connection">The connection to use for the token</param>        
    /// <param name="credentialToken">The cached token string</param>
    /// <returns>true if the token was applied</returns>
    private static bool SetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
    {
      // Apply K2 credential token
      if (ConnectionClass.IsCredentialTokensSupported)
      {
        // An empty token is replaced by a new GUID before invoking. The reflected result is
        // unboxed as bool, and any exception from the invoked method surfaces wrapped by
        // reflection.
        if (string.IsNullOrEmpty(credentialToken))
        {
          credentialToken = Guid.NewGuid().ToString();
        }
        return (bool)ConnectionClass._baseAPIConnectionType_SetConnectionSecurityContext.Invoke(connection, new object[] {credentialToken});
      }
      // Method not supported
      return false;
    }
    #endregion

    #region GetRequestCredentialToken

    /// <summary>
    /// Finds a token for the request identity, first from the encrypted cookie and then from the
    /// in-memory entry for that identity name. The cookie is accepted only if it names the same
    /// identity and, when server variables are configured, was written for the same request values.
    /// Returns null when the request has no identity name.
    /// </summary>
    private static string GetRequestCredentialToken()
    {
      String credentialToken = null;

      // GetCurrentIdentityName returns a name only inside a request, so HttpContext.Current is
      // non-null whenever the cookie code below runs.
      var identityName = ConnectionClass.GetCurrentIdentityName();
      if (!String.IsNullOrEmpty(identityName))
      {
        // Look for a cookie containing the token
        if (!String.IsNullOrEmpty(AuthenticationCookieName))
        {
          var cookie = HttpContext.Current.Request.Cookies[AuthenticationCookieName];
          if (cookie != null && !String.IsNullOrEmpty(cookie.Value))
          {
            try
            {
              var decrypted = MachineKeyUtility.Decrypt(cookie.Value, false);
              // The decrypted value is NUL-separated, as SetRequestCredentialToken writes it: [0]
              // ticks, [1] identity name, [2] token, [3] GUID, and [4] the server-variable string
              // when configured. A failed decrypt, or too few parts, throws into the catch below.
              var parts = decrypted.Split((char)0);
              if (identityName.Equals(parts[1], StringComparison.OrdinalIgnoreCase))
              {
                // Token issued for this user
                credentialToken = parts[2];
              }

              // Verify token hasn't been used by the wrong server variables
              if (ConnectionClass._credentialTokenServerVariables != null)
              {
                // Request values are joined exactly as when the cookie was written, each prefixed
                // by "_". With REMOTE_ADDR and HTTP_HOST configured and values X and Y, the string
                // is "_X_Y". A missing variable adds "_(null)". A cookie with no fifth part
                // compares as empty and is rejected.
                var tokenServerVariablesValue = parts.Length > 4 ? parts[4] : string.Empty;
                var requestServerVariablesValue = string.Empty;

                var requestServerVariables = HttpContext.Current.Request.ServerVariables;
                foreach (var credentialTokenServerVariable in ConnectionClass._credentialTokenServerVariables)
                {                  
                  // Prefer HTTP_X_FORWARDED_FOR where available, for IIS compatibility (avoids setting "Forwarded Header" and rewrite rules)
                  var serverVariable = credentialTokenServerVariable;
                  // REMOTE_ADDR is read from HTTP_X_FORWARDED_FOR whenever that variable is
                  // non-empty, on both the write and the check, so the two stay comparable.
                  if (serverVariable == "REMOTE_ADDR" && !String.IsNullOrEmpty(requestServerVariables["HTTP_X_FORWARDED_FOR"]))
                  {
                    serverVariable = "HTTP_X_FORWARDED_FOR";
                  }

                  requestServerVariablesValue += "_" + (requestServerVariables[serverVariable] ?? "(null)");
                }

                // The comparison ignores case. Any difference clears the token, even when the
                // identity matched.
                if (!tokenServerVariablesValue.Equals(requestServerVariablesValue, StringComparison.InvariantCultureIgnoreCase))
                {
                  // The credential token was not issued for this client, so don't use it
                  credentialToken = null;
                }
              }
            }
            catch (Exception exception)
            {
              // Decrypt and parse errors are written to trace under this class's category, and the
              // cookie is ignored.
              Trace.Write(string.Format(ServerProviderResources.ErrorFailedToDecryptToken, exception.ToString()), ConnectionClass.TraceCategory);
            }
          }
        }

        // Try load from memory
        if (string.IsNullOrEmpty(credentialToken) && !string.IsNullOrEmpty(identityName))
        {
          // Memory is used whenever the cookie gave no token, including when the cookie was
          // rejected above. This entry is shared by every request with the same identity name.
          lock (_authenticationTokensSync)
          {
            AuthenticationTokens.TryGetValue(identityName, out credentialToken);
          }
        }
      }

      return credentialToken;
    }
    #endregion

    #region SetRequestCredentialToken

    /// <summary>
    /// Stores a newly issued token for the request identity in memory and, except for WebSocket
    /// requests, in an encrypted cookie. The cookie value is ticks, identity name, token and a new
    /// GUID separated by NUL characters. The server-variable string is appended when configured,
    /// and the whole value is encrypted with MachineKeyUtility.
    /// </summary>
    private static void SetRequestCredentialToken(HttpContext context, string credentialToken)
    {
      if (!string.IsNullOrEmpty(credentialToken))
      {
        // The identity is resolved the same way GetRequestCredentialToken resolves it, so the
        // memory key and the cookie's name field match on the next read.
        var identityName = ConnectionClass.GetCurrentIdentityName();
        if (!string.IsNullOrEmpty(identityName))
        {
          // Save to memory
          lock (_authenticationTokensSync)
          {
            AuthenticationTokens[identityName] = credentialToken;
          }

          // WebSocket requests keep only the in-memory copy; no cookie is written for them.
          if (context.IsWebSocketRequest)
          {
            // Don't create a new token for websockets
            return;
          }

          // Create new token
          var token = new StringBuilder();
          token.Append(DateTime.UtcNow.Ticks);
          token.Append((char)0);
          token.Append(identityName);
          token.Append((char)0);
          token.Append(credentialToken);
          token.Append((char)0);
          // The random GUID makes each cookie value different, even for the same user and token.
          token.Append(Guid.NewGuid());

          if(ConnectionClass._credentialTokenServerVariables != null)
          {
            token.Append((char)0);
            var requestServerVariables = HttpContext.Current.Request.ServerVariables;
            foreach (var credentialTokenServerVariable in ConnectionClass._credentialTokenServerVariables)
            {
              // Prefer HTTP_X_FORWARDED_FOR where available, for IIS compatibility (avoids setting "Forwarded Header" and rewrite rules)
              var serverVariable = credentialTokenServerVariable;
              if (serverVariable == "REMOTE_ADDR" && !String.IsNullOrEmpty(requestServerVariables["HTTP_X_FORWARDED_FOR"]))
              {
                serverVariable = "HTTP_X_FORWARDED_FOR";
              }

              token.Append("_" + (requestServerVariables[serverVariable] ?? "(null)"));
            }
          }

          // Save to cookie
          var cookieValue = MachineKeyUtility.Encrypt(token.ToString(), false);
          var cookie = new HttpCookie(AuthenticationCookieName, cookieValue);
          cookie.HttpOnly = ConnectionClass.HttpOnlyCookie;
          // Scoping the cookie to the application's virtual path means browsers send it only to
          // requests under this application.
          cookie.Path = HttpRuntime.AppDomainAppVirtualPath;

          // Credential cookie has a long duration because it has its own timestamp and random token value within it to avoid replay attacks.
          if (!AuthenticationCookieDuration.Equals(TimeSpan.Zero))
          {
            // With a zero duration Expires stays unset, which makes it a session cookie that the
            // browser drops when it closes.
            cookie.Expires = DateTime.UtcNow.Add(AuthenticationCookieDuration);
          }

          context.Response.Cookies.Add(cookie);
        }
      }
    }
    #endregion

    #region GetAppPoolCredentialToken

    /// <summary>
    /// App pool tokens exist only in memory. They are keyed by the pool account's Windows name in
    /// the same AuthenticationTokens dictionary used for request users.
    /// </summary>
    private static string GetAppPoolCredentialToken()
    {
      String credentialToken = null;

      var identityName = ConnectionClass.GetAppPoolIdentityName();
      if (!string.IsNullOrEmpty(identityName))
      {
        // Try load from memory
        lock (_authenticationTokensSync)
        {
          AuthenticationTokens.TryGetValue(identityName, out credentialToken);
        }
      }

      return credentialToken;
    }
    #endregion

    #region SetAppPoolCredentialToken

    /// <summary>
    /// An empty token or an empty pool account name is ignored, which leaves any existing entry
    /// untouched.
    /// </summary>
    private static void SetAppPoolCredentialToken(string credentialToken)
    {
      if (!string.IsNullOrEmpty(credentialToken))
      {
        var identityName = ConnectionClass.GetAppPoolIdentityName();
        if (!string.IsNullOrEmpty(identityName))
        {
          // Save to memory
          lock (_authenticationTokensSync)
          {
            AuthenticationTokens[identityName] = credentialToken;
          }
        }
      }
    }
    #endregion
    #endregion

    /// <summary>
    /// Connects the specified HTTP API client using the request user identity, or appPool account if ConnectAsAppPool is true
    /// </summary>
    public static void Connect(BaseAPI baseAPI)
    {
      // ConnectAsAppPool is read at call time, so the request flag or the configuration decides
      // which identity this connection uses.
      Connect(baseAPI, ConnectAsAppPool);
    }

    /// <summary>
    /// Tries three sources in order. First, the connection already in HttpContext.Items for this
    /// mode, if still connected and authenticated. Second, the shared pool, when pooling is on and
    /// a request exists. Third, a new connection authenticated by OpenOrAuthenticate. With
    /// per-request connections on, the result is then stored in Items for later calls in the same
    /// request.
    /// </summary>
    private static void Connect(BaseAPI baseAPI, bool asAppPool)
    {
      var context = HttpContext.Current;
      BaseAPIConnection connection = null;

      if (ConnectionClass.UseConnectionPerRequest && context != null)
      {
        // Reuse connection for this request
        if (asAppPool)
        {
          connection = context.Items[BaseAPIConnectionAppPoolKey] as BaseAPIConnection;
        }
        else
        {
          connection = context.Items[BaseAPIConnectionUserKey] as BaseAPIConnection;
        }

        // A stale cached connection is not disposed here; it is simply replaced in Items at the
        // end of this method.
        if (connection != null && connection.IsConnected && connection.IsAuthenticated)
        {
          baseAPI.Connection = connection;
          return;
        }
      }

      if (ConnectionClass.UseConnectionPooling && context != null)
      {
        bool tokenApplied;
        string credentialToken = null;
        // The credentialToken out value feeds GetConnectionSecurityContext below, which uses a new
        // GUID name when it is null.
        baseAPI.Connection = connection = GetPoolConnection(asAppPool, out tokenApplied, out credentialToken);

        // A token is minted only when none was applied and authentication succeeded. A connection
        // authenticated by token therefore keeps the existing token, and no new cookie is written.
        if (!tokenApplied && baseAPI.Connection.IsAuthenticated)
        {
          // Connection properly authenticated, so save a token
          credentialToken = GetConnectionSecurityContext(baseAPI.Connection, credentialToken);

          if (asAppPool)
          {
            SetAppPoolCredentialToken(credentialToken);
          }
          else
          {
            SetRequestCredentialToken(context, credentialToken);
          }
        }
      }
      else
      {
        // Not using the connection pool
        connection = baseAPI.CreateConnection();
        // Without a request, pooling and per-request caching are both skipped, so this path serves
        // work that runs outside HTTP requests.
        OpenOrAuthenticate(connection, asAppPool);
      }

      if (ConnectionClass.UseConnectionPerRequest && context != null)
      {
        // Cache the connection for future requests used by this user.
        // Store in Items so that it is disposed automatically at the end of the HTTP request.
        // Because this method (Connect) is called throughout the app, in potentially different HttpContexts,
        // the connection stored in Items and the connection stored in the ConnectionClass.ConnectionPool are different connections.
        // The ConnectionPool may use the same connection for different HTTP requests, but it will never hand out the same connection to two threads at once.
        // Because the Items connection is not pooled it will be disposed when this request finishes and cleaned-up automatically.        
        if (asAppPool)
        {
          // Each mode has its own Items slot, so one request can hold both a user connection and
          // an app pool connection.
          context.Items[BaseAPIConnectionAppPoolKey] = connection;
        }
        else
        {
          context.Items[BaseAPIConnectionUserKey] = connection;
        }
      }
    }

    /// <summary>
    /// Connects the specified ODBC SmartObjectClient client using the request user identity, or appPool account if ConnectAsAppPool is true
    /// </summary>
    private static void Connect(SOConnection connection)
    {
      // Opens the SmartObject connection with the settings it already holds. The only thing added
      // is the identity switch from HandleIdentityImpersonation.
      Connect(connection, ConnectAsAppPool);
    }

    private static void Connect(SOConnection connection, bool asAppPool)
    {
      HandleIdentityImpersonation(asAppPool, () =>
      {
        connection.Open();
      });
    }

    /// <summary>
    /// Connects the specified workflow client using the request user identity, or appPool account if ConnectAsAppPool is true
    /// </summary>
    private static void Connect(Connection connection)
    {
      Connect(connection, ConnectAsAppPool);
    }

    /// <summary>
    /// Builds a workflow-port connection string for the chosen mode and parses it into a
    /// ConnectionSetup before impersonation begins. The workflow connection is then opened under
    /// the matching Windows identity.
    /// </summary>
    private static void Connect(Connection connection, bool asAppPool)
    {
      string connectionString = null;
      if (asAppPool)
      {
        connectionString = GetAppPoolConnectionString(true);
      }
      else
      {
        connectionString = GetConnectionString(true);
      }

      ConnectionSetup connectionSetup = new ConnectionSetup();
      connectionSetup.ParseConnectionString(connectionString);

      HandleIdentityImpersonation(asAppPool, () =>
      {
        connection.Open(connectionSetup);
      });
    }

    /// <summary>
    /// Runs action under the Windows identity that fits the mode. App pool mode reverts to the
    /// process token with a matching thread principal. User mode impersonates the request's
    /// WindowsIdentity directly when its token allows it. When UseClaimsToWindows is on and the
    /// token does not allow it, the user's UPN is found and a UPN logon is used. Non-Windows
    /// identities run the action unchanged.
    /// </summary>
    private static void HandleIdentityImpersonation(bool asAppPool, Action action)
    {
      if (asAppPool)
      {
        // Thread.CurrentPrincipal is saved and restored in finally. The using blocks undo the
        // impersonation and dispose the process identity, even when action throws.
        var principal = Thread.CurrentPrincipal;
        try
        {
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
          {
            using (var currentIdentity = WindowsIdentity.GetCurrent())
            {
              Thread.CurrentPrincipal = new WindowsPrincipal(currentIdentity);
              action.Invoke();
            }
          }
        }
        finally
        {
          Thread.CurrentPrincipal = principal;
        }
      }
      else
      {
        // Impersonate the calling user, if it's a Windows identity
        // Note: the user's AD account must have "Act as part of the operating system".
        //       http://technet.microsoft.com/en-us/library/dn221981.aspx
        //       https://blogs.msdn.microsoft.com/winsdk/2013/10/30/service-for-user-sids-of-other-accounts/
        WindowsIdentity identity = null;
        if (HttpContext.Current != null && HttpContext.Current.User != null)
        {
          identity = HttpContext.Current.User.Identity as WindowsIdentity; // May be WindowsIdentity (Windows authentication), FormsIdentity (when encoded as a K2 credential) or others
        }

        if (identity != null)
        {
          var name = identity.Name;
          // TokenImpersonationLevel is ordered None, Anonymous, Identification, Impersonation,
          // Delegation. This branch therefore handles tokens that cannot impersonate, such as
          // Identification-level tokens.
          if (UseClaimsToWindows && identity.ImpersonationLevel < TokenImpersonationLevel.Impersonation)
          {
            string upn = null;
            bool found;
            // UPNs are cached by Windows name. Only successful lookups are stored, so a user with
            // no UPN is looked up again on every call.
            lock (_userPrincipalName)
            {
              found = _userPrincipalName.TryGetValue(name, out upn);
            }
            if (!found)
            {
              // Try the claim
              foreach (var claim in identity.Claims)
              {
                if (claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn")
                {
                  upn = claim.Value;
                  break;
                }
              }

              // The second pass accepts any claim whose type contains "userprincipalname" in any
              // letter case, not just the standard UPN claim type.
              if (String.IsNullOrEmpty(upn))
              {
                foreach (var claim in identity.Claims)
                {
                  if (claim.Type.IndexOf("userprincipalname", StringComparison.OrdinalIgnoreCase) > -1)
                  {
                    upn = claim.Value;
                    break;
                  }
                }
              }

              // Can't use Claims to Windows because it only works with WS-Federation protocol, which requires SSL and hence a domain cert (and some developers/clients may be using net.tcp or other servicePoint bindings).
              if (String.IsNullOrEmpty(upn))
              {
                // Get domain name
                try
                {
                  string domain;
                  using (Domain currentDomain = Domain.GetCurrentDomain())
                  {
                    domain = currentDomain.Name;
                  }
                  if (identity.Name.Contains(@"\"))
                  {
                    domain = identity.Name.Split('\\')[0];
                  }

                  using (var context = new PrincipalContext(ContextType.Domain, domain))
                  {
                    using (UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(context, identity.Name))
                    {
                      // Any failure here, including no domain or no matching account
                      // (FindByIdentity returning null), is traced and leaves upn empty. That
                      // leads to the exception thrown below.
                      upn = userPrincipal.UserPrincipalName;
                    }
                  }
                }
                catch (Exception exception)
                {
                  Trace.WriteLine(exception.ToString(), ConnectionClass.TraceCategory);
                }
              }

              if (!String.IsNullOrEmpty(upn))
              {
                lock (_userPrincipalName)
                {
                  _userPrincipalName[name] = upn;
                }
              }
            }

            if (!String.IsNullOrEmpty(upn))
            {
              // Impersonate as system, lookup user by UPN and impersonate them
              // Note: the user's AD account must have "Act as part of the operating system". http://technet.microsoft.com/en-us/library/dn221981.aspx
              using (WindowsIdentity.Impersonate(IntPtr.Zero))
              {
                // The UPN logon runs after reverting to the process token, so it is made as the
                // pool account. The returned identity is then impersonated and set as thread
                // principal for the action. All three changes are undone in reverse order.
                using (var identityToken = WindowsTokenClient.UpnLogon(upn))
                {
                  using (identityToken.Impersonate())
                  {
                    var principalSaved = Thread.CurrentPrincipal;
                    try
                    {
                      Thread.CurrentPrincipal = new WindowsPrincipal(identityToken);
                      action.Invoke();
                    }
                    finally
                    {
                      Thread.CurrentPrincipal = principalSaved;
                    }
                  }
                }
              }
            }
            else
            {
              // With UseClaimsToWindows on and a token that cannot impersonate, a missing UPN is
              // an error. The action does not quietly run as the pool account instead.
              throw new InvalidOperationException(ServerProviderResources.ErrorCouldNotDetermineUserPrincipalName);
            }
          }
          else
          {
            // A token at Impersonation level or above, or any Windows token when
            // UseClaimsToWindows is off, is impersonated directly. The thread principal is left as
            // it was.
            using (identity.Impersonate())
            {
              action.Invoke();
            }
          }
        }
        else
        {
          // No Windows identity: the action runs under whatever identity the thread already has,
          // and credentials travel in the connection string.
          action.Invoke();
        }
      }
    }


    /// <summary>
    /// Returns the default security label
    /// </summary>
    public static string GetDefaultSecurityLabel()
    {
      // A missing or empty DefaultSecurityLabel setting triggers a server query as the app pool.
      // The result is cached only when non-empty, so an empty answer is queried again next time.
      if (String.IsNullOrEmpty(_defaultSecurityLabel))
      {
        // The programmer can configure the default label to avoid triggering an unnecessary K2 API call
        _defaultSecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"];
        if (string.IsNullOrEmpty(_defaultSecurityLabel))
        {
          var userRoleManagerServer = new UserRoleManagerServer();
          try
          {
            Connect(userRoleManagerServer, true);      

            _defaultSecurityLabel = userRoleManagerServer.GetDefaultLabelName();
          }
          finally
          {
            // Cleanup disposes the connection only when per-request connections are off. Otherwise
            // the connection stays in HttpContext.Items for the rest of the request.
            Cleanup(userRoleManagerServer);
          }
        }
      }
      return _defaultSecurityLabel;
    }

    /// <summary>
    /// Returns the available security labels (names and display names).
    /// </summary>
    /// <remarks>
    /// Returns the default label listed first in the array, and any additional labels sorted alphabetically.
    /// Removes any label duplicates.
    /// </remarks>
    public static string[] GetSecurityLabels()
    {
      // Computed once per AppDomain. A SecurityLabels setting is used in its written order.
      // Otherwise labels come from the server, queried as the app pool, with the default label
      // moved to the front. Excluded labels and CloudElementsLabel are then removed.
      if (_securityLabels == null)
      {
        List<string> allSecurityLabels = null;

        // Read from config appsetting file
        // Format: <add key="SecurityLabels" value="K2;Custom" />
        var settingValue = ConfigurationManager.AppSettings["SecurityLabels"];
        if (!string.IsNullOrEmpty(settingValue)) // programmer-set value
        {
          // Splitting on ';' keeps empty entries, so "A;;B" gives A, an empty label and B.
          allSecurityLabels = new List<string>(settingValue.Split(';'));
        }

        // Read from UserRoleManager
        if (allSecurityLabels == null)
        {
          var userRoleManagerServer = new UserRoleManagerServer();
          try
          {
            Connect(userRoleManagerServer, true);

            // An AuthenticationException is rethrown as an ApplicationException with message
            // "GetLabelsFailed", keeping the original as the inner exception. Other exceptions
            // pass through unchanged.
            allSecurityLabels = new List<string>(userRoleManagerServer.GetLabels());
          }
          catch (AuthenticationException authenticationException)
          {
            // Note: safe to retrieve the exception message
            throw new ApplicationException("GetLabelsFailed", authenticationException);
          }
          finally
          {
            Cleanup(userRoleManagerServer);
          }

          // Make sure the default label comes first in the list of arbitrarily-sorted labels (just for the design-time UI)
          var defaultLabel = GetDefaultSecurityLabel();
          // The default label is moved only when it is present and not already first. For [A, D,
          // B] with default D, IndexOf is 1, giving [D, A, B]. An index of -1 or 0 leaves the list
          // alone. The match is case-sensitive.
          if (allSecurityLabels.IndexOf(defaultLabel) > 0)
          {
            allSecurityLabels.Remove(defaultLabel);
            allSecurityLabels.Insert(0, defaultLabel);
          }
        }

        // Cull any excluded labels
        settingValue = ConfigurationManager.AppSettings["ExcludedSecurityLabels"];
        if (!String.IsNullOrEmpty(settingValue))
        {
          foreach (string excludedSecurityLabel in settingValue.Split(';'))
          {
            // List.Remove drops only the first exact, case-sensitive match, so a label listed
            // twice keeps one copy.
            if (allSecurityLabels.Contains(excludedSecurityLabel))
            {
              allSecurityLabels.Remove(excludedSecurityLabel);
            }
          }
        }

        // For Cloud Elements API, the "CE" label is used as part of licensing, but should not be available for this as it has no security role to the Environment Library.
        if (allSecurityLabels.Contains(CloudElementsLabel))
        {
          allSecurityLabels.Remove(CloudElementsLabel);
        }

        // The same array instance goes to every caller, so changing one of its elements changes
        // what later callers see.
        _securityLabels = allSecurityLabels.ToArray();
      }

      return _securityLabels;
    }

    /// <summary>
    /// Returns a boolean indicating whether the supplied secLabel is integrated or not.
    /// </summary>
    /// <param name="securityLabel">Security Label</param>
    /// <returns></returns>
    private static Boolean IsIntegratedLabel(String securityLabel)
    {
      // IntegratedSecurityLabels is comma-separated, with empty entries dropped, and defaults to
      // the single label in the code. Matching ignores case, and a null label never matches.
      if (_integratedLabels == null)
      {
        var integratedLabelsString = ConfigurationManager.AppSettings["IntegratedSecurityLabels"] ?? "K2";
        _integratedLabels = integratedLabelsString.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
      }

      foreach (var integratedSecLabel in _integratedLabels) // case-insensitive comparison
      {
        if (String.Equals(securityLabel, integratedSecLabel, StringComparison.InvariantCultureIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns a boolean indicating whether the supplied secLabel is not integrated or not.
    /// </summary>
    /// <param name="securityLabel">Security Label</param>
    /// <returns></returns>
    private static Boolean IsNonIntegratedLabel(String securityLabel)
    {
      // An absent NonIntegratedSecurityLabels setting means every known label that is not
      // integrated. A present but empty setting gives no labels at all, because empty entries are
      // dropped. This method splits the setting on ',', while GetAppPoolConnectionString splits it
      // on ';'.
      if (_nonIntegratedLabels == null)
      {
        var nonIntegratedLabelsString = ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"];

        if (nonIntegratedLabelsString == null)
        {
          var tempNIL = new List<string>();
          // Building the list may call GetSecurityLabels, which can connect to the server the
          // first time it runs.
          foreach (var securityLabelItem in GetSecurityLabels())
          {
            if (!IsIntegratedLabel(securityLabelItem))
            {
              tempNIL.Add(securityLabelItem);
            }
          }
          _nonIntegratedLabels = tempNIL.ToArray();
        }
        else
        {
          _nonIntegratedLabels = nonIntegratedLabelsString.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        }
      }

      foreach (var nonIntegratedSecLabel in _nonIntegratedLabels) // case-insensitive comparison
      {
        if (String.Equals(securityLabel, nonIntegratedSecLabel, StringComparison.InvariantCultureIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets the properties for the given user in the current K2 connection.
    /// </summary>
    /// <returns>current user X500 properties</returns>
    public static Dictionary<String, Object> GetUserProperties(String fqn)
    {
      // Returns an empty dictionary for an empty fqn or any failure. Every exception from
      // connecting or from GetUser is swallowed.
      Dictionary<String, Object> res = new Dictionary<String, Object>();

      if (!String.IsNullOrEmpty(fqn))
      {
        // Always authenticate as the app pool so this can lookup user properties, even if authenticating as the current user.
        UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
        var authData = ConfigurationManager.AppSettings["DefaultAuthData"]; // Optional

        IUser user = null;
        try
        {
          // Connect picks the identity from ConnectAsAppPool. This runs as the request user unless
          // the request or the configuration selects the app pool.
          Connect(userRoleManagerServer);

          // Never throws K2.Host.Exceptions.ObjectDoesNotExistException
          user = userRoleManagerServer.GetUser(fqn, authData);
        }
        catch
        {
          user = null;
        }
        finally
        {
          Cleanup(userRoleManagerServer);
        }

        if (user != null)
        {
          // The cast does not copy, so the caller receives the user's own Properties collection.
          res = (Dictionary<String, Object>)(IDictionary<String, Object>)user.Properties;
        }
      }
      return res;
    }

    /// <summary>
    /// Gets the display name of the given user in the current K2 connection.
    /// </summary>
    /// <returns>current user display name</returns>
    public static String GetUserDisplayName(String fqn)
    {
      // Answers from _userDisplayName when it can. Otherwise it queries the user, caches a
      // non-empty DisplayName, and falls back to returning the fqn itself. The fallback is not
      // cached, so a user with no display name is queried on every call. An empty fqn returns
      // null.
      string displayName = null;

      if (!string.IsNullOrEmpty(fqn))
      {
        lock (_userDisplayName)
        {
          _userDisplayName.TryGetValue(fqn, out displayName);
        }

        if (string.IsNullOrEmpty(displayName))
        {
          // Always authenticate as the app pool so this can lookup user properties, even if authenticating as the current user.
          UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
          var authData = ConfigurationManager.AppSettings["DefaultAuthData"]; // Optional

          IUser user = null;
          try
          {
            Connect(userRoleManagerServer);

            // Never throws K2.Host.Exceptions.ObjectDoesNotExistException
            // Will publish on first access
            user = userRoleManagerServer.GetUser(fqn, authData);
          }
          catch
          {
            user = null;
          }
          finally
          {
            Cleanup(userRoleManagerServer);
          }

          if (user != null && user.Properties.ContainsKey("DisplayName"))
          {
            displayName = (string)user.Properties["DisplayName"];
          }

          if (!string.IsNullOrEmpty(displayName))
          {
            // Cache it
            lock (_userDisplayName)
            {
              _userDisplayName[fqn] = displayName;
            }
          }
          else
          {
            // Default
            displayName = fqn;
          }
        }
      }

      return displayName;
    }

    /// <summary>
    /// Gets the display name of the group in the current K2 connection.
    /// </summary>
    /// <param name="fqn">The fully qualified group name.</param>
    /// <returns>The DisplayName property of the User K2 Server Object with MO "Role Manager" and OV Name="Role Manager" property DisplayName</returns>
    public static String GetGroupDisplayName(String fqn)
    {
      // Same steps as GetUserDisplayName, but for groups, cached in _groupDisplayName. A failed or
      // empty lookup returns the fqn itself and caches nothing.
      String displayName = null;

      if (!String.IsNullOrEmpty(fqn))
      {
        // Look for cached display names
        lock (_groupDisplayName)
        {
          _groupDisplayName.TryGetValue(fqn, out displayName);
        }

        // If not already found...
        if (String.IsNullOrEmpty(displayName))
        {
          // Always authenticate as the app pool so this can lookup group role, even if authenticating as the current user.
          UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
          var authData = ConfigurationManager.AppSettings["DefaultAuthData"]; // Optional

          IGroup user = null;
          try
          {
            Connect(userRoleManagerServer);

            // Never throws K2.Host.Exceptions.ObjectDoesNotExistException
            user = userRoleManagerServer.GetGroup(fqn, authData);
          }
          catch
          {
            user = null;
          }
          finally
          {
            Cleanup(userRoleManagerServer);
          }

          if (user != null)
          {
            displayName = (string)user.Properties["DisplayName"];
          }

          if (!string.IsNullOrEmpty(displayName))
          {
            // Cache it
            lock (_groupDisplayName)
            {
              _groupDisplayName[fqn] = displayName;
            }
          }
          else
          {
            // Default
            displayName = fqn;
          }
        }
      }

      return displayName;
    }

    /// <summary>
    /// Gets the a user-friendly name for the given user based on DisplayName, FirstName, GivenName or Email
    /// </summary>
    /// <param name="userProperties">The user properties.</param>
    /// <returns>Generated friendly name</returns>
    public static String GetUserFriendlyName(Dictionary<String, Object> userProperties)
    {
      // Derive from DisplayName, FirstName, GivenName or Email
      if (userProperties.ContainsKey("DisplayName"))
      {
        // Keys are tried in a fixed order: DisplayName, FirstName, GivenName, then Email. The
        // first key present wins, even when its value is empty.
        var displayName = userProperties["DisplayName"].ToString();
        return displayName;
      }
      else if (userProperties.ContainsKey("FirstName"))
      {
        var firstName = userProperties["FirstName"].ToString();
        return firstName;
      }
      else if (userProperties.ContainsKey("GivenName"))
      {
        var givenName = userProperties["GivenName"].ToString();
        return givenName;
      }
      else if (userProperties.ContainsKey("Email"))
      {
        // An email has the part before '@' title-cased under the current culture, so a local part
        // of jsmith gives Jsmith. An email without '@' is returned whole. An empty email falls
        // through to Name.
        var email = userProperties["Email"].ToString();

        if (!string.IsNullOrEmpty(email))
        {
          if (email.Contains("@"))
          {
            string firstNamePart = email.Substring(0, email.IndexOf("@"));

            firstNamePart = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(firstNamePart);

            return firstNamePart;
          }

          return email;
        }
      }

      // Name is the last resort. When none of the known keys exists, an empty string is returned.
      if (userProperties.ContainsKey("Name"))
      {
        var name = userProperties["Name"].ToString();
        return name;
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns a connected BaseAPI object.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T GetBaseApi<T>() where T : BaseAPI, new()
    {
      // The returned object holds an open connection. Pass it to Cleanup when finished.
      var baseAPI = new T();
      Connect(baseAPI);
      return baseAPI;
    }

    /// <summary>
    /// Returns a K2 SourceCode.Forms.Client.FormsClient object.
    /// </summary>
    /// <returns>K2 SourceCode.Forms.Client.FormsClient object</returns>
    public static FormsClient GetFormsClient()
    {
      // K2 Forms service would need to be running - should not be a problem for runtime Drag-and-Drop or K2 Forms Designer.
      var formsClient = new FormsClient();
      // Connects as the current mode's identity. Callers release it with Cleanup.
      Connect(formsClient);
      return formsClient;
    }

    /// <summary>
    /// Returns a K2 environment settings manager object; initializes environment object model to Live if it is not already set.
    /// </summary>
    /// <returns></returns>
    public static SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager GetEnvironmentSettingsManagerInstance()
    {
      // The connection string is chosen by ConnectAsAppPool before impersonation, and
      // initialization then runs under the matching identity. If the first, non-connecting
      // initialization finds no environment templates, the manager connects and initializes again
      // with true. It then disconnects that explicit connection before returning.
      var environmentManager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false, false);

      // Even if only reading (IsReadOnly) can't use connectAsInternalPool because it doesn't authenticate it first - it needs to know the label.
      // Environment settings extend to tables in the K2[Server] database ("K2HOST_ToplineEnvironmentVars"), which requires authenticated credentials to retrieve in *most* cases.

      String connectionString = null;
      if (ConnectionClass.ConnectAsAppPool)
      {
        connectionString = ConnectionClass.GetAppPoolConnectionString();
      }
      else
      {
        connectionString = ConnectionClass.GetConnectionString();
      }

      HandleIdentityImpersonation(ConnectAsAppPool, () =>
      {
        environmentManager.ConnectionString = connectionString;
        environmentManager.InitializeSettingsManager(false);

        if (!string.IsNullOrEmpty(environmentManager.ConnectionString) && environmentManager.EnvironmentTemplates.Count <= 0)
        {
          environmentManager.ConnectToServer();

          // Take another stab at initializing...
          environmentManager.InitializeSettingsManager(true);

          environmentManager.Disconnect();
        }
      });

      return environmentManager;
    }

    /// <summary>
    /// Cleanup connection
    /// </summary>
    public static void Cleanup(BaseAPI api)
    {
      // Releases the connection and detaches it from the API object, so the object no longer holds
      // it. With per-request connections on, the connection itself stays open in
      // HttpContext.Items.
      if (api != null && api.Connection != null)
      {
        Cleanup(api.Connection);
        api.Connection = null;
      }
    }

    /// <summary>
    /// Cleanup connection
    /// </summary>
    public static void Cleanup(BaseAPIConnection connection)
    {
      // Disposal is skipped with per-request connections because the same object sits in
      // HttpContext.Items. Later Connect calls in this request hand it out again.
      if (connection != null && !ConnectionClass.UseConnectionPerRequest)
      {
        // Only when not pooling per HttpContext, as it caller disposes it.
        connection.Dispose();
      }
    }

    #endregion
  }
}
