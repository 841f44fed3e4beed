using System;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// Represents the primary class to interact with identities such as users and groups.
    /// </summary>
    internal class IdentityContext : IIdentityContext
    {
        private INativeUserRoleManagerConnection _nativeConnection;
        private UserSet _users;

        /// <summary>
        /// Initializes a new IdentityContext class with the provided BaseAPIConnection.
        /// </summary>
        /// <param name="baseApiConnection">The base API connection to use.</param>
        public IdentityContext(BaseAPIConnection baseApiConnection)
        {
            _nativeConnection = new NativeUserRoleManagerConnection(baseApiConnection);
            // Users and every query built from it share this single native connection.
            _users = new UserSet(_nativeConnection);
        }

        /// <summary>
        /// Gets a collection of IUser.
        /// </summary>
        public IUserSet Users
        {
            get { return _users; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            _nativeConnection.Dispose();
        }

        #endregion IDisposable Members
    }
}
