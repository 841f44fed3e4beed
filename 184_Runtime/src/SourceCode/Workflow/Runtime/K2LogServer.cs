/*
 * Hosts a log server inside a host process. Init binds the host contexts and logger, reads the
 * connection strings and the setup section, and loads log plugins into a map keyed by the LogType
 * on each plugin's attributes. It then builds a configurable thread pool. Unless maintenance mode
 * is set, a server monitor is started, and its ThisServerRunning event starts a background server
 * thread. LogProcInst writes out the queued items for a server ID and then removes them. The
 * contexts, logger, plugin map and monitor are static, so every instance shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using SourceCode.Configuration.Workflow;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.LogExtensions;
using globalK2Sql = global::K2SqlShared;
using globalServerMonitor = global::ServerMonitor;

namespace SourceCode.Workflow.Runtime
{
	public partial class K2LogServer : IHostableServer
	{
		#region Private Members
		/// <summary>
		/// Maps each LogType to every service whose LogTypeAttribute names it, so a service with
		/// two attributes sits in two lists. Init and LoadPlugins both replace this map with a new
		/// one.
		/// </summary>
		public static Dictionary<LogType, List<IK2LogService>> m_Plugins;
		internal static IServiceMarshalling m_SvcContext = null;
		internal static IServerMarshaling m_SvrContext = null;
		internal static ILogger m_SCLogger;
		internal static globalServerMonitor m_ServerMonitor;
		/// <summary>
		/// ThreadStatic gives each thread its own copy, so a value set on one thread is not seen on
		/// any other.
		/// </summary>
		[ThreadStatic]
		internal static WindowsImpersonationContext m_ServerImpersonationContext;

		private ServiceContainer m_PluginServiceProvider;
		private Thread m_ServerThread;
		/// <summary>
		/// The first four values are set by LoadConfigurationValues. m_CurrentProcessInstances is
		/// reset in StartLogServerThread and decremented atomically in LogProcInst.
		/// </summary>
		private int m_ServerTimeout, m_PollingInterval, m_MaxProcessInstances, m_MaxProcessInstanceJobs, m_CurrentProcessInstances;
		private IK2ThreadPool m_ThreadPool;
		private ManualResetEvent m_StopEvent;
		/// <summary>
		/// m_ServerID is copied from the server monitor when this server becomes the running one.
		/// </summary>
		private int m_ServerID = 0, m_BatchID = 0;
		#endregion
		
		#region IHostableServer Members
		/// <summary>
		/// The order of steps matters. InitHostContext must come first because every later step
		/// logs through m_SCLogger. The setup node feeds both LoadConfigurationValues and
		/// CreateTheadPool, and m_Plugins must exist before BootstrapPlugins adds to it.
		/// </summary>
		public virtual void Init(IServiceMarshalling SvcContext,IServerMarshaling SvrContext)
		{
			InitHostContext(SvcContext, SvrContext);
			m_SCLogger.LogMessage("K2LogServer.Init", 15L, new string[] { "Starting K2LogServer" });

			InitializeConnectionStrings();

			XmlNode setup = GetSetupConfigSection();

			LoadConfigurationValues(setup);

			m_SCLogger.LogDebugMessage("K2LogServer", "K2LogServer::Loading plugins...");
			m_Plugins = new Dictionary<LogType, List<IK2LogService>>();
			BootstrapPlugins();

			CreateTheadPool(setup);

			m_SCLogger.LogMessage("K2LogServer.Start", 27106L, null);

			//Load balancing
			if((Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1"))//Checks maintenance mode
			{
				// In maintenance mode no monitor is created, so OnThisServerRunning never fires
				// and the server thread is not started here.
				m_SCLogger.LogMessage("K2LogServer.Init", 1061L, new String[] {"K2LogServer"});
			}
			else
			{
				//Start server monitor and hook up event
				m_ServerMonitor = new globalServerMonitor(m_SvcContext.GetLoadBalancedServerManagerContext());
				m_ServerMonitor.ThisServerRunning += new EventHandler(OnThisServerRunning);
				m_ServerMonitor.Start();
			}
		}

		public virtual void Unload()
		{
			// The stop event exists only once StartLogServerThread has run, and setting it signals
			// that thread.
			if(m_StopEvent != null)
			{
				m_StopEvent.Set();
			}
			if(m_ServerMonitor != null)
			{
				// Removing a new delegate works because delegates compare equal when their target
				// and method match.
				m_ServerMonitor.ThisServerRunning -= new EventHandler(OnThisServerRunning);
			}
			if(m_ServerMonitor != null)
			{
				m_ServerMonitor.Dispose();
			}
		}

		public virtual void RegisterRSAKeyPair(string KeyPairXML,int KeyLength)
		{
		}

		public virtual void RegisterSession(string SessionKey)
		{
			// Every session registration is refused with this exception.
			throw new Exception("Does Not support session calls");
		}

		public virtual Boolean RequiresAuthenticaton()
		{
			return true;
		}
		#endregion

		#region Public Members
		
		/* Will attempt to load all plugins listed in the logServices configuration section */
		public List<IK2LogService> BootstrapPlugins()
		{
			// Each entry of the logServices section is loaded by type name, created, added to
			// activeServices, initialized, started and then filed under its LogTypes. A failure in
			// one entry is logged and the loop moves on to the next. A service is added to
			// activeServices before it starts, so it is returned even if Initialize or Start
			// throws, but then it never reaches m_Plugins.
			LogTypeAttribute logType;

			IEnumerator plugin = null;
			LogServiceElement service = null;
			Type serviceType = null;
			IK2LogService svc = null;
			XmlNode cfgNode = null;
			XmlDocument doc = null;
			object[] customAttr = null;
			List<IK2LogService> activeServices = new List<IK2LogService>();
			
			try
			{
				LogServicesConfigurationSection cfg = (LogServicesConfigurationSection)ConfigurationManager.GetSection("logServices");

				plugin = cfg.Services.GetEnumerator();
				try
				{
					while(plugin.MoveNext())
					{
						service = (LogServiceElement)plugin.Current;
						try
						{
							serviceType = Type.GetType(service.Type,true);
							svc = (IK2LogService)Activator.CreateInstance(serviceType);
							activeServices.Add(svc);

							// Load configuration (with no data, this section will be null)
							cfgNode = null;
							// Data holds an XML fragment whose root element is passed to Start.
							// With empty Data, Start receives null.
							if(!(string.IsNullOrEmpty(service.Data)))
							{
								doc = new XmlDocument();
								doc.LoadXml(service.Data);
								cfgNode = doc.DocumentElement;
							}
							
							// Start the service
							svc.Initialize();
							((IK2Service)(svc)).Start(cfgNode);
							// Find out which attributes the service is using
							customAttr = svc.GetType().GetCustomAttributes(typeof(LogTypeAttribute),false);
							// Add the service to the known services
							foreach(object item 
								in customAttr)
							{
								try
								{
									logType = (LogTypeAttribute)item;
									// The first service seen for a LogType creates that type's
									// list, and later services append to it.
									if(!(m_Plugins.ContainsKey(logType.MessageType)))
									{
										m_Plugins.Add(logType.MessageType,new List<IK2LogService>());
									}
									m_Plugins[logType.MessageType].Add(svc);
									m_SCLogger.LogDebugMessage("K2LogServer",string.Format("K2LogServer::Adding {0} to dictionary location {1}",serviceType.ToString(),logType.MessageType));
								}
								catch(InvalidCastException icex)
								{
									string[] args = new string[] {icex.Message.ToString()};
									m_SCLogger.LogExceptionMsg("K2LogServer.Start",1,args,icex);
								}
							}
						}
						catch(Exception ex)
						{
							string[] args = new string[] {ex.Message.ToString()};
							m_SCLogger.LogExceptionMsg("K2LogServer.Start",1,args,ex);
						}
					}
				}
				finally
				{
					// IEnumerator does not inherit IDisposable, so the enumerator is disposed only
					// if it implements it, as foreach would do.
					IDisposable disposable = plugin as IDisposable;
					if(disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			catch(ConfigurationException cfgex)
			{
				// A section that is missing or unreadable is only logged at debug level, and the
				// method returns whatever services were collected.
				m_SCLogger.LogDebugMessage("K2LogServer",string.Format("K2LogServer unable to locate configuration section! {0}:{1}",cfgex.Filename,cfgex.BareMessage));
			}
			catch(Exception ex)
			{
				m_SCLogger.LogDebugMessage("K2LogServer",string.Format("K2LogServer::ERROR Unable to bootstrap plugins! {0}",ex.Message));
			}
			m_SCLogger.LogDebugMessage("K2LogServer", "K2LogServer::Done.");
			return activeServices;
		}

		internal static ILogger GetLogger()
		{
			return m_SCLogger;
		}

		#endregion
		
		#region Internal Members

		internal void InitHostContext(IServiceMarshalling SvcContext, IServerMarshaling SvrContext)
		{
			// Both contexts are required. They are stored statically and then used to resolve the
			// shared logger by its service name.
			if(SvcContext == null)throw new ArgumentNullException("SvcContext");
			if(SvrContext == null)throw new ArgumentNullException("SvrContext");

			m_SvcContext = SvcContext;
			m_SvrContext = SvrContext;
			
			m_SCLogger = (ILogger)m_SvcContext.GetHostedService("SourceCode.Logging.Logger");
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Initialized HostServer context...");
         }

		internal XmlNode GetSetupConfigSection()
		{
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Getting Setup configuration...");
		   // Reads the K2LogServer section of K2Server.setup, located in the host's assembly
		   // execution path.
		   return SetupReader.GetConfigSection(Path.Combine(m_SvrContext.GetConfigurationManagerContext().AssemblyExecutionPath,"K2Server.setup"),"K2LogServer");
		}

		internal void InitializeConnectionStrings()
		{
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Initializing connection strings...");
			// The indexer returns null for a name that is not configured, so a missing
			// WorkflowServerDB or LogServerDB entry throws here.
			globalK2Sql.m_Con = ConfigurationManager.ConnectionStrings["WorkflowServerDB"].ConnectionString;
			globalK2Sql.m_LogCon = ConfigurationManager.ConnectionStrings["LogServerDB"].ConnectionString;
		}

		internal void CreateTheadPool(XmlNode setup)
		{
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Loading ThreadPool configuration...");
			// The Name value is used as an XPath within the setup node, and the node it selects is
			// handed to the pool's Start.
			string xPath = SetupReader.GetString(setup,"ThreadPool","Name");
			string assembly = SetupReader.GetString(setup,"ThreadPool","Assembly");
			string type = SetupReader.GetString(setup,"ThreadPool","Type");

			Assembly threadPoolAssembly = Assembly.Load(assembly);
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Creating ThreadPool instance...");
			IK2ThreadPool threadPool = (IK2ThreadPool)threadPoolAssembly.CreateInstance(type);
			m_ThreadPool = threadPool;
			// The host contexts are passed to the pool only if it implements IHostableType, and
			// this happens before Start.
			IHostableType serviceContext = threadPool as IHostableType;

			if(serviceContext != null)
			{
				serviceContext.Init(m_SvcContext, m_SvrContext);
			}

			m_ThreadPool.Start(setup.SelectSingleNode(xPath));
		}

		internal List<IK2LogService> LoadPlugins()
		{
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Loading plugins...");
			// Drops the current map and rebuilds it from configuration, repeating the plugin step
			// of Init.
			m_Plugins = new Dictionary<LogType, List<IK2LogService>>(); ;
			return BootstrapPlugins();
		}

		internal void LoadConfigurationValues(XmlNode setup)
		{
			m_SCLogger.LogDebugMessage("K2LogServer","K2LogServer::Loading configuration values...");
			m_ServerTimeout = SetupReader.GetInt(setup,"ServerTimeout","Seconds",1000);
			m_PollingInterval = SetupReader.GetInt(setup,"PollingInterval","Milliseconds",3000);
			m_MaxProcessInstances = SetupReader.GetInt(setup,"MaxProcessInstances","Count",25);
			// m_MaxProcessInstanceJobs is the limit LogProcInst passes to GetProcInst for each
			// fetch.
			m_MaxProcessInstanceJobs = SetupReader.GetInt(setup,"MaxProcessInstanceJobs","Count",1000);
		}

		/// <summary>
		/// Starts the LogServer Thread
		/// </summary>
		internal void StartLogServerThread()
		{
			m_SCLogger.LogDebugMessage("K2LogServer", "K2LogServer::Starting LogServer Thread...");
			// The counter is reset and a fresh unsignaled stop event is created before the thread
			// starts, so Unload can signal this run.
			m_CurrentProcessInstances = 0;
			m_StopEvent = new ManualResetEvent(false);
			m_ServerThread = new Thread(ServerThread);
			//This should help get rid of the .dll not unloading issue
			//http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpguide/html/cpconfiguringthreads_topic5.asp
			m_ServerThread.IsBackground = true;
			m_ServerThread.Start();
		}

		internal static bool m_bRunning = false;
		/// <summary>
		/// Load balancing condition event handler
		/// </summary>
		internal void OnThisServerRunning(Object sender, EventArgs e)
		{
			// The server ID is copied before the thread starts, so the thread sees the monitor's
			// value.
			m_ServerID = m_ServerMonitor.m_ServerID;
			StartLogServerThread();
			m_SCLogger.LogDebugMessage("K2LogServer", "K2LogServer::OnThisServerRunning LogServer running...");
			m_SCLogger.LogInfoMessage("K2LogServer", string.Format("K2LogServer::OnThisServerRunning : ServerID={0}", m_ServerID));
			// m_bRunning turns true only after the server thread has been started.
			m_bRunning = true;
		}

		/// <summary>
		/// Takes the server ID boxed as the object state. All fetched items are logged one at a
		/// time and then removed in a single call.
		/// </summary>
		private void LogProcInst(object state)
		{
			int serverId = (int)state;
			LogItem li = null;

			try
			{
				List<LogItem> liList = K2Sql.GetProcInst(serverId, m_MaxProcessInstanceJobs);
				List<LogItem>.Enumerator enumerator = liList.GetEnumerator();
				while(enumerator.MoveNext())
				{
					li = enumerator.Current; 
					K2Sql.Log(li.m_ID, serverId, li.m_Ar);
				}
				// Removal runs only after every item has been logged. If any Log call throws, the
				// catch skips this line and the items stay queued.
				K2Sql.RemoveProcInst(serverId);
			}
			catch(Exception ex)
			{
				string[] args = new string[]{ex.Message};
				m_SCLogger.LogExceptionMsg("K2LogServer.LogProcInst", 1, args, ex);
			}
			finally
			{
				// The finally block lowers the active count whether logging succeeded or failed.
				// Interlocked keeps the decrement atomic when several of these run at once.
				Interlocked.Decrement(ref m_CurrentProcessInstances);
			}

		}
		#endregion
	}
}
