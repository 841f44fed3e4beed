/*
 * Hosted service that opens the socket listeners once Init and SetSessionManager have both
 * supplied their dependencies, in either order. CheckInitialized runs after each call and builds
 * the managers the first time everything is present. The main port serves legacy connections and,
 * unless a separate workflow port is configured, workflow connections too. Every connection waits
 * on a shared event that OnServerRunning sets when the load-balancing manager reports this server
 * running. ProcessMessage also serves a single legacy packet in process without a socket, and
 * Unload unregisters from events and disposes the managers.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.SocketService
{
    [ServiceInterfaceType(typeof(IServerMarshalingService))]
    public sealed class AsyncSocketService : MarshalByRefObject, IHostableService, IServerMarshalingService, ISupportLoadBalancedEvents
    {
        const string Source = "SourceCode.SocketService.AsyncSocketService";

        ILogger _logger;
        IServiceMarshalling _serviceMarshalling;
        IServerMarshaling _serverMarshalling;
        ISessionManager _sessionManager;
        AsyncSocketManager _manager;
        AsyncSocketManager _workflowManager;
        /// <summary>
        /// Shared by both managers, so one signal releases waiting connections on both ports; as a
        /// manual-reset event it stays set afterwards.
        /// </summary>
        readonly ManualResetEvent _serverRunningEvent = new ManualResetEvent(false);
        ILoadBalancedServerManager _loadBalancedServerManager;
        /// <summary>
        /// Returned by the event registration and handed back when unregistering in Unload.
        /// </summary>
        uint _cookie;

        event ServiceEvent IHostableService.serviceEvent
        {
            // Subscriptions are ignored; this service never raises the event.
            add { }
            remove { }
        }

        /// <summary>
        /// Initialize IHostableService
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshalling;

            // Falls back to a new Logger when the host offers none.
            _logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger)) ?? new Logger();

            _loadBalancedServerManager = serviceMarshalling.GetLoadBalancedServerManagerContext();
            _cookie = _loadBalancedServerManager.RegisterForLoadBalancedEvents(this);

            CheckInitialized();
        }

        /// <summary>
        /// Set the session manager
        /// </summary>
        public void SetSessionManager(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;

            CheckInitialized();
        }

        void CheckInitialized()
        {
            try
            {
                // The null check on _manager means later calls do nothing once the listeners
                // exist.
                if (_manager == null && _sessionManager != null && _serverMarshalling != null && _serviceMarshalling != null)
                {
                    _logger.Log(Source, nameof(Init), LogMessage.StartSocketService);

                    int port = _serviceMarshalling.GetConfigurationManagerContext().Port;

                    _manager = new AsyncSocketManager(_logger, new NativeSocket(Listen(port)), _serverRunningEvent);
                    // Registered first, so on the main port the legacy traits is tried before the
                    // workflow one.
                    _manager.Register(new Legacy.LegacyConnectionTraits(_logger, _serviceMarshalling, _serverMarshalling));
                    // Workflow clients frame by target and length; their frames go to the workflow
                    // server's front end (WorkflowCommunication), once the workflow server starts it.
                    // They connect to the workflow server's port where the configuration names one.
                    int workflowPort;
                    // A missing or non-numeric setting, or one equal to the main port, takes the
                    // else branch and serves workflow clients on the main port.
                    if (int.TryParse(ConfigurationManager.AppSettings["workflowServerPort"], out workflowPort) && workflowPort != port)
                    {
                        _workflowManager = new AsyncSocketManager(_logger, new NativeSocket(Listen(workflowPort)), _serverRunningEvent);
                        _workflowManager.Register(new Workflow.WorkflowConnectionTraits(_logger));
                        _workflowManager.Start();
                        _logger.Log(Source, nameof(Init), LogMessage.StartedSocketService, workflowPort);
                    }
                    else
                    {
                        _manager.Register(new Workflow.WorkflowConnectionTraits(_logger));
                    }
                    _manager.Start();

                    _logger.Log(Source, nameof(Init), LogMessage.StartedSocketService, port);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(Source, nameof(Init), LogMessage.FailStartSocketService, ex, ex.Message);
                // Rethrown so the host sees the startup failure after it is logged.
                throw;
            }
        }

        static Socket Listen(int port)
        {
            // DualMode on the IPv6 any-address lets one socket accept both IPv4 and IPv6 clients.
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { UseOnlyOverlappedIO = true, Blocking = false, DualMode  = true};
            socket.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
            // Backlog of 1024 pending connections queued by the operating system before accept.
            socket.Listen(1024);
            return socket;
        }

        /// <summary>
        /// Stop IHostableService
        /// </summary>
        public void Unload()
        {
            // Unregistering first stops further load-balancing callbacks before the listeners
            // close.
            if (_loadBalancedServerManager != null)
            {
                _loadBalancedServerManager.UnregisterFromLoadBalancedEvents(_cookie);
                _loadBalancedServerManager = null;
            }

            if (_manager != null)
            {
                _manager.Dispose();
                _manager = null;
            }

            if (_workflowManager != null)
            {
                _workflowManager.Dispose();
                _workflowManager = null;
            }
        }

        /// <summary>
        /// Process a message for IServerMarshalingService
        /// </summary>
        bool IServerMarshalingService.ProcessMessage(string sessionCookie, byte[] headerData, byte[] packetData, out byte[] responseHeaderData, out byte[] responsePacketData)
        {
            // Impersonating a zero token reverts to the process identity until the using block
            // ends.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // Each call builds a fresh session carrying the caller's cookie instead of reusing
                // a connection's session.
                var session = new Legacy.LegacySession("local", _serviceMarshalling, _serverMarshalling, _sessionManager, _logger)
                {
                    SessionCookie = sessionCookie
                };
                // Blocks this thread until the asynchronous packet handler finishes.
                var response = session.HandlePacketAsync(headerData, packetData).Result;
                responseHeaderData = response.Item1;
                responsePacketData = response.Item2;
                return true;
            }
        }

        void ISupportLoadBalancedEvents.OnServerShutdown(ILoadBalancedServer server)
        {
        }

        void ISupportLoadBalancedEvents.OnServerStarted(ILoadBalancedServer server)
        {
        }

        void ISupportLoadBalancedEvents.OnServerRunning(ILoadBalancedServer server)
        {
            // Notifications about other servers are ignored; only this server's running state
            // releases waiting connections.
            if (server != null && server.ServerId == _loadBalancedServerManager.CurrentServerId)
            {
                _serverRunningEvent.Set();
            }
        }
    }
}
