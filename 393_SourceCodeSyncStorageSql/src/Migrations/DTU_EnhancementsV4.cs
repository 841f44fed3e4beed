/*
 * Replaces the body of the [SyncEngine].[GetMembership] stored procedure and records the Entity
 * Framework Core model as it stands after that change. Up runs one ALTER PROCEDURE through
 * AlterGetMembershipProcedure. The procedure pages through IdentityLink rows in rowversion order.
 * When a property mapping and an equal property value allow it, the procedure redirects each
 * link's member to an identity in another provider instance. When the audit flag is set, it also
 * returns a resource-usage reading through two output parameters. BuildTargetModel declares the
 * tables, keys, indexes, cascades and seed rows EF Core compares against when it builds the next
 * migration, and the SQL depends on several of them: the SyncEngine schema, the rowversion
 * LastModified columns, the seeded provider objects and the property mappings.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SourceCode.Sync.Storage.Sql;
using System;
using System.Collections.Generic;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// Ties the migration to SyncEngineContext. EF Core orders and records applied migrations by
    /// the id string in the Migration attribute, so that string must stay unique and must sort
    /// after the migrations this one builds on.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190305121754_DTU_EnhancementsV4")]
    public class DTU_EnhancementsV4 : Migration
    {
        /// <summary>
        /// Up only alters the procedure. The result set has the columns SourceProviderInstanceID,
        /// SourceHashKey, TargetProviderInstanceID, TargetHashKey, Type, Enabled and LastModified
        /// in LastModified order, which is the same set of columns as the IdentityLinkResult entity
        /// declared below. The two DTU outputs share their names with IdentityAudit's DTUEndTime
        /// and DTUPercentage columns.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The audit block runs only when ServerProperty('EngineEdition') returns 5 and the
            // RepositoryConfig row with the fixed ID and key EnableAudit holds exactly 'true'. It
            // then fills @DTUEndTime and @DTUPercentage from one row of sys.dm_db_resource_stats
            // picked by TOP(1). The percentage is the largest of CPU, data IO and log write, so
            // 40.50, 72.10 and 10.00 give 72.10. A missing config row makes the subquery NULL, the
            // test is not true, and the outputs stay unassigned. The (ID, ConfigKey) primary key
            // keeps that subquery to at most one row.
            this.AlterGetMembershipProcedure(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Issues ALTER PROCEDURE, so this step fails unless [SyncEngine].[GetMembership] already
        /// exists when the migration runs. The SQL is a verbatim interpolated string. It holds no
        /// placeholders now, but any literal brace added to it must be doubled. Doubled double
        /// quotes would also be needed for any C# quote inside. Single quotes in the string are
        /// plain SQL literals.
        /// </summary>
        private void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
        {
            // The SQL runs inside the migration's transaction (suppressTransaction false), so a
            // failure rolls back the ALTER together with the rest of the migration. CTE [L] takes
            // at most @BatchSize links with LastModified strictly above @Start, in rowversion
            // order; @BatchSize 0 gives an empty result. The comparison is strict, so a caller
            // that passes the largest LastModified of one batch as the next @Start sees each link
            // once. [MLM] turns object names User, Group and Fsp into identity types 1, 3 and 6.
            // Any other name yields NULL, which matches no Identity row.
            migrationBuilder.Sql(
                $@"ALTER PROCEDURE [SyncEngine].[GetMembership]
    @Start ROWVERSION
	,@BatchSize INT
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
AS
BEGIN
	WITH [L]
	AS (SELECT TOP (@BatchSize)
			[ProviderInstanceID]
			,[ContainerHashKey] = [SourceHashKey]
			,[MemberHashKey] = [TargetHashKey]
    		,[Type]
			,[Enabled]
			,[LastModified]
		FROM [SyncEngine].[IdentityLink]
		WHERE [LastModified] > @Start
		ORDER BY [LastModified]) 
		,[MLM]
	AS (SELECT 
			[SourceProviderInstanceID] = [SPI].[ID]
			,[SourcePropertyName] = [SPOP].[Name]
			,[SourceIdentityType] = CASE 
				WHEN [SPO].[Name] = 'User' THEN 1
				WHEN [SPO].[Name] = 'Group' THEN 3
				WHEN [SPO].[Name] = 'Fsp' THEN 6
				END
			,[TargetProviderInstanceID] = [TPI].[ID]
			,[TargetPropertyName] = [TPOP].[Name]
			,[TargetIdentityType] = CASE 
				WHEN [TPO].[Name] = 'User' THEN 1
				WHEN [TPO].[Name] = 'Group' THEN 3
				WHEN [TPO].[Name] = 'Fsp' THEN 6
				END
		FROM 
			[SyncEngine].[ProviderObjectPropertyMapping] AS [POPM]
		INNER JOIN 
			[SyncEngine].[ProviderObjectProperty] AS [SPOP]
				ON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]
		INNER JOIN 
			[SyncEngine].[ProviderObjectProperty] AS [TPOP]
				ON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]
		INNER JOIN 
			[SyncEngine].[ProviderObject] AS [SPO]
				ON [SPO].[ID] = [SPOP].[ProviderObjectID]
		INNER JOIN 
			[SyncEngine].[ProviderObject] AS [TPO]
				ON [TPO].[ID] = [TPOP].[ProviderObjectID]
		INNER JOIN 
			[SyncEngine].[Provider] AS [SP]
				ON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]
		INNER JOIN 
			[SyncEngine].[Provider] AS [TP]
				ON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]
		INNER JOIN 
			[SyncEngine].[ProviderInstance] AS [SPI]
				ON [SP].[ID] = [SPI].[ProviderID]
		INNER JOIN 
			[SyncEngine].[ProviderInstance] AS [TPI]
				ON [TP].[ID] = [TPI].[ProviderID]) 
		,[S]
	AS (SELECT [L].[ProviderInstanceID]
			,[L].[ContainerHashKey]
			,[L].[MemberHashKey]
			,[NewProviderInstanceID] = [TIP].[ProviderInstanceID]
			,[NewHashKey] = [TIP].[HashKey]
		FROM 
			[MLM] 
		INNER JOIN
			[L] 
				ON [L].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]
		INNER JOIN 
			[SyncEngine].[Identity] AS [I] WITH (READCOMMITTED) 
				ON [I].[ProviderInstanceID] = [L].[ProviderInstanceID]
				AND [I].[HashKey] = [L].[MemberHashKey]
				AND [I].[Type] = [MLM].[SourceIdentityType]
		INNER JOIN 
			[SyncEngine].[IdentityProperty] AS [IP] WITH (READCOMMITTED) 
				ON [IP].[ProviderInstanceID] = [I].[ProviderInstanceID]
				AND [IP].[HashKey] = [I].[HashKey]
				AND [IP].[Name] = [MLM].[SourcePropertyName]	
		INNER JOIN 
			[SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED) 
				ON [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]
				AND [TIP].[Name] = [MLM].[TargetPropertyName] 
				AND [TIP].[Value] = [IP].[Value] 
		LEFT JOIN 
			[SyncEngine].[Identity] AS [TI] WITH (READCOMMITTED) 
				ON [TI].[ProviderInstanceID] = [TIP].[ProviderInstanceID]
				AND [TI].[HashKey] = [TIP].[HashKey]	
                AND [TI].[Type] = [MLM].[TargetIdentityType]) 
	SELECT [SourceProviderInstanceID] = [L].[ProviderInstanceID]
		,[SourceHashKey] = [L].[ContainerHashKey]
		,[TargetProviderInstanceID] = ISNULL([S].[NewProviderInstanceID], [L].[ProviderInstanceID])
		,[TargetHashKey] = ISNULL([S].[NewHashKey], [L].[MemberHashKey])
    	,[L].[Type]
		,[L].[Enabled]
		,[L].[LastModified]
	FROM 
		[L]
	LEFT JOIN 
		[S] 
			ON [S].[ProviderInstanceID] = [L].[ProviderInstanceID]
			AND [S].[MemberHashKey] = [L].[MemberHashKey]
			AND [S].[ContainerHashKey] = [L].[ContainerHashKey]
	ORDER BY [L].[LastModified]
	OPTION (RECOMPILE);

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
END;", suppressTransaction: false);
            }

        /// <summary>
        /// Describes the whole model after this migration for EF Core's migration tooling and
        /// changes no database state itself. Entity types are named by string, so this snapshot
        /// does not depend on the current model classes. Shapes, keys, indexes and seed data come
        /// first, and relationships are added in a second pass near the end.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The default schema SyncEngine is why every table in the procedure's SQL carries the
            // [SyncEngine] prefix. The annotations make SQL Server identity columns the default
            // value generation and cap identifier names at 128 characters, which the long index
            // names below stay within.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows carry a surrogate ID key. GetMembership finds them instead by
            // ProviderInstanceID, HashKey and Type, the columns of the second index below.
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

                    // LastModified is a concurrency token the database regenerates on every insert
                    // and update. EF Core adds it to the WHERE clause of updates, so saving a
                    // stale copy fails instead of overwriting.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    // Byte type code. GetMembership compares it with 1, 3 and 6, the codes it
                    // assigns to the User, Group and Fsp provider object names.
                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // Leads with LastModified, so reads that scan identities by change order can
                    // seek on it, with Type as the second column.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // Serves the [I] join in GetMembership, which matches on exactly these three
                    // columns. The index is not unique, so the model itself does not stop two rows
                    // from sharing these values.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // Audit rows holding a task name, a row count, a timestamp and the DTUEndTime and
            // DTUPercentage values named like GetMembership's outputs. Its table is the only one
            // here whose name starts with an underscore.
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

            // A link joins a container (SourceHashKey) to a member (TargetHashKey) inside one
            // provider instance. GetMembership reads these rows as its batch source and returns
            // SourceHashKey as-is, while the member may be swapped for a mapped identity.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Regenerated on each insert and update. This is the column GetMembership
                    // compares with its ROWVERSION @Start parameter and sorts by, so every change
                    // to a link makes it appear again in a later batch.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // The composite key allows exactly one link per container and member pair in
                    // each provider instance; inserting the same pair twice violates
                    // PK_IdentityLink.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // Leads with LastModified, which supports GetMembership's LastModified >
                    // @Start range and its ORDER BY over the same column.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // Keyed by provider instance and hash. FQN and SyncState are required, and the index
            // repeats the key columns and adds FQN and Type, so lookups on all four are answered
            // from the index.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Required, with a 448-character cap. Because FQN is part of the index below,
                    // longer values cannot be stored.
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

            // Has exactly the columns GetMembership returns, keyed by source instance, source hash
            // and target hash. No relationship is declared for it, so deleting instances does not
            // cascade here.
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

            // Keyed by provider instance and hash with a free-length ManagerName. Like
            // IdentityLinkResult, it has no foreign key and no cascade.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // Holds one value per identity per property name. The key is (ProviderInstanceID,
            // HashKey, Name), so a second value under the same name for the same identity violates
            // PK_IdentityProperty.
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

                    // GetMembership pairs a source property with a target property only when their
                    // Value texts are equal under the column's collation. A different spelling or
                    // an extra space in one provider breaks the match, and the link then keeps its
                    // original member.
                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // Serves the [TIP] lookup in GetMembership, which searches a target instance
                    // by property Name and Value without knowing the HashKey in advance.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // A provider belongs to a provider type through the ProviderTypeID column, which the
            // TypeId property maps to. GetMembership joins on that column to get from provider
            // objects to providers and then to their instances.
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

                    // A unique pair: two providers of the same type cannot share a name, while
                    // providers of different types can.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // A configured instance of a provider. Its ID is the ProviderInstanceID that every
            // identity, link, property, link key, runtime config and run history row points to.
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

                    // A string with no maximum length, so by EF Core's SQL Server convention it is
                    // stored as nvarchar(max).
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // The composite index covers joins that go from instance to provider, as
                    // GetMembership does when it expands mappings into instance pairs.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Key/value settings scoped to one provider instance. ConfigValue is required and
            // unbounded, while ConfigKey is limited to 50 characters.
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

                    // A unique pair, so each instance holds at most one value per config key, and
                    // writing a key twice must update the existing row.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // The object kinds each provider type exposes. GetMembership recognises only the names
            // User, Group and Fsp, so an object with any other name cannot take part in member
            // redirection.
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

                    // Seeds nine objects over provider types 1 to 4, and only type 3 has an Fsp
                    // object (Id 7). The Ids are given explicitly even though the column is an
                    // identity, so the property and mapping seeds below can refer to them by
                    // number.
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

            // A named property of a provider object, typed through ProviderObjectPropertyTypeID.
            // GetMembership uses the Name of the source and target properties of each mapping to
            // find IdentityProperty rows.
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

                    // Every seeded property uses type 17, which is System.String in the type table
                    // below. IsCore is true exactly on Name, Description, Email and DisplayName,
                    // which every object except 3 and 7 carries. ComputedProperty is true only on
                    // Ids 28 and 43.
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

            // Each row states that a source property's value identifies an identity through a
            // target property. The pair is the key, so one source property can map to several
            // targets, and each target yields its own candidate match in GetMembership.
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

                    // Traced through GetMembership: mapping 49→40 pairs ObjectSID on object 7
                    // (Fsp, type 3) with ObjectSID on object 5 (User, type 3). So [MLM] gets
                    // source type 6, target type 1, and every type-3 instance on both sides. A
                    // link whose member is an Fsp with the same ObjectSID as a User in a type-3
                    // instance comes back with that User's instance and HashKey as target. In the
                    // same way, 28→21/43 maps a type-2 User property to users of types 1 and 3.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            // Id has no identity annotation, so its values are the seeded ones and new rows must
            // supply their own.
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

                    // Ids 0 to 18 name scalar types. Each generic list type has Id 32 plus its
                    // element's Id, so IList<String> is 32 + 17 = 49 and IList<Boolean> is 32 + 1
                    // = 33, while Id 32 itself names the non-generic list.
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

            // Provider types, each with a unique short name in Type and an optional
            // assembly-qualified class name in ExecutingType.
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

                    // The unique index means the short type name alone identifies a provider type.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Seeds the four provider types with Ids 1 to 4 that the ProviderObject seed
                    // rows refer to, which fixes which objects and properties each type starts
                    // with.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            // Configuration rows keyed by (ID, ConfigKey), so one ID can hold several keys.
            // GetMembership reads the EnableAudit key of one fixed ID and compares its text with
            // 'true' exactly.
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

            // One row per sync run of a provider instance with a long identity key. The counts and
            // SyncEnd are nullable, so a row can exist before those values are known.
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

            // Second pass, relationships. Deleting a ProviderInstance cascades to its Identity
            // rows. The same cascade is declared below for links, link keys, properties, runtime
            // configs and run history, so removing one instance removes all six kinds of its rows.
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
            // every IdentityProperty row with that PropertyTypeId, whichever instance owns it.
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

            // Deleting a ProviderType removes its providers, and through the next block their
            // instances and everything those own. It also removes its ProviderObjects below, their
            // properties and the mappings that target those properties.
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

            // Properties cascade from both their object and their property type, so deleting
            // either one removes the property row.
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

            // Deleting a property removes every mapping that uses it as target, and GetMembership
            // then stops redirecting members through that mapping.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history rows go with their provider instance, matching the other per-instance
            // cascades declared above.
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
