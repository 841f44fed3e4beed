using System;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// When the condition holds, clears the sync states and/or empties the identity tables;
    /// rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class ResetSyncEngineOperation : MigrationOperation
    {
        [Flags]
        public enum ResetAction
        {
            None = 0,
            ResetWaterMark = 1,
            TruncateTable = 2,
            ResetWaterMarkAndTruncateTable = ResetWaterMark | TruncateTable
        }

        public ResetAction Action { get; set; }

        /// <summary>
        /// A T-SQL condition; the reset runs only when it is true.
        /// </summary>
        public string ConditionStatement { get; set; } = "1 = 1";
    }
}
