using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Drops a view when it exists; rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class DropViewOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }
    }
}
