/*
 * Suspends a named session for the life of this object and resumes it on Dispose, exposing the
 * ServerSession that the suspend call returns. A using block therefore brackets the suspension.
 */
namespace SourceCode.Deployment.Runtime
{
    using System;
    using SourceCode.Deployment.Management;

    internal class SessionContext : IDisposable
    {
        private SessionManager _sessionManager;
        private string _sessionName;

        public SessionContext(SessionManager sessionManager, string sessionName)
        {
            _sessionManager = sessionManager;
            _sessionName = sessionName;
            Session = _sessionManager.SuspendSession(_sessionName);
        }

        public void Dispose()
        {
            _sessionManager.ResumeSession(_sessionName);
        }

        public ServerSession Session { get; private set; }
    }
}
