/*
 * Emits raw T-SQL through a MigrationBuilder so migrations can drop database objects only when
 * they exist, and can keep the SyncEngine provider tables in step. Each drop helper wraps its DROP
 * in an existence check, so running it where the object is already gone does not fail. The
 * provider-type helpers pass their string values through EscapeSqlLiteral before placing them
 * inside quoted literals. One method only returns a script for the caller to run.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    internal class Common
    {
        /// <summary>
        /// The name is used twice: inside the N'...' literal for OBJECT_ID and bare after DROP. It
        /// must therefore be a form that is valid in both places, such as [dbo].[MyView]. The type
        /// is the object keyword, such as VIEW or PROCEDURE.
        /// </summary>
        internal static void DropObjectIfExist(string name, string type, MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql($@"IF OBJECT_ID(N'{name}') IS NOT NULL
                                                 BEGIN
                                                     DROP {type} {name};
                                                 END;");
        }

        /// <summary>
        /// TYPE_ID looks up user-defined types, which OBJECT_ID does not find, so types need this
        /// separate check.
        /// </summary>
        internal static void DropTypeIfExist(string typeName, MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql($@"IF TYPE_ID (N'{typeName}') IS NOT NULL
                                                 BEGIN
                                                     DROP TYPE {typeName};
                                                 END;");
        }

        internal static void DropForeignKeyConstraintIfExist(string schemaName, string tableName, string constraintName, MigrationBuilder migrationBuilder)
        {
            // The 'F' argument limits the lookup to foreign key constraints. An object of another
            // kind with the same schema-qualified name does not trigger the ALTER TABLE.
            migrationBuilder.Sql($@"IF (OBJECT_ID('{schemaName}.{constraintName}', 'F') IS NOT NULL)
                                                 BEGIN
                                                     ALTER TABLE [{schemaName}].[{tableName}] DROP CONSTRAINT {constraintName}
                                                 END;");
        }

        internal static void DropIndexIfExist(string tableName, string indexName, MigrationBuilder migrationBuilder)
        {
            // The lookup matches both the index name and the owning table's object id, so an index
            // of the same name on another table is not dropped.
            migrationBuilder.Sql($@"IF EXISTS (SELECT 1 FROM sys.indexes 
			                                                WHERE name = '{indexName}' AND object_id = OBJECT_ID('{tableName}'))
                                                 DROP INDEX {indexName} ON {tableName};");
        }

        /// <summary>
        /// Returns the script without running it. The CTE pairs each ProviderInstance with the
        /// RegisteredInstance whose Name equals the first 50 characters of the instance name but
        /// differs from the full name. The MERGE then overwrites the instance name with that
        /// registered name. For example, a 60-character instance name whose first 50 characters
        /// match a registered name is cut back to those 50 characters, while names already equal
        /// are left alone.
        /// </summary>
        internal static string GetAlignProviderInstanceNameScript()
        {
            return @"WITH [MISMATCHED]
AS (
	SELECT [PI].[ID]
		,[RI].[Name]
	FROM [SyncEngine].[ProviderInstance] AS [PI]
	INNER JOIN [Badger].[RegisteredInstance] AS [RI] ON [RI].[Name] = LEFT([PI].[Name], 50)
	WHERE [RI].[Name] <> [PI].[Name]
	)
MERGE [SyncEngine].[ProviderInstance] WITH (READCOMMITTED) AS [target]
USING (
	SELECT [ID]
		,[Name]
	FROM [MISMATCHED]
	) AS [source]
	ON [target].[ID] = [source].[ID]
WHEN MATCHED
	THEN
		UPDATE
		SET [target].[Name] = [source].[Name];";
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one T-SQL string literal; for
        /// example, it's becomes it''s. A null input returns null, and concatenating null in C#
        /// adds nothing, so it ends up as the empty literal ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        internal static void ManageProviderType(string type, string executingType, MigrationBuilder migrationBuilder)
        {
            type = EscapeSqlLiteral(type);
            executingType = EscapeSqlLiteral(executingType);
            // If a row with this Type exists, its ExecutingType is replaced; otherwise a new row
            // is inserted. Calling it again with the same type therefore does not add a second
            // row.
            migrationBuilder.Sql(@"IF EXISTS (SELECT * FROM [SyncEngine].[ProviderType] WHERE [Type] = '" + type + @"') 
                                    BEGIN
	                                    UPDATE [SyncEngine].[ProviderType]
	                                       SET [ExecutingType] = '" + executingType + @"'
	                                     WHERE [Type] = '" + type + @"'
                                    END
                                    ELSE
                                    BEGIN
	                                    INSERT INTO [SyncEngine].[ProviderType]
		                                       ([Type]
		                                       ,[ExecutingType])
	                                     VALUES
		                                       ('" + type + @"'
		                                       ,'" + executingType + @"')
                                    END");
        }

        internal static void RemoveProviderType(string type, MigrationBuilder migrationBuilder)
        {
            // Deletes every row whose Type matches. No matching row is not an error.
            migrationBuilder.Sql("DELETE FROM [SyncEngine].[ProviderType]" + Environment.NewLine +
                   @"WHERE [Type] = '" + EscapeSqlLiteral(type) + @"'");
        }

        internal static void Manage_Provider_ProviderTypeID(string providerName, string fromProviderType, string toProviderType, MigrationBuilder migrationBuilder)
        {
            providerName = EscapeSqlLiteral(providerName);
            fromProviderType = EscapeSqlLiteral(fromProviderType);
            toProviderType = EscapeSqlLiteral(toProviderType);
            // Only providers with this name that currently point at fromProviderType are moved, so
            // running it again after the change updates nothing. If fromProviderType names no
            // type, its subquery is NULL and no row matches. If toProviderType names no type, the
            // scalar subquery yields NULL and that becomes the new ProviderTypeID.
            migrationBuilder.Sql(@"UPDATE [SyncEngine].[Provider]
SET [ProviderTypeID] = (SELECT [ID] FROM [SyncEngine].[ProviderType] AS [PT] WHERE [PT].[Type] = '" + toProviderType + @"')
WHERE [Name] = '" + providerName + @"'
AND [ProviderTypeID] = (SELECT [ID] FROM [SyncEngine].[ProviderType] AS [PT] WHERE [PT].[Type] = '" + fromProviderType + @"')");
        }
    }
}
