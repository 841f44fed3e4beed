/*
 * Adds no members to ActiveDirectoryNode; its type name, minus the Node suffix, labels unique-name
 * errors.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using System.DirectoryServices;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.Providers.ADProviders
{
    public class OrganizationalUnitNode : ActiveDirectoryNode
    {
        public OrganizationalUnitNode()
        {
        }
    }
}
