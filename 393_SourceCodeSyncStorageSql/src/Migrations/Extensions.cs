/*
 * Adds fluent MigrationBuilder methods that record view and stored procedure operations for
 * ExtendedMigrationsSqlGenerator to turn into SQL later. Each method only appends an operation
 * object to the builder's Operations list and returns the same builder so calls can be chained.
 * Nothing touches the database until the migration is applied, and operations are generated in the
 * order they were added.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    internal static class Extensions
    {

        /// <summary>
        /// The schemabinding flag maps to WITH SCHEMABINDING. selectStatement is stored as given
        /// and written after AS, so it holds only the query.
        /// </summary>
        public static MigrationBuilder CreateView(this MigrationBuilder migrationBuilder, string schema, string name, string selectStatement, bool schemabinding)
        {
            migrationBuilder.Operations.Add(new CreateViewOperation
            {
                Name = name,
                Schema = schema,
                SchemaBinding = schemabinding,
                SelectStatement = selectStatement
            });
            return migrationBuilder;
        }
        public static MigrationBuilder AlterView(this MigrationBuilder migrationBuilder, string schema, string name, string selectStatement, bool schemabinding)
        {
            migrationBuilder.Operations.Add(new AlterViewOperation
            {
                Name = name,
                Schema = schema,
                SchemaBinding = schemabinding,
                SelectStatement = selectStatement
            });
            return migrationBuilder;
        }

        /// <summary>
        /// The generated drop is guarded by OBJECT_ID, so dropping a view that does not exist is
        /// harmless.
        /// </summary>
        public static MigrationBuilder DropView(this MigrationBuilder migrationBuilder, string schema, string name)
        {
            migrationBuilder.Operations.Add(new DropViewOperation
            {
                Name = name,
                Schema = schema,
            });
            return migrationBuilder;
        }


        /// <summary>
        /// params lets callers list parameters inline. Calling with none gives an empty array, for
        /// which the generator writes no parentheses. selectStatement becomes the body between
        /// BEGIN and END.
        /// </summary>
        public static MigrationBuilder CreateProcedure(this MigrationBuilder migrationBuilder, string schema, string name, string selectStatement, params ParameterBuilder[] parameters)
        {
            migrationBuilder.Operations.Add(new CreateProcedureOperation
            {
                Name = name,
                Schema = schema,
                SelectStatement = selectStatement,
                Parameters = parameters
            });
            return migrationBuilder;
        }

        /// <summary>
        /// Works like CreateProcedure but emits ALTER PROCEDURE, so the complete parameter list and
        /// body must be passed again.
        /// </summary>
        public static MigrationBuilder AlterProcedure(this MigrationBuilder migrationBuilder, string schema, string name, string selectStatement, params ParameterBuilder[] parameters)
        {
            migrationBuilder.Operations.Add(new AlterProcedureOperation
            {
                Name = name,
                Schema = schema,
                SelectStatement = selectStatement,
                Parameters = parameters
            });
            return migrationBuilder;
        }

        /// <summary>
        /// Like DropView, this emits a DROP PROCEDURE guarded by OBJECT_ID, so a missing procedure
        /// is skipped.
        /// </summary>
        public static MigrationBuilder DropProcedure(this MigrationBuilder migrationBuilder, string schema, string name)
        {
            migrationBuilder.Operations.Add(new DropProcedureOperation
            {
                Name = name,
                Schema = schema,
            });
            return migrationBuilder;
        }

    }
}
