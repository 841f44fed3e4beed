/*
 * Builds a single ServerConnectionClass at construction and registers it, along with three objects
 * obtained from it, in a ServiceContainer. It then answers GetService lookups from that container
 * until it is disposed.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Deployment
{
    public class DeploymentServiceProvider : IServiceProvider, IDisposable
    {
        public ServiceContainer BaseApiServiceContainerProvider;
        ServerConnectionClass _serverConnectionClass;

        public DeploymentServiceProvider()
        {
            Initialize();
        }

        void Initialize()
        {
            _serverConnectionClass = new ServerConnectionClass();
            BaseApiServiceContainerProvider = new ServiceContainer();
            // The connection is registered under IProvideBaseAPI. The next three services are also
            // obtained from this same instance.
            BaseApiServiceContainerProvider.AddService(typeof(IProvideBaseAPI), _serverConnectionClass);
            BaseApiServiceContainerProvider.AddService(typeof(IEnvironmentSettingsManager), _serverConnectionClass.GetEnvironmentSettingsManagerInstance());
            BaseApiServiceContainerProvider.AddService(typeof(ISmartObjectClientServerClient), _serverConnectionClass.GetSmartObjectClientServer());
            BaseApiServiceContainerProvider.AddService(typeof(IWorkflowContextProvider), new WorkflowContextProvider(_serverConnectionClass.GetDesignerManagementClient()));
        }

        /// <summary>
        /// Delegates to the container. A type not added in Initialize yields null, since the
        /// container has no parent provider.
        /// </summary>
        public Object GetService(Type serviceType)
        {
            return BaseApiServiceContainerProvider.GetService(serviceType);
        }


        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops. The container is disposed only
            // when disposing is true.
            if (!disposedValue)
            {
                if (disposing)
                {
                    BaseApiServiceContainerProvider.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

}
