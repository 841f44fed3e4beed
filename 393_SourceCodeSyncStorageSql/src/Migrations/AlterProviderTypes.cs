/*
 * Database migration whose Up calls the Common provider-type helpers and then deletes seeded
 * metadata rows from the "SyncEngine" schema. Down calls the same helpers with the type names
 * swapped.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190927072535_AlterProviderTypes")]
    public partial class AlterProviderTypes : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The calls run in this order: the "Legacy" type first, then provider "K2SQL" with the
            // old and new type names, and only then "SQLUM" is removed.
            Common.ManageProviderType("Legacy", "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", migrationBuilder);
            Common.Manage_Provider_ProviderTypeID("K2SQL", "SQLUM", "Legacy", migrationBuilder);
            Common.RemoveProviderType("SQLUM", migrationBuilder);

            // The target model seeds ProviderObjectProperty IDs only up to 60, so rows 61 to 69
            // are removed to match it. They go before the ProviderObject rows because
            // ProviderObjectProperty references ProviderObject through ProviderObjectID.
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 61, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 62, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 63, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 64, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 65, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 66, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 67, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 68, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObjectProperty", "ID", 69, "SyncEngine");

            // The target model seeds ProviderObject IDs 1 to 9 only.
            migrationBuilder.DeleteData("ProviderObject", "ID", 10, "SyncEngine");
            migrationBuilder.DeleteData("ProviderObject", "ID", 11, "SyncEngine");
        }

        /// <summary>
        /// Down re-creates "SQLUM" before pointing "K2SQL" back at it. It then passes "Legacy" a
        /// different executing-type string from the one Up used.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            Common.ManageProviderType("SQLUM", "SourceCode.Sync.Providers.Legacy, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
            Common.Manage_Provider_ProviderTypeID("K2SQL", "Legacy", "SQLUM", migrationBuilder);
            Common.ManageProviderType("Legacy", "SourceCode.Sync.Providers.Legacy.Provider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
        }
    }
}
