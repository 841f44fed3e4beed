using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Drops a stored procedure when it exists; rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class DropProcedureOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }
    }
}
