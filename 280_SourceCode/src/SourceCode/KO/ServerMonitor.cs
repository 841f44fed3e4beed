/*
 * Registers with the load-balanced server manager for load-balanced events and turns the first
 * OnServerRunning notification into a single ThisServerRunning event. The constructor takes the
 * manager and current server ID from the service marshalling context; Start must then run to
 * register, and the returned cookie lets Dispose unregister. Shutdown and start notifications are
 * ignored.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.KO
{
    /// <summary>
    /// Summary description for ServerMonitor
    /// </summary>
    public class ServerMonitor : ISupportLoadBalancedEvents, IDisposable
    {
        /// <summary>
        /// Raised at most once, from the first OnServerRunning call, through a local copy of the
        /// delegate so an unsubscribe between the null check and the call cannot leave it null.
        /// </summary>
        internal event EventHandler ThisServerRunning;

        private bool m_Disposing;
        private bool m_Disposed;

        private ILoadBalancedServerManager m_serverManager;
        private int m_serverID;

        /// <summary>
        /// Registration cookie from Start; 0 means not registered, and Dispose then skips
        /// unregistering.
        /// </summary>
        private uint m_Cookie;
        private bool m_ServerIsRunning;

        public ServerMonitor(IServiceMarshalling serviceMarshalling)
        {
            ILoadBalancedServerManager loadBalancedServerManagerContext = serviceMarshalling.GetLoadBalancedServerManagerContext();

            m_serverManager = loadBalancedServerManagerContext;
            m_serverID = loadBalancedServerManagerContext.CurrentServerId;
            m_ServerIsRunning = false;
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Setting m_Disposing before the work keeps the finalizer path from entering
                // Dispose again.
                m_Disposing = true;

                if(!m_Disposed)
                {
                    if (m_Cookie != 0U)
                        m_serverManager.UnregisterFromLoadBalancedEvents(m_Cookie);

                    m_Disposed = true;
                }

                GC.SuppressFinalize(this);
            }
            else
            {
                // The finalizer calls the public Dispose, which unregisters through
                // m_serverManager, but only if disposal has not already started or finished.
                if(!m_Disposed && !m_Disposing)
                    Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Finalize
        ~ServerMonitor()
        {
            Dispose(false);
        }
        #endregion

        #region Implementation of ISupportLoadBalancedEvents

        public virtual void OnServerShutdown(ILoadBalancedServer server)
        {
        }

        public virtual void OnServerStarted(ILoadBalancedServer server)
        {
        }

        public virtual void OnServerRunning(ILoadBalancedServer server)
        {
            // m_ServerIsRunning is set after the handlers run, so later notifications do nothing.
            if (!m_ServerIsRunning)
            {
                EventArgs e = EventArgs.Empty;
                EventHandler eventHandler = ThisServerRunning;

                if(eventHandler != null)
                {
                    eventHandler(this, e);
                }

                m_ServerIsRunning = true;
            }
        }

        #endregion

        #region Start
        /// <summary>
        /// Starts this instance.
        /// </summary>
        internal void Start()
        {
            // Start must run after construction for any events to arrive; the result of the server
            // lookup is not kept.
            m_serverManager.GetLoadBalancedServerById(m_serverID);
            m_Cookie = m_serverManager.RegisterForLoadBalancedEvents(this);
        }
        #endregion
    }
}
