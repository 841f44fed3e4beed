using System;

namespace SourceCode.Sync.Identity.Enums
{
    /// <summary>
    /// Kept only for the obsolete LinkInstruction constructors; the byte values 0 to 5 must stay
    /// stable.
    /// </summary>
    [Obsolete("Use SourceCode.Sync.Enums.LinkType instead.")]
    public enum IdentityLinkType : byte
    {
        Unknown = 0,

        GroupMember = 1,

        ManagerOf = 2,

        /// <summary>
        /// Indicates that the identity will be disabled.
        /// </summary>
        Disabled = 3,

        DisabledGroupMember = 4,

        DisabledManagerOf = 5
    }
}
