/*
 * Defines a schema migration for SyncEngineContext. Its Up step creates no tables of its own: it
 * hands the migration builder to two static helpers on the ETL_PerfEnhancementsV1 migration class,
 * first the identities helper and then the membership helper. Most of the code is
 * BuildTargetModel, which describes the whole model as it stands after this migration. It works in
 * two passes: first every entity with its columns, keys, indexes and seed rows, then the cascade
 * relationships between those entities. EF Core reads this model when it needs the state after
 * this migration, for example when it compares the model against the next migration.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;

#pragma warning disable 1591

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to SyncEngineContext, so the tools apply it
    /// only for that context. The Migration attribute supplies the id that EF Core sorts migrations
    /// by. This migration runs after every migration whose id sorts earlier and before every one
    /// whose id sorts later, so changing the id string moves it in that sequence.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190709083520_ETLBatchRead_Revert")]
    public class ETLBatchRead_Revert : Migration
    {
        /// <summary>
        /// Up changes no tables directly. It passes this migration's builder to the helpers, so
        /// whatever operations they record on it run as part of this migration, in the order the
        /// helpers are called.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The identities helper is called first and the membership helper second. Both record
            // onto the same builder, so their operations execute in that order when the migration
            // is applied.
            ETL_PerfEnhancementsV1.AlterGetIdentitiesProcedure(migrationBuilder);
            // The work is delegated to static methods that run at migration time, so any later
            // edit to either helper also changes what this migration emits whenever it is applied
            // afresh.
            ETL_PerfEnhancementsV1.AlterGetMembershipProcedure(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        /// <summary>
        /// BuildTargetModel does not touch the database. It states what EF Core should take the
        /// schema to be once Up has run. Editing it changes no table, but it does change the model
        /// that the next migration is compared against, so it must keep matching what earlier
        /// migrations actually built.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // None of the ToTable calls below names a schema, so the default schema places every
            // table in SyncEngine. The IdentityColumn strategy makes integer keys marked
            // ValueGeneratedOnAdd become SQL Server IDENTITY columns. The 128 limit is the longest
            // identifier name the model allows.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.8-servicing-32085")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows use a database-generated surrogate key plus a per-instance HashKey.
            // The relationship to ProviderInstance is added in the second pass near the end of the
            // method.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Id maps to the column ID and is filled by the database on insert. A new
                    // entity keeps its default until SaveChanges reads the generated value back.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // String lengths here become column size limits. A Description longer than
                    // 1024 characters fails on save and is not silently truncated by the model.
                    b.Property<string>("Description")
                        .HasMaxLength(1024);

                    b.Property<string>("DisplayName")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasMaxLength(200);

                    // HashKey alone is not unique. Lookups use the index on ProviderInstanceId,
                    // HashKey and Type, and that index is not declared unique either, so the model
                    // itself does not prevent duplicate hash keys.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // LastModified is a concurrency token that the store regenerates on every
                    // insert and update. EF puts its original value in the WHERE clause of UPDATE
                    // and DELETE statements. If another writer has changed the row, the statement
                    // affects zero rows and SaveChanges throws DbUpdateConcurrencyException.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // No value generation is configured for LastModifiedDateOffset, unlike
                    // LastModified, so the application must set it on every write. Otherwise it
                    // keeps the default DateTimeOffset.
                    b.Property<System.DateTimeOffset>("LastModifiedDateOffset");

                    // ManagerHashKey is nullable, and no relationship is configured on it in this
                    // model, so no foreign key checks it against another Identity row.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // The property is ProviderInstanceId but the column is ProviderInstanceID. Raw
                    // SQL must use the column spelling. This is the foreign key set up in the
                    // relationship pass.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are stored as single bytes, so each holds values from 0 to
                    // 255.
                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // Because LastModified is the leading column, queries that filter or sort on
                    // the token can seek on this index, with Type as the second column. Swapping
                    // the column order would change which queries can use the index.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // The column order matches how rows are looked up within one provider
                    // instance: instance first, then HashKey, then Type. A query that omits
                    // ProviderInstanceId cannot seek on this index.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // The audit entity is stored in the table _IdentityAudit. No relationship is
            // configured for it anywhere in this method, so its rows stand alone.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DTUEndTime and TimeStamp are DateTime rather than the DateTimeOffset used
                    // elsewhere, so these columns store no offset.
                    b.Property<System.DateTime>("DTUEndTime");

                    // No precision is set for DTUPercentage, so the SQL Server provider's default
                    // decimal mapping applies.
                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<System.DateTime>("TimeStamp");

                    // The key has its own name, PK_IdentityAudit, so the constraint name does not
                    // depend on EF naming conventions.
                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // IdentityLink has no surrogate key. Its composite key allows one row per instance and
            // ordered pair of hash keys. For example, (5, 100, 200) and (5, 200, 100) are distinct
            // rows, but inserting (5, 100, 200) twice violates the primary key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    // Enabled is the last column of the LastModified index, so a filter on it can
                    // be applied inside that index.
                    b.Property<bool>("Enabled");

                    // This is the same store-generated concurrency token pattern as in Identity:
                    // an update with a stale value affects zero rows and raises a concurrency
                    // exception.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<System.DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // The order of the key columns is also the order of the clustered primary-key
                    // index, so lookups by instance and SourceHashKey can seek without
                    // TargetHashKey.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // IdentityLinkKey is keyed by instance and HashKey, so there is one row per identity
            // hash within each instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Because FQN is required, the column is non-nullable and EF rejects a null
                    // value before it reaches the database. It is limited to 448 characters.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    // SyncState is a required binary value, so an insert with a null array fails.
                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // This index repeats the two key columns and adds FQN and Type, so queries
                    // that read FQN and Type for a known instance and hash can be answered from
                    // this index.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Unlike the ID-style columns elsewhere, none of these properties has a HasColumnName,
            // so the columns keep the property names, such as SourceProviderInstanceId. No
            // relationship is configured for this entity, so no foreign key ties it to
            // ProviderInstance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Here LastModified is a plain binary column: it is neither a concurrency
                    // token nor store-generated, so EF writes whatever value is supplied.
                    b.Property<byte[]>("LastModified");

                    // TargetProviderInstanceId is not part of the key. Two rows that differ only
                    // in target instance, such as (1, 10, 20, target 2) and (1, 10, 20, target 3),
                    // collide on the primary key.
                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    // The entity is mapped to the plural table name IdentityLinkResults, not to
                    // the singular entity name.
                    b.ToTable("IdentityLinkResults");
                });

            // This is another standalone table with no relationships, keyed by instance and
            // HashKey, so it holds at most one row per identity hash per instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    // ManagerName has no length limit or requirement, so it is nullable and
                    // unbounded.
                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // IdentityProperty stores one value per property name for each identity hash in each
            // instance. The key is instance, HashKey and Name.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Name is part of the key, so it is non-nullable even though IsRequired is not
                    // called. It is limited to 256 characters.
                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    // CoreProperty is a 16-bit integer column. Its meaning is not defined in this
                    // model.
                    b.Property<short>("CoreProperty");

                    // This is the same store-generated concurrency token as on Identity and
                    // IdentityLink, so concurrent edits to one property row are detected on save.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<System.DateTimeOffset>("LastModifiedDateOffset");

                    // PropertyTypeId is a foreign key to ProviderObjectPropertyType, so it must
                    // match a seeded type id. For example, 17 matches System.String.
                    b.Property<int>("PropertyTypeId");

                    // Value is capped at 512 characters. It is the last column of the index on
                    // instance, Name and Value, so lookups that find identities by a property
                    // value within one instance can seek on it.
                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    // This separate index on PropertyTypeId serves the foreign key, for example
                    // when a cascade deletes property rows for a removed type.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // Provider is the level between ProviderType and ProviderInstance. Its identity Id is
            // referenced by ProviderInstance.ProviderId.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("Enabled");

                    // Name is required and limited to 50 characters. The unique index below makes
                    // it unique only within a provider type.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // The property TypeId maps to the column ProviderTypeID. It is the foreign key
                    // to ProviderType configured in the relationship pass.
                    b.Property<int>("TypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // The unique index on TypeId and Name rejects a second provider with the same
                    // name under the same type. The same name under a different type is allowed.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // ProviderInstance is the parent of identities, links, link keys, properties, runtime
            // configs and run history. All of these are removed by cascade when an instance is
            // deleted.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ActiveServerId is nullable and has no relationship in this model, so any
                    // integer or null is accepted.
                    b.Property<int?>("ActiveServerId")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    // LastSyncDateOffset is nullable while every other timestamp on this entity is
                    // absent, so rows can exist with no sync time recorded.
                    b.Property<System.DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    // ProviderId links each instance to its Provider. It is backed by its own
                    // index and also appears as the second column of the composite index below.
                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    b.Property<int>("SyncIntervalMinutes");

                    // SyncState here is an unbounded nullable string, unlike the required binary
                    // SyncState on IdentityLinkKey.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // This index repeats Id, which already has the primary key, alongside
                    // ProviderId. Queries that need both columns can therefore be served from this
                    // one index.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Runtime config rows are key/value pairs attached to an instance. The unique index
            // allows at most one value per key per instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ConfigKey is required and limited to 50 characters. It is the second column
                    // of the unique index, so inserting the same key twice for one instance fails.
                    b.Property<string>("ConfigKey")
                        .IsRequired()
                        .HasMaxLength(50);

                    // ConfigValue is required but has no length limit.
                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstanceRuntimeConfig");

                    // Uniqueness covers instance and key together. Instance 1 and instance 2 can
                    // each have a row with the same ConfigKey.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject lists the object kinds each provider type exposes. Its rows are
            // seeded below, so they exist in every database this model describes.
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

                    // This index on ProviderTypeId serves the foreign key to ProviderType and
                    // lookups of all objects for one type.
                    b.HasIndex("ProviderTypeId")
                        .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // Nine seed rows with explicit ids 1 to 9. Each of provider types 1 to 4 gets
                    // a User and a Group row, and type 3 also gets Fsp. EF inserts seed rows with
                    // the given ids even though Id is an identity column. Changing any value here
                    // makes the next migration emit matching data updates.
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

            // ProviderObjectProperty names each property an object kind carries. It has two
            // parents, ProviderObject and ProviderObjectPropertyType, and both cascade on delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ComputedProperty and IsCore are plain flags. In the seed data, the rows
                    // marked computed have names containing a pipe character.
                    b.Property<bool>("ComputedProperty");

                    b.Property<bool>("IsCore");

                    // Name is required, limited to 50 characters and not unique. The same name,
                    // such as Email, appears once for each object kind.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("ProviderObjectId")
                        .HasColumnName("ProviderObjectID");

                    // The property ProviderObjectPropertyTypeId maps to the column
                    // ProviderObjectPropertyTypeID. The seed rows all use 17, which is
                    // System.String in the type seed.
                    b.Property<int>("ProviderObjectPropertyTypeId")
                        .HasColumnName("ProviderObjectPropertyTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectProperty");

                    // There are separate single-column indexes on the two foreign keys, so lookups
                    // or cascades from either parent can seek.
                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // Sixty seed rows with ids 1 to 60, grouped by ProviderObjectId. Ids 59 and 60
                    // belong to object 4 and are listed after id 33; HasData matches rows by key,
                    // not by position in the list, so the order has no effect. For objects 1, 2,
                    // 4, 5, 6, 8 and 9 the IsCore rows are Name, Description, Email and
                    // DisplayName.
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

            // Each mapping row pairs a source property id with a target property id. The composite
            // key stores each pair once, but one source can map to several targets. For example,
            // source 28 (object 3) maps to targets 21 (object 1) and 43 (object 5).
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    // Only the target side is tied to ProviderObjectProperty by a relationship in
                    // this model. SourceProviderObjectPropertyId is part of the key without a
                    // foreign key.
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    // The primary key leads with the source id, so finding mappings by target
                    // needs this separate index. The target foreign key and its cascade also use
                    // it.
                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Eight seed pairs that refer to the property ids seeded above. For example,
                    // 49 (object 7 ObjectSID) maps to both 40 (object 5 ObjectSID) and 48 (object
                    // 6 ObjectSID).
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

            // Property type ids are fixed values, not generated: Id has no ValueGeneratedOnAdd, so
            // every row, seeded or added later, must supply its own id.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    // Name holds a type name string of up to 255 characters.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // Ids 0 to 18 are scalar types, 32 is a non-generic list, and 33 to 50 are
                    // generic lists. Each list id equals 32 plus the id of its element type:
                    // String is 17, so the list of String is 32 + 17 = 49, and Guid is 18, so the
                    // list of Guid is 50. Ids 19 to 31 are unused.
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

            // ProviderType is the root of the provider hierarchy. Deleting a type cascades through
            // its providers and their instances, and through its provider objects and their
            // properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ExecutingType is optional and limited to 255 characters. The seeded values
                    // are assembly-qualified type names, each with a type, an assembly, a culture
                    // and a public key token, and each must fit within that limit.
                    b.Property<string>("ExecutingType")
                        .HasMaxLength(255);

                    // Type is required, limited to 50 characters and unique by the index below, so
                    // two provider types cannot share a Type string.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Four seed rows with ids 1 to 4. These are the ProviderTypeId values used by
                    // the ProviderObject seed above, so removing or renumbering a row here breaks
                    // those references.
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

            // RepositoryConfig is keyed by a Guid Id together with ConfigKey. The Guid is not
            // generated, so callers must supply it, and one Id can carry many keys.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnName("ID");

                    // ConfigKey is part of the primary key, so it is non-nullable even without
                    // IsRequired. It is limited to 50 characters.
                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    // ConfigValue is required and has no length limit.
                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // RunHistory records one row per sync run for an instance. Its key is a 64-bit
            // identity value, unlike the 32-bit keys elsewhere.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo");

                    // The identity, link and property counts are nullable, so a run can be stored
                    // before any count is known.
                    b.Property<int?>("IdentityCount");

                    b.Property<int?>("LinkCount");

                    b.Property<int?>("PropertyCount");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // RunStatus is a single byte, with values from 0 to 255. Its values are not
                    // defined in this model.
                    b.Property<byte>("RunStatus");

                    // SyncStart is required but SyncEnd is nullable, so a row can exist for a run
                    // with no end time recorded.
                    b.Property<System.DateTimeOffset?>("SyncEnd");

                    b.Property<System.DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    // This index on ProviderInstanceId serves lookups of an instance's run history
                    // and the cascade delete from ProviderInstance.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // The second pass adds relationships. Calling Entity again with the same name extends
            // the earlier configuration rather than replacing it. In this one, each Identity
            // belongs to exactly one ProviderInstance, and deleting the instance deletes its
            // identities.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityLink rows cascade from their ProviderInstance. Because ProviderInstanceId is
            // also the first key column, the foreign key reuses the key's leading column.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Link keys are exposed on the instance as LinkKeys and are deleted with the instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityProperty has two required parents. Deleting either its property type or its
            // provider instance deletes the property rows.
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

            // This cascade chain starts at ProviderType. Deleting type 3 removes its providers,
            // then their instances, then each instance's identities, links, link keys, properties,
            // configs and run history.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each instance belongs to one Provider and is reachable from it through the Instances
            // collection. Deleting the provider deletes its instances and everything below them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Runtime config rows go with their instance when it is deleted, so no orphaned
            // configuration remains.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // ProviderObject rows cascade from ProviderType. For example, deleting type 3 would
            // delete objects 5, 6 and 7, and through them their properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // ProviderObjectProperty cascades from both its object and its property type. Deleting
            // type 17 would delete every seeded property, because all of them use that type.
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

            // Only the target property is related, so deleting a property removes the mappings
            // that target it. Mappings that name it only as the source are not affected by this
            // relationship.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history entries are deleted together with their provider instance through this
            // cascade.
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
