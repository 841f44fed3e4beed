using System;

namespace SourceCode.Categories.Runtime.Store
{
    /// <summary>
    /// Store behaviors.
    /// </summary>
    [Flags]
    public enum StoreBehaviors
    {
        /// <summary>
        /// Normal.
        /// </summary>
        None = 0,

        /// <summary>
        /// Avoid exceptions.
        /// </summary>
        AvoidExceptions = 1,

        /// <summary>
        /// Gets all data.
        /// </summary>
        AllData = 2,

        /// <summary>
        /// Ignore user permissions.
        /// </summary>
        IgnoreUserPermissions = 4,

        /// <summary>
        /// Avoid throwing category not found exceptions.
        /// </summary>
        IgnoreNotFoundExceptions = 8
    }
}
