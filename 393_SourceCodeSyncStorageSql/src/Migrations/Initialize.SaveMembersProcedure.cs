/*
 * Creates a stored procedure that applies a batch of membership links as part of the Initialize
 * migration. The procedure looks up each row's source and target hash keys in IdentityLinkKey,
 * then in Identity, to get identity IDs. It keeps only LinkType 1 rows that are not self-links and
 * merges them into IdentityMember. Enabled rows with no existing link are inserted, and disabled
 * rows whose link exists are deleted.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class Initialize : Migration
    {
        /// <summary>
        /// The MembershipBatch table type must already exist when this runs, because the
        /// procedure's parameter is declared with it.
        /// </summary>
        private void CreateSaveMembersSproc(MigrationBuilder migrationBuilder)
        {
            // Batch rows whose keys or identities are not found drop out through the inner joins
            // and change nothing. Enabled rows that match an existing link are left as they are.
            // Every inserted row gets the same NEWID as TransactionID, the same GETDATE as
            // LastModified, and a ServerID of 0. The procedure starts and commits its own
            // transaction only when @@TRANCOUNT is 0, and on error it rolls back only that
            // transaction before rethrowing.
            migrationBuilder.Sql(@"CREATE PROCEDURE [SyncEngine].[SaveMembers]
(
	@Members	[SyncEngine].[MembershipBatch] READONLY
)
AS 
BEGIN
	SET NOCOUNT ON;
	SET XACT_ABORT ON;

	DECLARE @UseAmbientTran INT = @@TRANCOUNT
		,@LastModified DATETIME = GETDATE()
		,@BulkID UNIQUEIDENTIFIER = NEWID();

	BEGIN TRY
		IF @UseAmbientTran = 0
			BEGIN TRANSACTION;-- Create local transaction if no transaction exists.

		-- Merge links
		WITH [Members]
		AS (
			SELECT DISTINCT [ContainerID] = [S].[ID]
				,[MemberID] = [T].[ID]
				,[TransactionID] = @BulkID
				,[C].[LinkType]
				,[C].[Enabled]
			FROM @Members AS [C]
			-- Source
			INNER JOIN [SyncEngine].[IdentityLinkKey] AS [KS] ON [C].[SourceProviderInstanceID] = [KS].[ProviderInstanceID]
				AND [C].[SourceHashKey] = [KS].[HashKey]
			INNER JOIN [Identity].[Identity] AS [S] ON [KS].[FQN] = [S].[FQN]
				AND [KS].[Type] = [S].[Type]
			-- Target
			INNER JOIN [SyncEngine].[IdentityLinkKey] AS [KT] ON [C].[TargetProviderInstanceID] = [KT].[ProviderInstanceID]
				AND [C].[TargetHashKey] = [KT].[HashKey]
			INNER JOIN [Identity].[Identity] AS [T] ON [KT].[FQN] = [T].[FQN]
				AND [KT].[Type] = [T].[Type]
			WHERE [C].[LinkType] = 1 -- Member
				AND [T].[ID] <> [S].[ID] -- Block self-link
			)
		MERGE [Identity].[IdentityMember] AS [target]
		USING [Members] AS [source]
			ON [target].[ContainerID] = [source].[ContainerID]
				AND [target].[MemberID] = [source].[MemberID]
		WHEN NOT MATCHED BY TARGET
			AND [source].[LinkType] = 1
			AND [source].[Enabled] = 1
			THEN
				INSERT (
					[ContainerID]
					,[MemberID]
					,[LastModified]
					,[ServerID]
					,[TransactionID]
					)
				VALUES (
					[source].[ContainerID]
					,[source].[MemberID]
					,@LastModified
					,0
					,[source].[TransactionID]
					)
		WHEN MATCHED
			AND [source].[LinkType] = 1
			AND [source].[Enabled] = 0
			THEN
				DELETE;

		IF @UseAmbientTran = 0
			COMMIT;-- Commit locally created transaction
	END TRY

	BEGIN CATCH
		-- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
		IF (
				XACT_STATE() <> 0
				AND @UseAmbientTran = 0
				)
			ROLLBACK;

		EXEC [Utility].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
	END CATCH
END;");
        }
    }
}
