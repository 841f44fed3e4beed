using System;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.ServerManagement
{
    /// <summary>
    /// Builds the connection strings the management classes open: an integrated, primary login to
    /// the given host server and port.
    /// </summary>
    public class ConnectionHelper
    {
        public string GetWorkflowManagementConnectionString(string server, uint port)
        {
            return GetConnectionString(server, port);
        }

        public string GetWorkflowClientConnectionString(string server, uint port)
        {
            return GetConnectionString(server, port);
        }

        private static string GetConnectionString(string server, uint port)
        {
            SCConnectionStringBuilder builder = new SCConnectionStringBuilder();
            builder.Host = server;
            builder.Port = port;
            builder.Integrated = true;
            builder.IsPrimaryLogin = true;
            return builder.ConnectionString;
        }
    }
}
