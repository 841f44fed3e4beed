/*
 * Builds connection strings and opens or authenticates BaseAPI connections to the host server,
 * either as the current web request's user or as the application pool's process identity, and
 * looks up user, group and security-label data over those connections. Settings are read once in
 * the static constructor, and the fields it fills steer every later call. Factory methods such as
 * GetFormsClient go through Connect, which takes a pooled connection or creates one, then calls
 * OpenOrAuthenticate. OpenOrAuthenticate runs inside HandleIdentityImpersonation so that
 * integrated logins carry the right Windows identity. Names, FQNs, labels and login methods are
 * cached in static fields shared by every request, and each client is meant to be released through
 * Cleanup.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Xml;
using Microsoft.IdentityModel.Claims;
using SourceCode.Categories.Client;
using SourceCode.Forms.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Claims.Web;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.Web;
using SourceCode.Security.Windows;
using SourceCode.Web;
using SecurityClaim = System.Security.Claims.Claim;
using SecurityClaimsIdentity = System.Security.Claims.ClaimsIdentity;


namespace SourceCode.Security.Identity.WebServices.Common
{
	/// <summary>
	/// Every member is static, so each field below is shared by all requests in the application
	/// domain. The name caches are guarded by locking the dictionary instances themselves, while
	/// the lazily filled label and identity fields are assigned without a lock.
	/// </summary>
	public static class ConnectionClass
	{
		#region Initialize Static

		private const string BaseAPIConnectionAppPoolKey = "Forms.BaseAPIConnection.AppPool";
		private const string BaseAPIConnectionUserKey = "Forms.BaseAPIConnection.User";
		/// <summary>
		/// Key in HttpContext.Items whose mere presence marks the current request as connecting
		/// under the application pool identity; ConnectAsAppPool reads and writes it.
		/// </summary>
		private const string ConnectAsAppPoolKey = "Forms.ConnectAsAppPool";
		/// <summary>
		/// Label name that GetSecurityLabels always removes, whether the label list came from
		/// configuration or from the server.
		/// </summary>
		private const string CloudElementsLabel = "CE"; // Since Cloud Elements has no ability to hide Security Labels from CALRELIO ever, this is a hack to hide them by default. 12/18/2015

		// Only used when IsCredentialTokensSupported is true
		private static Type _baseAPIConnectionType;
		/// <summary>
		/// Internal BaseAPIConnection methods resolved by reflection in the static constructor;
		/// each stays null when no method with that exact name and parameter list exists.
		/// </summary>
		private static MethodInfo _baseAPIConnectionType_GetConnectionSecurityContext;
		private static MethodInfo _baseAPIConnectionType_ReleaseConnectionSecurityContext;
		private static MethodInfo _baseAPIConnectionType_SetConnectionSecurityContext;

		private static object _authenticationTokensSync;
		private static string _defaultSecurityLabel;
		private static string[] _securityLabels;
		private static string[] _integratedLabels;
		private static string[] _nonIntegratedLabels;
		/// <summary>
		/// Cache from security label name to the ordered login method numbers that CheckLogin tries
		/// for that label; an entry is filled the first time a label is checked.
		/// </summary>
		private static Dictionary<string, List<int>> _secLabelMethods;
		/// <summary>
		/// Holds "Name-SID" of the process identity, or empty when it has no SID; null means not
		/// yet computed.
		/// </summary>
		private static string _appPoolIdentityIdentifier;
		private static string _appPoolIdentityFqn;
		/// <summary>
		/// Upper-cased, trimmed entries of the credential token server variables setting; stays
		/// null when that setting is absent, empty or NONE.
		/// </summary>
		private static List<string> _credentialTokenServerVariables;

		/// <summary>
		/// Runs once per application domain before first use. A malformed boolean, integer or time
		/// span setting throws here, and any later access to the class then fails with a
		/// TypeInitializationException.
		/// </summary>
		static ConnectionClass()
		{
			var authSection = ConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
			if (authSection != null)
			{
				AuthenticationMode = authSection.Mode;
				if (authSection.Forms != null)
				{
					FormsDefaultUrl = authSection.Forms.DefaultUrl;
					FormsLoginUrl = authSection.Forms.LoginUrl;
					// Without an explicit logout setting the URL is derived from the login URL,
					// e.g. "~/Login.aspx" becomes "~/Logout.aspx"; this needs a non-null login URL
					// in the forms section.
					FormsLogoutUrl = ConfigurationManager.AppSettings["Forms.Authentication.LogoutUrl"]
									 ?? FormsLoginUrl.Replace("Login", "Logout");
					FormsTimeout = authSection.Forms.Timeout;
					SlidingExpiration = authSection.Forms.SlidingExpiration;
				}
			}

			_connectAsAppPoolAlways = Boolean.Parse(ConfigurationManager.AppSettings["ConnectAsAppPool"] ?? "false");
			UseClaimsToWindows = Boolean.Parse(ConfigurationManager.AppSettings["CustomMapToWindows"] ?? "true");
			UseConnectionPerRequest = Boolean.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPerRequest"] ?? "true");
			UseConnectionPooling = Boolean.Parse(ConfigurationManager.AppSettings["Forms.UseConnectionPooling"] ?? "true");
			// The default "02:00:00" is two hours; a value of zero turns the age check in
			// GetPoolConnection off.
			MaxConnectionPoolAge = TimeSpan.Parse(ConfigurationManager.AppSettings["Forms.MaxConnectionPoolAge"] ?? "02:00:00");
			AuthenticationCookieName = ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Name"] ?? ".K2AUTH";
			// The setting is in whole seconds; the default "0" gives TimeSpan.Zero.
			AuthenticationCookieDuration = TimeSpan.FromSeconds(Int32.Parse(ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Duration"] ?? "0"));
			// XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", so lower-casing first
			// lets "True" pass while "yes" throws.
			TraceEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.ConnectionClass.TraceEnabled"] ?? "false").ToLowerInvariant());

			// Name caches compare keys case-insensitively; _windowsIdentityName keeps the default
			// ordinal comparer because its keys are SID strings.
			_identityFqn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_userPrincipalName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_userDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_groupDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_windowsIdentityName = new Dictionary<string, string>();
			TraceCategory = typeof(ConnectionClass).FullName;

			_authenticationTokensSync = new object();
			AuthenticationTokens = new Dictionary<string, string>();

			// Find the internal credential token methods on the BaseAPIConnection type.
			// Credential tokens are only supported when all of them are available.
			_baseAPIConnectionType = typeof(BaseAPIConnection);
			_baseAPIConnectionType_GetConnectionSecurityContext = _baseAPIConnectionType.GetMethod("GetConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
			_baseAPIConnectionType_ReleaseConnectionSecurityContext = _baseAPIConnectionType.GetMethod("ReleaseConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null);
			_baseAPIConnectionType_SetConnectionSecurityContext = _baseAPIConnectionType.GetMethod("SetConnectionSecurityContext", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
			var useCredentialTokens = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.UseCredentialTokens"] ?? "true").ToLowerInvariant());
			// Tokens are enabled only when the setting allows them (default true) and all three
			// reflected methods were found; otherwise the three wrappers return null or false
			// without invoking anything.
			if (useCredentialTokens && _baseAPIConnectionType_GetConnectionSecurityContext != null && _baseAPIConnectionType_ReleaseConnectionSecurityContext != null && _baseAPIConnectionType_SetConnectionSecurityContext != null)
			{
				IsCredentialTokensSupported = true;
			}

			ApplicationRoot = HttpRuntime.AppDomainAppVirtualPath;
			// A site at the web root reports "/", which becomes an empty string; a virtual
			// directory such as "/forms" is kept unchanged.
			if (ApplicationRoot == "/")
			{
				ApplicationRoot = String.Empty;
			}

			// For example "auth_user; remote_user" becomes AUTH_USER and REMOTE_USER; a value of
			// exactly "none", in any case, leaves the list null.
			var csvTokenServerVariables = (ConfigurationManager.AppSettings["Forms.Authentication.CredentialTokenServerVariables"] ?? "").ToUpperInvariant();
			if (!string.IsNullOrEmpty(csvTokenServerVariables) && csvTokenServerVariables != "NONE")
			{
				_credentialTokenServerVariables = new List<string>();
				var split = csvTokenServerVariables.Split(new Char[] { ',', ';' });
				foreach (var item in split)
					_credentialTokenServerVariables.Add(item.Trim());
			}

			if (_secLabelMethods == null)
			{
				_secLabelMethods = new Dictionary<string, List<int>>();
			}
		}

		private static string CurrentFileVersion { get; set; }

		private static string CurrentDomain { get; set; }

		public static string ApplicationRoot { get; set; }

		private static System.Web.Configuration.AuthenticationMode AuthenticationMode { get; set; }

		public static TimeSpan FormsTimeout { get; private set; }

		public static string FormsDefaultUrl { get; private set; }

		public static string FormsLoginUrl { get; private set; }

		public static string FormsLogoutUrl { get; private set; }

		public static bool SlidingExpiration { get; private set; }

		/// <summary>
		/// IsWindows and IsForms compare against the mode captured at startup; when the
		/// authentication section is missing, the mode keeps its default value.
		/// </summary>
		public static bool IsWindows
		{
			get { return AuthenticationMode == System.Web.Configuration.AuthenticationMode.Windows; }
		}

		public static bool IsForms
		{
			get { return AuthenticationMode == System.Web.Configuration.AuthenticationMode.Forms; }
		}

		/// <summary>
		/// Evaluated on each access against the current request; false when there is no request,
		/// user or identity.
		/// </summary>
		public static bool IsClaims
		{
			get
			{
				if (HttpContext.Current == null
					|| HttpContext.Current.User == null
					|| HttpContext.Current.User.Identity == null)
				{
					return false;
				}

				return IsClaimsIdentity(HttpContext.Current.User.Identity);
			}
		}
		/// <summary>
		/// A claims identity is recognised solely by an AuthenticationType of "Federation",
		/// compared case-insensitively.
		/// </summary>
		private static bool IsClaimsIdentity(IIdentity identity)
		{
			if (identity == null)
				throw new ArgumentNullException("identity");
			else
				return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase);
		}

		private static bool _connectAsAppPoolAlways;
		public static bool ConnectAsAppPoolSetting { get { return _connectAsAppPoolAlways; } }
		/// <summary>
		/// True when the application-wide ConnectAsAppPool setting is on or the current request
		/// carries the flag. The setter changes only the per-request flag, so false cannot override
		/// the application-wide setting, and without a request the setter does nothing.
		/// </summary>
		public static bool ConnectAsAppPool
		{
			get { return _connectAsAppPoolAlways || (HttpContext.Current != null && HttpContext.Current.Items.Contains(ConnectAsAppPoolKey)); }
			set
			{
				if (value && HttpContext.Current != null)
					HttpContext.Current.Items[ConnectAsAppPoolKey] = true;
				else if (HttpContext.Current != null)
					HttpContext.Current.Items.Remove(ConnectAsAppPoolKey);
			}
		}

		/// <summary>
		/// These values come from configuration in the static constructor but stay publicly
		/// settable; a change applies to every later request in the application domain.
		/// </summary>
		public static bool UseClaimsToWindows { get; set; }

		public static bool UseConnectionPerRequest { get; set; }

		public static bool UseConnectionPooling { get; set; }

		public static TimeSpan MaxConnectionPoolAge { get; set; }

		public static string AuthenticationCookieName { get; set; }

		public static TimeSpan AuthenticationCookieDuration { get; set; }

		private static bool IsCredentialTokensSupported { get; set; }

		private static bool TraceEnabled { get; set; }

		private static string TraceCategory { get; set; }

		#endregion Initialize Static

		private static Dictionary<string, string> AuthenticationTokens;

		#region ConnectionPool

		private static IConnectionPool<BaseAPIConnection> _connectionPools;

		/// <summary>
		/// Default Instance Only!
		/// </summary>
		public static IConnectionPool<BaseAPIConnection> ConnectionPool
		{
			// Falls back to ConnectionPool<BaseAPIConnection>.Default on first read; assigning
			// null makes the next read return the default again.
			get
			{
				if (object.ReferenceEquals(null, _connectionPools))
					_connectionPools = ConnectionPool<BaseAPIConnection>.Default;
				return _connectionPools;
			}
			set { _connectionPools = value; }
		}

		#endregion ConnectionPool

		#region GetCurrentUser

		private static Dictionary<string, string> _identityFqn;
		private static Dictionary<string, string> _windowsIdentityName;

		/// <summary>
		/// Returns the identifier of the application pool identity.
		/// </summary>
		/// <returns>The application pool identity's identifier; otherwise an empty string.</returns>
		internal static string GetAppPoolIdentityIdentifier()
		{
			// Impersonation is reverted while the identity is read, so GetCurrent returns the
			// process account rather than the request user, e.g. "NT AUTHORITY\NETWORK
			// SERVICE-S-1-5-20". An empty result is cached as well, so a missing SID is not looked
			// up again.
			if (_appPoolIdentityIdentifier == null)
			{
				using (WindowsIdentity.Impersonate(IntPtr.Zero))
				using (WindowsIdentity appPoolIdentity = WindowsIdentity.GetCurrent())
				{
					if (appPoolIdentity?.User != null)
						_appPoolIdentityIdentifier = appPoolIdentity.Name + "-" + appPoolIdentity.User.Value;
					else
						_appPoolIdentityIdentifier = string.Empty;
				}
			}

			return _appPoolIdentityIdentifier;
		}

		/// <summary>
		/// Gets the application pool user.
		/// </summary>
		/// <returns>Application pool user's fully qualified name.</returns>
		public static string GetAppPoolUser()
		{
			// Computed once per application domain. ConnectAsAppPool is forced on, so the
			// GetFormsClient call inside GetIdentityFqn connects with the app pool connection
			// string and the server reports the process account's FQN; the thread principal is
			// switched to the process identity for the same call.
			if (_appPoolIdentityFqn == null)
			{
				string appPoolIdentifier = GetAppPoolIdentityIdentifier();
				IPrincipal originalPrincipal = Thread.CurrentPrincipal;
				// Only the per-request flag is captured, so the finally block restores exactly
				// that flag and leaves the application-wide setting untouched.
				bool connectAsAppPool = HttpContext.Current != null && HttpContext.Current.Items.Contains(ConnectAsAppPoolKey);
				try
				{
					ConnectAsAppPool = true;
					using (WindowsIdentity.Impersonate(IntPtr.Zero))
					{
						Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
						// The identifier only keys the FQN cache; the user that is looked up comes
						// from the connection's identity. A null result is stored as an empty
						// string, so it is not retried.
						_appPoolIdentityFqn = GetIdentityFqn(appPoolIdentifier) ?? string.Empty;
					}
				}
				finally
				{
					ConnectAsAppPool = connectAsAppPool;
					Thread.CurrentPrincipal = originalPrincipal;
				}
			}

			return _appPoolIdentityFqn;
		}

		/// <summary>
		/// Gets the file version of the executing assembly.
		/// </summary>
		/// <returns>Current file version.</returns>
		public static string GetCurrentFileVersion()
		{
			if (CurrentFileVersion == null)
			{
				CurrentFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			}

			return CurrentFileVersion;
		}

		/// <summary>
		/// Returns the current identity's identifier.
		/// </summary>
		/// <returns>Current identity's identifier; otherwise <c>null</c>.</returns>
		private static string GetCurrentIdentityIdentifier()
		{
			// The identifier is cached per request under a separate Items key in app pool mode, so
			// the two modes never share a value. On a miss it is derived from the request user and
			// stored unaltered, and AugmentIdentityName is applied on every return.
			HttpContext httpContext = HttpContext.Current;
			if (httpContext == null || httpContext.Items == null)
				return null;

			string identifier = ConnectAsAppPool ? httpContext.Items["SFIdentityIdentifierAppPool"] as string : httpContext.Items["SFIdentityIdentifier"] as string;
			if (string.IsNullOrEmpty(identifier) && httpContext.User != null)
			{
				identifier = GetIdentityIdentifier(httpContext.User);
				httpContext.Items[ConnectAsAppPool ? "SFIdentityIdentifierAppPool" : "SFIdentityIdentifier"] = identifier;
			}

			return AugmentIdentityName(identifier);
		}

		/// <summary>
		/// Builds a key that is unique per authenticated user, for use in the FQN cache. The name
		/// comes, in order of preference, from the SID-to-name map for Windows logins, the request
		/// identity's Name, the thread principal's name, and finally the NameIdentifier claim. A
		/// suffix is then added according to the authentication type.
		/// </summary>
		private static string GetIdentityIdentifier(IPrincipal user)
		{
			string identity = null;

			string windowsIdentitySid = null;
			IIdentity iIdentity = user?.Identity;
			if (iIdentity != null && iIdentity.IsAuthenticated)
			{
				string authType = iIdentity.AuthenticationType;
				// Only Negotiate and NTLM Windows identities go through the SID map; every other
				// authentication type falls through to the identity's Name below.
				if (authType.Equals("Negotiate", StringComparison.OrdinalIgnoreCase) || authType.Equals("NTLM", StringComparison.OrdinalIgnoreCase))
				{
					// Performance optimization: _windowsIdentityName lets us map Windows SID's to Windows Identity Names.
					if (iIdentity is WindowsIdentity windowsIdentity)
					{
						if (windowsIdentity.User != null)
						{
							windowsIdentitySid = windowsIdentity.User.Value;
							lock (_windowsIdentityName)
							{
								// The first name stored for a SID is kept for the application
								// domain's lifetime, so later requests with the same SID reuse it
								// even if Name differs.
								if (!_windowsIdentityName.TryGetValue(windowsIdentitySid, out identity))
								{
									identity = iIdentity.Name;
									_windowsIdentityName[windowsIdentitySid] = identity;
								}
							}
						}
					}
				}

				if (string.IsNullOrEmpty(identity))
				{
					identity = iIdentity.Name;
				}
			}

			if (string.IsNullOrEmpty(identity))
			{
				// Reached when the request user is unauthenticated or has no name. iIdentity now
				// points at the thread principal's identity for the claim and suffix steps below,
				// even when that identity is unauthenticated.
				IPrincipal thread = Thread.CurrentPrincipal;
				if (thread != null)
				{
					iIdentity = thread.Identity;
					if (iIdentity != null && iIdentity.IsAuthenticated)
						identity = iIdentity.Name;
				}
			}

			// For Claims authentication, the name identifier claim makes the identity unique.
			if (iIdentity != null && string.IsNullOrEmpty(identity))
			{
				SecurityClaimsIdentity claimsIdentity = iIdentity as SecurityClaimsIdentity;
				if (claimsIdentity != null)
				{
					// WIF 4.5
					foreach (SecurityClaim claim in claimsIdentity.Claims)
					{
						if (claim.Type == System.Security.Claims.ClaimTypes.NameIdentifier)
						{
							identity = claim.Value;
							break;
						}
					}
				}
				else
				{
					IClaimsIdentity identity2 = iIdentity as IClaimsIdentity;
					if (identity2 != null)
					{
						// WIF 4.0
						foreach (Microsoft.IdentityModel.Claims.Claim claim in identity2.Claims)
						{
							if (claim.ClaimType == System.Security.Claims.ClaimTypes.NameIdentifier)
							{
								identity = claim.Value;
								break;
							}
						}
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(identity))
			{
				if (!string.IsNullOrEmpty(windowsIdentitySid))
				{
					// Since multiple users may have the same Windows Identity Name, the SID is appended.
					return identity + "-" + windowsIdentitySid;
				}
				else if (string.Equals(iIdentity.AuthenticationType, "Federation", StringComparison.OrdinalIgnoreCase))
				{
					// The iIdentity.GetHashCode() is required, as multiple claims providers may return user identities with the same identity.
					return (identity + "-" + iIdentity.GetHashCode());
				}
				else if (string.Equals(iIdentity.AuthenticationType, "Basic", StringComparison.OrdinalIgnoreCase))
				{
					return (identity + "-Basic");
				}
			}

			return identity;
		}

		/// <summary>
		/// Ensure the identity name is in the expected format.
		/// </summary>
		/// <param name="identityName"></param>
		/// <returns></returns>
		private static string AugmentIdentityName(string identityName)
		{
			// Every occurrence is removed, wherever it appears, e.g. "live.com#abc" becomes "abc";
			// null and empty are returned as is.
			if (!string.IsNullOrEmpty(identityName))
			{
				// Remove "live.com#" if present...
				identityName = identityName.Replace("live.com#", string.Empty);
			}

			return identityName;
		}

		/// <summary>
		/// Gets the current user.
		/// </summary>
		/// <returns>Current user's fully qualified name.</returns>
		public static string GetCurrentUser()
		{
			// With no request, or an anonymous user, the identifier is null and GetIdentityFqn
			// returns null without contacting the server.
			string identityIdentifier = GetCurrentIdentityIdentifier();
			return GetIdentityFqn(identityIdentifier);
		}

		/// <summary>
		/// On a cache miss the server is asked through a new FormsClient connected according to
		/// ConnectAsAppPool. A non-empty FQN is cached under the identifier, and the display name
		/// is cached under the FQN for GetUserDisplayName. An empty FQN is not cached and is asked
		/// for again next time. The lock is released during the server call, so two requests that
		/// miss at once both query the server and write the same key.
		/// </summary>
		private static string GetIdentityFqn(string identityIdentifier)
		{
			string identityFqn = null;

			if (!string.IsNullOrEmpty(identityIdentifier))
			{
				// Performance optimization: cache identity names
				lock (_identityFqn)
				{
					_identityFqn.TryGetValue(identityIdentifier, out identityFqn);
				}

				if (string.IsNullOrEmpty(identityFqn))
				{
					User user = GetFormsClient().User;
					if (user != null)
					{
						identityFqn = user.FQN;
						if (!string.IsNullOrEmpty(identityFqn))
						{
							lock (_identityFqn)
							{
								_identityFqn[identityIdentifier] = identityFqn;
							}

							string userDisplayName = user.DisplayName;
							if (!string.IsNullOrEmpty(userDisplayName))
							{
								lock (_userDisplayName)
								{
									_userDisplayName[identityFqn] = userDisplayName;
								}
							}
						}
					}
				}
			}

			return identityFqn;
		}

		#endregion GetCurrentUser

		#region Connection

		/// <summary>
		/// Gets the current domain.
		/// </summary>
		/// <returns>Current domain name.</returns>
		public static string GetCurrentDomain()
		{
			// Reads the process's Environment.UserDomainName; if that throws, an empty string is
			// cached, and CheckLogin then skips the login methods that need a current domain.
			if (CurrentDomain == null)
			{
				try
				{
					CurrentDomain = Environment.UserDomainName;
				}
				catch
				{
					CurrentDomain = string.Empty;
				}
			}

			return CurrentDomain;
		}

		/// <summary>
		/// Gets the current connection string.
		/// Configuration can be adjusted in the web.config file.
		/// </summary>
		/// <returns>Current connection string.</returns>
		private static string GetConnectionString()
		{
			return GetConnectionString(false);
		}

		/// <summary>
		/// Gets the current connection string.
		/// Configuration can be adjusted in the web.config file.
		/// </summary>
		/// <param name="useWorkflowPort">
		/// 	<c>True</c> to use the workflow port as configured in the web.config file,
		/// 	or <c>False</c> to user the CALRELIO host server port.
		/// </param>
		/// <returns>Current connection string.</returns>
		private static string GetConnectionString(bool useWorkflowPort)
		{
			SCConnectionStringBuilder cs = null;
			cs = new SCConnectionStringBuilder();

			// Connection keys...
			string hostServer = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
			uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
			uint workflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
			string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
			string authHeaderKeyValue = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
			// The header named by UserAuthDataHeader overrides DefaultAuthData; a missing header,
			// or no current request, keeps the configured default.
			if (!String.IsNullOrEmpty(authHeaderKeyValue))
				authData = HttpContext.Current?.Request.Headers[authHeaderKeyValue] ?? authData;

			// int.Parse throws FormatException on a non-numeric keep-alive setting.
			int keepAlive = Int32.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

			cs.Host = hostServer;

			if (useWorkflowPort)
				cs.Port = workflowPort;
			else
				cs.Port = hostServerPort;

			// Identities are tested in a fixed order: the custom authentication identity, then
			// FormsIdentity, then integrated Windows login. The last branch also covers calls made
			// outside a request.
			if (SourceCode.Security.Web.K2AuthenticationIdentity.TryCast(HttpContext.Current, out SourceCode.Security.Web.K2AuthenticationIdentity identity))
			{
				SetAuthenticationData(cs, identity, authData);
				cs.Integrated = IsIntegratedLabel(identity.Label);
			}
			else if (TryCastIdentity(HttpContext.Current, out FormsIdentity formsIdentity))
			{
				SetAuthenticationData(cs, formsIdentity, authData);
				// SetAuthenticationData has just copied the label from the forms ticket into
				// SecurityLabelName, so it must run first.
				cs.Integrated = IsIntegratedLabel(cs.SecurityLabelName);
			}
			else
			{
				// Integrated/Windows authentication...
				cs.Integrated = true;
			}

			cs.IsPrimaryLogin = true;

			// Keep-Alive is disabled by default with value 0.
			cs.KeepAlive = keepAlive;

			return cs.ConnectionString;
		}

		/// <summary>
		/// Returns false, without throwing, when the request, its user or its identity is missing
		/// or of another type.
		/// </summary>
		private static bool TryCastIdentity<T>(HttpContext httpContext, out T identity) where T : class, IIdentity
		{
			identity = httpContext?.User?.Identity as T;
			return identity != null;
		}

		/// <summary>
		/// Gets the pool connection string.
		/// Configuration can be adjusted in the web.config file.
		/// </summary>
		/// <returns></returns>
		private static string GetPoolConnectionString(bool useWorkflowPort)
		{
			string hostServer = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
			uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
			uint workflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
			int keepAlive = Int32.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");
			SCConnectionStringBuilder cs = new SCConnectionStringBuilder();
			cs.Host = hostServer;
			// Pooled connections are opened without authentication.
			cs.Authenticate = false;
			cs.Integrated = false;
			cs.IsPrimaryLogin = true;
			cs.Port = useWorkflowPort ? workflowPort : hostServerPort;
			// Keep-Alive is disabled by default with value 0.
			cs.KeepAlive = keepAlive;
			return cs.ConnectionString;
		}

		/// <summary>
		/// Gets the app pool connection string.
		/// Configuration can be adjusted in the web.config file.
		/// </summary>
		/// <returns>App pool connection string.</returns>
		public static string GetAppPoolConnectionString()
		{
			return GetAppPoolConnectionString(false);
		}

		/// <summary>
		/// Gets the app pool connection string.
		/// Configuration can be adjusted in the web.config file.
		/// </summary>
		/// <param name="useWorkflowPort">
		/// 	<c>True</c> to use the workflow port as configured in the web.config file,
		/// 	or <c>False</c> to user the CALRELIO host server port.
		/// </param>
		/// <returns>App pool connection string.</returns>
		public static string GetAppPoolConnectionString(bool useWorkflowPort)
		{
			// The connection is integrated under the process identity unless both ExplictAuthUser
			// and a first non-integrated label are configured.
			SCConnectionStringBuilder cs;

			try
			{
				cs = new SCConnectionStringBuilder();

				// Explicit authentication key...
				string userId = ConfigurationManager.AppSettings["ExplictAuthUser"] ?? "";
				string password = ConfigurationManager.AppSettings["ExplictAuthUserPassword"] ?? "";
				// Only the first ';'-separated entry is used, e.g. "LabelA;LabelB" gives "LabelA";
				// a missing setting gives an empty label, which keeps integrated login.
				// IsNonIntegratedLabel splits the same setting on ',' instead.
				string securityLabel = (ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"] ?? "")
										   .Split(new Char[] { ';' })[0];

				// Connection keys...
				string hostServer = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
				uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
				uint workflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", CultureInfo.InvariantCulture);
				string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
				string authHeaderKeyValue = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
				if (!String.IsNullOrEmpty(authHeaderKeyValue))
					authData = HttpContext.Current?.Request.Headers[authHeaderKeyValue] ?? authData;

				int keepAlive = Int32.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

				cs.Host = hostServer;

				if (useWorkflowPort)
					cs.Port = workflowPort;
				else
					cs.Port = hostServerPort;

				if (!string.IsNullOrEmpty(authData))
					cs.AuthData = authData;

				cs.IsPrimaryLogin = true;
				cs.Integrated = true;

				// Only the user and the label must be set; an empty password is passed through as
				// is.
				if (!string.IsNullOrEmpty(userId)
					&& !string.IsNullOrEmpty(securityLabel))
				{
					cs.Integrated = false;
					cs.SecurityLabelName = securityLabel;
					cs.UserID = userId;
					cs.Password = password;
				}

				// Keep-Alive is disabled by default with value 0.
				cs.KeepAlive = keepAlive;
			}
			catch
			{
				throw;
			}

			return cs.ConnectionString;
		}

		/// <summary>
		/// Domain and auth data are copied only when they are non-empty, so the builder keeps its
		/// own defaults otherwise.
		/// </summary>
		private static void SetAuthenticationData(SCConnectionStringBuilder connectionStringBuilder, SourceCode.Security.Web.K2AuthenticationIdentity identity, string authData)
		{
			connectionStringBuilder.UserID = identity.Name;
			connectionStringBuilder.Password = identity.Password;
			if (!string.IsNullOrEmpty(identity.Domain))
				connectionStringBuilder.WindowsDomain = identity.Domain;
			connectionStringBuilder.SecurityLabelName = identity.Label;
			if (!String.IsNullOrEmpty(authData))
				connectionStringBuilder.AuthData = authData;
		}

		private static void SetAuthenticationData(SCConnectionStringBuilder connectionStringBuilder, FormsIdentity identity, string authData)
		{
			FormsAuthenticationTicket ticket = identity.Ticket;

			AuthenticationCredentials credentials = AuthenticationHandler.BuildCredentials(new AuthenticationHeader
			{
				UserName = identity.Name,
				Token = ticket.UserData
			});

			string name = credentials.UserName;
			int s1 = name.IndexOf(':');
			int s2 = name.IndexOf('\\');
			string secName = name.Substring(0, s1);
			String userDomain;
			String userName;
			if (s2 > s1)
			{
				userDomain = name.Substring(s1 + 1, s2 - s1 - 1);
				userName = name.Substring(s2 + 1);
			}
			else
			{
				userDomain = null;
				userName = name.Substring(s1 + 1);
			}
			

			connectionStringBuilder.UserID = userName;
			connectionStringBuilder.Password = credentials.Password;
			if (!string.IsNullOrEmpty(userDomain))
				connectionStringBuilder.WindowsDomain = userDomain;
			connectionStringBuilder.SecurityLabelName = secName;
			if (!String.IsNullOrEmpty(authData))
				connectionStringBuilder.AuthData = authData;
		}

		/// <summary>
		/// Chooses the app pool or the user connection string, then, inside the matching
		/// impersonation, authenticates an open connection (as pooled ones are) or opens a closed
		/// one.
		/// </summary>
		private static void OpenOrAuthenticate(BaseAPIConnection connection, bool asAppPool)
		{
			string connectionString = null;

			if (asAppPool)
				connectionString = GetAppPoolConnectionString();
			else
				connectionString = GetConnectionString();

			HandleIdentityImpersonation(asAppPool, () =>
			{
				if (connection.IsConnected)
					connection.Authenticate(connectionString);
				else
					connection.Open(connectionString);
			});
		}

		/// <summary>
		/// Adds a secondary login on top of an authenticated connection. It starts from the current
		/// user's string to keep host, port, keep-alive and other settings, then replaces the
		/// credentials and auth data with the supplied ones.
		/// </summary>
		public static void AuthenticateSecondary(BaseAPIConnection baseApiConnection, SecondaryAuthenticationCredentials credentials)
		{
			var sb = new SCConnectionStringBuilder(GetConnectionString());
			sb.Authenticate = true;
			sb.IsPrimaryLogin = false;
			sb.Integrated = false;
			sb.SecurityLabelName = credentials.ProviderName;
			sb.UserID = credentials.Username;
			sb.Password = credentials.Password;
			sb.CachePassword = credentials.CacheCredentials;
			sb.AuthData = credentials.AuthData;

			baseApiConnection.Authenticate(sb.ConnectionString);
		}

		/// <summary>
		/// Returns true only when a non-empty token was applied through the reflected
		/// SetConnectionSecurityContext. Otherwise the connection is authenticated normally and
		/// false is returned, and any exception from either path reaches the caller.
		/// </summary>
		private static bool TryCredentialToken(BaseAPIConnection connection, string credentialToken, bool asAppPool)
		{
			if (!string.IsNullOrEmpty(credentialToken) && SetConnectionSecurityContext(connection, credentialToken))
			{
				return true;
			}

			OpenOrAuthenticate(connection, asAppPool);
			return false;
		}

		/// <summary>
		/// Takes pooled connections under the empty key until one is usable. Null, disconnected,
		/// too-old or failing connections are disposed and dropped. When the pool runs dry, a new
		/// connection is opened on the host port with the unauthenticated pool string and then
		/// authenticated.
		/// </summary>
		private static BaseAPIConnection GetPoolConnection(bool asAppPool, out bool tokenApplied, out string credentialToken)
		{
			BaseAPIConnection connection = null;
			tokenApplied = false;
			credentialToken = null;

			long connectionAge = 0;

			if (connection == null)
			{
				// while loop to correctly handle connection age
				TimeSpan connectionLastUsed;
				// For example, the default two-hour limit is 72,000,000,000 ticks; a zero setting
				// becomes long.MaxValue, so no connection is too old.
				long maxConnectionPoolAge = MaxConnectionPoolAge == TimeSpan.Zero
												? long.MaxValue
												: MaxConnectionPoolAge.Ticks;
				while (ConnectionPool.TryTake(string.Empty, out connection, out connectionLastUsed))
				{
					connectionAge = DateTime.UtcNow.Ticks - connectionLastUsed.Ticks;

					if (connection != null && connection.IsConnected && connectionAge < maxConnectionPoolAge)
					{
						try
						{
							tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
							break;
						}
						catch (Exception ex)
						{
							// The failure is only traced; execution falls through to the disposal
							// below and the loop tries the next pooled connection.
							Trace.WriteLine(string.Format(Properties.Resources.ErrorFailedToApplyTokenToConnection, ex.ToString()));
						}
					}

					connection?.Dispose();
					connection = null;
					connectionAge = 0;
				}
			}

			if (connection == null)
			{
				string connectionString = GetPoolConnectionString(false);
				connection = new BaseAPI().CreateConnection();
				connection.Open(connectionString);
				tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
			}

			return connection;
		}

		/// <summary>
		/// Get the connection security context.
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="credentialToken">if <c>null</c> a unique value is generated.</param>
		/// <returns></returns>
		private static string GetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
		{
			// Returns null when tokens are disabled; an empty token is replaced by a new GUID, so
			// the reflected call always receives a value.
			if (IsCredentialTokensSupported)
			{
				if (string.IsNullOrEmpty(credentialToken))
					credentialToken = Guid.NewGuid().ToString();
				return _baseAPIConnectionType_GetConnectionSecurityContext.Invoke(connection, new object[] { credentialToken }) as string;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Invokes the internal "ReleaseConnectionSecurityContext" method in the current connection.
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		private static bool ReleaseConnectionSecurityContext(BaseAPIConnection connection)
		{
			// Returns false when tokens are disabled; otherwise the reflected call's bool result.
			// Exceptions from the reflected method arrive wrapped in TargetInvocationException.
			if (IsCredentialTokensSupported)
			{
				return (bool)_baseAPIConnectionType_ReleaseConnectionSecurityContext.Invoke(connection, null);
			}
			else
			{
				return false;
			}
		}

		private static bool SetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
		{
			if (IsCredentialTokensSupported)
			{
				if (string.IsNullOrEmpty(credentialToken))
					credentialToken = Guid.NewGuid().ToString();
				return (bool)_baseAPIConnectionType_SetConnectionSecurityContext.Invoke(connection, new object[] { credentialToken });
			}
			else
			{
				return false;
			}
		}
		#endregion Connection

		#region Common

		/// <summary>
		/// Configures the BaseAPI connection based on application settings in web.config file.
		/// </summary>
		/// <param name="baseAPI">The base API connection.</param>
		public static void Connect(BaseAPI baseAPI)
		{
			// Reads ConnectAsAppPool at call time, so the per-request flag or the application-wide
			// setting decides which identity connects.
			Connect(baseAPI, ConnectAsAppPool);
		}

		/// <summary>
		/// Pooling is used only inside a request with UseConnectionPooling on, and the pooled
		/// connection is assigned to baseAPI.Connection. Otherwise a connection is created through
		/// baseAPI.CreateConnection and opened directly.
		/// </summary>
		private static void Connect(BaseAPI baseAPI, bool asAppPool)
		{
			HttpContext httpContext = HttpContext.Current;
			BaseAPIConnection connection;
			if (UseConnectionPooling && httpContext != null)
			{
				bool tokenApplied;
				string credentialToken;
				baseAPI.Connection = connection = GetPoolConnection(asAppPool, out tokenApplied, out credentialToken);
			}
			else
			{
				connection = baseAPI.CreateConnection();
				OpenOrAuthenticate(connection, asAppPool);
			}
		}

		/// <summary>
		/// Runs action under the Windows identity that matches the connection mode and restores the
		/// thread principal afterwards.
		/// </summary>
		private static void HandleIdentityImpersonation(bool asAppPool, Action action)
		{
			if (asAppPool)
			{
				IPrincipal originalPrincipal = Thread.CurrentPrincipal;
				try
				{
					// Impersonate(IntPtr.Zero) reverts to the process token; disposing the
					// returned context restores any earlier impersonation.
					using (WindowsIdentity.Impersonate(IntPtr.Zero))
					using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
					{
						Thread.CurrentPrincipal = new WindowsPrincipal(windowsIdentity);

						action.Invoke();
					}
				}
				finally
				{
					Thread.CurrentPrincipal = originalPrincipal;
				}
			}
			else
			{
				WindowsIdentity windowsIdentity = null;
				if (HttpContext.Current != null && HttpContext.Current.User != null)
				{
					windowsIdentity = HttpContext.Current.User.Identity as WindowsIdentity;
				}

				#region New Impersonation

				// Non-Windows users, such as forms, claims or anonymous users, run the action
				// unchanged, because their credentials travel in the connection string.
				if (windowsIdentity != null)
				{
					string windowsIdentityName = windowsIdentity.Name;

					#region UseClaimsToWindows
					// A token below Impersonation level cannot act for the user, so a new Windows
					// identity is obtained by logging on with the user's UPN.
					if (UseClaimsToWindows && windowsIdentity.ImpersonationLevel < TokenImpersonationLevel.Impersonation)
					{
						string upn = null;
						bool success;

						lock (_userPrincipalName)
						{
							success = _userPrincipalName.TryGetValue(windowsIdentityName, out upn);
						}

						if (!success)
						{
							if (string.IsNullOrEmpty(upn))
							{
								try
								{
									string domainName;
									using (Domain domain = Domain.GetCurrentDomain())
									{
										domainName = domain.Name;
									}

									if (windowsIdentity.Name.Contains("\\"))
									{
										// The domain name can also be split from the identity name...
										domainName = windowsIdentity.Name.Split('\\')[0];
									}

									using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, domainName))
									using (UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, windowsIdentity.Name))
									{
										upn = userPrincipal.UserPrincipalName;
									}
								}
								catch (Exception ex)
								{
									//Sometimes we don't have permissions to other domain groups!
									Trace.WriteLine(ex.ToString(), TraceCategory);
								}
							}

							// Only successful lookups are cached, so a failed lookup is attempted
							// again on the next call.
							if (!string.IsNullOrEmpty(upn))
							{
								lock (_userPrincipalName)
								{
									_userPrincipalName[windowsIdentityName] = upn;
								}
							}
						}

						if (!string.IsNullOrEmpty(upn))
						{
							// The UPN logon runs with impersonation reverted, under the process
							// identity. The resulting identity is then impersonated and set as the
							// thread principal while the action runs.
							using (WindowsIdentity.Impersonate(IntPtr.Zero))
							{
								using (WindowsIdentity _windowsIdentity = WindowsTokenClient.UpnLogon(upn))
								{
									using (_windowsIdentity.Impersonate())
									{
										IPrincipal originalPrincipal = Thread.CurrentPrincipal;
										try
										{
											Thread.CurrentPrincipal = new WindowsPrincipal(_windowsIdentity);
											action.Invoke();
										}
										finally
										{
											Thread.CurrentPrincipal = originalPrincipal;
										}
									}
								}
							}
						}
						else
						{
							// Without a UPN the action is never run.
							throw new InvalidOperationException(Properties.Resources.ErrorCouldNotDetermineUserPrincipalName);
						}
					}
					else
					{
						// A token that can already impersonate is used directly.
						using (windowsIdentity.Impersonate())
						{
							action.Invoke();
						}
					}
					#endregion UseClaimsToWindows
				}
				else
				{
					action.Invoke();
				}

				#endregion New Impersonation
			}
		}

		/// <summary>
		/// Tries each security label, and for each one its method numbers, stopping at the first
		/// CheckConnection that succeeds and sets userFqn. Each distinct exception message is
		/// collected once into errors, which may be null. Returns false when no attempt succeeds.
		/// </summary>
		public static bool CheckLogin(string userName, string domain, string password, string securityLabel, List<string> errors, ref string userFqn)
		{
			bool success = false;
			string[] securityLabels = GetSecurityLabels();

			string _domain = null, fqn1 = null, fqnUPN = null;
			// A configured label matched case-insensitively takes its configured spelling; an
			// unknown label becomes the only label tried. An empty label tries every configured
			// label in order.
			if (!string.IsNullOrEmpty(securityLabel))
			{
				bool searchResults = false;
				foreach (string s in securityLabels)
				{
					if (securityLabel.Equals(s, StringComparison.OrdinalIgnoreCase))
					{
						securityLabel = s;
						searchResults = true;
						break;
					}
				}

				// The user's security label doesn't appear configured as valid - use the security label as the user entered it.
				if (searchResults == false)
					securityLabels = new string[] { securityLabel };
			}

			// Determine domain
			if (string.IsNullOrEmpty(domain))
			{
				_domain = GetCurrentDomain();
				if (!string.IsNullOrEmpty(_domain))
					fqn1 = string.Format("{1}\\{0}", userName, _domain);
			}
			else
			{
				fqnUPN = string.Format("{1}\\{0}", userName, domain);
			}

			foreach (string secLabel in securityLabels)
			{
				// Get list of methods for the given Security Label
				List<int> methods;

				lock (_secLabelMethods)
				{
					if (!_secLabelMethods.TryGetValue(secLabel, out methods))
					{
						// These defaults apply unless "SecurityLabel.<label>.Methods" is set; e.g.
						// "6;1" gives [6, 1], and method 9 is reached only through that setting. A
						// non-numeric entry throws FormatException out of CheckLogin, and an
						// unknown number such as 2 is skipped.
						methods = new List<int>(new int[] { 1, 3, 5, 6, 7, 8 });
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SecurityLabel." + secLabel + ".Methods"]))
						{
							methods = new List<int>(Array.ConvertAll(
								ConfigurationManager.AppSettings["SecurityLabel." + secLabel + ".Methods"].Split(new char[] { ',', ';' }), inputC => int.Parse(inputC)));
						}
						if (!_secLabelMethods.ContainsKey(secLabel))
						{
							_secLabelMethods.Add(secLabel, methods);
						}
					}
				}

				// Parse the method, for each method validate domain and upn formats
				foreach (int method in methods)
				{
					try
					{
						bool? checkedLogin = null;
						switch (method)
						{
							case 1:
								if (!string.IsNullOrEmpty(domain))
								{
									checkedLogin = CheckConnection(userName, domain, password, secLabel, ref userFqn);
								}
								break;
							case 3:
								if (!string.IsNullOrEmpty(_domain))
								{
									checkedLogin = CheckConnection(userName, _domain, password, secLabel, ref userFqn);
								}
								break;
							case 5:
								checkedLogin = CheckConnection(userName, domain, password, secLabel, ref userFqn);
								break;
							case 6:
								if (!string.IsNullOrEmpty(fqnUPN))
								{
									checkedLogin = CheckConnection(fqnUPN, null, password, secLabel, ref userFqn);
								}
								break;
							case 7:
								if (string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(_domain))
								{
									checkedLogin = CheckConnection(userName, _domain, password, secLabel, ref userFqn);
								}
								break;

							case 8:
								if (string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(fqn1))
								{
									checkedLogin = CheckConnection(fqn1, null, password, secLabel, ref userFqn);
								}
								break;
							case 9:
								checkedLogin = CheckConnection(fqnUPN ?? userName, null, password, secLabel, ref userFqn);
								break;
						}

						// Break loop on 1st successful login
						if (checkedLogin.HasValue && checkedLogin.Value)
						{
							success = true;
							break;
						}
					}
					catch (Exception ex)
					{
						// Messages are compared by exact text, so each distinct failure is
						// reported once.
						if (errors != null && errors.Contains(ex.Message) == false)
						{
							errors.Add(ex.Message);
						}
					}

					// If we've succeeded, don't continue with a different identity
					if (success) break;
				}
				// If we've succeeded, don't continue with a different identity
				if (success) break;
			}

			return success;
		}

		/// <summary>
		/// Checks the integrated login.
		/// </summary>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		[Obsolete("CheckIntegratedLogin is deprecated, please use CheckLogin instead.", true)]
		public static bool CheckIntegratedLogin(ref string userFqn)
		{
			return CheckConnection(null, null, null, null, ref userFqn);
		}

		/// <summary>
		/// Checks the integrated login.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="domain">The domain.</param>
		/// <param name="password">The password.</param>
		/// <param name="securityLabel">The security label.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		[Obsolete("CheckIntegratedLogin is deprecated, please use CheckLogin instead.", true)]
		public static bool CheckIntegratedLogin(string userName, string domain, string password, string securityLabel, ref string userFqn)
		{
			return CheckConnection(userName, domain, password, securityLabel, ref userFqn);
		}

		/// <summary>
		/// Checks the other login.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="domain">The domain.</param>
		/// <param name="password">The password.</param>
		/// <param name="securityLabel">The security label.</param>
		/// <param name="userFqn">The user FQN.</param>
		/// <returns></returns>
		[Obsolete("CheckOtherLogin is deprecated, please use CheckLogin instead.", true)]
		public static bool CheckOtherLogin(string userName, string domain, string password, string securityLabel, ref string userFqn)
		{
			return CheckConnection(userName, domain, password, securityLabel, ref userFqn);
		}

		/// <summary>
		/// Opens a throwaway non-integrated connection on the host port with the given credentials,
		/// adding domain and label only when non-empty. Returns true with userFqn read through a
		/// FormsClient on that same connection, or false with userFqn null. Exceptions reach the
		/// caller.
		/// </summary>
		private static bool CheckConnection(string userName, string domain, string password, string securityLabel, ref string userFqn)
		{
            SCConnectionStringBuilder cs = new SCConnectionStringBuilder();
            string hostServer = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
            uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", CultureInfo.InvariantCulture);
            
            cs.Host = hostServer;
            cs.Port = hostServerPort;
            cs.IsPrimaryLogin = true;
            cs.Authenticate = true;
            cs.Integrated = false;
            cs.UserID = userName;
            cs.Password = password;

			if (!string.IsNullOrEmpty(domain))
				cs.WindowsDomain = domain;
			if (!string.IsNullOrEmpty(securityLabel))
				cs.SecurityLabelName = securityLabel;

			BaseAPI baseAPI = new BaseAPI();
			// The following lines use baseAPI.Connection, which CreateConnection sets on the
			// BaseAPI instance.
			baseAPI.CreateConnection();

			try
			{
				baseAPI.Connection.Open(cs.ConnectionString);

				if (baseAPI.Connection.IsAuthenticated)
				{
					FormsClient client = new FormsClient();
					client.Connection = baseAPI.Connection;
					userFqn = client.User.FQN;

					return true;
				}

				userFqn = null;
				return false;
			}
			finally
			{
				if (baseAPI.Connection != null && baseAPI.Connection.IsConnected)
					baseAPI.Connection.Dispose();
			}
		}

		#endregion Common

		#region Labels

		/// <summary>
		/// Gets the default security label as configured in web.config file,
		/// or using the GetDefaultLabelName method of UserRoleManagerServer.
		/// </summary>
		/// <returns>Default security label.</returns>
		public static string GetDefaultSecurityLabel()
		{
			// The configured value is used first; otherwise the server is asked over an app pool
			// connection. Only a non-empty result is cached, so an empty one is asked for again on
			// each call.
			if (string.IsNullOrEmpty(_defaultSecurityLabel))
			{
				_defaultSecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"];
				if (string.IsNullOrEmpty(_defaultSecurityLabel))
				{
					UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
					try
					{
						Connect(userRoleManagerServer, true);
						_defaultSecurityLabel = userRoleManagerServer.GetDefaultLabelName();
					}
					finally
					{
                        Cleanup(userRoleManagerServer);
					}
				}
			}

			return _defaultSecurityLabel;
		}

		/// <summary>
		/// Gets the security labels as configured in web.config file,
		/// or using the GetLabels method of UserRoleManagerServer.
		/// </summary>
		/// <returns>Security labels.</returns>
		public static string[] GetSecurityLabels()
		{
			// Built once and cached, with exclusions already applied. A SecurityLabels setting is
			// split on ';' and used in the given order. Otherwise the labels come from the server
			// over an app pool connection, and an authentication failure becomes
			// ApplicationException "GetLabelsFailed".
			if (_securityLabels == null)
			{
				List<string> labels = null;

				// Check if the web.config file contains the list of labels...
				string value = ConfigurationManager.AppSettings["SecurityLabels"];
				if (!string.IsNullOrEmpty(value))
				{
					labels = new List<string>(value.Split(new char[] { ';' }));
				}
				if (labels == null)
				{
					UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
					try
					{
						Connect(userRoleManagerServer, true);
						labels = new List<string>(userRoleManagerServer.GetLabels());
					}
					catch (SourceCode.Hosting.Exceptions.AuthenticationException ex)
					{
						throw new ApplicationException("GetLabelsFailed", ex);
					}
					finally
					{
						Cleanup(userRoleManagerServer);
					}

					var defaultLabel = GetDefaultSecurityLabel();
					// Moves the default label to the front, e.g. ["A", "B", "Def"] becomes ["Def",
					// "A", "B"]; an index of 0 (already first) or -1 (absent) leaves the list
					// unchanged.
					if (labels.IndexOf(defaultLabel) > 0)
					{
						labels.Remove(defaultLabel);
						labels.Insert(0, defaultLabel);
					}
				}

				value = ConfigurationManager.AppSettings["ExcludedSecurityLabels"];
				if (!string.IsNullOrEmpty(value))
				{
					string[] exclude = value.Split(new char[] { ';' });
					foreach (string label in exclude)
					{
						// List.Remove drops only the first occurrence of each excluded name.
						if (labels.Contains(label))
							labels.Remove(label);
					}
				}

				// 12/18/2015 Since Cloud Elements has no ability to hide Security Labels from CALRELIO ever, this is a hack to hide them by default.
				if (labels.Contains(CloudElementsLabel))
				{
					labels.Remove(CloudElementsLabel);
				}

				_securityLabels = labels.ToArray();
			}
			return _securityLabels;
		}

		/// <summary>
		/// Determines whether the given security label qualifies for integrated
		/// authentication or not by checking whether the given security label is
		/// in the list of integrated security labels as configured in the web.config file.
		/// </summary>
		/// <param name="securityLabel">The security label.</param>
		/// <returns>True if the given security label is integrated; otherwise false.</returns>
		private static bool IsIntegratedLabel(string securityLabel)
		{
			// The setting is comma-separated, unlike the ';' of SecurityLabels, and falls back to
			// a built-in label name when absent. Matching ignores case, and a null label never
			// matches.
			if (_integratedLabels == null)
			{
				_integratedLabels = (ConfigurationManager.AppSettings["IntegratedSecurityLabels"] ?? "CALRELIO")
										.Split(new char[] { ',' },
												StringSplitOptions.RemoveEmptyEntries);
			}

			foreach (string label in _integratedLabels)
			{
				if (string.Equals(securityLabel, label, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines whether the given security label qualifies for non-integrated
		/// authentication or not by checking whether the given security label is
		/// in the list of non-integrated security labels as configured in the web.config file.
		/// </summary>
		/// <param name="securityLabel">The security label.</param>
		/// <returns>True if the given security label is non-integrated; otherwise false.</returns>
		private static bool IsNonIntegratedLabel(string securityLabel)
		{
			// When the setting is absent (null, not merely empty), every label from
			// GetSecurityLabels that is not integrated counts. An empty setting yields no labels
			// at all.
			if (_nonIntegratedLabels == null)
			{
				string nonIntegratedLabels = ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"];
				if (nonIntegratedLabels == null)
				{
					List<string> labels = new List<string>();
					foreach (string label in GetSecurityLabels())
					{
						if (!IsIntegratedLabel(label))
						{
							labels.Add(label);
						}
					}

					_nonIntegratedLabels = labels.ToArray();
				}
				else
				{
					_nonIntegratedLabels = nonIntegratedLabels
											.Split(new char[] { ',' },
													StringSplitOptions.RemoveEmptyEntries);
				}
			}

			foreach (string label in _nonIntegratedLabels)
			{
				if (string.Equals(securityLabel, label, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the user properties for the given user.
		/// </summary>
		/// <param name="fqn">User FQN.</param>
		public static Dictionary<string, object> GetUserProperties(string fqn)
		{
			// Connects according to ConnectAsAppPool and returns an empty dictionary for an empty
			// fqn or on any failure, since every exception is swallowed.
			Dictionary<string, object> userProperties = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(fqn))
			{
				UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
				string authData = ConfigurationManager.AppSettings["DefaultAuthData"];
				IUser user = null;
				try
				{
					Connect(userRoleManagerServer);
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
					userProperties = (Dictionary<string, object>)user.Properties;
				}
			}
			return userProperties;
		}

		/// <summary>
		/// Returns the display name for the given user.
		/// </summary>
		/// <param name="fqn">User FQN.</param>
		public static string GetUserDisplayName(string fqn)
		{
			// Shares its cache with GetIdentityFqn. When no display name is found, the fqn itself
			// is returned but not cached, so the next call asks the server again; a null or empty
			// fqn returns null.
			string displayName = null;

			if (!string.IsNullOrEmpty(fqn))
			{
				// Performance optimization: cache names that have already been retrieved
				lock (_userDisplayName)
				{
					_userDisplayName.TryGetValue(fqn, out displayName);
				}

				if (string.IsNullOrEmpty(displayName))
				{
					UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
					string authData = ConfigurationManager.AppSettings["DefaultAuthData"];
					IUser user = null;
					try
					{
						Connect(userRoleManagerServer);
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

					// Performance optimization: cache names that have already been retrieved
					if (!string.IsNullOrEmpty(displayName))
					{
						lock (_userDisplayName)
						{
							_userDisplayName[fqn] = displayName;
						}
					}
					else
					{
						displayName = fqn;
					}
				}
			}

			return displayName;
		}

		public static string GetGroupDisplayName(string fqn)
		{
			// Follows the same cache-then-server pattern as GetUserDisplayName, with its own
			// cache, and falls back to the fqn without caching it.
			string name = null;
			if (!string.IsNullOrEmpty(fqn))
			{
				// Performance optimization: cache names that have already been retrieved
				lock (_groupDisplayName)
				{
					_groupDisplayName.TryGetValue(fqn, out name);
				}

				if (string.IsNullOrEmpty(name))
				{
					UserRoleManagerServer userRoleManagerServer = new UserRoleManagerServer();
					string authData = ConfigurationManager.AppSettings["DefaultAuthData"];
					SourceCode.Hosting.Server.Interfaces.IGroup group = null;
					try
					{
						Connect(userRoleManagerServer);
						group = userRoleManagerServer.GetGroup(fqn, authData);
					}
					catch
					{
						group = null;
					}
					finally
					{
						Cleanup(userRoleManagerServer);
					}
					if (group != null)
					{
						name = (string)group.Properties["DisplayName"];
					}

					// Performance optimization: cache names that have already been retrieved
					if (!string.IsNullOrEmpty(name))
					{
						lock (_groupDisplayName)
						{
							_groupDisplayName[fqn] = name;
						}
					}
					else
					{
						name = fqn;
					}
				}
			}

			return name;
		}

		private static Dictionary<string, string> _userPrincipalName;
		private static Dictionary<string, string> _userDisplayName;
		private static Dictionary<string, string> _groupDisplayName;

		/// <summary>
		/// Gets the user friendly name from the given user properties.
		/// </summary>
		/// <param name="userProperties">User properties.</param>
		/// <returns>The most user friendly name from the given user properties.</returns>
		public static string GetUserFriendlyName(Dictionary<string, object> userProperties)
		{
			// Keys are tried in priority order: DisplayName, FirstName, GivenName, Email, Name,
			// and then an empty string. An email such as "sales@host" gives its title-cased local
			// part "Sales" in the current culture, and an empty email falls through to Name.
			if (userProperties.ContainsKey("DisplayName"))
			{
				return userProperties["DisplayName"].ToString();
			}
			if (userProperties.ContainsKey("FirstName"))
			{
				return userProperties["FirstName"].ToString();
			}
			if (userProperties.ContainsKey("GivenName"))
			{
				return userProperties["GivenName"].ToString();
			}

			if (userProperties.ContainsKey("Email"))
			{
				string email = userProperties["Email"].ToString();
				if (!string.IsNullOrEmpty(email))
				{
					if (email.Contains("@"))
					{
						string emailName = email.Substring(0, email.IndexOf("@"));
						emailName = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(emailName);
						return emailName;
					}
					else
					{ 
						return email;
					}
				}
			}

			if (userProperties.ContainsKey("Name"))
			{
				return userProperties["Name"].ToString();
			}

			return string.Empty;
		}

		#endregion Labels

		#region API and Client Factory Methods

		public static T GetBaseApi<T>() where T : BaseAPI, new()
		{
			// The factories connect at once according to ConnectAsAppPool; the caller owns the
			// result, and Cleanup is the matching release.
			T api = new T();
			Connect(api);
			return api;
		}

		public static CategoryServer GetCategoryClient()
		{
			CategoryServer client = new CategoryServer();
			Connect(client);
			return client;
		}
		/// <remarks>
		/// The FormsClient does not have a static/singleton instance.
		/// The returned object can be used normally.
		/// </remarks>
		public static FormsClient GetFormsClient()
		{
			FormsClient client = new FormsClient();
			Connect(client);
			return client;
		}

		#endregion API and Client Factory Methods

		#region Cleanup

		public static void Cleanup(BaseAPI api)
		{
			// api.Connection is cleared even when the connection is kept open, so this object
			// never hands out that connection again.
			if (api != null && api.Connection != null)
			{
				Cleanup(api.Connection);
				api.Connection = null;
			}
		}

		public static void Cleanup(BaseAPIConnection connection)
		{
			// The connection is disposed only when UseConnectionPerRequest is false; otherwise it
			// is left open.
			if (!(connection is null) && !UseConnectionPerRequest)
			{
				connection.Dispose();
			}
		}

		#endregion Cleanup
	}
}
