/*
 * Builds a new K2ActiveDirectorySearch on every call; callers never share an instance through this
 * factory.
 */
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Providers.AD.Interfaces;

namespace SourceCode.Sync.Providers.AD
{
    internal class K2ActiveDirectorySearchFactory : IK2ActiveDirectorySearchFactory
    {
        public IK2ActiveDirectorySearch CreateInstance()
        {
            return new K2ActiveDirectorySearch();
        }
    }
}
