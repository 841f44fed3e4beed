using System;
using System.Configuration;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management;

namespace BrokerManagement.Tools
{
    /// <summary>
    /// Opens the console's management servers on the host server that the app settings name
    /// ("hostserver" and "port"), with integrated authentication, as the export and import forms do.
    /// </summary>
    public static class TestConsoleHelper
    {
        public static string GetConnectionString()
        {
            SCConnectionStringBuilder builder = new SCConnectionStringBuilder();
            builder.Host = ConfigurationManager.AppSettings["hostserver"];
            builder.Port = UInt32.Parse(ConfigurationManager.AppSettings["port"]);
            builder.Integrated = true;
            builder.IsPrimaryLogin = true;
            return builder.ConnectionString;
        }

        public static SmartObjectManagementServer GetSmartObjectManagementServer()
        {
            SmartObjectManagementServer server = new SmartObjectManagementServer();
            Open(server);
            return server;
        }

        public static ServiceManagementServer GetServiceManagementServer()
        {
            ServiceManagementServer server = new ServiceManagementServer();
            Open(server);
            return server;
        }

        /// <summary>
        /// A connection that fails to open is closed again before the error goes to the caller.
        /// </summary>
        static void Open(BaseAPI server)
        {
            server.CreateConnection();
            try
            {
                server.Connection.Open(GetConnectionString());
            }
            catch
            {
                server.Connection.Dispose();
                throw;
            }
        }
    }
}
