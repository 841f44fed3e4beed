/*
 * Gives callers in an application domain access to server services. The constructor stores a new
 * server engine in a static field shared by every instance. GetService maps a requested interface
 * to the engine's matching context, or to a hosted service found by the type's full name. The
 * instance itself answers requests for IServerContext, whose NLBServerName reads through
 * GetService.
 */
using System;

using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime
{
/// <summary>
/// This class represents the Service provider instance in the AppDomain.
/// </summary>
    internal class HostServiceProvider : HostMarshalByRefObject, IServiceProvider, IServerContext
    {
        [NonSerialized]
        private static IFramework m_Framework;

        public HostServiceProvider()
        {
            // We need to set the dispose status depending on how the
            // class was constructed.  This is required because we 
            // cannot track the dispose of the object.
            bool createdFramework = false;
            try
            {
                m_Framework = new HostServerEngine();
                createdFramework = true;
            }
            finally
            {
                // When the engine constructor throws, the field keeps its earlier value and this
                // object is marked disposed before the exception reaches the caller.
                if (!createdFramework)
                {
                    // No connect/create, set as disposed.
                    Dispose(true);
                }
            }
        }

        public virtual object GetService(Type serviceType)
        {
            object retVal = null;
            if (m_Framework != null)
            {
                // IsAssignableFrom matches the interface and any type deriving from it; checks run
                // in order and the first match wins.
                if (typeof(IServerContext).IsAssignableFrom(serviceType))
                {
                    retVal = this;
                }
                else if (typeof(ISecurityManager).IsAssignableFrom(serviceType))
                {
                    retVal = m_Framework.GetSecurityManagerContext();
                }
                else if (typeof(IServiceMarshalling).IsAssignableFrom(serviceType))
                {
                    retVal = m_Framework.GetServiceMarshallingContext();
                }
                else if (typeof(IServerMarshaling).IsAssignableFrom(serviceType))
                {
                    retVal = m_Framework.GetServerMarshallingContext();
                }
                else if (typeof(IConfigurationManager).IsAssignableFrom(serviceType))
                {
                    retVal = m_Framework.GetConfigurationManagerContext();
                }
                else if (typeof(ILicenseManager).IsAssignableFrom(serviceType))
                {
                    retVal = m_Framework.GetLicenseManagerContext();
                }
                else if (typeof(ILoadBalancedServerManager).IsAssignableFrom(serviceType))
                {
                    retVal = m_Framework.GetLoadBalancedServerManagerContext();
                }
                else
                {
                    // Other types fall back to a lookup by full name, e.g. "System.String" for
                    // typeof(string).
                    retVal = m_Framework.GetHostedService(serviceType.FullName);
                }
            }
            return retVal;
        }

        public virtual string NLBServerName
        {
            get
            {
                ILoadBalancedServerManager lbServer = (ILoadBalancedServerManager)GetService(typeof(ILoadBalancedServerManager));
                if (lbServer != null)
                    return lbServer.NLBHostName;
                // Empty string, not null, when no load-balanced manager is returned.
                return String.Empty;
            }
        }
    }
}
