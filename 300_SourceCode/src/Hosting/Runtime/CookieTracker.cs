using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime
{
    /// <summary>
    /// Carries only the id of the server that shut down, so handlers never hold a reference to the
    /// server object itself.
    /// </summary>
    public class ServerEventArgs : EventArgs
    {
        private readonly int _serverId;
        public ServerEventArgs(int serverId)
        {
            _serverId = serverId;
        }
        public int ServerId
        {
            get
            {
                return _serverId;
            }
        }
    }

    /// <summary>
    /// ServerMonitor subscribes to ILoadBalancedServer events and raises ServerShutdown events
    /// </summary>
    internal sealed class ServerMonitor : ISupportLoadBalancedEvents, IDisposable
    {
        private ILoadBalancedServerManager _serverManager = null;
        private readonly uint _cookie = 0;
        public event EventHandler<ServerEventArgs> ServerShutdown;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serverManager">ILoadBalancedServerManager interface references a cookie server</param>
        public ServerMonitor(ILoadBalancedServerManager serverManager)
        {
            _serverManager = serverManager;
            // Registration happens in the constructor, so events can arrive before the caller has
            // attached a ServerShutdown handler; any that do are dropped.
            _cookie = _serverManager.RegisterForLoadBalancedEvents(this);
        }

        /// <summary>
        /// This mehthod should be called when a cookie server is removed. This should ensure that we cannot receive any more events after the cookie server is removed.
        /// </summary>
        public void Dispose()
        {
            // Swapping the field to null atomically means only one of several concurrent or
            // repeated Dispose calls gets the manager and unregisters.
            ILoadBalancedServerManager manager = System.Threading.Interlocked.Exchange(ref _serverManager, null);
            // A zero cookie is treated as "not registered", so nothing is unregistered for it.
            if (_cookie != 0 && manager != null)
            {
                manager.UnregisterFromLoadBalancedEvents(_cookie);
            }
        }

        public void OnServerShutdown(ILoadBalancedServer server)
        {
            // The null-conditional invoke copies the delegate first, so a handler removed on
            // another thread between the check and the call cannot cause a null reference.
            ServerShutdown?.Invoke(this, new ServerEventArgs(server.ServerId));
        }

        /// <summary>
        /// Only shutdown is reported; start and running notifications are accepted and ignored.
        /// </summary>
        public void OnServerStarted(ILoadBalancedServer server)
        {
            // Not implemented
        }

        public void OnServerRunning(ILoadBalancedServer server)
        {
            // Not implemented
        }
    }
}
