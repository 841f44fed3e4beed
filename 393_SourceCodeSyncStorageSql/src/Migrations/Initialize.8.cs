/*
 * Creates two tables that store hash keys per provider instance, each tied by foreign key to the
 * ProviderInstance table in the SyncEngine schema. Neither table references the other, so their
 * creation order carries no dependency.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20180913142712_Initialize")]
    public partial class Initialize : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                "IdentityLink",
                table => new
                {
                    ProviderInstanceID = table.Column<int>
                        (nullable: false),
                    SourceHashKey = table.Column<byte[]>(
                        nullable: false),
                    TargetHashKey = table.Column<byte[]>(
                        nullable: false)
                },
                constraints: table =>
                {
                    // The key spans all three columns, so one source hash may link to several
                    // targets within an instance, but an identical triple is rejected.
                    table.PrimaryKey("PK_IdentityLink", x =>
                        new
                        {
                            x.ProviderInstanceID,
                            x.SourceHashKey,
                            x.TargetHashKey
                        });
                    // Deleting a ProviderInstance row deletes its IdentityLink rows too; that
                    // table must already exist for this step to apply.
                    table.ForeignKey(
                        "FK_IdentityLink_ProviderInstance_ProviderInstanceID",
                        x => x.ProviderInstanceID,
                        "ProviderInstance",
                        "ID",
                        principalSchema: "SyncEngine",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                "IdentityLinkKey",
                table => new
                {
                    ProviderInstanceID = table.Column<int>(
                        nullable: false),
                    HashKey = table.Column<byte[]>(nullable: false)
                },
                constraints: table =>
                {
                    // A hash key appears at most once per instance: instances 1 and 2 may both
                    // hold the same hash, but instance 1 cannot hold it twice.
                    table.PrimaryKey("PK_IdentityLinkKey", x =>
                        new { x.ProviderInstanceID, x.HashKey });
                    // Uses the same cascade as IdentityLink, so deleting a provider instance
                    // clears its rows from both tables.
                    table.ForeignKey(
                        "FK_IdentityLinkKey_ProviderInstance_ProviderInstanceID",
                        x => x.ProviderInstanceID,
                        "ProviderInstance",
                        "ID",
                        principalSchema: "SyncEngine",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
