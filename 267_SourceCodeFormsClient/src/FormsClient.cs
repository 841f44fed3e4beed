/*
 * Acts as a session client to a remote forms server. The Open overloads either build a connection
 * string or accept one, then open the inherited Connection. After that, every remote operation
 * goes through DoSessionCall, which checks the client and connection state and invokes the server
 * type by method name. Most getters first look in the shared Caching.Cache. On a miss they fetch a
 * binary archive, load it into a model object and store that back in the cache. A static
 * constructor reads tracing and user-container settings and ties cache-enable changes to a
 * reflective lookup of a management assembly. Open must succeed before any getter, and after
 * Dispose both Open and DoSessionCall throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Reflection;

using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;
using SourceCode.Forms.Client.Email;
using System.Diagnostics;
using System.Xml;
using System.Configuration;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents the client to the Forms backend.
	/// </summary>
	public sealed class FormsClient : BaseAPI, IDisposable
	{
		/// <summary>
		/// Name of the server-side type that both DoSessionCall overloads pass to RemoteSessionCall
		/// for every remote method.
		/// </summary>
		private const string SERVERTYPE = "SourceCode.Forms.Runtime.ClientServer";
		/// <summary>
		/// Last fallback for Platform, used when neither the static CurrentPlatform nor the
		/// instance _platform has been set.
		/// </summary>
		private const string DEFAULT_PLATFORM = "ASP.NET";

		/// <summary>
		/// Simple assembly name that EnsureFormsManager compares against loaded assemblies. The
		/// comma appended there keeps a longer name that merely shares this prefix from matching.
		/// </summary>
		private const string MANAGEMENT_ASSEMBLY = "SourceCode.Forms.Management";
		private const string FORMS_MANAGER_TYPE = "SourceCode.Forms.Management.FormsManager";

		/// <summary>
		/// Method name and binding flags that EnsureFormsManager uses to find the static hook on
		/// the manager type. NonPublic is included, so a private or internal static method is also
		/// found.
		/// </summary>
		internal const string FORMS_MANAGER_ENSURECLIENT_METHOD_NAME = "EnsureFormsClient";
		internal const BindingFlags FORMS_MANAGER_BINDING_ATTR = BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic;
		
		#region static constructor

		/// <summary>
		/// Runs once per AppDomain before the type is first used. The two app settings are
		/// therefore read once, and later changes to them have no effect on the loaded type.
		/// </summary>
		static FormsClient()
		{
			// The class's full name becomes the category for every trace message written by
			// DoSessionCall.
			TraceCategory = typeof(FormsClient).FullName;
			// The setting is lower-cased before parsing because XmlConvert accepts only
			// "true"/"false"/"1"/"0"; the user-containers setting below is lower-cased the
			// same way.
			TraceEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Client.TraceEnabled"] ?? "false").ToLowerInvariant());

			// A missing key means false, so session user containers are left out unless
			// configured. The value is later passed as includeContainers when the User property
			// asks the server for the user.
			_includeSessionUserContainers = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.Client.User.IncludeSessionUserContainers"] ?? "false").ToLowerInvariant());
			// Each of the three cache configurations retries EnsureFormsManager whenever its
			// Enabled flag changes. The retry returns immediately once the manager was found or
			// while all three caches are disabled.
			Caching.Cache.UserVersionCacheConfiguration.OnEnabledChanged += (sender, args) => { EnsureFormsManager(); };
			Caching.Cache.FormCacheConfiguration.OnEnabledChanged += (sender, args) => { EnsureFormsManager(); };
			Caching.Cache.ViewCacheConfiguration.OnEnabledChanged += (sender, args) => { EnsureFormsManager(); };
		}
		
		#endregion static constructor

		#region ctors

		/// <summary>
		/// Forms base class constructor.
		/// </summary>
		public FormsClient()
		{
		}

		/// <summary>
		/// Forms base class constructor.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="port"></param>
		public FormsClient(string host, uint port)
		{
			// Each constructor only delegates to the matching Open overload, so connection and
			// argument failures surface as exceptions from the constructor. The parameterless one
			// leaves Connection unset until Open is called.
			Open(host, port);
		}

		/// <summary>
		/// Forms base class constructor.
		/// </summary>
		/// <param name="connectionString"></param>
		public FormsClient(string connectionString)
		{
			Open(connectionString);
		}

		/// <summary>
		/// Forms base class constructor.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <param name="securityLabel"></param>
		/// <param name="isPrimaryLogin"></param>
		public FormsClient(string host, uint port, string userName, string password, string securityLabel, bool isPrimaryLogin, string authData)
		{
			Open(host, port, userName, password, securityLabel, isPrimaryLogin, authData);
		}

		/// <summary>
		/// Open a connection with integrated authentication.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <returns></returns>
		public bool Open(string host, uint port)
		{
			// The disposed check comes first, so a disposed client never creates or reopens a
			// connection.
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName, SR.GetString("ErrorObjectDisposed"));
			}

			// Called before argument validation in every Open overload, so the current principal
			// is touched even when the arguments are then rejected.
			EnsureClaimsToken35();

			if (string.IsNullOrEmpty(host))
				throw new ArgumentException(SR.GetString("ErrorInvalidHostName"));

			// Integrated authentication with a primary login is always requested here. Unlike the
			// other two overloads, this one returns Connection.Open's own result rather than
			// IsAuthenticated.
			SCConnectionStringBuilder csb = new SCConnectionStringBuilder();
			csb.Host = host;
			csb.Port = port;
			csb.Integrated = true;
			csb.IsPrimaryLogin = true;

			// The connection object is created lazily and then reused, so calling Open again on
			// the same client reopens the existing Connection instead of making a new one.
			if (Connection == null)
				CreateConnection();

			return Connection.Open(csb.ConnectionString);
		}

		/// <summary>
		/// Open a connection with no authentication, specify the user credentials.
		/// </summary>
		/// <param name="host"></param>
		/// <param name="port"></param>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <param name="securityLabel"></param>
		/// <param name="isPrimaryLogin"></param>
		/// <returns></returns>
		public bool Open(string host, uint port, string userName, string password, string securityLabel, bool isPrimaryLogin, string authData)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName, SR.GetString("ErrorObjectDisposed"));
			}

			EnsureClaimsToken35();
			
			// All four text arguments must be non-empty; authData is not checked and may be null.
			if (string.IsNullOrEmpty(host))
				throw new ArgumentException(SR.GetString("ErrorInvalidHostName"));
			if (string.IsNullOrEmpty(userName))
				throw new ArgumentException(SR.GetString("ErrorInvalidUserName"));
			if (string.IsNullOrEmpty(password))
				throw new ArgumentException(SR.GetString("ErrorInvalidPassword"));
			if (string.IsNullOrEmpty(securityLabel))
				throw new ArgumentException(SR.GetString("ErrorInvalidSecurityLabel"));

			SCConnectionStringBuilder csb = new SCConnectionStringBuilder();
			// Each loop pass appends another ';' until neither the user name nor the password
			// contains the delimiter at an index above zero. For example, with password "a;b;;c",
			// ";" is found at 1, ";;" is found at 3, and ";;;" is absent, so the builder separates
			// pairs with ";;;". A ';' only at index 0 does not start the loop, because the test is
			// > 0.
			string keyValuePairDelimiter = ";";
			while (userName.IndexOf(keyValuePairDelimiter, StringComparison.Ordinal) > 0 || password.IndexOf(keyValuePairDelimiter, StringComparison.Ordinal) > 0)
			{
				keyValuePairDelimiter += ";";
				// The builder's delimiter is assigned only inside the loop, so it keeps its
				// default when no escalation is needed.
				csb.KeyValuePairDelimiter = keyValuePairDelimiter;
			}
			csb.Host = host;
			csb.Port = port;
			csb.SecurityLabelName = securityLabel;
			csb.IsPrimaryLogin = isPrimaryLogin;
			csb.Integrated = false;
			csb.UserID = userName;
			csb.Password = password;
			csb.AuthData = authData;

			if (Connection == null)
				CreateConnection();

			// Open's return value is ignored; success is reported through IsAuthenticated instead.
			Connection.Open(csb.ConnectionString);
			return Connection.IsAuthenticated;
		}

		/// <summary>
		/// Open a connection using the specifified connection string.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public bool Open(string connectionString)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName, SR.GetString("ErrorObjectDisposed"));
			}

			EnsureClaimsToken35();
			
			// The string is passed to Connection.Open unchanged, with no parsing or rewriting.
			if (string.IsNullOrEmpty(connectionString))
				throw new ArgumentException(SR.GetString("ErrorInvalidConnectionString"));

			if (Connection == null)
				CreateConnection();

			Connection.Open(connectionString);
			return Connection.IsAuthenticated;
		}

		#endregion ctors

		#region User

		/// <summary>
		/// Per-instance cache of the resolved user. The User getter fills it lazily and Dispose
		/// clears it.
		/// </summary>
		private User _user;
		/// <summary>
		/// Gets the user associated with this host server connection.
		/// </summary>
		public User User
		{
			get
			{
				// Resolution order is this field, then the shared cache under a key derived from
				// the thread principal, then a server call if the connection is connected and
				// authenticated. If none of these yields a user, null is returned and not
				// remembered, so the next read tries again.
				if (_user == null)
				{
					// The key comes from the calling thread's identity, not from the credentials
					// the connection was opened with.
					var currentPrincipal = Thread.CurrentPrincipal;
					var identity = currentPrincipal.Identity;
					// For NTLM identities use the SID in the cache key (the user Fqn doesn't include the later)
					var cacheKey = identity.Name;
					string windowsUserSid = null;
					var type = identity.AuthenticationType;
					// A SID is added only for Negotiate or NTLM identities, and only when the
					// identity really is a WindowsIdentity with a non-null User.
					if (type.Equals("Negotiate", StringComparison.OrdinalIgnoreCase) || type.Equals("NTLM", StringComparison.OrdinalIgnoreCase))
					{
						var windowsIdentity = identity as WindowsIdentity;
						if (windowsIdentity != null && windowsIdentity.User != null)
						{
							windowsUserSid = windowsIdentity.User.Value;
						}
					}
					// An empty identity name skips both the cache read and the cache write.
					// Example keys: "u1" with Basic becomes "u1-Basic", and a Windows identity
					// becomes "name-SID".
					if (!string.IsNullOrEmpty(cacheKey))
					{
						if (!string.IsNullOrEmpty(windowsUserSid))
						{
							cacheKey = cacheKey + "-" + windowsUserSid;
						}
						else if (string.Equals(identity.AuthenticationType, "Federation", StringComparison.OrdinalIgnoreCase))
						{
							// Federation identities append the identity object's hash code, so the
							// key follows that object's GetHashCode rather than the name alone.
							cacheKey = cacheKey + "-" + identity.GetHashCode();
						}
						else if (string.Equals(identity.AuthenticationType, "Basic", StringComparison.OrdinalIgnoreCase))
						{
							cacheKey = cacheKey + "-Basic";
						}
						_user = Caching.Cache.GetUser(this, cacheKey);
					}
					if (_user == null && Connection != null && Connection.IsConnected && Connection.IsAuthenticated)
					{
						// Passing a null FQN makes GetUser ask the server for the session's own
						// user.
						_user = GetUser(null, _includeSessionUserContainers);
						if (!string.IsNullOrEmpty(cacheKey))
						{
							Caching.Cache.SetUser(cacheKey, _user);
						}
					}
				}
				return _user;
			}
		}

		#endregion User

		/// <summary>
		/// Ping the server and return the time it takes to connect.
		/// </summary>
		/// <returns>The time it took to connect to the server.</returns>
		public TimeSpan Ping()
		{
			// Times one Ping round trip, including DoSessionCall's state checks and any trace
			// logging. It throws whatever DoSessionCall throws when the connection is unusable.
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();

			DoSessionCall("Ping");

			stopwatch.Stop();
			return stopwatch.Elapsed;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="userFqn"></param>
		/// <returns></returns>
		public User GetUser(string userFqn = null, bool includeContainers = true)
		{
			// A null userFqn is sent as an empty string with its null flag set, so the server sees
			// null. The second flag, default(bool), is false.
			bool nullifyUserFqn = false;
			if (userFqn == null)
			{
				nullifyUserFqn = true;
				userFqn = string.Empty;
			}

			byte[] data = (byte[])DoSessionCall("GetUserProfileAx", new object[] { userFqn, includeContainers }, new[] { nullifyUserFqn, default(bool) });
			ArchiveX ax = new ArchiveX(data);
			User user = new User();
			user.Load(ax);
			// Records whether container data was requested, so callers holding the User can tell.
			user.ContainersIncluded = includeContainers;
			return user;
		}

		#region Internals

		/// <summary>
		/// Shared gateway for all remote calls. It checks, in order, the method name, disposal, a
		/// missing connection, not connected and not authenticated, each with its own exception,
		/// and then builds the null list itself from the arguments.
		/// </summary>
		[DebuggerNonUserCode]
		internal object DoSessionCall(string method, params object[] parameters)
		{
			ThrowHelper.CheckNullOrEmpty("method", method);

			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName, SR.GetString("ErrorObjectDisposed"));
			}

			if (Connection == null)
				throw new InvalidOperationException(SR.GetString("ErrorConnectionNotInitialized"));
			if (!Connection.IsConnected)
				throw new InvalidOperationException(SR.GetString("ErrorConnectionNotConnected"));
			if (!Connection.IsAuthenticated)
				throw new InvalidOperationException(SR.GetString("ErrorConnectionNotAuthenticated"));

			// determine the null list
			bool[] parametersThatAreNull = null;
			// If the array itself is null, the null list stays null too. A params call with no
			// arguments gets an empty array and so an empty null list.
			if (parameters != null)
			{
				parametersThatAreNull = new bool[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					parametersThatAreNull[i] = (parameters[i] == null);
				}
			}

			Stopwatch stopwatch = null;
			// The stopwatch is created only when tracing is on. Arguments are logged as strings
			// produced by Log.ConvertToStrings.
			if (TraceEnabled)
			{
				stopwatch = new Stopwatch();
				stopwatch.Start();
				Log.Message(Log.Level.Debug, true, TraceCategory, "DoSessionCall,Method=<{0}>,Arguments=<{1}>", method, string.Join(", ", Log.ConvertToStrings(parameters)));
			}
			try
			{
				// For a local host under Windows, the call runs inside
				// WindowsIdentity.Impersonate(IntPtr.Zero), which reverts to the process identity.
				// The using block restores the previous impersonation whether the call returns or
				// throws.
				if (IsLocal && IsWindows)
				{
					using (WindowsIdentity.Impersonate(IntPtr.Zero))
					{
						return RemoteSessionCall(SERVERTYPE, method, parameters, parametersThatAreNull);
					}
				}
				else
				{
					return RemoteSessionCall(SERVERTYPE, method, parameters, parametersThatAreNull);
				}
			}
			catch (Exception exception)
			{
				if (TraceEnabled)
				{
					// Newlines in the exception text are replaced with a backslash so each failure
					// is one log line. The bare throw then rethrows with the original stack trace.
					Log.Message(Log.Level.Error, false, TraceCategory, "DoSessionCall,Method=<{0}>,Exception=<{1}>", method, exception.ToString().Replace(Environment.NewLine, @"\"));
				}
				throw;
			}
			finally
			{
				// Being in finally, the duration in milliseconds is logged after both successful
				// and failed calls.
				if (TraceEnabled && stopwatch != null)
				{
					stopwatch.Stop();
					Log.Message(Log.Level.Error, false, TraceCategory, "DoSessionCall,Method=<{0}>,Duration=<{1}>", method, stopwatch.ElapsedMilliseconds);
				}
			}
		}

		/// <summary>
		/// Overload for callers that supply their own null list. It is used where a null argument
		/// has been swapped for a placeholder such as string.Empty but the server must still
		/// receive null. nullList is matched to parameters by index.
		/// </summary>
		[DebuggerNonUserCode]
		internal object DoSessionCall(string method, object[] parameters, bool[] nullList)
		{
			ThrowHelper.CheckNullOrEmpty("method", method);

			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName, SR.GetString("ErrorObjectDisposed"));
			}

			if (Connection == null)
				throw new InvalidOperationException(SR.GetString("ErrorConnectionNotInitialized"));
			if (!Connection.IsConnected)
				throw new InvalidOperationException(SR.GetString("ErrorConnectionNotConnected"));
			if (!Connection.IsAuthenticated)
				throw new InvalidOperationException(SR.GetString("ErrorConnectionNotAuthenticated"));

			Stopwatch stopwatch = null;
			if (TraceEnabled)
			{
				stopwatch = new Stopwatch();
				stopwatch.Start();
				Log.Message(Log.Level.Debug, true, TraceCategory, "DoSessionCall,Method=<{0}>,Arguments=<{1}>", method, string.Join(", ", Log.ConvertToStrings(parameters)));
			}
			try
			{
				if (IsLocal && IsWindows)
				{
					using (WindowsIdentity.Impersonate(IntPtr.Zero))
					{
						return RemoteSessionCall(SERVERTYPE, method, parameters, nullList);
					}
				}
				else
				{
					return RemoteSessionCall(SERVERTYPE, method, parameters, nullList);
				}
			}
			catch (Exception exception)
			{
				if (TraceEnabled)
				{
					Log.Message(Log.Level.Error, false, TraceCategory, "DoSessionCall,Method=<{0}>,Exception=<{1}>", method, exception.ToString().Replace(Environment.NewLine, @"\"));
				}
				throw;
			}
			finally
			{
				if (TraceEnabled && stopwatch != null)
				{
					stopwatch.Stop();
					Log.Message(Log.Level.Error, false, TraceCategory, "DoSessionCall,Method=<{0}>,Duration=<{1}>", method, stopwatch.ElapsedMilliseconds);
				}
			}
		}

		/// <summary>
		/// Works by interface name through reflection, so no compile-time reference to a claims
		/// library is needed. It returns quietly when the principal is null or not an
		/// IClaimsPrincipal, or when the identity lacks IClaimsIdentity or a BootstrapToken
		/// property. Exceptions from the property getter propagate into Open.
		/// </summary>
		internal void EnsureClaimsToken35()
		{
			var principal = Thread.CurrentPrincipal;
			if (principal == null || principal.GetType().GetInterface("IClaimsPrincipal") == null)
			{
				return;
			}
			System.Security.Principal.IIdentity identity4 = principal.Identity;
			Type claimsIdentityType = identity4.GetType().GetInterface("IClaimsIdentity");
			if (claimsIdentityType != null)
			{
				var bootstrapTokenProperty = claimsIdentityType.GetProperty("BootstrapToken");
				if (bootstrapTokenProperty != null)
				{
					// get the property, but do nothing with it
					bootstrapTokenProperty.GetValue(identity4, null);
				}
			}
		}

		internal bool IsWindows
		{
			get
			{
				var principal = Thread.CurrentPrincipal;
				// A WindowsIdentity on the thread principal settles the question without asking
				// the operating system.
				if (principal.Identity is WindowsIdentity)
				{
					return true;
				}
				else
				{
					using (var currentPrincipal = WindowsIdentity.GetCurrent())
					{
						// If there's a current principal, that's really fast
						// Otherwise this is fairly expensive because we have to establish a windows identity
						return (currentPrincipal != null);
					}
				}
			}
		}

		/// <summary>
		/// Determine if the connection is local.  In other words we can impersonate this connection.
		/// NOTE: This needs to always happen within the context of the forms runtime calls
		/// </summary>
		internal bool IsLocal
		{
			// A client with no connection counts as local.
			get
			{
				if (Connection == null)
				{
					return true;
				}

				var currentHost = Connection.Host;
				// The result is memoised per host string, so it is recomputed only when
				// Connection.Host changes.
				if (!_isLocal.HasValue || currentHost != _isLocalCheckedHost)
				{
					// Defaults to false. It becomes true only inside a host server context and
					// when the host matches a local alias, the machine name or the NLB server
					// name, case-insensitively. Example: "LOCALHOST" inside a server context gives
					// true, while the same host with HostServerContext.Current null gives false.
					_isLocal = false;
					string host = Connection.Host;

					var serverContext = SourceCode.Hosting.Server.Interfaces.HostServerContext.Current;
					if (serverContext != null)
					{
						if (string.IsNullOrEmpty(host)
							|| string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
							|| string.Equals(host, serverContext.NLBServerName, StringComparison.OrdinalIgnoreCase)
							|| string.Equals(host, "::1", StringComparison.OrdinalIgnoreCase)
							|| string.Equals(host, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
							|| string.Equals(host, ".", StringComparison.OrdinalIgnoreCase)
							|| string.Equals(host, "(local)", StringComparison.OrdinalIgnoreCase)
							|| string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
						   )
						{
							_isLocal = true;
						}
					}

					_isLocalCheckedHost = currentHost;
				}

				return _isLocal.Value;
			}
		}
		/// <summary>
		/// Memo pair for IsLocal: the last answer and the host it was computed for.
		/// </summary>
		private bool? _isLocal;
		private string _isLocalCheckedHost;
		#endregion Internals

		#region Tracing

		/// <summary>
		/// Set only by the static constructor, so tracing is fixed for the life of the AppDomain.
		/// </summary>
		private static bool TraceEnabled { get; set; }
		private static string TraceCategory { get; set; }

		#endregion Tracing

		#region Public

		/// <summary>
		/// 
		/// </summary>
		public static string CurrentPlatform { get; set; }

		/// <summary>
		/// 
		/// </summary>
		public string Platform
		{
			get
			{
				// The static CurrentPlatform wins over the instance value, which wins over
				// "ASP.NET". Setting Platform on an instance has no visible effect while
				// CurrentPlatform is non-null.
				return CurrentPlatform ?? _platform ?? DEFAULT_PLATFORM;
			}
			set
			{
				_platform = value;
			}
		}
		private string _platform;

		internal void SendEmail(MailMessage mailMessage)
		{
			// The message is serialized locally and sent as the only argument.
			DoSessionCall("SendEmail", mailMessage.Serialize());
		}

		/// <summary>
		/// Gets the control types.
		/// </summary>
		/// <returns></returns>
		internal ControlTypeCollection GetControlTypes()
		{
			// Control types are cached per platform. When the server returns no archive, null is
			// returned and nothing is cached, so the next call asks the server again.
			ControlTypeCollection controlTypes = Caching.Cache.GetControlTypes(Platform);
			if (controlTypes == null)
			{
				object[] methodParameters = new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), (Platform ?? string.Empty) };
				bool[] nullList = new bool[] { false, Platform == null };
				byte[] controlTypesArchive = (byte[])DoSessionCall("GetControlTypes", methodParameters, nullList);
				if (controlTypesArchive != null)
				{
					ArchiveX ax = new ArchiveX(controlTypesArchive);
					controlTypes = new ControlTypeCollection();
					controlTypes.Load(ax);
					Caching.Cache.SetControlTypes(Platform, controlTypes);
				}
			}
			return controlTypes;
		}

		/// <summary>
		/// Gets a form by its id.
		/// </summary>
		/// <param name="guid">The guid of the form.</param>
		/// <returns>The form.</returns>
		public Form GetForm(Guid guid)
		{
			// Public overloads fill in version 0 and no state, and 0 passes the version check.
			return GetForm(guid, 0, null);
		}

		/// <summary>
		/// Gets a form by its id and version.
		/// </summary>
		/// <param name="guid">The guid of the form.</param>
		/// <param name="version">The version of the form.</param>
		/// <returns>The form at the specified version.</returns>
		public Form GetForm(Guid guid, int version)
		{
			return GetForm(guid, version, null);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public Form GetForm(Guid guid, string state)
		{
			return GetForm(guid, 0, state);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="version"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		internal Form GetForm(Guid guid, int version, string state)
		{
			// Validation runs first. Then the control-type and theme caches are primed before the
			// form cache is consulted by guid, version and state.
			if (guid.Equals(Guid.Empty))
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "guid"));
			if (version < 0)
				throw new ArgumentOutOfRangeException(SR.GetString("ErrorInvalidVersionNumber"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			Form form = Caching.Cache.GetForm(this, guid, version, state);
			if (form == null)
			{
				// A null state is sent as an empty string without a null flag; the final argument
				// is true.
				byte[] formArchive = (byte[])DoSessionCall("GetFormAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), guid, version, state ?? string.Empty, true });
				if (formArchive != null)
				{
					ArchiveX ax = new ArchiveX(formArchive);
					form = new Form(Platform);
					form.Load(ax);
					// Each view of the loaded form is cached under version 0 and empty state,
					// whatever version and state were requested for the form itself.
					foreach (View view in form.Views)
					{
						Caching.Cache.SetView(this, 0, string.Empty, view);
					}
					Caching.Cache.SetForm(this, version, state, form);
				}
			}
			return form;
		}

		/// <summary>
		/// Gets a form by its name.
		/// </summary>
		/// <param name="name">The name of the form.</param>
		/// <returns>The form.</returns>
		public Form GetForm(string name)
		{
			return GetForm(name, 0, null);
		}

		/// <summary>
		/// Gets a form by its name and version.
		/// </summary>
		/// <param name="name">The name of the form.</param>
		/// <param name="version">The version of the form.</param>
		/// <returns>The form at the specified version.</returns>
		public Form GetForm(string name, int version)
		{
			return GetForm(name, version, null);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public Form GetForm(string name, string state)
		{
			return GetForm(name, 0, state);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="version"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		internal Form GetForm(string name, int version, string state)
		{
			// Mirrors the guid overload, except that the cache lookup and the server request use
			// the name.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException(SR.GetString("ErrorInvalidFormName"));
			if (version < 0)
				throw new ArgumentOutOfRangeException(SR.GetString("ErrorInvalidVersionNumber"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			Form form = Caching.Cache.GetForm(this, name, version, state);
			if (form == null)
			{
				byte[] formArchive = (byte[])DoSessionCall("GetFormAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), name, version, state ?? string.Empty, true });
				if (formArchive != null)
				{
					ArchiveX ax = new ArchiveX(formArchive);
					form = new Form(Platform);
					form.Load(ax);
					foreach (View view in form.Views)
					{
						Caching.Cache.SetView(this, 0, string.Empty, view);
					}
					Caching.Cache.SetForm(this, version, state, form);
				}
			}

			return form;
		}


		/// <summary>
		/// Gets multiple forms by its id.
		/// </summary>
		/// <param name="guid">The guids of the forms.</param>
		/// <returns>The forms.</returns>
		public FormCollection GetForms(Guid[] guids)
		{
			// A null or empty array is rejected. The cache path is taken only when the form cache
			// is enabled.
			ThrowHelper.CheckNull("guids", guids);
			if (guids.Length == 0)
			{
				ThrowHelper.ArgumentEmpty("guids");
			}
			FormCollection forms;
			if (Caching.Cache.FormCacheConfiguration.Enabled)
			{
				var retrieved = new FormCollection();
				var notCached = new HashSet<Guid>();
				// Each guid is looked up at version 0 with an empty state. Hits are added once,
				// and misses go into a HashSet, so a repeated uncached guid is fetched only once.
				foreach (var guid in guids)
				{
					var form = Caching.Cache.GetForm(this, guid, 0, string.Empty);
					if (form != null)
					{
						if (!retrieved.Contains((guid)))
						{
							retrieved.Add(form);
						}
					}
					else
					{
						notCached.Add(guid);
					}
				}
				if (notCached.Count > 0)
				{
					// All misses are fetched in one GetFormsAx call, and each returned form and
					// its views are cached at version 0.
					var caMore = GetFormsInternal(notCached.ToArray());
					foreach (var c in caMore)
					{
						foreach (var view in c.Views)
						{
							Caching.Cache.SetView(this, 0, string.Empty, view);
						}
						Caching.Cache.SetForm(this, 0, string.Empty, c);
						retrieved.Add(c);
					}
					//Order retrieved forms in the same order they are in guids
					forms = new FormCollection();
					// Example: guids [B, A, B] with A cached and B fetched. retrieved holds A then
					// B, and this loop yields B then A, skipping the second B. The result has no
					// duplicates and follows first-occurrence order.
					foreach (var guid in guids)
					{
						if (!forms.Contains(guid))
						{
							forms.Add(retrieved[guid]);
						}
					}
				}
				else
				{
					// When everything came from the cache, retrieved is already in
					// first-occurrence order because it was filled while walking guids.
					forms = retrieved;
				}
			}
			else
			{
				// With the cache disabled, the array goes to the server as given, duplicates
				// included, and nothing is cached.
				forms = GetFormsInternal(guids);
			}
			return forms;
		}

		internal FormCollection GetFormsInternal(Guid[] guids)
		{
			if (guids == null)
				throw new ArgumentNullException("guids");
			if (guids.Length == 0)
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "guids"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			// Loads the whole batch with the current Platform. Caching is left to GetForms.
			ArchiveX ax = new ArchiveX((byte[])DoSessionCall("GetFormsAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), guids, true }));
			FormCollection formCollection = new FormCollection();
			formCollection.Load(ax, Platform);
			return formCollection;
		}

		/// <summary>
		/// Gets multiple forms by its name.
		/// </summary>
		/// <param name="name">The names of the forms.</param>
		/// <returns>The forms.</returns>
		public FormCollection GetForms(String[] names)
		{
			// Name lookups never consult or fill the cache.
			if (names == null)
				throw new ArgumentNullException("names");
			if (names.Length == 0)
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "names"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			ArchiveX ax = new ArchiveX((byte[])DoSessionCall("GetFormsAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), names, true }));
			FormCollection formCollection = new FormCollection();
			formCollection.Load(ax, Platform);
			return formCollection;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		public StyleProfile GetStyleProfile(Guid guid)
		{
			return GetStyleProfile(guid, 0);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		internal StyleProfile GetStyleProfile(Guid guid, int version)
		{
			// Same validation and cache-then-server pattern as GetForm, but without priming the
			// control-type and theme caches.
			if (guid.Equals(Guid.Empty))
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "guid"));
			if (version < 0)
				throw new ArgumentOutOfRangeException(SR.GetString("ErrorInvalidVersionNumber"));

			StyleProfile styleProfile = Caching.Cache.GetStyleProfile(this, guid, version);
			if (styleProfile == null)
			{
				byte[] styleProfileArchive = (byte[])DoSessionCall("GetStyleProfileAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), guid, version });
				if (styleProfileArchive != null)
				{
					ArchiveX ax = new ArchiveX(styleProfileArchive);
					styleProfile = new StyleProfile(Platform);
					styleProfile.Load(ax);
					Caching.Cache.SetStyleProfile(this, version, styleProfile);
				}
			}
			return styleProfile;
		}


		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public ValidationPatternCollection GetValidationPatterns()
		{
			// Validation patterns are fetched on every call and never cached. The culture is the
			// only argument.
			ArchiveX ax = new ArchiveX((byte[])DoSessionCall("GetValidationPatterns", System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations()));
			ValidationPatternCollection validationPatterns = new ValidationPatternCollection();
			validationPatterns.Load(ax);
			return validationPatterns;
		}

		/// <summary>
		/// Gets a view by its id.
		/// </summary>
		/// <param name="guid">The guid of the form.</param>
		/// <returns>The view.</returns>
		public View GetView(Guid guid)
		{
			return GetView(guid, 0, null);
		}

		/// <summary>
		/// Gets a view by its id.
		/// </summary>
		/// <param name="guid">The guid of the form.</param>
		/// <returns>The view.</returns>
		public View GetView(Guid guid, bool translate)
		{
			// Lets callers turn translation off; the flag is forwarded as the last server
			// argument.
			return GetView(guid, 0, null, translate);
		}

		/// <summary>
		/// Gets a view by its id and version.
		/// </summary>
		/// <param name="guid">The guid of the form.</param>
		/// <param name="version">The version of the form.</param>
		/// <returns>The view at the specified version.</returns>
		public View GetView(Guid guid, int version)
		{
			return GetView(guid, version, null);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		internal View GetView(Guid guid, string state)
		{
			return GetView(guid, 0, state);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="version"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		internal View GetView(Guid guid, int version, string state, bool translate = true)
		{
			// The cache key is guid, version and state. The translate flag is sent only to the
			// server.
			ThrowHelper.CheckEmpty("guid", guid);
			if (version < 0)
				throw new ArgumentOutOfRangeException(SR.GetString("ErrorInvalidVersionNumber"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			View view = Caching.Cache.GetView(this, guid, version, state);
			if (view == null)
			{
				// A null state is sent as an empty string without a null flag.
				byte[] viewArchive = (byte[])DoSessionCall("GetViewAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), guid, version, state ?? string.Empty, translate });
				if (viewArchive != null)
				{
					ArchiveX ax = new ArchiveX(viewArchive);
					view = new View(Platform);
					view.Load(ax);
					Caching.Cache.SetView(this, version, state, view);
				}
			}

			return view;
		}

		/// <summary>
		/// Gets a view by its name.
		/// </summary>
		/// <param name="name">The name of the view.</param>
		/// <returns>The view.</returns>
		public View GetView(string name)
		{
			return GetView(name, 0, null);
		}

		/// <summary>
		/// Gets a view by its name and version.
		/// </summary>
		/// <param name="name">The name of the view.</param>
		/// <param name="version">The version of the view.</param>
		/// <returns>The view at the specified version.</returns>
		public View GetView(string name, int version)
		{
			return GetView(name, version, null);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		internal View GetView(string name, string state)
		{
			return GetView(name, 0, state);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="version"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		internal View GetView(string name, int version, string state)
		{
			// Mirrors the guid overload. The server request carries four arguments, with no
			// translate flag.
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException(SR.GetString("ErrorInvalidViewName"));
			if (version < 0)
				throw new ArgumentOutOfRangeException(SR.GetString("ErrorInvalidVersionNumber"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			View view = Caching.Cache.GetView(this, name, version, state);
			if (view == null)
			{
				byte[] viewArchive = (byte[])DoSessionCall("GetViewAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), name, version, state ?? string.Empty });
				if (viewArchive != null)
				{
					ArchiveX ax = new ArchiveX(viewArchive);
					view = new View(Platform);
					view.Load(ax);
					Caching.Cache.SetView(this, version, state, view);
				}
			}
			return view;
		}

		/// <summary>
		/// Gets multiple views by its id.
		/// </summary>
		/// <param name="guids">The guids of the forms.</param>
		/// <returns>The views.</returns>
		public ViewCollection GetViews(Guid[] guids)
		{
			// Same scheme as GetForms(Guid[]), with two differences. Null entries from the server
			// are skipped. The ordering loop adds only guids present in retrieved, so guids the
			// server did not return are simply left out.
			ThrowHelper.CheckNull("guids", guids);
			if (guids.Length == 0)
			{
				ThrowHelper.ArgumentEmpty("guids");
			}
			ViewCollection views;
			if (Caching.Cache.ViewCacheConfiguration.Enabled)
			{
				var retrieved = new ViewCollection();
				var notCached = new HashSet<Guid>();
				foreach (var guid in guids)
				{
					var view = Caching.Cache.GetView(this, guid, 0, string.Empty);
					if (view != null)
					{
						if (!retrieved.Contains(guid))
						{
							retrieved.Add(view);
						}
					}
					else
					{
						notCached.Add(guid);
					}
				}
				if (notCached.Count > 0)
				{
					var viewsMore = GetViewsInternal(notCached.ToArray());
					foreach (var v in viewsMore)
					{
						if (v == null) continue;

						Caching.Cache.SetView(this, 0, string.Empty, v);
						retrieved.Add(v);
					}
					//Order retrieved views in the same order they are in guids
					views = new ViewCollection();
					foreach (var guid in guids)
					{
						// Both checks matter: the first drops repeated guids, and the second skips
						// guids that are still missing after the fetch.
						if (!views.Contains(guid) && retrieved.Contains(guid))
						{
							views.Add(retrieved[guid]);
						}
					}
				}
				else
				{
					views = retrieved;
				}
			}
			else
			{
				views = GetViewsInternal(guids);
			}
			return views;
		}

		/// <summary>
		/// Returns an empty collection, rather than null, when the server sends no archive.
		/// </summary>
		internal ViewCollection GetViewsInternal(Guid[] guids)
		{
			if (guids == null)
				throw new ArgumentNullException("guids");
			if (guids.Length == 0)
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "guids"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			byte[] viewsArchive = (byte[])DoSessionCall("GetViewsAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), guids, true });
			ViewCollection viewCollection = new ViewCollection();
			if (viewsArchive != null)
			{
				ArchiveX ax = new ArchiveX(viewsArchive);
				viewCollection.Load(ax, Platform);
			}
			return viewCollection;
		}


		/// <summary>
		/// Gets multiple views by its name.
		/// </summary>
		/// <param name="name">The names of the forms.</param>
		/// <returns>The views.</returns>
		public ViewCollection GetViews(String[] names)
		{
			// Name lookups bypass the cache, as in GetForms(string[]).
			if (names == null)
				throw new ArgumentNullException("names");
			if (names.Length == 0)
				throw new ArgumentException(SR.GetString("ErrorArgumentEmpty", "names"));

			ControlType.EnsureCache(this);
			Theme.EnsureCache(this);
			ArchiveX ax = new ArchiveX((byte[])DoSessionCall("GetViewsAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations(), names, true }));
			ViewCollection viewCollection = new ViewCollection();
			viewCollection.Load(ax, Platform);
			return viewCollection;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public ThemeCollection GetThemes()
		{
			// Themes sit in a single cache entry whose lookup takes no key, neither client nor
			// culture.
			ThemeCollection themes = Caching.Cache.GetThemes();
			if (themes == null)
			{
				byte[] themesArchive = (byte[])DoSessionCall("GetThemesAx", new object[] { System.Globalization.CultureInfo.CurrentUICulture.GetForTranslations() });
				if (themesArchive != null)
				{
					ArchiveX ax = new ArchiveX(themesArchive);
					themes = new ThemeCollection();
					themes.Load(ax);
					Caching.Cache.SetThemes(themes);
				}
			}
			return themes;
		}

		/// <summary>
		/// Gets the user versions.
		/// </summary>
		/// <returns></returns>
		public IDictionary<string, DateTime> GetUserVersions()
		{
			// The archive is an Int32 count followed by that many string/DateTime pairs, and dates
			// are converted to local time. The result is never null and is empty when the server
			// sends nothing; it is not cached.
			IDictionary<string, DateTime> userVersions = new Dictionary<string, DateTime>();
			byte[] userVersionsArchive = (byte[])DoSessionCall("GetUserVersionsAx");
			if (userVersionsArchive != null)
			{
				ArchiveX ax = new ArchiveX(userVersionsArchive);
				int count = ax.GetInt32();
				for (int index = 0; index < count; index++)
				{
					string fqn = ax.GetString();
					DateTime version = ax.GetDateTime().ToLocalTime();
					userVersions.Add(fqn, version);
				}
			}
			return userVersions;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="type"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public SettingCollection GetUserSettings(SettingType type, Guid context)
		{
			// The cache key includes User.FQN, so this read can trigger the User property's cache
			// lookup or server call first.
			SettingCollection settings = Caching.Cache.GetUserSettings(type, context, User.FQN);
			if (settings == null)
			{
				byte[] settingsArchive = (byte[])DoSessionCall("GetUserSettingsAx", new object[] { (int)type, context });
				if (settingsArchive != null)
				{
					ArchiveX ax = new ArchiveX(settingsArchive);
					settings = new SettingCollection(type, context);
					settings.Load(ax);
					Caching.Cache.SetUserSettings(settings);
				}
			}
			return settings;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="type"></param>
		/// <param name="context"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public string GetUserSetting(SettingType type, Guid context, string name)
		{
			ThrowHelper.CheckNullOrEmpty("name", name);
			// A single setting is always read from the server and never cached.
			return (string)DoSessionCall("GetUserSetting", new object[] { (int)type, context, name });
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="type"></param>
		/// <param name="contexts"></param>
		/// <returns></returns>
		public IDictionary<Guid, SettingCollection> GetUserSettingsForContexts(SettingType type, IEnumerable<Guid> contexts)
		{
			// An empty sequence returns an empty dictionary without a server call. Results here
			// are not cached.
			ThrowHelper.CheckNull("contexts", contexts);

			Dictionary<Guid, SettingCollection> settingsForContexts = new Dictionary<Guid, SettingCollection>();
			if (contexts != null)
			{
				List<Guid> contextGuids = new List<Guid>(contexts);
				if (contextGuids.Count > 0)
				{
					byte[] settingsForContextsArchive = DoSessionCall("GetUserSettingsForContexts", new object[] { (int)type, contextGuids.ToArray() }) as byte[];
					if (settingsForContextsArchive != null)
					{
						ArchiveX ax = new ArchiveX(settingsForContextsArchive);
						// Archive layout is a count, then per entry a Guid followed by that
						// entry's settings. Each Load consumes its own part of the shared archive,
						// so the reads must stay in this order.
						int count = ax.GetInt32();
						// The post-decrement loop runs exactly count times, and a zero or negative
						// count adds nothing.
						while (count-- > 0)
						{
							Guid context = ax.GetGuid();
							SettingCollection settings = new SettingCollection(type, context);
							settings.Load(ax);
							settingsForContexts.Add(context, settings);
						}
					}
				}
			}
			return settingsForContexts;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="type"></param>
		/// <param name="context"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public void SetUserSetting(SettingType type, Guid context, string name, string value)
		{
			ThrowHelper.CheckNullOrEmpty("name", name);
			// A null value is sent as an empty string with its flag set, so the server receives
			// null.
			var parameters = new object[] { (int)type, context, name, value ?? string.Empty };
			var nullList = new bool[] { false, false, false, value == null };
			DoSessionCall("SetUserSetting", parameters, nullList);

			// Raised only after the server call returns, so a failed call raises no event.
			// Handlers receive the caller's original value, which may be null.
			OnUserSettingChanged(User.FQN, type, context, name, value);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="culture"></param>
		/// <returns></returns>
		public FormattingPatternCollection GetFormattingPatterns(string culture = null)
		{
			// A null culture is sent as an empty string flagged null. Patterns are not cached.
			var parameters = new object[] { culture ?? string.Empty };
			var nullList = new[] { culture == null };
			ArchiveX ax = new ArchiveX((byte[])DoSessionCall("GetFormattingPatternsAx", parameters, nullList));
			FormattingPatternCollection formattingPatterns = new FormattingPatternCollection();
			formattingPatterns.Load(ax);
			return formattingPatterns;
		}

		#endregion Public

		#region Session

		/// <summary>
		/// 
		/// </summary>
		/// <param name="method"></param>
		/// <param name="exception"></param>
		internal void LogMessageInHostServerLogs(string method, Exception exception)
		{
			// Both overloads rely on the params DoSessionCall, which flags null arguments
			// automatically.
			DoSessionCall("LogClientError", method, exception);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="method"></param>
		/// <param name="errorMessage"></param>
		internal void LogMessageInHostServerLogs(string method, string errorMessage)
		{
			DoSessionCall("LogClientError", method, errorMessage);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="ViewID"></param>
		/// <returns></returns>
		public bool CheckSubtypeExists(Guid ActionInstanceID, Guid ViewID, Guid SubformID)
		{
			// ViewID is checked first, and an empty one throws. After that, an empty action or
			// subform id returns false without contacting the server.
			if (ViewID.Equals(Guid.Empty))
				ThrowHelper.ArgumentNull("ViewID");
			if (ActionInstanceID.Equals(Guid.Empty) || SubformID.Equals(Guid.Empty))
				return false;

			return (bool)DoSessionCall("CheckSubtypeExistsAx", ActionInstanceID, ViewID, SubformID);
		}

		#endregion Session

		#region Events
		/// <summary>
		/// 
		/// </summary>
		public static event EventHandler<UserSettingChangedEventArgs> UserSettingChanged;

		/// <summary>
		/// 
		/// </summary>
		internal static void OnUserVersionChanged()
		{
			// The user-version cache is expired only when at least one of the three caches is
			// enabled.
			if (UserVersionCacheEnabled)
			{
				Caching.Cache.ExpireUserVersions();
			}
		}

		private void OnUserSettingChanged(string userFqn, SettingType type, Guid context, string name, string value)
		{
			// With no subscribers nothing happens. Handlers get this client as sender, although
			// the event is static.
			if (UserSettingChanged != null)
			{
				var settingInfo = new UserSettingChangedEventArgs.SettingInfo { SettingType = type, Context = context, Name = name, Value = value };
				UserSettingChanged(this, new UserSettingChangedEventArgs(userFqn, settingInfo));
			}
		}

		#endregion Events

		#region Startup

		/// <summary>
		/// Calling this at initialization will ensure some dirty events clear the form version cache.
		/// </summary>
		private static void EnsureFormsManager()
		{
			// Only assemblies already loaded in the AppDomain are scanned, nothing is loaded. If
			// the management assembly is absent, the flag stays false and the next Enabled change
			// tries again.
			if (_isManagerEnsured || !UserVersionCacheEnabled)
			{
				return;
			}

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.FullName.StartsWith(MANAGEMENT_ASSEMBLY + ","))
				{
					var managerType = assembly.GetType(FORMS_MANAGER_TYPE);
					if (managerType != null)
					{
						var ensureAssemblyLoaded = managerType.GetMethod(FORMS_MANAGER_ENSURECLIENT_METHOD_NAME, FORMS_MANAGER_BINDING_ATTR);
						if (ensureAssemblyLoaded != null)
						{
							ensureAssemblyLoaded.Invoke(null, null);
						}
					}
					// Once the assembly is found, the flag is set even if the type or method was
					// missing, so the search is not repeated.
					_isManagerEnsured = true;
					return;
				}
			}
		}
		private static bool _includeSessionUserContainers;
		private static bool _isManagerEnsured;
		/// <summary>
		/// True when any of the form, view or user-version caches is enabled.
		/// </summary>
		internal static bool UserVersionCacheEnabled
		{
			get
			{
				return Caching.Cache.FormCacheConfiguration.Enabled
				|| Caching.Cache.ViewCacheConfiguration.Enabled
				|| Caching.Cache.UserVersionCacheConfiguration.Enabled;
			}
		}
		#endregion Startup

		#region IDisposable Members

		/// <summary>
		/// Disposes the client.
		/// </summary>
		public void Dispose()
		{
			// Dispose sets the flag, drops Connection and the cached user. Calling it again only
			// repeats those assignments.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				_isDisposed = true;
			}
			Connection = null;
			_user = null;
		}

		private bool _isDisposed;

		/// <summary>
		/// Gets a value indicating whether this client is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion IDisposable Members

		#region class UserSettingChangedEventArgs

		/// <summary>
		/// 
		/// </summary>
		public class UserSettingChangedEventArgs : EventArgs
		{
			/// <summary>
			/// 
			/// </summary>
			/// <param name="userFqn"></param>
			/// <param name="setting"></param>
			public UserSettingChangedEventArgs(string userFqn, SettingInfo setting)
			{
				// Values are fixed at construction because the setters are private.
				UserFqn = userFqn;
				Setting = setting;
			}

			/// <summary>
			/// 
			/// </summary>
			public string UserFqn { get; private set; }

			/// <summary>
			/// 
			/// </summary>
			public SettingInfo Setting { get; private set; }

			/// <summary>
			/// 
			/// </summary>
			public class SettingInfo
			{
				/// <summary>
				/// 
				/// </summary>
				public string Name { get; internal set; }

				/// <summary>
				/// 
				/// </summary>
				public SettingType SettingType { get; internal set; }

				/// <summary>
				/// 
				/// </summary>
				public Guid Context { get; internal set; }

				/// <summary>
				/// 
				/// </summary>
				public string Value { get; internal set; }
			}
		}

		#endregion class UserSettingChangedEventArgs

	}
}
