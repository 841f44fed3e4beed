/*
 * Decides whether the current session's owner is a server administrator by asking the server,
 * through a marshalled VerifyAdminUser call, with the owner's FQN and session cookie;
 * ThrowIfNotAdmin turns a negative answer into an exception.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.FeatureSettings
{
    /// <summary>
    /// AuthManager handles authentication for triggering methods, requireing current logged-on user to be administrator
    /// </summary>
    class AuthManager : IAuthManager
    {
        private readonly IServerMarshaling _serverMarshaling = null;
        private readonly ISessionManager _sessionManager = null;

        public AuthManager(IServerMarshaling serverMarshaling, ISessionManager sessionManager)
        {
            _serverMarshaling = serverMarshaling;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Returns false rather than throwing when either dependency is null, when the owner FQN is
        /// null or blank, or when the marshalled call returns anything other than a bool.
        /// </summary>
        public bool IsCurrentUserAdmin()
        {
            var userFQN = _sessionManager?.CurrentSessionOwner?.FQN;
            if (_serverMarshaling != null &&
                !string.IsNullOrWhiteSpace(userFQN) &&
                _serverMarshaling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[] { userFQN }, _sessionManager.CurrentSessionCookie) is bool isAdmin)
            {
                return isAdmin;
            }

            return false;
        }

        public void ThrowIfNotAdmin()
        {
            if (!IsCurrentUserAdmin())
            {
                throw new Exception(Resources.ExceptionMessage.UserNotAnAdministratorError);
            }
        }
    }
}
