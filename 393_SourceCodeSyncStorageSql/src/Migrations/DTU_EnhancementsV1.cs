/*
 * Adds two indexes to tables in the SyncEngine schema, raises one sync-status batch size, and
 * replaces the GetMembership stored procedure. Up creates the indexes first and then queues two
 * raw SQL statements through private helpers; EF Core runs these steps in the order they are added
 * when the migration is applied. The model snapshot built for this migration already declares both
 * indexes under these names, so the names here must stay in step with it.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class DTU_EnhancementsV1 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // GetMembership matches property rows to provider object properties on [POP].[Name] =
            // [IP].[Name], so this index serves that join.
            migrationBuilder.CreateIndex(
                name: "IX_IdentityProperty_Name",
                schema: "SyncEngine",
                table: "IdentityProperty",
                column: "Name");

            // GetMembership joins Identity on HashKey and then branches on Identity.Type, so both
            // columns are in this composite index.
            migrationBuilder.CreateIndex(
                name: "IX_Identity_HashKey_Type",
                schema: "SyncEngine",
                table: "Identity",
                columns: new[] { "HashKey", "Type" });
            
            // The SQL checks the status row with the hard-coded ID and raises BatchSize only if
            // that row still holds 1024. For example, a stored 1024 becomes 10000, while a stored
            // 5000 is left alone. If the row is missing, the subquery yields NULL, the comparison
            // is not true, and nothing is updated.
            UpdateDefaultBatchSize(migrationBuilder);
            // ALTER PROCEDURE needs GetMembership to exist already. The new body returns each
            // IdentityLink whose LastModified lies in (@Start, @End], or whose mapped target
            // property row does. Through ISNULL, the link's own target is kept when no mapped
            // match exists. LastModified is the greater of the two rowversions, with 0x standing
            // in for a missing T. For example, L at 0x05 with no T yields 0x05.
            AlterGetMembershipProcedure(migrationBuilder);
        }

        /// <summary>
        /// Down drops only the two indexes that Up created; it runs no SQL to restore the batch
        /// size or the earlier procedure body.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_IdentityProperty_Name",
                schema: "SyncEngine",
                table: "IdentityProperty");

            migrationBuilder.DropIndex(
                name: "IX_Identity_HashKey_Type",
                schema: "SyncEngine",
                table: "Identity");
        }

        /// <summary>
        /// Only update the [BatchSize] where it has the default 1024 value
        /// This is to prevent overriding user set values.
        /// </summary>
        /// <param name="migrationBuilder">EF Gen param</param>
        private void UpdateDefaultBatchSize(MigrationBuilder migrationBuilder)
        {
            // only run the update when the row with this id still has the default value.
            migrationBuilder.Sql(@"IF ((SELECT [BatchSize]
		                                FROM [SyncEngine].[IdentityLinkSyncStatus]
		                                WHERE [ID] = '579e84d3-758b-42f6-a6db-ab1bd63c0296') = 1024)
	                                UPDATE [SyncEngine].[IdentityLinkSyncStatus] 
	                                SET [BatchSize] = 10000;");
        }
		
	    /// <summary>
        /// Alter the procedure to specify read committed
        /// </summary> 
        /// <param name="migrationBuilder">EF Gen param</param>
        private void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
        {
            // the database could be in snapshot isolation mode
            // which can cause an inconsistent view, or update conflict errors.
            migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetMembership]
    @Start [varbinary](max),
    @End [varbinary](max)
AS
BEGIN
    WITH [S]
    AS (
    	SELECT [POPM].[SourceProviderObjectPropertyID]
    		,[POPM].[TargetProviderObjectPropertyID]
    		,[IP].[Value]
    		,[ProviderInstanceID] = [PI].[ID]
    		,[IP].[HashKey]
    	FROM [SyncEngine].[IdentityProperty] AS [IP]
    		INNER JOIN [SyncEngine].[Identity] AS [I] ON [I].[HashKey] = [IP].[HashKey]
    		INNER JOIN [SyncEngine].[ProviderInstance] AS [PI] ON [PI].[ID] = [IP].[ProviderInstanceID]
    		INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]
    		INNER JOIN [SyncEngine].[ProviderObject] AS [PO] ON [PO].[ProviderTypeID] = [P].[ProviderTypeID]
    			AND [PO].[Name] = CASE 
    				WHEN [I].[Type] = 1
    					THEN 'User'
    				WHEN [I].[Type] = 3
    					THEN 'Group'
    				WHEN [I].[Type] = 6
    					THEN 'Fsp'
    				END
    		INNER JOIN [SyncEngine].[ProviderObjectProperty] AS [POP] ON [POP].[ProviderObjectID] = [PO].[ID]
    			AND [POP].[Name] = [IP].[Name]
    		INNER JOIN [SyncEngine].[ProviderObjectPropertyMapping] AS [POPM] ON [POPM].[SourceProviderObjectPropertyID] = [POP].[ID]
    	)
    	,[T]
    AS (
    	SELECT [POPM].[SourceProviderObjectPropertyID]
    		,[POPM].[TargetProviderObjectPropertyID]
    		,[IP].[Value]
    		,[ProviderInstanceID] = [PI].[ID]
    		,[IP].[HashKey]
    		,[IP].[LastModified]
    	FROM [SyncEngine].[IdentityProperty] AS [IP]
    		INNER JOIN [SyncEngine].[Identity] AS [I] ON [I].[HashKey] = [IP].[HashKey]
    		INNER JOIN [SyncEngine].[ProviderInstance] AS [PI] ON [PI].[ID] = [IP].[ProviderInstanceID]
    		INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]
    		INNER JOIN [SyncEngine].[ProviderObject] AS [PO] ON [PO].[ProviderTypeID] = [P].[ProviderTypeID]
    			AND [PO].[Name] = CASE 
    				WHEN [I].[Type] = 1
    					THEN 'User'
    				WHEN [I].[Type] = 3
    					THEN 'Group'
    				WHEN [I].[Type] = 6
    					THEN 'Fsp'
    				END
    		INNER JOIN [SyncEngine].[ProviderObjectProperty] AS [POP] ON [POP].[ProviderObjectID] = [PO].[ID]
    			AND [POP].[Name] = [IP].[Name]
    		INNER JOIN [SyncEngine].[ProviderObjectPropertyMapping] AS [POPM] ON [POPM].[TargetProviderObjectPropertyID] = [POP].[ID]
    	)
    SELECT [SourceProviderInstanceID] = [L].[ProviderInstanceID]
    	,[L].[SourceHashKey]
    	,[TargetProviderInstanceID] = ISNULL([T].[ProviderInstanceID], [L].[ProviderInstanceID])
    	,[TargetHashKey] = ISNULL([T].[HashKey], [L].[TargetHashKey])
    	,[L].[Type]
    	,[L].[Enabled]
    	,[LastModified] = CASE 
    		WHEN [L].[LastModified] > ISNULL([T].[LastModified], 0x)
    			THEN [L].[LastModified]
    		ELSE [T].[LastModified]
    		END
	FROM [SyncEngine].[IdentityLink] AS [L] WITH (READCOMMITTED)
        LEFT JOIN [S] ON [S].[ProviderInstanceID] = [L].[ProviderInstanceID]
            AND [S].[HashKey] = [L].[TargetHashKey]
        LEFT JOIN [T] ON [T].[Value] = [S].[Value]
            AND [T].[SourceProviderObjectPropertyID] = [S].[SourceProviderObjectPropertyID]
            AND [T].[TargetProviderObjectPropertyID] = [S].[TargetProviderObjectPropertyID]
    WHERE ([L].[LastModified] > @Start AND [L].[LastModified] <= @End)
        OR ([T].[LastModified] > @Start AND [T].[LastModified] <= @End);
END;");
        }
    }
}
