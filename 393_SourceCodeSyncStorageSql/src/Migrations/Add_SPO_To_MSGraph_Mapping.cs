/*
 * Adds two rows to the SyncEngine.ProviderObjectPropertyMapping seed data and removes them again
 * on rollback, so that the computed login-name properties of the "SharePoint" provider type map
 * onto properties of the "MSGraph" provider type. Up inserts the source→target pairs (28, 81) and
 * (60, 87), and Down deletes exactly those composite keys, so the two methods must be changed
 * together. BuildTargetModel describes the whole EF Core model as it stands once Up has run,
 * including every seeded row. The EF Core migration tooling compares against that model when the
 * next migration is added. No table, column or index changes here; only data does.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Models;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext. The Migration attribute
    /// supplies the id that EF Core records in its migrations history table. Pending migrations run
    /// in the sort order of these ids, and a migration counts as applied only when its id is in
    /// that table. Changing the id therefore makes an already-migrated database run Up a second
    /// time, and the duplicate key inserts would then fail.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20230413125618_Add_SPO_To_MSGraph_Mapping")]
    public class Add_SPO_To_MSGraph_Mapping :

        Migration
    {
        /// <summary>
        /// Runs two independent inserts into SyncEngine.ProviderObjectPropertyMapping. Neither
        /// depends on the other, so their order does not matter. Each row's target id must already
        /// exist in ProviderObjectProperty, because the model declares a foreign key from
        /// TargetProviderObjectPropertyID. The source column has no declared relationship in this
        /// model, so only the target side is checked by the database.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Property 28 is the computed login-name property of ProviderObject 3 ("User" of
            // provider type 2, "SharePoint"). Property 81 is "UserPrincipalName" on ProviderObject
            // 10 ("User" of type 5, "MSGraph"). This mirrors the existing pair (28, 21), which
            // targets "UserPrincipalName" on the type 1 user object. The MSGraph property ids sit
            // exactly 60 above their AzureAD counterparts: 21 + 60 = 81.
            migrationBuilder.InsertData(
               table: "ProviderObjectPropertyMapping",
               columns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
               values: new object[] { 28, 81 }, schema: "SyncEngine");

            // Property 60 is the computed login-name property of ProviderObject 4 ("Group" of type
            // 2). Property 87 is "ObjectId" on ProviderObject 11 ("Group" of type 5). This matches
            // the existing pair (60, 27) shifted by the same offset: 27 + 60 = 87. The pair
            // (Source, Target) is the table's primary key, so inserting a pair that already exists
            // fails the whole migration.
            migrationBuilder.InsertData(
                table: "ProviderObjectPropertyMapping",
                columns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                values: new object[] { 60, 87 }, schema: "SyncEngine");
        }

        /// <summary>
        /// Undoes Up by deleting the two rows by their full composite key. Every other mapping row
        /// is left untouched, including the older rows that share source 28 or 60, such as (28, 21)
        /// and (60, 27).
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both key columns are given because the primary key is the pair. A delete by source
            // id alone would also remove (28, 21) and (28, 43).
            migrationBuilder.DeleteData(
                table: "ProviderObjectPropertyMapping",
                keyColumns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                keyValues: new object[] { 28, 81 }, schema: "SyncEngine"
                );

            // The key values must match the values inserted in Up exactly. If Up is edited and
            // this row is not, rolling back leaves a stray row that the target model no longer
            // lists.
            migrationBuilder.DeleteData(
               table: "ProviderObjectPropertyMapping",
               keyColumns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
               keyValues: new object[] { 60, 87 }, schema: "SyncEngine"
                );
        }

        /// <summary>
        /// Describes every entity, key, index, relationship and seeded row as they are after this
        /// migration. EF Core's migration tooling diffs the live model against this description
        /// when the next migration is added. If this block disagrees with SyncEngineContext, the
        /// next migration will contain spurious changes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Every table below that names no schema of its own is placed in "SyncEngine". This
            // matches the schema argument passed to InsertData and DeleteData above. The
            // IdentityColumn strategy makes SQL Server IDENTITY the default way keys are
            // generated. The 128-character identifier limit bounds the names EF builds for keys
            // and indexes.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.14-servicing-32113")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Stores one synced identity per row. An identity belongs to a ProviderInstance
            // through ProviderInstanceID and is located by the HashKey and Type indexes. String
            // lengths are capped at 200 characters, except IdentifierNamePart at 255 and
            // Description at 1024.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                // The CLR property "Id" maps to the column "ID". Its value comes from the database
                // on insert, so new entities are saved without setting it and EF reads the value
                // back afterwards.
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

                // HashKey is a 64-bit value, and the ProviderInstanceID/HashKey/Type index below
                // is built over it. ManagerHashKey is nullable, so an identity with no manager
                // stores NULL there.
                b.Property<long>("HashKey");

                b.Property<string>("IdentifierNamePart")
                    .HasMaxLength(255);

                b.Property<string>("Key")
                    .HasMaxLength(200);

                // LastModified is filled by the database on both insert and update, so EF reads it
                // back after each save. Because it is a concurrency token, EF adds its original
                // value to the WHERE clause of updates and deletes. If another writer changed the
                // row in the meantime, no row matches and SaveChanges raises a concurrency
                // exception instead of overwriting that change.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                // LastModifiedDateOffset is an ordinary column kept next to the database-generated
                // LastModified bytes. Nothing in this model generates it, so code writing the
                // entity must set it.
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

                // The index leads with LastModified and then Type. Queries that filter on that
                // value, optionally narrowed by Type, can use it.
                b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                // The index covers the columns that identify an identity within an instance:
                // ProviderInstanceID, HashKey and Type. It is not marked unique, so the database
                // itself allows duplicate triples.
                b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                b.ToTable("Identity");
            });

            // Stores audit rows in a table whose name starts with an underscore. No relationship
            // or index is declared apart from the identity primary key. DTUPercentage is a decimal
            // with no precision set here, so the provider's default precision applies.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // The two DateTime columns carry no offset, unlike the DateTimeOffset columns used
                // elsewhere in this model.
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

            // Stores a link between two identities of the same ProviderInstance, given by the
            // source and target hash keys. It uses the same LastModified concurrency scheme as
            // Identity.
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

                // The composite key allows one row per instance, source hash and target hash.
                // Storing the same link twice within an instance fails, but the same pair may
                // exist under different instances.
                b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                // The index covers LastModified, Type and Enabled, which suits queries that filter
                // on all three of these columns.
                b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                b.ToTable("IdentityLink");
            });

            // Stores per-instance data keyed by hash. FQN and SyncState are both required, so
            // inserting a row with either set to null fails. FQN is capped at 448 characters.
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

                // Only one row may exist per (ProviderInstanceID, HashKey). The wider index below
                // adds FQN and Type so that lookups by all four values can use it.
                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityLinkKey");

                b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                    .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                b.ToTable("IdentityLinkKey");
            });

            // Mapped to the table "IdentityLinkResults". It carries both a source and a target
            // instance id but declares no foreign keys or indexes. Rows here are therefore not
            // removed by the cascade deletes that clean up ProviderInstance children.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
            {
                b.Property<int>("SourceProviderInstanceId");

                b.Property<long>("SourceHashKey");

                b.Property<long>("TargetHashKey");

                b.Property<bool>("Enabled");

                b.Property<byte[]>("LastModified");

                b.Property<int>("TargetProviderInstanceId");

                b.Property<byte>("Type");

                // The key omits TargetProviderInstanceId. Two rows that differ only in target
                // instance would collide.
                b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLinkResult");

                b.ToTable("IdentityLinkResults");
            });

            // Mapped to "IdentityManagerResults" and keyed by instance plus hash. It has no
            // relationships, and ManagerName has no length limit.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
            {
                b.Property<int>("ProviderInstanceId");

                b.Property<long>("HashKey");

                b.Property<string>("ManagerName");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityManagerResult");

                b.ToTable("IdentityManagerResults");
            });

            // Stores one named property value per identity. Each row points at both its
            // ProviderInstance and a ProviderObjectPropertyType through PropertyTypeId.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                // Name is capped at 256 characters and Value at 512. Name is also part of the
                // primary key, so writing a value longer than 512 characters fails at the
                // database.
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

                // A given identity (instance plus hash) may hold each property name once. Saving a
                // second "Email" for the same identity violates this key.
                b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                // The index starts with instance and name and ends with value. It supports finding
                // identities whose named property has a given value within one instance.
                b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                b.ToTable("IdentityProperty");
            });

            // Each Provider belongs to a ProviderType through the column ProviderTypeID, named
            // here as TypeId. Name is required and capped at 50 characters.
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

                // The unique index allows a given name only once per provider type. Two providers
                // called the same under different types are allowed.
                b.HasIndex("TypeId", "Name")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Provider_TypeId_Name");

                b.ToTable("Provider");
            });

            // A configured instance of a Provider. Name is required and capped at 255 characters.
            // The rest is schedule and state: an interval in minutes, an optional last-sync time,
            // and an unbounded SyncState string.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // ActiveServerID is nullable and acts as a concurrency token. An update that
                // changes it succeeds only if the value has not changed since it was read. When
                // two writers set it at the same time, the second gets a concurrency exception.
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

                // The index on (ID, ProviderID) starts with the primary key column, so an equality
                // lookup on ID already finds at most one row. ProviderID has its own index for
                // lookups by provider.
                b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                b.ToTable("ProviderInstance");
            });

            // Stores key/value settings per ProviderInstance. ConfigValue is required, while
            // ConfigKey is limited to 50 characters.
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

                // The unique index allows each key only once per instance. Adding a second row
                // with the same ConfigKey for an instance fails rather than replacing the first;
                // the index name uses "Name" for the ConfigKey column.
                b.HasIndex("ProviderInstanceId", "ConfigKey")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                b.ToTable("ProviderInstanceRuntimeConfig");
            });

            // Lists the object kinds each provider type handles. ID is an identity column, but the
            // seed rows below supply explicit values.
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

                // There are 11 rows. Each of provider types 1 to 5 gets a "User" and a "Group",
                // and type 3 also gets "Fsp". Property seeds and mapping rows refer to these ids,
                // so renumbering them would break those references.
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
                    new { Id = 11, Name = "Group", ProviderTypeId = 5 }
                    );
            });

            // Describes the properties each ProviderObject exposes. IsCore and ComputedProperty
            // are flags, and ProviderObjectPropertyTypeID points at the value type table.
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

                // Every seeded property uses type id 17 ("System.String"). The rows are not in id
                // order: 59 and 60 belong to object 4 but are listed before 34, which has no
                // effect because every key is explicit. Object 10 repeats object 1's property list
                // and object 11 repeats object 2's, each with ids 60 higher; for example, 21
                // "UserPrincipalName" corresponds to 81. The computed properties are 28, 43 and
                // 60.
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
                    new { Id = 66, ComputedProperty = false, IsCore = false, Name = "ID", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 67, ComputedProperty = false, IsCore = false, Name = "ObjectId", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 68, ComputedProperty = false, IsCore = false, Name = "ObjectSID", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 69, ComputedProperty = false, IsCore = false, Name = "GroupID", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 70, ComputedProperty = false, IsCore = false, Name = "FaxNumber", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 71, ComputedProperty = false, IsCore = false, Name = "GivenName", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 72, ComputedProperty = false, IsCore = false, Name = "Surname", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 73, ComputedProperty = false, IsCore = false, Name = "City", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 74, ComputedProperty = false, IsCore = false, Name = "Country", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 75, ComputedProperty = false, IsCore = false, Name = "Department", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 76, ComputedProperty = false, IsCore = false, Name = "JobTitle", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 77, ComputedProperty = false, IsCore = false, Name = "PostalCode", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 78, ComputedProperty = false, IsCore = false, Name = "State", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 79, ComputedProperty = false, IsCore = false, Name = "StreetAddress", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 80, ComputedProperty = false, IsCore = false, Name = "TelephoneNumber", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 81, ComputedProperty = false, IsCore = false, Name = "UserPrincipalName", ProviderObjectId = 10, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 82, ComputedProperty = false, IsCore = true, Name = "Name", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 83, ComputedProperty = false, IsCore = true, Name = "Description", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 84, ComputedProperty = false, IsCore = true, Name = "Email", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 85, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 86, ComputedProperty = false, IsCore = false, Name = "ID", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 },
                    new { Id = 87, ComputedProperty = false, IsCore = false, Name = "ObjectId", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 }
                    );
            });

            // Maps a source property to a target property, one row per pair, which is how one
            // source property can feed several targets. The rows are pure id pairs with no extra
            // columns.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.Property<int>("SourceProviderObjectPropertyId")
                    .HasColumnName("SourceProviderObjectPropertyID");

                b.Property<int>("TargetProviderObjectPropertyId")
                    .HasColumnName("TargetProviderObjectPropertyID");

                // The pair is the whole key, so the same mapping cannot be stored twice. Source 28
                // can still appear with targets 21, 43 and 81 because each pair differs.
                b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                    .HasName("PK_ProviderObjectPropertyMapping");

                // Only the target column gets a separate index. Lookups by source use the leading
                // column of the primary key instead.
                b.HasIndex("TargetProviderObjectPropertyId")
                    .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                b.ToTable("ProviderObjectPropertyMapping");

                // This must list exactly the rows the database holds once Up has run. The first
                // six rows come from earlier seeding, and the last two are the ones inserted in
                // Up. Removing a pair here without a matching migration makes the next migration
                // emit a DeleteData for it.
                b.HasData(
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                    new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 27 },
                    new { SourceProviderObjectPropertyId = 59, TargetProviderObjectPropertyId = 48 },
                    new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                    new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 },
                    new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 81 },
                    new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 87 }
                    );
            });

            // Names the .NET type of a property value. Unlike most keys here, ID is not generated,
            // so every row carries its own explicit id and 0 is a valid key.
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

                // Scalar types use ids 0 to 18. The generic list types use 32 plus the id of their
                // element type. For example, "System.Guid" is 18 and IList<System.Guid> is 32 + 18
                // = 50, and Boolean 1 becomes 33. Ids 19 to 31 are unused.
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

            // Provider types are keyed by a unique Type string. Each row stores in ExecutingType
            // an assembly-qualified .NET type name, capped at 255 characters.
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

                // Five types are seeded, with ids 1 to 5 matching the ProviderTypeId values used
                // by the ProviderObject seed above. Type 2 is "SharePoint" and type 5 is
                // "MSGraph", which are the two types this migration links.
                b.HasData(
                    new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                    new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                    new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                    new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" },
                    new { Id = 5, ExecutingType = "SourceCode.Sync.Providers.MSGraph.IdentityProvider, SourceCode.Sync.Providers.MSGraph, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "MSGraph" }
                    );
            });

            // The key is a Guid plus ConfigKey, so each Guid can hold many keys. ConfigKey has no
            // IsRequired call but is non-nullable anyway, because key columns cannot be null.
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

            // Records one sync run per row, with a 64-bit identity key. SyncEnd and the three
            // counts are nullable, so a run can be stored before these values are known.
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

            // From here on the blocks only add relationships, re-opening entities already
            // configured above. Every relationship uses cascade delete. Deleting a
            // ProviderInstance therefore removes its Identity, IdentityLink, IdentityLinkKey,
            // IdentityProperty, RuntimeConfig and RunHistory rows.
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

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
            {
                // IdentityProperty has two cascading parents. Deleting a
                // ProviderObjectPropertyType row removes every IdentityProperty of that type
                // across all instances.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                    .WithMany("IdentityProperties")
                    .HasForeignKey("PropertyTypeId")
                    .OnDelete(DeleteBehavior.Cascade);

                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("IdentityProperties")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // Cascades chain through the type hierarchy. Deleting a ProviderType removes its
            // Providers, then their ProviderInstances, then those instances' children.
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

            // Each property cascades from both its ProviderObject and its value type. Deleting
            // ProviderObject 10, for example, removes properties 61 to 81, along with mapping rows
            // that target them such as (28, 81).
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

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                // Only the target property is modelled as a relationship ("TargetProperty",
                // collected as "Mappings"). Deleting a target property deletes its mapping rows.
                // The source column has no foreign key in this model, so deleting a source
                // property leaves its mapping rows in place.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                    .WithMany("Mappings")
                    .HasForeignKey("TargetProviderObjectPropertyId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            // RunHistory rows go with their ProviderInstance. The ProviderInstanceId index
            // declared above serves this foreign key.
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
