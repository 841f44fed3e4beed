/*
 * Sync result extended with integer counts for identities, links and properties.
 */
using SourceCode.Sync.Interfaces;

namespace SourceCode.Identity.Sync.Interfaces
{
    public interface IIdentityProviderSyncResult : ISyncResult
    {
        int IdentityCount { get; }
        int LinkCount { get; }
        int PropertyCount { get; }
    }
}
