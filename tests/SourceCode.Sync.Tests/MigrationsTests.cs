/*
 * Reads the Initialize migration's Up operations in memory, with no database, and checks the
 * foreign keys declared on the ProviderObjectPropertyMapping table.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using SourceCode.Sync.Storage.Sql.Migrations;
using Xunit;

namespace SourceCode.Sync.Tests
{
    public class MigrationsTests
    {
        [Fact]
        public void TheMappingTableHasOneCascadePathFromThePropertyTable()
        {
            // SQL Server refuses a second cascading foreign key between the same two tables.
            var mapping = new Initialize().UpOperations.OfType<CreateTableOperation>().Single(t => t.Name == "ProviderObjectPropertyMapping");

            // Other foreign keys to ProviderObjectProperty may exist, but exactly one of them may
            // cascade on delete.
            Assert.Single(mapping.ForeignKeys, f => f.PrincipalTable == "ProviderObjectProperty" && f.OnDelete == ReferentialAction.Cascade);
        }
    }
}
