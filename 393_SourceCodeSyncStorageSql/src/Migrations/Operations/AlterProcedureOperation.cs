using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Replaces the parameters and body of a stored procedure; rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class AlterProcedureOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }

        public IEnumerable<ParameterBuilder> Parameters { get; set; }

        public string SelectStatement { get; set; }
    }
}
