/*
 * Reads and updates stored service instance definitions through ServiceManagementServer. Both
 * methods open a connection using the session connection string, which the security manager
 * context derives from the current session cookie. They then call the matching server method
 * inside a using block that disposes the connection. GetServiceInstance catches every exception
 * and returns null. UpdateServiceInstance lets exceptions reach the caller and returns the
 * server's boolean result.
 */
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.Management;
using System;

namespace SourceCode.SmartObjects.Services.AssureSign.Clients
{
    public class ServiceManagementServerClient : IServiceManagementServerClient
    {
        /// <summary>
        /// Supplied by the hosting server. Security and session contexts are taken from it at call
        /// time, so each call uses the session that is current at that moment.
        /// </summary>
        private Hosting.Server.Interfaces.IServerMarshaling _serverMarshalling;

        public ServiceManagementServerClient(Hosting.Server.Interfaces.IServerMarshaling serverMarshalling)
        {
            this._serverMarshalling = serverMarshalling;
        }

        public Hosting.Server.Interfaces.IServerMarshaling ServerMarshalling
        {
            get { return _serverMarshalling; }
        }

        public string GetServiceInstance(Guid serviceInstanceGuid)
        {
            string serviceInstance;
            try
            {
                ServiceManagementServer srvMgmtSrv = new ServiceManagementServer();
                using (srvMgmtSrv.CreateConnection())
                {
                    string connStr = ServerMarshalling
                           .GetSecurityManagerContext()
                           .GetSessionConnectionString(ServerMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                    srvMgmtSrv.Connection.Open(connStr);

                    serviceInstance = srvMgmtSrv.GetServiceInstance(serviceInstanceGuid);
                }
            }
            catch (Exception)
            {
                // A null result covers a failed connection, a failed open and a failed lookup
                // alike.
                return null;
            }
            
            return serviceInstance;
        }

        public bool UpdateServiceInstance(Guid serviceInstanceGuid, string serviceInstanceDefinition)
        {
            bool retVal = false;
            ServiceManagementServer srvMgmtSrv = new ServiceManagementServer();
            using (srvMgmtSrv.CreateConnection())
            {
                string connStr = ServerMarshalling
                       .GetSecurityManagerContext()
                       .GetSessionConnectionString(ServerMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                srvMgmtSrv.Connection.Open(connStr);

                retVal = srvMgmtSrv.UpdateServiceInstance(serviceInstanceGuid, serviceInstanceDefinition);
            }
            return retVal;
        }
    }
}
