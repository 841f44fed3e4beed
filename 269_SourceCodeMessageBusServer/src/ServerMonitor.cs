/*
 * Decides whether the current load-balanced host server holds the message bus allocation, which is
 * recorded through the [MessageBus].[AllocateServer] stored procedure, and raises events when that
 * changes. Start records this server's id once, tries to claim the allocation and arms a one-shot
 * timer. Each timer callback runs the check chosen from the ServerSelection setting and then
 * re-arms the timer. Shutdown notifications from the server manager also lead to claiming or
 * releasing the allocation. A single lock guards the allocation flag, the delay and timer
 * replacement.
 */
using System;
using System.Linq;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.Configuration;
using SourceCode.Data;
using ServerSelection = SourceCode.MessageBus.Configuration.MessageBus.ServerSelection;

namespace SourceCode.MessageBus.Server
{
    internal sealed class ServerMonitor : ISupportLoadBalancedEvents, IDisposable
    {
        private readonly object _syncLock = new object();

        private ILoadBalancedServerManager _serverManager;
        /// <summary>
        /// Registration handle for load-balanced events; zero is treated as not registered when
        /// disposing.
        /// </summary>
        private uint _cookie;
        /// <summary>
        /// -1 means Start has not run yet; Start swaps in the real server id.
        /// </summary>
        private Int32 _myId;

        private Timer _checkTimer;
        private bool _allocated;
        /// <summary>
        /// The first check fires after 1000 ms, and each check raises this to 60000 ms for later
        /// runs.
        /// </summary>
        private Int32 _nextDelay;

        public string ConnectionStringName { get { return "HostServerDB"; } }

        public event EventHandler ThisServerAllocated;
        public event EventHandler ThisServerRunning;
        public event EventHandler ThisServerDeallocated;

        public ServerMonitor(IServiceMarshalling framework)
        {
            _serverManager = framework.GetLoadBalancedServerManagerContext();
            this._cookie = _serverManager.RegisterForLoadBalancedEvents(this);
            this._myId = -1;
            this._nextDelay = 1000;

            // Any other selection value leaves the timer null, so no periodic checks run.
            switch (MessageBusConfigurationSectionGroup.Instance.System.ServerSelection)
            {
                case ServerSelection.ThisServerOnly:
                    // The timer is created stopped; the Action passed as state picks which check
                    // the shared callback runs.
                    _checkTimer = new Timer(CheckCachedServer, (Action)CheckCachedServer, Timeout.Infinite, Timeout.Infinite);
                    break;
                case ServerSelection.AnyServerCached:
                case ServerSelection.AnyServerNow:
                    _checkTimer = new Timer(CheckCachedServer, (Action)CheckCurrentServer, Timeout.Infinite, Timeout.Infinite);
                    break;
            }
        }

        public void Start()
        {
            // Only the first call, while _myId is still -1, does any work, so repeated Start calls
            // are no-ops.
            if (Interlocked.CompareExchange(ref _myId, _serverManager.CurrentServerId, -1) == -1)
            {
                TryAllocate(-1);
                if (_checkTimer != null) _checkTimer.Change(_nextDelay, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Exceptions from the check are swallowed, and the finally block re-arms the timer whether
        /// or not the check failed.
        /// </summary>
        private void CheckCachedServer(object implementation)
        {
            try
            {
                ((Action) implementation).Invoke();
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // A check may have nulled or replaced _checkTimer; the replacement is the one
                    // re-armed here, and a disposed timer's exception is caught.
                    if (_checkTimer != null)
                        _checkTimer.Change(_nextDelay, Timeout.Infinite);
                }
                catch
                {
                }
            }
        }
        private void CheckCachedServer()
        {
            lock (_syncLock)
            {
                _nextDelay = 1 * 60 * 1000;

                Int32 serverId = 0;
                // The procedure is called without ids, and its result is treated as the server
                // that currently holds the allocation.
                using (Dac dac = new DacSettings(ConnectionStringName).Create())
                    serverId = dac.ExecuteScalar<Int32>("[MessageBus].[AllocateServer]",
                        "OldServerID", null,
                        "NewServerID", null);

                var newServer = _serverManager.GetLoadBalancedServers().FirstOrDefault(x => x.ServerId == serverId);
                // Claim when the holder is unknown, not running or this server, passing it as the
                // old id; otherwise another running server holds it, so release ours.
                if (newServer == null || !newServer.IsRunning || serverId == _myId)
                    TryAllocate(serverId);
                else if (serverId != _myId)
                    Deallocate();
            }
        }

        private void CheckCurrentServer()
        {
            lock (_syncLock)
            {
                // In cached mode the timer is dropped after the first tick, so afterwards
                // allocation changes only through Start and shutdown events.
                if (MessageBusConfigurationSectionGroup.Instance.System.ServerSelection == ServerSelection.AnyServerCached)
                {
                    _checkTimer.Dispose();
                    _checkTimer = null;
                    return;
                }

                _nextDelay = 1 * 60 * 1000;

                Int32 serverId;
                using (Dac dac = new DacSettings(ConnectionStringName).Create())
                    serverId = dac.ExecuteScalar<Int32>("[MessageBus].[AllocateServer]",
                        "OldServerID", null,
                        "NewServerID", null);

                // "Now" mode claims the allocation right away, taking it over from whichever
                // server the procedure reported.
                TryAllocate(serverId);

                _checkTimer.Dispose();
                // Later ticks then run the cached check every 60000 ms, because the callback's
                // finally block re-arms this new timer.
                _checkTimer = new Timer(CheckCachedServer, (Action)CheckCachedServer, Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so calls from the checks, which already hold the lock, do
        /// not deadlock.
        /// </summary>
        private void TryAllocate(int oldServerId)
        {
            lock (_syncLock)
            {
                // The procedure returns the id that holds the allocation after the call; a match
                // with ours means this server won it.
                if (AllocateServerID(oldServerId, _myId) == _myId)
                {
                    // The event is raised only on a change from unallocated to allocated, and
                    // handlers run while the lock is held.
                    if (!_allocated)
                    {
                        _allocated = true;
                        var handler = ThisServerAllocated;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                    }
                }
                else if (_allocated)
                    Deallocate();
            }
        }

        /// <summary>
        /// Raises the deallocated event only when moving from allocated to unallocated; a repeat
        /// call does nothing.
        /// </summary>
        private void Deallocate()
        {
            if (_allocated)
            {
                _allocated = false;
                var handler = ThisServerDeallocated;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        private void OnServerRunning(int serverId)
        {
            var handler = ThisServerRunning;
            // Running notifications for other servers are ignored.
            if (handler != null && serverId == _serverManager.CurrentServerId)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the procedure to move the allocation from oldServerId to this server's id and
        /// returns the id that ends up holding it.
        /// </summary>
        private Int32 AllocateServerID(Int32 oldServerId, Int32 newServerID)
        {
            using (Dac dac = new DacSettings(ConnectionStringName).Create())
                return dac.ExecuteScalar<Int32>("[MessageBus].[AllocateServer]",
                    "OldServerID", oldServerId,
                    "NewServerID", _myId);
        }

        #region IDisposable
        public void Dispose()
        {
            // Exchange ensures unregistration happens once, even if Dispose is called again or
            // concurrently.
            var manager = Interlocked.Exchange(ref _serverManager, null);
            if (manager != null && _cookie != 0)
                manager.UnregisterFromLoadBalancedEvents(_cookie);
            lock (_syncLock)
            {
                var timer = _checkTimer;
                // Clearing the field under the lock stops an in-flight callback from re-arming the
                // timer.
                _checkTimer = null;
                if (timer != null)
                    timer.Dispose();
            }
        }
        #endregion

        #region ISupportLoadBalancedEvents
        void ISupportLoadBalancedEvents.OnServerShutdown(ILoadBalancedServer server)
        {
            // When this server shuts down it releases the allocation; when another server shuts
            // down, its id is passed as the old id so this server may take over.
            if (server.ServerId == _myId) Deallocate();
            else TryAllocate(server.ServerId);
        }
        void ISupportLoadBalancedEvents.OnServerStarted(ILoadBalancedServer server) { }
        void ISupportLoadBalancedEvents.OnServerRunning(ILoadBalancedServer server) { OnServerRunning(server.ServerId); }
        #endregion
    }
}
