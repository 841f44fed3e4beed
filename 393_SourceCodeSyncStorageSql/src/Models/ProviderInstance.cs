/*
 * Entity for a provider instance, linked to its Provider by ProviderId. Every child collection
 * starts as an empty list, so a new instance can be added to without a null check. The Provider
 * navigation is also exposed through the interface as IProvider.
 */
using System;
using System.Collections.Generic;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One configured instance of a provider: its schedule, its saved sync state and the server
    /// that holds it while it syncs.
    /// </summary>
    public class ProviderInstance : IProviderInstance
    {
        public int Id { get; set; }

        public int ProviderId { get; set; }

        public Provider Provider { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// The saved sync state is kept as a string.
        /// </summary>
        public string SyncState { get; set; }

        /// <summary>
        /// Nullable, since an instance does not always have an active server.
        /// </summary>
        public int? ActiveServerId { get; set; }

        public int SyncIntervalMinutes { get; set; }

        public DateTimeOffset? LastSyncDateOffset { get; set; }

        /// <summary>
        /// Child rows such as identities, links, properties, runtime settings, run history and
        /// operation logs all point back to this instance.
        /// </summary>
        public ICollection<Identity> Identities { get; set; } = new List<Identity>();

        public ICollection<IdentityLink> IdentityLinks { get; set; } = new List<IdentityLink>();

        public ICollection<IdentityLinkKey> LinkKeys { get; set; } = new List<IdentityLinkKey>();

        public ICollection<IdentityProperty> IdentityProperties { get; set; } = new List<IdentityProperty>();

        public ICollection<ProviderInstanceRuntimeConfig> RuntimeConfigs { get; set; } = new List<ProviderInstanceRuntimeConfig>();

        public ICollection<RunHistory> RunHistoryEntries { get; set; } = new List<RunHistory>();

        public ICollection<ResourceOperationLog> ResourceOperationLogs { get; set; } = new List<ResourceOperationLog>();

        /// <summary>
        /// Explicit implementation, so the IProviderInstance view returns the same Provider object
        /// typed as IProvider.
        /// </summary>
        IProvider IProviderInstance.Provider => Provider;
    }
}
