using System;
using SourceCode.Sync.Enums;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One request, response or error of a resource operation on a provider instance.
    /// </summary>
    public class ResourceOperationLog
    {
        public long Id { get; set; }

        public Guid CorrelationId { get; set; }

        public int ProviderInstanceId { get; set; }

        public ProviderInstance ProviderInstance { get; set; }

        public ResourceLogType LogType { get; set; }

        public string Url { get; set; }

        public string Data { get; set; }

        public string User { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public string OperationName { get; set; }

        public int DurationTime { get; set; }
    }
}
