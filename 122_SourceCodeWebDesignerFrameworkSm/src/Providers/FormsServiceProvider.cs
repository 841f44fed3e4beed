/*
 * Builds a service container that hands out wrapped forms, category and SmartObject management
 * clients, all sharing one connection. The constructor fills the container at once. The forms
 * manager wrapper is registered first. The category server and SmartObject wrappers are then built
 * by reading that wrapper back out of the container and copying its Connection onto their new
 * clients. Callers resolve services by interface type through GetService, and Dispose tears the
 * container down.
 */
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using SourceCode.WebDesigner.Framework.SmartForms.Wrappers;
using SourceCode.WebDesigner.ServerProvider;
using System;
using System.ComponentModel.Design;

namespace SourceCode.WebDesigner.Framework.SmartForms.Providers
{
    public class FormsServiceProvider: IServiceProvider, IDisposable, IFormsServiceProvider
    {
        /// <summary>
        /// Holds the three registrations made in Initialize; GetService and Dispose both act on it.
        /// </summary>
        public ServiceContainer ServiceContainerProvider;

        #region Implement Idisposible Patterns (https://docs.microsoft.com/en-us/dotnet/standard/garbage-collection/implementing-dispose)

        private bool disposedValue = false; // To detect redundant calls
        #endregion
        public FormsServiceProvider()
        {
            Initialize();
        }

        private void Initialize()
        {
            ServiceContainerProvider = new ServiceContainer();

            // This line must run before the next two, because both of their factory methods fetch
            // this service from the container. Without it, the cast yields null and reading
            // Connection throws.
            ServiceContainerProvider.AddService(typeof(IFormsManagerWrapper), GetFormsManagerWrapperInstance());
            ServiceContainerProvider.AddService(typeof(ICategoryServerWrapper), GetCategoryServerWrapperInstance());
            ServiceContainerProvider.AddService(typeof(ISmartObjectManagementServerWrapper), GetSmartObjectManagementServerWrapperInstance());
        }

        /// <summary>
        /// Returns null for a type with no registration, as ServiceContainer does, so callers
        /// should check the result.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return ServiceContainerProvider.GetService(serviceType);
        }

        private IFormsManagerWrapper GetFormsManagerWrapperInstance()
        {
            return ConnectionClass.GetBaseApi<FormsManager>().ToFormsManagerWrapper();
        }

        private ICategoryServerWrapper GetCategoryServerWrapperInstance()
        {
            CategoryServer categoryServer = new CategoryServer();
            IFormsManagerWrapper formsManager = (IFormsManagerWrapper)GetService(typeof(IFormsManagerWrapper));
            // Copies the forms manager's connection object so both clients use one connection.
            categoryServer.Connection = formsManager.Connection;
            return categoryServer.ToCategoryServerWrapper();
        }

        private ISmartObjectManagementServerWrapper GetSmartObjectManagementServerWrapperInstance()
        {
            SmartObjectManagementServer smartObjectManagementServer = new SmartObjectManagementServer();
            IFormsManagerWrapper formsManager = (IFormsManagerWrapper)GetService(typeof(IFormsManagerWrapper));
            smartObjectManagementServer.Connection = formsManager.Connection;
            return smartObjectManagementServer.ToSmartObjectManagementServer();
        }

        #region disposed
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposing the ServiceContainer also disposes each registered service that
                    // implements IDisposable, which includes the forms manager wrapper and,
                    // through it, the FormsManager.
                    ServiceContainerProvider.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to finalize this instance once it has been disposed
            // explicitly.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
