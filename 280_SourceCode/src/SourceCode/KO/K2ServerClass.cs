/*
 * Hosts a workflow server inside a host server process, with all of its state in static fields.
 * Init reads the host's contexts and the K2Server.setup section, builds thread pools and plug-in
 * views, services and communication front ends, opens the workflow database, and then starts a
 * ServerMonitor. When that monitor raises ThisServerRunning, OnThisServerRunning starts the IPC
 * and async pools, fills the caches and queues the loading of running processes. Frames from the
 * front ends reach Receive, which queues EvlaRix.AnalyzePacket on the worker pool. Process code
 * runs in per-process AppDomains kept in a locked, reference-counted table. The SourceCode.KO
 * types are remotable lists that Save and Load write to an ArchiveX as a count followed by
 * entries.
 */
using System;
using SourceCode.Logging;
using SourceCode.Hosting.Server.Interfaces;
using System.Collections;
using SourceCode.Workflow.Runtime;
using System.Threading;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;
using SourceCode.Licensing;

/// <summary>
/// Instance methods write to static fields, so every K2Server object in the process shares one set
/// of settings, pools, front ends and AppDomains.
/// </summary>
public class K2Server : SourceCode.Hosting.Server.Interfaces.IHostableServer
{
	#region Static Fields

	/// <summary>
	/// Read from the MakeUseOfLeases setting. Activities.InitializeLifetimeService uses it to
	/// choose between the default remoting lease and no lease at all.
	/// </summary>
	public static bool m_MakeUseOfLeases;
	public static bool m_UseWorklistQueryHints;
	internal static bool m_PerfMonCountersEnable;
	/// <summary>
	/// In milliseconds, defaulting to 5000. It is copied to K2PerfMon.UpdateInterval only when
	/// PerformanceCounters is enabled.
	/// </summary>
	internal static int m_PerfMonCountersInterval;
	internal static bool m_bService;
	internal static bool m_bRunning;
	/// <summary>
	/// Set to true once the database, the caches of Init and the unload timer are ready, which is
	/// before the monitor has started. Unload clears it again.
	/// </summary>
	internal static bool m_bInitialized;
	internal static int m_Processors;
	internal static int m_ProcessorConfig;
	internal static int m_Port;
	internal static int m_IPCRetryCount;
	internal static int m_IPCRetryInterval;
	/// <summary>
	/// In minutes. It serves as both the unload timer period (multiplied by 60000 for milliseconds)
	/// and the idle time after which an unreferenced AppDomain is dropped. For example, 10 gives a
	/// 600000 ms period.
	/// </summary>
	internal static int m_AppDomainUnloadInterval;
	internal static bool m_IPCAudit;
	internal static bool m_ProcessAdminAcc;
	internal static bool m_ThresholdPoliciesEnabled;
	internal static int m_DefaultProcInstCount;
	internal static int m_DefaultActInstCount;
	internal static bool m_Suppress24411Enable;
	internal static bool m_Anonymous;
	internal static bool m_NativeUserManager;
	internal static bool m_bDebug;
	internal static bool m_bManagedUserForWorklist;
	internal static bool m_bManagedGroupForWorklist;
	internal static bool m_bSvrEventSucRule;
	internal static bool m_bIPCEventSucRule;
	internal static int m_SqlMaxDopWorklist;
	/// <summary>
	/// When false, AppDomainGet and AppDomainUnload map every process id to key 0, so all processes
	/// share the domain "Proc0". AppDomainFinish then does nothing.
	/// </summary>
	internal static bool m_bUseDomains;
	internal static bool m_AsyncEnabled;
	internal static bool m_IPCAsyncEnabled;
	internal static bool m_IPCExpireOnDelete;
	/// <summary>
	/// Read from IPCThreadIntervalSeconds, so the value is in seconds with a default of 30.
	/// </summary>
	internal static int m_IPCThreadInterval;
	internal static int m_HostServerID;
	internal static bool m_IsPartOfDomain;
	internal static bool m_IsFallbackEnabled;
	internal static int m_ServerDownTimeout;

	internal static string m_ConStr = null;
	internal static string m_LogConStr = null;
	internal static string m_HostedFolder = null;
	internal static string m_WorkingFolder = null;
	internal static string m_Folder = null;
	internal static string m_ComputerName = null;
	internal static string m_ServerName = null;
	internal static int m_ServerID = 0;
	internal static System.ValueType m_LicenseID = null;
	internal static TimeSpan m_DefaultProcInstTimespan = default(TimeSpan);
	internal static TimeSpan m_DefaultActInstTimespan = default(TimeSpan);
	internal static SourceCode.Hosting.Server.Interfaces.DelegationContext m_DelegationContext = default(SourceCode.Hosting.Server.Interfaces.DelegationContext);
	internal static string m_UMName = null;
	internal static string m_UMAssembly = null;
	internal static string m_UMType = null;
	internal static string m_UMData = null;
	internal static string m_Principal = null;
	internal static string m_Version = null;
	internal static string m_NLBName = null;
	internal static string m_DefaultDomain = null;
	internal static string m_DefaultProcViewName = null;
	/// <summary>
	/// The worker pool is started in Init, because Receive queues onto it as soon as the front ends
	/// run. The IPC and async pools are only created in Init and are started later by
	/// OnThisServerRunning.
	/// </summary>
	internal static SourceCode.Workflow.Runtime.IK2ThreadPool m_WorkerThreadPool = null;
	internal static SourceCode.Workflow.Runtime.IK2ThreadPool m_IPCThreadPool = null;
	internal static SourceCode.Workflow.Runtime.IK2ThreadPool m_AsyncThreadPool = null;
	internal static SourceCode.KO.ServerMonitor m_ServerMonitor = null;
	/// <summary>
	/// These setup nodes are kept so that OnThisServerRunning can pass them to Start long after
	/// Init has finished reading the section.
	/// </summary>
	internal static XmlNode m_AsyncThreadPoolSetup = null;
	internal static XmlNode m_IPCThreadPoolSetup = null;
	/// <summary>
	/// With ThreadStatic, each thread sees its own value. The null initializer has no effect on
	/// other threads, which start with null anyway.
	/// </summary>
	[ThreadStatic]
	internal static WindowsImpersonationContext m_ServerImpersonationContext = null;
	internal static string m_DefaultPlatform = null;
	internal static SourceCode.KO.AvailabilityZones.AvailabilityServer m_AVZones = null;
	internal static string m_ffilter = null;
	internal static SourceCode.Logging.Logger m_SCLogger = null;
	internal static SourceCode.Workflow.Logger.IWorkflowLogger m_WorkflowLogger = null;
	internal static Guid m_EnvironmentID = default(Guid);
	/// <summary>
	/// Init assigns every license returned for this type in turn, so the one left is the last one
	/// enumerated, or null if there are none.
	/// </summary>
	internal static SourceCode.Licensing.K2License m_License = null;
	internal static SourceCode.Hosting.Server.Interfaces.IConfigurationManager m_configManager = null;
	internal static SourceCode.Hosting.Server.Interfaces.IHostableService m_LicenseService = null;
	internal static SourceCode.Hosting.Server.Interfaces.ILicenseManager m_licenseManager = null;
	internal static SourceCode.Hosting.Server.Interfaces.IServiceMarshalling m_SvcContext = null;
	internal static SourceCode.Hosting.Server.Interfaces.IServerMarshaling m_SvrContext = null;
	internal static SourceCode.Hosting.Server.Interfaces.ISecurityManager m_SecurityManager = null;
	internal static SourceCode.Hosting.Server.Interfaces.IIdentityService m_IdentityService = null;
	internal static SourceCode.Threading.K2ProcInstManager m_ProcInstManager = null;
	internal static SourceCode.Threading.K2ProcManager m_ProcManager = null;
	/// <summary>
	/// Filled lazily by GetAdminUserFQN and then kept for the life of the process.
	/// </summary>
	internal static SourceCode.Hosting.Server.Interfaces.FQName m_AdminUserFQN = null;
	/// <summary>
	/// Keyed by each view's Name attribute. A later view with the same name replaces the earlier
	/// one.
	/// </summary>
	internal static Dictionary<string, SourceCode.Workflow.Runtime.IK2View> m_ProcessViews = new Dictionary<string, SourceCode.Workflow.Runtime.IK2View>();
	/// <summary>
	/// Maps a process id (int) to a K2AppDomain. AppDomainGet, AppDomainFinish, AppDomainUnload and
	/// CheckAppDomainLifetime all read or change it only while holding Monitor on this table.
	/// </summary>
	internal static Hashtable m_AppDomains = new Hashtable();
	internal static List<SourceCode.Workflow.Runtime.IK2Communication> m_Communications = new List<SourceCode.Workflow.Runtime.IK2Communication>();
	/// <summary>
	/// Filled from the Extenders/Extender nodes in Init. Each new AppDomain's manager receives this
	/// list through LoadExtenders.
	/// </summary>
	internal static List<Extender> m_Extenders = new List<Extender>();
	internal static List<SourceCode.Workflow.Runtime.IK2Service> m_Services = new List<SourceCode.Workflow.Runtime.IK2Service>();

	#endregion
	/// <summary>
	/// Set from the ExternalSecurityLabel setting during Init; it stays null before Init runs.
	/// </summary>
	public static string m_ExternalSecurityLabelName = null;
	#region IHostable Members

	/// <summary>
	/// Accepts the key pair and does nothing with it.
	/// </summary>
	public virtual void RegisterRSAKeyPair(string KeyPairXML, int KeyLength)
	{
	}

	public virtual void RegisterSession(string SessionKey)
	{
		m_SCLogger.ThrowLogMessage("K2Server.RegisterSession", 28008, null);	// Server does not implement Server Marshaling
	}

	public virtual bool RequiresAuthenticaton()
	{
		return true;	// OK, we need authentication so that we can Logon anonymously or using a token
	}

	public void ManagedUsersForWorklist(bool enable)
	{
		m_bManagedUserForWorklist = enable;
	}

	/// <summary>
	/// WindowsIdentity.Impersonate(IntPtr.Zero) makes the thread run as the process account, so
	/// EvlaRix checks the user under the server's identity. Undo then returns the thread to the
	/// caller's identity. VerifyExportUser and VerifyImpersonationRights follow the same pattern.
	/// </summary>
	public bool VerifyAdminUser(string userfqn)
	{
		bool bResult = false;

		// Impersonate Server
		WindowsImpersonationContext impersonationContext = null;
		try
		{
			// Impersonate Thread
			impersonationContext = WindowsIdentity.Impersonate(System.IntPtr.Zero);

			bResult = EvlaRix.VerifyAdminUser(userfqn);
		}
		finally
		{
			// Revert Server
			impersonationContext.Undo();

			// Close Context
			if (impersonationContext != null)
				impersonationContext.Dispose();
		}

		return bResult;
	}

	public bool VerifyExportUser(string userfqn)
	{
		bool bResult = false;

		// Impersonate Server
		WindowsImpersonationContext impersonationContext = null;
		try
		{
			// Impersonate Thread
			impersonationContext = WindowsIdentity.Impersonate(System.IntPtr.Zero);

			bResult = EvlaRix.VerifyExportUser(userfqn);
		}
		finally
		{
			// Revert Server
			impersonationContext.Undo();

			// Close Context
			if (impersonationContext != null)
				impersonationContext.Dispose();
		}

		return bResult;
	}

	public bool VerifyImpersonationRights(string userfqn)
	{
		bool bResult = false;

		// Impersonate Server
		WindowsImpersonationContext impersonationContext = null;
		try
		{
			// Impersonate Thread
			impersonationContext = WindowsIdentity.Impersonate(System.IntPtr.Zero);

			bResult = EvlaRix.VerifyImpersonationRights(userfqn);
		}
		finally
		{
			// Revert Server
			impersonationContext.Undo();

			// Close Context
			if (impersonationContext != null)
				impersonationContext.Dispose();
		}

		return bResult;
	}

	/// <summary>
	/// Returns null until Init has run, because the logger is taken from the host only there.
	/// </summary>
	public static Logger GetLogger()
	{
		return m_SCLogger;
	}

	#endregion

	#region Public Events

	/// <summary>
	/// Raised by RaiseException after the exception has been logged.
	/// </summary>
	public static event ExceptionDelegate OnException;

	public static event MessageDelegate OnMessage;

	#endregion

	#region Public Static Properties

	/// <summary>
	/// Indicates whether the Host Server Machine is part of a domain or not.
	/// </summary>
	public static bool IsPartOfDomain
	{
		get
		{
			return m_IsPartOfDomain;
		}
	}

	/// <summary>
	/// Indicates whether the Fallback functionality is enabled or not.
	/// </summary>
	public static bool IsFallbackEnabled
	{
		get
		{
			return m_IsFallbackEnabled;
		}
	}

	#endregion

	#region Protected Methods

	/// <summary>
	/// Registered by Init as the Receive handler of every communication. One ClientConnection is
	/// cached in the connection's Data under "ClientConnection", so each frame from the same
	/// connection reuses that object. The connection, buffer and target byte are written onto it,
	/// and then EvlaRix.AnalyzePacket is queued on the worker pool with it.
	/// </summary>
	protected void Receive(IK2Connection con, byte Target, byte[] buf)
	{
		ClientConnection m_conn;
		object conn = con.Data["ClientConnection"];	// if we get an "ArgumentOutOfRangeException" exception here, then you have to make sure that all IK2SvrDataXXX classes derive from "MarshalByRefObject"
		if (conn != null)
			m_conn = (ClientConnection)conn;
		else
		{
			m_conn = new ClientConnection();
			con.Data["ClientConnection"] = m_conn;
		}
		m_conn.m_Connection = con;
		m_conn.m_RecvBuf = buf;
		m_conn.m_Target = Target;
		m_WorkerThreadPool.QueueUserWorkItem(EvlaRix.AnalyzePacket, m_conn);
	}

	/// <summary>
	/// Subscribed to each communication's DecrementConcurrentConnections event; the body is empty.
	/// </summary>
	protected void DecrementConcurrentConnections()
	{
	}

	/// <summary>
	/// Subscribed to each communication's IncrementBytesSent event; the body is empty.
	/// </summary>
	protected void IncrementBytesSent(long bytes)
	{
	}

	/// <summary>
	/// The comparison ignores case. "Low" gives BelowNormal, "High" gives AboveNormal, and
	/// "Normal", any other text or null gives Normal. For example, "HIGH" gives AboveNormal.
	/// </summary>
	protected ThreadPriority GetPriority(string priority)
	{
		if (string.Compare(priority, "Normal", true) == 0)
			return ThreadPriority.Normal;
		else if (string.Compare(priority, "Low", true) == 0)
			return ThreadPriority.BelowNormal;
		else if (string.Compare(priority, "High", true) == 0)
			return ThreadPriority.AboveNormal;
		else
			return ThreadPriority.Normal;
	}

	#endregion

	#region Public Constructors

	/// <summary>
	/// All state is set by Init rather than here.
	/// </summary>
	public K2Server()
	{
	}

	/// <summary>
	/// Starts the workflow server inside the host server: the host's contexts, the settings of
	/// the K2Server section of K2Server.setup beside the host, the thread pools, the network front
	/// ends (which receive client frames from then on), the caches, then the workflow database
	/// (the WorkflowServerDB and LogServerDB connection strings of the host's configuration) and
	/// this server's settings in it. It is initialized when all of that is done; until then
	/// clients are told so. Running work starts when the load-balanced server manager reports this
	/// server running.
	/// </summary>
	public void Init(IServiceMarshalling SvcContext, IServerMarshaling SvrContext)
	{
		m_SvcContext = SvcContext;
		m_SvrContext = SvrContext;
		// The logger is fetched first because every later step reports failures and messages
		// through m_SCLogger.
		m_SCLogger = (Logger)SvcContext.GetHostedService("SourceCode.Logging.Logger");
		m_configManager = SvcContext.GetConfigurationManagerContext();
		m_SecurityManager = SvcContext.GetSecurityManagerContext();
		m_licenseManager = SvcContext.GetLicenseManagerContext();
		m_IdentityService = (IIdentityService)SvcContext.GetHostedService(typeof(IIdentityService));
		m_SCLogger.LogMessage("K2Server.Init", 15L, new string[] { "Starting K2Server" });

		// The execution path is used for K2Server.setup, the "Work" folder path and the
		// ApplicationBase of every process AppDomain.
		m_Folder = m_configManager.AssemblyExecutionPath;
		m_HostedFolder = m_Folder;
		m_WorkingFolder = Path.Combine(m_Folder, "Work");
		m_ComputerName = Environment.MachineName;
		m_ServerName = m_ComputerName;
		m_Port = m_configManager.Port;
		m_bService = m_configManager.IsRunningAsService();
		m_DelegationContext = m_SecurityManager.GetDelegationContextValue();
		foreach (SourceCode.Licensing.K2License license in m_licenseManager.GetLicenses(GetType().FullName).Values)
			m_License = license;

		XmlNode setup = SetupReader.GetConfigSection(Path.Combine(m_Folder, "K2Server.setup"), "K2Server");
		m_MakeUseOfLeases = SetupReader.GetBool(setup, "Settings", "MakeUseOfLeases", false);
		m_bUseDomains = SetupReader.GetBool(setup, "Settings", "UseDomains", false);
		m_AppDomainUnloadInterval = SetupReader.GetInt(setup, "Settings", "AppDomainUnloadMinutes", 10);
		m_DefaultPlatform = SetupReader.GetString(setup, "Settings", "DefaultPlatform", "ASP");
		m_DefaultDomain = SetupReader.GetString(setup, "Settings", "DefaultDomain", Environment.UserDomainName);
		m_Principal = SetupReader.GetString(setup, "Settings", "Principal", Environment.UserDomainName + "\\" + Environment.UserName);
		m_DefaultProcViewName = SetupReader.GetString(setup, "Settings", "DefaultProcessView", "Default");
		m_ExternalSecurityLabelName = SetupReader.GetString(setup, "Settings", "ExternalSecurityLabel", "K2");
		m_AsyncEnabled = SetupReader.GetBool(setup, "Settings", "AsyncEnabled", true);
		m_IPCAsyncEnabled = SetupReader.GetBool(setup, "Settings", "IPCAsyncEnabled", true);
		m_IPCExpireOnDelete = SetupReader.GetBool(setup, "Settings", "IPCExpireOnDelete", false);
		m_IPCThreadInterval = SetupReader.GetInt(setup, "Settings", "IPCThreadIntervalSeconds", 30);
		m_ServerDownTimeout = SetupReader.GetInt(setup, "Settings", "ServerDownTimeoutMinutes", 5);
		m_SqlMaxDopWorklist = SetupReader.GetInt(setup, "Settings", "SqlMaxDopWorklist", 0);
		m_UseWorklistQueryHints = SetupReader.GetBool(setup, "Settings", "UseWorklistQueryHints", false);
		m_ThresholdPoliciesEnabled = SetupReader.GetBool(setup, "Settings", "ThresholdPoliciesEnabled", false);
		m_PerfMonCountersEnable = SetupReader.GetBool(setup, "Settings", "PerformanceCounters", false);
		m_PerfMonCountersInterval = SetupReader.GetInt(setup, "Settings", "PerformanceCountersInterval", 5000);
		m_IsPartOfDomain = SetupReader.GetBool(setup, "Settings", "PartOfDomain", false);
		m_IsFallbackEnabled = SetupReader.GetBool(setup, "Settings", "FallbackEnabled", false);

		// These three run before any communication is started, so no client frame is handled
		// before the error file, local authentication and EvlaRix are set up.
		K2ErrorFile.Init();
		LocalAuthenticate.Init();
		EvlaRix.Init(new DataService(), SvcContext, SvrContext);
		m_WorkflowLogger = new SourceCode.Workflow.Logger.WorkflowLogger(m_SCLogger);
		m_ProcManager = new SourceCode.Threading.K2ProcManager();
		m_ProcInstManager = new SourceCode.Threading.K2ProcInstManager();

		// The worker pool is started here because Receive queues packets on it as soon as the
		// front ends below start.
		m_WorkerThreadPool = CreatePlugIn<IK2ThreadPool>(setup.SelectSingleNode("WorkerThreadPool"));
		m_WorkerThreadPool.Start(setup.SelectSingleNode("WorkerThreadPool"));
		m_IPCThreadPoolSetup = setup.SelectSingleNode("IPCThreadPool");
		// Only created here. The node is saved so that OnThisServerRunning can start the pool once
		// the server is reported running.
		m_IPCThreadPool = CreatePlugIn<IK2ThreadPool>(m_IPCThreadPoolSetup);
		m_AsyncThreadPoolSetup = setup.SelectSingleNode("AsyncThreadPool");
		m_AsyncThreadPool = CreatePlugIn<IK2ThreadPool>(m_AsyncThreadPoolSetup);

		// Each Extender node is copied into an Extender record. These records are loaded into
		// every AppDomain when AppDomainGet creates it.
		foreach (XmlNode node in setup.SelectNodes("Extenders/Extender"))
			m_Extenders.Add(new Extender { m_Name = SetupReader.GetString(node, null, "Name"), m_Assembly = SetupReader.GetString(node, null, "Assembly"), m_Type = SetupReader.GetString(node, null, "Type"), m_Data = SetupReader.GetString(node, null, "Data") });
		foreach (XmlNode node in setup.SelectNodes("Views/View"))
			m_ProcessViews[SetupReader.GetString(node, null, "Name")] = CreatePlugIn<IK2View>(node);
		foreach (XmlNode node in setup.SelectNodes("Services/Service"))
		{
			// Each service is started before it is added. One whose Start throws is not added to
			// m_Services, so Unload will not stop it.
			IK2Service service = CreatePlugIn<IK2Service>(node);
			service.Start(node);
			m_Services.Add(service);
		}
		foreach (XmlNode node in setup.SelectNodes("Communications/Communication"))
		{
			IK2Communication communication = CreatePlugIn<IK2Communication>(node);
			// The handlers are attached before Start, so frames that arrive right after the front
			// end starts already reach Receive.
			communication.Receive += Receive;
			communication.DecrementConcurrentConnections += DecrementConcurrentConnections;
			communication.IncrementBytesSent += IncrementBytesSent;
			communication.Start(node, m_SCLogger);
			m_Communications.Add(communication);
		}

		// Both names are looked up in the host process's application configuration. A missing one
		// is reported through ThrowLogMessage.
		m_ConStr = GetConnectionString("WorkflowServerDB");
		m_LogConStr = GetConnectionString("LogServerDB");
		K2Sql.Init(m_ConStr, m_LogConStr);
		// Server settings are looked up by this machine's name. If the name is not found, Init is
		// stopped with a logged error before the timer and monitor start.
		if (!K2Sql.LoadServerSettings(m_ServerName))
			m_SCLogger.ThrowLogMessage("K2Server.Init", 1L, new string[] { "The workflow database has no server named " + m_ServerName });
		m_AVZones = new SourceCode.KO.AvailabilityZones.AvailabilityServer();
		m_AVZones.Init(m_ConStr);
		if (m_PerfMonCountersEnable)
		{
			K2PerfMon.UpdateInterval = m_PerfMonCountersInterval;
			K2PerfMon.Init();
		}

		// With the default of 10 minutes, the timer fires every 600000 ms. CheckAppDomainLifetime
		// stops and restarts it around each run.
		m_AppDomainTimer = new System.Timers.Timer(m_AppDomainUnloadInterval * 60000);
		m_AppDomainTimer.Elapsed += CheckAppDomainLifetime;
		m_AppDomainTimer.Start();
		m_bInitialized = true;

		// The handler is attached before Start, so the first ThisServerRunning notification is not
		// missed.
		m_ServerMonitor = new SourceCode.KO.ServerMonitor(SvcContext);
		m_ServerMonitor.ThisServerRunning += OnThisServerRunning;
		m_ServerMonitor.Start();
		// Set as soon as the monitor is started, even though OnThisServerRunning may not have run
		// yet.
		m_bRunning = true;
	}

	/// <summary>
	/// Stops what Init started, the front ends first so no new work arrives.
	/// </summary>
	public void Unload()
	{
		// The front ends are stopped first so no new frames are queued while services and pools
		// shut down. The pools are stopped last, in reverse order of creation.
		foreach (IK2Communication communication in m_Communications)
			communication.Stop();
		m_Communications.Clear();
		foreach (IK2Service service in m_Services)
			service.Stop();
		m_Services.Clear();
		if (m_ServerMonitor != null)
		{
			m_ServerMonitor.ThisServerRunning -= OnThisServerRunning;
			m_ServerMonitor.Dispose();
			m_ServerMonitor = null;
		}
		if (m_AppDomainTimer != null)
		{
			m_AppDomainTimer.Dispose();
			m_AppDomainTimer = null;
		}
		// The array may hold nulls if Init stopped early, so each pool is checked before Stop is
		// called.
		foreach (IK2ThreadPool pool in new IK2ThreadPool[] { m_AsyncThreadPool, m_IPCThreadPool, m_WorkerThreadPool })
			if (pool != null)
				pool.Stop();
		m_bInitialized = false;
		m_bRunning = false;
	}

	/// <summary>
	/// Creates the plug-in a setup node names by its Assembly and Type attributes; one that is
	/// itself a hostable type gets the host's contexts.
	/// </summary>
	private static T CreatePlugIn<T>(XmlNode node)
	{
		// The assembly is loaded by its Assembly attribute, and the Type attribute is matched
		// case-sensitively. CreateInstance returns null when the type is missing, and that case is
		// reported. The type needs a public parameterless constructor.
		object instance = Assembly.Load(SetupReader.GetString(node, null, "Assembly")).CreateInstance(SetupReader.GetString(node, null, "Type"), false);
		if (instance == null)
			m_SCLogger.ThrowLogMessage("K2Server.Init", 1L, new string[] { "The type " + SetupReader.GetString(node, null, "Type") + " of " + node.Name + " was not found" });
		// Plug-ins that also implement IHostableType get the host's contexts before Init calls
		// Start on them. The final cast throws if the instance is not a T.
		IHostableType hostable = instance as IHostableType;
		if (hostable != null)
			hostable.Init(m_SvcContext, m_SvrContext);
		return (T)instance;
	}

	private static string GetConnectionString(string name)
	{
		// Reads the ConnectionStrings section of the host's .config file.
		System.Configuration.ConnectionStringSettings settings = System.Configuration.ConfigurationManager.ConnectionStrings[name];
		if (settings == null)
			m_SCLogger.ThrowLogMessage("K2Server.Init", 1L, new string[] { "The host server configuration has no connection string named " + name });
		return settings.ConnectionString;
	}
	#endregion

	#region ThirdCase
	#region Protected Static Fields

	protected static System.Timers.Timer m_AppDomainTimer = null;

	#endregion

	#region Protected Static Methods

	/// <summary>
	/// The timer is stopped for the whole run so two runs never overlap. Under the table lock, the
	/// method finds domains with m_RefCount 0 whose last access is at least
	/// m_AppDomainUnloadInterval minutes old, marks them, and removes them. It unloads them after
	/// releasing the lock. For example, with an interval of 10, a domain idle for 12 minutes is
	/// unloaded and one idle for 8 minutes waits for the next run.
	/// </summary>
	protected static void CheckAppDomainLifetime(object sender, System.Timers.ElapsedEventArgs e)
	{
		ArrayList domainsToUnload = null, domainsNotToUnload = null;
		string[] msg;
		K2AppDomain domain = null;

		m_AppDomainTimer.Stop();
		try
		{
			domainsToUnload = new ArrayList();
			domainsNotToUnload = new ArrayList();
			Monitor.Enter(m_AppDomains);
			try
			{
				// finding all appdomains that need to be removed
				foreach (int procid in m_AppDomains.Keys)
				{
					domain = (K2AppDomain)m_AppDomains[procid];
					if (domain != null && domain.m_RefCount == 0)
					{
						var time = DateTime.Now.Subtract(domain.m_LastAccess);
						if (time.TotalMinutes >= m_AppDomainUnloadInterval)
						{
							if (domainsToUnload == null)
								domainsToUnload = new ArrayList();
							domainsToUnload.Add(procid);
							domain.m_Unloading = true;	// make this available to signal others
						}
					}
				}

				// removing all appdomains that need to be removed
				if (domainsToUnload != null)
				{
					// The loop runs backwards because the finally block removes entry index. Going
					// from the end means that removal never shifts an entry that has not been
					// visited yet.
					for (var index = domainsToUnload.Count - 1; index >= 0; --index)
						try
						{
							// remove this one
							var porcid = (int)domainsToUnload[index];
							var appdomain = (K2AppDomain)m_AppDomains[porcid];
							m_AppDomains.Remove(porcid);

							// add it to the not-to-unload-list
							if (domainsNotToUnload == null)
								domainsNotToUnload = new ArrayList();
							// This list collects the AppDomain objects that the loop after the
							// lock unloads.
							domainsNotToUnload.Add(appdomain.m_Domain);
						}
						catch (Exception excep)
						{
							msg = new string[1];
							msg[0] = excep.Message;
							m_SCLogger.LogExceptionMsg("K2Server.CheckAppDomainLifetime", 1, msg, excep);
						}
						finally
						{
							// forget it anyway, although an exception occured we will not need to remove it again
							domainsToUnload.RemoveAt(index);
						}
				}
			}
			finally
			{
				Monitor.Exit(m_AppDomains);
			}

			// unload appdomains outside critical section (this may take a while, we don't want to block all threads in the meantime)
			for (var index = domainsNotToUnload.Count - 1; index >= 0; --index)
				try
				{
					var appdomain = (AppDomain)domainsNotToUnload[index];
					// A failed Unload is logged and the loop goes on with the remaining domains.
					// The entry is dropped either way.
					AppDomain.Unload(appdomain);
				}
				catch (Exception excep)
				{
					msg = new string[1];
					msg[0] = excep.Message;
					m_SCLogger.LogExceptionMsg("K2Server.CheckAppDomainLifetime", 1, msg, excep);
				}
				finally
				{
					// forget it anyway, although an exception occured we will not need to unload it again
					domainsNotToUnload.RemoveAt(index);
				}

			domainsToUnload = null;
			domainsNotToUnload = null;
		}
		catch (Exception excep)
		{
			msg = new string[1];
			msg[0] = excep.Message.ToString();
			m_SCLogger.LogExceptionMsg("K2Server.CheckAppDomainLifetime", 1, msg, excep);
		}
		finally
		{
			// Restarting in finally keeps the periodic check alive even when a run fails.
			m_AppDomainTimer.Start();
		}
	}

	#endregion

	#region Internal Static Methods

	/// <summary>
	/// The event is copied to a local first, so an unsubscribe between the null check and the call
	/// cannot leave it null.
	/// </summary>
	internal static void RaiseException(string Location, Exception Excep)
	{
		string[] msg = new string[1];
		msg[0] = Excep.Message;
		m_SCLogger.LogExceptionMsg(Location, 1, msg, Excep);
		ExceptionDelegate ev = OnException;
		if (ev != null)
			ev(Location, Excep);
	}

	internal static void RaiseMessage(string Location, string Message)
	{
		MessageDelegate ev = OnMessage;
		if (ev != null)
			ev(Location, Message);
	}

	/// <summary>
	/// Any context the caller already holds is reverted first, so impersonations never stack. The
	/// new context is returned through the ref parameter so that ImpersonateServerRevert can undo
	/// it later.
	/// </summary>
	internal static void ImpersonateServerBegin(ref WindowsImpersonationContext impersonationContext)
	{
		// revert a previous impersonation
		ImpersonateServerRevert(ref impersonationContext);

		// start new impersonation
		impersonationContext = WindowsIdentity.Impersonate(System.IntPtr.Zero);
	}

	/// <summary>
	/// Setting the reference to null makes a second revert, or a revert without a Begin, do
	/// nothing.
	/// </summary>
	internal static void ImpersonateServerRevert(ref WindowsImpersonationContext impersonationContext)
	{
		// revert impersonation only if "Begin" was called
		if (impersonationContext != null)
		{
			// Revert System
			impersonationContext.Undo();

			// Close Context
			if (impersonationContext != null)
				impersonationContext.Dispose();

			// Clear
			impersonationContext = null;
		}
	}

	/// <summary>
	/// Locking on m_SvrContext lets only one SessionMarshal call run at a time, in the order
	/// threads acquire the lock.
	/// </summary>
	internal static object MarshalHostServerSession(string typeName, string methodName, object[] @params, string sessionCookie)
	{
		// rule out any out-of-sequential-osequence-calls due to executions on different threads

		// serialize to get correct sequence numbers
		Monitor.Enter(m_SvrContext);
		try
		{
			var args = m_SvrContext.SessionMarshal(typeName, methodName, @params, sessionCookie);

			return args;
		}
		finally
		{
			Monitor.Exit(m_SvrContext);
		}
	}
	#endregion
	#endregion
	#region FourthCase

	/// <summary>
	/// Runs when the monitor reports this server running. If the environment variable equals
	/// exactly "1", the IPC and async pools are not started, and the cluster, async, IPC and queue
	/// state and the running processes are not loaded. The rights, string and work-hour caches are
	/// filled in every case.
	/// </summary>
	internal static void OnThisServerRunning(object sender, EventArgs e)
	{
		var bRunIPCAsync = true;
		if (Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1")
		{
			// no async/ipc operations may be run with this env
			var msg = new string[] { "K2Server" };
			m_SCLogger.LogMessage("K2Server.OnThisServerRunning", 1061, msg);
			bRunIPCAsync = false;
		}
		if (bRunIPCAsync && m_IPCThreadPool != null && m_IPCThreadPoolSetup != null)
		{
			m_IPCThreadPool.Start(m_IPCThreadPoolSetup);
			var msg = new string[] { "IPC" };
			// Message 27121 is logged when the pool starts and 27122 when it does not, with "IPC"
			// or "Async" as the argument.
			m_SCLogger.LogMessage("K2Server.OnThisServerRunning", 27121, msg);
		}
		else
		{
			var msg = new string[] { "IPC" };
			m_SCLogger.LogMessage("K2Server.OnThisServerRunning", 27122, msg);
		}
		if (bRunIPCAsync && m_AsyncThreadPool != null && m_AsyncThreadPoolSetup != null)
		{
			m_AsyncThreadPool.Start(m_AsyncThreadPoolSetup);
			var msg = new string[] { "Async" };
			m_SCLogger.LogMessage("K2Server.OnThisServerRunning", 27121, msg);
		}
		else
		{
			var msg = new string[] { "Async" };
			m_SCLogger.LogMessage("K2Server.OnThisServerRunning", 27122, msg);
		}

		// Initialize in-memory-cache
		K2StringTable.Init();
		K2UserRights.Init();
		K2GroupRights.Init();
		K2ServerRights.Init();
		K2WorkHours.Init();

		// Load all processes still running
		if (bRunIPCAsync)
		{
			K2Cluster.Init();
			K2Async.Init();
			K2IPC.Init();
			K2DestQueue.Init();
			// Loading running processes is queued on the worker pool, so this handler returns
			// without waiting for it.
			m_WorkerThreadPool.QueueUserWorkItem(EvlaRix.LoadRunningProcesses, null);
		}
	}
	#endregion
	#region Internal Static Methods

	/// <summary>
	/// Must be paired with AppDomainFinish, because m_RefCount blocks unloading while it is above
	/// 0. For example, procid 7 with UseDomains gives domain "Proc7" with private bin path
	/// "HostedServers;Work\Proc7", and without UseDomains it gives "Proc0". A missing domain, or
	/// one marked m_Unloading, is replaced by a new one.
	/// </summary>
	internal static K2AppDomainManager AppDomainGet(int procid)
	{
		if (!m_bUseDomains)
			procid = 0;
		var strDomain = "Proc" + Convert.ToString(procid);
		string strPath = string.Format(@"{0}\{1}", "Work", strDomain);
		var strPvtPath = string.Format(@"{0};{1}", "HostedServers", strPath);

		K2AppDomainManager m_Manager = null;

		Monitor.Enter(m_AppDomains);
		try
		{
			K2AppDomain appdomain = (K2AppDomain)m_AppDomains[procid];
			if (appdomain == null || appdomain.m_Unloading)
			{
				appdomain = new K2AppDomain();
				var setup = new AppDomainSetup();
				setup.ApplicationBase = m_Folder;
				setup.PrivateBinPath = strPvtPath;
				// The shapes run here read the host's configuration (connection strings, mail settings).
				setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				appdomain.m_Domain = AppDomain.CreateDomain(strDomain, null, setup);
				// This returns a proxy to a K2AppDomainManager created inside the new domain from
				// this same assembly. Extenders are loaded through that proxy before the domain is
				// published in the table.
				appdomain.m_Manager = (K2AppDomainManager)appdomain.m_Domain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, "K2AppDomainManager");
				appdomain.m_Manager.LoadExtenders(m_Extenders);
				m_AppDomains[procid] = appdomain;
			}
			appdomain.m_RefCount++;
			var date = DateTime.Now;
			appdomain.m_LastAccess = date;
			m_Manager = appdomain.m_Manager;
		}
		finally
		{
			Monitor.Exit(m_AppDomains);
		}

		return m_Manager;
	}

	/// <summary>
	/// Only acts when UseDomains is on. Stamping m_LastAccess here makes the idle time in
	/// CheckAppDomainLifetime count from the end of the last use.
	/// </summary>
	internal static void AppDomainFinish(int procid)
	{
		if (m_bUseDomains)
		{
			Monitor.Enter(m_AppDomains);
			try
			{
				K2AppDomain appdomain = (K2AppDomain)m_AppDomains[procid];
				if (appdomain != null)
				{
					appdomain.m_RefCount--;
					DateTime date = DateTime.Now;
					appdomain.m_LastAccess = date;
				}
			}
			finally
			{
				Monitor.Exit(m_AppDomains);
			}
		}
	}

	/// <summary>
	/// Does nothing while the domain is still referenced or absent. Otherwise the domain is removed
	/// from the table, unloaded, and its relative Work\ProcN folder deleted. That path resolves
	/// against the process's current directory, and the deletion happens only after Unload
	/// succeeds. The whole step runs under the table lock.
	/// </summary>
	internal static void AppDomainUnload(int procid)
	{
		if (!m_bUseDomains)
			procid = 0;
		var strDomain = "Proc" + Convert.ToString(procid);

		var strPath = string.Format(@"{0}\{1}", "Work", strDomain);

		Monitor.Enter(m_AppDomains);
		try
		{
			K2AppDomain appdomain = (K2AppDomain)m_AppDomains[procid];
			if (appdomain != null && appdomain.m_RefCount == 0)
			{
				m_AppDomains.Remove(procid);
				try
				{
					AppDomain.Unload(appdomain.m_Domain);
					// remove the hosted appdomain assemblies' working folder only when appdomain has already unloaded it's assemblies
					Directory.Delete(strPath, true);
				}
				finally
				{
					(appdomain as IDisposable)?.Dispose();
				}
			}
		}
		finally
		{
			Monitor.Exit(m_AppDomains);
		}
	}

	/// <summary>
	/// The FQN is resolved from the default server session's primary credentials on the first call.
	/// If no credentials are found, null is returned and the lookup is tried again on the next
	/// call.
	/// </summary>
	internal static FQName GetAdminUserFQN()
	{
		// check if need to resolve server's execution identity
		if (m_AdminUserFQN == null)
		{
			var smgr = m_SecurityManager;
			var cred = smgr.GetSessionPrimaryCredentials(smgr.GetDefaultServerSession());
			if (cred != null)
				m_AdminUserFQN = cred.FullyQualifiedName;
		}
		return m_AdminUserFQN;
	}
	#endregion

    /// <summary>
    /// Returns the assembly of whichever method called this one, whatever assembly name args asks
    /// for.
    /// </summary>
    internal static System.Reflection.Assembly AssemblyResolver(object sender, ResolveEventArgs args)
    {
        return Assembly.GetCallingAssembly();
    }
}

namespace SourceCode.KO
{
	/// <summary>
	/// PropertyList class to serve user assigned properties of a workflow process.
	/// </summary>
	public class PropertyList : System.MarshalByRefObject, System.Collections.IEnumerable, SourceCode.Workflow.Runtime.IK2ViewProperties
	{
		#region Private Fields

		/// <summary>
		/// Uses the default comparer, so names are case-sensitive. The indexer's getter throws for
		/// a missing name, while its setter adds or replaces.
		/// </summary>
		private Dictionary<string, string> m_Properties;
		#endregion

		#region IEnumerable Members

		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			return m_Properties.GetEnumerator();
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Indexer on the custom properties
		/// </summary>
		public virtual string this[string name]
		{
			get
			{
				return m_Properties[name];
			}
			set
			{
				m_Properties[name] = value;
			}
		}

		/// <summary>
		/// Gets the number of custom properties
		/// </summary>
		public virtual int Count
		{
			get
			{
				return m_Properties.Count;
			}
		}


		#endregion

		#region Public Methods

		public virtual bool ContainsKey(string name)
		{
			return m_Properties.ContainsKey(name);
		}

		#endregion

		#region Internal Constructors

		internal PropertyList()
		{
			m_Properties = new Dictionary<string, string>();
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Written as an Int32 count followed by name and value strings in dictionary order. For
		/// example, two properties give 2, n1, v1, n2, v2, which Load reads back in the same order.
		/// </summary>
		internal void Save(ArchiveX archive)
		{
			int cnt;
			cnt = this.Count;
			archive.AddInt32(cnt);
			if (cnt > 0)
				foreach (var kv in m_Properties)
				{
					archive.AddString(kv.Key);
					archive.AddString(kv.Value);
				}
		}

		/// <summary>
		/// Entries are added to whatever is already in the list, since the list is not cleared
		/// first. Add throws on a name already present, so loading a duplicate stops partway.
		/// </summary>
		internal void Load(ArchiveX archive)
		{
			int i, cnt;
			string name, value;
			cnt = archive.GetInt32();
			if (cnt > 0)
				for (i = 0; i < cnt; i++)
				{
					name = archive.GetString();
					value = archive.GetString();
					Add(name, value);
				}
		}

		internal void Add(string name, string value)
		{
			m_Properties.Add(name, value);
		}

		internal void Remove(string name)
		{
			m_Properties.Remove(name);
		}

		internal void Clear()
		{
			m_Properties.Clear();
		}

		#endregion
	}

	/// <summary>
	/// UserList class to serve ACL on a workflow process.
	/// </summary>
	public class UserList : System.MarshalByRefObject, System.Collections.IEnumerable, System.IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Stays null until the first Add, and Clear sets it back to null. Every reader below
		/// treats null as an empty list.
		/// </summary>
		private System.Collections.ArrayList m_Items = null;
		#endregion

		#region IEnumerable Members

		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			var a = m_Items;
			return a != null ? a.GetEnumerator() : new string[0].GetEnumerator();
		}

		#endregion

		#region Public Properties

		public string this[int index]
		{
			get
			{
				var a = m_Items;
				// Returns null for any index while the list is null. Otherwise an index outside
				// the list throws, and a non-string item reads as null.
				return a != null ? a[index] as string : null;
			}
		}

		public int Count
		{
			get
			{
				var a = m_Items;
				return a != null ? a.Count : 0;
			}
		}


		#endregion

		#region Public Methods

		/// <summary>
		/// Returning null gives the remoting object an unlimited lease. It stays reachable until
		/// FinalDispose disconnects it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region Internal Constructors

		internal UserList() { }

		#endregion

		#region Private Methods

		~UserList()
		{
			Dispose(false);
		}

		private void FinalDispose()
		{
			var v = m_Items;
			if (v != null)
			{
				v.Clear();
				m_Items = null;
			}
			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// The count is written first and its archive position remembered. Null or empty names are
		/// skipped and the count is patched afterwards. For example, items "a", null, "b" write 3,
		/// "a", "b", and then SetInt32 at that position changes the 3 to 2, so Load reads exactly
		/// two strings.
		/// </summary>
		internal void Save(ArchiveX archive)
		{
			int i, cnt, offset, max;
			string name;
			offset = archive.Position;
			cnt = this.Count;
			archive.AddInt32(cnt);
			if (cnt > 0)
			{
				max = cnt;
				for (i = 0; i < max; i++)
				{
					name = m_Items[i] as string;
					if (!string.IsNullOrEmpty(name))
						archive.AddString(name);
					else
						// correct the count, e.g. list may contain null - values somehow
						cnt--;
				}
				if (cnt < m_Items.Count)
					archive.SetInt32(offset, cnt);
			}
		}

		internal void Load(ArchiveX archive)
		{
			int i, cnt;
			cnt = archive.GetInt32();
			if (cnt > 0)
				for (i = 0; i < cnt; i++)
					Add(archive.GetString());
		}

		internal void Add(string user)
		{
			if (m_Items == null)
				m_Items = new System.Collections.ArrayList();
			m_Items.Add(user);
		}

		internal void Clear()
		{
			var a = m_Items;
			if (a != null)
			{
				a.Clear();
				m_Items = null;
			}
		}

		/// <summary>
		/// The comparison uses the current culture and ignores case. A null or empty user is never
		/// found.
		/// </summary>
		internal bool Contains(string user)
		{
			int i;
			if (string.IsNullOrEmpty(user))
				return false;

			for (i = 0; i < this.Count; i++)
			{
				if (user.Equals(this[i], StringComparison.CurrentCultureIgnoreCase))
					return true;
			}
			return false;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Both the Dispose call and the finalizer path run FinalDispose, which clears the items
		/// and disconnects the object from remoting.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				FinalDispose();
				GC.SuppressFinalize(this);
			}
			else
			{
				FinalDispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}

	/// <summary>
	/// Activities class to serve a collection of activities of a workflow process.
	/// </summary>
	public class Activities : System.MarshalByRefObject, System.Collections.IEnumerable, System.IDisposable
	{
		#region Internal Fields

		internal System.Collections.Generic.List<Activity> m_Items;
		#endregion

		#region IEnumerable Members

		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		#endregion

		#region Public Properties

		public Activity this[int Index]
		{
			get
			{
				return m_Items[Index];
			}
		}

		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}


		#endregion

		#region Public Methods

		/// <summary>
		/// When leases are off, the object lives until Dispose disconnects it. When they are on,
		/// the runtime's default lease applies.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return K2Server.m_MakeUseOfLeases ? base.InitializeLifetimeService() : null;
		}

		#endregion

		#region Internal Constructors

		internal Activities()
		{
			m_Items = new System.Collections.Generic.List<Activity>();
		}

		#endregion

		#region Private Methods

		~Activities()
		{
			Dispose(false);
		}

		/// <summary>
		/// Each non-null Activity is disposed before the list is cleared and dropped. The object is
		/// then disconnected from remoting.
		/// </summary>
		private void FinalDispose()
		{
			var a = m_Items;
			if (a != null)
			{
				for (var i = 0; i < a.Count; i++)
				{
					var d = m_Items[i];
					if (d != null)
						d.Dispose();
				}
				m_Items.Clear();
				var del = m_Items as IDisposable;
				if (del != null)
					del.Dispose();
				m_Items = null;
			}
			System.Runtime.Remoting.RemotingServices.Disconnect(this);
		}

		#endregion

		#region Internal Methods

		internal void Add(Activity act)
		{
			m_Items.Add(act);
		}

		/// <summary>
		/// The name comparison ignores case. The first matching activity is returned, or null if
		/// none match.
		/// </summary>
		internal Activity Find(string name)
		{
			var i = 0;
			if (0 < m_Items.Count)
			{
				do
				{
					var a = m_Items[i];
					if (string.Compare(a.m_Name, name, true) == 0)
					{
						return a;
					}
					i++;
				} while (i < m_Items.Count);
			}
			return null;
		}

		/// <summary>
		/// Returns the first activity whose m_ID equals id, or null if none does.
		/// </summary>
		internal Activity Find(int id)
		{
			var i = 0;
			if (0 < m_Items.Count)
			{
				do
				{
					var a = m_Items[i];
					if (a.m_ID == id)
					{
						return a;
					}
					i++;
				} while (i < m_Items.Count);
			}
			return null;
		}

		#endregion

		#region IDisposable Members
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				FinalDispose();
				GC.SuppressFinalize(this);
			}
			else
			{
				FinalDispose();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
