/*
 * Registers a SQL Server stored procedure in the SyncEngine schema. When the Identity cache
 * configuration has ResolvingEnabled set to 'False', it removes some group-membership rows,
 * touches the matching identity links and disables enabled identities that have no hash key, all
 * inside one named transaction. Up creates the procedure through a private helper that holds the
 * whole T-SQL body. Down drops it by the same schema and name, so the two must change together.
 * BuildTargetModel describes the Entity Framework Core model as it stands with this migration
 * applied: tables, keys, indexes, seed rows and cascading relationships. The procedure itself does
 * not appear in that model.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext. The Migration attribute
    /// gives the id that Entity Framework Core records in its migrations history table. Migrations
    /// are applied in the order of these ids, so changing the id moves this migration in the
    /// sequence and makes a database that already ran it treat it as new.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190624073337_CleanIdentityStaleData")]
    public class CleanIdentityStaleData : Migration
    {
        /// <summary>
        /// Adds no tables or columns; the procedure is its only schema change, which is why Down
        /// has nothing to undo but the drop.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            this.CreateCleanIdentityStaleData(migrationBuilder);
        }

        /// <summary>
        /// Removes only the procedure, found by schema and name. Rows the procedure already deleted
        /// or updated stay as they are, because each run committed its own changes.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropProcedure("SyncEngine", "CleanIdentityStaleData");
        }

        /// <summary>
        /// Keeps the long procedure text out of Up. The schema and name passed here must match the
        /// pair given to DropProcedure in Down, or the revert would miss this procedure.
        /// </summary>
        private void CreateCleanIdentityStaleData(MigrationBuilder migrationBuilder)
        {
            // The transaction is begun before the configuration check and committed after the IF
            // block. When the check fails, the procedure still opens and commits an empty
            // transaction. When it passes, the delete and the three updates become visible
            // together at the commit.
            migrationBuilder.CreateProcedure(
                "SyncEngine",
                "CleanIdentityStaleData",
                @"
    BEGIN TRANSACTION DeleteAndUpdateIdentities

    DECLARE @PreviewOn BIT = 0;

    SELECT @PreviewOn = 1
    FROM [Identity].[CacheConfiguration]
    WHERE [Name] = 'ResolvingEnabled'
        AND [Value] = 'False'

    IF (@PreviewOn = 1)
    BEGIN
        -- Identity - Group Membership
        -- 1. Get all enabled Groups with a transactionID of Guid.Empty
        SELECT DISTINCT [ID] = [II].ContainerID
            ,[I].ProviderInstanceID
            ,[I].HashKey
            ,[I].FQN
        INTO #IdentityTemp
        FROM [Identity].[IdentityMember] [II]
        INNER JOIN [Identity].[Identity] [I] ON [II].[ContainerID] = [I].[ID]
        WHERE TransactionID = '00000000-0000-0000-0000-000000000000'
            AND [I].[Type] = 3
            AND [I].[Enabled] = 1

        -- List orphaned Resolver records
        -- SELECT *
        -- FROM [Identity].[IdentityMember] [IL]
        -- INNER JOIN #IdentityTemp AS [T] ON [T].[ID] = [IL].[ContainerID]
        -- WHERE TransactionID = '00000000-0000-0000-0000-000000000000'

        -- 2. Delete orphaned Resolver records
        DELETE [IL]
        FROM [Identity].[IdentityMember] AS [IL]
        INNER JOIN #IdentityTemp AS [T] ON [T].[ID] = [IL].[ContainerID]
        WHERE [IL].[TransactionID] = '00000000-0000-0000-0000-000000000000'

        -- 3. Select SyncEngine records for ETL
        SELECT DISTINCT [IL].ProviderInstanceID
            ,[HashKey] = [IL].SourceHashKey
            ,[T].FQN
        INTO #SyncTemp
        FROM [SyncEngine].[IdentityLink] AS [IL]
        INNER JOIN #IdentityTemp AS [T] ON [IL].[ProviderInstanceID] = [T].[ProviderInstanceID]
            AND [IL].SourceHashKey = [T].[HashKey]

        -- 4. Update IdentityLink records to force ETL
        UPDATE [IL]
        WITH (ROWLOCK)
        SET [IL].[Type] = [IL].[Type]
        FROM [SyncEngine].[IdentityLink] AS [IL]
        INNER JOIN #SyncTemp AS [S] ON [IL].[ProviderInstanceID] = [S].[ProviderInstanceID]
            AND [IL].SourceHashKey = [S].[HashKey]

        -- Check for Identity.Member records with membership not in SyncEngine.IdentityLink
        -- SELECT [ProviderInstanceID]
        --	,[HashKey]
        -- FROM #IdentityTemp
        -- EXCEPT
        -- SELECT [ProviderInstanceID]
        --	,[HashKey]
        -- FROM #SyncTemp

        --Identity - Identities
        --1. Set all Identities (excluding Roles '2') without Hashkeys (pre-sync) that are Enabled to Disabled
        UPDATE [Identity].[Identity]
        SET [Enabled] = 0
        WHERE HashKey IS NULL
            AND [Type] <> 2
            AND [Enabled] = 1
    END
    COMMIT TRANSACTION DeleteAndUpdateIdentities;");
        }

        /// <summary>
        /// Gives Entity Framework Core the model as it stands once this migration is applied. Each
        /// entity is named by its CLR type name as a string, so the description does not depend on
        /// those classes. Tables without their own schema fall into SyncEngine through the default
        /// schema set first. 128 is the SQL Server limit on identifier length.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.8-servicing-32085")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // An Identity row belongs to one provider instance through ProviderInstanceId. HashKey
            // is a required long, while ManagerHashKey is nullable, so an identity need not have a
            // manager hash. Both indexes are non-unique: one orders by LastModified and Type, the
            // other by instance, hash and Type. Nothing here stops two identities in one instance
            // from sharing a hash and type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                // Id maps to column ID and is an identity column, so the database rather than the
                // caller supplies its value on insert.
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

                // As a concurrency token, LastModified is compared with the value EF read whenever
                // a tracked Identity is updated or deleted. A mismatch makes SaveChanges throw a
                // concurrency exception instead of overwriting another writer's change.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<System.DateTimeOffset>("LastModifiedDateOffset");

                b.Property<long?>("ManagerHashKey");

                b.Property<string>("Name")
                    .HasMaxLength(200);

                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<byte>("Status");

                b.Property<byte>("Type");

                b.HasKey("Id")
                    .HasName("PK_Identity");

                b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                b.ToTable("Identity");
            });

            // Audit rows carry a task name of up to 256 characters, a row count, a decimal
            // DTUPercentage and two timestamps. The table name begins with an underscore and, like
            // the other tables without their own schema, sits in SyncEngine.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<System.DateTime>("DTUEndTime");

                b.Property<decimal>("DTUPercentage");

                b.Property<int>("RowCount");

                b.Property<string>("Task")
                    .HasMaxLength(256);

                b.Property<System.DateTime>("TimeStamp");

                b.HasKey("Id")
                    .HasName("PK_IdentityAudit");

                b.ToTable("_IdentityAudit");
            });

            // IdentityLink has no surrogate id. Its key is the triple of provider instance, source
            // hash and target hash, so one source can link to many targets but each source-target
            // pair appears once per instance. The procedure above selects and updates these rows
            // by the first two key parts only.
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

                b.Property<System.DateTimeOffset>("LastModifiedDateOffset");

                b.Property<byte>("Type");

                b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                b.ToTable("IdentityLink");
            });

            // One link key exists per provider instance and hash. FQN is required and at most 448
            // characters, and SyncState is a required byte array. The extra index repeats both key
            // columns and adds FQN and Type.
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

            // This entity and IdentityManagerResult below have a key and a table but no column
            // renames, indexes or relationships, so no delete cascades into them. This one stores
            // source and target instances separately, while its key uses only the source instance
            // with the two hashes.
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

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
            {
                b.Property<int>("ProviderInstanceId");

                b.Property<long>("HashKey");

                b.Property<string>("ManagerName");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityManagerResult");

                b.ToTable("IdentityManagerResults");
            });

            // Properties are keyed by instance, hash and Name, so an identity holds at most one
            // value per property name. Value is capped at 512 characters. The second index orders
            // rows by instance, Name and Value.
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

                b.Property<System.DateTimeOffset>("LastModifiedDateOffset");

                b.Property<int>("PropertyTypeId");

                b.Property<string>("Value")
                    .HasMaxLength(512);

                b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                b.ToTable("IdentityProperty");
            });

            // The unique index on TypeId and Name lets two providers share a name only under
            // different provider types. Inserting a duplicate pair fails at the database.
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

            // ActiveServerId and LastSyncDateOffset are nullable, so an instance row can exist
            // with neither set. SyncIntervalMinutes is a required int with no range set in the
            // model.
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

                b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                b.ToTable("ProviderInstance");
            });

            // The unique index allows one row per ConfigKey for each instance. A second row with
            // the same instance and key is rejected by the database.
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

            // ProviderObject ids are fixed by HasData rather than taken from the identity column.
            // Provider types 1 to 4 each get a User and a Group object, and type 3 also gets Fsp,
            // nine rows in all. Changing a seeded row here needs a migration that applies the
            // change, or existing databases keep the old rows.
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

            // Every seeded property uses ProviderObjectPropertyTypeId 17, which the type table
            // below seeds as System.String. IsCore is true exactly for Name, Description, Email
            // and DisplayName. Objects 3 and 7 have none of those and hold only one property each.
            // Rows 28 and 43 are the only ones with ComputedProperty true. Names repeat across
            // objects: Name, for example, appears for objects 1, 2, 4, 5, 6, 8 and 9.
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

            // The pair of property ids is the key, so one source can feed several targets, but
            // each pair appears once. Traced through the seed: source 28, the computed property of
            // object 3, maps to 21 (UserPrincipalName of object 1) and to 43 (the computed
            // property of object 5). Source 33, Title of object 4, maps to the DisplayName rows 25
            // and 47. Source 49, ObjectSID of object 7, maps to the ObjectSID rows 40 and 48.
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

                b.HasData(
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                    new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                    new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                    new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                    new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                );
            });

            // Type ids are not generated, so every row, seeded or added later, must supply its
            // own. The seed runs from 0 to 18, then from 32 to 50 in the same order. For every row
            // here, a list type's id is its element's id plus 32: System.Object 0 pairs with 32,
            // System.Boolean 1 with 33, and System.Guid 18 with 50.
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

            // Type is required, at most 50 characters and unique through
            // UX_SyncEngine_ProviderType_Type. Each seeded row carries an assembly-qualified
            // ExecutingType string made of type name, assembly, culture and public key token.
            // Their ids 1 to 4 are the ProviderTypeId values used by the seeded ProviderObject
            // rows.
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
                    new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                    new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                    new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                    new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                );
            });

            // RepositoryConfig is keyed by a Guid Id together with ConfigKey, so one Id can hold
            // many keys. ConfigKey is not marked required, but as part of the primary key it
            // cannot be null in the database.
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

            // Run history uses a long identity id. SyncEnd and the three counts are nullable, so a
            // row can exist without them, while SyncStart and RunStatus are always required.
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

            // Every relationship from here on cascades on delete. Removing a ProviderInstance
            // removes its identities, links, link keys, properties, runtime configs and run
            // history. Removing a Provider removes its instances and everything under them.
            // Removing a ProviderType removes its providers and provider objects in turn.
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

            // IdentityProperty has two parents, and deleting either the ProviderObjectPropertyType
            // or the owning ProviderInstance removes the property rows. PropertyTypeId is not part
            // of the key, so each name under an identity carries a single type.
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

            // A ProviderObjectProperty goes when either its ProviderObject or its
            // ProviderObjectPropertyType is deleted. Through the next relationship, removing the
            // property also removes the mappings that target it.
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

            // Only the target side is a foreign key. SourceProviderObjectPropertyId has no
            // relationship in this model, so deleting a source property does not cascade to its
            // mappings here.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                    .WithMany("Mappings")
                    .HasForeignKey("TargetProviderObjectPropertyId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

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
