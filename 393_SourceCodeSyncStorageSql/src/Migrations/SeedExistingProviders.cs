/*
 * Registers a migration whose timestamped id sorts it directly after Initialize, so it is recorded
 * in the migrations history once applied; neither Up nor Down issues any schema operation.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
  [DbContext(typeof(SyncEngineContext))]
  [Migration("20180913142713_SeedExistingProviders")]
  public class SeedExistingProviders : Migration
  {
    protected override void Up(MigrationBuilder migrationBuilder)
    {
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
      // Do nothing
    }
  }
}
