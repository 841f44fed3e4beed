/*
 * Wraps an authorization client behind an interface, forwarding class lookups and per-object
 * rights checks unchanged, and on disposal closes and deletes the wrapped client's connection
 * once.
 */
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.Interfaces.Clients;
using System;
using System.Threading;

namespace SourceCode.BeltaTia.Clients.Legacy
{
    public class AuthorizationClient : IAuthorizationClient, IDisposable
    {
        private Authorization.Client.AuthorizationClient AuthClient;
        /// <summary>
        /// Starts at 1 so the instance reads as disposed until the constructor has stored the
        /// client and reset it to 0.
        /// </summary>
        private volatile int _isDisposed = 1;

        public AuthorizationClient(Authorization.Client.AuthorizationClient authClient)
        {
            AuthClient = authClient;
            _isDisposed = 0;
        }

        public IAuthorizationClass GetClass(string className) => AuthClient.GetClass(className);

        public bool IsAuthorizedForObject(string identityName, IdentityType identityType, Guid objectID, long rights)
            => AuthClient.IsAuthorizedForObject(identityName, identityType, objectID, rights);

        public bool IsDisposed => _isDisposed == 1;

        private void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first Dispose call run the teardown; later or
            // concurrent calls get 1 back and skip it.
            if (disposing && Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                if (AuthClient.Connection != null)
                {
                    // Only an open connection is closed, but the connection is deleted either way.
                    if (AuthClient.Connection.IsConnected)
                    {
                        AuthClient.Connection.Close();
                    }
                    AuthClient.DeleteConnection();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
