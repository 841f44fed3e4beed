using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SourceCode.Identity.Sync.Enums;
using SourceCode.Identity.Sync.Interfaces;
using SourceCode.Sync;
using SourceCode.Sync.Enums;

namespace SourceCode.Identity.Sync
{
    /// <summary>
    /// Defines a link operation to instruct an <see cref="IIdentityProvider"/> to process.
    /// </summary>
    [DebuggerDisplay("LinkInstruction: {Key}={SyncOperation}")]
    public class LinkInstruction : ILinkInstruction
    {
        /// <summary>
        /// Gets a collection of <see cref="SyncKey"/>s which represent the identities which are being linked.
        /// </summary>
        public IReadOnlyCollection<SyncKey> LinkedKeys
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the desired <see cref="IdentityLinkType"/> of the relationship.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [Obsolete("Use SourceCode.Sync.Enums.LinkType instead.")]
        public IdentityLinkType IdentityLinkType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the desired <see cref="LinkType"/> of the relationship.
        /// </summary>
        public LinkType LinkType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the link operation to perform.
        /// </summary>
        public SyncOperation SyncOperation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the identity link should be currently <c>Enabled</c> rather than disabled.
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a <see cref="SyncKey"/> which represents the identity which owns the links..
        /// </summary>
        public SyncKey Key
        {
            get;
        }

        /// <summary>
        /// Gets a value which determines whether this is not the default (empty) instance.
        /// </summary>
        public bool HasValue => (LinkedKeys != null && LinkedKeys.Count > 0) ||
                                Key.HasValue || LinkType != default(LinkType) ||
                                SyncOperation != default(SyncOperation);

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="ownerKey">The <c>owner</c> of the new <see cref="LinkInstruction"/> being added or updated.</param>
        /// <param name="identityLinkType">The <see cref="IdentityLinkType"/> of the relationship.</param>
        /// <param name="operation">One of the <see cref="SyncOperation"/> values.</param>
        /// <param name="linkedKeys">One or more <see cref="SyncKey"/>, representing the identities being linked..</param>
        [ExcludeFromCodeCoverage]
        [Obsolete("Use LinkInstruction(SyncKey ownerKey, LinkType linkType, SyncOperation operation, params SyncKey[] linkedKeys) instead.")]
        public LinkInstruction(SyncKey ownerKey, IdentityLinkType identityLinkType, SyncOperation operation, params SyncKey[] linkedKeys)
        {
            // Null checks run before any assignment, so a failed construction never yields a
            // half-filled instance.
            if (ownerKey == null)
                throw new ArgumentException(nameof(ownerKey));

            // Any() walks the whole array, so one null element among many rejects the whole call.
            // An empty array is allowed.
            if (linkedKeys == null || linkedKeys.Any(k => k == null))
                throw new ArgumentException(nameof(linkedKeys));

            Key = ownerKey;
            IdentityLinkType = identityLinkType;
            // Enabled is true only when the operation equals the default SyncOperation; every
            // other operation leaves the link disabled.
            Enabled = operation.Equals(default(SyncOperation));
            SyncOperation = operation;
            // A HashSet copy drops duplicate keys and detaches the result from the caller's array.
            // For example, keys A, A, B give a Count of 2.
            LinkedKeys = new HashSet<SyncKey>(linkedKeys);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="ownerKey">The <c>owner</c> of the new <see cref="LinkInstruction"/> being added or updated.</param>
        /// <param name="identityLinkType">The <see cref="IdentityLinkType"/> of the relationship.</param>
        /// <param name="operation">One of the <see cref="SyncOperation"/> values.</param>
        /// <param name="linkedKeys">One or more <see cref="SyncKey"/>, representing the identities being linked..</param>
        [ExcludeFromCodeCoverage]
        [Obsolete("Use LinkInstruction(SyncKey ownerKey, LinkType linkType, SyncOperation operation, IEnumerable<SyncKey> linkedKeys) instead.")]
        public LinkInstruction(SyncKey ownerKey, IdentityLinkType identityLinkType, SyncOperation operation, IEnumerable<SyncKey> linkedKeys) : this(ownerKey, identityLinkType, operation, linkedKeys.ToArray())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="ownerKey">The <c>owner</c> of the new <see cref="LinkInstruction"/> being added or updated.</param>
        /// <param name="linkType">The <see cref="LinkType"/> of the relationship.</param>
        /// <param name="operation">One of the <see cref="SyncOperation"/> values.</param>
        /// <param name="linkedKeys">One or more <see cref="SyncKey"/>, representing the identities being linked.</param>
        public LinkInstruction(SyncKey ownerKey, LinkType linkType, SyncOperation operation, params SyncKey[] linkedKeys)
        {
            // This has the same preconditions and the same assignment order as the obsolete
            // overload above.
            if (ownerKey == null)
                throw new ArgumentException(nameof(ownerKey));

            if (linkedKeys == null || linkedKeys.Any(k => k == null))
                throw new ArgumentException(nameof(linkedKeys));

            Key = ownerKey;
            LinkType = linkType;
            // The same rule applies here: Enabled is true only for the default operation.
            Enabled = operation.Equals(default(SyncOperation));
            SyncOperation = operation;
            // The caller's array is copied into a set, so later edits to that array do not reach
            // LinkedKeys, and duplicate keys are collapsed.
            LinkedKeys = new HashSet<SyncKey>(linkedKeys);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="ownerKey">The <c>owner</c> of the new <see cref="LinkInstruction"/> being added or updated.</param>
        /// <param name="linkType">The <see cref="LinkType"/> of the relationship.</param>
        /// <param name="operation">One of the <see cref="SyncOperation"/> values.</param>
        /// <param name="linkedKeys">One or more <see cref="SyncKey"/>, representing the identities being linked.</param>
        public LinkInstruction(SyncKey ownerKey, LinkType linkType, SyncOperation operation, IEnumerable<SyncKey> linkedKeys) : this(ownerKey, linkType, operation, linkedKeys.ToArray())
        {
        }

        /// <summary>
        /// Initializes a new removal <see cref="LinkInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="ownerKey">The <c>owner</c> of the new <see cref="LinkInstruction"/> being added or updated.</param>
        /// <param name="linkType">The <see cref="LinkType"/> of the relationship.</param>
        public LinkInstruction(SyncKey ownerKey, LinkType linkType) : this(ownerKey, linkType, default(SyncOperation), new SyncKey[0])
        {
        }
    }
}
