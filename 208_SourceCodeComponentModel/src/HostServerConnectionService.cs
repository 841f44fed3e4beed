/*
 * Exposes an existing host server connection as a service and reports its state straight from that
 * connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SourceCode.ComponentModel.Design;
using SourceCode.ComponentModel.Services;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.ComponentModel
{
    public class HostServerConnectionService : IHostServerConnectionService
    {
        BaseAPIConnection _connection;

        public HostServerConnectionService(BaseAPIConnection connection)
        {
            // Null is rejected here, so IsConnected can read the connection without a check.
            if (connection == null)
                throw new ArgumentOutOfRangeException(Resources.HostServerConnectionServiceInstantiatedWithNullBaseAPIConnection);

            _connection = connection;
        }

        public BaseAPIConnection BaseAPIConnection
        {
            get
            {
                return _connection;
            }
        }

        public bool IsConnected
        {
            get
            {
                // Read on every call; no state is cached.
                return _connection.IsConnected;
            }
        }
    }

}
