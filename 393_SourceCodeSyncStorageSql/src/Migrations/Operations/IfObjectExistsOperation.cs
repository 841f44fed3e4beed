using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Runs the inner operation only when the named database object exists; rendered by
    /// <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class IfObjectExistsOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }

        public MigrationOperation Operation { get; set; }
    }
}
