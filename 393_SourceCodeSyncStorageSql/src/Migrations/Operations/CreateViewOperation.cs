using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Creates a view from a select statement; rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class CreateViewOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }

        public bool SchemaBinding { get; set; }

        public string SelectStatement { get; set; }
    }
}
