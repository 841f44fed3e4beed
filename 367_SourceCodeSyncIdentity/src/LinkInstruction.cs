using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Identity.Interfaces;
using Sync = SourceCode.Sync;

namespace SourceCode.Sync.Identity
{
    /// <summary>
    /// Each constructor validates its arguments; a null owner key, a null key array or any null
    /// element throws ArgumentException before any property is set.
    /// </summary>
    [DebuggerDisplay("LinkInstruction: {Key}={SyncOperation}")]
    public class LinkInstruction : ILinkInstruction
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
        public IReadOnlyCollection<SyncKey> LinkedKeys { get; set; }

        /// <summary>
        /// The type of link between <see cref="Key"/> and <see cref="LinkedKeys"/>.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("Use SourceCode.Sync.Enums.LinkType instead.")]
        public IdentityLinkType IdentityLinkType { get; set; }

        /// <summary>
        /// The link type will be used while performing synchornizing the memberships between identities.
        /// </summary>
        public Sync.Enums.LinkType LinkType { get; set; }

        public SyncOperation SyncOperation { get; set; }

        public bool Enabled { get; set; }

        public SyncKey Key { get; }

        /// <summary>
        /// True unless the instruction is empty in every respect: no linked keys, an owner key
        /// without a value, LinkType Unknown and operation Create. The LinkType-only constructor
        /// with an owner key lacking a value produces exactly that false case.
        /// </summary>
        public bool HasValue => LinkedKeys?.Count > 0 || Key.HasValue || this.LinkType != Sync.Enums.LinkType.Unknown || this.SyncOperation != SyncOperation.Create;

        [ExcludeFromCodeCoverage]
        [Obsolete("Use " + nameof(LinkInstruction) + "(SyncKey ownerKey, LinkType linkType, SyncOperation operation, params SyncKey[] linkedKeys) instead.") ]
        public LinkInstruction(SyncKey ownerKey, IdentityLinkType identityLinkType, SyncOperation operation, params SyncKey[] linkedKeys)
        {
            // A null check comes first so the owner key can never be null; HasValue reads Key
            // without a null guard.
            if (ownerKey is null) throw new ArgumentException(nameof(ownerKey));
            if (linkedKeys is null || linkedKeys.Any(k => k is null)) throw new ArgumentException(nameof(linkedKeys));

            Key = ownerKey;
            IdentityLinkType = identityLinkType;
            // Here Enabled is derived, never passed in: true only when the operation is Create,
            // false for every other operation.
            Enabled = operation.Equals(SyncOperation.Create);
            SyncOperation = operation;

            // Copying into a HashSet drops duplicate linked keys, so Count may be smaller than the
            // array passed in; for example three keys with one repeated give a Count of two.
            LinkedKeys = new HashSet<SyncKey>(linkedKeys);
        }

        /// <summary>
        /// Generates a LinkInstruction for a manager/group/identity.
        /// </summary>
        /// <param name="ownerKey">The key for the manager/group/identity.</param>
        /// <param name="identityLinkType">How <paramref name="linkedKeys"/> are linked to <paramref name="linkedKeys"/>.</param>
        /// <param name="operation">The operation to be applied to each identity in <paramref name="operation"/>.</param>
        /// <param name="linkedKeys">The keys being managed, groups members, etc.</param>
        [ExcludeFromCodeCoverage]
        [Obsolete("Use " + nameof(LinkInstruction) + "(SyncKey ownerKey, LinkType linkType, SyncOperation operation, IEnumerable<SyncKey> linkedKeys) instead.") ]
        public LinkInstruction(SyncKey ownerKey, IdentityLinkType identityLinkType, SyncOperation operation, IEnumerable<SyncKey> linkedKeys) : this(ownerKey, identityLinkType, operation, linkedKeys.ToArray())
        {
        }

        /// <summary>
        /// Generates a LinkInstruction for a manager/group/identity.
        /// </summary>
        /// <param name="ownerKey">The key for the manager/group/identity.</param>
        /// <param name="linkType">How <paramref name="linkedKeys"/> are linked to <paramref name="linkedKeys"/>.</param>
        /// <param name="operation">The operation to be applied to each identity in <paramref name="operation"/>.</param>
        /// <param name="linkedKeys">The keys being managed, groups members, etc.</param>
        public LinkInstruction(SyncKey ownerKey, Sync.Enums.LinkType linkType, SyncOperation operation, params SyncKey[] linkedKeys)
        {
            if (ownerKey is null) throw new ArgumentException(nameof(ownerKey));
            if (linkedKeys is null || linkedKeys.Any(k => k is null)) throw new ArgumentException(nameof(linkedKeys));

            Key = ownerKey;
            this.LinkType = linkType;
            // As in the obsolete constructor, Enabled follows the operation: true only for Create.
            Enabled = operation.Equals(SyncOperation.Create);
            SyncOperation = operation;

            // Duplicates collapse in the HashSet, and the instruction keeps its own set instead of
            // the caller's array.
            LinkedKeys = new HashSet<SyncKey>(linkedKeys);
        }

        /// <summary>
        /// Generates a LinkInstruction for a manager/group/identity.
        /// </summary>
        /// <param name="ownerKey">The key for the manager/group/identity.</param>
        /// <param name="linkType">How <paramref name="linkedKeys"/> are linked to <paramref name="linkedKeys"/>.</param>
        /// <param name="operation">The operation to be applied to each identity in <paramref name="operation"/>.</param>
        /// <param name="linkedKeys">The keys being managed, groups members, etc.</param>
        public LinkInstruction(SyncKey ownerKey, Sync.Enums.LinkType linkType, SyncOperation operation, IEnumerable<SyncKey> linkedKeys) : this(ownerKey, linkType, operation, linkedKeys.ToArray())
        {
        }

        /// <summary>
        /// Generates a LinkInstruction for a manager/group/identity.
        /// </summary>
        /// <param name="ownerKey">The key for the manager/group/identity.</param>
        /// <param name="linkType">How <paramref name="linkedKeys"/> are linked to <paramref name="linkedKeys"/>.</param>
        public LinkInstruction(SyncKey ownerKey, Sync.Enums.LinkType linkType) : this(ownerKey, linkType, SyncOperation.Create, Array.Empty<SyncKey>())
        {
        }

        /// <summary>
        /// Generates a LinkInstruction for a manager/group/identity.
        /// </summary>
        /// <param name="ownerKey">The key for the manager/group/identity.</param>
        /// <param name="linkType">How <paramref name="linkedKeys"/> are linked to <paramref name="linkedKeys"/>.</param>
        /// <param name="operation">The operation to be applied to each identity in <paramref name="operation"/>.</param>
        /// <param name="enabled">Represents whether this identity should be enabled or disabled during sync.</param>
        /// <param name="linkedKeys">The keys being managed, groups members, etc.</param>
        public LinkInstruction(SyncKey ownerKey, Sync.Enums.LinkType linkType, SyncOperation operation, bool enabled, IEnumerable<SyncKey> linkedKeys)
        {
            // This overload takes Enabled from the caller, so a Create can be disabled or another
            // operation enabled.
            if (ownerKey is null) throw new ArgumentException(nameof(ownerKey));
            if (linkedKeys is null || linkedKeys.Any(k => k is null)) throw new ArgumentException(nameof(linkedKeys));

            Key = ownerKey;
            this.LinkType = linkType;
            this.SyncOperation = operation;
            this.Enabled = enabled;

            // The sequence is enumerated twice, once by the null check and once here, so a lazy
            // sequence must yield the same keys both times.
            this.LinkedKeys = new HashSet<SyncKey>(linkedKeys);
        }
    }
}
