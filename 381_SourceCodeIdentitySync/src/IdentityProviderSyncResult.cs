using SourceCode.Identity.Sync.Interfaces;
using SourceCode.Sync;
using SourceCode.Sync.Enums;

namespace SourceCode.Identity.Sync
{
    /// <summary>
    /// A result of a completed <see cref="IIdentityProvider"/> synchronization.
    /// </summary>
    public class IdentityProviderSyncResult : IIdentityProviderSyncResult
    {
        /// <summary>
        /// Gets or sets the number of synchronized identities.
        /// </summary>
        public int IdentityCount
        {
            // Like LinkCount and PropertyCount, this is a plain settable counter. Nothing here
            // keeps it non-negative or in step with the instructions that were processed.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of synchronized links.
        /// </summary>
        public int LinkCount
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of synchronized properties.
        /// </summary>
        public int PropertyCount
        {
            get;
            set;
        }
    }
}
