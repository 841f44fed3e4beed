/*
 * Switches the session's security identity for a scope. The constructor either impersonates the
 * session user or reverts to self, and Dispose applies the opposite call.
 */
using System.Threading;

namespace SourceCode.Categories.Runtime
{
    internal sealed class HostServerImpersonationContext : System.IDisposable
    {
        /// <summary>
        /// The first Dispose sets this to 1 through Interlocked.Exchange, so the opposite switch
        /// runs at most once, even if Dispose is called repeatedly or concurrently.
        /// </summary>
        private volatile int _isRestored;
        private readonly bool _impersonate;
        private readonly SourceCode.Hosting.Server.Interfaces.ISecurityManager _securityManager;
        private readonly string _sessionCookie;

        public HostServerImpersonationContext(SourceCode.Hosting.Server.Interfaces.ISecurityManager securityManager,
            string sessionCookie, bool impersonate)
        {
            _impersonate = impersonate;
            _securityManager = securityManager;
            _sessionCookie = sessionCookie;

            if (impersonate)
            {
                securityManager.ImpersonateSessionUser(sessionCookie);
            }
            else
            {
                securityManager.RevertSessionUserToSelf(sessionCookie);
            }
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _isRestored, 1) == 0)
            {
                // Dispose restores the identity by undoing the constructor's choice, not by
                // recording and restoring the state that existed before.
                if (_impersonate)
                {
                    _securityManager.RevertSessionUserToSelf(_sessionCookie);
                }
                else
                {
                    _securityManager.ImpersonateSessionUser(_sessionCookie);
                }
            }
        }
    }
}
