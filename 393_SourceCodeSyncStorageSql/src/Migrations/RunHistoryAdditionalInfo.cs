/*
 * Adds a nullable AdditionalInfo text column to the RunHistory table in the SyncEngine schema, and
 * removes it again on rollback. EF Core runs Up when applying this migration for SyncEngineContext
 * and Down when migrating back past it. The two must stay exact inverses, so a change to one needs
 * the matching change to the other. BuildTargetModel records the sync-storage model as it stands
 * once Up has run, with RunHistory now carrying AdditionalInfo: the tables, keys, indexes, seed
 * rows and cascading relationships. EF Core reads that model through the migration's TargetModel,
 * so it has to agree with what Up creates.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute binds the migration to SyncEngineContext, so EF Core applies it only
    /// when migrating that context. The Migration attribute's ID string sets where it falls in the
    /// ordered list of migrations, and it is the value recorded in the migrations history table
    /// once the migration has run. Changing the ID after it has been applied makes EF Core see it
    /// as a new, unapplied migration.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190114092340_RunHistoryAdditionalInfo")]
    public class RunHistoryAdditionalInfo : Migration
    {
        /// <summary>
        /// Moves the database forward by one step. Because the column is nullable, existing
        /// RunHistory rows need no value and read NULL, and no default or backfill is written. With
        /// no maximum length given, the SQL Server provider maps a string to nvarchar(max), which
        /// matches the unbounded AdditionalInfo property declared for RunHistory in
        /// BuildTargetModel.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Table and schema together name SyncEngine.RunHistory. They must agree with
            // BuildTargetModel, where the default schema is SyncEngine and the table is
            // RunHistory, or the operation would address a different table than the model
            // describes.
            migrationBuilder.AddColumn<string>(
                name: "AdditionalInfo",
                table: "RunHistory",
                schema: "SyncEngine",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up by dropping the column, which discards whatever AdditionalInfo text the rows
        /// hold. Migrating forward again brings the column back with NULL in every row. Down
        /// touches only this column, so the other tables and their seed rows stay as they are.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The names here must stay identical to those in Up, or the rollback would try to drop
            // a column that Up never created.
            migrationBuilder.DropColumn(
                name: "AdditionalInfo",
                table: "RunHistory",
                schema: "SyncEngine");
        }

        /// <summary>
        /// Describes the whole model after Up. It uses entity names as strings and generic property
        /// builders instead of the live entity classes, so later edits to those classes don't
        /// change what this migration reports. Entities are configured in two passes. The first
        /// pass sets columns, keys, indexes and seed rows. Further down, a second Entity call per
        /// type adds its relationships to the same entity type.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Tables that don't name a schema land in SyncEngine. The 128 limit is SQL Server's
            // identifier length. The IdentityColumn strategy makes every integer key marked
            // ValueGeneratedOnAdd an IDENTITY column, whose values the database assigns on insert.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Each identity row belongs to one provider instance through ProviderInstanceId, which
            // is tied to ProviderInstance by a cascading relationship in the second pass. Within
            // that instance it is found by HashKey. The text columns carry explicit maximum
            // lengths, and SQL Server rejects a save whose value exceeds the column size.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // The property is Id in code but the column is ID. The same Id-to-ID renaming
                    // repeats on the other identity keys below, so raw SQL against these tables
                    // must use the column names.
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

                    // HashKey is a required 64-bit number. Together with ProviderInstanceId and
                    // Type it forms the lookup index below.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // LastModified is a concurrency token that is marked as generated on both
                    // insert and update. EF Core therefore sends no value for it and reads it back
                    // after saving. It also adds the loaded value to the WHERE clause of updates
                    // and deletes, so if the row changed since it was read, SaveChanges fails with
                    // a DbUpdateConcurrencyException.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // LastModifiedDateOffset is an ordinary value: it is neither generated nor
                    // checked for concurrency, so EF Core writes whatever the entity holds.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // ManagerHashKey is the only nullable 64-bit column on Identity, so a row may
                    // carry no value there, while HashKey always has one.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // Stored as ProviderInstanceID. This is the foreign key to ProviderInstance,
                    // which the second pass configures with cascade delete.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are single bytes, values 0 to 255. This model attaches no
                    // meaning to the numbers, and Type is part of both indexes below.
                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    // The explicit key and index names are the ones the database holds. Any change
                    // to them here turns into a rename or a drop and recreate in the following
                    // migration.
                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // The (LastModified, Type) index can serve queries that filter or order on the
                    // change marker within one identity type.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // This index leads with ProviderInstanceId, so it serves lookups by instance
                    // plus HashKey, optionally narrowed by Type, but not lookups by HashKey alone.
                    // It is not unique, so the same instance, HashKey and Type may occur on more
                    // than one row.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // The audit entity maps to the table _IdentityAudit, leading underscore included. This
            // model gives it no relationship to any other table, so deleting identities or
            // instances leaves its rows in place.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DTUEndTime and TimeStamp use DateTime, with no offset, unlike the
                    // DateTimeOffset columns elsewhere. DTUPercentage is a decimal with no
                    // precision set here, so the provider's default precision applies.
                    b.Property<DateTime>("DTUEndTime");

                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    // Task is capped at 256 characters, and a longer value fails on save.
                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // Link rows are keyed by instance plus source and target hash keys. Each source-target
            // pair can therefore appear once per instance, and inserting the same pair again is
            // rejected by the primary key. The reversed pair, target to source, is a distinct row.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // This token behaves the same as on Identity: EF Core doesn't write it, reads
                    // it back after saving, and checks it on update and delete.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // The index covers LastModified, Type and Enabled together, so a query
                    // filtered on all three can be answered from the index columns.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // There is one link key per instance and HashKey: the primary key allows no second row
            // with the same pair, whatever its FQN or Type. FQN and SyncState are both required,
            // so neither can be saved as null.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // FQN is capped at 448 characters and is also the third column of the index
                    // below.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // The index starts with the same two columns as the primary key and extends
                    // them with FQN and Type.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // IdentityLinkResult maps to the plural table IdentityLinkResults. Unlike the other
            // identity tables, it keeps default column names with no ID renames. Its LastModified
            // is neither a concurrency token nor generated, so EF Core writes it like any other
            // value. This model gives the entity no relationships and no secondary indexes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    // Rows carry both a source and a target instance id, but the key uses only the
                    // source instance with the two hash keys. Two rows that share the source
                    // instance and hash pair but differ only in TargetProviderInstanceId therefore
                    // cannot both exist.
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

            // A property value is keyed by instance, HashKey and Name, so each identity holds at
            // most one value per property name. Name has no IsRequired, but as part of the key it
            // cannot be null. Value is capped at 512 characters.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    // CoreProperty is a 16-bit number. PropertyTypeId points at a
                    // ProviderObjectPropertyType row through a relationship configured in the
                    // second pass.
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

                    // The PropertyTypeId index backs that foreign key, so a cascade from a
                    // property type can find its dependent rows by index.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

            // A provider has a type, stored as ProviderTypeID, and a required name of up to 50
            // characters. Its integer Id is an identity column.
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

                    // The unique (TypeId, Name) index lets two providers share a name only when
                    // their types differ. Inserting a second provider of type 1 with an existing
                    // type-1 provider's name fails.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // Each instance belongs to one provider. The instance is the parent of identities,
            // links, link keys, identity properties, runtime config and run history, and all of
            // them are removed with it by cascade.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ActiveServerId and LastSyncDateOffset are nullable, so an instance can be
                    // stored without either. SyncIntervalMinutes is a required integer with no
                    // range set here.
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

                    // SyncState has no length limit, so it maps to nvarchar(max). By contrast,
                    // IdentityLinkKey keeps its SyncState as bytes.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    // The ProviderId index backs the foreign key to Provider, so the cascade from
                    // a provider finds its instances by index. A second index, on (Id,
                    // ProviderId), is declared beside it.
                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Runtime config is a per-instance key-value store. ConfigKey (up to 50 characters)
            // and ConfigValue (unbounded) are both required.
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

                    // The unique (ProviderInstanceId, ConfigKey) index allows one value per key
                    // per instance. Setting an existing key must therefore update its row, because
                    // a second insert fails.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // Each provider object names an object kind under one provider type. Name is required
            // and up to 50 characters, and it is not unique: the same name recurs under different
            // ProviderTypeId values.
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

                    // HasData seeds nine rows with fixed Ids, which EF Core requires for seed data
                    // even on an IDENTITY key. Types 1, 2 and 4 each get a User and a Group, and
                    // type 3 gets User, Group and Fsp (Ids 5, 6 and 7). The property seed below
                    // refers to these Ids, so renumbering them breaks those rows. Editing seed
                    // rows makes the next migration emit matching insert, update or delete
                    // statements.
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

            // Properties declared for each provider object, each with a property type.
            // ComputedProperty and IsCore are plain flags. Name is required and up to 50
            // characters, and nothing here makes a name unique within an object.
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

                    // Separate indexes on ProviderObjectId and ProviderObjectPropertyTypeId back
                    // the two foreign keys configured in the second pass.
                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // Seeds 58 rows, Ids 1 to 58, all with ProviderObjectPropertyTypeId 17, which
                    // is System.String in the type seed further down. Each object except 3 and 7
                    // starts with four IsCore rows, Name, Description, Email and DisplayName,
                    // followed by non-core extras. For example, object 1 spans Ids 1 to 21: four
                    // core rows, then 17 extras. Object 3 has only Id 28 and object 7 only Id 49.
                    // Ids 28 and 43, the two pipe-separated names, are the only rows with
                    // ComputedProperty set.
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

            // A mapping links two ProviderObjectProperty Ids. The composite key makes each
            // source-target pair unique, while one source may map to several targets. The extra
            // index on the target column serves lookups and cascades that start from the target
            // side.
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

                    // Six mappings, traced through the property seed above. Id 28, on object 3
                    // (the User of type 2), maps to 21 (UserPrincipalName on object 1) and to 43
                    // on object 5. Id 33, Title on object 4, maps to DisplayName 25 on object 2
                    // and 47 on object 6. Id 49, ObjectSID on object 7, maps to ObjectSID 40 on
                    // object 5 and 48 on object 6. Changing property Ids without updating these
                    // pairs misdirects them, or for targets fails the foreign key.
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
                            SourceProviderObjectPropertyId = 33,
                            TargetProviderObjectPropertyId = 47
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

            // Property types are a lookup of .NET type names. The Id is stored as ID and, unlike
            // most integer keys here, is not generated, so every row must be given its Id
            // explicitly.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    // Name is required and up to 255 characters, but nothing here makes it unique.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // Ids 0 to 18 name single types, and Ids 32 to 50 name list forms. For 33 to
                    // 50, the list's element type is the single type 32 lower: for example, 49 is
                    // a list of System.String, which is 17. Id 32 is the non-generic list,
                    // standing beside 0's System.Object. Ids 19 to 31 have no row.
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

            // Provider types have a required Type name of up to 50 characters and an optional
            // ExecutingType of up to 255. In the seed, ExecutingType holds an assembly-qualified
            // .NET type name: namespace and class, then assembly, culture and public key token,
            // separated by commas.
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

                    // The unique index on Type lets each type name occur once, so inserting a
                    // second provider type with an existing name fails.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Seeds four provider types with Ids 1 to 4. ProviderObject's seed refers to
                    // these same Ids through ProviderTypeId, so the two seeds must stay in step.
                    // Each ExecutingType string fits within the 255-character limit set above.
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

            // Config rows are keyed by a Guid plus ConfigKey, so one Guid can hold many keys, each
            // once. ConfigKey has no IsRequired but, as part of the key, cannot be null.
            // ConfigValue is required and unbounded. The Guid Id is stored as ID and is not marked
            // as generated, so the caller supplies it.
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

            // Each run belongs to one instance and has a 64-bit identity Id. SyncStart is
            // required, while SyncEnd and the three counts are nullable, so a row can exist with
            // only a start time. RunStatus is a byte whose values this model leaves undefined.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // This is the column that Up adds: nullable with no maximum length, matching
                    // the AddColumn call.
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

                    // The ProviderInstanceId index backs the foreign key to ProviderInstance,
                    // declared in the second pass.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Second pass: relationships. Each one declared here uses DeleteBehavior.Cascade.
            // Deleting a ProviderInstance therefore removes its identities, links, link keys,
            // identity properties, runtime config and run history in the database. Deleting a
            // Provider or ProviderType cascades further down that chain.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Pairs the Identity.ProviderInstance navigation with the
                    // ProviderInstance.Identities collection, over the ProviderInstanceId column
                    // declared in the first pass.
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

            // IdentityProperty has two parents, each with cascade: removing either its property
            // type or its provider instance deletes the row. A property type in use therefore
            // cannot be removed without also deleting every identity value that uses it.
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

            // Provider.TypeId references ProviderType. With cascade, deleting a provider type
            // removes its providers and, through the next relationship, their instances and
            // everything under them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Links each instance to its Provider through ProviderId, so a provider's deletion
            // carries down to its instances.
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

            // ProviderObject also hangs off ProviderType, so deleting a provider type reaches its
            // objects, their properties and the mappings that target them, as well as its
            // providers.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A ProviderObjectProperty depends on both its object and its property type. Deleting
            // either removes it, and in turn removes the mappings that target it.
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
                    // Only the target side of a mapping is tied to ProviderObjectProperty here,
                    // through the Mappings collection. Deleting a property removes the mapping
                    // rows that target it.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history entries go with their instance on delete, so removing an instance also
            // erases its run records, including their AdditionalInfo.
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
