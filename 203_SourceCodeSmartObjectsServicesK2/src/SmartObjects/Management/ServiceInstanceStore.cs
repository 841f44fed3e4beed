/*
 * Answers IServiceInstanceStore lookups by delegating to a ServiceManagementServer that is fetched
 * through the ManagementService's GetConnection on first use and reused afterwards. Both lookups
 * throw ObjectDisposedException once the store is disposed. Dispose disposes the cached server's
 * Connection, if a server was ever fetched, and then marks the store as disposed, so later Dispose
 * calls do nothing.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.HostServerInterfaces;
using SourceCode.SmartObjects.Services.Management;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    internal class ServiceInstanceStore : IServiceInstanceStore, IDisposable
    {
        private readonly ManagementService k2ManagementService;
        private ServiceManagementServer serviceManagementServer;
        private bool disposedValue;

        public ServiceInstanceStore(ManagementService managementService)
        {
            k2ManagementService = managementService;
        }

        /// <summary>
        /// Fetches the server only while the cached field is null; every later call returns the
        /// same instance.
        /// </summary>
        private ServiceManagementServer GetSms()
        {
            if (serviceManagementServer == null)
            {
                serviceManagementServer = k2ManagementService.GetConnection();
            }

            return serviceManagementServer;
        }

        public string GetExistingServiceInstanceConfiguration(Guid serviceInstanceGuid)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException(nameof(ServiceInstanceStore));
            }

            return GetSms().GetExistingServiceInstanceConfiguration(serviceInstanceGuid);
        }

        public string GetServiceType(Guid ServiceTypeGuid)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException(nameof(ServiceInstanceStore));
            }

            return GetSms().GetServiceType(ServiceTypeGuid);
        }

        /// <summary>
        /// With disposing false, the connection is left alone and only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // If no lookup ever ran, no server was fetched and there is nothing to
                    // dispose.
                    if (serviceManagementServer != null && serviceManagementServer.Connection != null)
                    {
                        serviceManagementServer.Connection.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
