/*
 * Client-side management API for forms, views, style profiles, control types, functions, fonts,
 * patterns, files, user settings and peers, built on a base API connection. Most public methods
 * follow the same steps. They check their arguments and serialize input into an ArchiveX or an
 * object array with a parallel array of null flags. They send it through DoSessionCall to the
 * management server type and rebuild result objects from the returned bytes. Definition and
 * control-type reads go through a local cache first. Mutating calls then raise the static
 * UserVersionChanged event, which also expires local and forms-client caches unless a known cache
 * handler is subscribed. An Open overload must succeed before any session call, and Dispose drops
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using SourceCode.Forms.Management.Caching;
using SourceCode.Forms.Management.Filters;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
  /// <summary>
  /// Sealed facade over one server connection. Instance state is the connection, the lazily loaded
  /// user, the host-locality cache and the platform value. Configuration, cache-handler detection
  /// and the forms client hook are static, so every instance in the process shares them.
  /// </summary>
  public sealed class FormsManager : BaseAPI, IFormsManager, IDisposable
  {
    #region Members

    /// <summary>
    /// Passed as the first argument of every RemoteSessionCall in this class, next to the server
    /// method name.
    /// </summary>
    private const string SERVERTYPE = "SourceCode.Forms.Runtime.ManagementServer";
    private const ApiVersion VERSION = ApiVersion.Version47001;
    /// <summary>
    /// Fallback for Platform when neither the static CurrentPlatform nor the instance value is set;
    /// because of it the Platform getter never yields null.
    /// </summary>
    private const string DEFAULT_PLATFORM = "ASP.NET";

    /// <summary>
    /// Assembly simple name and type name that EnsureFormsClient looks for by reflection among
    /// assemblies already loaded; nothing here loads the assembly.
    /// </summary>
    private const string CLIENT_ASSEMBLY = "SourceCode.Forms.Client";
    private const string FORMS_CLIENT_TYPE = "SourceCode.Forms.Client.FormsClient";
    /// <summary>
    /// Member names and binding flags used to reach the forms client's static property and method,
    /// non-public ones included.
    /// </summary>
    internal const string FORMSCLIENT_USERVERSIONCACHEENABLED_PROPERTY_NAME = "UserVersionCacheEnabled";
    internal const string FORMSCLIENT_ONUSERVERSIONCHANGED_METHOD_NAME = "OnUserVersionChanged";
    internal const BindingFlags FORMS_CLIENT_BINDING_ATTR = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Set by Dispose; Open and DoSessionCall read it through IsDisposed and throw
    /// ObjectDisposedException from then on.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Filled lazily by the User property and reset by ImpersonateUser and Dispose, so the next
    /// read fetches the profile again.
    /// </summary>
    private User _user;
    /// <summary>
    /// Cached IsLocal answer together with the host it was computed for; when Connection.Host
    /// changes, the answer is recomputed.
    /// </summary>
    private bool? _isLocal;
    private string _isLocalCheckedHost;
    /// <summary>
    /// Instance platform set through Platform; it is ignored while the static CurrentPlatform is
    /// non-null.
    /// </summary>
    private string _platform;

    /// <summary>
    /// File download defaults read once in the static constructor; TryGetFileContents uses them
    /// when a caller passes zero or a negative value.
    /// </summary>
    private static int _bufferSize;
    private static int _initialBufferSize;
    private static int _loadAheadLevel;
    /// <summary>
    /// Whether the User property asks the server to include the session user's containers; read
    /// from configuration once per process.
    /// </summary>
    private static bool _includeSessionUserContainers;
    /// <summary>
    /// Type-name prefixes of UserVersionChanged handlers that, once subscribed, take over cache
    /// expiry from this class.
    /// </summary>
    private static readonly string[] _knownCacheHandlers;
    /// <summary>
    /// Null until the first check, then false or true. Once true it is never recomputed; false is
    /// checked again on each call.
    /// </summary>
    private static bool? _isKnownCacheHandlerSubscribed;
    /// <summary>
    /// Together with the cached method below, this lets ExpireClientUserVersions call into the
    /// forms client without repeating the assembly scan.
    /// </summary>
    private static bool _isClientEnsured;
    private static MethodInfo _clientOnUserVersionChangedMethod;

    /// <summary>
    /// Tracing switch, client stack capture switch and log category, all fixed by the static
    /// constructor for the life of the process.
    /// </summary>
    private static bool TraceEnabled { get; set; }
    private static bool ClientStackEnabled { get; set; }
    private static string TraceCategory { get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Reads every static setting from the application configuration once per process and falls
    /// back to the literal defaults when a key is absent. A present but unparsable value makes
    /// XmlConvert throw, which surfaces as a TypeInitializationException on first use of the class.
    /// </summary>
    static FormsManager()
    {
      _knownCacheHandlers = new string[] { "SourceCode.Forms.Caching.CacheControl" };

      #region Initialise TraceEvent Settings

      // The category is the class's full type name, so all trace lines from this class share one
      // category.
      FormsManager.TraceCategory = typeof(FormsManager).FullName;
      // XmlConvert.ToBoolean accepts only true, false, 1 and 0, so values are lowercased first.
      // Tracing defaults to off and client stack capture defaults to on.
      FormsManager.TraceEnabled = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Management.TraceEnabled"] ?? "false").ToLowerInvariant());
      FormsManager.ClientStackEnabled = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Management.ClientStackEnabled"] ?? "true").ToLowerInvariant());

      #endregion
      #region File Operation Settings

      // Defaults are a chunk size of 1048576 bytes (1 MiB), a first request of 8388608 bytes (8
      // MiB) and a look-ahead level of 8.
      _bufferSize = XmlConvert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["Forms.Management.File.BufferSize"] ?? "1048576");
      _initialBufferSize = XmlConvert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["Forms.Management.File.InitialBufferSize"] ?? "8388608");
      _loadAheadLevel = XmlConvert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["Forms.Management.File.LoadAheadLevel"] ?? "8");

      #endregion

      // This setting is lowercased like the ones above, so "True" parses as well.
      _includeSessionUserContainers = XmlConvert.ToBoolean((System.Configuration.ConfigurationManager.AppSettings["Forms.Management.User.IncludeSessionUserContainers"] ?? "false").ToLowerInvariant());
    }

    /// <summary>
    /// Leaves the connection unset. An Open overload must run before any session call, or
    /// DoSessionCall throws InvalidOperationException.
    /// </summary>
    public FormsManager()
    {
    }

    /// <summary>
    /// Opens at once, so any exception from Open escapes the constructor and no half-open instance
    /// is handed back.
    /// </summary>
    public FormsManager(string host, uint port)
    {
      this.Open(host, port);
    }

    public FormsManager(string connectionString)
    {
      this.Open(connectionString);
    }

    /// <summary>
    /// Opens with explicit credentials at construction; the same rules as the matching Open
    /// overload apply.
    /// </summary>
    public FormsManager(string host, uint port, string userName, string password, string securityLabel, bool isPrimaryLogin, string authData)
    {
      this.Open(host, port, userName, password, securityLabel, isPrimaryLogin, authData);
    }

    #endregion

    #region BaseAPI Overrides

    /// <exception cref="System.ArgumentException">Thrown if the the host parameter is null or empty.</exception>
    /// <exception cref="System.ObjectDisposedException">Thrown if the connection is disposed.</exception>
    public bool Open(string host, uint port)
    {
      // Opens with integrated Windows authentication as a primary login. The disposed check and
      // the claims token step run before the host check, so a disposed manager reports
      // ObjectDisposedException even for an empty host.
      if (this.IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName, SR.GetString("ErrorObjectDisposed"));

      EnsureClaimsToken35();

      if (String.IsNullOrEmpty(host))
        throw new ArgumentException(SR.GetString("ErrorInvalidHostName"));

      // Only host, port and the two login switches are set; every other builder property keeps its
      // default.
      SCConnectionStringBuilder csb = new SCConnectionStringBuilder();
      csb.Host = host;
      csb.Port = port;
      csb.Integrated = true;
      csb.IsPrimaryLogin = true;
      //FQN: No need to set the value of the FQN property

      if (Connection == null)
        this.CreateConnection();

      // CreateConnection is inherited from the base class and runs only when no connection object
      // exists. Unlike the other overloads, this one returns Connection.Open's own result rather
      // than reading IsConnected afterwards.
      return this.Connection.Open(csb.ConnectionString);
    }

    /// <summary>
    /// Opens with a user name, password and security label. userName and password are dereferenced
    /// without a null check, and host is not validated here.
    /// </summary>
    public bool Open(string host, uint port, string userName, string password, string securityLabel, bool isPrimaryLogin, string authData)
    {
      if (this.IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName, SR.GetString("ErrorObjectDisposed"));

      EnsureClaimsToken35();

      SCConnectionStringBuilder csb = new SCConnectionStringBuilder();

      // The delimiter grows until neither credential contains it, so a semicolon inside a value is
      // not read as a pair separator. A password of "a;b" turns ";" into ";;", which it lacks, so
      // the loop stops; "a;;b" needs ";;;".
      string delimiter = ";";
      while (userName.IndexOf(delimiter) >= 0 || password.IndexOf(delimiter) >= 0)
      {
        delimiter += ";";
        csb.KeyValuePairDelimiter = delimiter;
      }

      csb.Host = host;
      csb.Port = port;
      csb.SecurityLabelName = securityLabel;

      // Integrated is switched off so the connection string carries UserID and Password instead of
      // the process identity.
      csb.Integrated = false;
      csb.UserID = userName;
      csb.Password = password;

      csb.IsPrimaryLogin = isPrimaryLogin;
      //FQN: No need to set the value of the FQN property

      if (Connection == null)
        this.CreateConnection();

      // The result of Open is not used; success is judged by IsConnected afterwards.
      this.Connection.Open(csb.ConnectionString);

      return this.Connection.IsConnected;
    }

    /// <summary>
    /// Opens with a caller-built connection string; null and empty strings raise different
    /// exception types.
    /// </summary>
    public bool Open(string connectionString)
    {
      if (this.IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName, SR.GetString("ErrorObjectDisposed"));

      EnsureClaimsToken35();

      if (connectionString == null)
        throw new ArgumentNullException("connectionString");

      // Only the exact empty string is rejected; a whitespace-only string goes on to
      // Connection.Open.
      if (connectionString.Equals(String.Empty))
        throw new ArgumentException(SR.GetString("ErrorInvalidConnectionString"));

      if (Connection == null)
        this.CreateConnection();

      this.Connection.Open(connectionString);
      return this.Connection.IsConnected;
    }

    /// <summary>
    /// Returns the server's view of the session user, or null when the connection is missing,
    /// closed or unauthenticated. It calls RemoteSessionCall directly, so there is no disposed
    /// check, no tracing and no impersonation reset.
    /// </summary>
    internal string GetSessionUser()
    {
      if (Connection != null
          && Connection.IsConnected
          && Connection.IsAuthenticated)
        return (string)RemoteSessionCall(SERVERTYPE, "GetSessionUser", (object[])null);

      return null;
    }

    /// <summary>
    /// Switches the connection's identity to userFqn by reflection. It finds the non-public
    /// instance method ImpersonateInternal on BaseAPIConnection and the ImpersonationType enum in
    /// the connection's assembly. It parses the UserRequested value ignoring case and invokes the
    /// method with the name, that value and true. If a member cannot be found, GetMethod or GetType
    /// returns null and the call ends in an exception.
    /// </summary>
    internal void ImpersonateUser(string userFqn)
    {
      // Cleared first so the User property reloads the profile of the impersonated identity on its
      // next read.
      this._user = null;

      Assembly apiAssembly = Assembly.GetAssembly(this.Connection.GetType());
      MethodInfo impersonate = typeof(BaseAPIConnection).GetMethod("ImpersonateInternal"
        , BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic);
      object impersonationType = Enum.Parse(apiAssembly.GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType")
        , "UserRequested"
        , true);
      impersonate.Invoke(this.Connection, new object[] { userFqn, impersonationType, true });
    }

    #endregion

    #region API Methods

    /// <summary>
    /// Loads the session user's profile on first read, and only when the connection is open and
    /// authenticated. Otherwise it returns null and tries again on the next read. Containers are
    /// included as configured once per process.
    /// </summary>
    public User User
    {
      get
      {
        if (this._user == null
            && Connection != null
            && Connection.IsConnected
            && Connection.IsAuthenticated)
          this._user = this.GetUser(includeContainers: _includeSessionUserContainers);

        return this._user;
      }
    }

    /// <summary>
    /// Measures the full round trip of a Ping session call, including the local connection checks
    /// and any tracing; exceptions from the call propagate and no time is returned.
    /// </summary>
    public TimeSpan Ping()
    {
      Stopwatch sw = new Stopwatch();
      sw.Start();

      this.DoSessionCall("Ping");

      sw.Stop();
      return sw.Elapsed;
    }

    /// <summary>
    /// Fetches a user profile, the session user when userFqn is null. A null name is sent as an
    /// empty string with the first null flag set. The returned bytes are loaded into a new User
    /// bound to this manager, and ContainersIncluded records what was asked for.
    /// </summary>
    public User GetUser(string userFqn = null, bool includeContainers = true)
    {
      bool[] nullList = new bool[] { false, false };
      if (userFqn == null)
      {
        nullList[0] = true;
        userFqn = string.Empty;
      }

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall("GetUserProfileAx", new object[] { userFqn, includeContainers }, nullList));
      User user = new User(this);
      user.Load(ax);
      user.ContainersIncluded = includeContainers;
      return user;
    }

    /// <summary>
    /// Central gateway for server calls with positional arguments. It checks the method name,
    /// disposal, and that the connection exists, is connected and is authenticated, in that order,
    /// and each failure has its own exception. It derives the null flags itself, times and logs the
    /// call when tracing is on, and logs and rethrows any failure unchanged.
    /// </summary>
    internal object DoSessionCall(string method, params object[] parameters)
    {
      ThrowHelper.CheckNullOrEmpty("method", method);

      if (this.IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName, SR.GetString("ErrorObjectDisposed"));

      if (this.Connection == null)
        throw new InvalidOperationException(SR.GetString("ErrorConnectionNotInitialized"));

      if (!this.Connection.IsConnected)
        throw new InvalidOperationException(SR.GetString("ErrorConnectionNotConnected"));

      if (!this.Connection.IsAuthenticated)
        throw new InvalidOperationException(SR.GetString("ErrorConnectionNotAuthenticated"));

      string format = "DoSessionCall,Method=<{0}>,Arguments=<{1}>";

      bool[] nullList = null;
      // One flag per argument: for ("X", null, 5) the flags are false, true, false. With params
      // and no arguments, parameters is an empty array and so is the flag array; only an explicit
      // null array leaves the flags null.
      if (parameters != null)
      {
        nullList = new bool[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
          nullList[i] = parameters[i] == null;
      }

      Stopwatch stopwatch = null;
      if (FormsManager.TraceEnabled)
      {
        stopwatch = new Stopwatch();
        stopwatch.Start();
        // Arguments are turned into strings by Log.ConvertToStrings and joined with ", " for the
        // debug line before the call is made.
        Log.Message(Log.Level.Debug, true, FormsManager.TraceCategory, format, method, string.Join(", ", Log.ConvertToStrings(parameters)));
      }

      try
      {
        // For a local server under a Windows identity, WindowsIdentity.Impersonate(IntPtr.Zero)
        // reverts any thread impersonation for the duration of the call, so the call runs as the
        // process account. Disposing the context restores the caller's identity, even when the
        // call throws.
        if (this.IsLocal && this.IsWindows)
        {
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
            return RemoteSessionCall(SERVERTYPE, method, parameters, nullList);
        }
        else
          return this.RemoteSessionCall(SERVERTYPE, method, parameters, nullList);
      }
      catch (Exception ex)
      {
        // Newlines in the exception text are replaced by backslashes so each failure stays on one
        // log line.
        if (FormsManager.TraceEnabled)
          Log.Message(Log.Level.Error, false, FormsManager.TraceCategory, "DoSessionCall,Method=<{0}>,Exception=<{1}>", method, ex.ToString().Replace(Environment.NewLine, @"\"));

        throw;
      }
      finally
      {
        // The finally block logs the duration after success or failure. stopwatch is non-null only
        // when tracing is on, which is the same static flag tested here.
        if (FormsManager.TraceEnabled)
        {
          stopwatch.Stop();
          Log.Message(Log.Level.Error, false, FormsManager.TraceCategory, "DoSessionCall,Method=<{0}>,Duration=<{1}>", method, stopwatch.ElapsedMilliseconds);
        }
      }
    }

    /// <summary>
    /// Same gateway for callers that build their own null flags, used where null arguments are sent
    /// as empty strings. The flag array is meant to line up with parameters position by position.
    /// </summary>
    internal object DoSessionCall(string method, object[] parameters, bool[] nullList)
    {
      ThrowHelper.CheckNullOrEmpty("method", method);

      if (this.IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName, SR.GetString("ErrorObjectDisposed"));

      if (this.Connection == null)
        throw new InvalidOperationException(SR.GetString("ErrorConnectionNotInitialized"));

      if (!this.Connection.IsConnected)
        throw new InvalidOperationException(SR.GetString("ErrorConnectionNotConnected"));

      if (!this.Connection.IsAuthenticated)
        throw new InvalidOperationException(SR.GetString("ErrorConnectionNotAuthenticated"));

      string format = "DoSessionCall,Method=<{0}>,Arguments=<{1}>";

      Stopwatch stopwatch = null;
      if (FormsManager.TraceEnabled)
      {
        stopwatch = new Stopwatch();
        stopwatch.Start();
        Log.Message(Log.Level.Debug, true, FormsManager.TraceCategory, format, method, string.Join(", ", Log.ConvertToStrings(parameters)));
      }

      try
      {
        if (this.IsLocal && this.IsWindows)
        {
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
            return RemoteSessionCall(SERVERTYPE, method, parameters, nullList);
        }
        else
          return this.RemoteSessionCall(SERVERTYPE, method, parameters, nullList);
      }
      catch (Exception ex)
      {
        if (FormsManager.TraceEnabled)
          Log.Message(Log.Level.Error, false, FormsManager.TraceCategory, "DoSessionCall,Method=<{0}>,Exception=<{1}>", method, ex.ToString().Replace(Environment.NewLine, @"\"));

        throw;
      }
      finally
      {
        if (FormsManager.TraceEnabled)
        {
          stopwatch.Stop();
          Log.Message(Log.Level.Error, false, FormsManager.TraceCategory, "DoSessionCall,Method=<{0}>,Duration=<{1}>", method, stopwatch.ElapsedMilliseconds);
        }
      }
    }

    /// <summary>
    /// Reads the BootstrapToken property of an IClaimsIdentity before a connection is opened. It
    /// returns early when there is no current principal or the principal's type name does not
    /// contain IClaimsPrincipal. Matching is by type and interface name only, so no reference to
    /// the claims types is needed, and the value read is discarded.
    /// </summary>
    internal void EnsureClaimsToken35()
    {
      //Ensure that for .NET 3.5, Claims-based tokens are loaded/updated
      IPrincipal principal = System.Threading.Thread.CurrentPrincipal;
      if (principal == null)
        return;

      if (!principal.GetType().Name.Contains("IClaimsPrincipal"))
        return;

      IIdentity identity = principal.Identity;
      var IClaimsIdentityInterface = identity.GetType().GetInterface("IClaimsIdentity");
      if (IClaimsIdentityInterface != null && IClaimsIdentityInterface.GetProperty("BootstrapToken") != null)
        IClaimsIdentityInterface.GetProperty("BootstrapToken").GetValue(identity, null);
    }

    /// <summary>
    /// True when the thread principal carries a WindowsIdentity; otherwise true whenever
    /// WindowsIdentity.GetCurrent returns an identity, which is disposed straight after the test.
    /// </summary>
    internal bool IsWindows
    {
      get
      {
        if (System.Threading.Thread.CurrentPrincipal.Identity is WindowsIdentity)
          return true;

        using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
          return windowsIdentity != null;
      }
    }

    internal bool IsLocal
    {
      get
      {
        if (Connection == null)
          return true;

        string connectionHost = Connection.Host;
        // Recomputed on first use and whenever Connection.Host differs from the host last checked,
        // so reopening to another server is picked up.
        if (!_isLocal.HasValue || connectionHost != _isLocalCheckedHost)
        {
          // Reset to false before testing, so any path that does not match leaves a cached false
          // for this host.
          _isLocal = false;
          _isLocalCheckedHost = connectionHost;

          string host = Connection.Host;
          IServerContext serverContext = HostServerContext.Current;
          if (serverContext != null)
          {
            if (string.IsNullOrEmpty(host)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, serverContext.NLBServerName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "::1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, ".", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "(local)", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
              _isLocal = true;
          }
        }
        // Always has a value here, since the branch above assigns it whenever it was null.
        return _isLocal.Value;
      }
    }

    #region Serialization Helpers

    /// <summary>
    /// Every archive sent to the server starts with format version 3, written by AddVersion.
    /// </summary>
    internal static ArchiveX CreateAx()
    {
      ArchiveX ax = new ArchiveX();
      ax.AddVersion((sbyte)3);
      return ax;
    }

    /// <summary>
    /// Finalizes the archive, rewinds it, and copies exactly Size bytes out of its buffer, which
    /// can be larger than the content. For a Size of 120 the result is a new 120-byte array.
    /// </summary>
    internal static byte[] GetData(ArchiveX ax)
    {
      ax.Update();
      ax.Reset();

      byte[] data = new byte[ax.Size];
      System.Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Size);
      return data;
    }

    /// <summary>
    /// Serializes a Criteria into a standalone byte array for the Get*Ax list calls.
    /// </summary>
    private byte[] GetCriteriaData(Criteria criteria)
    {
      ArchiveX ax = FormsManager.CreateAx();
      criteria.Save(ax);
      return GetData(ax);
    }

    #endregion

    #region Platform Support

    /// <summary>
    /// Process-wide platform that, when set, overrides the Platform value of every instance.
    /// </summary>
    public static string CurrentPlatform { get; set; }

    /// <summary>
    /// Resolution order is CurrentPlatform, then the instance value, then ASP.NET, so the getter
    /// never returns null. The setter changes only the instance value, which has no visible effect
    /// while CurrentPlatform is set.
    /// </summary>
    public string Platform
    {
      get
      {
        if (CurrentPlatform != null)
          return CurrentPlatform;

        if (_platform != null)
          return _platform;

        return DEFAULT_PLATFORM;
      }
      set
      {
        _platform = value;
      }
    }

    #endregion

    /// <summary>
    /// Clears the server's control type cache first and only then the local one. If the server call
    /// throws, the local cache is left as it was.
    /// </summary>
    internal void ClearControlTypeCache()
    {
      this.DoSessionCall("ClearControlTypeCacheAx");
      SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();
    }

    #region Check

    /// <summary>
    ///    Checks in the specified contexts and overwrites all unsaved changes that were made.
    /// If the context specified is type Control or BusinessRule then it is considered valid if it was in the external package specified.
    /// </summary>
    /// <param name="contexts">The contexts to Check In</param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a forms context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void CheckInContexts(IEnumerable<Context> contexts)
    {
      // Reuses the caller's ContextCollection as it is, or copies any other sequence into a new
      // one, so a lazy sequence is enumerated once here.
      ThrowHelper.CheckNull<IEnumerable<Context>>("contexts", contexts);

      ContextCollection contextCol;
      if (contexts is ContextCollection)
        contextCol = (contexts as ContextCollection);
      else
      {
        contextCol = new ContextCollection();
        contextCol.AddRange(contexts);
      }

      ArchiveX ax = FormsManager.CreateAx();
      contextCol.Save(ax);

      // The caller's stack goes with the request when client stack capture is on. When it is off,
      // the second null flag is set and an empty string is sent.
      string stackTrace = GetStackTrace();

      bool[] nullList = new bool[]
      { 
        false,
        stackTrace == null
      };

      object[] parameters = new object[] 
      { 
        GetData(ax),
        stackTrace ?? string.Empty
      };

      // The flags and values line up as archive bytes first, stack trace second.
      this.DoSessionCall("CheckInContextsAx", parameters, nullList);
      // Raised only after the server call succeeds. Only Form and View contexts produce events, so
      // a check-in of style profiles alone raises none.
      this.OnUserVersionChanged(ChangeType.CheckIn, contextCol);
    }

    public void CheckInForm(Guid guid)
    {
      // Guid.Empty is rejected before any server call; the single id becomes a one-element Form
      // context collection.
      ThrowHelper.CheckEmpty("guid", guid);

      ContextCollection contexts = new ContextCollection();
      contexts.Add(new Context(ContextType.Form, guid));

      this.CheckInContexts(contexts);
    }

    public void CheckInForms(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      // Each id becomes a Form context; duplicates are passed through unchanged and no individual
      // id is checked for Guid.Empty.
      contexts.AddRange(ContextType.Form, guids);

      this.CheckInContexts(contexts);
    }

    public void CheckInView(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      ContextCollection contexts = new ContextCollection();
      contexts.Add(new Context(ContextType.View, guid));

      this.CheckInContexts(contexts);
    }

    public void CheckInViews(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      contexts.AddRange(ContextType.View, guids);

      this.CheckInContexts(contexts);
    }

    public void CheckInStyleProfile(Guid guid)
    {
      // Style profiles are checked in on the server like forms and views, but the change event
      // afterwards finds no Form or View context and raises nothing.
      ThrowHelper.CheckEmpty("guid", guid);

      ContextCollection contexts = new ContextCollection();
      contexts.Add(new Context(ContextType.StyleProfile, guid));

      this.CheckInContexts(contexts);
    }

    public void CheckInStyleProfiles(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      contexts.AddRange(ContextType.StyleProfile, guids);

      this.CheckInContexts(contexts);
    }

    /// <summary>
    ///    Checkout the given contexts and overwrites all unsaved changes that were made.
    /// If the context specified is type Control or BusinessRule then it is considered valid if it was in the external package specified.
    /// </summary>
    /// <param name="contexts">The contexts to CheckOut</param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a forms context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void CheckOutContexts(IEnumerable<Context> contexts)
    {
      // Mirrors CheckInContexts step for step, but sends CheckOutContextsAx and raises CheckOut
      // for the forms and views among the contexts.
      ThrowHelper.CheckNull<IEnumerable<Context>>("contexts", contexts);

      ContextCollection contextCol;
      if (contexts is ContextCollection)
        contextCol = (contexts as ContextCollection);
      else
      {
        contextCol = new ContextCollection();
        contextCol.AddRange(contexts);
      }

      ArchiveX ax = FormsManager.CreateAx();
      contextCol.Save(ax);

      string stackTrace = GetStackTrace();

      bool[] nullList = new bool[]
      { 
        false,
        stackTrace == null 
      };
      
      object[] parameters = new object[] 
      { 
        GetData(ax),
        stackTrace ?? string.Empty
      };

      this.DoSessionCall("CheckOutContextsAx", parameters, nullList);
      this.OnUserVersionChanged(ChangeType.CheckOut, contextCol);
    }

    public void CheckOutForm(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      ContextCollection contexts = new ContextCollection();
      contexts.Add(new Context(ContextType.Form, guid));

      this.CheckOutContexts(contexts);
    }

    public void CheckOutForms(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      contexts.AddRange(ContextType.Form, guids);

      this.CheckOutContexts(contexts);
    }

    public void CheckOutView(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      ContextCollection contexts = new ContextCollection();
      contexts.Add(new Context(ContextType.View, guid));

      this.CheckOutContexts(contexts);
    }

    public void CheckOutViews(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      contexts.AddRange(ContextType.View, guids);

      this.CheckOutContexts(contexts);
    }

    public void CheckOutStyleProfile(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      ContextCollection contexts = new ContextCollection();
      contexts.Add(new Context(ContextType.StyleProfile, guid));

      this.CheckOutContexts(contexts);
    }

    public void CheckOutStyleProfiles(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      contexts.AddRange(ContextType.StyleProfile, guids);

      this.CheckOutContexts(contexts);
    }

    #endregion

    #region Deploy

    /// <summary>
    /// Deploys one or more forms, views or both, located in the <paramref name="definition"/>.
    /// </summary>
    /// <param name="definition">An XML definition of a form, view or both.</param>
    public void Deploy(string definition)
    {
      // All public Deploy overloads lead to the internal four-argument form with reference
      // validation on; the defaults are no category and no check-in.
      this.Deploy(definition, false);
    }

    public void Deploy(string definition, bool checkIn)
    {
      this.Deploy(definition, null, checkIn);
    }

    public void Deploy(string definition, string category)
    {
      this.Deploy(definition, category, false);
    }

    public void Deploy(string definition, string category, bool checkIn)
    {
      this.Deploy(definition, category, checkIn, false);
    }

    /// <summary>
    /// Sends an XML definition with an optional category, the check-in switch, the caller stack and
    /// the reference-validation switch. The server answers with an archive of the deployed
    /// contexts, and that list drives the Deploy change event. The event therefore names the forms
    /// and views the server reported; nothing is parsed locally.
    /// </summary>
    internal void Deploy(string definition, string category, bool checkIn, bool skipReferenceValidation)
    {
      // Null and empty definitions are rejected here, so the first null flag below is false
      // whenever the call is reached.
      ThrowHelper.CheckNull<string>("definition", definition);
      ThrowHelper.CheckEmpty("definition", definition);

      string stackTrace = GetStackTrace();

      // Flags and values line up by position: definition, category, checkIn, stackTrace,
      // skipReferenceValidation. A null category is sent as an empty string with its flag true.
      bool[] nullList = new bool[]
      { 
        definition == null,
        category == null,
        false,
        stackTrace == null,
        false,
      };

      object[] parameters = new object[]
      { 
        definition ?? string.Empty,
        category ?? string.Empty,
        checkIn,
        stackTrace ?? string.Empty,
        skipReferenceValidation,
      };

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall("DeployContexts", parameters, nullList));
      ContextCollection contexts = new ContextCollection();
      contexts.Load(ax);
      // An empty returned collection raises no event at all, since OnUserVersionChanged finds no
      // forms or views.
      this.OnUserVersionChanged(ChangeType.Deploy, contexts);
    }

    /// <summary>
    /// Deploys a form.
    /// </summary>
    /// <param name="definition">The form definition</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Forms.
    /// </remarks>
    public void DeployForms(string definition)
    {
      // DeployForms and DeployViews only rename Deploy; nothing in them limits the definition to
      // forms or views.
      DeployForms(definition, false);
    }

    /// <summary>
    /// Deploys a form.
    /// </summary>
    /// <param name="definition">The form definition</param>
    /// <param name="checkIn">Specifies if the form should be checked in or not</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Forms.
    /// </remarks>
    public void DeployForms(string definition, bool checkIn)
    {
      this.DeployForms(definition, null, checkIn);
    }

    /// <summary>
    /// Deploys a form.
    /// </summary>
    /// <param name="definition">The form definition</param>
    /// <param name="category">The category to apply to the form. (The user will see these in the Application Manager\Categories node)</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Forms.
    /// </remarks>
    public void DeployForms(string definition, string category)
    {
      this.Deploy(definition, category, false);
    }

    /// <summary>
    /// Deploys a form.
    /// </summary>
    /// <param name="definition">The form definition</param>
    /// <param name="category">The category to apply to the form. (The user will see these in the Application Manager\Categories node)</param>
    /// <param name="checkIn">Specifies if the form should be checked in or not</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Forms.
    /// </remarks>
    public void DeployForms(string definition, string category, bool checkIn)
    {
      this.Deploy(definition, category, checkIn);
    }

    /// <summary>
    ///   Deploys views.
    /// </summary>
    /// <param name="definition">The view definition</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Views.
    /// </remarks>
    public void DeployViews(string definition)
    {
      this.DeployViews(definition, false);
    }

    /// <summary>
    ///   Deploys views.
    /// </summary>
    /// <param name="definition">The view definition</param>
    /// <param name="checkIn">Specifies if the view should be checked in or not</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Views.
    /// </remarks>
    public void DeployViews(string definition, bool checkIn)
    {
      this.DeployViews(definition, null, checkIn);
    }

    /// <summary>
    ///   Deploys views.
    /// </summary>
    /// <param name="definition">The view definition</param>
    /// <param name="category">The category to apply to the form. (The user will see these in the Application Manager\Categories node)</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Views.
    /// </remarks>
    public void DeployViews(string definition, string category)
    {
      this.Deploy(definition, category, false);
    }

    /// <summary>
    ///   Deploys views.
    /// </summary>
    /// <param name="definition">The view definition</param>
    /// <param name="category">The category to apply to the form. (The user will see these in the Application Manager\Categories node)</param>
    /// <param name="checkIn">Specifies if the view should be checked in or not</param>
    /// <remarks>
    /// Wrapper for "Deploy". Explicit for Views.
    /// </remarks>
    public void DeployViews(string definition, string category, bool checkIn)
    {
      this.Deploy(definition, category, checkIn);
    }

    #endregion

    #region Definitions

    public string GetFormDefinition(Guid guid)
    {
      // -1 is the version used whenever the caller gives none; the named overloads pass true for
      // applyGlobalRules.
      return this.GetFormDefinition(guid, -1);
    }

    internal string GetFormDefinition(Guid guid, int version)
    {
      return this.GetFormDefinition(guid, version, true);
    }

    /// <summary>
    /// Cache-aside read. The local cache is asked first with this manager, the id, the version and
    /// the global-rules switch. On a miss the server is called with the current UI culture name
    /// first. An empty Guid returns null without touching cache or server.
    /// </summary>
    internal string GetFormDefinition(Guid guid, int version, bool applyGlobalRules)
    {
      if (guid.Equals(Guid.Empty))
        return null;

      string content = SourceCode.Forms.Management.Caching.Cache.GetFormDefinition(this, guid, version, applyGlobalRules);
      if (content == null)
      {
        content = ((string)DoSessionCall(
          "GetFormDefinition",
          new object[] { 
            System.Globalization.CultureInfo.CurrentUICulture.Name, 
            guid, 
            version, 
            applyGlobalRules
          }));

        // Only non-null answers are stored, so an id the server does not know is asked for again
        // on every call.
        if (content != null)
          SourceCode.Forms.Management.Caching.Cache.SetFormDefinition(this, guid, version, applyGlobalRules, content);
      }

      return content;
    }

    public string GetFormDefinition(string name)
    {
      return this.GetFormDefinition(name, -1);
    }

    internal string GetFormDefinition(string name, int version)
    {
      return this.GetFormDefinition(name, version, true);
    }

    /// <summary>
    /// Same cache-aside flow keyed by name. Null or empty names return null instead of throwing,
    /// unlike most other name checks in this class.
    /// </summary>
    internal string GetFormDefinition(string name, int version, bool applyGlobalRules)
    {
      if (String.IsNullOrEmpty(name))
        return null;

      string content = SourceCode.Forms.Management.Caching.Cache.GetFormDefinition(this, name, version, applyGlobalRules);
      if (content == null)
      {
        content = ((string)DoSessionCall(
          "GetFormDefinition",
          new object[] 
          { 
            System.Globalization.CultureInfo.CurrentUICulture.Name, 
            name, version, applyGlobalRules
          }));

        if (content != null)
          SourceCode.Forms.Management.Caching.Cache.SetFormDefinition(this, name, version, applyGlobalRules, content);
      }

      return content;
    }

    public string GetStyleProfileDefinition(Guid guid)
    {
      return this.GetStyleProfileDefinition(guid, -1);
    }

    /// <summary>
    /// Style profile definitions follow the same cache-aside path but have no global-rules switch,
    /// so one cache entry exists per id and version.
    /// </summary>
    internal string GetStyleProfileDefinition(Guid guid, int version)
    {
      if (guid.Equals(Guid.Empty))
        return null;

      string content = SourceCode.Forms.Management.Caching.Cache.GetStyleProfileDefinition(this, guid, version);
      if (content == null)
      {
        content = ((string)this.DoSessionCall(
          "GetStyleProfileDefinition",
          new object[] 
          { 
            System.Globalization.CultureInfo.CurrentUICulture.Name, 
            guid, 
            version
          }));

        if (content != null)
          SourceCode.Forms.Management.Caching.Cache.SetStyleProfileDefinition(this, guid, version, content);
      }

      return content;
    }

    public string GetStyleProfileDefinition(string name)
    {
      return this.GetStyleProfileDefinition(name, -1);
    }

    internal string GetStyleProfileDefinition(string name, int version)
    {
      if (String.IsNullOrEmpty(name))
        return null;

      string content = SourceCode.Forms.Management.Caching.Cache.GetStyleProfileDefinition(this, name, version);
      if (content == null)
      {
        content = ((string)this.DoSessionCall(
          "GetStyleProfileDefinition",
          new object[] 
          { 
            System.Globalization.CultureInfo.CurrentUICulture.Name, 
            name, 
            version
          }));

        if (content != null)
          SourceCode.Forms.Management.Caching.Cache.SetStyleProfileDefinition(this, name, version, content);
      }

      return content;
    }

    /// <summary>
    /// Not cached and not checked for Guid.Empty; the fixed -1 fills the server's version slot.
    /// </summary>
    public string GetStateDefinition(Guid guid)
    {
      return ((string)this.DoSessionCall(
        "GetStateDefinition",
        new object[] 
        { 
          System.Globalization.CultureInfo.CurrentUICulture.Name, 
          guid, 
          -1 //version not used for states
        }));
    }

    public string GetViewDefinition(Guid guid)
    {
      return this.GetViewDefinition(guid, -1);
    }

    internal string GetViewDefinition(Guid guid, int version)
    {
      return this.GetViewDefinition(guid, version, true);
    }

    /// <summary>
    /// View definitions use the same cache-aside path as forms, with a separate cache entry for
    /// each version and applyGlobalRules value.
    /// </summary>
    internal string GetViewDefinition(Guid guid, int version, bool applyGlobalRules)
    {
      if (guid.Equals(Guid.Empty))
        return null;

      string content = SourceCode.Forms.Management.Caching.Cache.GetViewDefinition(this, guid, version, applyGlobalRules);
      if (content == null)
      {
        content = ((string)this.DoSessionCall(
          "GetViewDefinition",
          new object[] 
          { 
            System.Globalization.CultureInfo.CurrentUICulture.Name, 
            guid, version, applyGlobalRules
          }));

        if (content != null)
          SourceCode.Forms.Management.Caching.Cache.SetViewDefinition(this, guid, version, applyGlobalRules, content);
      }

      return content;
    }

    public string GetViewDefinition(string name)
    {
      return GetViewDefinition(name, -1);
    }

    internal string GetViewDefinition(string name, int version)
    {
      return this.GetViewDefinition(name, version, true);
    }

    /// <summary>
    /// Name-keyed view lookup; like the form variant, it returns null for a null or empty name
    /// without a server call.
    /// </summary>
    internal string GetViewDefinition(string name, int version, bool applyGlobalRules)
    {
      if (String.IsNullOrEmpty(name))
        return null;

      string content = SourceCode.Forms.Management.Caching.Cache.GetViewDefinition(this, name, version, applyGlobalRules);
      if (content == null)
      {
        content = ((string)this.DoSessionCall(
          "GetViewDefinition",
          new object[] 
          { 
            System.Globalization.CultureInfo.CurrentUICulture.Name, 
            name, 
            version, 
            applyGlobalRules
          }));

        if (content != null)
          SourceCode.Forms.Management.Caching.Cache.SetViewDefinition(this, name, version, applyGlobalRules, content);
      }

      return content;
    }

    #endregion

    #region UndoCheckout

    /// <summary>
    ///    Undo the form checkout and does not save any changes.
    /// </summary>
    /// <param name="guid"></param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a forms context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void UndoFormCheckOut(Guid guid)
    {
      // Rejects Guid.Empty for a single id; the batch overload below does not check ids one by
      // one.
      ThrowHelper.CheckEmpty("guid", guid);
      UndoFormsCheckOut(new Guid[] { guid });
    }

    /// <summary>
    ///    Undo the forms checkout and does not save any changes.
    /// </summary>
    /// <param name="guids">An array of Guids containg the forms to Undo the checkout</param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a forms context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void UndoFormsCheckOut(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      // The sequence is materialized once. An empty one returns before any server call or event.
      Guid[] guidsArray = guids.ToArray();
      if (guidsArray.Length == 0)
        return;

      string stackTrace = GetStackTrace();

      bool[] nullList = new bool[]
      { 
        false,
        stackTrace == null 
      };

      // Sends the id array itself rather than an archive, plus the caller stack.
      object[] parameters = new object[] 
      { 
        guidsArray,
        stackTrace ?? string.Empty
      };

      this.DoSessionCall("UndoFormsCheckOut", parameters, nullList);
      // The event carries the caller's original sequence rather than the array, so subscribers
      // enumerate it again.
      this.OnUserVersionChanged(ChangeType.UndoCheckOut, ObjectType.Form, guids);
    }

    /// <summary>
    ///    Undo the View checkout and does not save any changes.
    /// </summary>
    /// <param name="guid"></param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a forms context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void UndoViewCheckOut(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);
      UndoViewsCheckOut(new Guid[] { guid });
    }

    /// <summary>
    ///    Undo the form checkout and does not save any changes.
    /// </summary>
    /// <param name="guids">An array of Guids containg the forms to Undo the checkout</param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a form context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void UndoViewsCheckOut(IEnumerable<Guid> guids)
    {
      // Same steps as the form variant, sent to UndoViewsCheckOut and reported as a View change.
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      Guid[] guidsArray = guids.ToArray();
      if (guidsArray.Length == 0)
        return;

      string stackTrace = GetStackTrace();

      bool[] nullList = new bool[]
      { 
        false,
        stackTrace == null 
      };

      object[] parameters = new object[] 
      { 
        guidsArray, 
        stackTrace ?? string.Empty
      };

      this.DoSessionCall("UndoViewsCheckOut", parameters, nullList);
      this.OnUserVersionChanged(ChangeType.UndoCheckOut, ObjectType.View, guids);
    }

    /// <summary>
    ///    Undo the StyleProfile checkout and does not save any changes.
    /// </summary>
    /// <param name="guid"></param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a forms context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void UndoStyleProfileCheckOut(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);
      this.UndoStyleProfilesCheckOut(new Guid[] { guid });
    }

    /// <summary>
    ///    Undo the StyleProfile checkout and does not save any changes.
    /// </summary>
    /// <param name="guids">An array of Guids containg the forms to Undo the checkout</param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown when a StyleProfile context is of type Control or BusinessRule and the external package</exception>
    /// was not specified
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when the any of the specified contexts' version numbers is invalid</exception>
    /// <exception cref="System.Exception">Thrown when specified context could not be found (fatal error)
    ///    or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    public void UndoStyleProfilesCheckOut(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      Guid[] guidsArray = guids.ToArray();
      if (guidsArray.Length == 0)
        return;

      string stackTrace = GetStackTrace();

      bool[] nullList = new bool[]
      { 
        false,
        stackTrace == null 
      };

      object[] parameters = new object[] 
      { 
        guidsArray,
        stackTrace ?? string.Empty
      };

      this.DoSessionCall("UndoStyleProfilesCheckOut", parameters, nullList);
      // Raised with ObjectType.StyleProfile, which has no cache branch in
      // OnUserVersionChanged(args), so only subscribers see it.
      this.OnUserVersionChanged(ChangeType.UndoCheckOut, ObjectType.StyleProfile, guids);
    }

    #endregion

    #region GetUniqueName

    public string GetUniqueFormName(string requestedName)
    {
      return this.GetUniqueName(ContextType.Form, requestedName);
    }

    public string GetUniqueViewName(string requestedName)
    {
      return this.GetUniqueName(ContextType.View, requestedName);
    }

    public string GetUniqueStyleProfileName(string requestedName)
    {
      return this.GetUniqueName(ContextType.StyleProfile, requestedName);
    }

    /// <summary>
    /// Returns whatever name string the server produces for the context type and requested name.
    /// The current UI culture name goes first, as in the other lookups, and a null or empty request
    /// is rejected locally.
    /// </summary>
    internal string GetUniqueName(ContextType contextType, string requestedName)
    {
      ThrowHelper.CheckNullOrEmpty("requestedName", requestedName);

      return ((string)this.DoSessionCall(
        "GetUniqueName",
        new object[] 
        { 
          System.Globalization.CultureInfo.CurrentUICulture.Name, 
          contextType, 
          requestedName
        }));
    }

    #endregion

    #region Validation

    /// <summary>
    ///   Checks to see if the given checked in context(s) being tested have no compile-link reference and that the content is XML valid and formly valid.
    /// The checked in contexts are from the external package
    /// </summary>
    /// <param name="contexts">A collection of contexts being tested</param>
    /// <exception cref="System.ArgumentNullException">Thrown when one of the arguments is null</exception>
    /// <exception cref="System.ArgumentException">Thrown: when contexts is an empty collection</exception>
    /// <exception cref="System.Exception">Thrown: when the item being compared against could not be found (this is a fatal error)
    ///   or when an error has occurred while retriving external control's container (control was never uploaded)</exception>
    internal void ValidateCheckedInContexts(IEnumerable<Context> contexts)
    {
      // Uses a ContextCollection when given one and copies other sequences. Validation failures
      // come back as exceptions from the server call; on success nothing is returned and no event
      // is raised.
      ThrowHelper.CheckNull<IEnumerable<Context>>("contexts", contexts);

      ContextCollection contextCol = contexts as ContextCollection;

      if (contextCol == null)
      {
        contextCol = new ContextCollection();
        foreach (Context context in contexts)
          contextCol.Add(context);
      }

      ArchiveX ax = CreateAx();
      contextCol.Save(ax);

      this.DoSessionCall("ValidateCheckedInContextsAx", new object[] { GetData(ax) });
    }

    #endregion

    #region HasControlDeploymentRights

    /// <remarks>
    /// Not exposed directly to implementors
    /// </remarks>
    internal bool HasControlDeploymentRights()
    {
      // Asks the server about deployment rights for the session user and unboxes the answer to
      // bool.
      return (bool)this.DoSessionCall("HasControlDeploymentRights");
    }

    #endregion

    #region CheckExists

    #region Form

    /// <summary>
    /// Existence checks reject empty ids or names locally. The id and name variants share one
    /// server method and differ only in argument type.
    /// </summary>
    public bool CheckFormExists(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      return (bool)this.DoSessionCall(
        "CheckFormExists",
        new object[] { guid });
    }

    public bool CheckFormExists(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      return (bool)this.DoSessionCall(
        "CheckFormExists",
        new object[] { name });
    }

    public bool CheckFormDisplayNameExists(string displayName, IEnumerable<Guid> guids = null)
    {
      return this.CheckDisplayNameExists(displayName, ContextType.Form, guids);
    }

    #endregion
    #region View

    public bool CheckViewExists(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      return (bool)this.DoSessionCall(
        "CheckViewExists",
        new object[] { guid });
    }

    public bool CheckViewExists(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      return (bool)this.DoSessionCall(
        "CheckViewExists",
        new object[] { name });
    }

    public bool CheckViewDisplayNameExists(string displayName, IEnumerable<Guid> guids = null)
    {
      return this.CheckDisplayNameExists(displayName, ContextType.View, guids);
    }

    #endregion

    /// <summary>
    /// The display name must be non-empty. A null guid list is sent as an empty array with its
    /// fourth null flag set, while an empty list is sent with that flag clear.
    /// </summary>
    internal bool CheckDisplayNameExists(string displayName, ContextType contextType, IEnumerable<Guid> guids = null)
    {
      ThrowHelper.CheckNullOrEmpty("displayName", displayName);
      object[] parameters = new object[]
      {
        System.Globalization.CultureInfo.CurrentUICulture.Name,
        contextType,
        displayName,
        guids ?? new Guid[0]
      };
      bool[] nullList = new bool[]
      {
        false,
        false,
        false,
        guids == null
      };

      return (bool)this.DoSessionCall(
        "CheckDisplayNameExists",
        parameters,
        nullList);
    }

    #region StyleProfile

    public bool CheckStyleProfileExists(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      return (bool)this.DoSessionCall(
        "CheckStyleProfileExists",
        new object[] { guid });
    }

    public bool CheckStyleProfileExists(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      return (bool)this.DoSessionCall(
        "CheckStyleProfileExists",
        new object[] { name });
    }

    public bool CheckStyleProfileDisplayNameExists(string displayName, IEnumerable<Guid> guids = null)
    {
      return this.CheckDisplayNameExists(displayName, ContextType.StyleProfile, guids);
    }

    #endregion

    #endregion

    #region GetViewIdsForForm

    /// <summary>
    /// No argument check; the server result is cast directly to List&lt;Guid&gt;.
    /// </summary>
    public List<Guid> GetViewIdsForForm(Guid formId)
    {
      object[] parameters = new object[] {
        System.Globalization.CultureInfo.CurrentUICulture.Name,
        formId
      };

      return (List<Guid>)this.DoSessionCall("GetViewIDsForForm", parameters);
    }

    #endregion

    #region Control

    public ControlTypeInfo CreateControlType(ControlTypeInfo controlType)
    {
      // Creates a control type with an empty file collection.
      return this.CreateControlType(controlType, new FileInfoCollection());
    }

    /// <summary>
    /// Writes the control type and then the files into one archive, and reads the server's answer
    /// back into the same two objects in the same order. The caller's instances therefore come back
    /// updated and the same control type is returned. The local control type cache is cleared
    /// before the Create event, which clears it again unless a known cache handler is subscribed.
    /// </summary>
    public ControlTypeInfo CreateControlType(ControlTypeInfo controlType, FileInfoCollection files)
    {
      ThrowHelper.CheckNull<ControlTypeInfo>("controlType", controlType);
      ThrowHelper.CheckNullOrEmpty("controlType.Name", controlType.Name);
      ThrowHelper.CheckNull<FileInfoCollection>("files", files);

      ArchiveX ax = CreateAx();
      controlType.Save(ax);
      files.Save(ax);

      ArchiveX data = new ArchiveX((byte[])this.DoSessionCall(
        "CreateControlTypeAx",
        new object[] 
        { 
          System.Globalization.CultureInfo.CurrentUICulture.Name, 
          GetData(ax)
        }));

      controlType.Load(data);
      files.Load(data);

      SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();

      this.OnUserVersionChanged(ChangeType.Create, ObjectType.ControlType, controlType.Name);
      return controlType;
    }

    #endregion

    #region Function

    /// <summary>
    /// Creates a new Function and stores it in the target. Only the provided name is ensured unique.
    /// </summary>
    /// <param name="function">The new function with, at least, the Name, Platform, FullName, Icon and Group properties defined.</param>
    /// <returns>A Function Object.</returns>
    public Function CreateFunction(Function function)
    {
      // All five fields named in the summary must be non-empty before anything is serialized.
      ThrowHelper.CheckNull<Function>("function", function);
      ThrowHelper.CheckNullOrEmpty("function.Name", function.Name);
      ThrowHelper.CheckNullOrEmpty("function.Platform", function.Platform);
      ThrowHelper.CheckNullOrEmpty("function.FullName", function.FullName);
      ThrowHelper.CheckNullOrEmpty("function.Icon", function.Icon);
      ThrowHelper.CheckNullOrEmpty("function.Group", function.Group);

      ArchiveX ax = CreateAx();
      function.Save(ax);

      ArchiveX data = new ArchiveX((byte[])this.DoSessionCall(
        "CreateFunctionAx",
        new object[] { GetData(ax) }));

      // The server's archive overwrites the caller's object, which is then returned as the result.
      function.Load(data);

      this.OnUserVersionChanged(ChangeType.Create, ObjectType.Function, function.Name);
      return function;
    }

    /// <summary>
    /// Creates a new Font and stores it in the target.
    /// </summary>
    /// <param name="font">The new font with, atleast, the Name, Pattern, Styles, Width, CanvasWidth, CanvasHeight and Family</param>
    /// <returns>A Font Object.</returns>
    [Obsolete("Use FormsManager.SetFont instead")]
    public Font CreateFont(Font font)
    {
      // Forwards to SetFont, so the event raised is the Create change from there.
      return SetFont(font);
    }

    /// <summary>
    /// Creates a new Formatting Pattern and stores it in the target.
    /// </summary>
    /// <param name="formattingPattern">A FormattingPattern Object.</param>
    /// <returns>A FormattingPattern Object.</returns>
    /// <remarks>
    /// Wrapper for "SaveFormattingPattern". Explicit for Create
    /// </remarks>
    public FormattingPattern CreateFormattingPattern(FormattingPattern formattingPattern)
    {
      // Returns the same object it was given; SaveFormattingPattern does not reload it from the
      // server.
      this.SaveFormattingPattern(formattingPattern);
      return formattingPattern;
    }

    #endregion

    #region Delete

    /// <summary>
    /// Same archive-plus-stack request as check-in, sent to DeleteContextsAx. Contexts built from
    /// names carry Guid.Empty, and that is the id the Delete event then lists for them.
    /// </summary>
    public void DeleteContexts(IEnumerable<Context> contexts)
    {
      ThrowHelper.CheckNull<IEnumerable<Context>>("contexts", contexts);

      ContextCollection contextCol;
      if (contexts is ContextCollection)
        contextCol = (ContextCollection)contexts;
      else
      {
        contextCol = new ContextCollection();
        foreach (Context context in contexts)
          contextCol.Add(context);
      }

      ArchiveX ax = CreateAx();
      contextCol.Save(ax);

      string stackTrace = GetStackTrace();

      bool[] nullList = new bool[]
      { 
        false,
        stackTrace == null
      };

      object[] parameters = new object[] 
      { 
        GetData(ax),
        stackTrace ?? string.Empty
      };

      this.DoSessionCall("DeleteContextsAx", parameters, nullList);
      this.OnUserVersionChanged(ChangeType.Delete, contextCol);
    }

    #region Control

    /// <summary>
    /// Deletes the Control with the specified name from the target.
    /// </summary>
    /// <param name="name">The name of the Control to remove from the target</param>
    public void DeleteControlType(string name)
    {
      this.DeleteControlType(name, null);
    }

    /// <summary>
    /// Deletes the Control with the specified name from the target. The replaceWith parameter defines
    /// an alternate Control that will be used to replace the Deleted Control directly.
    /// </summary>
    /// <param name="name">The name of the Control to delete.</param>
    /// <param name="replaceWith">The name of the Control to use as a replacement for the Deleted Control.</param>
    public void DeleteControlType(string name, string replaceWith)
    {
      // The replacement name and the platform go with the request. A null replaceWith is sent as
      // an empty string with its flag set. Platform is never null, so its flag is false.
      ThrowHelper.CheckNullOrEmpty("name", name);

      this.DoSessionCall(
        "DeleteControlType",
        new object[] 
        { 
          name, 
          replaceWith ?? string.Empty, 
          this.Platform ?? string.Empty
        },
      new bool[] 
      { 
        false, 
        replaceWith == null, 
        this.Platform == null
      });

      // The local control type cache is cleared after the server call succeeds and before the
      // event.
      SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();
      this.OnUserVersionChanged(ChangeType.Delete, ObjectType.ControlType, name);
    }

    #endregion

    /// <summary>
    /// Deletes the Function with the specified name from the target.
    /// </summary>
    /// <param name="name">The name of the Function to remove from the target</param>
    public void DeleteFunction(string name)
    {
      // Raises a Function delete event, for which OnUserVersionChanged(args) has no cache branch.
      ThrowHelper.CheckNullOrEmpty("name", name);
      this.DoSessionCall("DeleteFunction", new object[] { name });
      this.OnUserVersionChanged(ChangeType.Delete, ObjectType.Function, name);
    }

    #region Form/View

    /// <summary>
    ///    Deletes the form from the database and renames the table.
    /// </summary>
    /// <param name="guid"></param>
    public void DeleteForm(Guid guid)
    {
      // Single id and single name deletes wrap the value in an array and go through DeleteForms
      // and then DeleteContexts.
      ThrowHelper.CheckEmpty("guid", guid);

      this.DeleteForms(new Guid[] { guid });
    }

    public void DeleteForm(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      this.DeleteForms(new string[] { name });
    }

    /// <summary>
    ///    Deletes the forms.
    /// </summary>
    /// <param name="guids"></param>
    public void DeleteForms(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      foreach (Guid guid in guids)
        contexts.Add(new Context(ContextType.Form, guid));

      this.DeleteContexts(contexts);
    }

    /// <summary>
    /// Each name becomes a Form context with Guid.Empty plus the name; an empty sequence still
    /// makes a server call with an empty collection.
    /// </summary>
    public void DeleteForms(IEnumerable<string> names)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("names", names);

      ContextCollection contexts = new ContextCollection();
      foreach (string name in names)
        contexts.Add(new Context(ContextType.Form, Guid.Empty, name));

      this.DeleteContexts(contexts);
    }

    /// <summary>
    /// Deletes a state directly rather than through contexts, with false as the second server
    /// argument. The State event triggers the same user-version cache expiry as forms and views.
    /// </summary>
    public void DeleteState(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      this.DoSessionCall("DeleteState", new object[] { guid, false });
      this.OnUserVersionChanged(ChangeType.Delete, ObjectType.State, guid);
    }

    #endregion

    #region ValidationPattern

    /// <summary>
    /// Removes the named validation pattern and raises a ValidationPattern delete event, which only
    /// subscribers act on.
    /// </summary>
    public void DeleteValidationPattern(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      this.DoSessionCall("DeleteValidationPattern", new object[] { name });
      this.OnUserVersionChanged(ChangeType.Delete, ObjectType.ValidationPattern, name);
    }

    #endregion

    #region View

    /// <summary>
    ///   Deletes the view from the database and renames the table.
    /// </summary>
    /// <param name="guid"></param>
    public void DeleteView(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      this.DeleteViews(new Guid[] { guid });
    }

    public void DeleteView(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      this.DeleteViews(new string[] { name });
    }

    /// <summary>
    ///   Deletes the views.
    /// </summary>
    /// <param name="guids"></param>
    public void DeleteViews(IEnumerable<Guid> guids)
    {
      // View deletes mirror form deletes, building View contexts for DeleteContexts.
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      foreach (Guid guid in guids)
        contexts.Add(new Context(ContextType.View, guid));

      this.DeleteContexts(contexts);
    }

    public void DeleteViews(IEnumerable<string> names)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("names", names);

      ContextCollection contexts = new ContextCollection();
      foreach (string name in names)
        contexts.Add(new Context(ContextType.View, Guid.Empty, name));

      this.DeleteContexts(contexts);
    }

    #endregion

    #region StyleProfile

    /// <summary>
    ///    Deletes the StyleProfiles.
    /// </summary>
    /// <param name="guids"></param>
    public void DeleteStyleProfiles(IEnumerable<Guid> guids)
    {
      // Style profile contexts are deleted on the server, but the Delete event finds no Form or
      // View context and raises nothing.
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ContextCollection contexts = new ContextCollection();
      foreach (Guid guid in guids)
        contexts.Add(new Context(ContextType.StyleProfile, guid));

      this.DeleteContexts(contexts);
    }

    #endregion

    #region Font

    /// <summary>
    /// Deletes the Font with the specified name from the target.
    /// </summary>
    /// <param name="name">The name of the Font to remove from the target</param>
    public void DeleteFont(string name)
    {
      // Font deletes send only the name and raise a Font event with no cache handling here.
      ThrowHelper.CheckNullOrEmpty("name", name);

      this.DoSessionCall("DeleteFont", new object[] { name });
      this.OnUserVersionChanged(ChangeType.Delete, ObjectType.Font, name);
    }

    #endregion

    #region FormattingPattern

    /// <summary>
    /// Deletes the FormattingPattern with the specified name from the target.
    /// </summary>
    /// <param name="name">The name of the formattingPattern to remove from the target</param>
    public void DeleteFormattingPattern(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      this.DoSessionCall("DeleteFormattingPattern", new object[] { name });
      this.OnUserVersionChanged(ChangeType.Delete, ObjectType.FormattingPattern, name);
    }

    #endregion

    #region File

    /// <summary>
    /// Deletes the File object with the specified hash from the target.
    /// </summary>
    /// <param name="hash">The hash of the File to remove from the target</param>
    public void DeleteFile(string hash)
    {
      // Deleting a file raises no change event.
      ThrowHelper.CheckNullOrEmpty("Hash", hash);

      this.DoSessionCall("DeleteFile", new object[] { hash });
    }
    #endregion


    #endregion

    #region Get/Load

    #region Control

    /// <summary>
    /// Cache-aside by the current Platform value: a miss loads from the server and stores the
    /// result under that platform.
    /// </summary>
    public ControlTypeExplorer GetControlTypes()
    {
      ControlTypeExplorer controlTypes = SourceCode.Forms.Management.Caching.Cache.GetControlTypes(this.Platform);
      if (controlTypes == null)
      {
        controlTypes = this.GetControlTypesInternal();
        SourceCode.Forms.Management.Caching.Cache.SetControlTypes(this.Platform, controlTypes);
      }

      return controlTypes;
    }

    /// <summary>
    /// Gets the control types of the given platform (such as "ALL") instead of this manager's own.
    /// </summary>
    public ControlTypeExplorer GetControlTypes(string platform)
    {
      // Sets this manager's Platform before reading, so the new platform stays in effect for later
      // calls on this instance, DeleteControlType included. While CurrentPlatform is set, the
      // argument does not change which platform is used.
      this.Platform = platform;
      return this.GetControlTypes();
    }

    /// <summary>
    /// Always calls the server, bypassing the cache. Because Platform is never null, the second
    /// null flag is false.
    /// </summary>
    internal ControlTypeExplorer GetControlTypesInternal()
    {
      object ret = this.DoSessionCall(
        "GetControlTypesAx",
        new object[] 
        { 
          System.Globalization.CultureInfo.CurrentUICulture.Name, 
          this.Platform ?? string.Empty
        },
      new bool[] 
      { 
        false, 
        this.Platform == null 
      });

      ControlTypeExplorer controlTypes = new ControlTypeExplorer((IFormsManager)this);
      ArchiveX ax = new ArchiveX((byte[])ret);
      controlTypes.Load(ax);
      return controlTypes;
    }

    #endregion

    #region FormattingPattern

    public FormattingPatternExplorer GetFormattingPatterns(string culture = null)
    {
      // A null culture is sent as an empty string with its flag set; the current UI culture is not
      // used here.
      object ret = this.DoSessionCall("GetFormattingPatternsAx", new object[] { culture ?? string.Empty }, new bool[] { culture == null });

      ArchiveX ax = new ArchiveX((byte[])ret);
      FormattingPatternExplorer patterns = new FormattingPatternExplorer(this);
      patterns.Load(ax);
      return patterns;
    }

    #endregion

    #region Function

    /// <summary>
    /// The function list is fetched for the current UI culture and loaded into a new explorer.
    /// </summary>
    public FunctionExplorer GetFunctions()
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetFunctionsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name }));

      FunctionExplorer functions = new FunctionExplorer(this);
      functions.Load(ax);

      return functions;
    }

    #endregion

    #region FormInfo

    /// <summary>
    /// A null server answer means the form was not found and gives null rather than an exception.
    /// </summary>
    public FormInfo GetForm(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      byte[] data = (byte[])this.DoSessionCall(
        "GetFormAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, guid });

      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        FormInfo form = new FormInfo(this);
        form.Load(ax);
        return form;
      }

      return null;
    }

    public FormInfo GetForm(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      byte[] data = (byte[])this.DoSessionCall(
        "GetFormAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, name });

      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        FormInfo form = new FormInfo(this);
        form.Load(ax);
        return form;
      }

      return null;
    }

    /// <summary>
    /// The response starts with an Int32 total count. It is written into the caller's criteria
    /// before the forms are read from the rest of the archive, so the call changes the criteria
    /// object.
    /// </summary>
    public FormExplorer GetForms(Criteria criteria)
    {
      ThrowHelper.CheckNull<Criteria>("criteria", criteria);

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetFormsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, GetCriteriaData(criteria) }));

      criteria.TotalResults = ax.GetInt32();

      FormExplorer forms = new FormExplorer(this, criteria);
      forms.Load(ax);
      return forms;
    }

    public FormExplorer GetForms()
    {
      // Criteria(0, 0, null) carries no filter.
      Criteria criteria = new Criteria(0, 0, null);
      return this.GetForms(criteria);
    }

    public FormExplorer GetApplicationForms()
    {
      Criteria criteria = new Criteria(0, 0, null);
      return this.GetApplicationForms(criteria);
    }

    /// <summary>
    /// After the server call, the caller's criteria gets its total count and an And of its previous
    /// filter with FormIsApplication equal to true. The returned explorer's criteria therefore
    /// describe application forms.
    /// </summary>
    public FormExplorer GetApplicationForms(Criteria criteria)
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetApplicationFormsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, GetCriteriaData(criteria) }));

      Equals isApplication = new Equals(new PropertyExpression(FilterProperty.FormIsApplication), new ValueExpression(true));

      criteria.Filter = new And(new Expression[] { criteria.Filter, isApplication });
      criteria.TotalResults = ax.GetInt32();

      FormExplorer forms = new FormExplorer(this, criteria);
      forms.Load(ax);
      return forms;
    }

    /// <summary>
    /// Splits the ids into pages of 1000 and sends one filtered query per page, merging the
    /// results. 2500 ids make three queries of 1000, 1000 and 500. An empty sequence skips the loop
    /// and returns an empty explorer with no criteria.
    /// </summary>
    public FormExplorer GetForms(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      FormExplorer allForms = new FormExplorer(this);
      int page = 0;
      var guidsList = guids.ToList();
      while ((page * 1000) < guidsList.Count)
      {
        IEnumerable<Guid> currentBatch = guidsList.Skip(page * 1000).Take(1000);

        Or guidsFilter = new Or();
        foreach (Guid g in currentBatch)
          guidsFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.FormGuid), new ValueExpression(g)));

        if (guidsFilter.Operands.Count == 0)
          return new FormExplorer(this);

        Criteria criteria = new Criteria(0, 0, guidsFilter);
        // Each page's explorer is discarded after its forms are copied into the combined one, so
        // per-page totals are not kept.
        allForms.Forms.AddRange(this.GetForms(criteria).Forms.ToList());
        page++;
      }
      return allForms;
    }

    /// <summary>
    /// Builds one OR filter of name matches with no paging; an empty sequence returns an empty
    /// explorer without a server call.
    /// </summary>
    public FormExplorer GetForms(IEnumerable<string> names)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("names", names);

      Or namesFilter = new Or();
      foreach (string n in names)
        namesFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.FormName), new ValueExpression(n)));

      if (namesFilter.Operands.Count == 0)
        return new FormExplorer(this);

      Criteria criteria = new Criteria(0, 0, namesFilter);
      return this.GetForms(criteria);
    }

    public FormExplorer GetFormsForProcess(string processName)
    {
      return this.GetFormsForProcess(processName, ProcessMethodType.All);
    }

    public FormExplorer GetFormsForProcess(string processName, ProcessMethodType processMethod)
    {
      return this.GetFormsForProcesses(new string[] { processName }, processMethod);
    }

    public FormExplorer GetFormsForProcesses(IEnumerable<string> processNames)
    {
      return this.GetFormsForProcesses(processNames, ProcessMethodType.All);
    }

    /// <summary>
    /// Builds an OR of process name matches. When a specific method is asked for, that OR is ANDed
    /// with a match on the method's enum name. Results are grouped by process name.
    /// </summary>
    public FormExplorer GetFormsForProcesses(IEnumerable<string> processNames, ProcessMethodType processMethod)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("processNames", processNames);

      Or processNameFilter = new Or();
      foreach (string n in processNames)
        processNameFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.ProcessName), new ValueExpression(n)));

      if (processNameFilter.Operands.Count == 0)
        return new FormExplorer(this);

      Criteria criteria = null;
      if (processMethod == ProcessMethodType.All)
      {
        criteria = new Criteria(0, 0, processNameFilter);
      }
      else
      {
        Equals methodFilter = new Equals(new PropertyExpression(FilterProperty.ProcessMethod), new ValueExpression(processMethod.ToString()));
        And filter = new And(new Expression[] { methodFilter, processNameFilter });
        criteria = new Criteria(0, 0, filter);
      }

      criteria.Groupers.Add(new Grouper(GroupProperty.ProcessName));

      return this.GetForms(criteria);
    }

    /// <summary>
    /// Passes the id array straight to the server. A null answer gives null rather than an empty
    /// explorer. The criteria built here hold only the total count read from the response.
    /// </summary>
    public FormExplorer GetFormsForStyleProfiles(Guid[] styleProfileIDs)
    {
      ThrowHelper.CheckNull<Guid[]>("styleProfileIDs", styleProfileIDs);

      byte[] data = (byte[])this.DoSessionCall(
        "GetFormsForStyleProfilesAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, styleProfileIDs });

      if (data != null)
      {
        Criteria criteria = new Criteria();

        ArchiveX ax = new ArchiveX(data);
        criteria.TotalResults = ax.GetInt32();
        
        FormExplorer forms = new FormExplorer(this, criteria);
        forms.Load(ax);
        return forms;
      }

      return null;
    }

    public FormExplorer GetFormsForView(Guid viewGuid)
    {
      // One view id is wrapped in an array and handled like a batch of one.
      return this.GetFormsForViews(new Guid[] { viewGuid });
    }

    public FormExplorer GetFormsForView(string viewName)
    {
      return this.GetFormsForViews(new string[] { viewName });
    }

    /// <summary>
    /// OR filter of view id matches grouped by view id; not paged like
    /// GetForms(IEnumerable&lt;Guid&gt;).
    /// </summary>
    public FormExplorer GetFormsForViews(IEnumerable<Guid> viewGuids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("viewGuids", viewGuids);

      Or viewGuidFilter = new Or();
      foreach (var g in viewGuids)
        viewGuidFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.ViewGuid), new ValueExpression(g)));

      if (viewGuidFilter.Operands.Count == 0)
        return new FormExplorer(this);

      Criteria criteria = new Criteria(0, 0, viewGuidFilter);
      criteria.Groupers.Add(new Grouper(GroupProperty.ViewGuid));

      return this.GetForms(criteria);
    }

    public FormExplorer GetFormsForViews(IEnumerable<string> viewNames)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("viewNames", viewNames);

      Or viewNameFilter = new Or();
      foreach (var n in viewNames)
        viewNameFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.ViewName), new ValueExpression(n)));

      if (viewNameFilter.Operands.Count == 0)
        return new FormExplorer(this);

      Criteria criteria = new Criteria(0, 0, viewNameFilter);
      criteria.Groupers.Add(new Grouper(GroupProperty.ViewName));

      return this.GetForms(criteria);
    }

    /// <summary>
    /// States are fetched for the form's Guid and loaded into a new collection; the form object
    /// itself is not changed.
    /// </summary>
    internal StateCollection GetFormStates(FormInfo form)
    {
      ThrowHelper.CheckNull<FormInfo>("form", form);

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetFormStatesAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, form.Guid }));

      StateCollection states = new StateCollection();
      states.Load(ax);
      return states;
    }

    #endregion

    #region Styleprofiles

    /// <summary>
    /// Null server data means no such style profile and returns null.
    /// </summary>
    public StyleProfileInfo GetStyleProfile(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      byte[] data = (byte[])this.DoSessionCall(
        "GetStyleProfileAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, guid });

      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        StyleProfileInfo styleProfile = new StyleProfileInfo(this);
        styleProfile.Load(ax);
        return styleProfile;
      }

      return null;
    }

    public StyleProfileInfo GetStyleProfile(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      byte[] data = (byte[])this.DoSessionCall(
        "GetStyleProfileAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, name });

      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        StyleProfileInfo styleProfile = new StyleProfileInfo(this);
        styleProfile.Load(ax);
        return styleProfile;
      }

      return null;
    }

    /// <summary>
    /// Same count-then-items layout as GetForms: TotalResults is written into the caller's criteria
    /// before the profiles are loaded.
    /// </summary>
    public StyleProfileExplorer GetStyleProfiles(Criteria criteria)
    {
      ThrowHelper.CheckNull<Criteria>("criteria", criteria);

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetStyleProfilesAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, GetCriteriaData(criteria) }));

      criteria.TotalResults = ax.GetInt32();

      StyleProfileExplorer styleProfiles = new StyleProfileExplorer(this, criteria);
      styleProfiles.Load(ax);
      return styleProfiles;
    }

    public StyleProfileExplorer GetStyleProfiles()
    {
      Criteria criteria = new Criteria(0, 0, null);
      return this.GetStyleProfiles(criteria);
    }

    /// <summary>
    /// Same 1000-per-page batching as GetForms(IEnumerable&lt;Guid&gt;), filtering on
    /// StyleProfileGuid.
    /// </summary>
    public StyleProfileExplorer GetStyleProfiles(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      StyleProfileExplorer allStyleProfiles = new StyleProfileExplorer(this);
      int page = 0;
      var guidsList = guids.ToList();
      while ((page * 1000) < guidsList.Count)
      {
        IEnumerable<Guid> currentBatch = guidsList.Skip(page * 1000).Take(1000);
        Or guidsFilter = new Or();
        foreach (Guid g in currentBatch)
          guidsFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.StyleProfileGuid), new ValueExpression(g)));

        if (guidsFilter.Operands.Count == 0)
          return new StyleProfileExplorer(this);

        Criteria criteria = new Criteria(0, 0, guidsFilter);
        allStyleProfiles.StyleProfiles.AddRange(this.GetStyleProfiles(criteria).StyleProfiles.ToList());
        page++;
      }
      return allStyleProfiles;
    }

    public StyleProfileExplorer GetStyleProfiles(IEnumerable<string> names)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("names", names);

      Or namesFilter = new Or();
      foreach (string n in names)
        namesFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.StyleProfileName), new ValueExpression(n)));

      if (namesFilter.Operands.Count == 0)
        return new StyleProfileExplorer(this);

      Criteria criteria = new Criteria(0, 0, namesFilter);
      return this.GetStyleProfiles(criteria);
    }

    /// <summary>
    /// Mirrors GetFormsForStyleProfiles in the other direction, with null for a null answer.
    /// </summary>
    public StyleProfileExplorer GetStyleProfilesForForms(Guid[] formIDs)
    {
      ThrowHelper.CheckNull<Guid[]>("formIDs", formIDs);

      byte[] data = (byte[])this.DoSessionCall(
        "GetStyleProfilesForFormsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, formIDs });

      if (data != null)
      {
        Criteria criteria = new Criteria();

        ArchiveX ax = new ArchiveX(data);
        criteria.TotalResults = ax.GetInt32();

        StyleProfileExplorer styleProfiles = new StyleProfileExplorer(this, criteria);
        styleProfiles.Load(ax);
        return styleProfiles;
      }

      return null;
    }

    #endregion

    #region Theme

    /// <summary>
    /// Fetches the full theme list on every call and indexes it by name; an unknown name behaves as
    /// the Themes indexer does.
    /// </summary>
    public Theme GetTheme(string name)
    {
      return this.GetThemes().Themes[name];
    }

    public ThemeExplorer GetThemes()
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetThemesAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name }));

      ThemeExplorer themes = new ThemeExplorer(this);
      themes.Load(ax);
      return themes;
    }

    #endregion

    #region Validation Pattern

    public ValidationPatternExplorer GetValidationPatterns()
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetValidationPatternsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name }));

      ValidationPatternExplorer patterns = new ValidationPatternExplorer(this);
      patterns.Load(ax);
      return patterns;
    }

    #endregion

    #region Contexts

    #region Views

    public Guid[] GetObjectsForView(Guid viewGuid)
    {
      // long.MinValue is the rights value used when the caller gives none.
      return GetObjectsForView(viewGuid, long.MinValue);
    }

    internal Guid[] GetObjectsForView(Guid viewGuid, long rights)
    {
      IDictionary<Guid, Guid[]> objects = GetObjectsForViews(new Guid[] { viewGuid }, rights);
      // A view absent from the answer yields an empty array, never null.
      if (objects.ContainsKey(viewGuid))
        return objects[viewGuid];
      else
        return new Guid[0];
    }

    public IDictionary<Guid, Guid[]> GetObjectsForViews(IEnumerable<Guid> viewGuids)
    {
      return this.GetObjectsForViews(viewGuids, long.MinValue);
    }

    /// <summary>
    /// Response layout: an Int32 entry count, then per entry a view Guid, an Int32 object count and
    /// that many Guids. For one view with two objects it reads 1, viewId, 2, g1, g2. A repeated
    /// view id in the answer makes Dictionary.Add throw ArgumentException.
    /// </summary>
    internal IDictionary<Guid, Guid[]> GetObjectsForViews(IEnumerable<Guid> viewGuids, long rights)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("viewGuids", viewGuids);

      Guid[] viewIDs = viewGuids.ToArray();

      // Empty input returns an empty dictionary without a server call.
      if (viewIDs.Length == 0)
        return new Dictionary<Guid, Guid[]>();

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetObjectsForViewsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, viewIDs, rights }));

      int elements = ax.GetInt32();
      IDictionary<Guid, Guid[]> resultList = new Dictionary<Guid, Guid[]>(elements);

      while (elements-- > 0)
      {
        Guid viewID = ax.GetGuid();
        int objectCount = ax.GetInt32();
        Guid[] contexts = new Guid[objectCount];

        for (int j = 0; j < objectCount; j++)
          contexts[j] = ax.GetGuid();

        resultList.Add(viewID, contexts);
      }

      return resultList;
    }

    #endregion

    #region Processes

    public IEnumerable<string> GetProcessesForForm(Guid formGuid)
    {
      return this.GetProcessesForForm(formGuid, ProcessMethodType.All);
    }

    public IEnumerable<string> GetProcessesForForm(Guid formGuid, ProcessMethodType processMethod)
    {
      // Looks up the single form in the batch result and returns an empty array when the server
      // lists nothing for it.
      IDictionary<Guid, IEnumerable<string>> list = this.GetProcessesForContexts(new Guid[] { formGuid }, processMethod);
      if (list != null && list.ContainsKey(formGuid))
        return list[formGuid];
      else
        return new string[0];
    }

    public IDictionary<Guid, IEnumerable<string>> GetProcessesForForms(IEnumerable<Guid> formGuids)
    {
      return this.GetProcessesForForms(formGuids, ProcessMethodType.All);
    }

    public IDictionary<Guid, IEnumerable<string>> GetProcessesForForms(IEnumerable<Guid> formGuids, ProcessMethodType processMethod)
    {
      return this.GetProcessesForContexts(formGuids, processMethod);
    }

    public IEnumerable<string> GetProcessesForView(Guid viewGuid)
    {
      return this.GetProcessesForView(viewGuid, ProcessMethodType.All);
    }

    public IEnumerable<string> GetProcessesForView(Guid viewGuid, ProcessMethodType processMethod)
    {
      var list = this.GetProcessesForContexts(new Guid[] { viewGuid }, processMethod);
      if (list != null && list.ContainsKey(viewGuid))
        return list[viewGuid];
      else
        return new string[0];
    }

    public IDictionary<Guid, IEnumerable<string>> GetProcessesForViews(IEnumerable<Guid> viewGuids)
    {
      return this.GetProcessesForViews(viewGuids, ProcessMethodType.All);
    }

    public IDictionary<Guid, IEnumerable<string>> GetProcessesForViews(IEnumerable<Guid> viewGuids, ProcessMethodType processMethod)
    {
      return this.GetProcessesForContexts(viewGuids, processMethod);
    }

    /// <summary>
    /// A process method of All is sent as an empty string with its null flag set; any other value
    /// is sent as its enum name. Response layout: an Int32 count, then per entry a context Guid, an
    /// Int32 process count and that many strings.
    /// </summary>
    internal IDictionary<Guid, IEnumerable<string>> GetProcessesForContexts(IEnumerable<Guid> contextGuids, ProcessMethodType processMethod)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("contextGuids", contextGuids);

      Guid[] contextIDs = contextGuids.ToArray();

      if (contextIDs.Length == 0)
        return new Dictionary<Guid, IEnumerable<string>>();

      object[] parameters = new object[] { 
        System.Globalization.CultureInfo.CurrentUICulture.Name, 
        contextIDs, 
        (processMethod == ProcessMethodType.All) ? string.Empty : processMethod.ToString()
      };

      bool[] nullParameters = new bool[] { 
        false, 
        false, 
        processMethod == ProcessMethodType.All 
      };

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall("GetProcessesForContextsAx", parameters, nullParameters));

      int elements = ax.GetInt32();

      IDictionary<Guid, IEnumerable<string>> resultList = new Dictionary<Guid, IEnumerable<string>>(elements);
      while (elements-- > 0)
      {
        Guid contextID = ax.GetGuid();
        int processCount = ax.GetInt32();
        string[] processes = new string[processCount];

        for (int i = 0; i < processCount; i++)
          processes[i] = ax.GetString();

        resultList.Add(contextID, processes);
      }

      return resultList;
    }

    #endregion

    #region ViewInfo

    /// <summary>
    /// Same lookup pattern as GetForm, returning null when the server sends no data.
    /// </summary>
    public ViewInfo GetView(Guid guid)
    {
      ThrowHelper.CheckEmpty("guid", guid);

      byte[] data = (byte[])this.DoSessionCall(
        "GetViewAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, guid });

      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        ViewInfo view = new ViewInfo(this);
        view.Load(ax);
        return view;
      }

      return null;
    }

    public ViewInfo GetView(string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      byte[] data = (byte[])this.DoSessionCall(
        "GetViewAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, name });

      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        ViewInfo view = new ViewInfo(this);
        view.Load(ax);
        return view;
      }

      return null;
    }

    /// <summary>
    /// Same count-then-items layout as GetForms, writing TotalResults into the caller's criteria.
    /// </summary>
    public ViewExplorer GetViews(Criteria criteria)
    {
      ThrowHelper.CheckNull<Criteria>("criteria", criteria);

      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetViewsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, GetCriteriaData(criteria) }));

      criteria.TotalResults = ax.GetInt32();

      ViewExplorer views = new ViewExplorer(this, criteria);
      views.Load(ax);
      return views;
    }

    public ViewExplorer GetViews()
    {
      Criteria criteria = new Criteria(0, 0, null);
      return this.GetViews(criteria);
    }

    /// <summary>
    /// Same 1000-per-page batching, filtering on ViewGuid.
    /// </summary>
    public ViewExplorer GetViews(IEnumerable<Guid> guids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("guids", guids);

      ViewExplorer allViews = new ViewExplorer(this);
      int page = 0;
      var guidsList = guids.ToList();
      while ((page * 1000) < guidsList.Count)
      {
        IEnumerable<Guid> currentBatch = guidsList.Skip(page * 1000).Take(1000);

        Or guidsFilter = new Or();
        foreach (Guid g in currentBatch)
          guidsFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.ViewGuid), new ValueExpression(g)));

        if (guidsFilter.Operands.Count == 0)
          return new ViewExplorer(this);

        Criteria criteria = new Criteria(0, 0, guidsFilter);
        allViews.Views.AddRange(this.GetViews(criteria).Views.ToList());
        page++;
      }

      return allViews;
    }

    public ViewExplorer GetViews(IEnumerable<string> names)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("names", names);

      Or namesFilter = new Or();
      foreach (string n in names)
        namesFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.ViewName), new ValueExpression(n)));

      if (namesFilter.Operands.Count == 0)
        return new ViewExplorer(this);

      Criteria criteria = new Criteria(0, 0, namesFilter);
      return this.GetViews(criteria);
    }

    public ViewExplorer GetViewsForObject(Guid objectGuid)
    {
      return this.GetViewsForObjects(new Guid[] { objectGuid });
    }

    /// <summary>
    /// Matches views by ObjectGuid through one OR filter; an empty sequence returns an empty
    /// explorer without a call.
    /// </summary>
    public ViewExplorer GetViewsForObjects(IEnumerable<Guid> objectGuids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("objectGuids", objectGuids);

      Or objectGuidsFilter = new Or();
      foreach (var g in objectGuids)
        objectGuidsFilter.Operands.Add(new Equals(new PropertyExpression(FilterProperty.ObjectGuid), new ValueExpression(g)));

      if (objectGuidsFilter.Operands.Count == 0)
        return new ViewExplorer(this);

      Criteria criteria = new Criteria(0, 0, objectGuidsFilter);
      return this.GetViews(criteria);
    }

    public ViewExplorer GetViewsForForm(Guid formGuid)
    {
      return this.GetViewsForForms(new Guid[] { formGuid });
    }

    public ViewExplorer GetViewsForForm(string formName)
    {
      return this.GetViewsForForms(new string[] { formName });
    }

    /// <summary>
    /// OR of form id matches grouped by form id; an empty sequence returns an empty explorer
    /// without a call.
    /// </summary>
    public ViewExplorer GetViewsForForms(IEnumerable<Guid> formGuids)
    {
      ThrowHelper.CheckNull<IEnumerable<Guid>>("formGuids", formGuids);

      Or formGuidFilter = new Or();
      foreach (var g in formGuids)
        formGuidFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.FormGuid), new ValueExpression(g)));

      if (formGuidFilter.Operands.Count == 0)
        return new ViewExplorer(this);

      Criteria criteria = new Criteria(0, 0, formGuidFilter);
      criteria.Groupers.Add(new Grouper(GroupProperty.FormGuid));

      return this.GetViews(criteria);
    }

    public ViewExplorer GetViewsForForms(IEnumerable<string> formNames)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("formNames", formNames);

      Or formNameFilter = new Or();
      foreach (var n in formNames)
        formNameFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.FormName), new ValueExpression(n)));

      if (formNameFilter.Operands.Count == 0)
        return new ViewExplorer(this);

      Criteria criteria = new Criteria(0, 0, formNameFilter);
      criteria.Groupers.Add(new Grouper(GroupProperty.FormName));

      return this.GetViews(criteria);
    }

    public ViewExplorer GetViewsForProcess(string processName)
    {
      return this.GetViewsForProcesses(new string[] { processName }, ProcessMethodType.All);
    }

    public ViewExplorer GetViewsForProcess(string processName, ProcessMethodType processMethod)
    {
      return this.GetViewsForProcesses(new string[] { processName }, processMethod);
    }

    public ViewExplorer GetViewsForProcesses(IEnumerable<string> processNames)
    {
      return this.GetViewsForProcesses(processNames, ProcessMethodType.All);
    }

    /// <summary>
    /// Same filter building as GetFormsForProcesses, returning views grouped by process name.
    /// </summary>
    public ViewExplorer GetViewsForProcesses(IEnumerable<string> processNames, ProcessMethodType processMethod)
    {
      ThrowHelper.CheckNull<IEnumerable<string>>("processNames", processNames);

      Or processNameFilter = new Or();
      foreach (var n in processNames)
        processNameFilter.Predicates.Add(new Equals(new PropertyExpression(FilterProperty.ProcessName), new ValueExpression(n)));

      if (processNameFilter.Operands.Count == 0)
        return new ViewExplorer(this);

      Criteria criteria = null;
      if (processMethod == ProcessMethodType.All)
      {
        criteria = new Criteria(0, 0, processNameFilter);
      }
      else
      {
        Equals methodFilter = new Equals(new PropertyExpression(FilterProperty.ProcessMethod), new ValueExpression(processMethod.ToString()));
        And filter = new And(new Expression[] { methodFilter, processNameFilter });
        criteria = new Criteria(0, 0, filter);
      }

      criteria.Groupers.Add(new Grouper(GroupProperty.ProcessName));

      return this.GetViews(criteria);
    }

    /// <summary>
    /// No null check on view; a null view fails when its Guid is read.
    /// </summary>
    internal StateCollection GetViewStates(ViewInfo view)
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetViewStatesAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, view.Guid }));

      StateCollection states = new StateCollection();
      states.Load(ax);
      return states;
    }

    #endregion

    /// <summary>
    /// Sub-views of the given id are loaded into an explorer that has no criteria and no total
    /// count.
    /// </summary>
    internal ViewExplorer GetSubViews(Guid guid)
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetSubViewsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, guid }));

      ViewExplorer views = new ViewExplorer(this);
      views.Load(ax);
      return views;
    }

    /// <summary>
    /// Sub-forms follow the same steps as sub-views.
    /// </summary>
    internal FormExplorer GetSubForms(Guid guid)
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetSubFormsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, guid }));

      FormExplorer forms = new FormExplorer(this);
      forms.Load(ax);
      return forms;
    }

    #endregion

    #region Fonts

    public FontExplorer GetFonts()
    {
      ArchiveX ax = new ArchiveX((byte[])this.DoSessionCall(
        "GetFontsAx",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name }));

      FontExplorer fonts = new FontExplorer(this);
      fonts.Load(ax);
      return fonts;
    }

    #endregion

    #region Files

    /// <summary>
    /// Gets a File object that has the input hash.
    /// </summary>
    /// <param name="hash">The hash of the file to get.</param>
    /// <returns>FileInfo object.</returns>
    public FileInfo GetFile(string hash)
    {
      // Returns null when the server has no record for the hash; only metadata is read, not
      // contents.
      ThrowHelper.CheckNullOrEmpty("hash", hash);

      byte[] data = (byte[])this.DoSessionCall("GetFileInfoAx", new object[] { hash });
      if (data == null)
        return null;

      ArchiveX ax = new ArchiveX(data);
      FileInfo file = new FileInfo();
      file.Load(ax);
      return file;
    }

    /// <summary>
    /// Retrieves the contents of the input file object's hash on the server. 
    /// </summary>
    /// <param name="hash">The hash of the file.</param>
    /// <param name="bufferSize">The size of the data chunk in bytes for subsequent service calls.  Leave as 0 to use the default.</param>
    /// <param name="initialBufferSize">Bytes to retrieve during the initial service call to retrieve the file's contents.  Leave as 0 to use the default.</param>
    /// <param name="loadAheadLevel">Number of page requests to look ahead.  Leave as 0 to use the default.</param>
    /// <returns>Stream of the object's contents</returns>
    public bool TryGetFileContents(string hash, out Stream stream, int bufferSize = 0, int initialBufferSize = 0, int loadAheadLevel = 0)
    {
      // Zero or negative sizes fall back to the configured defaults; a bufferSize of 0 becomes
      // 1048576 under the defaults.
      if (bufferSize <= 0)
        bufferSize = FormsManager._bufferSize;
      if (initialBufferSize <= 0)
        initialBufferSize = FormsManager._initialBufferSize;
      if (loadAheadLevel <= 0)
        loadAheadLevel = FormsManager._loadAheadLevel;

      // Only null is rejected; an empty hash goes to the server.
      ThrowHelper.CheckNull<string>("hash", hash);

      // The first request asks for initialBufferSize bytes from offset 0. The answer begins with
      // the whole file's length as an 8-byte integer, read by BitConverter in machine byte order,
      // followed by content.
      byte[] initialData = (byte[])this.DoSessionCall(
        "TryGetFileContents",
        new object[] { hash, 0, initialBufferSize });

      if (initialData != null)
      {
        long dataLength = BitConverter.ToInt64(initialData, 0);
        // The whole file fits in the first answer when its length is below initialBufferSize. With
        // the 8388608 default, a 5000-byte file yields a MemoryStream over bytes 8 to 5007 of the
        // answer and no further calls. A file of 8388608 bytes or more takes the chunked path.
        if (dataLength < initialBufferSize)
        {
          stream = new MemoryStream(initialData, 8, (int)dataLength);
          return true;
        }
        else
        {
          #region Load File In Chunks

          // The chunk reader gets a callback that fetches bufferSize1 bytes at a given offset
          // through the same server method. It also gets the chunk size, the look-ahead level, the
          // total length and the first answer. The callback captures this manager, so the manager
          // must not be disposed while the stream is read.
          FileReaderStream file = new FileReaderStream(
            (int bufferSize1, long offset) =>
            {
              return (byte[])this.DoSessionCall(
              "TryGetFileContents",
              new object[] { hash, offset, bufferSize1 });
            },
            bufferSize,
            loadAheadLevel,
            dataLength,
            initialData,
            true);

          #endregion

          stream = file;
          return true;
        }
      }

      // A null first answer means no content: the out stream is Stream.Null and the result is
      // false.
      stream = Stream.Null;
      return false;
    }

    #endregion

    /// <summary>
    /// Passes the UI culture, id, item type string and check-in switch straight through and returns
    /// the server's string.
    /// </summary>
    internal string ResolveGuidToName(Guid guid, string itemType, bool includeCheckedIn)
    {
      return ((string)this.DoSessionCall(
        "ResolveGuidToName",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, guid, itemType, includeCheckedIn }));
    }

    internal Guid ResolveNameToGuid(string name, string itemType)
    {
      // The answer is unboxed to Guid, so the server must return one.
      return ((Guid)this.DoSessionCall(
        "ResolveNameToGuid",
        new object[] { System.Globalization.CultureInfo.CurrentUICulture.Name, name, itemType }));
    }

    #endregion

    #region Save/Set

    /// <summary>
    ///   Clears all translation caches on the server.
    /// </summary>
    /// <param name="notifyPeers">Notify peer servers</param>
    /// <returns>true if successful, false if unsuccessful</returns>
    public bool ClearTranslationCaches(bool notifyPeers = true)
    {
      // Also called from OnUserVersionChanged(args) when user translation is enabled, with
      // notifyPeers left true.
      return (bool)this.DoSessionCall(
        "ExpireAllTranslationCachesAx",
        new object[] { notifyPeers });
    }

    #region Control
    public void SaveControlType(ControlTypeInfo controlType)
    {
      // Saves a control type with an empty file collection.
      this.SaveControlType(controlType, new FileInfoCollection());
    }

    /// <summary>
    /// Same archive round trip as CreateControlType, but sent to SaveControlTypeAx and reported as
    /// a Save change.
    /// </summary>
    public void SaveControlType(ControlTypeInfo controlType, FileInfoCollection files)
    {
      ThrowHelper.CheckNull<ControlTypeInfo>("controlType", controlType);
      ThrowHelper.CheckNullOrEmpty("controlType.Name", controlType.Name);
      ThrowHelper.CheckNull<FileInfoCollection>("files", files);

      ArchiveX ax = CreateAx();
      controlType.Save(ax);
      files.Save(ax);

      ArchiveX data = new ArchiveX((byte[])this.DoSessionCall(
        "SaveControlTypeAx",
        new object[] 
        { 
          System.Globalization.CultureInfo.CurrentUICulture.Name, 
          GetData(ax)
        }));

      controlType.Load(data);
      files.Load(data);

      SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();
      this.OnUserVersionChanged(ChangeType.Save, ObjectType.ControlType, controlType.Name);
    }
    #endregion

    #region Function

    /// <summary>
    /// Validates like CreateFunction but does not reload the object from the server's answer.
    /// </summary>
    public void SaveFunction(Function function)
    {
      ThrowHelper.CheckNull<Function>("function", function);
      ThrowHelper.CheckNullOrEmpty("function.Name", function.Name);
      ThrowHelper.CheckNullOrEmpty("function.Platform", function.Platform);
      ThrowHelper.CheckNullOrEmpty("function.FullName", function.FullName);
      ThrowHelper.CheckNullOrEmpty("function.Icon", function.Icon);
      ThrowHelper.CheckNullOrEmpty("function.Group", function.Group);

      ArchiveX ax = CreateAx();
      function.Save(ax);
      this.DoSessionCall("SaveFunctionAx", new object[] { GetData(ax) });
      this.OnUserVersionChanged(ChangeType.Save, ObjectType.Function, function.Name);
    }

    #endregion

    #region Defaults

    /// <summary>
    /// Sends the data type as its int value along with the control type's name. The event uses the
    /// two-argument overload, which notifies subscribers but skips the cache expiry branch. The
    /// explicit ClearControlTypes call here is therefore what refreshes the local cache.
    /// </summary>
    public void SetDefaultControlType(ControlDataType dataType, ControlTypeInfo controlType)
    {
      ThrowHelper.CheckNull<ControlTypeInfo>("controlType", controlType);
      ThrowHelper.CheckNullOrEmpty("controlType.Name", controlType.Name);

      this.DoSessionCall(
        "SetDefaultControlType",
        new object[] { (int)dataType, controlType.Name });

      SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();
      this.OnUserVersionChanged(ChangeType.Save, ObjectType.ControlType);
    }

    /// <summary>
    /// Read-only counterpart of SetDefaultControlType, with the same cache and event handling.
    /// </summary>
    public void SetDefaultReadOnlyControlType(ControlDataType dataType, ControlTypeInfo controlType)
    {
      ThrowHelper.CheckNull<ControlTypeInfo>("controlType", controlType);
      ThrowHelper.CheckNullOrEmpty("controlType.Name", controlType.Name);

      this.DoSessionCall(
        "SetDefaultReadOnlyControlType",
        new object[] { (int)dataType, controlType.Name });

      SourceCode.Forms.Management.Caching.Cache.ClearControlTypes();
      this.OnUserVersionChanged(ChangeType.Save, ObjectType.ControlType);
    }

    #endregion

    #region Font

    /// <summary>
    /// Saves the input Font Object to the target.
    /// </summary>
    /// <param name="font">A Font Object.</param>
    [Obsolete("Use FormsManager.SetFont instead")]
    public void SaveFont(Font font)
    {
      // Forwards to SetFont; the returned font is dropped.
      SetFont(font);
    }

    /// <summary>
    /// Saves the input Font Object to the target.
    /// </summary>
    /// <param name="font">A Font Object.</param>
    /// <returns>The saved Font Object.</returns>
    public Font SetFont(Font font)
    {
      // Name and FontFamily must be non-empty. The server's answer is loaded back into the
      // caller's object, which is reported as a Create change whether the font is new or already
      // existed.
      ThrowHelper.CheckNull<Font>("font", font);
      ThrowHelper.CheckNullOrEmpty("font.Name", font.Name);
      ThrowHelper.CheckNullOrEmpty("font.Pattern", font.FontFamily);


      ArchiveX ax = CreateAx();
      font.Save(ax);

      ArchiveX result = new ArchiveX((byte[])this.DoSessionCall(
        "SetFontAx",
        new object[] { GetData(ax) }));

      font.Load(result);

      this.OnUserVersionChanged(ChangeType.Create, ObjectType.Font, font.Name);
      return font;
    }

    #endregion

    #region Formatting Patterns

    /// <summary>
    /// Saves the input FormattingPattern Object to the target.
    /// </summary>
    /// <param name="formattingPattern">A FormattingPattern Object.</param>
    public void SaveFormattingPattern(FormattingPattern formattingPattern)
    {
      // Sends the pattern without reloading it and reports a Save change for its name.
      ThrowHelper.CheckNull<FormattingPattern>("formattingPattern", formattingPattern);
      ThrowHelper.CheckNullOrEmpty("formattingPattern", formattingPattern.Name);

      ArchiveX ax = CreateAx();
      formattingPattern.Save(ax);

      this.DoSessionCall(
        "SaveFormattingPatternAx",
        new object[] { GetData(ax) });

      this.OnUserVersionChanged(ChangeType.Save, ObjectType.FormattingPattern, formattingPattern.Name);
    }
    #endregion

    #region File

    /// <summary>
    /// Saves the information contained in the input locally stored File object to the server.
    /// </summary>
    /// <param name="file">An Object containing information about the File on the server.</param>
    public void SetFile(FileInfo file)
    {
      // Sends file metadata only; contents go through SetFileContents. No change event is raised.
      ThrowHelper.CheckNull<FileInfo>("file", file);
      ThrowHelper.CheckNullOrEmpty("file.Name", file.Name);
      ThrowHelper.CheckNullOrEmpty("file.Hash", file.Hash);
      ThrowHelper.CheckNullOrEmpty("file.Extension", file.Extension);

      ArchiveX ax = CreateAx();
      file.Save(ax);

      this.DoSessionCall(
        "SetFileAx",
        new object[] { GetData(ax) });
    }


    /// <summary>
    /// Saves the byte array contained in the input file object's content to the server.
    /// </summary>
    /// <param name="hash">The hash of the file.</param>
    /// <param name="data"></param>
    /// <param name="isLastWrite">Indicates if this data is the last of the associated data stream.</param>
    /// <param name="offset">Starting position in the server's associated data stream for writing data.</param>
    public void SetFileContents(string hash, byte[] data, bool isLastWrite, long offset)
    {
      // Arguments go out in the order hash, data, offset, isLastWrite, which differs from this
      // method's parameter order. data is not checked and is sent as given.
      ThrowHelper.CheckNullOrEmpty("hash", hash);

      this.DoSessionCall(
        "SetFileContents",
        new object[] { hash, data, offset, isLastWrite });
    }
    
    #endregion


    public IDictionary<string, DateTime> GetUserVersions()
    {
      IDictionary<string, DateTime> list = new Dictionary<string, DateTime>();

      // A null answer gives an empty dictionary.
      byte[] data = (byte[])this.DoSessionCall("GetUserVersionsAx");
      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        // Response layout: an Int32 count, then pairs of user string and DateTime. Each time is
        // converted to local time, and a repeated user key makes Dictionary.Add throw.
        int count = ax.GetInt32();
        while (count-- > 0)
        {
          string user = ax.GetString();
          DateTime version = ax.GetDateTime().ToLocalTime();
          list.Add(user, version);
        }
      }
      return list;
    }

    /// <summary>
    /// Returns the server's string for the setting type, context and name; nothing is cached.
    /// </summary>
    internal string GetUserSetting(SettingType type, Guid context, string name)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      return (string)this.DoSessionCall(
        "GetUserSetting",
        new object[] { (int)type, context, name });
    }

    /// <summary>
    /// Null or empty contexts return an empty dictionary without a server call. Otherwise the
    /// answer holds an Int32 count and then, per context, its Guid and a serialized
    /// SettingCollection bound to this manager, the type and that context.
    /// </summary>
    public IDictionary<Guid, SettingCollection> GetUserSettingsForContexts(SettingType type, IEnumerable<Guid> contexts)
    {
      var dic = new Dictionary<Guid, SettingCollection>();
      if (contexts != null)
      {
        // Copying into a list lets the count be checked and the ids be sent as an array from one
        // enumeration.
        List<Guid> guids = new List<Guid>(contexts);
        if (guids.Count > 0)
        {
          // The as cast turns any answer that is not a byte array into null, which also yields an
          // empty dictionary.
          byte[] data = this.DoSessionCall(
            "GetUserSettingsForContexts",
            new object[] { (int)type, guids.ToArray() }) as byte[];
          if (data != null)
          {
            var ax = new ArchiveX(data);
            int count = ax.GetInt32();
            while (count-- > 0)
            {
              Guid contextId = ax.GetGuid();
              var sc = new SettingCollection(this, type, contextId);
              sc.Load(ax);
              dic.Add(contextId, sc);
            }
          }
        }
      }
      return dic;
    }

    /// <summary>
    /// A null value is sent as an empty string with the fourth flag set.
    /// </summary>
    internal void SetUserSetting(SettingType type, Guid context, string name, string value)
    {
      ThrowHelper.CheckNullOrEmpty("name", name);

      bool[] nullList = new bool[]
      {
        false,
        false,
        false,
        value == null
      };

      this.DoSessionCall(
        "SetUserSetting",
        new object[] { (int)type, context, name, value ?? String.Empty },
        nullList);

      // After the server call succeeds, UserSettingChanged carries the session user's FQN; reading
      // User may itself fetch the profile from the server first.
      this.OnUserSettingChanged(this.User.FQN, type, context, name, value);
    }

    #region Validation Pattern

    /// <summary>
    /// Saves the input ValidationPattern Object to the target.
    /// </summary>
    /// <param name="validationPattern">A ValidationPattern Object.</param>
    /// <returns>The saved ValidationPattern Object.</returns>
    [Obsolete("Use FormsManager.SetValidationPattern instead")]
    public ValidationPattern CreateValidationPattern(ValidationPattern validationPattern)
    {
      // Forwards to SetValidationPattern and returns its result.
      return SetValidationPattern(validationPattern);
    }

    /// <summary>
    /// Saves the input ValidationPattern Object to the target.
    /// </summary>
    /// <param name="validationPattern">A ValidationPattern Object.</param>
    [Obsolete("Use FormsManager.SetValidationPattern instead")]
    public void SaveValidationPattern(ValidationPattern validationPattern)
    {
      SetValidationPattern(validationPattern);
    }

    /// <summary>
    /// Saves the input ValidationPattern Object to the target.
    /// </summary>
    /// <param name="validationPattern">A ValidationPattern Object.</param>
    /// <returns>ValidationPattern, if successful, If unsuccessful an exception is thrown</returns>
    public ValidationPattern SetValidationPattern(ValidationPattern validationPattern)
    {
      // Name, Pattern and Message must be non-empty. The server's answer is loaded back and
      // reported as a Create change for new and existing patterns alike.
      ThrowHelper.CheckNull<ValidationPattern>("validationPattern", validationPattern);
      ThrowHelper.CheckNullOrEmpty("validationPattern.Name", validationPattern.Name);
      ThrowHelper.CheckNullOrEmpty("validationPattern.Pattern", validationPattern.Pattern);
      ThrowHelper.CheckNullOrEmpty("validationPattern.Message", validationPattern.Message);

      ArchiveX ax = CreateAx();
      validationPattern.Save(ax);

      ArchiveX result = new ArchiveX((byte[])this.DoSessionCall(
        "SetValidationPatternAx",
        new object[] { GetData(ax) }));

      validationPattern.Load(result);

      this.OnUserVersionChanged(ChangeType.Create, ObjectType.ValidationPattern, validationPattern.Name);
      return validationPattern;
    }

    #endregion

    #region Peers

    /// <summary>
    /// Rejects null and empty urls alike with ArgumentNullException.
    /// </summary>
    public void SetPeer(string url)
    {
      if (string.IsNullOrEmpty(url))
        throw new ArgumentNullException("url");

      this.DoSessionCall("SetPeer", new object[] { url });
    }

    /// <summary>
    /// Response layout: an Int32 count followed by that many url strings; a null answer gives an
    /// empty list.
    /// </summary>
    public List<string> GetPeers()
    {
      List<string> results = new List<string>();

      byte[] data = (byte[])this.DoSessionCall("GetPeersAx");
      if (data != null)
      {
        ArchiveX ax = new ArchiveX(data);
        int count = ax.GetInt32();
        while (count-- > 0)
        {
          string peerURL = ax.GetString();
          results.Add(peerURL);
        }
      }
      return results;
    }

    /// <summary>
    /// Same url check as SetPeer; no event is raised for peer changes.
    /// </summary>
    internal void DeletePeer(string url)
    {
      if (string.IsNullOrEmpty(url))
        throw new ArgumentNullException("url");

      this.DoSessionCall("DeletePeer", new object[] { url });
    }

    #endregion

    #endregion

    #endregion

    #region Change Events

    /// <summary>
    /// Static events, so subscribers receive changes made through every FormsManager in the
    /// process, with the raising instance as sender. A handler whose declaring type starts with a
    /// known cache handler name turns off the built-in cache expiry.
    /// </summary>
    public static event EventHandler<UserVersionChangedEventArgs> UserVersionChanged;

    public static event EventHandler<UserSettingChangedEventArgs> UserSettingChanged;

    /// <summary>
    /// Raises directly, without the cache expiry that OnUserVersionChanged(args) performs; only the
    /// default control type setters use it.
    /// </summary>
    private void OnUserVersionChanged(ChangeType changeType, ObjectType objectType)
    {
      if (FormsManager.UserVersionChanged != null)
        FormsManager.UserVersionChanged(this, new UserVersionChangedEventArgs(changeType, objectType));
    }

    private void OnUserVersionChanged(ChangeType changeType, ObjectType objectType, IEnumerable<Guid> guids)
    {
      this.OnUserVersionChanged(new UserVersionChangedEventArgs(changeType, objectType, guids));
    }

    private void OnUserVersionChanged(ChangeType changeType, ObjectType objectType, Guid guid)
    {
      this.OnUserVersionChanged(new UserVersionChangedEventArgs(changeType, objectType, guid));
    }

    private void OnUserVersionChanged(ChangeType changeType, ObjectType objectType, string name)
    {
      this.OnUserVersionChanged(new UserVersionChangedEventArgs(changeType, objectType, name));
    }

    /// <summary>
    /// Splits contexts into forms and views by ContextType and raises at most two events, forms
    /// first; other context types are dropped. Two forms, one view and one style profile raise a
    /// Form event with two ids, then a View event with one.
    /// </summary>
    private void OnUserVersionChanged(ChangeType changeType, IEnumerable<Context> contexts)
    {
      if (contexts == null)
        throw new ArgumentNullException("contexts");

      List<Guid> formGuids = new List<Guid>();
      List<Guid> viewGuids = new List<Guid>();

      foreach (Context context in contexts)
      {
        switch (context.ContextType)
        {
          case ContextType.Form:
            formGuids.Add(context.Guid);
            break;
          case ContextType.View:
            viewGuids.Add(context.Guid);
            break;
        }
      }

      if (formGuids.Count > 0)
        OnUserVersionChanged(changeType, ObjectType.Form, formGuids);

      if (viewGuids.Count > 0)
        OnUserVersionChanged(changeType, ObjectType.View, viewGuids);
    }

    /// <summary>
    /// After notifying subscribers, expires caches for Form, State and View changes of the listed
    /// kinds and clears the control type cache on ControlType create, delete or save. Other object
    /// and change types only notify.
    /// </summary>
    private void OnUserVersionChanged(UserVersionChangedEventArgs args)
    {
      // The event is raised for any subscribers. When a known cache handler is subscribed, the
      // local cache clearing below is skipped; the handler is then responsible for expiring caches.
      if (FormsManager.UserVersionChanged != null)
        FormsManager.UserVersionChanged(this, args);

      // Checked after the event is raised, so a handler subscribed for the first time is already
      // in the invocation list this check reads.
      if (IsKnownCacheHandlerSubscribed())
        return;

      switch (args.ObjectType)
      {
        case ObjectType.Form:
        case ObjectType.State:
        case ObjectType.View:
          switch (args.ChangeType)
          {
            case ChangeType.Deploy:
            case ChangeType.Delete:
            case ChangeType.CheckIn:
            case ChangeType.CheckOut:
            case ChangeType.UndoCheckOut:
              //clear cache but only the UserVersion dependent items
              //this is regardless of if there is an event handler subscribed to this event

              #region Ensure FormsClient alignment

              EnsureFormsClient();

              #endregion
              // Translation caches are cleared on the server when the feature check allows. That
              // is an extra session call, and it can throw after subscribers have already been
              // notified.
              if (ManagementFeatures.UserTranslationEnabled())
                this.ClearTranslationCaches();

              // The forms client is expired before the local management cache; both steps run for
              // each qualifying change.
              ExpireClientUserVersions();
              SourceCode.Forms.Management.Caching.Cache.ExpireUserVersions();

              break;
          }
          break;
        // Control type changes clear only the control type cache; user versions are left alone.
        case ObjectType.ControlType:
          switch (args.ChangeType)
          {
            case ChangeType.Create:
            case ChangeType.Delete:
            case ChangeType.Save:
              //clear controltypes cache
              //this is regardless of if there is an event handler subscribed to this event
              SourceCode.Forms.Management.Caching.Cache.ControlTypes.Clear();
              break;
          }
          break;
      }
    }

    /// <summary>
    /// Scans the event's invocation list for a handler whose declaring type's full name starts with
    /// a known prefix. A positive result is kept for the process and not revisited even if that
    /// handler later unsubscribes. A negative result is stored but checked again next time, so a
    /// later subscription is still detected.
    /// </summary>
    private static bool IsKnownCacheHandlerSubscribed()
    {
      if (_isKnownCacheHandlerSubscribed.HasValue
          && _isKnownCacheHandlerSubscribed.Value == true)
        return _isKnownCacheHandlerSubscribed.Value;

      _isKnownCacheHandlerSubscribed = false;

      if (FormsManager.UserVersionChanged != null)
      {
        foreach (Delegate del in FormsManager.UserVersionChanged.GetInvocationList())
        {
          if (del.Method != null && del.Method.DeclaringType != null)
          {
            foreach (string handler in _knownCacheHandlers)
            {
              // A prefix match also accepts nested or similarly named types whose full name begins
              // with the listed name.
              if (del.Method.DeclaringType.FullName.StartsWith(handler))
              {
                _isKnownCacheHandlerSubscribed = true;
                return (bool)_isKnownCacheHandlerSubscribed;
              }
            }
          }
        }
      }
      return (bool)_isKnownCacheHandlerSubscribed;
    }

    /// <summary>
    /// Event data is only built when someone is subscribed.
    /// </summary>
    private void OnUserSettingChanged(string userFqn, SettingType type, Guid context, string name, string value)
    {
      if (FormsManager.UserSettingChanged != null)
      {
        UserSettingChangedEventArgs.SettingInfo info = new UserSettingChangedEventArgs.SettingInfo()
        {
          SettingType = type,
          Context = context,
          Name = name,
          Value = value
        };

        FormsManager.UserSettingChanged(this, new UserSettingChangedEventArgs(userFqn, info));
      }
    }

    #endregion

    #region FormsClient support

    /// <summary>
    /// Ensures that 'SourceCode.Forms.Client.FormsClient' reacts to changes triggered by SourceCode.Forms.Management.FormsManager.
    /// </summary>
    /// <remarks>
    /// Can only work if the assembly containing SourceCode.Forms.Client.FormsClient was loaded.
    /// Also, expects the internal static property "UserVersionCacheEnabled" to be "true" before the entry is assumed to be valid.
    /// </remarks>
    internal static void EnsureFormsClient()
    {
      if (FormsManager.UserVersionChanged != null)  // An event handler is already available, with greater flexibility...
        return;
      if (_isClientEnsured)                         // The client was already ensured...
        return;

      // Scans only assemblies already loaded in the current AppDomain, and is reached only when no
      // UserVersionChanged subscriber exists. When the client assembly is absent, or its type or
      // enabled flag is missing or false, nothing is cached and the scan repeats on the next
      // qualifying change.
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (assembly.FullName.StartsWith(CLIENT_ASSEMBLY + ","))  // Fully qualified names include the version, public token, etc, so assume that if the assembly name is correct, the class is in this assembly...
        {
          Type formsClientType = assembly.GetType(FORMS_CLIENT_TYPE);
          if (formsClientType == null)
            break;

          PropertyInfo prop = formsClientType.GetProperty(FORMSCLIENT_USERVERSIONCACHEENABLED_PROPERTY_NAME, FORMS_CLIENT_BINDING_ATTR);
          if (prop == null || !(bool)prop.GetValue(null, null))
            break;

          // The method lookup may return null. _isClientEnsured is still set, and
          // ExpireClientUserVersions then does nothing.
          _clientOnUserVersionChangedMethod = formsClientType.GetMethod(FORMSCLIENT_ONUSERVERSIONCHANGED_METHOD_NAME, FORMS_CLIENT_BINDING_ATTR);

          _isClientEnsured = true;
          return;
        }
      }
    }

    /// <summary>
    /// Invokes the cached static method with no arguments; exceptions thrown inside it surface
    /// wrapped in TargetInvocationException.
    /// </summary>
    private static void ExpireClientUserVersions()
    {
      if (_clientOnUserVersionChangedMethod != null)
        _clientOnUserVersionChangedMethod.Invoke(null, null);
    }

    #endregion

    #region Dispose

    public void Dispose()
    {
      // GC.SuppressFinalize has no effect on behaviour here beyond telling the runtime not to
      // finalize this instance.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Marks the manager disposed and drops the connection and cached user. A repeated call repeats
    /// the same assignments, and the disposing flag is not consulted.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!this._isDisposed)
      {
        this._isDisposed = true;
      }

      // release reference to peer object before this object go out of scope
      this.Connection = null;

      // With _user cleared and Connection null, the User property returns null after disposal.
      this._user = null;
    }

    #endregion

    #region Properties

    public bool IsDisposed
    {
      get { return this._isDisposed; }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// StackTrace(1) skips this helper's own frame, so the trace starts at the calling API method.
    /// It returns null when client stack capture is off.
    /// </summary>
    private string GetStackTrace()
    {
      return FormsManager.ClientStackEnabled == false ? null : new StackTrace(1).ToString();
    }

    #endregion

    #region Events

    /// <summary>
    /// Exactly one of Names or Guids is set, depending on the constructor; both stay null for the
    /// two-argument one.
    /// </summary>
    public class UserVersionChangedEventArgs : EventArgs
    {
      public UserVersionChangedEventArgs(ChangeType changeType, ObjectType objectType)
      {
        ChangeType = changeType;
        ObjectType = objectType;
      }

      public UserVersionChangedEventArgs(ChangeType changeType, ObjectType objectType, IEnumerable<string> names)
        : this(changeType, objectType)
      {
        Names = names;
      }

      public UserVersionChangedEventArgs(ChangeType changeType, ObjectType objectType, string name)
        : this(changeType, objectType)
      {
        Names = new string[] { name };
      }

      public UserVersionChangedEventArgs(ChangeType changeType, ObjectType objectType, IEnumerable<Guid> guids)
        : this(changeType, objectType)
      {
        Guids = guids;
      }

      public UserVersionChangedEventArgs(ChangeType changeType, ObjectType objectType, Guid guid)
        : this(changeType, objectType)
      {
        Guids = new Guid[] { guid };
      }

      public ChangeType ChangeType { get; private set; }
      public ObjectType ObjectType { get; private set; }
      public IEnumerable<string> Names { get; private set; }
      public IEnumerable<Guid> Guids { get; private set; }
    }

    /// <summary>
    /// Carries the user FQN and a SettingInfo whose setters are internal, so only this assembly
    /// fills them.
    /// </summary>
    public class UserSettingChangedEventArgs : EventArgs
    {
      public UserSettingChangedEventArgs(string userFqn, SettingInfo setting)
      {
        this.UserFqn = userFqn;
        this.Setting = setting;
      }

      public string UserFqn { get; private set; }

      public SettingInfo Setting { get; private set; }

      public class SettingInfo
      {
        public string Name { get; internal set; }
        public SettingType SettingType { get; internal set; }
        public Guid Context { get; internal set; }
        public string Value { get; internal set; }
      }
    }

    /// <summary>
    /// Unspecified is 0 and the rest number upward in declaration order, so inserting a member
    /// shifts the values after it.
    /// </summary>
    public enum ChangeType
    {
      Unspecified = 0,
      Create,
      Deploy,
      Delete,
      CheckIn,
      CheckOut,
      UndoCheckOut,
      Save,
      // Translation changes, which the forms site's cache control clears its translations on.
      TranslationAdd,
      TranslationChange,
      TranslationDelete,
    }

    /// <summary>
    /// Unspecified is 0. Only Form, State, View and ControlType have cache handling in
    /// OnUserVersionChanged(args); the others only notify subscribers.
    /// </summary>
    public enum ObjectType
    {
      Unspecified = 0,
      Form,
      State,
      View,
      ControlType,
      Font,
      Function,
      ValidationPattern,
      FormattingPattern,
      StyleProfile,
    }

    #endregion
  }
}
