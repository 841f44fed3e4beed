/*
 * Up adds the ResourceOperationLog table to the SyncEngine schema, and Down removes it again. The
 * table has a bigint identity key and a required, cascading link to ProviderInstance. It has three
 * single-column indexes. The names and types here match the target model in the designer partial.
 * Entity Framework compares that model against later changes, so the two must stay in step.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <inheritdoc />
    public partial class AddSyncEngineResourceOperationLog : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ID starts at 1 and steps by 1. Url, User and Data are nullable strings with no
            // length given, so they become nvarchar(max), as in the model.
            migrationBuilder.CreateTable(
                name: "ResourceOperationLog",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CorrelationID = table.Column<Guid>(nullable: false),
                    Timestamp = table.Column<DateTimeOffset>(nullable: false),
                    LogType = table.Column<byte>(nullable: false),
                    ProviderInstanceID = table.Column<int>(nullable: false),
                    Url = table.Column<string>(nullable: true),
                    User = table.Column<string>(nullable: true),
                    Data = table.Column<string>(nullable: true),
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ResourceOperationLog", x => x.ID);
                    // Cascade delete means that removing a ProviderInstance row also removes all
                    // of its log rows.
                    table.ForeignKey(
                        name: "FK_ResourceOperationLog_ProviderInstance_ProviderInstanceID",
                        column: x => x.ProviderInstanceID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderInstance",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // The indexes come after CreateTable because they name the new table. Their names must
            // equal those in the designer model.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_ResourceOperationLog_CorrelationId",
                schema: "SyncEngine",
                table: "ResourceOperationLog",
                column: "CorrelationID");

            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_ResourceOperationLog_ProviderInstanceId",
                schema: "SyncEngine",
                table: "ResourceOperationLog",
                column: "ProviderInstanceID");

            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_ResourceOperationLog_Timestamp",
                schema: "SyncEngine",
                table: "ResourceOperationLog",
                column: "Timestamp");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its indexes and foreign key, so no separate calls are
            // needed.
            migrationBuilder.DropTable(
                name: "ResourceOperationLog",
                schema: "SyncEngine");
        }
    }
}
