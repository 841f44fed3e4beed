/*
 * Hosts the event bus inside a server process. Init picks a logger, logs the assembly version, and
 * starts queue processing once every configured dependency server is hosted. If a dependency is
 * missing, a background thread checks again every two seconds and starts processing when all are
 * present. Unload stops the processing and dependency threads. The static logMessage lets the
 * other classes log through the same logger once Init has set it.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using System.Reflection;
using SourceCode.EventBus.Common;
using System.Resources;
using SourceCode.EventBus.Utils;
using static SourceCode.EventBus.Utils.Config;
using System.Threading;


namespace SourceCode.EventBus.Server 
{
    public class ServerImplimentation : IHostableServer
    {
        /// <summary>
        /// This logger is static and shared with ServerDAL. It stays null until Init assigns it,
        /// and logMessage drops messages while it is null.
        /// </summary>
        public static ILogger _logger;

        private IConfigurationManager _cfgMgr;
        private Thread _dependencyThread;
        private IServerMarshaling _sm;
        /// <summary>
        /// This code is passed to the logger when Init exits early in maintenance mode.
        /// </summary>
        const long ServiceNotStarted = 1061;

        #region "IHostableServerBase Interface"
        private string _sessionCookie = "";
        private string _XMLKeyPair;
        private int _KeySize;
        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            _XMLKeyPair = XMLKeyPair;
            _KeySize = KeySize;
        }

        /// <summary>
        /// Session for Server Instance.
        /// </summary>
        /// <param name="SessionCookie"></param>
        public void RegisterSession(string SessionCookie)
        {
            _sessionCookie = SessionCookie;
        }

        public bool RequiresAuthenticaton()
        {
            return false;
        }
        #endregion
        #region "IHostableServerType Interface"
        /// <summary>
        /// The logger is chosen before anything is logged, because logMessage silently ignores
        /// calls made while _logger is null. _cfgMgr must also be set before processing starts,
        /// since it supplies EventQueueProcessing.ExecutingPath.
        /// </summary>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            _sm = ServerMarshaling;
            if (ServiceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.ILogger).ToString()))
            {
                _logger = (Logger) ServiceMarshalling.GetHostedService(typeof(ILogger).ToString());
            }
            if (_logger == null)
            {
                _logger = new Logger();
            }

            // Get the assembly version info for logging
            _cfgMgr = ServerMarshaling.GetConfigurationManagerContext();
            string AssemblyVersion = "";
            string[] aryTemp = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',');
            if (aryTemp != null)
            {
                if (aryTemp.Length > 0)
                {
                    // An assembly FullName splits on commas into name, version, culture and key
                    // token, so element 1 is the " Version=..." part.
                    AssemblyVersion = aryTemp[1];
                }
            }
            System.DateTime AssemblyDate = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LastWriteTime;

            logMessage(this.GetType().ToString() + ".Init", 7000, AssemblyVersion.Trim().Replace("=", "='") + "'", AssemblyDate.DateToDateTimeString());


            //Air Cooling Mode - for maintenance 
            if (System.Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1")
            {
                // When the maintenance variable equals "1", Init logs "not started" and returns
                // without starting processing or the dependency thread.
                _logger.LogMessage(this.GetType().ToString(), ServiceNotStarted, "EventBus");
                return;
            }

            //Start 
            logMessage(this.GetType().ToString() + ".Init", 7001);


            if (CheckHostedDependencies(ServerMarshaling.ListHostedServers()))
            {
                EventQueueProcessing.ExecutingPath = _cfgMgr.AssemblyExecutionPath;
                EventQueueProcessing.Main();
            }
            else
            {
                _dependencyThread = new Thread(new ThreadStart(WaitForDependencies));
                _dependencyThread.Start();
            }
        }

        /// <summary>
        /// Blocks this background thread until every dependency is hosted, then sets the execution
        /// path and starts queue processing.
        /// </summary>
        private void WaitForDependencies()
        {
            while (!CheckHostedDependencies(_sm.ListHostedServers()))
            {
                Thread.Sleep(2000); // Wait 2 seconds
            }

            try
            {
                logMessage(this.GetType().ToString() + ".WaitForDependencies", 7002);
                EventQueueProcessing.ExecutingPath = _cfgMgr.AssemblyExecutionPath;
                logMessage(this.GetType().ToString() + ".WaitForDependencies", 7021);
                EventQueueProcessing.Main();

                if (_dependencyThread.IsAlive)
                {
                    // _dependencyThread is the thread running this method, so Abort raises
                    // ThreadAbortException here. The first catch handles it, so the abort is not
                    // logged as an error.
                    _dependencyThread.Abort();
                }
                _dependencyThread = null;
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                logMessage(this.GetType().ToString() + ".WaitForDependencies", 7498, ex.ToString());
            }
        }

        /// <summary>
        /// Splits the configured dependency list on commas and stops at the first server that isn't
        /// hosted, logging 7003 with its name. Only when every name is hosted does it log 7004 and
        /// return true. Names are not trimmed, so "A, B" checks "A" and " B".
        /// </summary>
        private bool CheckHostedDependencies(string[] availibleHosts)
        {
            string[] hostDependencyList = EventBusConfiguration.EventBusServerDependencies.Split(',');
            foreach (string serverName in hostDependencyList)
            {
                if (!_sm.IsServerHosted(serverName))
                {
                    logMessage(this.GetType().ToString() + ".CheckHostedDependencies", 7003, serverName);
                    return false;
                }
            }

            logMessage(this.GetType().ToString() + ".CheckHostedDependencies", 7004);
            return true;
        }

        public void Unload()
        {
            try
            {
                // The queue thread is aborted only in the Running state; the dependency thread is
                // aborted whenever it is alive. Any exception is swallowed by the empty catch.
                if (EventQueueProcessing.msmqThread != null && EventQueueProcessing.msmqThread.ThreadState == ThreadState.Running)
                {
                    EventQueueProcessing.msmqThread.Abort();
                    EventQueueProcessing.msmqThread = null;
                }
                if (_dependencyThread != null && _dependencyThread.IsAlive)
                {
                    _dependencyThread.Abort();
                    _dependencyThread = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Forwards to the shared logger, or does nothing before Init has set it.
        /// </summary>
        public static void logMessage(string source, long messageCode, params string[] messageParameters)
        {
            if (_logger != null)
            {
                _logger.LogMessage(source, messageCode, messageParameters);
            }
        }

        #endregion
    }
}
