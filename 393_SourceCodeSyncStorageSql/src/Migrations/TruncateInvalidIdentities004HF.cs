/*
 * Defines an Entity Framework Core migration for SyncEngineContext. Its Up step queues one custom
 * operation: if the HostServer.UpdateHistory object exists, a ResetSyncEngineOperation with the
 * ResetWaterMarkAndTruncateTable action is attached. That reset carries a SQL condition that looks
 * for any of four listed update names in that table. Down adds nothing. BuildTargetModel records
 * the whole model as it stands once this migration is applied: the tables in the SyncEngine
 * schema, their keys and indexes, the seeded lookup rows, and cascade-delete relationships rooted
 * at ProviderType, Provider, ProviderInstance, ProviderObject, ProviderObjectProperty and
 * ProviderObjectPropertyType.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to SyncEngineContext, so the migrator only
    /// applies it for that context. EF Core sorts the context's migrations by the Migration
    /// attribute's id and stores that id in the migrations history table once the migration has
    /// run. Renaming the id therefore makes a database that already ran this migration see it as
    /// pending again.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190731060524_TruncateInvalidIdentities004HF")]
    public class TruncateInvalidIdentities004HF : Migration
    {
        /// <summary>
        /// Makes no schema change of its own and queues exactly one entry on
        /// migrationBuilder.Operations, which EF Core processes in list order when the migration is
        /// applied or scripted. Both operation types come from
        /// SourceCode.Sync.Storage.Sql.Migrations.Operations, not from EF Core's built-in operation
        /// set.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The outer operation names HostServer.UpdateHistory, a schema other than the
            // SyncEngine default used below, and wraps the reset as its Operation.
            // ConditionStatement is a T-SQL boolean: EXISTS (SELECT TOP 1 ...) becomes true as
            // soon as one row has an UpdateName equal to one of the four listed strings. It is
            // false on an empty table or when nothing matches. IN compares whole values under the
            // column's collation, so a name with extra spaces or different punctuation does not
            // count.
            migrationBuilder.Operations.Add(new IfObjectExistsOperation
            {
                Name = "UpdateHistory",
                Schema = "HostServer",
                Operation = new ResetSyncEngineOperation
                {
                    Action = ResetSyncEngineOperation.ResetAction.ResetWaterMarkAndTruncateTable,
                    ConditionStatement = @"EXISTS (SELECT TOP 1 [UpdateName]
                                                    FROM [HostServer].[UpdateHistory]
                                                    WHERE UpdateName IN ('CALRELIO Five (5.3) FP10'
                                                                        ,'CALRELIO Five (5.3) FP11'
                                                                        ,'CALRELIO Five (5.3) FP12'
                                                                        ,'CALRELIO Five (5.3) FP13'
                                                                        ))"
                }
            });
        }

        /// <summary>
        /// Left empty, so rolling the database back past this migration emits no SQL for it.
        /// Anything Up changed is not restored. Applying the migration again afterwards re-runs the
        /// queued operation and its condition.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// Describes the full model after this migration. EF Core reads it through the migration's
        /// TargetModel, not from the live DbContext. Every entity type name, table, column, key and
        /// index name here is therefore a fixed string literal and does not follow later renames in
        /// the model classes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.8-servicing-32085")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // One row per synced identity, keyed by a database-generated ID. Lookups by instance,
            // hash and type go through the third index below. That index is not unique, so this
            // model does not itself stop two rows from sharing the same ProviderInstanceId,
            // HashKey and Type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // ValueGeneratedOnAdd with the IDENTITY annotation means inserts leave ID to
                    // SQL Server and EF reads the generated value back. The property is Id, but
                    // the column is spelled ID.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Description, DisplayName, Email, Name and Key are optional strings, capped
                    // at 1024, 200, 200, 200 and 200 characters respectively. Name, Description,
                    // Email and DisplayName are the same four names that the
                    // ProviderObjectProperty seed marks IsCore.
                    b.Property<string>("Description")
                        .HasMaxLength(1024);

                    b.Property<string>("DisplayName")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasMaxLength(200);

                    // HashKey is a required long. ManagerHashKey below has the same type but is
                    // nullable, so an identity can lack a manager value while it can never lack
                    // its own hash.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // Configured as a concurrency token that the database regenerates on every
                    // insert and update. EF adds its original value to the WHERE clause of each
                    // update. If another writer changed the row since it was read, the update
                    // matches no rows and SaveChanges throws a concurrency exception instead of
                    // overwriting.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // A plain DateTimeOffset with no value generation, so unlike LastModified it
                    // holds only what the application writes.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // Foreign key to ProviderInstance, set up in the relationship blocks near the
                    // end of this method, and stored in column ProviderInstanceID.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are single bytes, so each holds 0 to 255. Type also appears
                    // in two of the indexes below.
                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                    .HasName("PK_Identity");

                    // Leading with LastModified lets queries that range over or order by that
                    // value seek the index, with Type narrowing the result, instead of scanning
                    // the table.
                    b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // Non-unique, so a repeated (ProviderInstanceId, HashKey, Type) is allowed by
                    // the schema. The index only speeds up lookups by that combination.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // Maps to _IdentityAudit with its own IDENTITY ID and takes part in no relationship in
            // this model. Each row stands alone with a task name of up to 256 characters, a row
            // count, a DTU percentage, a DTU end time and a timestamp, all required.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DTUEndTime");

                    // No precision is configured for this decimal, so the provider's default
                    // decimal column type applies.
                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                    .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // One row per link inside a provider instance. The composite key of
            // ProviderInstanceId, SourceHashKey and TargetHashKey allows each source hash to point
            // at many targets. For example, (1, 10, 20) and (1, 10, 21) can coexist, but inserting
            // (1, 10, 20) twice fails on PK_IdentityLink.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    // Enabled is a required bool and the last column of the LastModified index
                    // below, so change scans can also filter by enabled state.
                    b.Property<bool>("Enabled");

                    // Same database-generated concurrency token pattern as Identity.LastModified,
                    // so a stale update of a link row raises a concurrency exception.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                    // Supports reading links changed after a given LastModified value, narrowed by
                    // Type and Enabled, without touching the clustered key.
                    b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // At most one key row per hash per provider instance. FQN (up to 448 characters) and
            // SyncState are both required, so saving either as null fails.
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

                    // Repeats the key columns and adds FQN and Type. A lookup that also filters on
                    // FQN and Type can be answered from the index alone.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                    .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Unlike IdentityLink, this entity has no column renames, no concurrency token and no
            // relationship. LastModified is a plain byte[] that EF writes like any other value.
            // Column names equal the property names, so this table uses SourceProviderInstanceId
            // rather than an ...ID spelling. The key is source instance, source hash and target
            // hash, so each source pair holds one row per target hash.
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

            // One row per (ProviderInstanceId, HashKey) in IdentityManagerResults. ManagerName is
            // optional with no maximum length set. Like IdentityLinkResult, it has no foreign key,
            // so its rows are not removed by any cascade in this model.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // Name-value properties of one identity, addressed by instance and hash. The composite
            // key allows, for example, instance 3 and hash 42 to have one Email row and one City
            // row, but never two Email rows. Name is limited to 256 characters and Value to 512.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    // CoreProperty is a required short, separate from the IsCore flag that
                    // ProviderObjectProperty carries.
                    b.Property<short>("CoreProperty");

                    // Database-generated concurrency token again, so concurrent edits of the same
                    // property row are detected rather than silently overwritten.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Foreign key to ProviderObjectPropertyType. With the seed below, 17 refers to
                    // the System.String row and 49 to the list of strings.
                    b.Property<int>("PropertyTypeId");

                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                    // Indexes the type foreign key so that cascading deletes and joins from
                    // ProviderObjectPropertyType do not scan this table.
                    b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // Supports finding identities in an instance by a property name and value,
                    // such as every row whose Email equals a given address. It is not unique, so
                    // several identities may share a value.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // A configured provider of a given ProviderType (column ProviderTypeID) with a
            // required name of up to 50 characters and an enabled flag.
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

                    // Unique across type and name, so two providers of different types may both be
                    // called "Main", but a second "Main" of the same type is rejected by the
                    // database.
                    b.HasIndex("TypeId", "Name")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // A runnable instance of a Provider. Identities, links, link keys, properties, runtime
            // configs and run history all hang off it through cascading foreign keys.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // A nullable concurrency token without value generation. EF puts the value it
                    // originally read into the WHERE clause of each update. If two writers both
                    // read NULL and both try to set their own server, the second update finds no
                    // matching row and throws a concurrency exception.
                    b.Property<int?>("ActiveServerId")
                        .IsConcurrencyToken()
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    // Nullable, so an instance can exist with no last-sync value recorded.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    // SyncIntervalMinutes is a required int. The model sets no lower or upper
                    // bound, so zero or negative values are accepted by the schema.
                    b.Property<int>("SyncIntervalMinutes");

                    // Here SyncState is an optional string of unlimited length, unlike the
                    // required byte[] SyncState on IdentityLinkKey.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                    .HasName("PK_ProviderInstance");

                    // Indexes the Provider foreign key for joins and cascading deletes from
                    // Provider.
                    b.HasIndex("ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // The composite (Id, ProviderId) index comes in addition to the primary key on
                    // Id. A query selecting both columns by Id can then be served from the index.
                    b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Key-value settings per provider instance, with its own IDENTITY ID. ConfigKey (up to
            // 50 characters) and ConfigValue are both required.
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

                    // Allows each key only once per instance. Instance 5 may have one "Timeout"
                    // row and instance 6 another, but a second "Timeout" for instance 5 fails. The
                    // index name ends in _Name, yet the column it covers is ConfigKey.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // The object kinds a ProviderType exposes, each with a name of up to 50 characters. Id
            // is IDENTITY, but the rows below are seeded with explicit values.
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

                    // HasData rows are part of the model, so EF Core emits insert, update or
                    // delete statements for them whenever they change between migrations. Each
                    // ProviderTypeId from 1 to 5 gets a User and a Group object, and
                    // ProviderTypeId 3 also gets Fsp, giving 11 rows with ids 1 to 11.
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

            // The named properties each ProviderObject carries, typed through
            // ProviderObjectPropertyTypeId. IsCore and ComputedProperty are required flags.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ComputedProperty is true for exactly three seeded rows (ids 28, 43 and 60),
                    // all named with a pipe separator. IsCore is true only for the Name,
                    // Description, Email and DisplayName rows.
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

                    // Both foreign keys of this table get their own index, which supports the
                    // cascade paths from ProviderObject and from ProviderObjectPropertyType.
                    b.HasIndex("ProviderObjectId")
                    .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                    .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // The 69 seeded rows cover ids 1 to 69 with none repeated. They are listed by
                    // ProviderObjectId, so ids 59 and 60 appear between 33 and 34. Every row uses
                    // ProviderObjectPropertyTypeId 17, the System.String type. Object 3 has only
                    // the computed row 28, and object 7 has only ObjectSID (49). Any new seed id
                    // must avoid all 69 values, or the insert collides with the key.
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
                        new { Id = 69, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 }
                    );
                });

            // Links one ProviderObjectProperty to another. Only the target side is a foreign key
            // in this model, so deleting a target property cascades to its mappings, while a
            // source id is a plain int with no relationship here.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    // The key is the (source, target) pair, so a source can map to many targets
                    // but the same pair cannot repeat.
                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                    .HasName("PK_ProviderObjectPropertyMapping");

                    b.HasIndex("TargetProviderObjectPropertyId")
                    .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Eight seeded pairs, in which sources 28, 33 and 49 each map to two targets.
                    // Tracing (49, 40): property 49 is ObjectSID on object 7, and 40 is ObjectSID
                    // on object 5. Tracing (33, 25): property 33 is Title on object 4, and 25 is
                    // DisplayName on object 2.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 27 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 59, TargetProviderObjectPropertyId = 48 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            // Lookup of value types referenced by both IdentityProperty and
            // ProviderObjectProperty. Id has no ValueGeneratedOnAdd, so it is not IDENTITY and
            // every row must supply its own id.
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

                    // Ids 0 to 18 name scalar types and ids 32 to 50 name list types. Each list id
                    // is its element's scalar id plus 32: String is 17 and the list of strings is
                    // 17 + 32 = 49, Boolean is 1 and its list is 33, and 32 pairs with 0, Object.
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

            // The kinds of provider the engine can load. Type is a required name of up to 50
            // characters, and ExecutingType is an optional assembly-qualified .NET type name of up
            // to 255 characters.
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

                    // A unique index on Type, so each kind name appears once. Provider and
                    // ProviderObject rows refer to these kinds through TypeId and ProviderTypeId.
                    b.HasIndex("Type")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Four seeded kinds with ids 1 to 4. Each ExecutingType string follows the
                    // assembly-qualified format: full type name, then assembly name, culture and
                    // public key token.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            // Key-value settings grouped under a Guid. Id is not generated, so callers supply it.
            // ConfigKey is optional by type but part of the primary key, so it cannot actually be
            // stored as null.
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

            // One row per sync run of a provider instance, using a long IDENTITY ID so the
            // sequence is not limited to the int range.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // AdditionalInfo and the three count columns are nullable, so a run can be
                    // recorded before any counts or extra details are known.
                    b.Property<string>("AdditionalInfo");

                    b.Property<int?>("IdentityCount");

                    b.Property<int?>("LinkCount");

                    b.Property<int?>("PropertyCount");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("RunStatus");

                    // SyncEnd is nullable while SyncStart is required, so a row can represent a
                    // run that has started but has no end time recorded.
                    b.Property<DateTimeOffset?>("SyncEnd");

                    b.Property<DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                    .HasName("PK_RunHistory");

                    // Indexes the instance foreign key, which supports per-instance history
                    // queries and the cascade from ProviderInstance.
                    b.HasIndex("ProviderInstanceId")
                    .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Calling Entity again with the same type name returns the entity already configured
            // above, so these later blocks only add relationships after both ends of each
            // relationship have been defined. Every relationship in this model cascades on delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Deleting a ProviderInstance deletes all of its Identity rows, and Identities
                    // is the collection navigation on the instance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    // Deleting a ProviderInstance also deletes all of its IdentityLink rows.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    // Deleting a ProviderInstance also deletes its IdentityLinkKey rows, exposed
                    // on the instance as LinkKeys.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityProperty has two cascading parents: removing its ProviderObjectPropertyType
            // or its ProviderInstance deletes the property row.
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

            // Starts the top of the cascade chain. Deleting a ProviderType deletes its Providers,
            // which deletes their instances, which in turn deletes every identity, link, link key,
            // property, runtime config and run-history row below them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    // Deleting a Provider removes each of its ProviderInstances and, through the
                    // instance relationships, everything that belongs to them.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    // Runtime configs go with their instance, so the unique (ProviderInstanceId,
                    // ConfigKey) index never holds rows for a deleted instance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    // Deleting a ProviderType also deletes its ProviderObjects, their properties,
                    // and the mappings that target those properties.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    // ProviderObjectProperty cascades from two parents: deleting its
                    // ProviderObject or its property type removes the row.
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
                    // Only the target side is a relationship. A mapping row disappears when its
                    // target property is deleted, but not when its source property is.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    // Run history is deleted together with its provider instance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
