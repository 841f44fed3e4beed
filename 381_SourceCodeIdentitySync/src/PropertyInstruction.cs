using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Identity.Sync.Interfaces;
using SourceCode.Sync;

namespace SourceCode.Identity.Sync
{
    /// <summary>
    /// Defines a property operation to instruct an <see cref="IIdentityProvider"/> to process.
    /// </summary>
    [DebuggerDisplay("PropertyInstruction: {Key}={Operation}")]
    public class PropertyInstruction : IPropertyInstruction
    {
        /// <summary>
        /// Gets or sets a collection of <see cref="IdentityProperty"/>s to update. This can be empty to delete all properties.
        /// </summary>
        public IReadOnlyCollection<IIdentityProperty> Properties
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the property operation to perform.
        /// </summary>
        public SyncOperation Operation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a <see cref="SyncKey"/> which represents the identity which owns the properties.
        /// </summary>
        public SyncKey Key
        {
            get;
        }

        /// <summary>
        /// Gets a value which determines whether this is not the default (empty) instance.
        /// </summary>
        public bool HasValue => Key.HasValue || (Properties != null && Properties.Count > 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <c>owner</c> of the new <see cref="PropertyInstruction"/> being processed.</param>
        /// <param name="operation">One of the <see cref="SyncOperation"/> values.</param>
        /// <param name="properties">One or more <see cref="IdentityProperty"/>s.</param>
        public PropertyInstruction(SyncKey key, SyncOperation operation, IEnumerable<IdentityProperty> properties)
        {
            // A null key throws, so Key is never null once the instance has been built.
            if (key == null)
                throw new ArgumentException(nameof(key));

            // An empty sequence is allowed and yields an empty Properties collection. A null
            // element anywhere rejects the whole call.
            if (properties == null || properties.Any(p => p == null))
                throw new ArgumentException(nameof(properties));

            Key = key;
            Operation = operation;
            // A set removes duplicates by IdentityProperty's own equality. IdentityProperty does
            // not override Equals in the code here, so that is reference equality, and two
            // separate instances with the same name are both kept.
            Properties = new HashSet<IdentityProperty>(properties);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <c>owner</c> of the new <see cref="PropertyInstruction"/> being processed.</param>
        /// <param name="operation">One of the <see cref="SyncOperation"/> values.</param>
        /// <param name="properties">One or more <see cref="IdentityProperty"/>s.</param>
        public PropertyInstruction(SyncKey key, SyncOperation operation, params IdentityProperty[] properties) : this(key, operation, properties.AsEnumerable())
        {
        }

        /// <summary>
        /// Initializes a new removal <see cref="PropertyInstruction"/> class based on the provided details.
        /// </summary>
        /// <param name="key">The <c>owner</c> of the new <see cref="PropertyInstruction"/> being added or updated.</param>
        public PropertyInstruction(SyncKey key) : this(key, default(SyncOperation), new IdentityProperty[0])
        {
        }
    }
}
