/*
 * Decides which server in a load-balanced cluster owns a service by calling the
 * [HostServer].[AllocateServer] stored procedure, and reports ownership changes through
 * ServiceAllocated and ServiceDeallocated. It registers for cluster events; when this server
 * reports running, it records its own id, tries to claim the service and arms a one-shot 60-second
 * timer. A server shutdown makes it release or try to take over, and the timer check claims the
 * service when the recorded owner is missing, stopped or itself, otherwise releasing it.
 * _allocated makes each event fire only on a real change.
 */
using System;
using System.Linq;
using System.Threading;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.CloudLinkService
{
    internal sealed class ServerMonitor : ISupportLoadBalancedEvents, IDisposable
    {
        /// <summary>
        /// Name DacSettings uses to reach the database on each procedure call.
        /// </summary>
        private const string ConnectionStringName = "HostServerDB";
        private readonly object _syncLock = new object();

        private ILoadBalancedServerManager _serverManager;
        /// <summary>
        /// Zero means no registration was made (internal constructor), so Dispose skips
        /// unregistering.
        /// </summary>
        private readonly uint _cookie;
        private readonly Guid _serviceId;
        /// <summary>
        /// -1 until this server's own running event, then set once by CompareExchange; the internal
        /// constructor presets it, so that path never claims from OnServerRunning.
        /// </summary>
        private int _myId;
        /// <summary>
        /// Milliseconds; the timer is armed once with no repeat period.
        /// </summary>
        private const int NextDelay = 60000;
        private readonly Timer _checkTimer;
        internal bool _allocated;
        private IDataAccessProvider _dataAccessProvider;

        public event EventHandler ServiceAllocated;
        public event EventHandler ServerRunning;
        public event EventHandler ServiceDeallocated;

        public ServerMonitor(IServiceMarshalling framework, Guid serviceId)
        {
            _serverManager = framework.GetLoadBalancedServerManagerContext();
            _cookie = _serverManager.RegisterForLoadBalancedEvents(this);
            _myId = -1;
            _serviceId = serviceId;
            // Created disabled; only OnServerRunning arms it.
            _checkTimer = new Timer(CheckCachedServer, null, Timeout.Infinite, Timeout.Infinite);
            _dataAccessProvider = SqlDataAccessProvider.Default;
        }

        internal ServerMonitor(ILoadBalancedServerManager serverManager, int serverId, Guid serviceId, IDataAccessProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            _serverManager = serverManager;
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
                // Calls the procedure with both ids null and treats the returned value as the
                // currently allocated server.
                var newAllocatedServerId = AllocateServerID(null, null);

                var server = _serverManager?.GetLoadBalancedServers().FirstOrDefault(x => x.ServerId == newAllocatedServerId);
                // An owner absent from the server list, not running, or equal to this server leads
                // to a claim that names it as the server to replace; otherwise another running
                // server owns the service and this one releases it.
                if (server == null || !server.IsRunning || newAllocatedServerId == _myId)
                {
                    TryReplaceAllocateServer(newAllocatedServerId);
                    return;
                }

                if (newAllocatedServerId != _myId)
                {
                    Deallocate();
                }
            }
        }

        private void TryReplaceAllocateServer(int oldServerId)
        {
            // Monitor locks are reentrant, so the call from inside CheckCachedServer's lock does
            // not block.
            lock (_syncLock)
            {
                // The procedure returns the resulting owner; for example with old id 2 and this id
                // 1, a result of 1 raises ServiceAllocated once, and later results of 1 raise
                // nothing while _allocated stays true.
                if (AllocateServerID(oldServerId, _myId) == _myId)
                {
                    if (!_allocated)
                    {
                        _allocated = true;
                        ServiceAllocated?.Invoke(this, EventArgs.Empty);
                    }
                }
                else if (_allocated)
                {
                    Deallocate();
                }
            }
        }

        /// <summary>
        /// Raises ServiceDeallocated only on a change from allocated to not allocated.
        /// </summary>
        private void Deallocate()
        {
            if (_allocated)
            {
                _allocated = false;
                ServiceDeallocated?.Invoke(this, EventArgs.Empty);
            }
        }

        private int AllocateServerID(int? oldServerId, int? myId)
        {
            // Each call opens and disposes its own data-access context and returns the procedure's
            // scalar int.
            using (var dac = new DacSettings(_dataAccessProvider, ConnectionStringName).Create())
            {
                return dac.ExecuteScalar<int>(
                    "[HostServer].[AllocateServer]",
                    "ID", _serviceId,
                    "OldServerID", oldServerId,
                    "NewServerID", myId
                );
            }
        }

        public void Dispose()
        {
            // The exchange makes unregistering happen at most once across repeated Dispose calls.
            var to = Interlocked.Exchange(ref _serverManager, null);
            if (_cookie != 0 && to != null) to.UnregisterFromLoadBalancedEvents(_cookie);
            _checkTimer.Dispose();
        }

        void ISupportLoadBalancedEvents.OnServerShutdown(ILoadBalancedServer server)
        {
            // This server's own shutdown releases the service; another server's shutdown passes
            // its id as the one to replace.
            if (server.ServerId == _myId)
                Deallocate();
            else
                TryReplaceAllocateServer(server.ServerId);
        }

        void ISupportLoadBalancedEvents.OnServerStarted(ILoadBalancedServer server)
        {
        }

        void ISupportLoadBalancedEvents.OnServerRunning(ILoadBalancedServer server)
        {
            // Only the current server's own running event is acted on.
            if (server.ServerId.Equals(_serverManager.CurrentServerId))
            {
                ServerRunning?.Invoke(this, EventArgs.Empty);
                // Only the first such event, while _myId is still -1, claims the service and arms
                // the timer; later ones just raise ServerRunning.
                if (Interlocked.CompareExchange(ref _myId, _serverManager.CurrentServerId, -1) == -1)
                {
                    TryReplaceAllocateServer(-1);
                    try
                    {
                        // Exceptions from Change, such as on an already disposed timer, are
                        // swallowed.
                        _checkTimer?.Change(NextDelay, -1);
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
