using System;

namespace SourceCode.Categories.Runtime.Store
{
    /// <summary>
    /// Options for evaluating a category path.
    /// </summary>
    [Flags]
    public enum CategoryPathEvaluationOptions
    {
        /// <summary>
        /// Normal
        /// </summary>
        None = 0,

        /// <summary>
        /// Create the category if it was not found.
        /// </summary>
        CreateIfNotFound = 1,
    }
}
