using System;

namespace SourceCode.Identity.Sync.Enums
{
    /// <summary>
    /// Defines the relationship between two identities.
    /// </summary>
    [Obsolete("Use SourceCode.Sync.Enums.LinkType instead.")]
    public enum IdentityLinkType : byte
    {
        /// <summary>
        /// The <see cref="IdentityLinkType"/> of the link is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Represents a relationship where one identity belongs to the container identity.
        /// </summary>
        GroupMember = 1,

        /// <summary>
        /// Represents a relationship where one identity is the manager of another.
        /// </summary>
        ManagerOf = 2,

        /// <summary>
        /// Represents a relationship where one identity is disabled.
        /// </summary>
        Disabled = 3,

        /// <summary>
        /// Represents a relationship where one identity belongs to the container identity, and the member is disabled.
        /// </summary>
        DisabledGroupMember = 4,

        /// <summary>
        /// Represents a relationship where one identity is the manager of another and the manager is disabled.
        /// </summary>
        DisabledManagerOf = 5,

        /// <summary>
        /// Stands for every kind of link of an identity, as when all of them are removed at once.
        /// </summary>
        All = byte.MaxValue
    }
}
