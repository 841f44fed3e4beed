using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations.Operations
{
    /// <summary>
    /// Creates a stored procedure with its parameters and body; rendered by <see cref="ExtendedMigrationsSqlGenerator"/>.
    /// </summary>
    public class CreateProcedureOperation : MigrationOperation
    {
        public string Name { get; set; }

        public string Schema { get; set; }

        public IEnumerable<ParameterBuilder> Parameters { get; set; }

        public string SelectStatement { get; set; }
    }
}
