using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Services
{
    /// <summary>
    /// Base of the services the host server hosts: the host calls Init once, hands the service its
    /// session manager when it enrolls it, and calls Unload when it stops.
    /// </summary>
    public abstract class HostableService : IHostableService
    {
        private ISessionManager m_SessionManager;

        public event ServiceEvent serviceEvent;

        public abstract void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling);

        public virtual void Unload()
        {
            m_SessionManager = null;
        }

        public virtual void SetSessionManager(ISessionManager SessionManager)
        {
            m_SessionManager = SessionManager;
        }
    }
}
