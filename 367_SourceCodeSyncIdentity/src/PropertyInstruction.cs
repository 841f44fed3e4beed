using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Identity
{
    /// <summary>
    /// Constructors reject a null key, a null property sequence or a null element with
    /// ArgumentException; duplicate properties are collapsed.
    /// </summary>
    [DebuggerDisplay("PropertyInstruction: {Key}={Operation}")]
    public class PropertyInstruction : IPropertyInstruction
    {
        public IReadOnlyCollection<IIdentityProperty> Properties { get; set; }

        public SyncOperation Operation { get; set; }

        public SyncKey Key { get; }

        /// <summary>
        /// True when the key has a value or at least one property exists; a null property
        /// collection counts as zero.
        /// </summary>
        public bool HasValue => Key.HasValue || ((Properties?.Count ?? 0) > 0);

        /// <summary>
        /// Represents a collection of identity properties.
        /// </summary>
        /// <param name="key">Identity key to be modified.</param>
        /// <param name="operation">Operation to occur on each property in <paramref name="properties"/>.</param>
        /// <param name="properties">Properties to be part of the <paramref name="key"/>.</param>
        public PropertyInstruction(SyncKey key, SyncOperation operation, IEnumerable<IdentityProperty> properties)
        {
            if (key is null) throw new ArgumentException(nameof(key));
            if (properties is null || properties.Any(p => p is null)) throw new ArgumentException(nameof(properties));

            Key = key;
            this.Operation = operation;
            // Duplicates collapse by IdentityProperty equality, so Properties may hold fewer items
            // than were passed in.
            Properties = new HashSet<IdentityProperty>(properties);
        }

        /// <summary>
        /// Represents a collection of identity properties.
        /// </summary>
        /// <param name="key">Identity key to be modified.</param>
        /// <param name="operation">Operation to occur on each property in <paramref name="properties"/>.</param>
        /// <param name="properties">Properties to be part of the <paramref name="key"/>.</param>
        public PropertyInstruction(SyncKey key, SyncOperation operation, params IdentityProperty[] properties) : this(key, operation, properties.AsEnumerable())
        {
        }

        /// <summary>
        /// Represents a collection of identity properties.
        /// </summary>
        /// <param name="key">Identity key to be modified.</param>
        public PropertyInstruction(SyncKey key) : this(key, SyncOperation.Create, Array.Empty<IdentityProperty>())
        {
        }
    }
}
