/*
 * Extends the SQL Server migrations SQL generator so that custom migration operations are turned
 * into T-SQL: views, stored procedures, sync engine resets and existence-guarded operations. Every
 * other operation falls through to the base generator. The overriding Generate checks the
 * operation's runtime type and hands it to a private overload. Each overload appends text to the
 * shared MigrationCommandListBuilder and closes it with EndCommand, so each custom operation
 * becomes its own command inside the migration transaction. Identifiers are delimited through the
 * dependencies' SQL generation helper.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;
using System.Linq;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public class ExtendedMigrationsSqlGenerator : SqlServerMigrationsSqlGenerator
    {
        /// <summary>
        /// Both dependencies go to the base constructor unchanged; the class holds no state of its
        /// own.
        /// </summary>
        public ExtendedMigrationsSqlGenerator(MigrationsSqlGeneratorDependencies dependencies, IMigrationsAnnotationProvider migrationsAnnotations) : base(dependencies, migrationsAnnotations)
        {
        }

        /// <summary>
        /// Type checks run in this order and the first match returns. Anything unmatched, including
        /// standard table and column operations, goes to base.Generate. This override is re-entered
        /// for the operation wrapped by IfObjectExistsOperation.
        /// </summary>
        protected override void Generate(MigrationOperation operation, IModel model, MigrationCommandListBuilder builder)
        {
            if (operation is CreateViewOperation createViewOperation)
            {
                Generate(createViewOperation, builder);
                return;
            }
            if (operation is AlterViewOperation alterViewOperation)
            {
                Generate(alterViewOperation, builder);
                return;
            }
            if (operation is DropViewOperation dropViewOperation)
            {
                Generate(dropViewOperation, builder); ;
                return;
            }
            if (operation is CreateProcedureOperation createProcedureOperation)
            {
                Generate(createProcedureOperation, builder);
                return;
            }
            if (operation is AlterProcedureOperation alterProcedureOperation)
            {
                Generate(alterProcedureOperation, builder);
                return;
            }
            if (operation is DropProcedureOperation dropProcedureOperation)
            {
                Generate(dropProcedureOperation, builder);
                return;
            }
            if (operation is ResetSyncEngineOperation resetSyncEngineOperation)
            {
                Generate(resetSyncEngineOperation, builder);
                return;
            }
            if (operation is IfObjectExistsOperation ifObjectExistsOperation)
            {
                Generate(ifObjectExistsOperation, model, builder);
                return;
            }
            base.Generate(operation, model, builder);
        }

        /// <summary>
        /// Emits CREATE VIEW [schema].[name], the optional WITH SCHEMABINDING clause, AS, and then
        /// the select text verbatim. Ending the command here keeps the view in its own batch, which
        /// SQL Server needs because CREATE VIEW must start a batch.
        /// </summary>
        private void Generate(CreateViewOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            builder.Append("CREATE VIEW ")
                .Append(sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema))
                .AppendLine(operation.SchemaBinding ? " WITH SCHEMABINDING " : string.Empty)
                .AppendLine("AS")
                .AppendLine(operation.SelectStatement)
                .EndCommand(suppressTransaction: false);
        }

        /// <summary>
        /// Uses the same layout as CREATE VIEW but with ALTER VIEW, so the full select text must be
        /// supplied again, not just the changed part.
        /// </summary>
        private void Generate(AlterViewOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            builder.Append("ALTER VIEW ")
                .Append(sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema))
                .AppendLine(operation.SchemaBinding ? " WITH SCHEMABINDING " : string.Empty)
                .AppendLine("AS")
                .AppendLine(operation.SelectStatement)
                .EndCommand(suppressTransaction: false);
        }

        /// <summary>
        /// The delimited name, such as [dbo].[MyView], is checked with OBJECT_ID before the drop,
        /// so dropping an absent view emits no error.
        /// </summary>
        private void Generate(DropViewOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            DropObjectIfExist(builder, sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema), "VIEW");
            builder.EndCommand(suppressTransaction: false);
        }

        /// <summary>
        /// Writes the parenthesised parameter list shared by create and alter procedure. A null or
        /// empty sequence writes nothing at all, leaving a procedure without parameters.
        /// </summary>
        private void Generate(System.Collections.Generic.IEnumerable<ParameterBuilder> parameters, MigrationCommandListBuilder builder)
        {
            if (parameters != null && parameters.Any())
            {
                var sqlGenerationHelper = Dependencies.SqlGenerationHelper;

                builder.AppendLine("(");
                // The first item gets a space where later items get a comma. For example,
                // parameters Id int and Total int output produce "(", then "  @Id int", then "
                // ,@Total int OUTPUT", then ")". DataType is appended verbatim, so it must carry
                // any length, such as nvarchar(50).
                var separator = " ";
                foreach (var item in parameters)
                {
                    builder
                        .Append(" " + separator)
                        .Append(sqlGenerationHelper.GenerateParameterName(item.Name)).Append(" ")
                        .Append(item.DataType).Append(item.IsOutput ? " OUTPUT" : string.Empty)
                        .AppendLine(item.IsReadonly ? " READONLY" : string.Empty);
                    separator = ",";
                }
                builder.AppendLine(")");
            }
        }
        /// <summary>
        /// Wraps SelectStatement in BEGIN ... END after AS, so the statement text holds only the
        /// body. It is ended as its own command because CREATE PROCEDURE must be alone in its
        /// batch.
        /// </summary>
        private void Generate(CreateProcedureOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            builder
                .Append("CREATE PROCEDURE ")
                .AppendLine(sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema));

            Generate(operation.Parameters, builder);

            builder
                .AppendLine("AS")
                .AppendLine("BEGIN")
                .AppendLine(operation.SelectStatement)
                .Append("END")
                .AppendLine(sqlGenerationHelper.StatementTerminator);

            builder.EndCommand(suppressTransaction: false);
        }
        /// <summary>
        /// Uses the same layout as create but with ALTER PROCEDURE, which replaces the whole
        /// parameter list and body, so both must be given in full.
        /// </summary>
        private void Generate(AlterProcedureOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            builder
                .Append("ALTER PROCEDURE ")
                .AppendLine(sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema));

            Generate(operation.Parameters, builder);

            builder
                .AppendLine("AS")
                .AppendLine("BEGIN")
                .AppendLine(operation.SelectStatement)
                .Append("END")
                .AppendLine(sqlGenerationHelper.StatementTerminator);

            builder.EndCommand(suppressTransaction: false);
        }

        private void Generate(DropProcedureOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            DropObjectIfExist(builder, sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema), "PROCEDURE");

            builder.EndCommand(suppressTransaction: false);
        }

        /// <summary>
        /// The name appears once inside N'...' for OBJECT_ID and once bare after DROP, so callers
        /// pass an already delimited name. This method only appends text; the caller ends the
        /// command.
        /// </summary>
        private void DropObjectIfExist(MigrationCommandListBuilder builder, string name, string type)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;
            builder
                .AppendLine("IF OBJECT_ID(N'" + name + "') IS NOT NULL")
                .AppendLine("BEGIN")
                .Append(" DROP " + type + " " + name)
                .AppendLine(sqlGenerationHelper.StatementTerminator)
                .Append("END")
                .AppendLine(sqlGenerationHelper.StatementTerminator);
        }

        /// <summary>
        /// All reset statements go inside IF (ConditionStatement). The condition text is inserted
        /// raw and must be a T-SQL boolean expression. Action is a flags value and each bit is
        /// tested on its own, so ResetWaterMark and TruncateTable can be combined to emit both
        /// blocks in one command.
        /// </summary>
        private void Generate(ResetSyncEngineOperation operation, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;

            builder.AppendLine("IF (" + operation.ConditionStatement + ")")
                .AppendLine("BEGIN");
            if ((operation.Action & ResetSyncEngineOperation.ResetAction.ResetWaterMark) == ResetSyncEngineOperation.ResetAction.ResetWaterMark)
            {
                // Sets SyncState to NULL on every ProviderInstance row; there is no WHERE clause.
                builder
                    .AppendLine(" --Clear all syncstates")
                    .Append(" UPDATE [SyncEngine].[ProviderInstance] SET [SyncState] = NULL")
                    .AppendLine(sqlGenerationHelper.StatementTerminator);
            }
            if ((operation.Action & ResetSyncEngineOperation.ResetAction.TruncateTable) == ResetSyncEngineOperation.ResetAction.TruncateTable)
            {
                // The three identity tables are truncated in the listed order: IdentityProperty,
                // then IdentityLink, then Identity.
                builder
                    .AppendLine(" --Truncate Tables")
                    .Append(" TRUNCATE TABLE[SyncEngine].[IdentityProperty]")
                    .AppendLine(sqlGenerationHelper.StatementTerminator)
                    .Append(" TRUNCATE TABLE[SyncEngine].[IdentityLink]")
                    .AppendLine(sqlGenerationHelper.StatementTerminator)
                    .Append(" TRUNCATE TABLE[SyncEngine].[Identity]")
                    .AppendLine(sqlGenerationHelper.StatementTerminator);
            }

            builder.Append("END")
                .AppendLine(sqlGenerationHelper.StatementTerminator);

            builder.EndCommand(suppressTransaction: false);
        }

        private void Generate(IfObjectExistsOperation operation, IModel model, MigrationCommandListBuilder builder)
        {
            var sqlGenerationHelper = Dependencies.SqlGenerationHelper;

            // Only the IF line is written here. The wrapped operation is generated right after
            // through the dispatching override, so its SQL becomes the IF body. No EndCommand is
            // called here; the wrapped operation's own generation closes the command.
            builder.AppendLine("IF OBJECT_ID(N'" + sqlGenerationHelper.DelimitIdentifier(operation.Name, operation.Schema) + "') IS NOT NULL");
            Generate(operation.Operation, model, builder); ;
        }
    }
}
