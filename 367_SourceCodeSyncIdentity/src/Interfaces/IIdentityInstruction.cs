/*
 * Declares the settable fields a sync instruction carries to create or change one identity, beyond
 * the base sync instruction contract.
 */
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IIdentityInstruction: SourceCode.Sync.Interfaces.ISyncInstruction
    {
        string Name { get; set; }

        string DisplayName { get; set; }

        string Description { get; set; }

        string Email { get; set; }

        string IdentifierNamePart { get; set; }

        SyncKey ManagerKey { get; set; }

        bool RemoveSpecificManger { get; set; }

        IdentityStatus IdentityStatus { get; set; }

        IdentityType IdentityType { get; set; }

        string ExternalID { get; set; }

        /// <summary>
        /// A flags enum, so several options can be combined with bitwise OR.
        /// </summary>
        IdentityInstructionOptions Options { get; set; }
    }
}
