/*
 * Seeds data in the SyncEngine schema. Up adds property row 60, a computed string property named
 * K2Sync|SPLoginName on provider object 4, and maps it to existing property 27. Down deletes both
 * rows by key.
 */
namespace SourceCode.Sync.Storage.Sql.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;

    public partial class AADGroupObjectIdMLMUpdate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Values match the columns list by position; 17 is the seeded System.String property
            // type.
            migrationBuilder.InsertData(
                table: "ProviderObjectProperty",
                columns: new[] { "ID", "ComputedProperty", "IsCore", "Name", "ProviderObjectID", "ProviderObjectPropertyTypeID" },
                values: new object[] { 60, true, false, "K2Sync|SPLoginName", 4, 17 },
                schema: "SyncEngine");

            // Target 27 is the seeded ObjectId property of provider object 2.
            migrationBuilder.InsertData(
                table: "ProviderObjectPropertyMapping",
                columns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                values: new object[] { 60, 27 },
                schema: "SyncEngine");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DeleteData(
                table: "ProviderObjectProperty",
                keyColumn: "ID",
                keyValue: 60,
                schema: "SyncEngine");

            // The mapping key spans both columns, so the pair (60, 27) selects only the row Up
            // added.
            migrationBuilder.DeleteData(
                table: "ProviderObjectPropertyMapping",
                keyColumns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                keyValues: new object[] { 60, 27 },
                schema: "SyncEngine");
        }
    }
}
