/*
 * Replaces the body of the SyncEngine.SaveIdentities stored procedure through an Entity Framework
 * Core migration, and declares the model the migration targets. Up passes a single ALTER PROCEDURE
 * batch to MigrationBuilder.Sql. That procedure takes a table-valued batch of identities, upserts
 * them into Identity.Identity and SyncEngine.IdentityLinkKey, flags duplicate and renamed
 * identities, moves membership links from renamed identities to their replacements and adds role
 * memberships. BuildTargetModel gives EF Core's picture of the SyncEngine schema once this
 * migration has been applied: entities, keys, indexes, cascading relationships and seed rows.
 * Nothing here executes the procedure; the new body only affects later calls.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties the migration to SyncEngineContext. The Migration attribute
    /// supplies the identifier that EF Core orders migrations by and records in its history table
    /// once Up succeeds, so an applied step is not run again.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20181128112934_AlterSaveIdentities")]
    public class AlterSaveIdentities:Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The third and fourth statements of the body work from the link keys just merged. A
            // key is marked Duplicate 1 when some Identity row shares its FQN and Type but has
            // another ProviderInstanceID or HashKey, and 0 otherwise; for example, key (P1, H1, x)
            // next to identity x held by (P1, H2) becomes a duplicate. An Identity row whose
            // provider and hash key match a key, but whose FQN or Type differ, counts as renamed
            // and is disabled with the call's UTC time. Both statements read rows the first MERGE
            // has just written, so moving them ahead of it changes their result.
            AlterSaveIdentitiesProcedure(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
        private void AlterSaveIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // The first statement keeps only rows whose ProviderInstanceID names an enabled
            // ProviderInstance, numbers them per FQN and Type by descending SyncState and merges
            // just row 1, so MERGE never meets two source rows for one target. For example, rows
            // for FQN x, Type 1 with SyncState 0x02 and 0x05 leave only the 0x05 row. New
            // identities get every Resolved flag set, each expiry column set to the call's UTC
            // time and zero server IDs. Matched identities take the incoming Enabled, Properties,
            // ProviderInstanceID and HashKey, and have their expiry times reset to that same
            // instant.
            String sql = @"ALTER PROCEDURE [SyncEngine].[SaveIdentities]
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
END;";

            // Running the batch stores the new body. The body also upserts
            // SyncEngine.IdentityLinkKey by (ProviderInstanceID, HashKey), starting new keys at
            // Duplicate 0, and adds role memberships. For each batch row that matches an
            // Authorization.RoleMember by FQN and Type, the Identity whose FQN is the role Name
            // and whose Type is 2 becomes the container of the member's Identity, inserted only
            // when that pair is absent. When auditing applies, @DTUPercentage is the largest of
            // one sys.dm_db_resource_stats row's CPU, data IO and log write percentages, so 40,
            // 65.5 and 12 give 65.50, and @DTUEndTime is that row's end_time.
            migrationBuilder.Sql(sql);
        }

        /// <summary>
        /// Declares EF Core's model of the SyncEngine schema as it stands after this migration. It
        /// only configures metadata and sends nothing to the database. Entities are named by
        /// string, so renaming a model class does not alter this description.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Tables without an explicit schema map to SyncEngine, so ToTable("Identity") below
            // means SyncEngine.Identity. 128 is the identifier length EF Core shortens generated
            // names to, and integer keys default to IDENTITY columns.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows are identified by an IDENTITY column stored as ID. The owning provider
            // instance and a 64-bit HashKey act as further handles, and the indexes below cover
            // them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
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

                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // LastModified is a concurrency token the database fills on every insert and
                    // update. EF Core puts the value it read into the WHERE clause of updates and
                    // deletes, and reports a concurrency conflict when no row matches, so code
                    // must not assign it.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // ProviderInstanceId is stored in the ProviderInstanceID column and is the
                    // foreign key through which Identity rows cascade from their provider
                    // instance.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    b.HasIndex("HashKey")
                        .HasName("IX_SyncEngine_Identity_HashKey");

                    b.HasIndex("LastModified")
                        .HasName("IX_SyncEngine_Identity_LastModified");

                    // This index leads with ProviderInstanceId and HashKey, so lookups by provider
                    // and hash, with or without Type, can seek on it instead of scanning.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // IdentityAudit rows record a task name, a row count, a timestamp and a DTU end time
            // and percentage, the same two values SaveIdentities returns through its output
            // parameters. The table name begins with an underscore.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DTUEndTime");

                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // IdentityLink has no surrogate key: a link is identified by provider instance plus
            // source and target hash keys, so a given pair of hash keys can exist once per
            // provider instance.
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

                    // Key order matters for lookups: the clustered key starts with
                    // ProviderInstanceId, so reading all links of one provider instance is a range
                    // seek.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.HasIndex("LastModified")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified");

                    b.ToTable("IdentityLink");
                });

            // IdentityLinkKey is keyed by (ProviderInstanceId, HashKey), the same pair
            // SaveIdentities matches on when it upserts this table, so each provider's hash key
            // carries one current FQN, Type and SyncState.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<bool>("Duplicate");

                    // FQN is required and capped at 448 characters. SaveIdentities joins on FQN
                    // plus Type when it recomputes duplicates and detects renamed identities.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    // SyncState is required binary data, copied from each batch row on every
                    // upsert. In the Identity merge it is also the value whose largest entry per
                    // FQN and Type decides which batch row wins.
                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // IdentityLinkResult pairs a source provider instance with a separate target provider
            // instance. Its key uses only the source side plus the two hash keys, so
            // TargetProviderInstanceId does not make rows distinct.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Unlike the other LastModified columns, this one is neither a concurrency
                    // token nor database-generated, so EF Core writes whatever value the entity
                    // holds.
                    b.Property<byte[]>("LastModified");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // Property values are keyed by provider instance, identity hash key and property Name,
            // so an identity holds one value per property name. Value is capped at 512 characters.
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

                    // PropertyTypeId points to ProviderObjectPropertyType and has its own index,
                    // which the relationship declared further down relies on for cascading
                    // deletes.
                    b.Property<int>("PropertyTypeId");

                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

            // Provider is stored in the ProviderTypeID column through TypeId, and its names need
            // only be unique within one provider type.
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

                    // The unique (TypeId, Name) index rejects a second provider with the same name
                    // under the same type, while two types may share a name.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // ProviderInstance is the parent that six entities below cascade from. ActiveServerId
            // and LastSyncDateOffset are nullable, and SyncState here is a string rather than the
            // binary SyncState of IdentityLinkKey.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // The (Id, ProviderId) index adds ProviderId next to the key, so queries that
                    // need both columns can be answered from the index alone.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Runtime settings are key/value pairs per provider instance, and ConfigValue is
            // required.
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

                    // The unique (ProviderInstanceId, ConfigKey) index allows each key once per
                    // instance, so changing a setting needs an update rather than a second insert.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject IDs are identity-generated, yet they are seeded with fixed values so
            // the property seeds can refer to them.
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

                    // Nine rows: a User and a Group for each provider type 1 to 4, plus a third
                    // object for type 3. HasData rows are matched by Id, so changing an Id here
                    // makes a later migration delete and reinsert that row.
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

            // ProviderObjectProperty lists the properties each provider object exposes. IsCore and
            // ComputedProperty are per-property flags, and each of the two foreign keys has its
            // own index.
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

                    // Every seeded property uses type 17, which the type seed below names
                    // System.String. Properties 28 and 43 are the only ones flagged
                    // ComputedProperty, and IsCore is set only on the Name, Description, Email and
                    // DisplayName rows.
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

            // Maps a source property to a target property. The composite key allows each pair
            // once, while one source may feed several targets, as property 28 does for 21 and 43.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Six seeded pairs, each linking a property of one provider object to a
                    // property of another. For example, 49 (ObjectSID on object 7) feeds 40 and 48
                    // (ObjectSID on objects 5 and 6), and 33 (Title on object 4) feeds DisplayName
                    // properties 25 and 47.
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
                    // Id is not value-generated, so the seeded IDs below are the stored values,
                    // and any new type needs an explicit Id.
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // Scalar types take IDs 0 to 18 and list types 32 to 50. Each list ID is its
                    // element's ID plus 32: System.String is 17 and IList<System.String> is 49,
                    // and System.Boolean 1 gives 33.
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

            // ProviderType names are unique through the Type index. ExecutingType holds an
            // assembly-qualified .NET type name, is capped at 255 characters and may be null.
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

                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Four provider types are seeded with IDs 1 to 4, and the ProviderObject seed
                    // above refers to them through ProviderTypeId.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            // RepositoryConfig rows are keyed by a Guid plus ConfigKey, so one Guid groups several
            // settings. SaveIdentities reads its EnableAudit setting by exactly such a pair.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    // Because ConfigKey is part of the key, the same key name may appear once
                    // under each Guid.
                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // RunHistory uses a 64-bit identity key. SyncEnd and the three counts are nullable, so
            // a row can exist before those values are known.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

            // Relationships are declared in a second pass over the same entities, after every
            // entity type exists. Each one ties a child's foreign key to its parent and cascades
            // deletes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Deleting a ProviderInstance removes its Identity rows. The same instance
                    // also cascades to links, link keys, properties, runtime settings and run
                    // history below.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityProperty has two parents, so deleting either its property type or its
            // provider instance removes the property rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("PropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Provider points to ProviderType and ProviderInstance points to Provider. Deleting a
            // provider type therefore cascades through its providers and instances down to each
            // instance's identity data.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Removing a Provider removes all its instances, and with them everything that
            // cascades from ProviderInstance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a provider type also removes its provider objects and, through the next
            // relationship, their properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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

            // Mappings hang off their target property through its Mappings collection, so deleting
            // that property cascades to its mapping rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history rows are deleted together with their provider instance.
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
