/*
 * Defines an Entity Framework Core migration for the SyncEngineContext that adds a single custom
 * reset operation on upgrade and records the full SyncEngine schema model as it stands afterwards.
 * Up adds one ResetSyncEngineOperation asking for a table truncation, guarded by a T-SQL condition
 * that reads a feature row from the HostServer schema. Down adds no operations. BuildTargetModel
 * works in two passes: it first declares each entity's columns, keys, indexes and seed rows, then
 * wires the relationships between them, each with cascade delete. Nothing in the model description
 * changes columns or inserts rows by itself; the only database work queued by upgrading comes from
 * Up.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;
using System.Collections.Generic;
using SourceCode.Sync.Storage.Sql;
using Microsoft.EntityFrameworkCore;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;


namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// Binds the migration to SyncEngineContext, so EF Core only lists and applies it for that
    /// context and not for any other context in the same assembly.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190801090357_TruncateIdentityTablesForCloud")]
    public class TruncateIdentityTablesForCloud : Migration
    {
        /// <summary>
        /// Upgrade step. It adds a hand-built operation object to the builder's operation list
        /// instead of calling the usual table or column helpers. That means the SQL this step emits
        /// comes from whatever handles ResetSyncEngineOperation during SQL generation, not from
        /// EF's built-in generators.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The operation carries two values: the TruncateTable action and a condition string.
            // The condition is a scalar subquery compared with 1, and that has set-based edge
            // cases. If no Feature row has that FeatureName, the subquery yields NULL and NULL = 1
            // is not true. If several rows match, SQL Server raises a "subquery returned more than
            // 1 value" error. Only exactly one matching row with IsActive = 1 makes the condition
            // true.
            migrationBuilder.Operations.Add(new ResetSyncEngineOperation()
                                                {
                                                        Action = ResetSyncEngineOperation.ResetAction.TruncateTable,
                                                        ConditionStatement = "(SELECT [IsActive] FROM [HostServer].[Feature] WHERE [FeatureName] = 'SyncMicro') = 1"
                                                });
        }

        /// <summary>
        /// Downgrade step. It adds no operations, so migrating back past this point emits no SQL
        /// for it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Describes the model as it stands once this migration has been applied; EF Core reads it
        /// through the migration's TargetModel. Entity types are named by string rather than by CLR
        /// type, so the block still describes the schema even if the model classes are later
        /// renamed. Editing it does not change what Up sends to the database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Because no ToTable call below passes a schema, every table in this model lands in
            // the SyncEngine schema. The HostServer.Feature table named in Up's condition lies
            // outside this model. IdentityColumn makes integer keys marked ValueGeneratedOnAdd
            // into SQL Server IDENTITY columns. The 128 limit matches SQL Server's maximum
            // identifier length.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.11-servicing-32099")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows belong to one provider instance through ProviderInstanceId. The
            // surrogate integer ID is the primary key, while the long HashKey together with
            // ProviderInstanceId and Type is what the second index covers.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                // The CLR property Id maps to the column ID. As an identity column, the database
                // assigns the value on insert and EF reads it back into the entity after
                // SaveChanges.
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

                // HashKey is a non-nullable long, so every row needs a value. ManagerHashKey below
                // is the nullable counterpart, allowing an identity with no manager.
                b.Property<long>("HashKey");

                b.Property<string>("IdentifierNamePart")
                    .HasMaxLength(255);

                b.Property<string>("Key")
                    .HasMaxLength(200);

                // A byte array that is a concurrency token and is generated on add and update is
                // how EF Core models a SQL Server rowversion. EF puts the value it originally read
                // into the WHERE clause of UPDATE and DELETE statements and reads the new value
                // back. If zero rows are affected, EF throws DbUpdateConcurrencyException instead
                // of overwriting.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                // Kept alongside the binary LastModified token; the token only orders changes,
                // while this column holds an actual point in time with its offset.
                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                b.Property<long?>("ManagerHashKey");

                b.Property<string>("Name")
                    .HasMaxLength(200);

                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<byte>("Status");

                b.Property<byte>("Type");

                b.HasKey("Id")
                    .HasName("PK_Identity");

                // LastModified is the leading column, so this index serves range filters on
                // LastModified, optionally narrowed by Type. A filter on Type alone cannot seek on
                // it.
                b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                // Covers lookups of an identity by instance, hash and type. A query that skips
                // ProviderInstanceId and filters on HashKey alone cannot seek on this index.
                b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                b.ToTable("Identity");
            });

            // Maps to the table _IdentityAudit, which has no foreign keys here. Each row stores a
            // task name, a row count, a decimal percentage and two timestamps.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<DateTime>("DTUEndTime");

                // No precision is set, so EF Core's SQL Server default decimal(18,2) applies.
                // Values with more than two decimal places are rounded on save.
                b.Property<decimal>("DTUPercentage");

                b.Property<int>("RowCount");

                b.Property<string>("Task")
                    .HasMaxLength(256);

                b.Property<DateTime>("TimeStamp");

                b.HasKey("Id")
                    .HasName("PK_IdentityAudit");

                b.ToTable("_IdentityAudit");
            });

            // IdentityLink has no surrogate id. A link is identified by instance plus source and
            // target hash keys, so the same source/target pair can exist once per provider
            // instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("SourceHashKey");

                b.Property<long>("TargetHashKey");

                b.Property<bool>("Enabled");

                // Same rowversion pattern as on Identity: concurrent updates of one link make the
                // later save fail with a concurrency exception instead of silently overwriting.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                b.Property<byte>("Type");

                b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                // LastModified leads, followed by Type and Enabled. Filters such as "changed since
                // X, of type T, enabled" can seek and then narrow within this index.
                b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                b.ToTable("IdentityLink");
            });

            // Keyed by instance and HashKey, so each hash appears at most once per provider
            // instance; a second insert with the same pair violates PK_IdentityLinkKey.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                // FQN and SyncState are required. Inserting a row with either set to null fails,
                // with EF validation or the database's NOT NULL constraint rejecting it.
                b.Property<string>("FQN")
                    .IsRequired()
                    .HasMaxLength(448);

                b.Property<byte[]>("SyncState")
                    .IsRequired();

                b.Property<byte>("Type");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityLinkKey");

                // The index starts with the same two columns as the primary key and then adds FQN
                // and Type, so a lookup by key can also read those two values from the index.
                b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                    .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                b.ToTable("IdentityLinkKey");
            });

            // IdentityLinkResult keeps both a source and a target instance id but keys only on the
            // source side plus the two hashes. It declares no relationships and no column renames,
            // so its columns keep their CLR property names, such as SourceProviderInstanceId.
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

                // The table name is plural, IdentityLinkResults, unlike the singular names used
                // for most other tables here.
                b.ToTable("IdentityLinkResults");
            });

            // One manager name per instance and hash pair. ManagerName has no length limit set, so
            // it maps to nvarchar(max) on SQL Server.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
            {
                b.Property<int>("ProviderInstanceId");

                b.Property<long>("HashKey");

                b.Property<string>("ManagerName");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityManagerResult");

                b.ToTable("IdentityManagerResults");
            });

            // Properties of an identity, stored as name/value rows. Name is part of the key, so an
            // identity (instance plus hash) holds at most one value per property name.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                b.Property<string>("Name")
                    .HasMaxLength(256);

                // A short integer column rather than a bool; the model places no range on it.
                b.Property<short>("CoreProperty");

                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                b.Property<int>("PropertyTypeId");

                b.Property<string>("Value")
                    .HasMaxLength(512);

                // Example: for instance 3 and hash 42, saving a second "Email" row fails on
                // PK_IdentityProperty, while a "Surname" row for the same instance and hash is
                // accepted.
                b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                // Serves reverse lookups: finding identities in an instance whose named property
                // has a given value. Value is limited to 512 characters, which keeps the index key
                // bounded.
                b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                b.ToTable("IdentityProperty");
            });

            // Each Provider belongs to a ProviderType through TypeId, which is stored in a column
            // named ProviderTypeID.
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

                // The unique index lets two providers share a name only if they have different
                // types. A second provider with the same type and name fails on
                // UX_SyncEngine_Provider_TypeId_Name.
                b.HasIndex("TypeId", "Name")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Provider_TypeId_Name");

                b.ToTable("Provider");
            });

            // A configured instance of a Provider. It carries a sync interval in minutes, a
            // nullable timestamp of the last sync and a free-length SyncState string.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // ActiveServerId is a concurrency token that the database does not generate, so
                // the application sets it. Example: two writers both read null and each tries to
                // set its own id. The first update matches and succeeds; the second finds no row
                // with the old value and fails with a concurrency exception.
                b.Property<int?>("ActiveServerId")
                    .IsConcurrencyToken()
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

                // Indexes Id together with ProviderId, even though Id alone is already the primary
                // key. Queries filtering on both columns can be answered from this index alone.
                b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                b.ToTable("ProviderInstance");
            });

            // Per-instance key/value settings with an identity surrogate key. ConfigKey is limited
            // to 50 characters, while ConfigValue is required and has no length limit.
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

                // Only one value per key per instance: inserting a second row with the same
                // ProviderInstanceId and ConfigKey violates the unique index, so changes must
                // update the existing row.
                b.HasIndex("ProviderInstanceId", "ConfigKey")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                b.ToTable("ProviderInstanceRuntimeConfig");
            });

            // ProviderObject lists the object kinds each provider type exposes. It is seeded with
            // explicit ids, which IDENTITY columns accept during seeding only because EF switches
            // IDENTITY_INSERT on around those inserts.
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

                // The 11 rows group by ProviderTypeId: ids 1–2 for type 1, 3–4 for type 2, 5–7 for
                // type 3, 8–9 for type 4 and 10–11 for type 5. Every type except 3 has exactly a
                // User and a Group; type 3 has a third object, Fsp.
                b.HasData(
                    new { Id = 1, Name = "User", ProviderTypeId = 1 },
                    new { Id = 2, Name = "Group", ProviderTypeId = 1 },
                    new { Id = 3, Name = "User", ProviderTypeId = 2 },
                    new { Id = 4, Name = "Group", ProviderTypeId = 2 },
                    new { Id = 5, Name = "User", ProviderTypeId = 3 },
                    new { Id = 6, Name = "Group", ProviderTypeId = 3 },
                    new { Id = 7, Name = "Fsp", ProviderTypeId = 3 },
                    new { Id = 8, Name = "User", ProviderTypeId = 4 },
                    new { Id = 9, Name = "Group", ProviderTypeId = 4 },
                    new { Id = 10, Name = "User", ProviderTypeId = 5 },
                    new { Id = 11, Name = "Group", ProviderTypeId = 5 });
            });

            // Declares the properties available on each ProviderObject. IsCore and
            // ComputedProperty are independent flags: each seeded computed property has IsCore
            // false.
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

                // There are 69 rows with ids 1–69, but they are listed by ProviderObjectId, not by
                // id. That is why ids 59 and 60 appear inside object 4's group. Every row uses
                // property type 17, which is System.String in the type table below. Objects 1, 2,
                // 4, 5, 6, 8, 9, 10 and 11 each have Name, Description, Email and DisplayName
                // marked IsCore.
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
                    new { Id = 59, ComputedProperty = false, IsCore = false, Name = "ObjectSID", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 60, ComputedProperty = true, IsCore = false, Name = "K2Sync|SPLoginName", ProviderObjectId = 4, ProviderObjectPropertyTypeId = 17 },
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
                    new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 61, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 62, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 63, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 64, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 65, ComputedProperty = false, IsCore = false, Name = "Manager", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 66, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 67, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 68, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 69, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 });
            });

            // Maps one ProviderObjectProperty to another. Both ids are part of the key, and the
            // relationship pass below ties only the target id to a property row.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.Property<int>("SourceProviderObjectPropertyId")
                    .HasColumnName("SourceProviderObjectPropertyID");

                b.Property<int>("TargetProviderObjectPropertyId")
                    .HasColumnName("TargetProviderObjectPropertyID");

                // The composite key makes each source/target pair unique. Because
                // SourceProviderObjectPropertyId leads, the key also serves lookups by source
                // alone.
                b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                    .HasName("PK_ProviderObjectPropertyMapping");

                // The key cannot seek by target alone, so this separate index covers reverse
                // lookups and the target foreign key.
                b.HasIndex("TargetProviderObjectPropertyId")
                    .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                b.ToTable("ProviderObjectPropertyMapping");

                // One source can map to several targets. Example: source 28, the computed property
                // on object 3, maps to 21 (UserPrincipalName on object 1) and to 43 (the computed
                // property on object 5). Target 48 (ObjectSID on object 6) is fed by two sources,
                // 59 and 49.
                b.HasData(
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                    new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                    new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 27 },
                    new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                    new { SourceProviderObjectPropertyId = 59, TargetProviderObjectPropertyId = 48 },
                    new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                    new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 });
            });

            // The type catalogue for properties. Unlike most other tables here, its Id is not
            // value-generated, so ids are always supplied explicitly.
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

                // Ids 0–18 are scalar types and ids 32–50 are list types, with 19–31 unused. Each
                // list id equals its element's scalar id plus 32; for example, System.Int32 is 7
                // and its list is 39. Id 32 pairs with System.Object at 0 and holds the
                // non-generic list name.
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

            // Root of the provider hierarchy: Provider and ProviderObject rows both point to a
            // ProviderType. The unique index on Type allows only one row per type name.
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

                // Four types are seeded with ids 1–4. ExecutingType stores an assembly-qualified
                // type name as a string of at most 255 characters; the model does not load or
                // check it.
                b.HasData(
                    new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                    new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                    new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                    new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" });
            });

            // Keyed by a Guid Id plus ConfigKey, and Id has no value generation, so callers must
            // provide the Guid. ConfigKey is not marked required but is still non-null, because
            // key columns always are.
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

            // One row per sync run, keyed by a long identity. SyncEnd and the three counts are
            // nullable, so a run row can exist before those values are known.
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

            // The second pass starts here and adds relationships to the entities declared above.
            // Every relationship below uses cascade delete. Deleting a ProviderInstance therefore
            // also removes its Identity, IdentityLink, IdentityLinkKey, IdentityProperty, runtime
            // config and run history rows.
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

            // IdentityProperty has two parents, a property type and a provider instance. Deleting
            // either parent removes the matching property rows.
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

            // Cascades chain: deleting a ProviderType deletes its Providers, which deletes their
            // ProviderInstances and, through them, all the per-instance data above.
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

            // Deleting a ProviderType also removes its ProviderObjects, and through the next block
            // their ProviderObjectProperty rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                    .WithMany("ProviderObjects")
                    .HasForeignKey("ProviderTypeId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // A property is removed when either its ProviderObject or its
            // ProviderObjectPropertyType is deleted. Deleting type 17 would therefore remove every
            // seeded property row.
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

            // Only the target side is a foreign key. Deleting a property removes the mappings that
            // point to it as a target, but mappings that use it as a source are untouched by these
            // rules.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                    .WithMany("Mappings")
                    .HasForeignKey("TargetProviderObjectPropertyId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Run history is removed together with its ProviderInstance.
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
