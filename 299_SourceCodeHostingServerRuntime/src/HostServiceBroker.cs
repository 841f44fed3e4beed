#region

using System;
using System.Runtime.InteropServices;
using SourceCode.Hosting.Server.Interfaces;

#endregion

namespace SourceCode.Hosting.Server.Runtime {
    #region HostServiceBroker class

    /// <summary>
    /// Acts as a wrapper class for exposed framework services and provides specialized behaviour for handling hosted services.
    /// </summary>
    internal class HostServiceBroker : HostBase, IServiceMarshalling {
        #region Instance variables

        /// <summary>
        /// Taken once at construction; the broker depends on it for its whole lifetime.
        /// </summary>
        private IServerMarshaling m_ServerMarshaling;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FrameWorkContext">Set property value</param>
        public HostServiceBroker(IFramework FrameWorkContext) : base(FrameWorkContext) {
            // If GetServerMarshallingContext throws, the finally disposes the half-built object so
            // it does not stay connected to remoting. The exception still reaches the caller.
            bool SuccessFulInit = false;
            try {
                m_ServerMarshaling = m_FrameWorkContext.GetServerMarshallingContext();
                SuccessFulInit = true;
            } finally {
                if (!SuccessFulInit) {
                    Dispose(true);
                }
            }
        }

        #region IServiceMarshalling Members

        /// <summary>
        /// Adds the Hosted Service to the framework using its Type passed as an argument
        /// Note: the service's lifetime is controlled by the caller
        /// </summary>
        /// <param name="type">The type from which an instance will be created and hosted by the framework</param>
        /// <param name="instance">Instance of an already initialised hosted server</param>
        public virtual void AddHostedService(Type type, object instance) {
            // The framework only registers the instance; creating it and ending its lifetime stay
            // with the caller.
            m_FrameWorkContext.AddHostedService(type, instance);
        }

        /// <summary>
        /// Retrieves an instance of the hostable service requested
        /// </summary>
        /// <param name="HostedServiceTypeName">The hosted service type to retrieve</param>
        /// <returns>Found instance of hosted service, null otherwise</returns>
        public virtual object GetHostedService(string HostedServiceTypeName) {
            // Every member below forwards to the framework context, so a subclass can override one
            // service and keep the rest.
            return (m_FrameWorkContext.GetHostedService(HostedServiceTypeName));
        }

        /// <summary>
        /// Retrieves an instance of the hostable service requested
        /// </summary>
        /// <param name="type">The hosted service type to retrieve</param>
        /// <returns>Found instance of hosted service, null otherwise</returns>
        public virtual object GetHostedService(Type type) {
            // Looks up by FullName, so the type must be registered under its namespace-qualified
            // name. A null type throws NullReferenceException here.
            return (m_FrameWorkContext.GetHostedService(type.FullName));
        }

        /// <summary>
        /// Checks if a given hostable service is currently hosted
        /// </summary>
        /// <param name="HostedServiceTypeName">The hosted service type to retrieve</param>
        /// <returns>True if found, False if not</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsServiceHosted(string HostedServiceTypeName) {
            return (m_FrameWorkContext.IsServiceHosted(HostedServiceTypeName));
        }

        /// <summary>
        /// Retrieves a list of currently hosted services
        /// </summary>
        /// <returns>String Array containing Type Names of hosted services</returns>
        public virtual string[] ListHostedServices() {
            return (m_FrameWorkContext.ListHostedServices());
        }

        /// <summary>
        /// Retrieves the Security Manager class that should be used by this instance
        /// </summary>
        /// <returns>Securtity manager class reference</returns>
        public virtual ISecurityManager GetSecurityManagerContext() {
            return (m_FrameWorkContext.GetSecurityManagerContext());
        }

        /// <summary>
        /// Retrieves the Session Manager class that should be used by this instance
        /// </summary>
        /// <returns>Session manager class reference</returns>
        public virtual ISessionManager GetSessionManagerContext() {
            return (m_FrameWorkContext.GetSessionManagerContext());
        }

        /// <summary>
        /// Retrieves the Config Manager class that should be used by this instance
        /// </summary>
        /// <returns>Configuration manager class reference</returns>
        public virtual IConfigurationManager GetConfigurationManagerContext() {
            return (m_FrameWorkContext.GetConfigurationManagerContext());
        }

        /// <summary>
        /// The configuration manager when it is also an IConfigurationManager2; otherwise null.
        /// </summary>
        public virtual IConfigurationManager2 GetConfigurationManager2Context() {
            return (m_FrameWorkContext.GetConfigurationManagerContext() as IConfigurationManager2);
        }

        /// <summary>
        /// Retrieves the License Manager class that should be used by this instance
        /// </summary>
        /// <returns>License manager class reference</returns>
        public virtual ILicenseManager GetLicenseManagerContext() {
            return (m_FrameWorkContext.GetLicenseManagerContext());
        }

        /// <summary>
        /// Retrieves the LoadBalancedServerManager class that should be used by this instance
        /// </summary>
        /// <returns>LoadBalancedServerManager class reference</returns>
        public virtual ILoadBalancedServerManager GetLoadBalancedServerManagerContext() {
            return (m_FrameWorkContext.GetLoadBalancedServerManagerContext());
        }

        #endregion
    }

    #endregion
}
