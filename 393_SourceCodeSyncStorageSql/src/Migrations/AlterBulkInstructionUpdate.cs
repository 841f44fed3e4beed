/*
 * Defines an EF Core schema migration that widens ProviderInstance.Name to 255 characters and
 * rebuilds the Badger bulk-update procedure together with the two table types it takes as
 * parameters. Up runs its steps in a fixed order: alter the column, drop the procedure, drop both
 * types, create the types again, then create the procedure again, because the procedure's
 * parameters depend on the types. The procedure applies one batch of identities, links and
 * properties for a single provider instance inside one transaction, then records that instance's
 * sync state. Down restores only the 128-character column length. BuildTargetModel records the
 * entity model and seed data as they stand after this migration, and EF Core compares against it
 * when building the next migration.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext. The Migration attribute
    /// gives the ID that EF Core sorts by to decide the order in which migrations run, and that ID
    /// is written to the migrations history table once the migration has been applied.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20181023114220_AlterBulkInstructionUpdate")]
    public class AlterBulkInstructionUpdate : Migration
    {
        /// <summary>
        /// The order of the steps matters. The column change is independent of the rest, but the
        /// procedure must be gone before its types are dropped, and the types must exist before the
        /// procedure is created again.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Widens ProviderInstance.Name from 128 to 255 characters so it matches the
            // @ProviderInstanceName NVARCHAR(255) parameter of the procedure below and
            // HasMaxLength(255) in the target model. The column stays NOT NULL, and widening
            // cannot truncate existing names.
            migrationBuilder.AlterColumn<string>(
                name: "Name",
                schema: "SyncEngine",
                table: "ProviderInstance",
                maxLength: 255,
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 128);

            // The procedure is dropped first because its READONLY parameters are declared with
            // these table types, and SQL Server refuses to drop a type that a procedure still
            // references. Swapping this step with the type drops would make those drops fail.
            migrationBuilder.DropProcedure("Badger", "BulkInstructionUpdate");

            // SQL Server has no way to alter a table type in place, so IdentityInstructionBatch is
            // removed here and created again below with its new column list.
            Common.DropTypeIfExist("[Badger].[IdentityInstructionBatch]", migrationBuilder);

            // PropertyInstructionBatch is handled the same way. LinkInstructionBatch is neither
            // dropped nor created in this migration, so the procedure created below needs it to
            // already exist in the Badger schema.
            Common.DropTypeIfExist("[Badger].[PropertyInstructionBatch]", migrationBuilder);

            // Both types are created before the procedure. CREATE PROCEDURE resolves the types of
            // table-valued parameters when the procedure is created, unlike table names inside the
            // body, which SQL Server resolves when the procedure runs.
            this.CreateIdentityInstructionBatchType(migrationBuilder);
            this.CreatePropertyInstructionBatchType(migrationBuilder);
            // The identity merge keeps stored values wherever the batch sends no value. Status 0
            // keeps the stored Status on update and is stored as 1 on insert. Empty text keeps the
            // stored text. A NULL ManagerHashKey clears the manager and always counts as a change.
            // For 'spo' and Type 3, a Name without '|' gets one leading backslash in
            // IdentifierNamePart: 'abc' becomes '\abc', while '\abc' and 'a|b' stay as they are.
            // Existing identities whose ManagerHashKey equals a HashKey inserted in this call are
            // stamped with the run's timestamp.
            this.CreateBulkInstructionUpdateProcedure(migrationBuilder);
        }

        /// <summary>
        /// SQL Server rejects shrinking the column back to 128 characters if any stored Name is
        /// longer. The table types and the procedure created by Up stay as they are.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Attempt to reverse changes

            migrationBuilder.AlterColumn<string>(
                name: "Name",
                schema: "SyncEngine",
                table: "ProviderInstance",
                maxLength: 128,
                nullable: false,
                oldClrType: typeof(string),
                oldMaxLength: 255);
        }

        private void CreateIdentityInstructionBatchType(MigrationBuilder migrationBuilder)
        {
            // Key and ManagerHashKey are the only nullable columns apart from Manager. The
            // procedure reads a NULL ManagerHashKey as "clear the manager", while an empty string
            // in the NOT NULL text columns means "keep what is stored". Manager itself is not
            // copied into the Identity table.
            migrationBuilder.Sql(@"CREATE TYPE [Badger].[IdentityInstructionBatch] AS TABLE(
	[Key] [nvarchar](200) NULL,
	[HashKey] [bigint] NOT NULL,
	[Status] [tinyint] NOT NULL,
	[Type] [tinyint] NOT NULL,
	[Name] [nvarchar](200) NOT NULL,
	[DisplayName] [nvarchar](200) NOT NULL,
	[Description] [nvarchar](255) NOT NULL,
	[Email] [nvarchar](200) NOT NULL,
	[Manager] [nvarchar](200) NULL,
	[ManagerHashKey] [bigint] NULL
)");
        }

        private void CreatePropertyInstructionBatchType(MigrationBuilder migrationBuilder)
        {
            // Value is nvarchar(max) here, but the procedure keeps only its first 1024 characters,
            // which is the IdentityProperty.Value length in the model. SyncOperation picks the
            // action for each row: 0 merges, 1 deletes every stored property of that HashKey
            // before the merge, and 2 deletes the stored property with the same HashKey and Name.
            migrationBuilder.Sql(@"CREATE TYPE [Badger].[PropertyInstructionBatch] AS TABLE(
	[HashKey] [bigint] NOT NULL,
	[Name] [nvarchar](256) NOT NULL,
	[Value] [nvarchar](max) NULL,
	[PropertyType] [tinyint] NOT NULL,
	[CoreProperty] [tinyint] NOT NULL,
	[SyncOperation] [tinyint] NOT NULL
)");
        }

        private void CreateBulkInstructionUpdateProcedure(MigrationBuilder migrationBuilder)
        {
            // After the identities, existing links whose SourceHashKey appears in a Replace row
            // (1) get Type 1 and an Enabled value from that row. Merge rows (0) then insert or
            // update links keyed by source, target and instance. Enabled is 1 only for link Type 1
            // or 2, so Type 3 stores 0. Properties of a HashKey in a Replace row are deleted, then
            // the property merge handles rows 0 and 2. One SYSDATETIMEOFFSET value stamps every
            // row, and ends as the instance's LastSyncDateOffset next to @SyncState.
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
											WHERE [PI].[Name] = CASE WHEN @ProviderInstanceName = 'aad' THEN '' ELSE @ProviderInstanceName END
												AND [PI].[Enabled] = 1);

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
			AND (target.[Type] <> source.[Type]
				OR target.[Enabled] <> (CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END))
			THEN UPDATE
				SET target.[LastModifiedDateOffset] = @LastModifiedDateOffset
					,target.[Type] = source.[Type]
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
				AND target.[Name] = source.[Name]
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
					,LEFT(source.[Value], 1024)
					,source.[PropertyType]
					,source.[CoreProperty]
					,@LastModifiedDateOffset)
		WHEN MATCHED
			AND source.[SyncOperation] IN (0) -- Merge
			THEN UPDATE
				SET target.[Value] = LEFT(source.[Value], 1024)
					,target.[PropertyTypeID] = source.[PropertyType]
					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset
		WHEN MATCHED
			AND source.[SyncOperation] IN (2) -- Delete
			THEN DELETE;

        -- Force update managed by
        UPDATE 
			[T] WITH (ROWLOCK)
		SET
			[T].[LastModifiedDateOffset] = @LastModifiedDateOffset 
		FROM 
			@Changes AS [I]
		INNER JOIN
			 [SyncEngine].[Identity] AS [T] WITH (ROWLOCK)
			 ON	[T].[ManagerHashKey] = [I].[HashKey]
		WHERE
			[Action] = 'INSERT'; -- See http://www.sqlservercentral.com/articles/T-SQL/156901/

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
END;");
        }

        /// <summary>
        /// Describes the entity model as it stands once this migration has been applied. EF Core
        /// diffs the next model against it when scaffolding a later migration, so it has to agree
        /// with the schema Up leaves behind, such as the 255-character ProviderInstance.Name.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Entities default to the SyncEngine schema. The Badger schema that holds the
            // procedure and table types lies outside the model, so EF Core never creates or drops
            // those objects by itself. Keys marked below default to SQL Server identity columns,
            // and identifier names are limited to 128 characters.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows carry a surrogate ID key. The bulk procedure never uses that ID, and
            // finds rows by HashKey and ProviderInstanceID instead.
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

                    // HashKey is the 64-bit value the procedure matches identities on within an
                    // instance. It is also the value that other identities' ManagerHashKey is
                    // compared with when manager rows are stamped after inserts.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // A byte[] concurrency token generated on add and update is how EF Core maps a
                    // SQL Server rowversion. The database changes the value on every write, and EF
                    // Core puts the old value into its UPDATE and DELETE conditions. A row changed
                    // elsewhere in the meantime, including by the bulk procedure, therefore makes
                    // SaveChanges report a concurrency conflict.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Nullable because an identity may have no manager. It holds another
                    // identity's HashKey rather than its ID, and no relationship is configured for
                    // it, so the database does not check that the referenced identity exists.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // The property is named ProviderInstanceId while the column is
                    // ProviderInstanceID, the spelling the procedure's SQL uses. The other ID
                    // columns in this model are mapped the same way.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    // The constraint name PK_Identity is fixed here so that later migrations can
                    // refer to the existing key by name.
                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    b.HasIndex("ProviderInstanceId");

                    b.ToTable("Identity");
                });

            // A link is keyed by instance, source hash and target hash, the same three values the
            // link MERGE matches on. Each source–target pair can therefore appear at most once per
            // instance, and the merge updates such a pair instead of inserting it again.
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

                    // The key column order is instance first, so rows of one provider instance are
                    // grouped together in the clustered key.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.ToTable("IdentityLink");
                });

            // Stores one row per instance and HashKey. Its SyncState is binary and required,
            // unlike the optional string SyncState on ProviderInstance that the bulk procedure
            // writes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<bool>("Duplicate");

                    // FQN is required and capped at 448 characters.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    // The key is composite, so a HashKey can recur across instances but only once
                    // within one instance.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.ToTable("IdentityLinkKey");
                });

            // Maps to the plural table name IdentityLinkResults. Its key spans source instance,
            // source hash and target hash, and no relationship to ProviderInstance is configured
            // for either instance column.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // The status rows use a Guid key generated on add. For Guid keys EF Core creates the
            // value in the client rather than through an identity column, which is why no
            // SqlServer value-generation annotation appears here.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkSyncStatus", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID");

                    // BatchSize, Interval and the two command timeouts are plain integers with no
                    // range enforced by the model, so zero or negative values would be stored as
                    // given.
                    b.Property<int>("BatchSize");

                    b.Property<int>("Interval");

                    b.Property<int>("ServerId")
                        .HasColumnName("ServerID");

                    b.Property<int>("SourceCommandTimeout");

                    b.Property<byte[]>("SyncState");

                    b.Property<int>("TargetCommandTimeout");

                    b.HasKey("Id")
                        .HasName("PK_IdentityLinkSyncStatus");

                    b.ToTable("IdentityLinkSyncStatus");
                });

            // The IdentityProperty key is instance, HashKey and Name, the same triple the property
            // MERGE matches on, so each identity holds at most one value per property name.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Name is limited to 256 characters, matching the Name column of
                    // PropertyInstructionBatch, so names passed through the procedure always fit.
                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    b.Property<short>("CoreProperty");

                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // PropertyTypeId must name an existing ProviderObjectPropertyType. The
                    // procedure copies the batch's PropertyType straight into it, so a value
                    // outside the seeded IDs (0–18 or 32–50) makes the insert fail on the foreign
                    // key.
                    b.Property<int>("PropertyTypeId");

                    // The 1024-character limit is why the procedure writes LEFT(Value, 1024). A
                    // 3000-character value keeps its first 1024 characters.
                    b.Property<string>("Value")
                        .HasMaxLength(1024);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

            // Providers are looked up by the procedure through Name and Enabled only. The unique
            // index below lets a name occur once per provider type, but the same name under two
            // types remains possible.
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

                    // The unique index on (ProviderTypeID, Name) makes inserting a second provider
                    // with the same type and name fail.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_ProviderTypeID_Name");

                    b.ToTable("Provider");
                });

            // ProviderInstance is the row the procedure resolves for each batch, and it is the
            // parent that most data tables hang off.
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

                    // Required and 255 characters long after this migration, which matches the
                    // AlterColumn in Up.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    b.Property<int>("SyncIntervalMinutes");

                    // SyncState is unbounded text. At the end of each successful batch the
                    // procedure overwrites it with @SyncState, which may be NULL when the caller
                    // omits the parameter.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId");

                    b.ToTable("ProviderInstance");
                });

            // Holds free-form configuration values per provider instance.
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
                        .HasName("PK_providerInstanceRuntimeConfig");

                    // The unique index on (ProviderInstanceID, ConfigKey) allows at most one value
                    // per key for each instance, so a second row with the same key is rejected
                    // rather than added.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject lists the object kinds each provider type exposes.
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

                    b.HasIndex("ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // Nine seed rows are given with explicit IDs: User and Group for provider
                    // types 1, 2 and 4, and for type 3 also a third kind, Fsp. EF Core turns
                    // HasData into inserts, and any later change to these values shows up as
                    // updates in the next migration.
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

            // ProviderObjectProperty holds the property names defined for each object kind.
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

                    b.HasIndex("ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // There are 58 seeded properties, and all use type 17, which is System.String
                    // in the seeded type table. Name, Description, Email and DisplayName are core
                    // wherever they appear, and every other name is not. ComputedProperty is true
                    // only for 28 and 43, the two K2Sync login-name rows. Object 3 has a single
                    // property, K2Sync|SPLoginName, which is the name the procedure stores
                    // 'Badger|LoginName' under.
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

            // Each row pairs a source property with a target property by ID. A source can map to
            // several targets, and the key prevents the same pair from being listed twice.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    b.HasIndex("TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Worked through the seed IDs: 28 (K2Sync|SPLoginName on object 3) maps to 21
                    // (UserPrincipalName on object 1) and to 43 (K2Sync|ADLoginName on object 5).
                    // 33 (Title on object 4) maps to the DisplayName properties 25 and 47. 49
                    // (ObjectSID on object 7) maps to ObjectSID 40 and 48.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            // IDs are not generated here, so every row must supply its own, as the seed data does.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // Scalar types use IDs 0 to 18 and list types use 32 to 50, where the list ID
                    // is 32 plus the element's scalar ID. For example, Boolean 1 becomes 33,
                    // String 17 becomes 49 and Guid 18 becomes 50, while 32 is the non-generic
                    // list paired with Object 0. IDs 19 to 31 are unused.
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

            // Type must be unique and may be up to 50 characters long. ExecutingType holds an
            // assembly-qualified .NET type name of up to 255 characters, and may be null.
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

                    // Four provider types are seeded, with IDs 1 to 4. These are the
                    // ProviderTypeId values used by the ProviderObject seed rows above, so the
                    // seeds depend on these IDs staying as they are.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            // RunHistory records one row per run for an instance. SyncEnd and the three counts are
            // nullable, while SyncStart is always required.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The identity, link and property counts are optional, so a row can exist
                    // before any counts are known.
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

                    b.HasIndex("ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Relationships are configured in a second pass after all entities are declared. Every
            // relationship below cascades on delete, so deleting a ProviderInstance also removes
            // its identities, links, link keys, properties, runtime configs and run history.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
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

            // IdentityProperty has two parents. Deleting a ProviderObjectPropertyType also deletes
            // every stored identity property that uses that type.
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

            // The cascades chain together: deleting a ProviderType removes its providers, then
            // their instances, then everything that depends on those instances.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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

            // Only the target side of a mapping is configured as a relationship. Deleting a
            // property removes the mappings that point to it as a target, while
            // SourceProviderObjectPropertyId is not checked by any foreign key in this model.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history belongs to one instance, and it is removed together with that instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
