/*
 * Serves service-instance configuration and service-type lookups through a service management
 * connection obtained from a ManagementService. The connection is fetched on first use and cached,
 * so every later lookup reuses the same one. After Dispose, both lookups throw
 * ObjectDisposedException and the cached server's Connection has been disposed. The store owns
 * that connection, so whoever creates the store must dispose it.
 */
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.Management;
using System;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    /// <summary>
    /// Service Instance information.
    /// </summary>
    internal class ServiceInstanceStore : IServiceInstanceStore, IDisposable
    {
        ManagementService k2ManagementService;
        ServiceManagementServer serviceManagementServer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceInstanceStore"/> class.
        /// </summary>
        /// <param name="managementService">The CALRELIO Management service.</param>
        public ServiceInstanceStore(ManagementService managementService)
        {
            k2ManagementService = managementService;
        }

        /// <summary>
        /// Returns a live service management connection.
        /// </summary>
        /// <returns>A service management connection.</returns>
        ServiceManagementServer GetSms()
        {
            // Lazy creation: nothing is opened until the first lookup, and later calls return the
            // cached instance.
            if (serviceManagementServer == null)
            {
                serviceManagementServer = k2ManagementService.GetConnection();
            }
            return serviceManagementServer;
        }
        #region IServiceInstanceStore
        public string GetExistingServiceInstanceConfiguration(Guid serviceInstanceGuid)
        {
            // Checking before GetSms means a disposed store never creates a new connection.
            if (disposedValue)
                throw new ObjectDisposedException("ServiceInstanceStore");

            return GetSms().GetExistingServiceInstanceConfiguration(serviceInstanceGuid);
        }

        public string GetServiceType(Guid ServiceTypeGuid)
        {
            if (disposedValue)
                throw new ObjectDisposedException("ServiceInstanceStore");

            return GetSms().GetServiceType(ServiceTypeGuid);
        }

        #endregion IServiceInstanceStore

        #region IDisposable Support
        /// <summary>
        /// Once true, it stays true; both lookups and further Dispose calls depend on it.
        /// </summary>
        bool disposedValue = false;

        /// <summary>
        /// Disposes the store and the serviceManagementServer connection.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // If no lookup ever ran, no server was created and there is nothing to
                    // release.
                    if (serviceManagementServer != null)
                    {
                        if (serviceManagementServer.Connection != null)
                        {
                            serviceManagementServer.Connection.Dispose();
                        }
                    }
                }

                // Set even when disposing is false, so the store still counts as disposed.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
