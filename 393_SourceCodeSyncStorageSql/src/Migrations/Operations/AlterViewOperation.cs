using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Replaces the select statement of a view; rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class AlterViewOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }

        public bool SchemaBinding { get; set; }

        public string SelectStatement { get; set; }
    }
}
