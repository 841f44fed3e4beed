/*
 * Redefines two stored procedures in the SyncEngine schema so that callers can read identities and
 * identity links in pages bounded by rowversion windows, and records the EF Core model snapshot
 * that goes with them. Up runs the two ALTER PROCEDURE scripts, which require both procedures to
 * exist already, and Down drops them. Each procedure takes an exclusive start rowversion and an
 * inclusive end rowversion. It sets a page end of start plus page size, clipped to the end,
 * returns the rows whose LastModified falls in that window, and hands the page end back as the
 * next start. BuildTargetModel describes the tables, keys, cascades and seed rows, and the
 * membership procedure's joins depend on the ProviderObject, ProviderObjectProperty and
 * ProviderObjectPropertyMapping seed rows it declares.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to SyncEngineContext. EF Core orders migrations
    /// by the id in the Migration attribute and records that id in its history table once Up has
    /// run.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20181001104426_ETLBatchRead")]
    public class ETLBatchRead : Migration
    {
        /// <summary>
        /// Changes only procedure definitions; it issues no table DDL and no data operations.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ALTER PROCEDURE raises an error when the procedure is absent, so both procedures
            // must exist before Up runs. The two calls touch different procedures, so neither
            // depends on the other having run first.
            this.AlterGetIdentitiesProcedure(migrationBuilder);
            this.AlterGetMembershipProcedure(migrationBuilder);
        }

        /// <summary>
        /// After rolling back, both procedures are gone, and calls to either fail until something
        /// creates them again.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // DROP PROCEDURE without IF EXISTS errors when the procedure is missing, so running
            // Down against a database where it was already dropped fails here.
            migrationBuilder.Sql("DROP PROCEDURE [SyncEngine].[GetIdentities]");
            migrationBuilder.Sql("DROP PROCEDURE [SyncEngine].[GetMembership]");
        }

        /// <summary>
        /// Rewrites GetIdentities as a windowed read of the Identity table. The selected columns
        /// are exactly the fourteen properties the Identity entity maps in BuildTargetModel, and
        /// only rows with Type 1 or 3 are returned.
        /// </summary>
        private void AlterGetIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // The page is the half-open rowversion range (@Start, @PageEnd], where @PageEnd is
            // @Start plus @PageSize clipped to @End. Treating rowversions as numbers, @Start 1000,
            // @PageSize 500 and @End 1200 give @PageEnd 1200; rows 1001 to 1200 come back and
            // @NextPageStart is 1200. @PageSize widens the window of rowversions rather than
            // counting rows, so a page may hold no rows or many. Because the lower bound is
            // strict, passing @NextPageStart back as @Start skips the last page's rows. Results
            // are ordered by LastModified then ID.
            migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetIdentities]
    @Start ROWVERSION
	,@End ROWVERSION
	,@PageSize INT
	,@NextPageStart ROWVERSION = NULL OUTPUT
AS
BEGIN
	DECLARE @PageEnd ROWVERSION = (@Start + @PageSize);

	IF (@PageEnd > @End)
		SET @PageEnd = @End;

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
		AND [LastModified] <= @PageEnd
	ORDER BY [LastModified]
		,[ID];

	SET @NextPageStart = @PageEnd;
END;");
        }

        /// <summary>
        /// Rewrites GetMembership to return identity links whose target can be redirected through
        /// property-value mappings. CTE S holds each identity property whose provider object
        /// property is the source of a ProviderObjectPropertyMapping row. CTE T holds each property
        /// that is a mapping target, along with its LastModified. Both CTEs resolve a property the
        /// same way: identity, then provider instance, then provider, then the provider object
        /// named by the identity's Type, then the object property with the same Name. A Type other
        /// than 1, 3 or 6 makes the CASE yield NULL, and that join never matches NULL, so that
        /// identity's properties drop out.
        /// </summary>
        private void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
        {
            // Paging uses the same @PageEnd arithmetic as GetIdentities, but the window is tested
            // against both the link's and T's LastModified. Each IdentityLink is left-joined to S
            // rows for its own instance and target hash key, and then to T rows with an equal
            // Value. ISNULL turns a missing S or T into 0, so a link with neither one passes the
            // ID tests. Take the seed mapping 49 to 40: a Type 6 identity's property 49 value
            // equal to a Type 1 identity's property 40 value makes that Type 1 identity the
            // reported target. With no T row, the link's own instance and target hash key are
            // reported. LastModified reports the later of L's and T's.
            migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetMembership]
    @Start ROWVERSION
	,@End ROWVERSION
	,@PageSize INT
	,@NextPageStart ROWVERSION = NULL OUTPUT
AS
BEGIN
	DECLARE @PageEnd ROWVERSION = (@Start + @PageSize);

	IF (@PageEnd > @End)
		SET @PageEnd = @End;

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
    		AND [L].[LastModified] <= @PageEnd
    		)
    	OR (
    		[T].[LastModified] > @Start
    		AND [T].[LastModified] <= @PageEnd
    		);

	SET @NextPageStart = @PageEnd;
END;");
        }

        /// <summary>
        /// Snapshot of the model as it stands after this migration. EF Core diffs the next
        /// migration against it; Up and Down never read it, and editing it changes no database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Model-wide defaults: tables live in the SyncEngine schema, identifiers are limited
            // to 128 characters, and generated integer keys use SQL Server IDENTITY columns.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity row shape that GetIdentities returns. Id is the IDENTITY primary key, while
            // HashKey, which both procedures join on, has no unique index in this model.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.Property<int>("Id").ValueGeneratedOnAdd().HasColumnName("ID").HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // A byte[] that is both IsConcurrencyToken and ValueGeneratedOnAddOrUpdate is
                    // EF Core's rowversion pattern. The database sets it on every insert and
                    // update, and an UPDATE or DELETE whose original value no longer matches
                    // throws DbUpdateConcurrencyException. These are the values the procedures
                    // compare with @Start and @PageEnd.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // A separate wall-clock value; the paging procedures filter on the
                    // LastModified rowversion, not on this.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Nullable, so an identity without a manager stores NULL here, and
                    // GetIdentities returns it unchanged.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    // Stored as a byte. GetIdentities keeps values 1 and 3, and GetMembership's
                    // CASE maps 1, 3 and 6 to ProviderObject names.
                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    b.HasIndex("ProviderInstanceId");

                    b.ToTable("Identity");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Rowversion for links; GetMembership reads it as L.LastModified in its window
                    // test and in its reported LastModified.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // The composite key lets one source hash key link to several targets within an
                    // instance, but each source and target pair appears at most once per instance.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.ToTable("IdentityLink");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<bool>("Duplicate");

                    // IsRequired makes FQN a NOT NULL column, and the same holds for SyncState
                    // below; 448 is the maximum length in characters.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    // Allows at most one link key per identity hash key within a provider
                    // instance.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.ToTable("IdentityLinkKey");
                });

            // Its properties match GetMembership's output column aliases apart from LastModified,
            // which this entity does not map. It is keyed by source instance, source hash key and
            // target hash key.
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

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkSyncStatus", b =>
                {
                    // A Guid key with ValueGeneratedOnAdd, so EF Core generates the value on the
                    // client when an entity is added with an empty Id.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID");

                    // BatchSize, Interval and the two command timeouts are plain ints with no
                    // range rules in the model.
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

            // IdentityProperty rows are matched to an object property by Name in GetMembership,
            // and to one another by Value, which is capped at 1024 characters.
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

                    // Foreign key to ProviderObjectPropertyType, whose Ids are fixed by the seed
                    // rows further down.
                    b.Property<int>("PropertyTypeId");

                    b.Property<string>("Value")
                        .HasMaxLength(1024);

                    // The three-part key allows one value per property name per identity hash key
                    // within an instance.
                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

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

                    // Maps to column ProviderTypeID, which GetMembership joins to
                    // ProviderObject.ProviderTypeID to find the objects for an identity's
                    // provider.
                    b.Property<int>("TypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // Unique on type and name together, so the same Name can be reused under
                    // different provider types but not twice within one.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_ProviderTypeID_Name");

                    b.ToTable("Provider");
                });

            // Principal for identities, links, link keys, properties, runtime configs and run
            // history; the cascades declared below delete all of them along with the instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int?>("ActiveServerId")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    // Nullable, so an instance that has never recorded a sync holds NULL here.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    b.Property<int>("SyncIntervalMinutes");

                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId");

                    b.ToTable("ProviderInstance");
                });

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

                    // Unique on instance and key, so a second row with the same ConfigKey for one
                    // instance is rejected by the index.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // The Name values here are what GetMembership's CASE produces, so an identity finds
            // its object by provider type plus this name.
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

                    // ProviderTypeIds 1 to 4 each get a User and a Group object, and type 3 also
                    // gets Fsp (Id 7). A Type 6 identity under a provider of any other type finds
                    // no Fsp object, so its properties never reach S or T. Later seed rows refer
                    // to these Ids by number.
                    b.HasData(
                        new { Id = 1, Name = "User", ProviderTypeId = 1 },
                        new { Id = 2, Name = "Group", ProviderTypeId = 1 },
                        new { Id = 3, Name = "User", ProviderTypeId = 2 },
                        new { Id = 4, Name = "Group", ProviderTypeId = 2 },
                        new { Id = 5, Name = "User", ProviderTypeId = 3 },
                        new { Id = 6, Name = "Group", ProviderTypeId = 3 },
                        new { Id = 7, Name = "Fsp", ProviderTypeId = 3 },
                        new { Id = 8, Name = "User", ProviderTypeId = 4 },
                        new { Id = 9, Name = "Group", ProviderTypeId = 4 });
                });

            // Name must equal IdentityProperty.Name for GetMembership to tie an identity's value
            // to this property, and through it to any mapping.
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

                    // Ids 1 to 58, all of property type 17 (System.String). ComputedProperty is
                    // true only for Ids 28 and 43. IsCore is true for the Name, Description, Email
                    // and DisplayName rows of every object except objects 3 and 7, which have no
                    // core rows.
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
                        new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 });
                });

            // Each row pairs a source object property with a target object property. The composite
            // key lets one source map to several targets.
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

                    // Source 28 maps to 21 and 43, source 33 to 25 and 47, and source 49 to 40 and
                    // 48. An identity property on 28, 33 or 49 therefore appears twice in
                    // GetMembership's S, once per mapping. The WHERE pairs each copy only with T
                    // rows that carry the same source and target Ids; for example, S (28, 43)
                    // pairs only with T properties on 43.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 });
                });

            // Ids are assigned explicitly, with no value generation, so the seed controls them.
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

                    // Ids 0 to 18 name single-value types and Ids 32 to 50 name list types; Ids 19
                    // to 31 are not seeded.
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
                        new { Id = 50, Name = "System.Collections.Generic.IList<System.Guid>" });
                });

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

                    // Type is unique across provider types, and ExecutingType holds an
                    // assembly-qualified type name string.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Ids 1 to 4 are the ProviderTypeId values that the ProviderObject seed rows
                    // refer to.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" });
                });

            // SyncStart is required while SyncEnd and the three counts are nullable, so a row can
            // hold only a start time.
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

                    b.HasIndex("ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Relationships are declared in a second pass, after every entity exists. Each
            // DeleteBehavior.Cascade means that deleting the principal row deletes these dependent
            // rows.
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

            // Two cascade paths reach IdentityProperty: deleting either its
            // ProviderObjectPropertyType or its ProviderInstance removes the row.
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

            // Deleting a ProviderType removes its Providers and, through them, their instances and
            // those instances' dependents. It separately removes its ProviderObjects, their
            // properties, and the mappings that target those properties.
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

            // ProviderObjectProperty depends on both ProviderObject and
            // ProviderObjectPropertyType, and deleting either principal removes it.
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

            // Only the target column is constrained here; SourceProviderObjectPropertyId has no
            // foreign key or navigation in this model.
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
