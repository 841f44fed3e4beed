/*
 * Declares a registry of hosted services, added as a Type with an instance and found by Type or by
 * type name, plus getters for shared manager contexts, including a second configuration manager
 * and a load-balanced server manager.
 */
using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface IServiceMarshalling
    {
        void AddHostedService(Type type, object instance);
        object GetHostedService(string hostedServiceTypeName);
        object GetHostedService(Type type);
        bool IsServiceHosted(string hostedServiceTypeName);
        string[] ListHostedServices();

        ISecurityManager GetSecurityManagerContext();
        ISessionManager GetSessionManagerContext();
        IConfigurationManager GetConfigurationManagerContext();
        IConfigurationManager2 GetConfigurationManager2Context();
        ILicenseManager GetLicenseManagerContext();
        ILoadBalancedServerManager GetLoadBalancedServerManagerContext();
    }
}
