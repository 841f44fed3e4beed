using System.Collections.Generic;
using SourceCode.Sync.Identity.Enums;
using Sync = SourceCode.Sync;

namespace SourceCode.Sync.Identity.Interfaces
{
    /// <summary>
    /// One link from an owner key to a set of linked keys, with the kind of link, the operation and
    /// whether the link is enabled.
    /// </summary>
    public interface ILinkInstruction : Sync.Interfaces.ISyncInstruction
    {
        /// <summary>
        /// One or more keys linked to the identity (the key identified by the <see cref="Key"/> property).
        /// For example: <para/>
        /// If <see cref="Key"/> represents user Bob with a <see cref="IdentityLinkType"/> of <see cref="Enums.IdentityLinkType.ManagerOf"/>
        /// and <see cref="LinkedKeys"/> contains keys representing Sue and Cole, then this link instruction is saying
        /// "Bob is the manager of Sue and Cole". <para/>
        /// If <see cref="Key"/> represents group Blue Team with a <see cref="IdentityLinkType"/> of <see cref="Enums.IdentityLinkType.GroupMember"/>
        /// and <see cref="LinkedKeys"/> contains keys representing Sue and Bob, then this link instruction is saying
        /// "Blue Team is group containing users Sue and Bob".
        /// </summary>
        IReadOnlyCollection<SyncKey> LinkedKeys { get; set; }

        /// <summary>
        /// The type of link between <see cref="Key"/> and <see cref="LinkedKeys"/>.
        /// </summary>
        Sync.Enums.LinkType LinkType { get; set; }

        /// <summary>
        /// The operation applies to every key in LinkedKeys.
        /// </summary>
        SyncOperation SyncOperation { get; set; }

        /// <summary>
        /// Represents whether this identity should be enabled or disabled during sync.
        /// </summary>
        bool Enabled { get; set; }
    }
}
