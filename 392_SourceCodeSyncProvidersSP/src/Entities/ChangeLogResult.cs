using Microsoft.SharePoint.Client;
using System.Collections.Generic;

namespace SourceCode.Sync.Providers.SP.Entities
{
    /// <summary>
    /// Holds one change-log pass: its entries, the token to resume from, and the distinct ids of
    /// the changed groups and users.
    /// </summary>
    public sealed class ChangeLogResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeLogResult" /> class.
        /// </summary>
        /// <param name="changeLogEntries">The change log entries.</param>
        /// <param name="lastChangeToken">The last change token.</param>
        /// <param name="changedGroupIds">The changed group ids.</param>
        /// <param name="changedUserIds">The changed user ids.</param>
        /// <param name="skippedDeletedObjects">if set to <c>true</c> [skipped deleted objects].</param>
        internal ChangeLogResult(
            IList<ChangeLogEntry> changeLogEntries,
            ChangeToken lastChangeToken,
            IEnumerable<int> changedGroupIds,
            IEnumerable<int> changedUserIds,
            bool skippedDeletedObjects)
        {
            // The entry list and token are stored as given, while the id sequences are copied into
            // sets, so duplicates collapse. A null id sequence makes the HashSet constructor
            // throw.
            ChangeLogEntries = changeLogEntries;
            LastChangeToken = lastChangeToken;
            ChangedGroupIds = new HashSet<int>(changedGroupIds);
            ChangedUserIds = new HashSet<int>(changedUserIds);
            SkippedDeletedObjects = skippedDeletedObjects;
        }

        /// <summary>
        /// Gets the change log entries.
        /// </summary>
        /// <value>The change log entries.</value>
        internal IList<ChangeLogEntry> ChangeLogEntries { get; }

        /// <summary>
        /// Gets the last change token.
        /// </summary>
        /// <value>The new last change token.</value>
        internal ChangeToken LastChangeToken { get; }

        /// <summary>
        /// Gets the changed group ids.
        /// </summary>
        /// <value>The changed group ids.</value>
        internal HashSet<int> ChangedGroupIds { get; }

        /// <summary>
        /// Gets the changed user ids.
        /// </summary>
        /// <value>The changed user ids.</value>
        internal HashSet<int> ChangedUserIds { get; }

        /// <summary>
        /// Gets a value indicating whether [skipped deleted objects].
        /// </summary>
        /// <value><c>true</c> if [skipped deleted objects]; otherwise, <c>false</c>.</value>
        internal bool SkippedDeletedObjects { get; }
    }
}
