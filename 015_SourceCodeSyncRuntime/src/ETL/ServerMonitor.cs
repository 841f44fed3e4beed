/*
 * Decides whether this load-balanced server owns a service, using the
 * [HostServer].[AllocateServer] procedure keyed by the service id. The public constructor
 * registers for load-balanced events with the own id unknown (-1); when the current server reports
 * running, OnServerRunning records its id, tries to claim the service and arms a one-shot timer
 * for 60 seconds. CheckCachedServer then reads the owner and either tries to take over, when the
 * owner is missing, stopped or this server, or drops local ownership. Another server's shutdown
 * also triggers a takeover attempt. ServiceAllocated and ServiceDeallocated fire only when
 * _allocated changes.
 */
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Linq;
using System.Threading;

namespace SourceCode.Sync.Runtime.ETL
{
    /// <summary>
    /// The server monitor.
    /// </summary>
    internal sealed class ServerMonitor : ISupportLoadBalancedEvents, IDisposable
    {
        private const string ConnectionStringName = "HostServerDB";
        /// <summary>
        /// Delay before the single owner check armed in OnServerRunning.
        /// </summary>
        private const int NextDelay = 60000; //milliseconds
        /// <summary>
        /// CheckCachedServer holds this lock while calling TryReplaceAllocateServer, which locks it
        /// again on the same thread; Monitor locks are re-entrant, so this does not block.
        /// </summary>
        private readonly object _syncLock = new object();

        private ILoadBalancedServerManager _serverManager;
        /// <summary>
        /// Zero means no registration was made, and Dispose then skips unregistering.
        /// </summary>
        private readonly uint _cookie;
        private readonly Guid _serviceId;
        /// <summary>
        /// Holds -1 until the current server id is known; OnServerRunning compares against -1 so
        /// its claim runs once.
        /// </summary>
        private int _myId;
        private readonly Timer _checkTimer;
        /// <summary>
        /// True between a raised ServiceAllocated and the next ServiceDeallocated.
        /// </summary>
        internal bool _allocated;
        private readonly IDataAccessProvider _dataAccessProvider;

        public event EventHandler ServiceAllocated;

        public event EventHandler ServerRunning;

        public event EventHandler ServiceDeallocated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerMonitor"/> class.
        /// </summary>
        /// <param name="framework">The framework.</param>
        /// <param name="serviceId">The service instance GUID.</param>
        public ServerMonitor(IServiceMarshalling framework, Guid serviceId)
        {
            _serverManager = framework.GetLoadBalancedServerManagerContext();

            _cookie = _serverManager.RegisterForLoadBalancedEvents(this);

            _myId = -1;
            _serviceId = serviceId;
            // Created disarmed, with infinite due time and period; only OnServerRunning arms it.
            _checkTimer = new Timer(CheckCachedServer, null, Timeout.Infinite, Timeout.Infinite);
            _dataAccessProvider = SqlDataAccessProvider.Default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerMonitor"/> class.
        /// </summary>
        /// <param name="serverManager">The server manager.</param>
        /// <param name="serverId">The server ID.</param>
        /// <param name="serviceId">The service instance GUID.</param>
        /// <param name="provider">The <see cref="IDataAccessProvider"/> provider.</param>
        internal ServerMonitor(ILoadBalancedServerManager serverManager, int serverId, Guid serviceId, IDataAccessProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            _serverManager = serverManager;
            // No event registration is made here; the zero cookie makes Dispose skip
            // unregistering.
            _cookie = 0;
            _myId = serverId;
            _serviceId = serviceId;
            _checkTimer = new Timer(CheckCachedServer, null, Timeout.Infinite, Timeout.Infinite);
            _dataAccessProvider = provider;
        }

        internal void CheckCachedServer(object state)
        {
            lock (_syncLock)
            {
                // Called with no old or new id; the returned value is treated as the server
                // currently holding the service.
                int allocatedServerID = AllocateServerID(null, null);

                ILoadBalancedServer server = _serverManager?.GetLoadBalancedServers().FirstOrDefault(x => x.ServerId == allocatedServerID);
                // Example: if owner 3 is absent or not running, the procedure is asked to replace
                // 3 with _myId; if the owner is already _myId, the same call confirms it and
                // raises ServiceAllocated if not yet flagged.
                if (server == null || !server.IsRunning || allocatedServerID == _myId)
                {
                    TryReplaceAllocateServer(allocatedServerID);
                    return;
                }

                if (allocatedServerID != _myId)
                {
                    Deallocate();
                }
            }
        }

        private void TryReplaceAllocateServer(int oldServerId)
        {
            lock (_syncLock)
            {
                // Success is judged only by the returned id equalling _myId, so if another server
                // wins, this instance deallocates.
                if (AllocateServerID(oldServerId, _myId) == _myId)
                {
                    if (!_allocated)
                    {
                        _allocated = true;
                        ServiceAllocated?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    if (_allocated)
                    {
                        Deallocate();
                    }
                }
            }
        }

        private void Deallocate()
        {
            if (_allocated)
            {
                _allocated = false;
                // From the locked paths this event is raised while _syncLock is held, so handlers
                // run inside the lock.
                ServiceDeallocated?.Invoke(this, EventArgs.Empty);
            }
        }

        private int AllocateServerID(int? oldServerId, int? newServerId)
        {
            using Dac dac = new DacSettings(_dataAccessProvider, ConnectionStringName).Create();
            // A new Dac is created per call and disposed when the method returns.
            return dac.ExecuteScalar<int>("[HostServer].[AllocateServer]", "ID", _serviceId, "OldServerID", oldServerId, "NewServerID", newServerId);
        }

        public void Dispose()
        {
            // Swapping in null makes a second Dispose call find nothing and return.
            ILoadBalancedServerManager serverManager = Interlocked.Exchange(ref _serverManager, null);
            if (_cookie != 0 && serverManager != null)
            {
                serverManager.UnregisterFromLoadBalancedEvents(_cookie);
            }
        }

        void ISupportLoadBalancedEvents.OnServerShutdown(ILoadBalancedServer server)
        {
            // When this server shuts down only the local flag is dropped; otherwise this server
            // tries to take the stopped server's slot.
            if (server.ServerId == _myId)
            {
                Deallocate();
            }
            else
            {
                TryReplaceAllocateServer(server.ServerId);
            }
        }

        void ISupportLoadBalancedEvents.OnServerStarted(ILoadBalancedServer server)
        {
        }

        void ISupportLoadBalancedEvents.OnServerRunning(ILoadBalancedServer server)
        {
            // Running events from other servers are ignored.
            if (server.ServerId.Equals(_serverManager.CurrentServerId))
            {
                ServerRunning?.Invoke(this, EventArgs.Empty);

                // The id is recorded only while _myId is -1; after the internal constructor sets
                // it, this block is skipped.
                if (Interlocked.CompareExchange(ref _myId, _serverManager.CurrentServerId, -1) == -1)
                {
                    TryReplaceAllocateServer(-1);

                    try
                    {
                        // Exceptions from arming the timer are swallowed so the running
                        // notification still completes.
                        _checkTimer?.Change(NextDelay, Timeout.Infinite);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }
    }
}
