using System;
using SourceCode.Sync.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// The state of the sync engine and the resolvers on one host.
    /// </summary>
    public class StatusIndicator : ISyncEngineStatus
    {
        public long Id { get; set; }

        public string HostName { get; set; }

        public string SyncEngineStatus { get; set; }

        public DateTimeOffset? SyncEngineLastDate { get; set; }

        public string ResolversStatus { get; set; }

        public DateTimeOffset? ResolversLastDate { get; set; }
    }
}
