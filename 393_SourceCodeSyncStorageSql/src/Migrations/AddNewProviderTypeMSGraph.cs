/*
 * Registers a fifth provider type, MSGraph, in the SyncEngine.ProviderType lookup table, and
 * describes the full sync storage model as it stands once that row exists. Up inserts the row with
 * the fixed ID 5, and Down deletes it by that same key, so the two mirror each other and the key
 * must be free before Up runs. BuildTargetModel does not change the database; EF Core reads it as
 * this migration's target model, and its ProviderType seed already includes the row Up adds. That
 * model first declares each table's columns, keys, indexes and seed rows, then a second pass adds
 * the foreign keys, every one with cascade delete.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// Binds the migration to SyncEngineContext. EF Core sorts migrations by the ID in the
    /// Migration attribute and records that ID in its history table once Up has run, so renaming it
    /// makes an applied migration look pending.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20210604132729_AddNewProviderTypeMSGraph")]
    public class AddNewProviderTypeMSGraph : Migration
    {
        /// <summary>
        /// Up creates no tables, so it relies on ProviderType already existing in the SyncEngine
        /// schema. The ID is given explicitly as 5 instead of being left to the identity column,
        /// because Down and the seed data in BuildTargetModel both refer to that exact key. The
        /// insert fails if ID 5 is already taken (PK_ProviderType), or if any row already has Type
        /// "MSGraph", since UX_SyncEngine_ProviderType_Type is unique.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Values line up with the columns array by position. ID gets 5, ExecutingType gets the
            // assembly-qualified name (135 characters, within the model's 255 limit), and Type
            // gets "MSGraph" (7 characters, within 50). Reordering one array without the other
            // would write values into the wrong columns.
            migrationBuilder.InsertData(
                table: "ProviderType",
                schema: "SyncEngine",
                columns: new[] { "ID", "ExecutingType", "Type" },
                values: new object[] { 5, "SourceCode.Sync.Providers.MSGraph.IdentityProvider, SourceCode.Sync.Providers.MSGraph, Culture=neutral, PublicKeyToken=c323d472a7df518e", "MSGraph" });
        }

        /// <summary>
        /// Reverses Up by removing the ProviderType row whose ID is 5. It matches on the key alone,
        /// so the row goes even if its Type or ExecutingType were edited after Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Provider.TypeId and ProviderObject.ProviderTypeId reference ProviderType with
            // cascade delete in this model. Where the database carries those foreign keys, this
            // delete also removes every Provider and ProviderObject of type 5. Through
            // ProviderInstance it then removes those providers' identities, links, link keys,
            // properties, runtime configs and run history.
            migrationBuilder.DeleteData(
                table: "ProviderType",
                schema: "SyncEngine",
                keyColumn: "ID",
                keyValue: 5);
        }

        /// <summary>
        /// Builds the model this migration leads to, for EF Core to use when it works with the
        /// migration; nothing in it is executed as DDL.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // SyncEngine becomes the schema of every table below, matching the schema Up and Down
            // name explicitly. Index names such as
            // IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type must stay within
            // the 128-character identifier limit. Keys marked as generated on add become SQL
            // Server identity columns.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.14-servicing-32113")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // One row per synced identity. It has a surrogate identity key, and its lookup columns
            // are ProviderInstanceID, HashKey and Type. Its text columns carry explicit limits,
            // for example 1024 for Description and 200 for Email.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // The database assigns ID on insert, so new entities leave it at 0 and EF Core
                    // reads the assigned value back after SaveChanges.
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

                    // HashKey is a required 64-bit value; together with ProviderInstanceId it is
                    // also the key of IdentityLinkKey and IdentityProperty.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // Assigned by the database on every insert and update, and used as a
                    // concurrency token. EF Core puts the value it last read into the WHERE clause
                    // of updates and deletes. If another writer changed the row in between,
                    // SaveChanges throws a concurrency exception instead of overwriting that
                    // change.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // An ordinary column that the application sets; unlike LastModified it is
                    // neither generated nor compared on update.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Nullable, unlike HashKey, so an Identity row can be stored with no value
                    // here.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // The ProviderInstanceId property maps to the ProviderInstanceID column, and a
                    // foreign key to ProviderInstance is declared in the relationship pass further
                    // down.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are stored as single bytes, so each column holds values 0 to
                    // 255.
                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // Pairs the database-maintained LastModified value with Type, so queries that
                    // range over LastModified and filter on Type can seek the index.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // The index is not unique: it speeds lookups by instance, hash key and type,
                    // but it does not enforce one row per combination.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // Stored in _IdentityAudit, with its own identity key and no foreign keys, so none of
            // the cascades below ever remove audit rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DTU End Date
                    b.Property<DateTime>("DTUEndTime");

                    // Unit of DTU used
                    b.Property<decimal>("DTUPercentage");

                    // Number of Rows
                    b.Property<int>("RowCount");

                    // Task is capped at 256 characters, and SQL Server rejects a longer value on
                    // insert or update.
                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    // DTU Run timeline
                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // A link is keyed by instance plus the source and target hash keys, so a given pair
            // can be linked once per provider instance. The hash keys have no foreign key to
            // Identity, so deleting an Identity does not cascade to its links; only deleting the
            // ProviderInstance does.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // SourceHashKey and TargetHashKey are both part of the key, so neither can be
                    // null.
                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Same concurrency behaviour as Identity.LastModified: generated on every
                    // write and checked on update.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // Covers change scans that range over LastModified and filter on Type and
                    // Enabled.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // Keyed by instance and hash key, so each hash key appears at most once per instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // FQN is required and limited to 448 characters, so saving a row with a null
                    // FQN fails.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    // SyncState is a required byte array with no length limit.
                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // Repeats the primary key columns and adds FQN and Type, so a lookup by
                    // instance and hash key can read those two values from the index alone.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Unlike IdentityLink, this table stores source and target instances in separate
            // columns, and its key uses only the source instance plus both hash keys. It has no
            // foreign keys, and none of its columns are generated or concurrency-checked, so
            // LastModified here is a plain byte array column.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<byte[]>("LastModified");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    // A given source instance and hash-key pair can appear once, whatever
                    // TargetProviderInstanceId it carries.
                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // Holds one ManagerName, with no length limit, per instance and hash key, and declares
            // no foreign keys. Its ProviderInstanceId keeps the default column name instead of the
            // ProviderInstanceID mapping used elsewhere.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // One value per named property of an identity. Because the key is instance, hash key
            // and Name, writing the same name twice for one identity conflicts instead of adding a
            // second row.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Name is part of the primary key, so although only a 256-character limit is
                    // set, it cannot be null.
                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    // Defines which Core Property this this references
                    b.Property<short>("CoreProperty");

                    // Same database-generated concurrency token as the other LastModified columns.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Refers to ProviderObjectPropertyType.ID, for example 17 for System.String,
                    // through the relationship declared further down.
                    b.Property<int>("PropertyTypeId");

                    // Value is limited to 512 characters and may be null.
                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // Supports finding identities within one instance by a property name and
                    // value.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // A configured provider of one ProviderType; it has an identity key, a required Name
            // of up to 50 characters and an Enabled flag.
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

                    // The TypeId property is stored in the ProviderTypeID column.
                    b.Property<int>("TypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // Unique on type and name. Two providers of type 1 cannot both be named
                    // "Main", but a type 1 provider and a type 3 provider can.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // A running instance of a Provider. Most other sync tables hang off it, and deleting
            // it cascades to them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Nullable and a concurrency token, so an update that sets it succeeds only if
                    // the stored value is still what this context read. When two servers write it
                    // from the same starting value, the second SaveChanges throws instead of
                    // replacing the first.
                    b.Property<int?>("ActiveServerId")
                        .IsConcurrencyToken()
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    // LastSyncDateOffset is nullable, unlike the LastModifiedDateOffset columns
                    // elsewhere.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    // Name of Provider Instance
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    // The ProviderId property maps to the ProviderID column, which the
                    // single-column index below covers.
                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    // A plain integer with no generation, so the application supplies the interval
                    // on every insert.
                    b.Property<int>("SyncIntervalMinutes");

                    // Stores Sync watermarks (Timestamps, Memeberships etc) for replay instead of full syncs.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // This index repeats the primary key column ID together with ProviderId. A
                    // query filtering on both can be answered from the index, while the
                    // single-column ProviderId index above serves lookups by provider alone.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Key-value settings per provider instance. ConfigValue is required with no length
            // limit.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ConfigKey is required and capped at 50 characters.
                    b.Property<string>("ConfigKey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstanceRuntimeConfig");

                    // Unique per instance: instance 7 can hold ConfigKey "X" once, and a second
                    // insert of the same pair fails.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // The kinds of object a provider type exposes, each with its own identity key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Name of the Object e.g. Group, User
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Provider type associated with the object.
                    b.Property<int>("ProviderTypeId")
                        .HasColumnName("ProviderTypeID");

                    // The surrogate ID is the only key; nothing here prevents two objects of one
                    // type from sharing a Name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderObject");

                    b.HasIndex("ProviderTypeId")
                        .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // Seed rows for provider types 1 to 4, giving IDs 1 to 9. Each type gets a
                    // User and a Group object, and type 3 also gets Fsp. The
                    // ProviderObjectProperty seed refers to these IDs, so changing one here
                    // changes which object a property belongs to.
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

            // Properties declared on each ProviderObject, each tied to a property type; rows are
            // keyed by an identity ID.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Computed Property will want any updates done by this sync engine
                    b.Property<bool>("ComputedProperty");

                    // IsCore is true exactly on the Name, Description, Email and DisplayName rows
                    // in the seed data below, and false on every other row.
                    b.Property<bool>("IsCore");

                    // Name of the property
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // ProviderObject this property belongs to
                    b.Property<int>("ProviderObjectId")
                        .HasColumnName("ProviderObjectID");

                    // Type of the property e.g. DateTimeOffset, System.String etc
                    b.Property<int>("ProviderObjectPropertyTypeId")
                        .HasColumnName("ProviderObjectPropertyTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectProperty");

                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // Every seeded property has ProviderObjectPropertyTypeId 17, which the
                    // ProviderObjectPropertyType seed maps to System.String. IDs are explicit and
                    // need not follow the listing order, so 59 and 60 sit among the object 4 rows.
                    // Tracing 43: it belongs to object 5, the User object of provider type 3 (AD).
                    // It is one of three rows, with 28 and 60, that have ComputedProperty true and
                    // a name containing a pipe.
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
                        new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 }
                    );
                });

            // Each row pairs a source property with a target property, and the pair itself is the
            // key. One source can map to several targets, but the same pair cannot appear twice.
            // Only the target column is declared as a foreign key, further down, so deleting a
            // property cascades to mappings that target it but not to those that use it as source.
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

                    // Source 28, the computed property of the SharePoint User object (object 3),
                    // maps to 21, UserPrincipalName on the AzureAD User, and to 43, the computed
                    // property of the AD User. Source 49, ObjectSID on the AD Fsp object, maps to
                    // 40 and 48, the ObjectSID properties of the AD User and AD Group.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 27 },
                        new { SourceProviderObjectPropertyId = 59, TargetProviderObjectPropertyId = 48 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            // ID has no value generation, so each type's ID is fixed by the seed rows and any
            // insert must supply it.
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

                    // Scalar types take IDs 0 to 18 and list types take 32 to 50, each list ID
                    // being its element's ID plus 32. For example, 17 System.String pairs with 49,
                    // its IList, and 1 System.Boolean with 33. 0 System.Object pairs with 32, the
                    // non-generic list. IDs 19 to 31 are unused.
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

            // Registered provider kinds; ExecutingType holds the type name each kind runs, per the
            // existing comment below.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Providers full name. NameSpace.Provider, Assembly
                    b.Property<string>("ExecutingType")
                        .HasMaxLength(255);

                    // Type is the lookup label, and the unique index below lets each label be
                    // registered only once, whatever its ID.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // ID is an identity column, yet the seed rows give IDs 1 to 5 explicitly, and
                    // the ProviderObject seed relies on 1 to 4 by value. The row with ID 5 carries
                    // the same values that Up inserts, so this model matches the database after
                    // Up.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" },
                        new { Id = 5, ExecutingType = "SourceCode.Sync.Providers.MSGraph.IdentityProvider, SourceCode.Sync.Providers.MSGraph, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "MSGraph" }
                    );
                });

            // Keyed by a Guid supplied by the caller and a ConfigKey together, so one Guid can
            // hold many settings, one per key; neither part is generated. Because ConfigKey is
            // part of the key, it cannot be null even though only ConfigValue is marked required.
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

            // One row per sync run, keyed by a long identity ID, unlike the int identity keys
            // elsewhere. SyncEnd and the three counts are nullable while SyncStart is not, so a
            // row can be stored before a run finishes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo");

                    // Number of identities involved in half sync
                    b.Property<int?>("IdentityCount");

                    // LinkCount is nullable, like the other counts.
                    b.Property<int?>("LinkCount");

                    // Number of attribute involed in half sync
                    b.Property<int?>("PropertyCount");

                    // Provider Instance this history entry affects
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // RunStatus is a single byte, holding values 0 to 255.
                    b.Property<byte>("RunStatus");

                    // Time Sync ended
                    b.Property<DateTimeOffset?>("SyncEnd");

                    // Time Sync Started
                    b.Property<DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    // Indexes the foreign key so that listing, or cascade-deleting, the history of
                    // one instance can seek instead of scanning.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // The second pass over the entities adds only relationships. Every foreign key uses
            // cascade delete, forming chains such as ProviderType to Provider to ProviderInstance
            // to Identity, so removing a row near the top removes everything beneath it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Identity.ProviderInstanceId must match an existing ProviderInstance ID, and
                    // deleting that instance deletes its identities.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    // Links are deleted with their provider instance, not with the identities
                    // whose hash keys they hold.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    // Link keys, including their required FQN and SyncState, go when the instance
                    // goes.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    // IdentityProperty has two cascading parents, so deleting either its
                    // ProviderObjectPropertyType or its ProviderInstance removes the property row.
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
                    // The ProviderTypeID column points at ProviderType.ID; this is the path by
                    // which Down's delete of type 5 reaches providers of that type.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    // Deleting a provider deletes its instances and, through the relationships
                    // above, their identities, links, link keys and properties.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    // Runtime config rows are removed together with their instance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    // ProviderObject rows belong to a ProviderType; the seeded objects 1 to 9
                    // reference types 1 to 4.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    // A property is deleted with its ProviderObject, and likewise with its
                    // property type. Because every seeded property uses type 17, deleting type 17
                    // would remove all of them.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    // Deleting property 21, for example, removes the mapping from 28 to 21, while
                    // the mapping from 28 to 43 remains.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    // Run history is deleted with its provider instance, so no history rows remain
                    // for a removed instance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
