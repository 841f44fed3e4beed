using System;
using SourceCode.Security.UserRoleManager.Client;

namespace SourceCode.ServerManagement
{
    /// <summary>
    /// Reads the host server's user and role settings.
    /// </summary>
    public class UserRoleManagement : IDisposable
    {
        private UserRoleManagerServer _server = new UserRoleManagerServer();
        private readonly string _connectionString;

        public UserRoleManagement(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// The label used when a name carries none; the connection opens on the first call.
        /// </summary>
        public string GetDefaultLabelName()
        {
            if (_server.Connection == null)
            {
                _server.CreateConnection();
                _server.Connection.Open(_connectionString);
            }
            return _server.GetDefaultLabelName();
        }

        public void Dispose()
        {
            if (_server != null && _server.Connection != null)
            {
                _server.Connection.Close();
                _server.Connection.Dispose();
            }
            _server = null;
        }
    }
}
