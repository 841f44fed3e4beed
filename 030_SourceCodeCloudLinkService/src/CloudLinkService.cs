/*
 * Hosts the cloud services and starts the cluster-singleton ones only on the server that
 * ServerMonitor allocates. The host's Init and SetSessionManager calls can come in either order;
 * each stores its part and calls TryInitialize, which proceeds once all three inputs exist and no
 * monitor has been built. Initialization runs Initialize on every service, starts non-singleton
 * services at once, and creates a ServerMonitor whose events drive the rest: ServerRunning sets a
 * flag, ServiceAllocated starts the singleton services under a fresh cancellation source, and
 * ServiceDeallocated cancels and clears that source so a later allocation can start them again.
 * Dispose runs once and tears everything down.
 */
using System;
using System.Threading;
using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.CloudLinkService
{
    [ServiceInterfaceType(typeof(CloudLinkService))]
    public sealed class CloudLinkService : IHostableService, IHostableType, IDisposable
    {
        /// <summary>
        /// Message code logged when maintenance mode prevents startup.
        /// </summary>
        private const long ServiceNotStarted = 1061;
        private static readonly Guid _serviceGuid = new Guid("2733ad95-fdfa-42d1-beac-806d4c2a5438");

        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;
        internal ISessionManager _sessionManager;
        internal ServerMonitor _monitor;
        internal readonly ICloudService[] _services;
        /// <summary>
        /// Non-null exactly while singleton services have been started; StartServices only creates
        /// a new source when this is null.
        /// </summary>
        internal volatile CancellationTokenSource _cancellationToken;
        internal bool _serverRunning;
        /// <summary>
        /// 0 or 1; switched to 1 once, atomically, by Dispose.
        /// </summary>
        private volatile int _isDisposed;
        /// <summary>
        /// When set, TryInitialize builds the monitor with this provider and a fixed server id of 1
        /// instead of the default SQL provider.
        /// </summary>
        internal IDataAccessProvider TestDataAccessProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudLinkService"/> class.
        /// </summary>
        public CloudLinkService()
        {
            // Every entry is initialized and then started either immediately or on allocation,
            // depending on its CloudServiceParameters.
            _services = new ICloudService[]
            {
                new Badger.BadgerLinkService()
            };
        }

        /// <summary>
        /// Subscriptions are accepted and discarded; this service raises no service events.
        /// </summary>
        event ServiceEvent IHostableService.serviceEvent
        {
            add
            {
            }

            remove
            {
            }
        }

        void IHostableType.Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            _serverMarshalling = serverMarshaling;
            _serviceMarshalling = serviceMarshalling;
            TryInitialize();
        }

        void IHostableService.SetSessionManager(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
            TryInitialize();
        }

        void IHostableType.Unload()
        {
            Dispose();
        }

        private void TryInitialize()
        {
            // Waits until all three host inputs are present; an existing monitor means
            // initialization already ran, so repeat calls do nothing.
            if (_serverMarshalling == null || _serviceMarshalling == null || _sessionManager == null || _monitor != null)
                return;

            // With the variable set to "1" it logs and returns before any service is initialized;
            // _monitor stays null, so a later Init or SetSessionManager call re-checks.
            if (Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1")
            {
                var logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));
                if (logger == null)
                    logger = new Logger();

                logger.LogMessage(nameof(CloudLinkService), ServiceNotStarted, nameof(CloudLinkService));
                return;
            }

            foreach (var service in _services)
            {
                service.Initialize(_serviceMarshalling, _serverMarshalling);
                // Non-singleton services run on every server with no cancellation; singleton ones
                // wait for StartServices.
                if (!service.CloudServiceParameters.HasFlag(CloudServiceParameters.ClusterSingleton))
                    service.Start(CancellationToken.None);
            }

            if (TestDataAccessProvider == null)
            {
                _monitor = new ServerMonitor(_serviceMarshalling, _serviceGuid);
            }
            else
            {
                _monitor = new ServerMonitor(_serviceMarshalling.GetLoadBalancedServerManagerContext(), 1, _serviceGuid, TestDataAccessProvider);
            }

            // These handlers are the only route by which singleton services are started or
            // stopped.
            _monitor.ServiceAllocated += OnServiceAllocated;
            _monitor.ServerRunning += OnServerRunning;
            _monitor.ServiceDeallocated += OnServiceDeallocated;
        }

        private void StartServices()
        {
            // Needs the server running, no active source (so a repeated allocation does not start
            // services twice), and not disposed.
            if (!_serverRunning || _cancellationToken != null || _isDisposed == 1)
                return;

            _cancellationToken = new CancellationTokenSource();
            foreach (var service in _services)
            {
                try
                {
                    // Only singleton services start here; a failure in one is logged and the rest
                    // still start.
                    if (service.CloudServiceParameters.HasFlag(CloudServiceParameters.ClusterSingleton))
                        service.Start(_cancellationToken.Token);
                }
                catch (Exception e)
                {
                    // Falls back to a new Logger when the host provides none.
                    var logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));
                    if (logger == null)
                        logger = new Logger();

                    logger.LogErrorMessage(nameof(CloudLinkService), service.GetType().Name + ":" + e.Message);
                }
            }
        }

        internal void OnServerRunning(object sender, EventArgs e)
        {
            _serverRunning = true;
        }

        internal void OnServiceAllocated(object sender, EventArgs e)
        {
            StartServices();
        }

        internal void OnServiceDeallocated(object sender, EventArgs e)
        {
            if (_isDisposed == 1)
                return;

            // The exchange lets only one caller take the source, so it is cancelled and disposed
            // once; using a null value is allowed, and the cleared field lets a later allocation
            // start services again.
            var to = Interlocked.Exchange(ref _cancellationToken, null);
            using (to)
                to?.Cancel();
        }

        public void Dispose()
        {
            // Second and later calls return at once.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
                return;

            if (_monitor != null)
            {
                _monitor.Dispose();
                _monitor = null;
            }

            // Cancels the running singleton services; using tolerates null when none were started,
            // and _isDisposed blocks any restart.
            using (_cancellationToken)
                _cancellationToken?.Cancel();
            foreach (var service in _services)
            {
                (service as IDisposable)?.Dispose();
            }
        }
    }
}
