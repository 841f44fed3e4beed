using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Common.Hosting
{
    /// <summary>
    /// Manages a connection to CALRELIO server hosting environment.
    /// </summary>
    /// <typeparam name="T"><see cref="BaseAPI"/> type.</typeparam>
    public class PlatformServer<T>: IDisposable where T: BaseAPI, new()
    {
        private readonly BaseAPI _connection;
        private readonly string _connectionstring;
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformServer{T}"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public PlatformServer(string connectionString)
        {
            Requires.NotNullOrWhiteSpace(connectionString, "connectionString");

            // The API object is created, given a connection and opened in that order; Connection
            // is used on the next line and would not exist without CreateConnection.
            _connection = new T();
            _connection.CreateConnection();
            _connection.Connection.Open(connectionString);
            // Kept so impersonation can later inspect the Integrated and Password settings.
            _connectionstring = connectionString;
        }

        /// <summary>
        /// Gets the API connection.
        /// </summary>
        /// <value>
        /// The <typeparamref name="T"/>.
        /// </value>
        public T Connection
        {
            get
            {
                return _connection as T;
            }
        }

        /// <summary>
        /// Disposes the specified class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// If the current connection was an integrated to be called with the UserName of the SmartObject.
        /// </summary>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="securityManager">The security manager.</param>
        /// <param name="userName">The user name.</param>
        /// <returns>True if the session is impersonated, false otherwise.</returns>
        internal bool ImpersonateSessionUser(ISessionManager sessionManager, ISecurityManager securityManager, string userName)
        {
            try
            {
                // Reads the SessionCookie member by reflection, including non-public members on
                // base types; GetPropertyValue throws if no such member exists.
                var cookie = _connection.GetPropertyValue("SessionCookie") as string;
                if (string.IsNullOrWhiteSpace(cookie))
                {
                    return false;
                }

                var session = sessionManager.GetActiveSession(cookie);
                // The comparison ignores case; if the session owner already is the requested user,
                // no impersonation is done.
                if (string.Equals(userName, session?.Owner?.PrimaryCredential?.FullyQualifiedName?.FQN, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                var connectionBuilder = new SCConnectionStringBuilder(_connectionstring);
                // Impersonation is attempted only on integrated connections with no explicit
                // password.
                if (!connectionBuilder.Integrated || !string.IsNullOrEmpty(connectionBuilder.Password))
                {
                    return false;
                }

                // Returns true only after the security manager has been asked to impersonate the
                // user on this session cookie.
                securityManager.ImpersonateSessionUserByName(cookie, userName, ImpersonationType.Domain, true);
                return true;
            }
            catch
            {
                // Any failure closes the connection before rethrowing, so the instance is unusable
                // afterwards.
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Disposes the specified class.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless; the connection is disposed at most
            // once.
            if (!_isDisposed && disposing)
            {
                _connection?.Connection?.Dispose();
                _isDisposed = true;
            }
        }
    }
}
