#region Using Directives

using System;
using System.Collections.ObjectModel;

using SourceCode.Serialization;

#endregion

namespace SourceCode.Forms.Runtime {
    /// <summary>
    /// Represents a collection of <see cref="ValidationPattern"/> instances.
    /// </summary>
    sealed class ValidationPatternCollection : Collection<ValidationPattern> {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationPatternCollection"/> class.
        /// </summary>
        internal ValidationPatternCollection() { }

        #region Methods

        /// <summary>
        /// Writes the contents of this instance to the specified <see cref="ArchiveX"/>.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/> to save the contents of this
        /// instance to.</param>
        internal void Save(ArchiveX ax) {
            if (ax == null) {
                throw new ArgumentNullException(nameof(ax));
            }

            // The count comes first, matching the other collection archives.
            ax.AddInt32(Count);
            foreach (var item in Items) {
                item.Save(ax);
            }
        }

        #endregion
    }
}
