/*
 * Replaces the body of the SyncEngine.GetMembership stored procedure and records the EF Core model
 * that goes with it. Up and Down each run one static builder method. Up runs
 * AlterGetMembershipProcedure defined here, and Down runs the one on ETL_PerfEnhancementsV1, so
 * rolling back puts that migration's procedure body back. The new body reads IdentityLink and
 * Identity inside a rowversion window from @Start to @End. It swaps the target end of each link
 * through a filtered copy of the MLMForETL view held in temp tables, returns the pairs ordered by
 * link LastModified, and then fills two output parameters from GetDTUStatus. BuildTargetModel
 * configures a ModelBuilder with the entities, keys, indexes, seed rows and cascade-delete
 * relationships of the model at this point.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// EF Core finds migrations through these attributes. DbContext binds this migration to
    /// SyncEngineContext. The Migration id sorts it among that context's migrations and is the
    /// value written to the migrations history table once Up has run. Changing the id makes a
    /// database that already applied this migration treat it as new and run Up again, which here
    /// would re-alter the procedure.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190712115559_AlterGetMembershipMLMInclude")]
    public class AlterGetMembershipMLMInclude : Migration
    {        
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The final SELECT keeps only links with Type 1 and tests the window in rowversion
            // order. With @Start at 100 and @End at 200, a link at 150 is returned. A link at 80
            // is returned only if its source identity or its mapped target identity lies in (100,
            // 200], or its own unmapped target identity has Type 6. A link at 250 is never
            // returned, because both branches need it at or before @End. Rows are sorted ascending
            // by the link's LastModified, the only LastModified column in the select list.
            AlterGetMembershipProcedure(migrationBuilder);
        }

        /// <summary>
        /// Down does not drop GetMembership; it alters it again with the body and parameters built
        /// by ETL_PerfEnhancementsV1.AlterGetMembershipProcedure. Rolling back past this migration
        /// therefore depends on that method staying internal, static and callable with just a
        /// MigrationBuilder. The builder below has the same shape, so another migration can call it
        /// the same way.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The SQL is reached through the other migration's class rather than repeated here, so
            // any edit to that method also changes what this Down applies.
            ETL_PerfEnhancementsV1.AlterGetMembershipProcedure(migrationBuilder);
        }

        internal static void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
        {
            // Worked mapping: link L of Type 1 in instance 5 runs from identity S to identity T,
            // and stage two stores T's row as (5, T) -> (5, T). Suppose #MlMFiltered has a row
            // whose source is instance 5 with T's hash and type, and whose target is identity U in
            // instance 7. Stage three then rewrites the row to (5, T) -> (7, U), and the final
            // SELECT returns S as source and U's instance and hash as target. With no matching
            // row, T is returned unchanged. If U has no Identity row with that instance, hash and
            // type, the inner join drops L.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetMembership",
                selectStatement: @"	--BEGIN - Filter view MLMForETL to only have type 1 and 3
	CREATE TABLE #MlMFiltered (
		 [SourceProviderInstanceID]  INT
		,[SourceIdentityHashKey] BIGINT
		,[SourceIdentityType]  TINYINT
		,[TargetProviderInstanceID]  INT
		,[TargetIdentityHashKey] BIGINT
		,[TargetIdentityType] TINYINT
	)

	INSERT INTO #MlMFiltered (
		[SourceProviderInstanceID]
		,[SourceIdentityHashKey]
		,[SourceIdentityType]
		,[TargetProviderInstanceID]
		,[TargetIdentityHashKey]
		,[TargetIdentityType]
		)	
	SELECT
		[SourceProviderInstanceID]
		,[SourceIdentityHashKey]
		,[SourceIdentityType]
		,[TargetProviderInstanceID]
		,[TargetIdentityHashKey]
		,[TargetIdentityType]
	FROM
		[SyncEngine].[MLMForETL]
	WHERE [MLMForETL].[TargetIdentityType] IN (1,3)
	--END - Filter view MLMForETL to only have type 1 and 3

	--BEGIN - Create smaller data set with unique rows to use to apply MLM
	CREATE TABLE #IdentityLinkMLM (
		[SourceProviderInstanceID] INT
		,[SourceHashKey] BIGINT
		,[SourceType] TINYINT
		,[TargetProviderInstanceID] INT
		,[TargetHashKey] BIGINT
		,[TargetType] TINYINT
		)

	INSERT INTO #IdentityLinkMLM (
		[SourceProviderInstanceID]
		,[SourceHashKey]
		,[SourceType]
		,[TargetProviderInstanceID]
		,[TargetHashKey]
		,[TargetType]
		)
	SELECT DISTINCT 
		[ITarget].[ProviderInstanceID],
		[ITarget].[HashKey],
		[ITarget].[Type],
		[ITarget].[ProviderInstanceID],
		[ITarget].[HashKey],
		[ITarget].[Type]
	FROM 
		[SyncEngine].[IdentityLink] [IL] WITH (READCOMMITTED)
	INNER JOIN 
		[SyncEngine].[Identity] [ISource] WITH (READCOMMITTED) ON [IL].[SourceHashKey] = [ISource].[HashKey] AND [IL].[ProviderInstanceID] = [ISource].[ProviderInstanceID]
	INNER JOIN 
		[SyncEngine].[Identity] [ITarget] WITH (READCOMMITTED) ON [IL].[TargetHashKey] = [ITarget].[HashKey] AND [IL].[ProviderInstanceID] = [ITarget].[ProviderInstanceID]
	WHERE 
		[IL].[Type] = 1 AND [IL].[LastModified] <= @End
	--END - Create smaller data set with unique rows to use to apply MLM

	--BEGIN - Apply MLM to smaller data set
	UPDATE #IdentityLinkMLM
	SET [TargetProviderInstanceID] = [MLMForETL].[TargetProviderInstanceID]
		,[TargetHashKey] = [MLMForETL].[TargetIdentityHashKey] 
		,[TargetType] = [MLMForETL].[TargetIdentityType]
	FROM 
		#MlMFiltered [MLMForETL] INNER JOIN 
		#IdentityLinkMLM [IL]
			 ON [MLMForETL].[SourceIdentityHashKey] = [IL].[SourceHashKey]
			 AND [MLMForETL].[SourceProviderInstanceID] = [IL].[SourceProviderInstanceID]
			 AND [MLMForETL].[SourceIdentityType] = [IL].[SourceType] 
	--END - Apply MLM to smaller data set

	--BEGIN - Return final result With MLM applied
	SELECT 
		[ISource].[ProviderInstanceID] AS [SourceProviderInstanceID],
		[ISource].[HashKey] AS [SourceHashKey],
		[ITarget].[ProviderInstanceID] AS [TargetProviderInstanceID],
		[ITarget].[HashKey] AS [TargetHashKey],
		[IL].[Type],
		[IL].[Enabled],
		[IL].[LastModified]
	FROM
		[SyncEngine].[IdentityLink] [IL] WITH (READCOMMITTED)
	INNER JOIN 
		[SyncEngine].[Identity] [ISource] WITH (READCOMMITTED) ON [IL].[SourceHashKey] = [ISource].[HashKey] AND [IL].[ProviderInstanceID] = [ISource].[ProviderInstanceID]
	INNER JOIN 
		[SyncEngine].[Identity] [ITargetLink] WITH (READCOMMITTED) ON [IL].[TargetHashKey] = [ITargetLink].[HashKey] AND [IL].[ProviderInstanceID] = [ITargetLink].[ProviderInstanceID]
	INNER JOIN
		#IdentityLinkMLM [ILMLM] ON [ITargetLink].[ProviderInstanceID] = [ILMLM].[SourceProviderInstanceID] 
								AND [ITargetLink].[HashKey] = [ILMLM].[SourceHashKey] 
								AND [ITargetLink].[Type] = [ILMLM].[SourceType] 
	INNER JOIN
		[SyncEngine].[Identity] [ITarget] WITH (READCOMMITTED) ON [ITarget].[ProviderInstanceID] = [ILMLM].[TargetProviderInstanceID] 
															  AND [ITarget].[HashKey] = [ILMLM].[TargetHashKey] 
															  AND [ITarget].[Type] = [ILMLM].[TargetType]
	WHERE 
        [IL].[Type] = 1 AND (
        ([IL].[LastModified] > @Start AND [IL].[LastModified] <= @End) OR --Timbox IdentityLink
        ([IL].[LastModified] <= @Start AND (
			([ISource].[LastModified] > @Start AND [ISource].[LastModified] <= @End) OR ([ITarget].[LastModified] > @Start AND [ITarget].[LastModified] <= @End) -- Include Timeboxed Member Identities 
			OR ([ITargetLink].[Type] = 6) --Include FSP
		)))
	ORDER BY
		[LastModified]
	--END - Return final result With MLM applied

	EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT, " + "\u00A0@DTUPercentage = @DTUPercentage OUTPUT;",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                }
            );
        }
        
        /// <summary>
        /// Nothing here runs SQL; the method only configures a ModelBuilder into the model EF Core
        /// attaches to this migration. Entities are named by strings rather than CLR types, so this
        /// code does not depend on the current shape of the model classes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // No ToTable call below names a schema, so the default schema puts every table in
            // SyncEngine; "Identity" and "IdentityLink" are the same SyncEngine tables the
            // procedure reads. MaxIdentifierLength 128 is SQL Server's identifier limit. The
            // IdentityColumn strategy makes integer keys marked ValueGeneratedOnAdd into IDENTITY
            // columns.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.11-servicing-32099")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows have a surrogate ID, but the procedure finds them by
            // ProviderInstanceID, HashKey and Type, the columns of the second index below. That
            // index is not unique, so two rows sharing all three values would each match the
            // procedure's joins and repeat a link in its result.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // The CLR property Id maps to column ID, and ProviderInstanceId below maps to
                    // ProviderInstanceID. Raw SQL such as the procedure must use the column names,
                    // while LINQ queries use the property names.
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

                    // LastModified is a concurrency token generated on add and update. EF Core
                    // puts its loaded value in the WHERE clause of each UPDATE or DELETE and reads
                    // back the new value after saving. If another writer changed the row first, no
                    // row matches and SaveChanges throws DbUpdateConcurrencyException. The
                    // procedure compares this same column with its ROWVERSION parameters.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Nullable, so an identity may carry no manager hash, while HashKey itself is
                    // required.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // This index leads with LastModified and then Type, fitting reads that select
                    // identities by rowversion range. The next index serves lookups by instance
                    // and hash.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // IdentityAudit maps to the _IdentityAudit table and has columns named DTUEndTime and
            // DTUPercentage, the same names as the procedure's two output parameters, plus a task
            // name, a row count and a timestamp. It has no index besides its primary key and no
            // relationship to other entities.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DTUEndTime");

                    // No precision is configured, so EF Core's SQL Server provider uses its
                    // default decimal(18,2). That is wider than the procedure's DECIMAL(5, 2)
                    // output, so any value of that output fits.
                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // The key is instance plus source and target hash, so an instance holds at most one
            // link between two hashes whatever its Type; a second link of another Type for the
            // same pair collides on insert. Both ends share the link's single ProviderInstanceId,
            // which is why the procedure joins both Identity rows on IL.ProviderInstanceID.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // @Start and @End bound this column. The index below leads with it, followed
                    // by Type and Enabled, so window scans over links that also filter on Type can
                    // use it.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // IdentityLinkKey holds one row per instance and hash, with a required FQN of at most
            // 448 characters, a required SyncState byte array and a Type. Its second index repeats
            // the key columns and adds FQN and Type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // IdentityLinkResult has, by name, the same seven columns as the final SELECT of
            // GetMembership: source and target instance and hash, Type, Enabled and LastModified.
            // Renaming a column on either side breaks that match. It has no relationship to the
            // stored tables.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Unlike the stored tables, LastModified here is a plain byte array with no
                    // concurrency or generation setting.
                    b.Property<byte[]>("LastModified");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    // The key is source instance, source hash and target hash, the same shape as
                    // IdentityLink's key, with the source instance in place of the link's
                    // instance.
                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // IdentityManagerResult is keyed by instance and hash. Its ManagerName has no length
            // limit, which the provider maps to nvarchar(max). Like IdentityLinkResult, it has no
            // relationships.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // Name is part of the key with instance and hash, so each identity can hold one value
            // per property name; writing the same name twice for one identity collides.
            // PropertyTypeId ties the value to a ProviderObjectPropertyType row through a
            // relationship declared near the end of the method.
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

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // This index orders by instance, Name and then Value, fitting searches for
                    // identities whose named property has a given value. Value is capped at 512
                    // characters.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // Provider names are required, at most 50 characters, and unique within a provider
            // type through UX_SyncEngine_Provider_TypeId_Name. TypeId maps to column
            // ProviderTypeID and references ProviderType.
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

                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // ProviderInstance is the parent of most data: identities, links, link keys,
            // properties, runtime configs and run history all hold its ID and are deleted with it.
            // ActiveServerID and LastSyncDateOffset are nullable. SyncState here is a string with
            // no length limit, unlike IdentityLinkKey's byte array.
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

                    // The second index holds ID and ProviderID together, so a query filtering on
                    // both can be answered from the index alone.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Runtime configuration is a key-value list per instance. The unique index on instance
            // and ConfigKey allows one value per key, so a second insert of the same key for an
            // instance fails instead of adding a duplicate.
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

                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject keeps ID as an identity column yet is seeded with explicit ids. EF
            // Core's SQL Server provider inserts such seed rows with IDENTITY_INSERT on, and later
            // generated ids continue after the highest seeded one.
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

                    // Nine seed rows. Provider types 1, 2 and 4 each get a User and a Group
                    // object, and type 3 gets User, Group and Fsp as ids 5, 6 and 7. The
                    // ProviderObjectProperty seeds below refer to these ids, so changing one here
                    // means changing its properties too.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            Name = "User",
                            ProviderTypeId = 1
                        },
                        new
                        {
                            Id = 2,
                            Name = "Group",
                            ProviderTypeId = 1
                        },
                        new
                        {
                            Id = 3,
                            Name = "User",
                            ProviderTypeId = 2
                        },
                        new
                        {
                            Id = 4,
                            Name = "Group",
                            ProviderTypeId = 2
                        },
                        new
                        {
                            Id = 5,
                            Name = "User",
                            ProviderTypeId = 3
                        },
                        new
                        {
                            Id = 6,
                            Name = "Group",
                            ProviderTypeId = 3
                        },
                        new
                        {
                            Id = 7,
                            Name = "Fsp",
                            ProviderTypeId = 3
                        },
                        new
                        {
                            Id = 8,
                            Name = "User",
                            ProviderTypeId = 4
                        },
                        new
                        {
                            Id = 9,
                            Name = "Group",
                            ProviderTypeId = 4
                        });
                });

            // Each ProviderObjectProperty belongs to one ProviderObject and one property type, and
            // each of those foreign keys has its own index. ComputedProperty and IsCore are plain
            // required flags.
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

                    // Sixty seed rows, grouped by object: object 1 has ids 1 to 21, object 2 has
                    // 22 to 27, object 3 has only 28, object 4 has 29 to 33 plus 59 and 60, object
                    // 5 has 34 to 43, object 6 has 44 to 48, object 7 has only 49, object 8 has 50
                    // to 54 and object 9 has 55 to 58. Listing 59 and 60 out of order changes
                    // nothing, because EF Core matches seed rows by Id. Every row uses type 17,
                    // seeded below as System.String, and only 28, 43 and 60 are computed.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 2,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 3,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 4,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 5,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Manager",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 6,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ID",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 7,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectId",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 8,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectSID",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 9,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "GroupID",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 10,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "FaxNumber",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 11,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "GivenName",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 12,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Surname",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 13,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "City",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 14,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Country",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 15,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Department",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 16,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "JobTitle",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 17,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "PostalCode",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 18,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "State",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 19,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "StreetAddress",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 20,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "TelephoneNumber",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 21,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "UserPrincipalName",
                            ProviderObjectId = 1,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 22,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 2,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 23,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 2,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 24,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 2,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 25,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 2,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 26,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ID",
                            ProviderObjectId = 2,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 27,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectId",
                            ProviderObjectId = 2,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 28,
                            ComputedProperty = true,
                            IsCore = false,
                            Name = "K2Sync|SPLoginName",
                            ProviderObjectId = 3,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 29,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 30,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 31,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 32,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 33,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Title",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 59,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectSID",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 60,
                            ComputedProperty = true,
                            IsCore = false,
                            Name = "K2Sync|SPLoginName",
                            ProviderObjectId = 4,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 34,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 35,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 36,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 37,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 38,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Manager",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 39,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "SipAccount",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 40,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectSID",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 41,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "CommonName",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 42,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "UserPrincipalName",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 43,
                            ComputedProperty = true,
                            IsCore = false,
                            Name = "K2Sync|ADLoginName",
                            ProviderObjectId = 5,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 44,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 6,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 45,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 6,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 46,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 6,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 47,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 6,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 48,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectSID",
                            ProviderObjectId = 6,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 49,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "ObjectSID",
                            ProviderObjectId = 7,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 50,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 8,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 51,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 8,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 52,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 8,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 53,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 8,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 54,
                            ComputedProperty = false,
                            IsCore = false,
                            Name = "Manager",
                            ProviderObjectId = 8,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 55,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Name",
                            ProviderObjectId = 9,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 56,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Description",
                            ProviderObjectId = 9,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 57,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "Email",
                            ProviderObjectId = 9,
                            ProviderObjectPropertyTypeId = 17
                        },
                        new
                        {
                            Id = 58,
                            ComputedProperty = false,
                            IsCore = true,
                            Name = "DisplayName",
                            ProviderObjectId = 9,
                            ProviderObjectPropertyTypeId = 17
                        });
                });

            // The key is the pair of property ids, so one source can feed several targets and one
            // target can have several sources, but each pair appears once. Only the target side
            // has a relationship, declared at the end of the method.
            // SourceProviderObjectPropertyId has no foreign key, so the model does not check that
            // it names an existing property.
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

                    // Eight seeded pairs, read as source -> target: 28 feeds 21 and 43, 33 feeds
                    // 25 and 47, 49 feeds 40 and 48, 60 feeds 27, and 59 feeds 48. Target 48,
                    // ObjectSID on object 6, therefore has two sources: 59 from object 4 and 49
                    // from object 7. Tracing one: 33 is Title on object 4, so it supplies
                    // DisplayName on both object 2 (id 25) and object 6 (id 47).
                    b.HasData(
                        new
                        {
                            SourceProviderObjectPropertyId = 28,
                            TargetProviderObjectPropertyId = 21
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 33,
                            TargetProviderObjectPropertyId = 25
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 28,
                            TargetProviderObjectPropertyId = 43
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 60,
                            TargetProviderObjectPropertyId = 27
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 33,
                            TargetProviderObjectPropertyId = 47
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 59,
                            TargetProviderObjectPropertyId = 48
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 49,
                            TargetProviderObjectPropertyId = 40
                        },
                        new
                        {
                            SourceProviderObjectPropertyId = 49,
                            TargetProviderObjectPropertyId = 48
                        });
                });

            // ProviderObjectPropertyType ids are not generated, so each row must supply its own
            // Id, which lets the seed start at 0.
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

                    // The seed has scalar types at ids 0 to 18 and list types at 32 to 50, leaving
                    // 19 to 31 unused. Each list id is 32 plus its element type's id. String is
                    // 17, so IList of String is 49, and Guid at 18 pairs with 50.
                    b.HasData(
                        new
                        {
                            Id = 0,
                            Name = "System.Object"
                        },
                        new
                        {
                            Id = 1,
                            Name = "System.Boolean"
                        },
                        new
                        {
                            Id = 2,
                            Name = "System.Char"
                        },
                        new
                        {
                            Id = 3,
                            Name = "System.SByte"
                        },
                        new
                        {
                            Id = 4,
                            Name = "System.Byte"
                        },
                        new
                        {
                            Id = 5,
                            Name = "System.Int16"
                        },
                        new
                        {
                            Id = 6,
                            Name = "System.UInt16"
                        },
                        new
                        {
                            Id = 7,
                            Name = "System.Int32"
                        },
                        new
                        {
                            Id = 8,
                            Name = "System.UInt32"
                        },
                        new
                        {
                            Id = 9,
                            Name = "System.Int64"
                        },
                        new
                        {
                            Id = 10,
                            Name = "System.UInt64"
                        },
                        new
                        {
                            Id = 11,
                            Name = "System.Single"
                        },
                        new
                        {
                            Id = 12,
                            Name = "System.Double"
                        },
                        new
                        {
                            Id = 13,
                            Name = "System.Decimal"
                        },
                        new
                        {
                            Id = 14,
                            Name = "System.DateTime"
                        },
                        new
                        {
                            Id = 15,
                            Name = "System.DateTimeOffset"
                        },
                        new
                        {
                            Id = 16,
                            Name = "System.TimeSpan"
                        },
                        new
                        {
                            Id = 17,
                            Name = "System.String"
                        },
                        new
                        {
                            Id = 18,
                            Name = "System.Guid"
                        },
                        new
                        {
                            Id = 32,
                            Name = "System.Collection.IList"
                        },
                        new
                        {
                            Id = 33,
                            Name = "System.Collections.Generic.IList<System.Boolean>"
                        },
                        new
                        {
                            Id = 34,
                            Name = "System.Collections.Generic.IList<System.Char>"
                        },
                        new
                        {
                            Id = 35,
                            Name = "System.Collections.Generic.IList<System.SByte>"
                        },
                        new
                        {
                            Id = 36,
                            Name = "System.Collections.Generic.IList<System.Byte>"
                        },
                        new
                        {
                            Id = 37,
                            Name = "System.Collections.Generic.IList<System.Int16>"
                        },
                        new
                        {
                            Id = 38,
                            Name = "System.Collections.Generic.IList<System.UInt16>"
                        },
                        new
                        {
                            Id = 39,
                            Name = "System.Collections.Generic.IList<System.Int32>"
                        },
                        new
                        {
                            Id = 40,
                            Name = "System.Collections.Generic.IList<System.UInt32>"
                        },
                        new
                        {
                            Id = 41,
                            Name = "System.Collections.Generic.IList<System.Int64>"
                        },
                        new
                        {
                            Id = 42,
                            Name = "System.Collections.Generic.IList<System.UInt64>"
                        },
                        new
                        {
                            Id = 43,
                            Name = "System.Collections.Generic.IList<System.Single>"
                        },
                        new
                        {
                            Id = 44,
                            Name = "System.Collections.Generic.IList<System.Double>"
                        },
                        new
                        {
                            Id = 45,
                            Name = "System.Collections.Generic.IList<System.Decimal>"
                        },
                        new
                        {
                            Id = 46,
                            Name = "System.Collections.Generic.IList<System.DateTime>"
                        },
                        new
                        {
                            Id = 47,
                            Name = "System.Collections.Generic.IList<System.DateTimeOffset>"
                        },
                        new
                        {
                            Id = 48,
                            Name = "System.Collections.Generic.IList<System.TimeSpan>"
                        },
                        new
                        {
                            Id = 49,
                            Name = "System.Collections.Generic.IList<System.String>"
                        },
                        new
                        {
                            Id = 50,
                            Name = "System.Collections.Generic.IList<System.Guid>"
                        });
                });

            // ProviderType names are required, at most 50 characters and unique. ExecutingType is
            // an optional assembly-qualified type name of up to 255 characters. Ids 1 to 4 are
            // seeded with explicit values and are the ProviderTypeId values the ProviderObject
            // seed uses.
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

                    b.HasData(
                        new
                        {
                            Id = 1,
                            ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e",
                            Type = "AzureAD"
                        },
                        new
                        {
                            Id = 2,
                            ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e",
                            Type = "SharePoint"
                        },
                        new
                        {
                            Id = 3,
                            ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e",
                            Type = "AD"
                        },
                        new
                        {
                            Id = 4,
                            ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d",
                            Type = "Legacy"
                        });
                });

            // RepositoryConfig is keyed by a Guid Id together with ConfigKey, so a Guid can hold
            // many keys but each only once. The Guid is not generated here. ConfigKey is not
            // marked required, but it cannot be null because EF Core treats key properties as
            // required.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // RunHistory uses a 64-bit identity ID. SyncStart is required, while SyncEnd and the
            // three counts are nullable, and RunStatus is a byte. The ProviderInstanceId index
            // serves lookups of one instance's runs.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo");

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

            // Every relationship below cascades on delete. Deleting a ProviderType removes its
            // Providers, each Provider removes its ProviderInstances, and each instance removes
            // its identities, links, link keys, identity properties, runtime configs and run
            // history. The same ProviderType also removes its ProviderObjects and, through them,
            // their properties and any mapping that targets those properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityLink relates only to ProviderInstance, and its hashes have no foreign key to
            // Identity. Deleting an Identity row therefore leaves the links that name it, and the
            // procedure's inner joins leave those links out.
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

            // IdentityProperty has two cascading parents. Deleting a ProviderObjectPropertyType
            // removes every stored value of that type, just as deleting an instance removes that
            // instance's values. The same type deletion also removes the ProviderObjectProperty
            // rows that use it, through the relationship declared below.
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

            // Each ProviderObjectProperty has two cascading parents, its object and its property
            // type. Deleting either removes the property and the mappings that target it.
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

            // Worked case: deleting property 48 removes the seeded pairs (59, 48) and (49, 48).
            // Deleting property 49 leaves (49, 40) and (49, 48) in place, because only
            // TargetProviderObjectPropertyId has a relationship.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history goes with its instance, so deleting a ProviderInstance also drops its
            // record of past runs.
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
