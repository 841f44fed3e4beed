/*
 * Opens a ServiceManagementServer connection for the current session on first use and forwards two
 * queries to it, returning their string results. The ServiceManagementServer property holds the
 * one shared connection: the first read builds it from the session's connection string, opens it
 * and applies pass-through impersonation, and later reads reuse it. Assigning through the setter
 * replaces it and bypasses that set-up.
 */
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using System;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Clients
{
    public class ServiceManagementClient : IServiceManagementClient
    {
        private readonly Hosting.Server.Interfaces.IServerMarshaling _serverMarshaling;

        public ServiceManagementServer ServiceManagementServer
        {
            get
            {
                // The field is set only after the connection opens, so if opening throws, later calls
                // try again.
                if (_serviceManagementServer == null)
                {
                    var secMgr = _serverMarshaling.GetSecurityManagerContext();
                    var sessionMgr = _serverMarshaling.GetSessionManagerContext();
                    var connString = secMgr.GetSessionConnectionString(sessionMgr.CurrentSessionCookie);
                    var server = new ServiceManagementServer();
                    server.CreateConnection();
                    server.Connection.Open(connString);
                    // Applied after Open, on the live connection, with the session cookie read
                    // again.
                    server.Connection.ImpersonateIfPassThrough(_serverMarshaling, _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
                    _serviceManagementServer = server;
                }

                return _serviceManagementServer;
            }
            set
            {
                _serviceManagementServer = value;
            }
        }

        private ServiceManagementServer _serviceManagementServer;

        /// <summary>
        /// Stores the marshaling object only; the connection waits for the first query.
        /// </summary>
        public ServiceManagementClient(Hosting.Server.Interfaces.IServerMarshaling serverMarshaling)
        {
            if (serverMarshaling == null)
            {
                throw new ArgumentNullException("serverMarshaling");
            }

            _serverMarshaling = serverMarshaling;
        }

        public string GetServiceInstancesCompact(Guid serviceTypeGuid)
        {
            // Each query reaches the lazy property, so the first one made opens the connection;
            // the server's text is returned unchanged.
            return ServiceManagementServer.GetServiceInstancesCompact(serviceTypeGuid);
        }

        public string GetServiceTypes()
        {
            return ServiceManagementServer.GetServiceTypes();
        }
    }
}
