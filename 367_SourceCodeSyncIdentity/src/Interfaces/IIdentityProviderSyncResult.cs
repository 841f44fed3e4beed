/*
 * Adds counts of identities, links and properties to the base sync result.
 */
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IIdentityProviderSyncResult : SourceCode.Sync.Interfaces.ISyncResult
    {
        int IdentityCount { get; }

        int LinkCount { get; }

        int PropertyCount { get; }
    }
}
