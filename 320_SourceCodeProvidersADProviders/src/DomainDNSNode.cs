using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using System.DirectoryServices;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.Providers.ADProviders
{
    /// <summary>
    /// This Domain Node is used to represent the Top Level Directory/Node See BaseDN. It basically 
    /// identifies the Top Level Context or TOP LDAP Server
    /// </summary>
    public class DomainDNSNode : ActiveDirectoryNode
    {
        public DomainDNSNode()
        {
        }
    }
}
