/*
 * Migration that changes no schema; it queues one custom operation that resets the sync engine's
 * watermark and truncates a table when the host server's update history lists any of four named
 * updates. The Down method is empty.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190729052904_TruncateInvalidIdentities003CU1HF")]
    public partial class TruncateInvalidIdentities003CU1HF : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The inner condition reads [HostServer].[UpdateHistory], so the reset is nested under
            // an existence check on that same object; only one matching row is needed for the
            // condition to hold.
            migrationBuilder.Operations.Add(new IfObjectExistsOperation
            {
                Name = "UpdateHistory",
                Schema = "HostServer",
                Operation = new ResetSyncEngineOperation
                {
                    Action = ResetSyncEngineOperation.ResetAction.ResetWaterMarkAndTruncateTable,
                    ConditionStatement = @"EXISTS (SELECT TOP 1 [UpdateName]
                                                    FROM [HostServer].[UpdateHistory]
                                                    WHERE UpdateName IN ('K2 Five (5.2) May 2019 CU Fixpack 04'
                                                                        ,'K2 Five (5.2) May 2019 CU Fixpack 05'
                                                                        ,'K2 Five (5.2) May 2019 CU Fixpack 06'
                                                                        ,'K2 Five (5.2) May 2019 CU Fixpack 07'
                                                                        ))"
                },
            });
        }

        /// <summary>
        /// Left empty, so rolling back reverses nothing and truncated rows stay gone.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        { }
    }
}
