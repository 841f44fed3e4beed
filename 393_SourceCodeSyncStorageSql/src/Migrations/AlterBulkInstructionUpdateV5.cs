/*
 * Recreates the stored procedure that applies one batch of identity, property and link changes,
 * along with the table type it takes as its identities parameter. Up runs three steps in a fixed
 * order: drop the procedure, drop and recreate `[Badger].[IdentityInstructionBatch]`, then create
 * the procedure again. The procedure also takes `[Badger].[PropertyInstructionBatch]` and
 * `[Badger].[LinkInstructionBatch]` parameters. Those types are not created here, so they must
 * already exist or the CREATE PROCEDURE fails. The partial class alongside supplies the model
 * snapshot for this migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class AlterBulkInstructionUpdateV5 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Schema and procedure name are passed separately here and must match the name in the
            // CREATE PROCEDURE text below. Otherwise the old procedure survives and the later
            // create fails because the object already exists.
            Extensions.DropProcedure(migrationBuilder, "Badger", "BulkInstructionUpdate");

            // Table types in SQL Server cannot be altered, only dropped and created again. Here
            // the name goes in as one bracketed, schema-qualified string, unlike the two-argument
            // procedure drop above.
            Common.DropTypeIfExist("[Badger].[IdentityInstructionBatch]", migrationBuilder);
            this.CreateIdentityInstructionBatchType(migrationBuilder);

            // This runs as its own Sql call because CREATE PROCEDURE must be the only statement in
            // its batch.
            this.CreateBulkInstructionUpdateProcedure(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }

        private void CreateIdentityInstructionBatchType(MigrationBuilder migrationBuilder)
        {
            // Name, DisplayName, Description and Email are NOT NULL, so callers send '' for "no
            // value", which the procedure reads as "keep the stored value". ManagerHashKey stays
            // nullable because NULL has its own meaning: it clears the stored manager. The column
            // lengths match the Identity table (200 and 1024). Passing false keeps the statement
            // inside the migration transaction.
            migrationBuilder.Sql(@"CREATE TYPE [Badger].[IdentityInstructionBatch] AS TABLE(
	[Key] [nvarchar](200) NULL,
	[HashKey] [bigint] NOT NULL,
	[Status] [tinyint] NOT NULL,
	[Type] [tinyint] NOT NULL,
	[Name] [nvarchar](200) NOT NULL,
	[DisplayName] [nvarchar](200) NOT NULL,
	[Description] [nvarchar](1024) NOT NULL,
	[Email] [nvarchar](200) NOT NULL,
	[Manager] [nvarchar](200) NULL,
	[ManagerHashKey] [bigint] NULL
)", false);
        }

        private void CreateBulkInstructionUpdateProcedure(MigrationBuilder migrationBuilder)
        {
            // The lookup maps provider 'spo' to 'SP' and instance 'aad' to ''. It tries the name
            // cut to 50 characters first, then the full name. A missing or disabled match raises
            // RegisteredInstanceNotFound. Status 0 inserts as 1 and leaves an existing status
            // unchanged. For spo, type 3 names without '|' gain a leading backslash, so 'bob'
            // becomes '\bob'. SyncOperation 1 resets every link of a source hash or deletes every
            // property of a hash, 0 merges, and 2 deletes matched properties. Values are cut to
            // 512 characters, the column size.
            migrationBuilder.Sql(@"CREATE PROCEDURE [Badger].[BulkInstructionUpdate] (
	@Identities [Badger].[IdentityInstructionBatch] READONLY
	,@Properties [Badger].[PropertyInstructionBatch] READONLY
	,@Links [Badger].[LinkInstructionBatch] READONLY
	,@ProviderName NVARCHAR(20)
	,@ProviderType TINYINT
	,@ProviderInstanceName NVARCHAR(255)
	,@SyncState NVARCHAR(MAX) = NULL)
AS
BEGIN
	SET NOCOUNT ON;
	SET XACT_ABORT ON;

	DECLARE @UseAmbientTran INT = @@TRANCOUNT;

	BEGIN TRY
		IF (@UseAmbientTran = 0) BEGIN TRANSACTION;-- Create local transaction if no transaction exists.

		DECLARE @LastModifiedDateOffset DATETIMEOFFSET = SYSDATETIMEOFFSET();
		DECLARE @ProviderInstanceID INT = (SELECT [PI].[ID]
											FROM [SyncEngine].[ProviderInstance] AS [PI]
											INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]
												AND [P].[Name] = CASE WHEN @ProviderName = 'spo' THEN 'SP' ELSE @ProviderName END
												AND [P].[Enabled] = 1
											WHERE [PI].[Name] = CASE WHEN @ProviderInstanceName = 'aad' THEN '' ELSE LEFT(@ProviderInstanceName, 50) END
												AND [PI].[Enabled] = 1);

		IF (@ProviderInstanceID IS NULL OR @ProviderInstanceID = 0)
		BEGIN
			SET @ProviderInstanceID = (SELECT [PI].[ID]
											FROM [SyncEngine].[ProviderInstance] AS [PI]
											INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]
												AND [P].[Name] = CASE WHEN @ProviderName = 'spo' THEN 'SP' ELSE @ProviderName END
												AND [P].[Enabled] = 1
											WHERE [PI].[Name] = CASE WHEN @ProviderInstanceName = 'aad' THEN '' ELSE @ProviderInstanceName END
												AND [PI].[Enabled] = 1);
		END

		IF (@ProviderInstanceID IS NULL OR @ProviderInstanceID = 0)
		BEGIN
			RAISERROR (N'RegisteredInstanceNotFound,%d', 15, 1, @ProviderInstanceID);
		END

		DECLARE @Changes TABLE ([Action] VARCHAR(20), [HashKey] BIGINT);

        -- Merge identities
		WITH [seIdentities] AS
		(
			SELECT 
				 [Key]
				,[HashKey]
				,[Status]
				,[Type]
				,[IdentifierNamePart] = CASE
					WHEN @ProviderName = 'spo' AND [Type] = 3 AND [Name] NOT LIKE '%|%'
						THEN CASE
							WHEN LEFT([Name], 1) = '\'
								THEN [Name]
							ELSE CONCAT('\', [Name])
							END
					ELSE [Name]
					END
				,[Name]
				,[DisplayName]
				,[Description]
				,[Email]
				,[ManagerHashKey]
			FROM @Identities
		)
		MERGE 
            [SyncEngine].[Identity] WITH (HOLDLOCK) AS target
		USING 
            [seIdentities] AS source
			ON target.[HashKey] = source.[HashKey]
			AND target.[ProviderInstanceID] = @ProviderInstanceID
		WHEN NOT MATCHED BY TARGET
			THEN INSERT (
					[ProviderInstanceID]
					,[Key]
					,[HashKey]
					,[Type]
					,[Status]
					,[IdentifierNamePart]
					,[Name]
					,[DisplayName]
					,[Description]
					,[Email]
					,[ManagerHashKey]
					,[LastModifiedDateOffset])
				VALUES (
					@ProviderInstanceID
					,source.[Key]
					,source.[HashKey]
					,source.[Type]
					,CASE WHEN source.[Status] = 0 THEN 1 ELSE source.[Status] END -- Assume 'Enabled' for new Identities if the Status is set to 'None'.
					,source.[IdentifierNamePart]
					,source.[Name]
					,source.[DisplayName]
					,source.[Description]
					,source.[Email]
					,source.[ManagerHashKey]
					,@LastModifiedDateOffset)
		WHEN MATCHED
				AND (	-- Check for an actual change before updating
						(ISNULL(target.[Status], '') <> source.[Status] AND source.[Status] <> 0) OR
						(ISNULL(target.[IdentifierNamePart], '') <> source.[IdentifierNamePart] AND source.[IdentifierNamePart] <> '') OR
						(ISNULL(target.[Name], '') <> source.[Name] AND source.[Name] <> '') OR
						(ISNULL(target.[DisplayName], '') <> source.[DisplayName] AND source.[DisplayName] <> '') OR
						(ISNULL(target.[Description], '') <> source.[Description] AND source.[Description] <> '') OR
						(ISNULL(target.[Email], '') <> source.[Email] AND source.[Email] <> '') OR
						(ISNULL(target.[ManagerHashKey], '') <> source.[ManagerHashKey] AND source.[ManagerHashKey] <> '') OR
						source.[ManagerHashKey] IS NULL
					)
			THEN UPDATE
				SET target.[Status] = CASE 
						WHEN source.[Status] <> 0 THEN source.[Status] -- Do not update Status if it is set to 'None'
						ELSE target.[Status] END
					,target.[IdentifierNamePart] = CASE 
						WHEN source.[IdentifierNamePart] = '' THEN target.[IdentifierNamePart]
						ELSE source.[IdentifierNamePart] END
					,target.[Name] = CASE 
						WHEN source.[Name] = '' THEN target.[Name]
						ELSE source.[Name] END
					,target.[DisplayName] = CASE 
						WHEN source.[DisplayName] = '' THEN target.[DisplayName]
						ELSE source.[DisplayName] END
					,target.[Description] = CASE 
						WHEN source.[Description] = '' THEN target.[Description]
						ELSE source.[Description] END
					,target.[Email] = CASE 
						WHEN source.[Email] = '' THEN target.[Email]
						ELSE source.[Email]	END
					,target.[ManagerHashKey] = CASE 
						WHEN source.[ManagerHashKey] IS NULL THEN NULL
						WHEN source.[ManagerHashKey] = '' THEN target.[ManagerHashKey]
						ELSE source.[ManagerHashKey] END
					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset 
        OUTPUT 
            $action, inserted.[HashKey] 
        INTO 
            @Changes;

		-- Replace Links
		UPDATE [IL]
		WITH (ROWLOCK)

		SET [IL].[Type] = 1
			,[IL].[Enabled] = CASE WHEN [L].[Type] IN (1, 2) THEN 1 ELSE 0 END
		FROM @Links AS [L]
		INNER JOIN [SyncEngine].[IdentityLink] AS [IL] WITH (ROWLOCK) ON [IL].[SourceHashKey] = [L].[SourceHashKey]
			AND [IL].[ProviderInstanceID] = @ProviderInstanceID
		WHERE [L].[SyncOperation] = 1 -- Replace

		-- Merge Links
		MERGE [SyncEngine].[IdentityLink] WITH (HOLDLOCK) AS target
		USING @Links AS source
			ON target.[SourceHashKey] = source.[SourceHashKey]
				AND target.[TargetHashKey] = source.[TargetHashKey]
				AND target.[ProviderInstanceID] = @ProviderInstanceID
		WHEN NOT MATCHED BY TARGET
			AND source.[SyncOperation] IN (0) -- Merge
			THEN INSERT (
					[ProviderInstanceID]
					,[SourceHashKey]
					,[TargetHashKey]
					,[Type]
					,[Enabled]
					,[LastModifiedDateOffset])
				VALUES (
					@ProviderInstanceID
					,source.[SourceHashKey]
					,source.[TargetHashKey]
					,1
					,CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END
					,@LastModifiedDateOffset)
		WHEN MATCHED
			AND source.[SyncOperation] IN (0) -- Merge
			AND (target.[Enabled] <> (CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END))
			THEN UPDATE
				SET target.[LastModifiedDateOffset] = @LastModifiedDateOffset
					,target.[Type] = 1
					,target.[Enabled] = CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END;

		-- Replace Properties
		DELETE [IP]
		WITH (ROWLOCK)
		FROM @Properties AS [P]
		INNER JOIN [SyncEngine].[IdentityProperty] AS [IP] WITH (ROWLOCK) ON [IP].[HashKey] = [P].[HashKey]
			AND [IP].[ProviderInstanceID] = @ProviderInstanceID
		WHERE [P].[SyncOperation] = 1 -- Replace

		-- Merge Properties
		MERGE [SyncEngine].[IdentityProperty] WITH (HOLDLOCK) AS target
		USING @Properties AS source
			ON target.[HashKey] = source.[HashKey]
				AND target.[Name] = CASE WHEN source.[Name] = 'Badger|LoginName' THEN 'K2Sync|SPLoginName' ELSE source.[Name] END
				AND target.[ProviderInstanceID] = @ProviderInstanceID
		WHEN NOT MATCHED BY TARGET
			AND source.[SyncOperation] IN (0) -- Merge
			THEN INSERT (
					[ProviderInstanceID]
					,[HashKey]
					,[Name]
					,[Value]
					,[PropertyTypeID]
					,[CoreProperty]
					,[LastModifiedDateOffset])
				VALUES (
					@ProviderInstanceID
					,source.[HashKey]
					,CASE WHEN source.[Name] = 'Badger|LoginName' THEN 'K2Sync|SPLoginName' ELSE source.[Name] END
					,LEFT(source.[Value], 512)
					,source.[PropertyType]
					,source.[CoreProperty]
					,@LastModifiedDateOffset)
		WHEN MATCHED
			AND source.[SyncOperation] IN (0) -- Merge
			THEN UPDATE
				SET target.[Value] = LEFT(source.[Value], 512)
					,target.[PropertyTypeID] = source.[PropertyType]
					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset
		WHEN MATCHED
			AND source.[SyncOperation] IN (2) -- Delete
			THEN DELETE;

        -- Force update managed by
		MERGE [SyncEngine].[Identity] WITH (HOLDLOCK) AS target
		USING @Changes AS source
			ON target.[ProviderInstanceID] = @ProviderInstanceID
				AND target.[HashKey] = source.[HashKey]
		WHEN MATCHED
			AND source.[Action] = 'INSERT' -- See http://www.sqlservercentral.com/articles/T-SQL/156901/
			THEN UPDATE
				SET target.[LastModifiedDateOffset] = @LastModifiedDateOffset;

		-- Set ProviderInstance sync state
		UPDATE [SyncEngine].[ProviderInstance]
		SET [SyncState] = @SyncState
			,[LastSyncDateOffset] = @LastModifiedDateOffset
		WHERE [ID] = @ProviderInstanceID;

		IF (@UseAmbientTran = 0)
			COMMIT;-- Commit locally created transaction
	END TRY

	BEGIN CATCH
		-- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
		IF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;

		EXEC [Badger].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
	END CATCH
END;", false);
        }
    }
}
