/*
 * Sync instruction that carries an identity's descriptive text fields, a reference to its manager
 * as a SyncKey, and its status and kind as byte-backed enum values.
 */
using SourceCode.Identity.Sync.Enums;
using SourceCode.Sync;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Identity.Sync.Interfaces
{
    public interface IIdentityInstruction : ISyncInstruction
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        string Email { get; set; }
        string IdentifierNamePart { get; set; }
        SyncKey ManagerKey { get; set; }
        IdentityStatus IdentityStatus { get; set; }
        IdentityType IdentityType { get; set; }
    }
}
