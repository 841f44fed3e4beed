using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Identity
{
    /// <summary>
    /// A DTO used to track the amount of work completed by identity provider.
    /// </summary>
    public class IdentityProviderSyncResult : IIdentityProviderSyncResult
    {
        /// <summary>
        /// Gets or sets the identity count.
        /// </summary>
        public int IdentityCount { get; set; }

        /// <summary>
        /// Gets or sets the link count.
        /// </summary>
        public int LinkCount { get; set; }

        /// <summary>
        /// Gets or sets the property count.
        /// </summary>
        public int PropertyCount { get; set; }
    }
}
