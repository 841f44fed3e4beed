using System;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// A change log entry.
    /// </summary>
    internal sealed class ChangeLogEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeLogEntry"/> class.
        /// </summary>
        /// <param name="principalId">The principal id.</param>
        /// <param name="identityType">The SourceCode identity type.</param>
        /// <param name="changeLogEvent">The change log event.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// principalId
        /// or
        /// identityType
        /// </exception>
        internal ChangeLogEntry(int principalId, IdentityType identityType, ChangeLogEvent changeLogEvent)
        {
            // Only positive principal ids and an identity type other than None are accepted. The
            // event itself, including NoChange, is not checked.
            if (principalId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(principalId));
            }

            if (identityType == IdentityType.Unknown)
            {
                throw new ArgumentOutOfRangeException(nameof(identityType));
            }

            this.PrincipalId = principalId;
            this.IdentityType = identityType;
            this.ChangeLogEvent = changeLogEvent;
        }

        /// <summary>
        /// Gets the principal id.
        /// </summary>
        /// <value>The principal id.</value>
        internal int PrincipalId { get; }

        /// <summary>
        /// Gets the SourceCode type of identity.
        /// </summary>
        /// <value>Type of the identity.</value>
        internal IdentityType IdentityType { get; }

        /// <summary>
        /// Gets the change log event.
        /// </summary>
        /// <value>The change log event.</value>
        internal ChangeLogEvent ChangeLogEvent { get; }
    }
}
