/*
 * Removes two seeded property mappings whose source is property 33 (Title on provider object 4)
 * and whose targets are 25 and 47 (DisplayName on objects 2 and 6), and Down puts them back. The
 * target model's mapping seed lists neither pair.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class AlignMigrationAndOldSPMLM : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row is matched on both key columns, because the table's primary key is that
            // pair.
            migrationBuilder.DeleteData(
               table: "ProviderObjectPropertyMapping",
               keyColumns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
               keyValues: new object[] { 33, 25 },
               schema: "SyncEngine");

            migrationBuilder.DeleteData(
               table: "ProviderObjectPropertyMapping",
               keyColumns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
               keyValues: new object[] { 33, 47 },
               schema: "SyncEngine");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This insert fails on a duplicate key if the pair is already present. It also needs
            // properties 25 and 47 to exist for the target foreign key.
            migrationBuilder.InsertData(
                table: "ProviderObjectPropertyMapping",
                columns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                values: new object[] { 33, 25 },
                schema: "SyncEngine");

            migrationBuilder.InsertData(
                table: "ProviderObjectPropertyMapping",
                columns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                values: new object[] { 33, 47 },
                schema: "SyncEngine");
        }
    }
}
