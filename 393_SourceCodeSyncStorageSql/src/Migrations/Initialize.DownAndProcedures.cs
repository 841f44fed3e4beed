/*
 * Removes the sync-engine schema and holds the SQL that creates its stored procedures and table
 * types. Down drops the SyncEngine tables first, then the procedures, and drops each table type
 * only after the procedure listed just before it. Each private helper passes a single T-SQL batch
 * to MigrationBuilder.Sql, so these objects are written as raw SQL rather than built from the EF
 * model. GetIdentities and GetMembership read changes inside a window of LastModified values.
 * SaveIdentities writes a batch passed in through the IdentityBatch table type, so that type must
 * exist before the procedure is created.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
	public partial class Initialize : Migration
	{
		/// <summary>
		/// SQL Server will not drop a table that a foreign key still references, so any reordering
		/// here must keep each referencing table ahead of the tables it points to.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.DropTable("Identity", "SyncEngine");
			migrationBuilder.DropTable("IdentityLink", "SyncEngine");
			migrationBuilder.DropTable("IdentityLinkKey", "SyncEngine");
			migrationBuilder.DropTable("IdentityLinkSyncStatus", "SyncEngine");
			migrationBuilder.DropTable("IdentityProperty", "SyncEngine");
			migrationBuilder.DropTable("ProviderInstanceRuntimeConfig", "SyncEngine");
			migrationBuilder.DropTable("ProviderObjectPropertyMapping", "SyncEngine");
			migrationBuilder.DropTable("RunHistory", "SyncEngine");
			migrationBuilder.DropTable("ProviderObjectProperty", "SyncEngine");
			migrationBuilder.DropTable("ProviderInstance", "SyncEngine");
			migrationBuilder.DropTable("ProviderObject", "SyncEngine");
			migrationBuilder.DropTable("ProviderObjectPropertyType", "SyncEngine");
			migrationBuilder.DropTable("Provider", "SyncEngine");
			migrationBuilder.DropTable("ProviderType", "SyncEngine");

			// DropProcedure is called with the schema first and the name second, the reverse of
			// the DropTable calls above.
			migrationBuilder.DropProcedure("SyncEngine", "GetIdentities");
			migrationBuilder.DropProcedure("SyncEngine", "GetMembership");
			migrationBuilder.DropProcedure("SyncEngine", "SaveIdentities");
			// SQL Server refuses to drop a table type while a procedure parameter still uses it,
			// so IdentityBatch is dropped only after SaveIdentities, which takes it as
			// @Identities. The false argument keeps this statement inside the migration
			// transaction.
			migrationBuilder.Sql("DROP TYPE [SyncEngine].[IdentityBatch]", false);
			migrationBuilder.DropProcedure("SyncEngine", "SaveMembers");
			// MembershipBatch follows the same pattern and is dropped after SaveMembers.
			migrationBuilder.Sql("DROP TYPE [SyncEngine].[MembershipBatch]", false);
		}

		/// <summary>
		/// Creates GetIdentities, which returns identity rows of Type 1 or 3 whose LastModified
		/// lies in the requested window.
		/// </summary>
		private void CreateGetIdentitiesProcedure(MigrationBuilder migrationBuilder)
		{
			// The window is open at @Start and closed at @End, so a caller that passes the
			// previous End as the next Start sees each change once. For example, with Start 0x05
			// and End 0x09, a row at 0x05 is skipped and a row at 0x09 is returned. Ordering by
			// LastModified and then ID gives a stable order when rows share a LastModified value.
			migrationBuilder.Sql(@"CREATE PROCEDURE [SyncEngine].[GetIdentities]
    @Start [varbinary](max),
    @End [varbinary](max)
AS
BEGIN
	SELECT [ProviderInstanceID]
		,[HashKey]
		,[Type]
		,[Status]
		,[IdentifierNamePart]
		,[DisplayName]
		,[Description]
		,[Email]
		,[ManagerHashKey]
		,[LastModified]
		,[ID]
		,[Key]
		,[LastModifiedDateOffset]
		,[Name]
	FROM [SyncEngine].[Identity] WITH (READCOMMITTED)
	WHERE [Type] IN (1,3) -- User & Group
		AND [LastModified] > @Start
		AND [LastModified] <= @End
	ORDER BY [LastModified]
		,[ID];
END");
		}

		/// <summary>
		/// Creates GetMembership, which returns identity links changed in the window and resolves
		/// each link's target through property mappings between provider objects.
		/// </summary>
		private void CreateGetMembershipProcedure(MigrationBuilder migrationBuilder)
		{
			// S holds identity property values whose property, matched by name on the provider
			// object for the identity's type (1 User, 3 Group, 6 Fsp), is a mapping source. T
			// holds the same for mapping targets, plus LastModified. Each link joins S on its
			// provider instance and target hash key, then joins T on an equal Value. The
			// ISNULL(...,0) tests keep T rows whose source and target property IDs equal S's, and
			// they also let links with no match on either side pass. Without T, the target falls
			// back to the link's own instance and hash key.
			migrationBuilder.Sql(@"CREATE PROCEDURE [SyncEngine].[GetMembership]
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
    	WHERE ISNULL([T].[SourceProviderObjectPropertyID], 0) = ISNULL([S].[SourceProviderObjectPropertyID], 0)
    		AND ISNULL([T].[TargetProviderObjectPropertyID], 0) = ISNULL([S].[TargetProviderObjectPropertyID], 0)
    		AND (
    			[L].[LastModified] > @Start
    			AND [L].[LastModified] <= @End
    			)
    		OR (
    			[T].[LastModified] > @Start
    			AND [T].[LastModified] <= @End
    			);
END");

		}

		/// <summary>
		/// Defines the table type that carries an identity batch into SaveIdentities as a READONLY
		/// table-valued parameter.
		/// </summary>
		private void CreateIdentityBatchType(MigrationBuilder migrationBuilder)
		{
			// SyncState is the only nullable column. SaveIdentities sorts it descending to keep
			// one row per FQN and Type, and SQL Server sorts NULL lowest, so a row without a
			// SyncState is kept only when every row in its group also lacks one.
			migrationBuilder.Sql(@"CREATE TYPE [SyncEngine].[IdentityBatch] AS TABLE(
	                                [FQN] [nvarchar](447) NOT NULL,
	                                [Name] [nvarchar](425) NOT NULL,
	                                [Label] [nvarchar](20) NOT NULL,
	                                [Type] [tinyint] NOT NULL,
	                                [Enabled] [bit] NOT NULL,
	                                [Properties] [xml] NOT NULL,
	                                [ProviderInstanceID] [int] NOT NULL,
	                                [HashKey] [bigint] NOT NULL,
	                                [SyncState] [binary](8) NULL);");
		}

		private void CreateSaveIdentitiesSproc(MigrationBuilder migrationBuilder)
		{
			// The identity MERGE, keyed on FQN and Type, and the IdentityLinkKey MERGE, keyed on
			// instance and hash key, must run first because the later steps read their results. A
			// key is flagged Duplicate when an identity with its FQN and Type belongs to another
			// key. An identity whose key now carries a different FQN or Type is disabled as
			// renamed. #Renamed maps it to the enabled identity bearing the new name, and both
			// sides of its memberships are copied there without self-links. Every old link is then
			// deleted, even those with no target.
			migrationBuilder.Sql(@"CREATE PROCEDURE [SyncEngine].[SaveIdentities]
(
	@Identities	[SyncEngine].[IdentityBatch] READONLY
)
AS 
BEGIN
	SET NOCOUNT ON;
	SET XACT_ABORT ON;

	DECLARE @UseAmbientTran INT = @@TRANCOUNT
		,@LastModifiedUtc DATETIME = GETUTCDATE()
		,@ExpireInterval INT = 28880
		,@BulkID UNIQUEIDENTIFIER = NEWID();

	BEGIN TRY
		IF @UseAmbientTran = 0
			BEGIN TRANSACTION;-- Create local transaction if no transaction exists.

		-- Merge identities
		WITH [V]
		AS (
			-- Filter providers
			SELECT [I].[FQN]
				,[I].[Name]
				,[I].[Label]
				,[I].[Type]
				,[I].[Enabled]
				,[I].[Properties]
				,[I].[ProviderInstanceID]
				,[I].[HashKey]
				,[RowNum] = ROW_NUMBER() OVER (
					PARTITION BY [I].[FQN]
					,[I].[Type] ORDER BY [I].[SyncState] DESC
					)
			FROM @Identities AS [I]
			INNER JOIN [SyncEngine].[ProviderInstance] AS [P] WITH (READCOMMITTED) 
				ON [P].[ID] = [I].[ProviderInstanceID]
				AND [P].[Enabled] = 1
			)
		MERGE [Identity].[Identity] WITH (READCOMMITTED) AS [target]
		USING (
			SELECT *
			FROM [V]
			WHERE [RowNum] = 1 -- Latest change
			) AS [source]
			ON [target].[FQN] = [source].[FQN]
				AND [target].[Type] = [source].[Type]
		WHEN NOT MATCHED BY TARGET
			THEN
				INSERT (
					[FQN]
					,[Name]
					,[Label]
					,[Type]
					,[Enabled]
					,[Properties]
					,[ExpireOn]
					,[ExpireInterval]
					,[Resolved]
					,[ContainersResolved]
					,[ContainersExpireOn]
					,[MembersResolved]
					,[MembersExpireOn]
					,[Dynamic]
					,[ProviderData]
					,[ServerID]
					,[ContainerServerID]
					,[MemberServerID]
					,[ProviderInstanceID]
					,[HashKey]
					,[LastModifiedUtc]
					)
				VALUES (
					[source].[FQN]
					,[source].[Name]
					,[source].[Label]
					,[source].[Type]
					,[source].[Enabled]
					,[source].[Properties]
					,@LastModifiedUtc
					,28800
					,1
					,1
					,@LastModifiedUtc
					,1
					,@LastModifiedUtc
					,0
					,NULL
					,0
					,0
					,0
					,[source].[ProviderInstanceID]
					,[source].[HashKey]
					,@LastModifiedUtc
					)
		WHEN MATCHED
			THEN
				UPDATE
				SET [target].[Enabled] = [source].[Enabled]
					,[target].[Resolved] = 1
					,[target].[Properties] = [source].[Properties]
					,[target].[ProviderInstanceID] = [source].[ProviderInstanceID]
					,[target].[HashKey] = [source].[HashKey]
					,[target].[LastModifiedUtc] = @LastModifiedUtc
					,[target].[ExpireInterval] = @ExpireInterval
					,[target].[ExpireOn] = @LastModifiedUtc
					,[target].[ContainersExpireOn] = @LastModifiedUtc
					,[target].[MembersExpireOn] = @LastModifiedUtc;

		/*
			Populate Key table for Property and Membership merging
		*/
		MERGE INTO [SyncEngine].[IdentityLinkKey] WITH (ROWLOCK) AS [target]
		USING (
			SELECT DISTINCT [S].[ProviderInstanceID]
				,[S].[HashKey]
				,[S].[FQN]
				,[S].[Type]
				,[S].[SyncState]
			FROM @Identities AS [S]
			INNER JOIN [SyncEngine].[ProviderInstance] AS [P] WITH (READCOMMITTED) 
				ON [P].[ID] = [S].[ProviderInstanceID]
				AND [P].[Enabled] = 1
			) AS [source]
			ON [target].[ProviderInstanceID] = [source].[ProviderInstanceID]
				AND [target].[HashKey] = [source].[HashKey]
		WHEN NOT MATCHED BY TARGET
			THEN
				INSERT (
					[ProviderInstanceID]
					,[HashKey]
					,[FQN]
					,[Type]
					,[Duplicate]
					,[SyncState]
					)
				VALUES (
					[source].[ProviderInstanceID]
					,[source].[HashKey]
					,[source].[FQN]
					,[source].[Type]
					,0
					,[source].[SyncState]
					)
		WHEN MATCHED
			THEN
				UPDATE
				SET [target].[FQN] = [source].[FQN]
					,[target].[Type] = [source].[Type]
					,[target].[SyncState] = [source].[SyncState];

		/*
			Re-calc duplicates introduced in batch
			=> FQN match, Key mismatch = Duplicate
		*/
		UPDATE [K]
		WITH (ROWLOCK)

		SET [K].[Duplicate] = CASE 
				WHEN [I].[ID] IS NULL
					THEN 0
				ELSE 1
				END
		FROM @Identities AS [S]
		INNER JOIN [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) ON [K].[FQN] = [S].[FQN]
			AND [K].[Type] = [S].[Type]
		LEFT JOIN [Identity].[Identity] AS [I] WITH (READCOMMITTED) ON [I].[FQN] = [K].[FQN]
			AND [I].[Type] = [K].[Type]
			AND (
				[I].[ProviderInstanceID] <> [K].[ProviderInstanceID]
				OR [I].[HashKey] <> [K].[HashKey]
				);

		/*
				Disable renamed identities
				=> FQN mismatch, Key match = Renamed
		*/
		UPDATE [I]
		WITH (ROWLOCK)

		SET [I].[Enabled] = 0
			,[I].[LastModifiedUtc] = @LastModifiedUtc
		FROM @Identities AS [S]
		INNER JOIN [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) ON [K].[FQN] = [S].[FQN]
			AND [K].[Type] = [S].[Type]
		INNER JOIN [Identity].[Identity] AS [I] WITH (READCOMMITTED) ON [I].[ProviderInstanceID] = [K].[ProviderInstanceID]
			AND [I].[HashKey] = [K].[HashKey]
			AND (
				[I].[FQN] <> [K].[FQN]
				OR [I].[Type] <> [K].[Type]
				);

		/*
				Transfer renamed identity members to new container.
				If not found, delete.
		*/
		SELECT DISTINCT [SourceID] = [R].[ID]
			,[TargetID] = [N].[ID]
		INTO #Renamed
		FROM @Identities AS [S]
		INNER JOIN [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) ON [K].[FQN] = [S].[FQN]
			AND [K].[Type] = [S].[Type]
		INNER JOIN [Identity].[Identity] AS [R] WITH (READCOMMITTED) ON [R].[ProviderInstanceID] = [K].[ProviderInstanceID]
			AND [R].[HashKey] = [K].[HashKey]
			AND (
				[R].[FQN] <> [K].[FQN]
				OR [R].[Type] <> [K].[Type]
				) -- Renamed
		LEFT JOIN [Identity].[Identity] AS [N] WITH (READCOMMITTED) ON [N].[FQN] = [K].[FQN]
			AND [N].[Type] = [K].[Type]
			AND [N].[Enabled] = 1;

		/*
				Transfer renamed identity links.
				Delete original links.
		*/
		WITH [T]
		AS (
			SELECT [ContainerID] = [R].[TargetID]
				,[IM].[MemberID]
				,[LastModified] = @LastModifiedUtc
				,[TransactionID] = @BulkID
			FROM #Renamed AS [R]
			INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) ON [R].[SourceID] = [IM].[ContainerID]
			WHERE [R].[TargetID] IS NOT NULL
				AND [R].[TargetID] <> [IM].[MemberID] -- No self-linking
		
			UNION
		
			SELECT [IM].[ContainerID]
				,[MemberID] = [R].[TargetID]
				,[LastModified] = @LastModifiedUtc
				,[TransactionID] = @BulkID
			FROM #Renamed AS [R]
			INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) ON [R].[SourceID] = [IM].[MemberID]
			WHERE [R].[TargetID] IS NOT NULL
				AND [R].[TargetID] <> [IM].[ContainerID] -- No self-linking
			)
		MERGE [Identity].[IdentityMember] WITH (ROWLOCK) AS [target]
		USING [T] AS [source]
			ON [target].[ContainerID] = [source].[ContainerID]
				AND [target].[MemberID] = [source].[MemberID]
		WHEN NOT MATCHED
			THEN
				INSERT (
					[ContainerID]
					,[MemberID]
					,[LastModified]
					,[TransactionID]
					)
				VALUES (
					[source].[ContainerID]
					,[source].[MemberID]
					,[source].[LastModified]
					,[source].[TransactionID]
					);

		DELETE [IM]
		WITH (ROWLOCK)
		FROM #Renamed AS [R]
		INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) ON [R].[SourceID] IN (
				[IM].[ContainerID]
				,[IM].[MemberID]
				);

		--Update IdentityMember for Roles
		MERGE [Identity].[IdentityMember] AS [target]
		USING (
			SELECT [IR].[ID] AS ContainerID
				,[IRM].[ID] AS MemberID
			FROM @Identities AS [I]
			INNER JOIN [Authorization].[RoleMember] AS [ARM] ON [I].[FQN] = [ARM].[FQN]
				AND [I].[Type] = [ARM].[Type]
			INNER JOIN [Authorization].[Role] AS [AR] ON [AR].[ID] = [ARM].[RoleID]
			INNER JOIN [Identity].[Identity] AS [IRM] ON [ARM].[FQN] = [IRM].[FQN]
				AND [ARM].[Type] = [IRM].[Type]
			INNER JOIN [Identity].[Identity] AS [IR] ON [AR].[Name] = [IR].[FQN]
				AND [IR].[Type] = 2
			) AS [source]
			ON (
					[target].[ContainerID] = [source].[ContainerID]
					AND [target].[MemberID] = [source].[MemberID]
					)
		WHEN NOT MATCHED BY TARGET
			THEN
				INSERT (
					[ContainerID]
					,[MemberID]
					)
				VALUES (
					[source].[ContainerID]
					,[source].[MemberID]
					);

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
		/// <summary>
		/// Creates MembershipBatch, a table type of link rows identified by source and target
		/// provider instance and hash key, with a link type and an enabled flag.
		/// </summary>
		private void CreateMembershipBatchType(MigrationBuilder migrationBuilder)
		{
			// The TYPE_ID check skips creation when the type already exists, so running this batch
			// again does not fail, whereas the IdentityBatch script has no such check.
			migrationBuilder.Sql(@"IF TYPE_ID (N'[SyncEngine].[MembershipBatch]') IS NULL
                            BEGIN
                            CREATE TYPE [SyncEngine].[MembershipBatch] AS TABLE(
	                            [SourceProviderInstanceID] [INT] NOT NULL,
	                            [SourceHashKey] [BIGINT] NOT NULL,
	                            [TargetProviderInstanceID] [INT] NOT NULL,
	                            [TargetHashKey] [BIGINT] NOT NULL,
	                            [LinkType] [TINYINT] NOT NULL,
	                            [Enabled] [BIT] NOT NULL)
                            END;");
		}
	}
}
