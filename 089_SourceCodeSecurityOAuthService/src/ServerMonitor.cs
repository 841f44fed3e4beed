/*
 * Elects one server in a load-balanced farm to hold a shared allocation record kept through
 * IDataLayer.AllocateServer. Start checks once, subscribes to farm events, and arms a one-shot
 * timer that rechecks every 60 seconds. Each check reads the recorded holder and keeps, claims or
 * gives up the slot. The _allocated flag makes ThisServerAllocated and ThisServerDeallocated fire
 * only when the state changes. All state changes run under one lock shared by the timer thread and
 * the event callbacks.
 */
using System;
using System.Linq;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.OAuth.Service
{
    /// <summary>
    /// Class to determine a service/server to designate in a load balanced environment
    /// </summary>
    internal class ServerMonitor : ISupportLoadBalancedEvents, IDisposable
    {
        /// <summary>
        /// Monitor locks are reentrant, so CheckCachedServer can call Allocate and Deallocate while
        /// already holding this lock.
        /// </summary>
        private object _syncLock = new object();

        private const string ConnectionStringName = "HostServerDB";

        #region fields
        private ILoadBalancedServerManager _serverManager;
        private IDataLayer _dataLayer;
        private uint _cookie;
        internal int _myId;
        private Timer _checkTimer;
        private bool _allocated;
        #endregion fields


        #region Events        

        public event EventHandler ThisServerAllocated;

        public event EventHandler ThisServerDeallocated;

        public event EventHandler ThisServerRunning;
        #endregion Events

        #region Constructor
        /// <summary>
        /// ServerMonitor for designation of an OAuth service/server
        /// </summary>
        /// <param name="framework">The marshalling framework.</param>
        public ServerMonitor(IServiceMarshalling framework, IDataLayer dataLayer)
        {
            _dataLayer = dataLayer;
            _serverManager = framework.GetLoadBalancedServerManagerContext();
            // The timer starts disabled, and only Start arms it.
            _checkTimer = new Timer(CheckCachedServer, null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region Methods

        public void Start()
        {
            _myId = _serverManager.CurrentServerId;
            // This first check runs on the caller's thread, so its exceptions leave Start, unlike
            // the timer-driven checks.
            CheckCachedServer();
            _cookie = _serverManager.RegisterForLoadBalancedEvents(this);
            // The timer has a 60000 ms due time and no period, so it fires once. The callback
            // re-arms it, so checks never overlap.
            _checkTimer.Change(60000, Timeout.Infinite);
        }

        #region Check Cache

        private void CheckCachedServer()
        {
            lock(_syncLock)
            {
                int serverID = _dataLayer.AllocateServer(null, null);

                var ss = _serverManager.GetLoadBalancedServers().Where(x => x.ServerId == serverID).FirstOrDefault();

                // For example, if the record holds 3 and this server is 5: when server 3 is
                // running, this one deallocates. When server 3 is missing or stopped, this one
                // tries to take over from 3. If the record holds 5, the claim is simply
                // reconfirmed.
                if (ss == null || !ss.IsRunning || serverID == _myId)
                {
                    Allocate(serverID);
                }
                else
                {
                    Deallocate();
                }
            }
        }

        private void Allocate(int oldId)
        {
            lock(_syncLock)
            {
                // The claim names the expected old holder. If another server took the slot first,
                // the returned id differs and this server steps down.
                if(_dataLayer.AllocateServer(oldId, _myId) == _myId)
                {
                    if(!_allocated)
                    {
                        _allocated = true;
                        ThisServerAllocated?.Invoke(this, EventArgs.Empty);
                    }
                }
                else if(_allocated)
                    Deallocate();
            }
        }

        private void Deallocate()
        {
            lock(_syncLock)
            {
              if(_allocated)
                {
                    _allocated = false;
                    ThisServerDeallocated?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Exceptions are swallowed so the timer thread survives. The finally block re-arms the
        /// timer even after a failed check, so checking keeps going.
        /// </summary>
        private void CheckCachedServer(object state)
        {
            try
            {
                CheckCachedServer();
            }
            catch { }
            finally
            {
                try { _checkTimer.Change(60000, Timeout.Infinite); } catch { }
            }
        }
        #endregion Check Cache

        #endregion Methods

        #region ISupportLoadBalancedEvents
        public void OnServerShutdown(ILoadBalancedServer server)
        {
            // When another server shuts down, this one tries to take the slot from it. When this
            // server shuts down, it only clears its own flag.
            if(server.ServerId == _myId)
                Deallocate();
            else Allocate(server.ServerId);
        }

        public void OnServerRunning(ILoadBalancedServer server)
        {
            ThisServerRunning?.Invoke(this, EventArgs.Empty);
        }

        public void OnServerStarted(ILoadBalancedServer server)
        {
            CheckCachedServer();
        }
        #endregion ISupportLoadBalancedEvents

        #region IDisposable Support        

        public void Dispose()
        {
            // Swapping the manager to null means only the first Dispose call unregisters the
            // cookie.
            ILoadBalancedServerManager srv = Interlocked.Exchange(ref _serverManager, null);
            if(srv != null)
                srv.UnregisterFromLoadBalancedEvents(_cookie);

        }
        #endregion


    }
}
