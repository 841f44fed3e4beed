/*
 * Hosts the scheduler in the server. Init gets a Logger (the hosted one, or a new one), registers
 * for load-balanced events, logs the assembly version and file time, and stores the configured
 * execution path for ScheduleProcessing. When this node's own server reports running,
 * OnServerRunning starts ScheduleProcessing.Main, and Unload removes the event registration. The
 * static logMessage is the shared logging entry used by ServerDAL, and it drops messages until a
 * logger is set.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Logging.Configuration;
using SourceCode.EventBus.Utils;

namespace SourceCode.EventBus.Scheduler.Server
{
    public class ServerImplimentation : ISupportLoadBalancedEvents, IHostableServer, IHostableServerBase, IHostableType
    {
        #region Variables/Properties
        private static string _sessionCookie = "";

        /// <summary>
        /// Public and static so that logMessage can be called from any class. It stays null until
        /// Init runs.
        /// </summary>
        public static Logger _logger;

        private IConfigurationManager _cfgMgr;
        private string _XMLKeyPair;
        private int _KeySize;
        private ILoadBalancedServerManager _loadBalancedServerManager;
        /// <summary>
        /// Cookie returned by RegisterForLoadBalancedEvents. Unload passes it back to unregister.
        /// </summary>
        private uint _cookie;
        #endregion

        #region Methods

        #region Startup

        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            _XMLKeyPair = XMLKeyPair;
            _KeySize = KeySize;
        }

        public void RegisterSession(string SessionCookie)
        {
            _sessionCookie = SessionCookie;

        }

        public bool RequiresAuthenticaton()
        {
            return false;
        }

        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            if (ServiceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
            {
                // Logging configured on server so get the context...
                _logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).ToString());
            }

            // Covers both the case where no Logger is hosted and the case where the hosted lookup
            // returns null.
            if (_logger == null)
            {
                // create a new logger...
                _logger = new SourceCode.Logging.Logger();
            }

            _loadBalancedServerManager = ServiceMarshalling.GetLoadBalancedServerManagerContext();
            _cookie = _loadBalancedServerManager.RegisterForLoadBalancedEvents(this);

            //Grab the configuration manager for this server. This will allow us access to the server's configuration files via the ConfigurationManager class.
            _cfgMgr = ServerMarshaling.GetConfigurationManagerContext();

            string assemblyName = "";

            string[] asmName = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',');
            if (asmName != null && asmName.Length > 0)
                assemblyName = asmName[1];

            DateTime lastModified = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LastWriteTime;

            logMessage(this.GetType().ToString() + ".Init", 7500L, new string[]{
                                                                               assemblyName.Trim().Replace("=", "='") + "'",
                                                                               Formatting.DateToDateTimeString(lastModified)});


            // Stores the execution path in ScheduleProcessing's static state, which the processing
            // started by OnServerRunning uses.
            ScheduleProcessing.ExecutingPath = _cfgMgr.AssemblyExecutionPath;
        }

        void ISupportLoadBalancedEvents.OnServerShutdown(ILoadBalancedServer server)
        {
            // do nothing
        }

        void ISupportLoadBalancedEvents.OnServerStarted(ILoadBalancedServer server)
        {
            // do nothing
        }

        void ISupportLoadBalancedEvents.OnServerRunning(ILoadBalancedServer server)
        {
            // Running events can arrive for any server in the load-balanced group. Processing
            // starts only when the event is for this node's CurrentServerId, and a null server is
            // ignored.
            if (server != null && server.ServerId == _loadBalancedServerManager.CurrentServerId)
            {
                ScheduleProcessing.Main();
            }
        }

        public void Unload()
        {
            // The null check makes a repeat Unload, or an Unload before Init, do nothing. Clearing
            // the manager stops a second unregister with the same cookie.
            if (_loadBalancedServerManager != null)
            {
                _loadBalancedServerManager.UnregisterFromLoadBalancedEvents(_cookie);
                _loadBalancedServerManager = null;
            }
        }

        #endregion

        #region Supporting methods

        /// <summary>
        /// params allows zero or more message arguments, as in ServerDAL's call that passes only a
        /// code. Calls made before a logger exists are ignored.
        /// </summary>
        public static void logMessage(string source, long messageCode, params string[] messageParameters)
        {
            if (_logger != null)
            {
                _logger.LogMessage(source, messageCode, messageParameters);
            }
        }

        #endregion
        #endregion
    }
}
