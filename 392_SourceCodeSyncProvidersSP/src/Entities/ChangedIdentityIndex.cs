using System.Collections.Concurrent;

namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// Identity cache for removed identities which created our index for change tracking.
    /// </summary>
    internal static class ChangedIdentityIndex
    {
        /// <summary>
        /// Gets or sets the changed user identity cache index.
        /// </summary>
        /// <value>The changed users.</value>
        internal static ConcurrentDictionary<int, SpUser> ChangedUsers { get; set; }

        /// <summary>
        /// Gets or sets the group identity cache index.
        /// </summary>
        /// <value>The changed groups.</value>
        internal static ConcurrentDictionary<int, SpGroup> ChangedGroups { get; set; }
    }
}
