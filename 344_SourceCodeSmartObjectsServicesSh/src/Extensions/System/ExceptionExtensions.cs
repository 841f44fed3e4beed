using System;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System
{
    /// <summary>
    /// Adds various methods to <see cref="Exception"/> type.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Merges the exception data collection.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="targetException">The target exception.</param>
        public static void MergeDataCollectionInto(this Exception exception, Exception targetException)
        {
            // Only keys missing from the target are copied, so a value already on the target is
            // never overwritten. Both Data collections must be non-null.
            foreach (object key in exception.Data.Keys)
            {
                if (!targetException.Data.Contains(key))
                {
                    targetException.Data.Add(key, exception.Data[key]);
                }
            }
        }
    }
}
