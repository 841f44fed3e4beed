using System;

namespace SourceCode.Categories.Runtime.Store
{
    /// <summary>
    /// Deletion use cases
    /// </summary>
    [Flags]
    public enum CategoryDeleteBehaviors
    {
        /// <summary>
        /// Normal.
        /// </summary>
        Always = 0,

        /// <summary>
        /// Delete the category only if it contains no sub categories.
        /// </summary>
        OnlyIfEmpty = 1
    }
}
