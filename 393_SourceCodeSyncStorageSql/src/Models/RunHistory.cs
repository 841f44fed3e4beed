/*
 * Entity for one run record of a provider instance, linked by ProviderInstanceId. Its identifier
 * is a long, while the other entities here use int. The end time and the identity, link and
 * property counts are nullable; the start time and status are required.
 */
using System;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One run of a provider instance with its outcome and counts.
    /// </summary>
    public class RunHistory : IRunHistoryEntry
    {
        public long Id { get; set; }

        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public RunStatus RunStatus { get; set; }

        public DateTimeOffset SyncStart { get; set; }

        public DateTimeOffset? SyncEnd { get; set; }

        public int? IdentityCount { get; set; }

        public int? LinkCount { get; set; }

        public int? PropertyCount { get; set; }

        public string AdditionalInfo { get; set; }
    }
}
