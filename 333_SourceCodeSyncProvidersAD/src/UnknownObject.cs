/*
 * Adds no members to CoreObject; it exposes the base behaviour under the IUnknown interface.
 */
using SourceCode.Sync.Providers.AD.Interfaces;

namespace SourceCode.Sync.Providers.AD
{
    internal class UnknownObject : CoreObject, IUnknown
    {
        public UnknownObject(IK2SearchResult k2SearchResult) : base(k2SearchResult)
        {
        }

        public UnknownObject(IK2SearchResult k2SearchResult, IProviderLogger logger) : base(k2SearchResult, logger)
        {
        }
    }
}
