using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using SourceCode.HostClientAPI;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Forms.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.Security.SessionClient;
using System.Security.Principal;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Exceptions;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using SourceCode.Data.SmartObjectsClient;
using System.Web.Configuration;
using System.Xml;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Client;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Security.UserRoleManager.Client;
using System.Runtime.Remoting.Messaging;
using SourceCode.Workflow.Management.Criteria;
using System.Collections.Specialized;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Text;
using System.Threading;
using Microsoft.IdentityModel.Claims;
using SourceCode.Forms.Controls.Web.Shared;
using ContextType = System.DirectoryServices.AccountManagement.ContextType;
using Domain = System.DirectoryServices.ActiveDirectory.Domain;
using Log = SourceCode.Forms.Controls.Web.Shared.Log;
using Resources = SourceCode.Forms.Utilities.Properties.Resources;

namespace SourceCode.Forms.Controls.Web.Utilities
{
	public static class ConnectionClass
	{
		#region Constants

		/// <summary>
		/// The Key used to get and set the BaseAPIConnection that matches the AppPool Identity.
		/// </summary>
		private const string BaseAPIConnectionAppPoolKey = "Forms.BaseAPIConnection.AppPool";

		/// <summary>
		/// The Key used to get and set the BaseAPIConnection that matches the Request User Identity.
		/// </summary>
		private const string BaseAPIConnectionUserKey = "Forms.BaseAPIConnection.User";

		/// <summary>
		/// The Key used to store the item in HttpContext.Current.Items to signal that the 
		/// connection should always be connected as the app pool.
		/// </summary>
		private const string ConnectAsAppPoolKey = "Forms.ConnectAsAppPool";

		private const string CloudElementsLabel = "CE";

		#endregion
		#region Variables
		private static System.Threading.Timer _userConnectionPoolCleanupTimer;

		private static Type _baseAPIConnectionType;
		private static System.Reflection.MethodInfo _baseAPIConnectionType_GetConnectionSecurityContext;
		private static System.Reflection.MethodInfo _baseAPIConnectionType_ReleaseConnectionSecurityContext;
		private static System.Reflection.MethodInfo _baseAPIConnectionType_SetConnectionSecurityContext;

		// Authentication tokens are cache per user identity. We want to avoid using cookies to identify
		// the user then going to the H2K server to retrieve a encoded Authentication Token that would
		// need to be validated against the User, so we pool it here. Pooling Authentication Tokens is also
		// very small in comparison to other objects that we pool.
		private static object _authenticationTokensSync;
		private static string _defaultSecurityLabel;
		private static string[] _securityLabels;
		private static string[] _integratedLabels;
		private static string[] _nonIntegratedLabels;

		/// <summary>
		/// We can defined the order of secLabel authentication as well
		/// </summary>
		private static Dictionary<string, System.Collections.Generic.List<int>> _secLabelMethods;

		// Cache the current user so we do not have to call the workflow server to do it.
		// The current user isn't likely to change over the lifetime of the app pool.
		private static string _appPoolIdentityIdentifier;
		private static string _appPoolIdentityFqn;
		private static Dictionary<string, string> _identityFqn;
		private static Dictionary<string, string> _windowsIdentityName;
		private static Dictionary<string, string> _userPrincipalName;
		private static Dictionary<string, string> _userDisplayName;
		private static Dictionary<string, string> _groupDisplayName;

		/// <summary>
		/// Configuration value to determine if Connections should always connect as the AppPool Identity.
		/// </summary>
		private static bool _connectAsAppPoolAlways;

		private static List<string> _credentialTokenServerVariables;

		/// <summary>
		/// Connection Pool
		/// </summary>
		private static SourceCode.Web.IConnectionPool<BaseAPIConnection> _connectionPools;

		private static Dictionary<string, string> AuthenticationTokens;

		#endregion

		#region Constructor

		static ConnectionClass()
		{

			// Everything here runs once per AppDomain. A malformed boolean, TimeSpan or integer
			// setting throws from the type initializer, and the class becomes unusable until the
			// application restarts.
			AuthenticationSection authentication = System.Configuration.ConfigurationManager.GetSection("system.web/authentication")
				as AuthenticationSection;
			if (authentication != null)
			{
				AuthenticationMode = authentication.Mode;
				if (authentication.Forms != null)
				{
					FormsDefaultUrl = authentication.Forms.DefaultUrl;
					FormsLoginUrl = authentication.Forms.LoginUrl;
					// When no explicit logout URL is configured, the logout URL is derived from
					// the login URL. For example, "~/Login.aspx" becomes "~/Logout.aspx".
					FormsLogoutUrl = ConfigurationManager.AppSettings.Get("Forms.Authentication.LogoutUrl") ?? FormsLoginUrl.Replace("Login", "Logout");
					FormsTimeout = authentication.Forms.Timeout;
					SlidingExpiration = authentication.Forms.SlidingExpiration;
				}
			}
			_connectAsAppPoolAlways = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["ConnectAsAppPool"] ?? "false");

			UseClaimsToWindows = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["CustomMapToWindows"] ?? "true");

			UseConnectionPerRequest = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.UseConnectionPerRequest"] ?? "true");

			UseConnectionPooling = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.UseConnectionPooling"] ?? "true");

			MaxConnectionPoolAge = TimeSpan.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.MaxConnectionPoolAge"] ?? "02:00:00");

			UseConnectionPoolingPerUser = Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.UseConnectionPoolingPerUser"] ?? "true");

			// XmlConvert accepts only "true", "false", "1" and "0", so the value is lower-cased
			// first.
			HttpOnlyCookie = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.UseHttpOnlyPoolingCookie"] ?? "true").ToLower());

			MaxUserConnectionPoolAge = TimeSpan.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.MaxUserConnectionPoolAge"] ?? "00:10:00");

			MinUserConnectionPoolPingAge = TimeSpan.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.MinUserConnectionPoolPingAge"] ?? "00:00:10");

			AuthenticationCookieName = System.Configuration.ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Name"] ?? ".K2AUTH"; // K2 Authentication Cookie

			// This value is in seconds. The default of 0 gives a session cookie.
			AuthenticationCookieDuration = TimeSpan.FromSeconds(int.Parse(System.Configuration.ConfigurationManager.AppSettings["Forms.AuthenticationCookie.Duration"] ?? "0"));

			TraceEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.ConnectionClass.TraceEnabled"] ?? "false").ToLowerInvariant());

			_identityFqn = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_userPrincipalName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_userDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_groupDisplayName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_windowsIdentityName = new Dictionary<string, string>();
			TraceCategory = typeof(ConnectionClass).FullName;
			_authenticationTokensSync = new object();
			AuthenticationTokens = new Dictionary<string, string>();

			_baseAPIConnectionType = typeof(BaseAPIConnection);
			_baseAPIConnectionType_GetConnectionSecurityContext = _baseAPIConnectionType.GetMethod("GetConnectionSecurityContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(string) }, null);
			_baseAPIConnectionType_ReleaseConnectionSecurityContext = _baseAPIConnectionType.GetMethod("ReleaseConnectionSecurityContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] { }, null);
			_baseAPIConnectionType_SetConnectionSecurityContext = _baseAPIConnectionType.GetMethod("SetConnectionSecurityContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(string) }, null);

			// Credential tokens need both the setting and all three non-public BaseAPIConnection
			// methods. If any of them is absent, tokens are silently disabled.
			if (XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.UseCredentialTokens"] ?? "true").ToLowerInvariant())
				&& _baseAPIConnectionType_GetConnectionSecurityContext != null
				&& _baseAPIConnectionType_ReleaseConnectionSecurityContext != null
				&& _baseAPIConnectionType_SetConnectionSecurityContext != null)
			{
				IsCredentialTokensSupported = true;
			}

			ApplicationRoot = HttpRuntime.AppDomainAppVirtualPath;
			// The root application is stored as an empty string so that callers can prefix paths
			// without getting a double slash.
			if (ApplicationRoot == "/")
			{
				ApplicationRoot = string.Empty;
			}

			TimeSpan cleanupTimerInterval = TimeSpan.Parse(ConfigurationManager.AppSettings["Forms.UserConnectionPoolCleanupInterval"] ?? "00:03:00");

			// The timer is held in a static field so it is not garbage-collected. It fires every 3
			// minutes by default.
			_userConnectionPoolCleanupTimer = new System.Threading.Timer(OnCleanupTimer, null, cleanupTimerInterval, cleanupTimerInterval);

			string credentialTokenServerVariables = (System.Configuration.ConfigurationManager.AppSettings["Forms.Authentication.CredentialTokenServerVariables"] ?? "").ToUpperInvariant();
			// "NONE", in any casing, disables the server-variable binding. Entries are trimmed and
			// upper-cased, so they match the switch cases in the cookie code.
			if (!string.IsNullOrEmpty(credentialTokenServerVariables) && credentialTokenServerVariables != "NONE")
			{
				_credentialTokenServerVariables = new List<string>();
				foreach (string credentialTokenServerVariable in credentialTokenServerVariables.Split(new char[] { ',', ';' }))
				{
					_credentialTokenServerVariables.Add(credentialTokenServerVariable.Trim());
				}
			}
			if (_secLabelMethods == null)
			{
				_secLabelMethods = new Dictionary<string, System.Collections.Generic.List<int>>();
			}
		}

		#endregion
		#region Connection Pool Properties
		private static string CurrentFileVersion { get; set; }
		private static string CurrentDomain { get; set; }
		public static string ApplicationRoot { get; set; }
		static AuthenticationMode AuthenticationMode { get; set; }
		/// <summary>
		/// Gets Forms Authentication Timeout.
		/// </summary>
		public static TimeSpan FormsTimeout { get; private set; }
		/// <summary>
		/// Gets Forms Authentication DefaultUrl.
		/// </summary>
		public static string FormsDefaultUrl { get; private set; }
		/// <summary>
		/// Gets Forms Authentication LoginUrl.
		/// </summary>
		public static string FormsLoginUrl { get; private set; }
		/// <summary>
		/// Gets Forms Authentication LogoutUrl.
		/// </summary>
		public static string FormsLogoutUrl { get; private set; }
		/// <summary>
		/// Gets Forms Authentication SlidingExpiration.
		/// </summary>
		public static bool SlidingExpiration { get; private set; }
		/// <summary>
		/// Gets whether the site is using Windows AuthenticationMode.
		/// </summary>
		/// <value>
		/// <c>true</c> if the site is using Windows AuthenticationMode; otherwise, <c>false</c>.
		/// </value>
		public static bool IsWindows { get { return AuthenticationMode == System.Web.Configuration.AuthenticationMode.Windows; } }
		/// <summary>
		/// Gets whether the site is using Forms AuthenticationMode.
		/// </summary>
		/// <value>
		/// <c>true</c> if the site is using Forms AuthenticationMode; otherwise, <c>false</c>.
		/// </value>
		public static bool IsForms { get { return AuthenticationMode == System.Web.Configuration.AuthenticationMode.Forms; } }

		/// <summary>
		/// Gets a value indicating whether the site is the forms runtime rather than the designer (the Forms.IsRuntime
		/// app setting; the designer when it is not set).
		/// </summary>
		public static bool IsRuntime
		{
			get { return XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.IsRuntime"] ?? "false").ToLowerInvariant()); }
		}

		/// <summary>
		/// Gets the sign-in persistence the AuthenticationPersistence app setting fixes (the sign-in page then hides its
		/// remember-me choice), or no value when it is not set.
		/// </summary>
		public static bool? AuthenticationPersistence
		{
			get
			{
				string setting = ConfigurationManager.AppSettings["AuthenticationPersistence"];
				return setting == null ? (bool?)null : XmlConvert.ToBoolean(setting.ToLowerInvariant());
			}
		}

		/// <summary>
		/// Gets whether the site is using Claims.
		/// </summary>
		/// <value>
		/// <c>true</c> if the site is using Claims; otherwise, <c>false</c>.
		/// </value>
		public static bool IsClaims
		{
			get
			{
				if (HttpContext.Current == null || HttpContext.Current.User == null || HttpContext.Current.User.Identity == null)
					return false;
				else
					return IsClaimsIdentity(HttpContext.Current.User.Identity);
			}
		}

		/// <summary>
		/// Indicates whether the specified identity is a <see cref="IClaimsIdentity"/> object.
		/// </summary>
		/// <param name="identity">An instance of the <see cref="IIdentity"/> interface that represents the identity of the user.</param>
		/// <returns>
		///   <c>true</c> if identity is supported by <see cref="IClaimsIdentity"/>; otherwise, <c>false</c>.
		/// </returns>
		private static bool IsClaimsIdentity(IIdentity identity)
		{
			if (identity == null)
				throw new ArgumentNullException("identity");
			return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Configuration value to determine if Connections should default to using the AppPool Identity.
		/// </summary>
		public static bool ConnectAsAppPoolSetting { get { return _connectAsAppPoolAlways; } }
		/// <summary>
		/// Gets/sets if the connection should be AppPool.
		/// </summary>
		/// <remarks>
		/// Setting this value to TRUE will set an Item on the HttpContext.Current
		/// to indicate that the subsequent connections should connect as the
		/// app pool identity. Setting to false removes the item so that subsequent
		/// connections connect as the HttpContext identity.
		/// </remarks>
		public static bool ConnectAsAppPool
		{
			// The web.config ConnectAsAppPool setting overrides the per-request flag. Setting this
			// property to false cannot turn app-pool mode off while the configured value is true.
			get { return _connectAsAppPoolAlways || (HttpContext.Current != null && HttpContext.Current.Items.Contains(ConnectAsAppPoolKey)); }
			set
			{
				if (value && HttpContext.Current != null)
				{
					HttpContext.Current.Items[ConnectAsAppPoolKey] = true;
				}
				else if (HttpContext.Current != null)
				{
					// Remove the item from the collection, if present.
					HttpContext.Current.Items.Remove(ConnectAsAppPoolKey);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether to Logon the windows token as opposed to Impersonate it.
		/// </summary>
		public static bool UseClaimsToWindows { get; set; }
		public static bool UseConnectionPerRequest { get; set; }
		public static bool UseConnectionPooling { get; set; }
		public static bool UseConnectionPoolingPerUser { get; set; }
		public static TimeSpan MaxConnectionPoolAge { get; set; }
		public static TimeSpan MaxUserConnectionPoolAge { get; set; }
		public static TimeSpan MinUserConnectionPoolPingAge { get; set; }
		public static bool HttpOnlyCookie { get; set; }
		public static string AuthenticationCookieName { get; set; }
		public static TimeSpan AuthenticationCookieDuration { get; set; }
		/// <summary>
		/// Gets or sets whether the running instance can use Credential Tokens.
		/// </summary>
		private static bool IsCredentialTokensSupported { get; set; }
		/// <summary>
		/// Gets or sets whether we write a line to Trace.
		/// </summary>
		private static bool TraceEnabled { get; set; }
		/// <summary>
		/// The Category used when writing to Trace.
		/// </summary>
		private static string TraceCategory { get; set; }

		/// <summary>
		/// Gets or sets if you want to use a different ConnectionPool
		/// Assign the ConnectionPool in Global.asax Application_Start
		/// </summary>
		public static SourceCode.Web.IConnectionPool<BaseAPIConnection> ConnectionPool
		{
			get
			{
				if (_connectionPools == null)
				{
					_connectionPools = SourceCode.Web.ConnectionPool<BaseAPIConnection>.Default;
				}
				return _connectionPools;
			}
			set
			{
				_connectionPools = value;
			}
		}
		#endregion

		//
		// Token Caching all API User Connections
		//
		#region Token caching methods (need exceptional chache I/O enabled)
		/// <summary>
		/// Get's the AppPool identity as an identifier.
		/// </summary>
		/// <returns>The AppPool identity as an identifier that be used as a cache key.</returns>
		public static string GetAppPoolIdentityIdentifier()
		{
			// The value is computed once and cached for the lifetime of the process. An identity
			// without a SID is cached as empty, which turns off per-user pooling and token caching
			// for the app pool.
			if (_appPoolIdentityIdentifier == null)
			{
				// Revert to self so we can get the AppPool Account
				using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero))
				using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
				{
					if (currentIdentity?.User != null)
						_appPoolIdentityIdentifier = $"{currentIdentity.Name}-{currentIdentity.User.Value}";
					else
						_appPoolIdentityIdentifier = string.Empty;
				}
			}
			return _appPoolIdentityIdentifier;
		}

		/// <summary>
		/// Gets the AppPool User, Fully Qualified Name.
		/// </summary>
		/// <returns>The user's name: <Domain>:<User Name>\<User Name>.</returns>
		public static string GetAppPoolUser()
		{
			if (_appPoolIdentityFqn == null)
			{
				string identityIdentifier = GetAppPoolIdentityIdentifier();
				var oldPrincipal = Thread.CurrentPrincipal;
				bool connectAsAppPool = HttpContext.Current != null && HttpContext.Current.Items.Contains(ConnectAsAppPoolKey);
				try
				{
					ConnectAsAppPool = true;
					// Revert to self so we can get the AppPool Account
					using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero))
					{
						// GetIdentityFqn falls back to Thread.CurrentPrincipal when resolving the
						// name, so the app-pool principal is set before the call and restored
						// afterwards.
						Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
						_appPoolIdentityFqn = GetIdentityFqn(identityIdentifier) ?? string.Empty;
					}
				}
				finally
				{
					ConnectAsAppPool = connectAsAppPool;
					Thread.CurrentPrincipal = oldPrincipal;
				}
			}
			return _appPoolIdentityFqn;
		}
		/// <summary>
		/// Gets Current Version of the executing assembly.
		/// </summary>
		/// <remarks>We cache the value in CurrentFileVersion.</remarks>
		/// <returns>The file version of the assembly.</returns>
		public static string GetCurrentFileVersion()
		{
			if (CurrentFileVersion == null)
			{
				CurrentFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			}
			return CurrentFileVersion;
		}

		/// <summary>
		/// Gets the name of the current user's identity.
		/// </summary>
		/// <remarks>
		/// We cache the user's identity in the HttpContext's items collection.
		/// </remarks>
		/// <returns>An identifier that can be used as a cache key.</returns>
		private static string GetCurrentIdentityIdentifier()
		{
			HttpContext context = HttpContext.Current;

			if (context == null || context.Items == null)
				return null;

			// The request-user and app-pool identifiers are cached under separate keys, because
			// ConnectAsAppPool can change during a request.
			string identityIdentifier = ConnectAsAppPool
				? context.Items["SFIdentityIdentifierAppPool"] as string
				: context.Items["SFIdentityIdentifier"] as string;

			if (string.IsNullOrEmpty(identityIdentifier) && context.User != null)
			{
				identityIdentifier = GetIdentityIdentifier(context.User);
				context.Items[ConnectAsAppPool ? "SFIdentityIdentifierAppPool" : "SFIdentityIdentifier"] = identityIdentifier;
			}
			return AugmentIdentityName(identityIdentifier);
		}

		/// <summary>
		/// Gets an identifier based on the specified user identity.
		/// </summary>
		/// <param name="user">The user whose identity should be converted to an identifier.</param>
		private static string GetIdentityIdentifier(System.Security.Principal.IPrincipal user)
		{
			string userName = null;
			string securityIdentifier = null;
			IIdentity identity = user?.Identity;
			if (identity != null && identity.IsAuthenticated)
			{
				string authenticationType = identity.AuthenticationType;
				// For Windows logins the identifier becomes "name-SID". A user recreated under the
				// same name then gets a different identifier, and so never reuses another user's
				// pooled connection or token.
				if (authenticationType.Equals("Negotiate", StringComparison.OrdinalIgnoreCase) || authenticationType.Equals("NTLM", StringComparison.OrdinalIgnoreCase))
				{
					// Adding the security identifier to the user name will help to distinquish if a
					// given login's permissions are changed to reflect in the pool. Since they are not
					// using claims it should be rare for their group memberships to change, but if the user
					// is deleted and a new one created with the same name, then we do not want to reuse
					// the connection because the new user might not have permissions defined.
					var windowsIdentity = identity as WindowsIdentity;
					if (windowsIdentity != null && windowsIdentity.User != null)
					{
						securityIdentifier = windowsIdentity.User.Value;
						// The name is cached per SID, so a later rename does not change the
						// identifier for an existing SID.
						lock (_windowsIdentityName)
						{
							if (!_windowsIdentityName.TryGetValue(securityIdentifier, out userName))
							{
								userName = identity.Name;
								_windowsIdentityName[securityIdentifier] = userName;
							}
						}
					}
				}

				// If the userName is null, then use the short name.
				// This may be because we fell through the above if statement or
				// because the SID was null/empty. Either way, userName will be null
				// and we can just use the Name property.
				if (string.IsNullOrEmpty(userName))
				{
					userName = identity.Name;
				}
			}

			// If the userName is still null, check the CurrentPrincipal.
			// This is necessary in the event we are inside CheckLogin and
			// giving the UserManager a different set of credentials to authenticate with.
			if (string.IsNullOrEmpty(userName))
			{
				System.Security.Principal.IPrincipal principal = System.Threading.Thread.CurrentPrincipal;
				if (principal != null)
				{
					identity = principal.Identity;
					if (identity != null && identity.IsAuthenticated)
					{
						userName = identity.Name;
					}
				}
			}

			if (identity != null && string.IsNullOrEmpty(userName))
			{
				IClaimsIdentity claimsIdentity = identity as IClaimsIdentity;
				if (claimsIdentity != null)
				{
					foreach (Claim claim in claimsIdentity.Claims)
					{
						if (claim.ClaimType == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")
						{
							userName = claim.Value;
							break;
						}
					}
				}
			}

			// Only return a user identifier if we were able to determine
			// user's Full Qualified Name, otherwise return null. Returning null
			// will indiciate that we cannot consider the token as valid,
			// and thus authentication needs to occur.
			if (!string.IsNullOrWhiteSpace(userName))
			{
				if (!string.IsNullOrEmpty(securityIdentifier))
				{
					return $"{userName}-{securityIdentifier}";
				}
				else if (string.Equals(identity.AuthenticationType, "Federation", StringComparison.OrdinalIgnoreCase))
				{
					// Claim SIDs sometimes include non alphabetic characters like comma-space (", "), which
					// for certian features means we can no longer use the SID to look up the group in AD.
					// To work around that we'll use the hash code of the Identity.
					return $"{userName}-{identity.GetHashCode()}";
				}
				else if (string.Equals(identity.AuthenticationType, "Basic", StringComparison.OrdinalIgnoreCase))
				{
					return $"{userName}-Basic";
				}
			}
			// Other authentication types, such as Forms, return the bare name. A null result
			// disables per-user pooling and token lookup for the request.
			return userName;
		}

		/// <summary>
		/// Augment the user's identity name as appropriate.
		/// </summary>
		/// <param name="identityName">The user's identity name.</param>
		/// <returns>The identityName with any necessary augmentation.</returns>
		/// <remarks>
		/// "live.com#" can appear in the identity name when using Facebook logins.
		/// We can't eliminate the "#" because it is needed when sending a security context
		/// from a website to the K2 server, so we remove it at this stage.
		/// </remarks>
		private static string AugmentIdentityName(string identityName)
		{
			if (!string.IsNullOrEmpty(identityName))
			{
				// The "live.com#" prefix is removed only from the cache key. The name sent to the
				// server is unchanged.
				identityName = identityName.Replace("live.com#", string.Empty);
			}
			return identityName;
		}

		/// <summary>
		/// Gets the Fully Qualified Name of the user.
		/// </summary>
		/// <returns>The FQN of the user using the pool.</returns>
		public static string GetCurrentUser()
		{
			string identityIdentifier = GetCurrentIdentityIdentifier();
			return GetIdentityFqn(identityIdentifier);
		}

		/// <summary>
		/// Makes a call to the server to determine the current users's
		/// </summary>
		/// <returns>A string collection of the current user's acj and security labels.</returns>
		public static HashSet<string> CurrentUserContainers()
		{
			FormsManager formsHelper = ConnectionClass.GetFormsManager();
			SourceCode.Forms.Management.User user = formsHelper.GetUser(null, true);
			List<string> strlist = new List<string>();
			strlist.AddRange(user.Groups);
			strlist.AddRange(user.Roles);
			return new HashSet<string>(strlist, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets the Fully Qualified Name of the user given its Identity Identifier.
		/// </summary>
		/// <param name="identityIdentifier">The Identifier of the User.</param>
		/// <returns>The FQN of the user.</returns>
		private static string GetIdentityFqn(string identityIdentifier)
		{
			string fqn = null;

			if (!string.IsNullOrEmpty(identityIdentifier))
			{
				lock (_identityFqn)
				{
					// This may be empty string if we cannot get FQN.
					_identityFqn.TryGetValue(identityIdentifier, out fqn);
				}

				// The FQN is taken from whoever the forms connection authenticates as, not looked
				// up by this identifier. It is cached only when it is not empty.
				if (string.IsNullOrEmpty(fqn))
				{
					// GetFormsClient leaves its connection open.
					var user = GetFormsClient().User;
					if (user != null)
					{
						fqn = user.FQN;

						if (!string.IsNullOrEmpty(fqn))
						{
							lock (_identityFqn)
							{
								_identityFqn[identityIdentifier] = fqn;
							}

							string displayName = user.DisplayName;
							if (!string.IsNullOrEmpty(displayName))
							{
								lock (_userDisplayName)
								{
									_userDisplayName[fqn] = displayName;
								}
							}
						}
					}
				}
			}
			return fqn;
		}

		public static string GetCurrentDomain()
		{
			if (CurrentDomain == null)
			{
				try
				{
					CurrentDomain = Environment.UserDomainName;
				}
				catch
				{
					CurrentDomain = String.Empty;
				}
			}
			return CurrentDomain;
		}

		#endregion
		#region Private Methods

		/// <summary>
		/// Builds a Constring.
		/// </summary>
		/// <returns>The design time connection string.</returns>
		/// <exception cref="System.ApplicationException">if there is an error building the connection string.</exception>
		private static string GetConnectionString()
		{
			return GetConnectionString(false);
		}

		private static string GetConnectionString(bool useWorkflowPort)
		{
			SCConnectionStringBuilder _connectionStringBuilder = null;
			try
			{
				_connectionStringBuilder = new SCConnectionStringBuilder();
				string hostServerName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
				uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", System.Globalization.CultureInfo.InvariantCulture);
				uint workflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", System.Globalization.CultureInfo.InvariantCulture);
				string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
				string userAuthDataHeader = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
				if (!string.IsNullOrEmpty(userAuthDataHeader))
				{
					// The request header wins over DefaultAuthData when it is configured and
					// present.
					authData = (HttpContext.Current?.Request.Headers[userAuthDataHeader] ?? authData);
				}

				int keepAliveInterval = int.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

				_connectionStringBuilder.Host = hostServerName;
				_connectionStringBuilder.Port = useWorkflowPort ? workflowPort : hostServerPort;

				if (SourceCode.Security.Web.K2AuthenticationIdentity.TryCast(HttpContext.Current, out SourceCode.Security.Web.K2AuthenticationIdentity k2Identity))
				{
					// Claims based authentication
					SetAuthenticationData(_connectionStringBuilder, k2Identity, authData);
					// For the custom identity, the integrated flag follows its label. For Forms
					// logins it follows the label parsed out of the ticket.
					_connectionStringBuilder.Integrated = IsIntegratedLabel(k2Identity.Label);
				}
				else if (TryCastIdentity<System.Web.Security.FormsIdentity>(HttpContext.Current, out System.Web.Security.FormsIdentity formsIdentity))
				{
					// Forms authentication
					SetAuthenticationData(_connectionStringBuilder, formsIdentity, authData);
					_connectionStringBuilder.Integrated = IsIntegratedLabel(_connectionStringBuilder.SecurityLabelName);
				}
				else
				{
					// Windows token and who knows what else.
					_connectionStringBuilder.Integrated = true;
				}
				_connectionStringBuilder.IsPrimaryLogin = true;
				_connectionStringBuilder.KeepAlive = keepAliveInterval;
			}
			catch
			{
				throw;
			}
			return _connectionStringBuilder.ConnectionString;
		}

		private static bool TryCastIdentity<T>(HttpContext httpContext, out T identity) where T : class, IIdentity
		{
			identity = httpContext?.User?.Identity as T;
			return identity != null;
		}

		private static string GetPoolConnectionString(bool useWorkflowPort)
		{
			string hostServerName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
			uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", System.Globalization.CultureInfo.InvariantCulture);
			uint workflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", System.Globalization.CultureInfo.InvariantCulture);
			int keepAliveInterval = int.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

			SCConnectionStringBuilder connectionStringBuilder = new SCConnectionStringBuilder
			{
				Host = hostServerName,
				Port = useWorkflowPort ? workflowPort : hostServerPort,
				Authenticate = false,
				Integrated = false,
				IsPrimaryLogin = true,
				KeepAlive = keepAliveInterval
			};
			return connectionStringBuilder.ConnectionString;
		}

		public static string GetAppPoolConnectionString()
		{
			return GetAppPoolConnectionString(false);
		}

		public static string GetAppPoolConnectionString(bool useWorkflowPort)
		{
			SCConnectionStringBuilder _connectionStringBuilder;
			try
			{
				_connectionStringBuilder = new SCConnectionStringBuilder();

				// Check if an Explicit Auth User is defined.
				string explictAuthUser = ConfigurationManager.AppSettings["ExplictAuthUser"] ?? "";
				string explictAuthUserPassword = ConfigurationManager.AppSettings["ExplictAuthUserPassword"] ?? "";
				// The app pool logs on explicitly only when both the user and the first label from
				// the semicolon-split list are set. Otherwise it uses the integrated Windows
				// identity.
				string nonIntegratedSecurityLabel = (ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"] ?? "").Split(new char[] { ';' })[0];

				string hostServerName = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
				uint hostServerPort = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", System.Globalization.CultureInfo.InvariantCulture);
				uint workflowPort = uint.Parse(ConfigurationManager.AppSettings["WorkflowPort"] ?? "5252", System.Globalization.CultureInfo.InvariantCulture);
				string authData = ConfigurationManager.AppSettings["DefaultAuthData"] ?? "";
				string userAuthDataHeader = ConfigurationManager.AppSettings["UserAuthDataHeader"] ?? "";
				if (!string.IsNullOrEmpty(userAuthDataHeader))
				{
					// Unlike GetConnectionString, this line assumes an HttpContext exists whenever
					// UserAuthDataHeader is set.
					authData = (HttpContext.Current.Request.Headers[userAuthDataHeader] ?? authData);
				}

				int keepAliveInterval = int.Parse(ConfigurationManager.AppSettings["Forms.ConnectionClass.KeepAlive.Interval"] ?? "0");

				_connectionStringBuilder.Host = hostServerName;
				if (useWorkflowPort)
				{
					_connectionStringBuilder.Port = workflowPort;
				}
				else
				{
					_connectionStringBuilder.Port = hostServerPort;
				}
				if (!string.IsNullOrEmpty(authData))
				{
					_connectionStringBuilder.AuthData = authData;
				}
				_connectionStringBuilder.IsPrimaryLogin = true;
				_connectionStringBuilder.Integrated = true;

				if (!string.IsNullOrEmpty(explictAuthUser) && !string.IsNullOrEmpty(nonIntegratedSecurityLabel))
				{
					_connectionStringBuilder.Integrated = false;
					_connectionStringBuilder.SecurityLabelName = nonIntegratedSecurityLabel;
					_connectionStringBuilder.UserID = explictAuthUser;
					_connectionStringBuilder.Password = explictAuthUserPassword;
				}
				_connectionStringBuilder.KeepAlive = keepAliveInterval;
			}
			catch
			{
				throw;
			}
			return _connectionStringBuilder.ConnectionString;
		}

		private static void SetAuthenticationData(SCConnectionStringBuilder connectionStringBuilder, SourceCode.Security.Web.K2AuthenticationIdentity identity, string authData)
		{
			connectionStringBuilder.UserID = identity.Name;
			connectionStringBuilder.Password = identity.Password;
			if (!string.IsNullOrEmpty(identity.Domain)) connectionStringBuilder.WindowsDomain = identity.Domain;
			connectionStringBuilder.SecurityLabelName = identity.Label;
			if (!string.IsNullOrEmpty(authData))
			{
				connectionStringBuilder.AuthData = authData;
			}
		}

		private static void SetAuthenticationData(SCConnectionStringBuilder connectionStringBuilder, System.Web.Security.FormsIdentity identity, string authData)
		{
			var ticket = identity.Ticket;
			SourceCode.Security.Web.AuthenticationCredentials credentials = SourceCode.Security.Web.AuthenticationHandler.BuildCredentials(
				new SourceCode.Security.Web.AuthenticationHeader
				{
					UserName = identity.Name,
					Token = ticket.UserData,
				}
			);

			string userName = credentials.UserName;
			int colonPos = userName.IndexOf(':');
			int backPos = userName.IndexOf('\\');
			string label = userName.Substring(0, colonPos);
			string domain;
			string user;
			// A backslash before the colon is not treated as a domain separator.
			if (backPos > colonPos)
			{
				domain = userName.Substring(colonPos + 1, backPos - colonPos - 1);
				user = userName.Substring(backPos + 1);
			}
			else
			{
				domain = null;
				user = userName.Substring(colonPos + 1);
			}
			connectionStringBuilder.UserID = user;
			connectionStringBuilder.Password = credentials.Password;
			if (!string.IsNullOrEmpty(domain)) connectionStringBuilder.WindowsDomain = domain;
			connectionStringBuilder.SecurityLabelName = label;
			if (!string.IsNullOrEmpty(authData))
			{
				connectionStringBuilder.AuthData = authData;
			}
		}

		/// <summary>
		/// Checks to see if the baseApiConnection is connected.  If it is, just 
		/// call Authenticate, if it isn't, then Open.
		/// </summary>
		/// <param name="connection">A valid BaseApiConnection.</param>
		/// <param name="asAppPool">True to connect as the AppPool identity, otherwise false.</param>
		private static void OpenOrAuthenticate(BaseAPIConnection connection, bool asAppPool)
		{
			string connectionString = null;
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

		public static void AuthenticateSecondary(BaseAPIConnection baseApiConnection, SecondaryAuthenticationCredentials credentials)
		{
			// The secondary login keeps the host, port and auth data from the current user's
			// connection string but authenticates as a separate, non-integrated login for the
			// given provider.
			SCConnectionStringBuilder builder = new SCConnectionStringBuilder(GetConnectionString());
			builder.Authenticate = true;
			builder.IsPrimaryLogin = false;
			builder.Integrated = false;
			builder.SecurityLabelName = credentials.ProviderName;
			builder.UserID = credentials.Username;
			builder.Password = credentials.Password;
			builder.CachePassword = credentials.CacheCredentials;
			builder.AuthData = credentials.AuthData;
			baseApiConnection.Authenticate(builder.ConnectionString);
		}

		private static bool TryCredentialToken(BaseAPIConnection connection, string credentialToken, bool asAppPool)
		{
			// A false result means the connection was authenticated with full credentials, so the
			// caller should extract and cache a fresh token.
			if (string.IsNullOrEmpty(credentialToken) || !SetConnectionSecurityContext(connection, credentialToken))
			{
				// When credential token is invalid, open (if not already opened) or authenticate using normal credentials.
				OpenOrAuthenticate(connection, asAppPool);
				return false;
			}
			return true;
		}


		/// <summary>
		/// Gets a connection from the per-user or shared pool, or opens a new one.
		/// </summary>
		/// <param name="asAppPool">True to connect as the AppPool identity, otherwise false.</param>
		/// <param name="tokenApplied">True if the connection already carries the user's security context.</param>
		/// <param name="credentialToken">The credential token that was looked up, if any.</param>
		private static BaseAPIConnection GetPoolConnection(bool asAppPool, out bool tokenApplied, out string credentialToken)
		{
			BaseAPIConnection connection = null;

			// Default values.
			tokenApplied = false;
			credentialToken = null;

			long connectionAge = 0;
			long maxConnectionAge;
			bool credentialsInit = false;

			// The identity identifier is the per-user pool key. A null or empty identifier skips
			// the per-user pool entirely and goes straight to the shared pool.
			string identity = asAppPool ? GetAppPoolIdentityIdentifier() : GetCurrentIdentityIdentifier();

			// Try per-user first
			if (UseConnectionPoolingPerUser && !string.IsNullOrEmpty(identity))
			{
				// Set the connection age
				maxConnectionAge = MaxUserConnectionPoolAge == TimeSpan.Zero ? long.MaxValue : MaxUserConnectionPoolAge.Ticks;

				// Cache the ping min age
				long minConnectionPingAge = MinUserConnectionPoolPingAge.Ticks;

				// Check to see if we have one for this particular user
				while (ConnectionPool.TryTake(string.Empty, identity, out connection, out TimeSpan connectionTimestamp))
				{
					// The pool's timestamp is treated as an absolute UTC tick count wrapped in a
					// TimeSpan, so subtracting it from DateTime.UtcNow.Ticks gives the age in
					// ticks.
					connectionAge = DateTime.UtcNow.Ticks - connectionTimestamp.Ticks;

					// Found a connection that matches this identity
					if (connection != null && connection.IsConnected)
					{
						// Check how old the connection is
						// IE do not connect to the connection if it is older than maxConnectionAge
						if (connectionAge < maxConnectionAge)
						{
							try
							{
								// Is the connection old enough that we need to ping it?
								if (MinUserConnectionPoolPingAge > TimeSpan.Zero
									&& connectionAge > minConnectionPingAge)
								{
									// Ping the connection, seems to make sure the session is maintained longer in the case of a test connection.
									FormsClient client = new FormsClient
									{
										Connection = connection
									};

									client.Ping();
								}

								// Let Authenticate be called on it since it is a shared connection
								tokenApplied = true;
								break;
							}
							catch (Exception ex)
							{
								Trace.WriteLine(string.Format(Resources.ErrorFailedToApplyTokenToConnection, ex.ToString()));
							}
						}
						else
						{
							// Too old so close the connection
							CleanupSharedConnection(connection, null);
							connection = null;
						}
					}
					connection?.Dispose();
					connection = null;
					connectionAge = 0;
				}
			}

			// If we can't grab a per-user connection, grab a shared connection
			if (connection == null)
			{
				// Set the connection age
				maxConnectionAge = MaxConnectionPoolAge == TimeSpan.Zero ? long.MaxValue : MaxConnectionPoolAge.Ticks;

				while (ConnectionPool.TryTake(string.Empty, out connection, out TimeSpan connectionTimestamp))
				{
					connectionAge = DateTime.UtcNow.Ticks - connectionTimestamp.Ticks;

					if (connection != null && connection.IsConnected && connectionAge < maxConnectionAge)
					{
						// Found a connection that is alive and can be used
						try
						{
							// The credential token is looked up at most once per call, even if
							// several shared connections are tried or a new connection is opened
							// afterwards.
							if (!credentialsInit)
							{
								credentialsInit = true;
								credentialToken = asAppPool ? GetAppPoolCredentialToken() : GetRequestCredentialToken();
							}
							// Shared connections carry no user context. A valid token restores the
							// user's session; otherwise TryCredentialToken falls back to a full
							// Open or Authenticate, and tokenApplied is false.
							tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
							break;
						}
						catch (Exception ex)
						{
							Trace.WriteLine(string.Format(Resources.ErrorFailedToApplyTokenToConnection, ex.ToString()));
						}
					}
					connection?.Dispose();
					connection = null;
					connectionAge = 0;
				}
			}

			// If we didn't get a connection, create a new one, open it and save the
			// credential token.
			if (connection == null)
			{
				// Open a new (not shared) connection with the same connection string
				string poolConnectionString = GetPoolConnectionString(false);
				connection = new BaseAPI().CreateConnection();
				connection.Open(poolConnectionString);
				if (!credentialsInit)
				{
					credentialsInit = true;
					credentialToken = asAppPool ? GetAppPoolCredentialToken() : GetRequestCredentialToken();
				}
				tokenApplied = TryCredentialToken(connection, credentialToken, asAppPool);
			}

			return connection;
		}

		private static string GetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
		{
			if (IsCredentialTokensSupported)
			{
				if (string.IsNullOrEmpty(credentialToken))
				{
					// An empty token is replaced by a fresh GUID before calling into the
					// connection type.
					credentialToken = Guid.NewGuid().ToString();
				}
				// These private BaseAPIConnection members are reached by reflection.
				// IsCredentialTokensSupported is true only when all three were found at startup,
				// so Invoke is never called on a null MethodInfo.
				return _baseAPIConnectionType_GetConnectionSecurityContext.Invoke(connection, new[] { credentialToken }) as string;
			}
			return null;
		}

		private static bool ReleaseConnectionSecurityContext(BaseAPIConnection connection)
		{
			return IsCredentialTokensSupported &&
				(bool)_baseAPIConnectionType_ReleaseConnectionSecurityContext.Invoke(connection, null);
		}

		private static bool SetConnectionSecurityContext(BaseAPIConnection connection, string credentialToken)
		{
			if (IsCredentialTokensSupported)
			{
				if (string.IsNullOrEmpty(credentialToken))
				{
					credentialToken = Guid.NewGuid().ToString();
				}
				return (bool)_baseAPIConnectionType_SetConnectionSecurityContext.Invoke(connection, new[] { credentialToken });
			}
			return false;
		}

		private static string GetRequestCredentialToken()
		{
			string credentialToken = null;
			string identityIdentifier = GetCurrentIdentityIdentifier();
			if (!string.IsNullOrEmpty(identityIdentifier))
			{
				// Try to get the token from the Cookie.
				if (!string.IsNullOrEmpty(AuthenticationCookieName))
				{
					// Cookie layout written by SetRequestCredentialToken is NUL-separated: [0] UTC
					// ticks, [1] identity identifier, [2] credential token, [3] a random GUID, and
					// [4] the server-variable block only when CredentialTokenServerVariables is
					// configured. A cookie whose identifier does not match the current identity
					// yields no token, so a cookie carried over from another user cannot be
					// reused.
					HttpCookie k2Cookie = HttpContext.Current.Request.Cookies[AuthenticationCookieName];
					if (k2Cookie != null && !string.IsNullOrEmpty(k2Cookie.Value))
					{
						try
						{
							String decrypted = MachineKeyUtility.Decrypt(k2Cookie.Value, false);
							String[] parts = decrypted.Split('\0');
							// A cookie that decrypts to fewer than three parts throws here; the
							// catch below only traces it, and the lookup falls back to the
							// in-memory token cache.
							if (identityIdentifier.Equals(parts[1], StringComparison.OrdinalIgnoreCase))
							{
								credentialToken = parts[2];
							}

							if (_credentialTokenServerVariables != null)
							{
								// The block must match exactly what SetRequestCredentialToken
								// built, including the leading underscores. For example, with
								// "REMOTE_ADDR,HTTP_USER_AGENT" configured, the stored block is
								// "_<addr>_<agent>". A change of client address or agent therefore
								// discards the cookie token.
								string credentialBlock = (parts.Length > 4) ? parts[4] : string.Empty;
								string serverVariables = string.Empty;
								NameValueCollection requestServerVariables = HttpContext.Current.Request.ServerVariables;
								foreach (string credentialTokenServerVariable in _credentialTokenServerVariables)
								{
									string serverVariable = credentialTokenServerVariable;
									switch (serverVariable)
									{
										// REMOTE_ADDR is swapped for HTTP_X_FORWARDED_FOR whenever
										// that header is present. This mapping must stay identical
										// to the one in SetRequestCredentialToken, or no cookie
										// will ever match.
										case "REMOTE_ADDR":
											if (!string.IsNullOrEmpty(requestServerVariables["HTTP_X_FORWARDED_FOR"]))
											{
												serverVariable = "HTTP_X_FORWARDED_FOR";
											}
											break;
									}
									serverVariables = $"{serverVariables}_{requestServerVariables[serverVariable] ?? "(null)"}";
								}
								if (!credentialBlock.Equals(serverVariables, StringComparison.InvariantCultureIgnoreCase))
								{
									credentialToken = null; // skip the cookie
								}
							}
						}
						catch (Exception ex)
						{
							Trace.Write(string.Format(Resources.ErrorFailedToDecryptToken, ex.ToString()), TraceCategory);
						}
					}
				} // Fall back to token cache

				// The in-memory cache is keyed by the same identity identifier as the cookie. It
				// only helps requests handled by this worker process.
				if (string.IsNullOrEmpty(credentialToken) && !string.IsNullOrEmpty(identityIdentifier))
				{
					lock (_authenticationTokensSync)
					{
						AuthenticationTokens.TryGetValue(identityIdentifier, out credentialToken);
					}
				}
			}
			return credentialToken;
		}

		private static void SetRequestCredentialToken(HttpContext context, string credentialToken)
		{
			if (!string.IsNullOrEmpty(credentialToken))
			{
				string identityIdentifier = GetCurrentIdentityIdentifier();
				if (!string.IsNullOrEmpty(identityIdentifier))
				{
					lock (_authenticationTokensSync)
					{
						AuthenticationTokens[identityIdentifier] = credentialToken;
					}

					// Set some cookie data.
					StringBuilder cookieData = new StringBuilder();
					// The field order here is what GetRequestCredentialToken indexes by position.
					// Reordering fields or adding one before index 4 breaks reading every cookie
					// already issued.
					cookieData.Append(DateTime.UtcNow.Ticks.ToString()); // Timestamp (for anti-replay)
					cookieData.Append('\0');
					cookieData.Append(identityIdentifier); // User Identifier
					cookieData.Append('\0');
					cookieData.Append(credentialToken); // Credential Token
					cookieData.Append('\0');
					cookieData.Append(Guid.NewGuid());
					if (_credentialTokenServerVariables != null)
					{
						cookieData.Append('\0');
						NameValueCollection requestServerVariables = HttpContext.Current.Request.ServerVariables;
						foreach (string credentialTokenServerVariable in _credentialTokenServerVariables)
						{
							string serverVariable = credentialTokenServerVariable;
							switch (serverVariable)
							{
								case "REMOTE_ADDR":
									if (!string.IsNullOrEmpty(requestServerVariables["HTTP_X_FORWARDED_FOR"]))
									{
										serverVariable = "HTTP_X_FORWARDED_FOR";
									}
									break;
							}
							// Missing server variables are written as "(null)" so that both sides
							// compare the same text. An absent variable therefore still matches an
							// absent variable.
							cookieData.Append($"_{requestServerVariables[serverVariable] ?? "(null)"}");
						}
					}
					String cookieValue = MachineKeyUtility.Encrypt(cookieData.ToString(), false);

					HttpCookie k2Cookie = new HttpCookie(AuthenticationCookieName, cookieValue);
					k2Cookie.HttpOnly = HttpOnlyCookie;
					k2Cookie.Path = HttpRuntime.AppDomainAppVirtualPath;
					// A zero duration, which is the default, leaves Expires unset, so the browser
					// keeps the cookie only for the session.
					if (!AuthenticationCookieDuration.Equals(TimeSpan.Zero))
					{
						k2Cookie.Expires = DateTime.UtcNow.Add(AuthenticationCookieDuration);
					}
					context.Response.Cookies.Add(k2Cookie);
				}
			}
		}

		private static string GetAppPoolCredentialToken()
		{
			string credentialToken = null;
			string identityIdentifier = GetAppPoolIdentityIdentifier();
			if (!string.IsNullOrEmpty(identityIdentifier))
			{
				lock (_authenticationTokensSync)
				{
					AuthenticationTokens.TryGetValue(identityIdentifier, out credentialToken);
				}
			}
			return credentialToken;
		}

		private static void SetAppPoolCredentialToken(string credentialToken)
		{
			if (!string.IsNullOrEmpty(credentialToken))
			{
				string identityIdentifier = GetAppPoolIdentityIdentifier();
				if (!string.IsNullOrEmpty(identityIdentifier))
				{
					lock (_authenticationTokensSync)
					{
						AuthenticationTokens[identityIdentifier] = credentialToken;
					}
				}
			}
		}


		#endregion
		#region Public Methods

		/// <summary>
		/// Helper method to call Connection or ConnectionSecurityContext, based
		/// on the connection passed in.
		/// </summary>
		/// <param name="baseAPI">The BaseAPIConnection.</param>
		public static void Connect(BaseAPI baseAPI)
		{
			Connect(baseAPI, ConnectAsAppPool);
		}

		/// <summary>
		/// Connects the specified BaseApiConnection.
		/// </summary>
		/// <param name="baseAPI">Base API object.</param>
		/// <param name="asAppPool">True to connect as the AppPool identity, otherwise false.</param>
		private static void Connect(BaseAPI baseAPI, bool asAppPool)
		{
			HttpContext context = HttpContext.Current;
			BaseAPIConnection connection = null;
			// The per-request cache is reused only while the connection is still connected and
			// authenticated. Otherwise a new connection is fetched and overwrites the cached item
			// below.
			if (UseConnectionPerRequest && context != null)
			{
				if (asAppPool)
				{
					connection = context.Items[BaseAPIConnectionAppPoolKey] as BaseAPIConnection;
				}
				else
				{
					connection = context.Items[BaseAPIConnectionUserKey] as BaseAPIConnection;
				}
				if (connection != null && connection.IsConnected && connection.IsAuthenticated)
				{
					baseAPI.Connection = connection;
					return;
				}
			}
			// Pooling needs an HttpContext. Without one, such as on a timer or background thread,
			// a plain connection is created and authenticated directly.
			if (UseConnectionPooling && context != null)
			{
				bool tokenApplied = false;
				string credentialToken = null;
				baseAPI.Connection = connection = GetPoolConnection(asAppPool, out tokenApplied, out credentialToken);

				// A connection that had to authenticate normally now gets a security context
				// extracted, which is cached under the identity and, for request users, in the
				// response cookie. The next pooled request can then restore it without a full
				// login.
				if (!tokenApplied && baseAPI.Connection.IsAuthenticated)
				{
					// Connection was just authenticated, let's pull a credential to cache.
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
				// This connection is assigned to baseAPI by CreateConnection, which is why
				// OpenOrAuthenticate is called on it rather than on baseAPI.Connection.
				connection = baseAPI.CreateConnection();
				OpenOrAuthenticate(connection, asAppPool);
			}

			// Connections stored here are returned to the pools by Cleanup(HttpContext) at request
			// end. This is also why Cleanup(BaseAPI) does nothing when UseConnectionPerRequest is
			// true.
			if (UseConnectionPerRequest && context != null)
			{
				if (asAppPool)
				{
					context.Items[BaseAPIConnectionAppPoolKey] = connection;
				}
				else
				{
					context.Items[BaseAPIConnectionUserKey] = connection;
				}
			}
		}

		private static void Connect(SOConnection connection)
		{
			Connect(connection, ConnectAsAppPool);
		}

		private static void Connect(SOConnection connection, bool asAppPool)
		{
			HandleIdentityImpersonation(asAppPool, () => connection.Open());

		}

		private static void Connect(Connection connection)
		{
			Connect(connection, ConnectAsAppPool);
		}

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
			HandleIdentityImpersonation(asAppPool, () => connection.Open(connectionSetup));
		}

		private static void HandleIdentityImpersonation(bool asAppPool, System.Action action)
		{
			if (asAppPool)
			{
				var oldPrincipal = Thread.CurrentPrincipal;
				try
				{
					// Revert to self so we can get the AppPool Account
					using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero))
					using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
					{
						Thread.CurrentPrincipal = new WindowsPrincipal(currentIdentity);
						action();
					}
				}
				finally
				{
					Thread.CurrentPrincipal = oldPrincipal;
				}
			}
			else
			{
				WindowsIdentity windowsIdentity = null;
				if (HttpContext.Current != null && HttpContext.Current.User != null)
				{
					windowsIdentity = HttpContext.Current.User.Identity as WindowsIdentity;
				}
				if (windowsIdentity != null)
				{
					string userName = windowsIdentity.Name;
					// An identity token below Impersonation level, such as Identification, cannot
					// be impersonated directly, so the UPN is looked up and a full logon token is
					// obtained instead.
					if (UseClaimsToWindows && windowsIdentity.ImpersonationLevel < TokenImpersonationLevel.Impersonation)
					{
						// Look up their UserPrincipalName from AD. This call will block if it can't contact AD.
						string userPrincipalName = null;
						bool haveUpn;
						lock (_userPrincipalName)
						{
							haveUpn = _userPrincipalName.TryGetValue(userName, out userPrincipalName);
						}
						if (!haveUpn)
						{
							if (String.IsNullOrEmpty(userPrincipalName))
							{
								try
								{
									// This call not only reads who the user is but also contacts AD to determine the UserPrincipalName.
									string domainName;
									using (Domain domain = Domain.GetCurrentDomain())
									{
										domainName = domain.Name;
									}
									if (windowsIdentity.Name.Contains(@"\"))
									{
										domainName = windowsIdentity.Name.Split(new[] { '\\' })[0];
									}
									using (PrincipalContext ctx = new PrincipalContext(ContextType.Domain, domainName))
									using (UserPrincipal principal = UserPrincipal.FindByIdentity(ctx, windowsIdentity.Name))
									{
										userPrincipalName = principal.UserPrincipalName;
									}
								}
								catch (Exception ex)
								{
									Trace.WriteLine(ex.ToString(), TraceCategory);
								}
							}
							if (!String.IsNullOrEmpty(userPrincipalName))
							{
								lock (_userPrincipalName)
								{
									_userPrincipalName[userName] = userPrincipalName;
								}
							}
						}
						if (!string.IsNullOrEmpty(userPrincipalName))
						{
							// For Claims we can use the K2 Token Service.
							// If we are in .NET 4.5, it will use TokenImpersonationLevel.Identification to access the roles
							// of the currently logged in user.
							using (WindowsImpersonationContext context = WindowsIdentity.Impersonate(IntPtr.Zero)) // Revert to self
							using (WindowsIdentity identity = SourceCode.Security.Windows.WindowsTokenClient.UpnLogon(userPrincipalName))
							using (identity.Impersonate())
							{
								var oldPrincipal = Thread.CurrentPrincipal;
								try
								{
									Thread.CurrentPrincipal = new WindowsPrincipal(identity);
									action();
									// Returning here skips the throw below; that throw is reached
									// only when no UPN could be found.
									return;
								}
								finally
								{
									Thread.CurrentPrincipal = oldPrincipal;
								}
							}
						}
						throw new InvalidOperationException(Resources.ErrorCouldNotDetermineUserPrincipalName);
					}
					else
					{
						using (windowsIdentity.Impersonate())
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
		}

		/// <summary>
		/// Determines whether the specified userName, password and securityLabel is valid.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="domain">The domain.</param>
		/// <param name="password">The password.</param>
		/// <param name="securityLabel">The security label.</param>
		/// <returns><c>true</c> if is valid; otherwise, <c>false</c>.</returns>
		/// <exception cref="System.ApplicationException" />
		public static Boolean CheckLogin(String userName, String domain, String password, String securityLabel, List<string> errors, ref string userFqn)
		{
			Log.Message(Log.Level.Debug, "ConnectionClass.CheckLogin", "Starting Arguments (userName=\"{0}\", domain=\"{1}\", securityLabel=\"{2}\")",
				userName, domain, securityLabel);

			bool result = false;

			// Figure out a set of SecurityLabels we can try...
			String[] securityLabels = GetSecurityLabels();
			// A label from the known list is replaced with its exact casing. An unknown label
			// becomes the only label tried, rather than being rejected.
			if (!String.IsNullOrEmpty(securityLabel))
			{
				bool found = false;
				foreach (String label in securityLabels)
				{
					if (securityLabel.Equals(label, StringComparison.OrdinalIgnoreCase))
					{
						securityLabel = label;
						found = true;
						break;
					}
				}
				if (!found)
				{
					securityLabels = new String[] { securityLabel };
				}
			}

			// Loop through security labels until until authentication is successful.
			String currentDomain = null;
			String currentDomainUserName = null;
			String domainUserName = null;

			if (String.IsNullOrEmpty(domain))
			{
				currentDomain = GetCurrentDomain();
				if (!String.IsNullOrEmpty(currentDomain))
				{
					currentDomainUserName = string.Format(@"{1}\{0}", userName, currentDomain);
				}
			}
			else
			{
				domainUserName = string.Format(@"{1}\{0}", userName, domain);
			}

			Log.Message(Log.Level.Debug, "ConnectionClass.CheckLogin", "Initialized currentDomain=\"{0}\", currentDomainUserName=\"{1}\", domainUserName=\"{2}\", securityLabels=\"{3}\""
				, currentDomain, currentDomainUserName, domainUserName, String.Join(",", securityLabels));
			foreach (String label in securityLabels)
			{
				Log.Message(Log.Level.Debug, "ConnectionClass.CheckLogin", "Trying SecurityLabel \"{0}\"...", label);
				// Check to see if we have the label in the secLabelMethods dictionary
				List<int> secLabelMethods;
				lock (_secLabelMethods)
				{
					if (!_secLabelMethods.TryGetValue(label, out secLabelMethods))
					{
						// No method defined, so add it
						secLabelMethods = new List<int> { 1, 3, 5, 6, 7, 8 };
						// Look through the web.config file to see if there is a specification of the method for the security label
						if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SecurityLabel." + label + ".Methods"]))
						{
							secLabelMethods = new List<int>(Array.ConvertAll<string, int>(ConfigurationManager.AppSettings["SecurityLabel." + label + ".Methods"].Split(new char[] { ',',';' }),
								delegate (string s) { return int.Parse(s); }));
						}

						// Checked again under the same lock, so concurrent callers never add the
						// same label twice.
						if (!_secLabelMethods.ContainsKey(label))
						{
							_secLabelMethods.Add(label, secLabelMethods);
						}

					}
				}

				// Check to see if we should use the specified methods
				foreach (int method in secLabelMethods)
				{
					try
					{
						bool? authResult = null;
						// Methods whose preconditions are unmet leave authResult null and are
						// skipped without logging. An exception moves on to the next method, and
						// each distinct message is recorded in errors once.
						switch (method)
						{
							case 1:
								if (!String.IsNullOrEmpty(domain))
								{
									authResult = CheckConnection(userName, domain, password, label, ref userFqn);
								}
								break;
							case 3:
								if (!String.IsNullOrEmpty(currentDomain))
								{
									authResult = CheckConnection(userName, currentDomain, password, label, ref userFqn);
								}
								break;
							case 5:
								authResult = CheckConnection(userName, domain, password, label, ref userFqn);
								break;
							case 6:
								if (!String.IsNullOrEmpty(domainUserName))
								{
									authResult = CheckConnection(domainUserName, null, password, label, ref userFqn);
								}
								break;
							case 7:
								if (String.IsNullOrEmpty(domain) && !String.IsNullOrEmpty(currentDomain))
								{
									authResult = CheckConnection(userName, currentDomain, password, label, ref userFqn);
								}
								break;
							case 8:
								if (String.IsNullOrEmpty(domain) && !String.IsNullOrEmpty(currentDomainUserName))
								{
									authResult = CheckConnection(currentDomainUserName, null, password, label, ref userFqn);
								}
								break;
							case 9:
								authResult = CheckConnection(domainUserName ?? userName, null, password, label, ref userFqn);
								break;
						}
						if (authResult.HasValue)
						{
							// The logged Result is the running overall result, not authResult, so
							// it reads false for every method that completes.
							Log.Message(Log.Level.Debug, "ConnectionClass.CheckLogin", "Method={0} Complete, Result={1}", method, result);
						}
						if (authResult.HasValue && authResult.Value == true)
						{
							result = true;
							break;
						}
					}
					catch (Exception ex)
					{
						Log.Message(Log.Level.Debug, "ConnectionClass.CheckLogin", "Method={0} Failed, Result={1}, Exeception={2}", method, result, ex.ToString());
						// do not bombout, use a different method
						if (errors != null && !errors.Contains(ex.Message))
						{
							errors.Add(ex.Message);
						}
					}
					if (result)
					{
						break;
					}
				}
				if (result)
				{
					break;
				}
			}
			Log.Message(Log.Level.Debug, "ConnectionClass.CheckLogin", "Authentication Complete. Result={0}, UserFqn={1}", result, userFqn);

			return result;
		}

		/// <summary>[DEPRECATED] Use CheckLogin instead.</summary>
		/// <param name="userFqn">
		/// The FQN of the current user.
		/// </param>
		/// <returns>True if connected, false if not.</returns>
		[Obsolete("CheckIntegratedLogin is deprecated, please use CheckLogin instead.", true)]
		public static Boolean CheckIntegratedLogin(ref String userFqn)
		{
			return CheckConnection(null, null, null, null, ref userFqn);
		}

		/// <summary>Checks to see if the identity is valid by connecting with</summary>
		/// <param name="userName">The username to use when connecting.</param>
		/// <param name="domain">The domain to use when connecting.  Can be null.</param>
		/// <param name="password">The password to use when connecting.</param>
		/// <param name="securityLabel">The security label to use when connecting.</param>
		/// <param name="userFqn">Out parameter to get the FQN of the user.</param>
		/// <returns>True if connected, false if not.</returns>
		[Obsolete("CheckIntegratedLogin is deprecated, please use CheckLogin instead.", true)]
		public static Boolean CheckIntegratedLogin(String userName, String domain, String password, String securityLabel,
			ref String userFqn)
		{
			return CheckConnection(userName, domain, password, securityLabel, ref userFqn);
		}

		/// <summary>Checks to see if the identity is valid by connecting with</summary>
		/// <param name="userName">The username to use when connecting.</param>
		/// <param name="domain">The domain to use when connecting.  Can be null.</param>
		/// <param name="password">The password to use when connecting.</param>
		/// <param name="securityLabel">The security label to use when connecting.</param>
		/// <param name="userFqn">Out parameter to get the FQN of the user.</param>
		/// <returns>True if connected, false if not.</returns>
		[Obsolete("CheckOtherLogin is deprecated, please use CheckLogin instead.", true)]
		public static Boolean CheckOtherLogin(String userName, String domain, String password, String securityLabel,
			ref String userFqn)
		{
			return CheckConnection(userName, domain, password, securityLabel, ref userFqn);
		}

		/// <summary>
		/// Checks to see if the identity is valid by connecting.
		/// </summary>
		/// <param name="userName">The username to use when connecting.</param>
		/// <param name="domain">The domain to use when connecting.  Can be null.</param>
		/// <param name="password">The password to use when connecting.</param>
		/// <param name="securityLabel">The security label to use when connecting.</param>
		/// <param name="userFqn">Out parameter to get the FQN of the user.</param>
		/// <returns>True if connected, false if not.</returns>
		private static Boolean CheckConnection(String userName, String domain, String password, String securityLabel,
			ref String userFqn)
		{
			SCConnectionStringBuilder connStringBuilder = new SCConnectionStringBuilder();
			connStringBuilder.Host = ConfigurationManager.AppSettings["HostName"] ?? "localhost";
			connStringBuilder.Port = uint.Parse(ConfigurationManager.AppSettings["HostPort"] ?? "5555", System.Globalization.CultureInfo.InvariantCulture);
			connStringBuilder.IsPrimaryLogin = true;
			connStringBuilder.Authenticate = true;
			connStringBuilder.Integrated = false;
			connStringBuilder.UserID = userName;
			connStringBuilder.Password = password;
			if (!string.IsNullOrEmpty(domain))
			{
				connStringBuilder.WindowsDomain = domain;
			}
			if (!string.IsNullOrEmpty(securityLabel))
			{
				connStringBuilder.SecurityLabelName = securityLabel;
			}

			BaseAPI baseAPI = new BaseAPI();
			baseAPI.CreateConnection();
			try
			{
				baseAPI.Connection.Open(connStringBuilder.ConnectionString);
				if (baseAPI.Connection.IsAuthenticated)
				{
					FormsClient formsClient = new FormsClient();
					formsClient.Connection = baseAPI.Connection;
					userFqn = formsClient.User.FQN;
					return true;
				}
				else
				{
					userFqn = null;
					return false;
				}
			}
			finally
			{
				// The connection is disposed only if it is still connected. The FormsClient shares
				// it and does not own it.
				if (baseAPI.Connection != null && baseAPI.Connection.IsConnected)
				{
					baseAPI.Connection.Dispose();
				}
			}
		}

		public static string GetDefaultSecurityLabel()
		{
			if (String.IsNullOrEmpty(_defaultSecurityLabel))
			{
				_defaultSecurityLabel = ConfigurationManager.AppSettings["DefaultSecurityLabel"];
				if (string.IsNullOrEmpty(_defaultSecurityLabel))
				{
					UserRoleManagerServer urm = new UserRoleManagerServer();
					try
					{
						Connect(urm, true);
						_defaultSecurityLabel = urm.GetDefaultLabelName();
					}
					finally
					{
						Cleanup(urm);
					}
				}
			}
			return _defaultSecurityLabel;
		}

		/// <summary>
		/// Gets an array of security labels to try authenticating against.
		/// </summary>
		public static String[] GetSecurityLabels()
		{
			if (_securityLabels == null)
			{
				List<String> labels = null;

				// See if there is a setting in the web.config / smartforms.config for a semicolon delimited list of labels to try.
				String settings = ConfigurationManager.AppSettings["SecurityLabels"];
				if (!String.IsNullOrEmpty(settings))
				{
					labels = new List<String>(settings.Split(new char[] { ';' }));
				}

				// We don't have any specified security labels, so find out what K2 thinks is correct.
				if (labels == null)
				{
					UserRoleManagerServer urm = new UserRoleManagerServer();
					try
					{
						Connect(urm, true);
						labels = new List<String>(urm.GetLabels());
					}
					catch (SourceCode.Hosting.Exceptions.AuthenticationException ex)
					{
						throw new ApplicationException("GetLabelsFailed", ex);
					}
					finally
					{
						Cleanup(urm);
					}
					// Ensure the default label is first in the array.
					string defaultLabel = GetDefaultSecurityLabel();
					// This only moves the label when it is present and not already first. A
					// default label missing from the list is not added.
					if (labels.IndexOf(defaultLabel) > 0)
					{
						labels.Remove(defaultLabel);
						labels.Insert(0, defaultLabel);
					}
				}

				// Remove any labels that the developer wants us to ignore.
				settings = ConfigurationManager.AppSettings["ExcludedSecurityLabels"];
				if (!String.IsNullOrEmpty(settings))
				{
					foreach (String label in settings.Split(new char[] { ';' }))
					{
						if (labels.Contains(label))
						{
							labels.Remove(label);
						}
					}
				}
				// The CE label is always dropped, whether the labels came from configuration or
				// from the server.
				if (labels.Contains(CloudElementsLabel))
				{
					labels.Remove(CloudElementsLabel);
				}
				_securityLabels = labels.ToArray();
			}
			return _securityLabels;
		}

		private static bool IsIntegratedLabel(string securityLabel)
		{
			if (_integratedLabels == null)
			{
				// These lists are comma-separated, while SecurityLabels and ExcludedSecurityLabels
				// are split on semicolons. The default integrated list is "K2".
				_integratedLabels = (ConfigurationManager.AppSettings["IntegratedSecurityLabels"] ?? "K2").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}
			foreach (string integratedLabel in _integratedLabels)
			{
				if (string.Equals(securityLabel, integratedLabel, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		private static bool IsNonIntegratedLabel(string securityLabel)
		{
			if (_nonIntegratedLabels == null)
			{
				string configSetting = ConfigurationManager.AppSettings["NonIntegratedSecurityLabels"];
				// With no NonIntegratedSecurityLabels setting, this is every known label that is
				// not integrated. This may call the server through GetSecurityLabels.
				if (configSetting == null)
				{
					List<string> nonIntegratedLabels = new List<string>();
					foreach (string secLabel in GetSecurityLabels())
					{
						if (!IsIntegratedLabel(secLabel))
						{
							nonIntegratedLabels.Add(secLabel);
						}
					}
					_nonIntegratedLabels = nonIntegratedLabels.ToArray();
				}
				else
				{
					_nonIntegratedLabels = configSetting.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
			foreach (string nonIntegratedLabel in _nonIntegratedLabels)
			{
				if (string.Equals(securityLabel, nonIntegratedLabel, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public static Dictionary<string, object> GetUserProperties(string fqn)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(fqn))
			{
				UserRoleManagerServer urm = new UserRoleManagerServer();
				string authData = ConfigurationManager.AppSettings["DefaultAuthData"];
                SourceCode.Hosting.Server.Interfaces.IUser user = null;
				try
				{
					Connect(urm);
					user = urm.GetUser(fqn, authData);
				}
				catch
				{
					user = null;
				}
				finally
				{
					Cleanup(urm);
				}
				if (user != null)
				{
					// This cast throws if the Properties instance is not a Dictionary<string,
					// object>.
					result = (Dictionary<string, object>)user.Properties;
				}
			}
			return result;
		}

		/// <summary>
		/// Gets User's DisplayName property.
		/// </summary>
		/// <param name="fqn"></param>
		/// <returns>DisplayName, or the fqn if none is found.</returns>
		public static string GetUserDisplayName(string fqn)
		{
			string result = null;
			if (!string.IsNullOrEmpty(fqn))
			{
				// A cached empty value, or no entry, triggers a server lookup. When no display name
				// is found, the result is the fqn itself and it is not cached.
				lock (_userDisplayName)
				{
					_userDisplayName.TryGetValue(fqn, out result);
				}
				if (string.IsNullOrEmpty(result))
				{
					UserRoleManagerServer urm = new UserRoleManagerServer();
					string authData = ConfigurationManager.AppSettings["DefaultAuthData"];
                    SourceCode.Hosting.Server.Interfaces.IUser user = null;
					try
					{
						Connect(urm);
						user = urm.GetUser(fqn, authData);
					}
					catch
					{
						user = null;
					}
					finally
					{
						Cleanup(urm);
					}
					if (user != null && user.Properties.ContainsKey("DisplayName"))
					{
						result = (string)user.Properties["DisplayName"];
					}
					if (!string.IsNullOrEmpty(result))
					{
						lock (_userDisplayName)
						{
							_userDisplayName[fqn] = result;
						}
					}
					else
					{
						result = fqn;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets Group's DisplayName property.
		/// </summary>
		/// <param name="fqn"></param>
		/// <returns>DisplayName, or the fqn if none is found.</returns>
		public static string GetGroupDisplayName(string fqn)
		{
			string result = null;
			if (!string.IsNullOrEmpty(fqn))
			{
				lock (_groupDisplayName)
				{
					_groupDisplayName.TryGetValue(fqn, out result);
				}
				if (string.IsNullOrEmpty(result))
				{
					UserRoleManagerServer urm = new UserRoleManagerServer();
					string authData = ConfigurationManager.AppSettings["DefaultAuthData"];
                    SourceCode.Hosting.Server.Interfaces.IGroup group = null;
					try
					{
						Connect(urm);
						group = urm.GetGroup(fqn, authData);
					}
					catch
					{
						group = null;
					}
					finally
					{
						Cleanup(urm);
					}
					if (group != null && group.Properties.ContainsKey("DisplayName"))
					{
						result = (string)group.Properties["DisplayName"];
					}
					if (!string.IsNullOrEmpty(result))
					{
						lock (_groupDisplayName)
						{
							_groupDisplayName[fqn] = result;
						}
					}
					else
					{
						result = fqn;
					}
				}
			}
			return result;
		}

		public static string GetUserFriendlyName(Dictionary<string, object> userProperties)
		{
			// The first key present wins, even if its value is empty. An Email with no value falls
			// through to Name.
			if (userProperties.ContainsKey("DisplayName"))
			{
				return userProperties["DisplayName"].ToString();
			}
			else if (userProperties.ContainsKey("FirstName"))
			{
				return userProperties["FirstName"].ToString();
			}
			else if (userProperties.ContainsKey("GivenName"))
			{
				return userProperties["GivenName"].ToString();
			}
			else if (userProperties.ContainsKey("Email"))
			{
				string s = userProperties["Email"].ToString();
				if (!string.IsNullOrEmpty(s))
				{
					if (s.Contains("@"))
					{
						// The local part of the email is used, in title case for the current
						// culture. For example, "jane.doe@host" becomes "Jane.Doe".
						string s2 = s.Substring(0, s.IndexOf("@"));
						s2 = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s2);
						return s2;
					}
					else
					{
						return s;
					}
				}
			}
			if (userProperties.ContainsKey("Name"))
			{
				return userProperties["Name"].ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Obtains a BaseAPI connection to the webserver, does NOT cache or close the connection object.
		/// </summary>
		/// <typeparam name="T">Type of BaseAPI to obtain from the host.</typeparam>
		/// <returns>Connection object or exception is thrown on authentication failure.</returns>
		public static T GetBaseApi<T>() where T : BaseAPI, new()
		{
			T newBaseApi = new T();
			Connect(newBaseApi);
			return newBaseApi;
		}

		/// <summary>
		/// Obtains an authorization client connected as the current user, does NOT cache or close the connection object.
		/// </summary>
		public static SourceCode.Authorization.Client.AuthorizationClient GetAuthorizationClient()
		{
			var client = new SourceCode.Authorization.Client.AuthorizationClient();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Obtains a CategoryServer connection to the webserver, does NOT cache or close the connection object.
		/// </summary>
		/// <returns>Connection object or exception is thrown on authentication failure.</returns>
		public static CategoryServer GetCategoryClient()
		{
			CategoryServer client = new CategoryServer();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Obtains an environment settings manager connected to the server as the application pool; the caller disposes it.
		/// </summary>
		public static SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager GetEnvironmentSettingsManagerInstance()
		{
			var manager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);
			manager.ConnectToServer(GetAppPoolConnectionString());
			return manager;
		}

		/// <summary>
		/// Gets a Forms Client connection, does NOT cache or close the connection object.
		/// </summary>
		/// <returns>Forms Client connection object.</returns>
		public static FormsClient GetFormsClient()
		{
			FormsClient client = new FormsClient();
			ConnectionClass.Connect(client);
			return client;
		}

		/// <summary>
		/// Gets a Forms Manager connection, does NOT cache or close the connection object.
		/// </summary>
		/// <returns>Forms Manager connection object.</returns>
		public static FormsManager GetFormsManager()
		{
			FormsManager client = new FormsManager();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Gets a Forms Manager connection, using the AppPool Identity, does NOT cache or close the connection object.
		/// </summary>
		/// <returns>Forms Manager connection object.</returns>
		public static FormsManager GetInternalFormsManager()
		{
			FormsManager client = new FormsManager();
			Connect(client, true);
			return client;
		}

		/// <summary>
		/// Gets a FormsHelper object connected using the current users identity, does NOT cache the connection object.
		/// </summary>
		/// <returns>FormsHelper object.</returns>
		public static SourceCode.Forms.Utilities.FormsHelper GetFormsHelper(HashSet<string> enabledFeatures = null)
		{
			BaseAPI baseapi = new BaseAPI();
			Connect(baseapi);
			return new SourceCode.Forms.Utilities.FormsHelper(baseapi.Connection, () => { return GetWorkflowClientConnection(); }, enabledFeatures);
		}

		/// <summary>
		/// Gets a CategoryHelper object connected using the current users identity, does NOT cache the connection object.
		/// </summary>
		/// <returns>CategoryHelper object.</returns>
		public static SourceCode.Forms.Utilities.CategoryHelper GetCategoryHelper()
		{
			BaseAPI baseapi = new BaseAPI();
			Connect(baseapi);
			return new SourceCode.Forms.Utilities.CategoryHelper(baseapi.Connection);
		}

		/// <summary>
		/// Gets a RuleHelper object connected using the current users identity, does NOT cache the connection object.
		/// </summary>
		/// <returns>RuleHelper object.</returns>
		public static SourceCode.Forms.Utilities.RuleHelper GetRuleHelper(HashSet<string> enabledFeatures = null)
		{
			BaseAPI baseapi = new BaseAPI();
			Connect(baseapi);
			return new SourceCode.Forms.Utilities.RuleHelper(baseapi.Connection, enabledFeatures);
		}

		/// <summary>
		/// Gets an ExpressionHelper object connected using the current users identity, does NOT cache the connection object.
		/// </summary>
		/// <returns>ExpressionHelper object.</returns>
		public static SourceCode.Forms.Utilities.ExpressionHelper GetExpressionHelper()
		{
			BaseAPI baseapi = new BaseAPI();
			Connect(baseapi);
			return new SourceCode.Forms.Utilities.ExpressionHelper(baseapi.Connection);
		}

		/// <summary>
		/// Gets a dependency analyzer over the given connection; the caller disposes it.
		/// </summary>
		public static SourceCode.Forms.Utilities.Design.Analyzer GetAnalyzer(SourceCode.Hosting.Client.BaseAPI.BaseAPIConnection connection, HashSet<string> enabledFeatures)
		{
			return new SourceCode.Forms.Utilities.Design.Analyzer(connection, enabledFeatures);
		}

		/// <summary>
		/// Obtains a SmartObjectClientServer to the webserver, does NOT cache the SmartObjectClientServer object.
		/// </summary>
		/// <returns>SmartObjectClientServer object or exception is thrown on authentication failure.</returns>
		public static SmartObjectClientServer GetSmartObjectClient()
		{
			SmartObjectClientServer client = new SmartObjectClientServer();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Obtains a SmartObjectManagementServer to the webserver, does NOT cache the SmartObjectManagementServer object.
		/// </summary>
		/// <returns>SmartObjectManagementServer object or exception is thrown on authentication failure.</returns>
		public static SourceCode.SmartObjects.Management.SmartObjectManagementServer GetSmartObjectManager()
		{
			SourceCode.SmartObjects.Management.SmartObjectManagementServer client = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Obtains a UserRoleManagerServer to the webserver, does NOT cache the ConnectionSecurityContext object.
		/// </summary>
		/// <returns>UserRoleManagerServer object or exception is thrown on authentication failure.</returns>
		public static UserRoleManagerServer GetUserRoleManagerClient()
		{
			UserRoleManagerServer client = new UserRoleManagerServer();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Obtains a WorkflowManagementServer to the webserver, does NOT cache the WorkflowManagementServer object.
		/// </summary>
		/// <returns>WorkflowManagementServer object or exception is thrown on authentication failure.</returns>
		public static WorkflowManagementServer GetWorkflowManager(bool asAppPool = false)
		{
			WorkflowManagementServer client = new WorkflowManagementServer();
			Connect(client, asAppPool);
			return client;
		}

		public static Connection GetWorkflowClientConnection()
		{
			Connection client = new Connection();
			Connect(client);
			return client;
		}

		/// <summary>
		/// Closes the access to the BaseAPI.
		/// </summary>
		/// <param name="context">HttpContext</param>
		public static void Cleanup(HttpContext context)
		{
			if (UseConnectionPerRequest)
			{
				if (context.Items.Contains(BaseAPIConnectionAppPoolKey))
				{
					var connection = context.Items[BaseAPIConnectionAppPoolKey] as BaseAPIConnection;
					if (connection != null)
					{
						CleanupSharedConnection(connection, GetAppPoolIdentityIdentifier());
						context.Items.Remove(BaseAPIConnectionAppPoolKey);
					}
				}
				if (context.Items.Contains(BaseAPIConnectionUserKey))
				{
					// This reads from HttpContext.Current rather than from the context parameter,
					// so it relies on the two being the same request.
					var connection = HttpContext.Current.Items[BaseAPIConnectionUserKey] as BaseAPIConnection;
					if (connection != null)
					{
						CleanupSharedConnection(connection, GetCurrentIdentityIdentifier());
						context.Items.Remove(BaseAPIConnectionUserKey);
					}
				}
			}
		}

		private static void CleanupSharedConnection(BaseAPIConnection connection, String identityName)
		{
			if (UseConnectionPooling)
			{
				// Returning connections runs on the thread pool, so the identity must be passed
				// in. GetCurrentIdentityIdentifier would not see the request there.
				ThreadPool.QueueUserWorkItem(state =>
				{
					bool success = false;
					// A connection goes back to its own user's pool with its context intact. If
					// that fails, its security context is released before it is offered to the
					// shared pool. A connection that cannot be released or pooled is disposed.
					if (UseConnectionPoolingPerUser && !string.IsNullOrEmpty(identityName))
					{
						// Put the connection back in the per-user pool
						success = ConnectionPool.TryAdd(string.Empty, identityName, connection);
					}

					if (!success)
					{
						bool releaseSuccess = false;
						try
						{
							releaseSuccess = ReleaseConnectionSecurityContext(connection);
						}
						catch (Exception ex)
						{
							Log.Message(Log.Level.Warning, TraceCategory, $"Failed to release pooled connection: {ex.ToString()}");
							releaseSuccess = false;
						}
						// Now that the connection can be reused, put it back in the shared pool
						if (releaseSuccess)
						{
							success = ConnectionPool.TryAdd(string.Empty, connection);
						}
					}

					if (!success)
					{
						connection?.Dispose();
					}
				});
			}
			else
			{
				// Since we don't have a connection pool, just dispose this connection.
				connection.Dispose();
			}
		}

		/// <summary>
		/// Closes the access to the BaseAPI.
		/// </summary>
		/// <param name="api">An instance of the BaseAPI.</param>
		public static void Cleanup(BaseAPI api)
		{
			// BaseAPIConnections are cleaned up in the Global_EndRequest handler.
			if (!UseConnectionPerRequest)
			{
				CleanupInternal(api);
			}
		}

		private static void CleanupInternal(BaseAPI api)
		{
			if (api != null && api.Connection != null)
			{
				// Cleanup the connection.
				Cleanup(api.Connection);

				// Null the connection so the destructor doesn't dispose of it.
				api.Connection = null;
			}
		}

		/// <summary>
		/// Cleanup the specified connection.
		/// </summary>
		/// <param name="connection">An instance of the BaseAPIConnection.</param>
		public static void Cleanup(BaseAPIConnection connection)
		{
			// BaseAPIConnections are cleaned up in the Global_EndRequest handler.
			if (!UseConnectionPerRequest)
			{
				CleanupInternal(connection);
			}
		}

		private static void CleanupInternal(BaseAPIConnection connection)
		{
			if (connection != null && !UseConnectionPerRequest)
			{
				connection.Dispose();
			}
		}
		#endregion

		#region Events

		private static void OnCleanupTimer(object state)
		{
			try
			{
				// Expired per-user connections are stripped of their context and may still be
				// placed in the shared pool. Expired shared connections are simply disposed.
				ConnectionPool.Cleanup(MaxUserConnectionPoolAge,
					userConnection =>
					{
						CleanupSharedConnection(userConnection, null);
					},
					MaxConnectionPoolAge,
					sharedConnection =>
					{
						try
						{
							sharedConnection?.Dispose();
						}
						// ignored
						catch
						{
						}
					}
				  );
			}
			catch (Exception ex)
			{
				// A failure is logged and does not escape the timer callback, so a bad cleanup
				// pass does not crash the process.
				Log.Message(Log.Level.Warning, TraceCategory, "ConnectionClass.OnCleanupTimer: {0}", ex);
			}
		}
		#endregion

	}
}
