/*
 * Supplies an IServiceInstanceStore, either a store handed in directly or a new
 * ServiceInstanceStore wrapped around a ManagementService.
 */
using System;
using SourceCode.SmartObjects.Services.K2Management.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    internal class ServiceInstanceStoreFactory
    {
        #region Members
        private ManagementService k2ManagementService;
        private IServiceInstanceStore svcInstnaceStore;
        #endregion

        #region Constructor
        internal ServiceInstanceStoreFactory(ManagementService managementService)
        {
            this.k2ManagementService = managementService;
        }

        internal ServiceInstanceStoreFactory(IServiceInstanceStore serviceInstanceStore)
        {
            this.svcInstnaceStore = serviceInstanceStore;
        }
        #endregion

        #region Methods

        internal IServiceInstanceStore BuildServiceInstanceStore()
        {
            // A preset store takes priority and the same instance is returned on every call.
            // Otherwise each call builds a new ServiceInstanceStore.
            if (this.svcInstnaceStore != null)
            {
                return this.svcInstnaceStore;
            }

            // This check is reached only through the management-service constructor, so a null
            // service given there fails here rather than in the constructor.
            if (this.k2ManagementService == null)
            {
                throw new InvalidOperationException("ManagementService object is null");
            }
            else
            {
                return new ServiceInstanceStore(k2ManagementService);
            }
        }
        #endregion
    }
}
