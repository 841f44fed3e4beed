/*
 * Applies an Entity Framework Core schema change to the SyncEngine database. Up reshapes indexes
 * on the identity, link and link-key tables and removes the Duplicate column. It then rebuilds two
 * table-valued parameter types and the SaveIdentities and SaveMembers procedures that take them;
 * Down puts back the earlier indexes and column. Each procedure is dropped before its type is
 * replaced, and each type is created before the procedure that declares a parameter of it, so the
 * private Create* helpers must run in the order Up calls them. BuildTargetModel records the entity
 * model, keys, indexes, relationships and seed rows that go with this migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext, and the Migration
    /// attribute supplies the ID that EF Core sorts migrations by and records in its history table
    /// once applied, so that string must stay as it is.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20181129054908_DTU_EnhancementsV3")]
    public class DTU_EnhancementsV3 : Migration
    {
        /// <summary>
        /// EF Core runs these operations in the order they are added. The order is load-bearing:
        /// drops come before creates that reuse a name, and each procedure is dropped before its
        /// type is touched.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Goes through the Common helper with migrationBuilder passed in, before any index
            // work. Schema and table are both named Identity here, while every other table Up
            // alters sits in the SyncEngine schema.
            Common.DropForeignKeyConstraintIfExist("Identity", "Identity", "FK_Identity_Identity_SyncEngine_ProviderInstance_ProviderInstanceID", migrationBuilder);
            // This index name is the same one CreateIndex adds back below, now over
            // ProviderInstanceID, HashKey, FQN and Type. It has to be gone first, because creating
            // an index under a name already used on the table fails.
            Common.DropIndexIfExist("[SyncEngine].[IdentityLinkKey]", "IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type", migrationBuilder);
            
            // Drop Indexes
            migrationBuilder.DropIndex("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_Type",
                "IdentityLinkKey",
                "SyncEngine");

            // The single-column LastModified index on IdentityLink gives way to one on
            // LastModified, Type and Enabled further down. Down brings the single-column form
            // back.
            migrationBuilder.DropIndex("IX_SyncEngine_IdentityLink_LastModified",
                "IdentityLink",
                "SyncEngine");

            // Identity loses its HashKey-only index here and Up creates nothing in its place; Down
            // recreates it.
            migrationBuilder.DropIndex("IX_SyncEngine_Identity_HashKey",
                "Identity",
                "SyncEngine");

            // Replaced below by the wider LastModified plus Type index on the same table.
            migrationBuilder.DropIndex("IX_SyncEngine_Identity_LastModified",
                "Identity",
                "SyncEngine");

            // Drop Column
            migrationBuilder.DropColumn("Duplicate",
                "IdentityLinkKey",
                "SyncEngine");
            
            // Create Indexes
            migrationBuilder.CreateIndex("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type",
                "IdentityLinkKey",
                new [] { "ProviderInstanceID", "HashKey", "FQN", "Type" },
                "SyncEngine");

            // The name and column list match the IdentityLink index declared in BuildTargetModel,
            // keeping the recorded model and the database in agreement.
            migrationBuilder.CreateIndex("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled",
                "IdentityLink",
                new [] { "LastModified", "Type", "Enabled" },
                "SyncEngine");

            // Matches the Identity index named in BuildTargetModel, with LastModified as the
            // leading column.
            migrationBuilder.CreateIndex("IX_SyncEngine_Identity_LastModified_Type",
                "Identity",
                new [] { "LastModified", "Type" },
                "SyncEngine");

            // Create IdentityBatch Type
            migrationBuilder.DropProcedure("SyncEngine", "SaveIdentities");
            // SaveIdentities has already been dropped on the line above, because SQL Server
            // refuses to drop a table type that a procedure parameter still uses. Swapping these
            // two steps makes the type drop fail.
            Common.DropTypeIfExist("[SyncEngine].[IdentityBatch]", migrationBuilder);
            // The type must exist before CreateSaveIdentitiesProcedure runs, since the procedure's
            // @Identities parameter is declared as IdentityBatch READONLY.
            CreateIdentityBatchType(migrationBuilder);            
            // Renames, traced. ProviderInstanceID 3 with HashKey 42 was stored as FQN a, and a
            // batch sends the same key with FQN b. The first MERGE inserts a b row, the
            // IdentityLinkKey row's FQN becomes b, and the old a row, still carrying 3/42, is
            // disabled. With a as ID 10 and the enabled b row as ID 20, link (10,5) is copied to
            // (20,5) and (7,10) to (7,20). The self-link (10,20) is skipped. Then all three rows
            // touching 10 are deleted, so the copy must run before the deletes.
            CreateSaveIdentitiesProcedure(migrationBuilder);

            // Create MembershipBatch Type
            migrationBuilder.DropProcedure("SyncEngine", "SaveMembers");
            // Same ordering as for identities: the MembershipBatch type is dropped only after
            // SaveMembers is gone.
            Common.DropTypeIfExist("[SyncEngine].[MembershipBatch]", migrationBuilder);
            // The type has to exist before the next line, whose CREATE PROCEDURE declares @Members
            // with it.
            CreateMembershipBatchType(migrationBuilder);
            // Both procedures fill @DTUEndTime and @DTUPercentage only when
            // ServerProperty('EngineEdition') equals 5 and the RepositoryConfig row with the fixed
            // ID and ConfigKey EnableAudit holds the string 'true'. A missing row makes that
            // subquery NULL and the test false, so the OUTPUT parameters are then left unassigned.
            // The percentage is the largest of the three averages in the row read from
            // sys.dm_db_resource_stats. For example, cpu 12.5, data IO 40.0 and log write 3.25
            // give 40.00.
            CreateSaveMembersProcedure(migrationBuilder);

        }

        /// <summary>
        /// Undoes the index and column changes of Up. The three new composite indexes are dropped
        /// first, then the Duplicate column and the older indexes come back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            
            // Dropped by name so that the narrower three-column index created below can take over
            // the ProviderInstanceID/HashKey lookups again.
            migrationBuilder.DropIndex(
                "IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type",
                "IdentityLinkKey",
                "SyncEngine");

            // Removes the three-column IdentityLink index that Up added, before the single-column
            // LastModified index returns.
            migrationBuilder.DropIndex(
                "IX_SyncEngine_IdentityLink_LastModified_Type_Enabled",
                "IdentityLink",
                "SyncEngine");

            // Removes the Identity index on LastModified and Type that Up created.
            migrationBuilder.DropIndex(
                "IX_SyncEngine_Identity_LastModified_Type",
                "Identity",
                "SyncEngine");

            // Duplicate returns as a non-nullable bit. defaultValue false supplies a value for
            // rows already in the table, which a NOT NULL column added to a populated table needs.
            migrationBuilder.AddColumn<bool>(
                "Duplicate",
                "IdentityLinkKey",
                schema: "SyncEngine",
                nullable: false,
                defaultValue: false);

            // Restores the key index without FQN that Up dropped.
            migrationBuilder.CreateIndex(
                "IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_Type",
                "IdentityLinkKey",
                new[] { "ProviderInstanceID", "HashKey", "Type" },
                "SyncEngine");

            // This CreateIndex overload takes a single column name instead of an array.
            migrationBuilder.CreateIndex(
                "IX_SyncEngine_IdentityLink_LastModified",
                "IdentityLink",
                "LastModified",
                "SyncEngine");

            // Brings back the HashKey-only index that Up removed without replacement.
            migrationBuilder.CreateIndex(
                "IX_SyncEngine_Identity_HashKey",
                "Identity",
                "HashKey",
                "SyncEngine");

            // Restores the single-column LastModified index on Identity.
            migrationBuilder.CreateIndex(
                "IX_SyncEngine_Identity_LastModified",
                "Identity",
                "LastModified",
                "SyncEngine");
        }

        private void CreateIdentityBatchType(MigrationBuilder migrationBuilder)
        {
            // ProductMajorVersion is cast to INT and compared with 11, and only servers above that
            // get inline INDEX clauses, which older engines do not accept inside a table type.
            // Each CREATE TYPE runs through sp_executesql so that syntax is never compiled on a
            // server taking the ELSE branch. FQN at 447 nvarchar characters is 894 bytes; with one
            // tinyint byte the FQN/Type key is 895 bytes, within the 900-byte index key limit. The
            // false argument leaves the statement in the migration's transaction.
            migrationBuilder.Sql($@"IF (CAST(ServerProperty('ProductMajorVersion') AS INT) > 11)
                                    BEGIN
	                                    EXEC sp_executesql N'CREATE TYPE [SyncEngine].[IdentityBatch] AS TABLE(
		                                    [FQN] [nvarchar](447) NOT NULL,
		                                    [Name] [nvarchar](425) NOT NULL,
		                                    [Label] [nvarchar](20) NOT NULL,
		                                    [Type] [tinyint] NOT NULL,
		                                    [Enabled] [bit] NOT NULL,
		                                    [Properties] [xml] NOT NULL,
		                                    [ProviderInstanceID] [int] NOT NULL,
		                                    [HashKey] [bigint] NOT NULL,
		                                    [SyncState] [binary](8) NULL,
		                                    INDEX IX_SyncEngine_IdentityBatch_ProviderInstanceID NONCLUSTERED([ProviderInstanceID]),
		                                    INDEX IX_SyncEngine_IdentityBatch_FQN_Type NONCLUSTERED([FQN], [Type]))'
                                    END
                                    ELSE
                                    BEGIN
	                                    EXEC sp_executesql N'CREATE TYPE [SyncEngine].[IdentityBatch] AS TABLE(
		                                    [FQN] [nvarchar](447) NOT NULL,
		                                    [Name] [nvarchar](425) NOT NULL,
		                                    [Label] [nvarchar](20) NOT NULL,
		                                    [Type] [tinyint] NOT NULL,
		                                    [Enabled] [bit] NOT NULL,
		                                    [Properties] [xml] NOT NULL,
		                                    [ProviderInstanceID] [int] NOT NULL,
		                                    [HashKey] [bigint] NOT NULL,
		                                    [SyncState] [binary](8) NULL)'
                                    END", false);
        }

        /// <summary>
        /// Creates SaveIdentities, which works through an IdentityBatch in one transaction. It
        /// merges identities into Identity.Identity and records each ProviderInstanceID/HashKey
        /// pair's current FQN, Type and SyncState in IdentityLinkKey. It disables identities whose
        /// key now points at another FQN or Type and moves their IdentityMember links to the
        /// renamed row. Last, it links batch identities listed in Authorization.RoleMember to the
        /// Type 2 identity named after their role. Only the two MERGEs drop rows whose provider
        /// instance is missing or disabled; later steps read the batch unfiltered.
        /// </summary>
        private void CreateSaveIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // In the first MERGE, ROW_NUMBER partitions the batch by FQN and Type and orders by
            // SyncState descending. Only RowNum 1 reaches MERGE, which errors when two source rows
            // match one target row. For 0x0000000000000002 and 0x0000000000000001 the first wins,
            // and a NULL SyncState sorts last. Matched rows keep their Name and Label. The
            // IdentityLinkKey MERGE only applies DISTINCT, so a batch sending one
            // ProviderInstanceID/HashKey with two different FQN, Type or SyncState values fails
            // there. The string is an interpolated verbatim literal, so any brace added must be
            // doubled.
            migrationBuilder.Sql($@"CREATE PROCEDURE [SyncEngine].[SaveIdentities]
(
	@Identities	[SyncEngine].[IdentityBatch] READONLY
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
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
			BEGIN TRANSACTION; -- Create local transaction if no transaction exists.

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

		-- Populate Key table for Property and Membership merging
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
					,[SyncState]
					)
				VALUES (
					[source].[ProviderInstanceID]
					,[source].[HashKey]
					,[source].[FQN]
					,[source].[Type]
					,[source].[SyncState]
					)
		WHEN MATCHED
			THEN
				UPDATE
				SET [target].[FQN] = [source].[FQN]
					,[target].[Type] = [source].[Type]
					,[target].[SyncState] = [source].[SyncState];

		-- Disable renamed identities => FQN mismatch, Key match = Renamed
		UPDATE [I]
		WITH (ROWLOCK)

		SET [I].[Enabled] = 0
			,[I].[LastModifiedUtc] = @LastModifiedUtc
		FROM 
			@Identities AS [S]
		INNER JOIN 
			[SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) 
				ON [K].[FQN] = [S].[FQN]
				AND [K].[Type] = [S].[Type]
		INNER JOIN 
			[Identity].[Identity] AS [I] WITH (READCOMMITTED) 
				ON [I].[ProviderInstanceID] = [K].[ProviderInstanceID]
				AND [I].[HashKey] = [K].[HashKey]
				AND 1 = CASE 
					WHEN [I].[FQN] = [K].[FQN]
						AND [I].[Type] = [K].[Type]
						THEN 0
					ELSE 1
					END

		-- Transfer renamed identity members to new container. If not found, delete.
		DECLARE @Renamed TABLE
		(
			[SourceID] INT NOT NULL PRIMARY KEY,
			[TargetID] INT NOT NULL,
			UNIQUE NONCLUSTERED([SourceID], [TargetID])
		);

		INSERT INTO @Renamed
		(
			[SourceID],
			[TargetID]
		)
		SELECT DISTINCT 
			[R].[ID]
			,[N].[ID]
		FROM 
			@Identities AS [S]
		INNER JOIN 
			[SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) 
			    ON [K].[FQN] = [S].[FQN]
			    AND [K].[Type] = [S].[Type]
		INNER JOIN 
			[Identity].[Identity] AS [R] WITH (READCOMMITTED) 
			    ON [R].[ProviderInstanceID] = [K].[ProviderInstanceID]
			    AND [R].[HashKey] = [K].[HashKey]
			    AND ([R].[FQN] <> [K].[FQN] OR [R].[Type] <> [K].[Type]) -- Renamed
		INNER JOIN 
            [Identity].[Identity] AS [N] WITH (READCOMMITTED) 
                ON [N].[FQN] = [K].[FQN]
			    AND [N].[Type] = [K].[Type]
			    AND [N].[Enabled] = 1;

		-- Transfer renamed identity links. Delete original links.
		WITH [T]
		AS (
			SELECT [ContainerID] = [R].[TargetID]
				,[IM].[MemberID]
				,[LastModified] = @LastModifiedUtc
				,[TransactionID] = @BulkID
			FROM @Renamed AS [R]
			INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
			ON [R].[SourceID] = [IM].[ContainerID]
			WHERE [R].[TargetID] IS NOT NULL
				AND [R].[TargetID] <> [IM].[MemberID] -- No self-linking
		
			UNION
		
			SELECT [IM].[ContainerID]
				,[MemberID] = [R].[TargetID]
				,[LastModified] = @LastModifiedUtc
				,[TransactionID] = @BulkID
			FROM @Renamed AS [R]
			INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
			ON [R].[SourceID] = [IM].[MemberID]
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
        FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
                ON [R].[SourceID] = [IM].[ContainerID];

        DELETE [IM]
        WITH (ROWLOCK)
        FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
                ON [R].[SourceID] = [IM].[MemberID];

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

	    IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
	    BEGIN
	        SELECT TOP(1) @DTUEndTime = end_time
		        ,@DTUPercentage = (SELECT MAX(V)
			        FROM (
				        VALUES (avg_cpu_percent)
					        ,(avg_data_io_percent)
					        ,(avg_log_write_percent)
				        ) AS VALUE(V))
	        FROM sys.dm_db_resource_stats;
        END

		IF @UseAmbientTran = 0
			COMMIT; -- Commit locally created transaction
	END TRY

	BEGIN CATCH
		-- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
		IF (
				XACT_STATE() <> 0
				AND @UseAmbientTran = 0
				)
			ROLLBACK;

		EXEC [Utility].[ErrorRethrow]; -- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
	END CATCH
END;", false);
        }

        private void CreateMembershipBatchType(MigrationBuilder migrationBuilder)
        {
            // The UNIQUE constraint spans both provider/hash pairs and LinkType, so a batch with
            // two rows for the same link and LinkType is rejected when the parameter is loaded,
            // even if their Enabled values differ. It also gives the type an index over those five
            // columns.
            migrationBuilder.Sql($@"CREATE TYPE [SyncEngine].[MembershipBatch] AS TABLE(
	                                [SourceProviderInstanceID] [int] NOT NULL,
	                                [SourceHashKey] [bigint] NOT NULL,
	                                [TargetProviderInstanceID] [int] NOT NULL,
	                                [TargetHashKey] [bigint] NOT NULL,
	                                [LinkType] [tinyint] NOT NULL,
	                                [Enabled] [bit] NOT NULL,
	                                UNIQUE NONCLUSTERED([SourceProviderInstanceID], [SourceHashKey], [TargetProviderInstanceID], [TargetHashKey], [LinkType]))", false);
        }

        /// <summary>
        /// Creates SaveMembers. Each end of a link is resolved in two hops: ProviderInstanceID plus
        /// HashKey find the IdentityLinkKey row, whose FQN and Type find an Identity ID. Entries
        /// whose key or identity is missing fall out of the inner joins without error. Only
        /// LinkType 1 links between two different identities are kept, and DISTINCT collapses
        /// entries resolving to the same ID pair. The MERGE inserts a missing pair when Enabled is
        /// 1 and deletes an existing one when Enabled is 0; the other two combinations change
        /// nothing.
        /// </summary>
        private void CreateSaveMembersProcedure(MigrationBuilder migrationBuilder)
        {
            // SET XACT_ABORT ON makes any runtime error doom the transaction. @@TRANCOUNT is
            // captured before anything else. When it was zero, the procedure opens, commits and,
            // in CATCH, rolls back its own transaction. Inside a caller's transaction it neither
            // commits nor rolls back, so an outer transaction doomed by an error here is left for
            // the caller to roll back. ROLLBACK is skipped when XACT_STATE() is 0, where it would
            // raise an error of its own.
            migrationBuilder.Sql($@"CREATE PROCEDURE [SyncEngine].[SaveMembers]
(
	@Members	[SyncEngine].[MembershipBatch] READONLY
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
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

	    IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
	    BEGIN
	        SELECT TOP(1) @DTUEndTime = end_time
		        ,@DTUPercentage = (SELECT MAX(V)
			        FROM (
				        VALUES (avg_cpu_percent)
					        ,(avg_data_io_percent)
					        ,(avg_log_write_percent)
				        ) AS VALUE(V))
	        FROM sys.dm_db_resource_stats;
        END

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
END;", false);
        }
        /// <summary>
        /// Records the model EF Core associates with this migration once Up has run. It only builds
        /// metadata and issues no SQL against the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Making SyncEngine the default schema places every ToTable below in that schema.
            // Identifiers are capped at 128 characters, and integer keys default to IDENTITY
            // columns.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows are keyed by a generated ID, and the table lands in the SyncEngine
            // schema through the default set above.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // SQL Server fills ID on insert, so EF Core sends no value for new rows and
                    // reads the generated one back.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Description")
                        .HasMaxLength(1024);

                    b.Property<string>("DisplayName")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasMaxLength(200);

                    // HashKey is a required bigint; the composite index below pairs it with
                    // ProviderInstanceID and Type.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);                    

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // LastModified is produced by the database on insert and update and serves as
                    // a concurrency token. EF Core puts the loaded value in the WHERE clause of
                    // updates and deletes, so if another writer changed the row, no row matches
                    // and EF Core raises a concurrency exception.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // ManagerHashKey is nullable, so an identity can have no manager key while
                    // HashKey itself is always present.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    // A byte property maps to tinyint, the same type the IdentityBatch Type column
                    // uses.
                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // The name and columns match the index Up creates on Identity.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // ProviderInstanceID leads this index, so a lookup by HashKey alone cannot
                    // seek on it.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // Maps to the _IdentityAudit table. Its DTUEndTime and DTUPercentage columns share
            // names with the OUTPUT parameters of both procedures.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DTUEndTime");

                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    // Task is limited to 256 characters; longer values fail on save.
                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // Link rows belong to one provider instance and are identified by source and target
            // hash keys.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // With this key an instance holds one row per source/target pair, whatever its
                    // Type, so two links between the same pair with different Type values cannot
                    // both exist.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // The name matches the IdentityLink index Up creates on LastModified, Type and
                    // Enabled.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // This is the key table SaveIdentities writes and SaveMembers reads to turn a provider
            // hash key into an FQN and Type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // FQN is required, with a 448-character limit in the model.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    // The primary key on ProviderInstanceID and HashKey allows one FQN and Type
                    // per pair. That is why the SaveIdentities MERGE matches on exactly these two
                    // columns.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // Matches the index name dropped and recreated in Up, with FQN and Type added
                    // after the key columns.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Results are keyed by source instance, source hash and target hash, and
            // TargetProviderInstanceId is not part of the key. Two results that differ only in
            // target instance therefore collide.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<byte[]>("LastModified");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // Property values are stored per identity key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    b.Property<short>("CoreProperty");

                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<int>("PropertyTypeId");

                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    // With Name in the key, each ProviderInstanceID/HashKey pair holds at most one
                    // value per property name.
                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    // The index on PropertyTypeId serves the relationship to
                    // ProviderObjectPropertyType declared further down.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

            // A Provider belongs to a ProviderType through the TypeId property, stored in the
            // ProviderTypeID column.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("Enabled");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("TypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // The unique index stops two providers of the same type from sharing a Name;
                    // the same Name under different types is allowed.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // Provider instances hang off a Provider and own the identity, link, key, property,
            // config and run-history rows through the relationships below.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ActiveServerId is nullable, so an instance can exist with no server
                    // assigned.
                    b.Property<int?>("ActiveServerId")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    b.Property<int>("SyncIntervalMinutes");

                    // SyncState has no length limit, so on SQL Server it maps to nvarchar(max).
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // A second index leads with ID and adds ProviderId, alongside the
                    // single-column ProviderId index above.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Holds free-form configuration values attached to one provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("ConfigKey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstanceRuntimeConfig");

                    // Each instance can hold only one value per ConfigKey; adding the same key
                    // twice violates this index.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // Provider objects are the object kinds a provider type exposes. Their properties and
            // mappings are seeded further down.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("ProviderTypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObject");

                    b.HasIndex("ProviderTypeId")
                        .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // The nine seed rows give each of provider types 1 to 4 a User and a Group
                    // object, and type 3 also an Fsp object. Keys are set explicitly, as HasData
                    // requires even for IDENTITY columns, and changing or removing these rows
                    // makes a later migration update or delete them.
                    b.HasData(
                        new { Id = 1, Name = "User", ProviderTypeId = 1 },
                        new { Id = 2, Name = "Group", ProviderTypeId = 1 },
                        new { Id = 3, Name = "User", ProviderTypeId = 2 },
                        new { Id = 4, Name = "Group", ProviderTypeId = 2 },
                        new { Id = 5, Name = "User", ProviderTypeId = 3 },
                        new { Id = 6, Name = "Group", ProviderTypeId = 3 },
                        new { Id = 7, Name = "Fsp", ProviderTypeId = 3 },
                        new { Id = 8, Name = "User", ProviderTypeId = 4 },
                        new { Id = 9, Name = "Group", ProviderTypeId = 4 }
                    );
                });

            // Describes one named property of a provider object, with its value type and flags.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("ComputedProperty");

                    b.Property<bool>("IsCore");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("ProviderObjectId")
                        .HasColumnName("ProviderObjectID");

                    b.Property<int>("ProviderObjectPropertyTypeId")
                        .HasColumnName("ProviderObjectPropertyTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectProperty");

                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // Every seeded property uses type 17, which the type seed names System.String.
                    // Objects 1, 2, 4, 5, 6, 8 and 9 each get the core properties Name,
                    // Description, Email and DisplayName. Object 3 has only the computed row 28,
                    // and object 7 only ObjectSID; rows 28 and 43 are the only computed
                    // properties.
                    b.HasData(
                        new { Id = 1, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 2, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 3, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 4, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 5, ComputedProperty = false, IsCore = false, Name = "Manager", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 6, ComputedProperty = false, IsCore = false, Name = "ID", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 7, ComputedProperty = false, IsCore = false, Name = "ObjectId", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 8, ComputedProperty = false, IsCore = false, Name = "ObjectSID", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 9, ComputedProperty = false, IsCore = false, Name = "GroupID", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 10, ComputedProperty = false, IsCore = false, Name = "FaxNumber", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 11, ComputedProperty = false, IsCore = false, Name = "GivenName", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 12, ComputedProperty = false, IsCore = false, Name = "Surname", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 13, ComputedProperty = false, IsCore = false, Name = "City", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 14, ComputedProperty = false, IsCore = false, Name = "Country", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 15, ComputedProperty = false, IsCore = false, Name = "Department", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 16, ComputedProperty = false, IsCore = false, Name = "JobTitle", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 17, ComputedProperty = false, IsCore = false, Name = "PostalCode", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 18, ComputedProperty = false, IsCore = false, Name = "State", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 19, ComputedProperty = false, IsCore = false, Name = "StreetAddress", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 20, ComputedProperty = false, IsCore = false, Name = "TelephoneNumber", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 21, ComputedProperty = false, IsCore = false, Name = "UserPrincipalName", ProviderObjectId = 1, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 22, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 2, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 23, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 2, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 24, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 2, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 25, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 2, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 26, ComputedProperty = false, IsCore = false, Name = "ID", ProviderObjectId = 2, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 27, ComputedProperty = false, IsCore = false, Name = "ObjectId", ProviderObjectId = 2, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 28, ComputedProperty = true, IsCore = false, Name = "K2Sync|SPLoginName", ProviderObjectId = 3, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 29, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 30, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 31, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 32, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 33, ComputedProperty = false, IsCore = false, Name = "Title", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 34, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 35, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 36, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 37, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 38, ComputedProperty = false, IsCore = false, Name = "Manager", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 39, ComputedProperty = false, IsCore = false, Name = "SipAccount", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 40, ComputedProperty = false, IsCore = false, Name = "ObjectSID", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 41, ComputedProperty = false, IsCore = false, Name = "CommonName", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 42, ComputedProperty = false, IsCore = false, Name = "UserPrincipalName", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 43, ComputedProperty = true, IsCore = false, Name = "K2Sync|ADLoginName", ProviderObjectId = 5, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 44, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 6, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 45, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 6, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 46, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 6, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 47, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 6, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 48, ComputedProperty = false, IsCore = false, Name = "ObjectSID", ProviderObjectId = 6, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 49, ComputedProperty = false, IsCore = false, Name = "ObjectSID", ProviderObjectId = 7, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 50, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 8, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 51, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 8, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 52, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 8, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 53, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 8, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 54, ComputedProperty = false, IsCore = false, Name = "Manager", ProviderObjectId = 8, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 55, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 56, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 57, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 },
                        new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 }
                    );
                });

            // Links one provider object property to another, keyed by the source and target
            // property IDs together.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    // The index on the target side serves the TargetProperty relationship declared
                    // below, since the key leads with the source ID.
                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Each row maps a source property ID to a target property ID from the seed
                    // above. Row 49, ObjectSID on object 7, maps to 40 and 48, the ObjectSID
                    // properties of objects 5 and 6. Row 33, Title on object 4, maps to 25 and 47,
                    // the DisplayName properties of objects 2 and 6. Row 28 maps to 21 and 43.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    // Unlike the other int keys here, Id carries no ValueGeneratedOnAdd or
                    // identity annotation, and the seed assigns every value itself.
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // List types are numbered 32 above their element type. 17 System.String pairs
                    // with 49, 18 System.Guid with 50, and 0 System.Object with 32, while IDs 19
                    // to 31 are unused.
                    b.HasData(
                        new { Id = 0, Name = "System.Object" },
                        new { Id = 1, Name = "System.Boolean" },
                        new { Id = 2, Name = "System.Char" },
                        new { Id = 3, Name = "System.SByte" },
                        new { Id = 4, Name = "System.Byte" },
                        new { Id = 5, Name = "System.Int16" },
                        new { Id = 6, Name = "System.UInt16" },
                        new { Id = 7, Name = "System.Int32" },
                        new { Id = 8, Name = "System.UInt32" },
                        new { Id = 9, Name = "System.Int64" },
                        new { Id = 10, Name = "System.UInt64" },
                        new { Id = 11, Name = "System.Single" },
                        new { Id = 12, Name = "System.Double" },
                        new { Id = 13, Name = "System.Decimal" },
                        new { Id = 14, Name = "System.DateTime" },
                        new { Id = 15, Name = "System.DateTimeOffset" },
                        new { Id = 16, Name = "System.TimeSpan" },
                        new { Id = 17, Name = "System.String" },
                        new { Id = 18, Name = "System.Guid" },
                        new { Id = 32, Name = "System.Collection.IList" },
                        new { Id = 33, Name = "System.Collections.Generic.IList<System.Boolean>" },
                        new { Id = 34, Name = "System.Collections.Generic.IList<System.Char>" },
                        new { Id = 35, Name = "System.Collections.Generic.IList<System.SByte>" },
                        new { Id = 36, Name = "System.Collections.Generic.IList<System.Byte>" },
                        new { Id = 37, Name = "System.Collections.Generic.IList<System.Int16>" },
                        new { Id = 38, Name = "System.Collections.Generic.IList<System.UInt16>" },
                        new { Id = 39, Name = "System.Collections.Generic.IList<System.Int32>" },
                        new { Id = 40, Name = "System.Collections.Generic.IList<System.UInt32>" },
                        new { Id = 41, Name = "System.Collections.Generic.IList<System.Int64>" },
                        new { Id = 42, Name = "System.Collections.Generic.IList<System.UInt64>" },
                        new { Id = 43, Name = "System.Collections.Generic.IList<System.Single>" },
                        new { Id = 44, Name = "System.Collections.Generic.IList<System.Double>" },
                        new { Id = 45, Name = "System.Collections.Generic.IList<System.Decimal>" },
                        new { Id = 46, Name = "System.Collections.Generic.IList<System.DateTime>" },
                        new { Id = 47, Name = "System.Collections.Generic.IList<System.DateTimeOffset>" },
                        new { Id = 48, Name = "System.Collections.Generic.IList<System.TimeSpan>" },
                        new { Id = 49, Name = "System.Collections.Generic.IList<System.String>" },
                        new { Id = 50, Name = "System.Collections.Generic.IList<System.Guid>" }
                    );
                });

            // ExecutingType holds an assembly-qualified type name, up to 255 characters, for each
            // provider type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("ExecutingType")
                        .HasMaxLength(255);

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    // Type must be unique across provider types, so the seeded Type strings below
                    // must stay distinct.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Four provider types are seeded with fixed IDs 1 to 4, the values
                    // ProviderObject.ProviderTypeId refers to in its seed.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            // Configuration is keyed by a Guid plus ConfigKey, so one Guid groups several keys.
            // Both procedures read ConfigKey EnableAudit under one fixed ID.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    // With the composite key, each ConfigKey appears at most once per Id.
                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // Run history uses a long key, so its IDENTITY column is bigint.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The three counts and SyncEnd are nullable, so a run can be recorded before
                    // any of them are known, while SyncStart is always required.
                    b.Property<int?>("IdentityCount");

                    b.Property<int?>("LinkCount");

                    b.Property<int?>("PropertyCount");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("RunStatus");

                    b.Property<DateTimeOffset?>("SyncEnd");

                    b.Property<DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // As modeled, deleting a ProviderInstance cascades to its Identity rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Identities is the collection navigation on ProviderInstance, and
                    // ProviderInstance is the reference back from each identity.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityLink rows are also deleted with their provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Link-key rows cascade from their provider instance too, so the hash-key lookups both
            // procedures rely on disappear with the instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    // Deleting a property type removes the IdentityProperty rows of that type.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("PropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // IdentityProperty has two parents, and deleting either its property type or
                    // its provider instance removes the row.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a ProviderType cascades to its Providers and, through the
            // Provider-to-ProviderInstance relationship, on down to every instance and its
            // dependent rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Provider instances are removed with their Provider.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Runtime config rows go with their provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Provider objects are removed with their provider type, and their properties follow
            // through the next relationship.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A property depends on both its provider object and its value type, so deleting
            // either one removes it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a target property removes its mapping rows. Only the target side has a
            // relationship here, so no cascade reaches mappings from the source property.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history rows are removed along with their provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
