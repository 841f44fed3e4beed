using System;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One ETL step with the database load it reported, written when auditing is on.
    /// </summary>
    public class IdentityAudit
    {
        public int Id { get; set; }

        public DateTime TimeStamp { get; set; }

        public DateTime DTUEndTime { get; set; }

        public decimal DTUPercentage { get; set; }

        public string Task { get; set; }

        public int RowCount { get; set; }
    }
}
