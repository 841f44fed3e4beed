using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Server.Runtime {
    internal partial class HostTypeLoader {
        /// <summary>
        /// Creates the instance of one hosted type that implements the interface, calls Init on it
        /// with the framework's marshalling contexts and enrolls it with the framework. A type whose
        /// hosted server dependencies are not hosted is left out.
        /// </summary>
        /// <param name="HostableTypeName">Name of a type enrolled with the framework</param>
        /// <param name="InterfaceName">The name of an interface that the type should implement</param>
        public void InitAndEnrollHostableType(string HostableTypeName, string InterfaceName) {
            Type hostableType = m_FrameWorkContext.GetHostedType(HostableTypeName);
            if(hostableType == null || hostableType.GetInterface(InterfaceName) == null) {
                return;
            }
            if(m_FrameWorkContext.IsSingletonServerHosted(HostableTypeName) || m_FrameWorkContext.IsServiceHosted(HostableTypeName) ||
               m_FrameWorkContext.IsProviderHosted(HostableTypeName)) {
                return;
            }

            foreach(string dependency in GetHostedServerDependencyAttribute(hostableType)) {
                if(!m_FrameWorkContext.IsSingletonServerHosted(dependency) && !m_FrameWorkContext.IsServiceHosted(dependency)) {
                    if(m_SCLogger != null) {
                        m_SCLogger.LogErrorMessage(GetType().ToString() + ".InitAndEnrollHostableType", HostableTypeName + " is not hosted: its dependency " + dependency + " is not hosted");
                    }
                    return;
                }
            }

            var instance = (IHostableType) Activator.CreateInstance(hostableType);
            try {
                instance.Init(m_FrameWorkContext.GetServiceMarshallingContext(), m_FrameWorkContext.GetServerMarshallingContext());
            }
            catch(Exception ex) {
                // A type whose Init fails (a service that needs the database, say) is left out.
                if(m_SCLogger != null) {
                    m_SCLogger.LogErrorMessage(GetType().ToString() + ".InitAndEnrollHostableType", HostableTypeName + " could not be hosted: " + ex.GetBaseException().Message);
                }
                return;
            }
            m_FrameWorkContext.EnrollHostableTypeInstance(instance);
        }
    }
}
