/*
 * Exposes the server's install type as text to every caller through both the management and
 * workspace brokers.
 */
using System.Security.Principal;
using SourceCode.SmartObjects.Services.K2Management.Attributes;

namespace SourceCode.SmartObjects.Services.K2Management.SecurityManager
{
    public class ManagementService : K2ManagementServerBase
    {
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {

        }

        /// <summary>
        /// Two attributes, one per broker type, each granting the method to everyone.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        [AccessMethod(BrokerType.Workspace, AuthorizationInfo.Everyone)]
        public string GetInstallType()
        {
            // Reads a static value on the base class, so every instance returns the same string.
            return K2ManagementServerBase.InstallType.ToString();
        }
    }
}
