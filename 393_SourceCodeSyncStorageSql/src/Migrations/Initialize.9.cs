/*
 * Defines an Entity Framework Core migration, bound to SyncEngineContext, whose Up step creates
 * the SyncEngine.IdentityProperty table. Each row is keyed by provider instance, hash key and
 * name, and references both a provider instance and a property type. Those referenced tables must
 * therefore already exist in the same schema when Up runs.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
  [DbContext(typeof(SyncEngineContext))]
  [Migration("20180913142712_Initialize")]
  public partial class Initialize : Migration
  {
    protected override void Up(MigrationBuilder migrationBuilder)
    {
      // Every column is non-nullable, so an insert must supply the instance id, hash key, name and
      // property type id.
      migrationBuilder.CreateTable(
        name: "IdentityProperty",
        schema: "SyncEngine",
        columns: table => new
        {
          ProviderInstanceID = table.Column<int>(nullable: false),
          HashKey = table.Column<string>(nullable: false),
          Name = table.Column<string>(nullable: false),
          PropertyTypeId = table.Column<int>(nullable: false)
        },
        constraints: table =>
        {
          // With this composite key, the same HashKey and Name may repeat across provider
          // instances but only once within one instance; for example (1, "abc", "Id") and (2,
          // "abc", "Id") can both exist.
          table.PrimaryKey("PK_IdentityProperty", x => new
          {
            x.ProviderInstanceID,
            x.HashKey,
            x.Name
          });

          // Deleting a property type row cascades and removes each identity property that
          // references it, while changes to its ID are not propagated.
          table.ForeignKey(
            "FK_IdentityProperty_ProviderObjectPropertyType_PropertyTypeId",
            x => x.PropertyTypeId,
            "ProviderObjectPropertyType",
            "ID",
            principalSchema: "SyncEngine",
            onDelete: ReferentialAction.Cascade,
            onUpdate: ReferentialAction.NoAction);

          // Deleting a provider instance likewise removes all of its identity properties through
          // the cascade.
          table.ForeignKey(
            "FK_IdentityProperty_ProviderInstance_ProviderInstanceID",
            x => x.ProviderInstanceID,
            "ProviderInstance",
            "ID",
            principalSchema: "SyncEngine",
            onDelete: ReferentialAction.Cascade,
            onUpdate: ReferentialAction.NoAction);
        });
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
      migrationBuilder.CreateTable(
        name: "ProviderObjectPropertyMapping",
        schema: "SyncEngine",
        columns: table => new
        {
          SourceProviderObjectPropertyID = table.Column<int>(nullable: false),
          TargetProviderObjectPropertyID = table.Column<int>(nullable: false)
        },
        constraints: table =>
        {
          table.PrimaryKey("PK_ProviderObjectPropertyMapping", x => new
          {
            x.SourceProviderObjectPropertyID,
            x.TargetProviderObjectPropertyID
          });

          table.ForeignKey(
            "FK_ProviderObjectPropertyMapping_ProviderObjectProperty_TargetProviderObjectPropertyID",
            x => x.TargetProviderObjectPropertyID,
            "ProviderObjectProperty",
            "ID",
            principalSchema: "SyncEngine",
            onDelete: ReferentialAction.Cascade,
            onUpdate: ReferentialAction.NoAction);
        });
    }
  }
}
