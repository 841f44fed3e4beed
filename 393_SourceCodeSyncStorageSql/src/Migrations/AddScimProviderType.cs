/*
 * Adds one provider type to the SyncEngine schema and records the full entity model that results.
 * Up inserts a single ProviderType row with ID 6 and Type "SCIM", and Down deletes that row by the
 * same key, so the two methods have to be changed together. BuildTargetModel rebuilds the model as
 * it stands after Up in two passes. The first pass sets out every table's columns, keys, indexes
 * and seed rows, and the second adds the foreign keys between them. Its ProviderType seed already
 * lists ID 6 with exactly the values Up inserts, so the model and the database agree once this
 * migration has run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext, so the migrations tooling
    /// only applies it for that context. EF Core orders migrations by the Migration ID string and
    /// records that ID in its history table once Up succeeds. The ID must therefore sort after
    /// every migration this one builds on and must stay unchanged once it has been applied
    /// anywhere.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20250926145210_AddScimProviderType")]
    public class AddScimProviderType : Migration
    {
        /// <summary>
        /// Writes the row with an explicit ID rather than letting the identity column choose one,
        /// because ID 6 is the value that the seed data below and any Provider row of this type
        /// refer to. The insert fails if ID 6 or Type "SCIM" already exists, since ID is the
        /// primary key and Type has a unique index. Up adds only this row. The seed below has no
        /// ProviderObject rows with ProviderTypeId 6, so no object or property definitions come
        /// with the new type.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The values array is matched to the columns array by position: ID gets 6,
            // ExecutingType gets the assembly-qualified type name and Type gets "SCIM". That name
            // is 133 characters long, inside the 255 the ExecutingType column allows. Because the
            // target model marks ProviderType.ID as an identity column, the SQL Server generator
            // wraps this insert in IDENTITY_INSERT, which is what lets the fixed value be written.
            migrationBuilder.InsertData(
                table: "ProviderType",
                columns: new[] { "ID", "ExecutingType", "Type" },
                values: new object[]
                {
                    6, "SourceCode.Sync.Providers.Scim.ScimIdentityProvider, SourceCode.Sync.Providers.SCIM, Culture=neutral, PublicKeyToken=c323d472a7df518e", "SCIM"
                },
                schema: "SyncEngine");
        }

        /// <summary>
        /// Reverses Up by deleting the row with ID 6. The model below declares Provider.TypeId a
        /// required foreign key to ProviderType with cascade delete. Where the database constraint
        /// matches that, deleting type 6 also deletes every Provider of that type. Through the
        /// further cascades from Provider onward, it then deletes their instances, identities,
        /// links, link keys, properties, runtime settings and run history.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key column and value must match what Up wrote. The schema is passed explicitly,
            // so the statement targets SyncEngine.ProviderType rather than relying on the
            // connection's default schema.
            migrationBuilder.DeleteData(
                table: "ProviderType",
                keyColumn: "ID",
                keyValue: 6,
                schema: "SyncEngine");
        }

        /// <summary>
        /// Describes the whole model as it stands after Up, and EF Core attaches it to this
        /// migration as its target model. The SQL Server generator reads it while building SQL for
        /// the operations above, for example to see that ProviderType.ID is an identity column.
        /// Table names, column types, keys, indexes and seed rows here have to reflect the database
        /// after this migration, including the ID 6 row that Up adds.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            #pragma warning disable 612, 618
            // The default schema places every ToTable call below in SyncEngine. The model-wide
            // identity strategy makes each int or bigint key marked ValueGeneratedOnAdd an
            // IDENTITY column. The 128-character identifier limit is SQL Server's, and every key
            // and index name below fits within it; the longest, the ProviderObjectPropertyMapping
            // index, is well under.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "3.1.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Holds one row per identity read for a provider instance. ID is only a surrogate key.
            // The pair of ProviderInstanceId and HashKey is what the other identity tables carry,
            // and here that pair is indexed together with Type but not declared unique. So the
            // model itself does not stop two rows with the same hash key in one instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // An IDENTITY int column named ID, so the database assigns it on insert and EF
                    // reads the new value back after SaveChanges.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Each nvarchar length is a limit in characters that SQL Server enforces on
                    // write. For example, a 1,025-character Description against nvarchar(1024)
                    // makes the insert or update fail rather than being stored cut short.
                    b.Property<string>("Description")
                        .HasColumnType("nvarchar(1024)")
                        .HasMaxLength(1024);

                    b.Property<string>("DisplayName")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    b.Property<string>("ExternalID")
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    // A signed 64-bit value, so any hash written here has to fit long's range. The
                    // hash-key columns of IdentityLink, IdentityLinkKey and IdentityProperty use
                    // the same bigint type, which lets the values be compared directly.
                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("IdentifierNamePart")
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    // SQL Server assigns a new rowversion on every insert and update, so EF treats
                    // the column as store-generated and never writes it. As a concurrency token,
                    // the value EF last read goes into the WHERE clause of each UPDATE and DELETE.
                    // If another writer changed the row in between, no row matches and SaveChanges
                    // throws DbUpdateConcurrencyException. Rowversions only increase within a
                    // database, so they also order rows by their last change.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // Unlike the rowversion, this column carries a clock time with its UTC offset.
                    // Nothing in this model fills it automatically, so it holds whatever the
                    // writer sets.
                    b.Property<System.DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    // Nullable, so an identity without a manager stores NULL here. No relationship
                    // in this model ties this value to another Identity row.
                    b.Property<long?>("ManagerHashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    // Property ProviderInstanceId is stored in column ProviderInstanceID. It is
                    // the required cascading foreign key to ProviderInstance declared in the
                    // second pass, so deleting an instance deletes its identities.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // Stored as nvarchar(256), a little wider than ExternalID's 255.
                    b.Property<string>("ScimID")
                        .HasColumnType("nvarchar(256)")
                        .HasMaxLength(256);

                    // tinyint maps to C# byte, so Status and Type each range from 0 to 255.
                    b.Property<byte>("Status")
                        .HasColumnType("tinyint");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    // The key and index names set here become the constraint and index names in
                    // the database. Renaming one in the model would make a later migration drop
                    // and recreate it.
                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // Because the index leads with LastModified, a query for rows changed after a
                    // given rowversion can seek into it and then filter on Type within the same
                    // index.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // Serves lookups by instance and hash key, optionally narrowed by Type. It is
                    // not unique, so it does not keep hash keys distinct.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // Maps to the table _IdentityAudit, whose name differs from the entity's. It has no
            // relationships in this model, so its rows are independent of every provider or
            // instance and are never removed by a cascade.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // datetime2 stores no offset, unlike the datetimeoffset columns elsewhere, so
                    // the time zone of these values is whatever the writer used.
                    b.Property<System.DateTime>("DTUEndTime")
                        .HasColumnType("datetime2");

                    // decimal(18,2) keeps exactly two places after the point and up to 16 before
                    // it. A value of 87.5 is stored as 87.50, and a third decimal place does not
                    // survive.
                    b.Property<decimal>("DTUPercentage")
                        .HasColumnType("decimal(18,2)");

                    b.Property<int>("RowCount")
                        .HasColumnType("int");

                    b.Property<string>("Task")
                        .HasColumnType("nvarchar(256)")
                        .HasMaxLength(256);

                    b.Property<System.DateTime>("TimeStamp")
                        .HasColumnType("datetime2");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // Records directed links between two hash keys within one provider instance. The
            // composite key allows one row per source and target pair. For example, in instance 1,
            // source 10 linked to targets 20 and 30 is two rows, and a second 10-to-20 row is
            // rejected. No relationship ties either hash key to an Identity row, so links are
            // matched to identities only by value.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey")
                        .HasColumnType("bigint");

                    b.Property<long>("TargetHashKey")
                        .HasColumnType("bigint");

                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // Behaves the same as Identity.LastModified: server-assigned on every write
                    // and checked by EF on update and delete.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<System.DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // Leads with LastModified like the Identity index, then Type and Enabled. A
                    // scan for links changed after a rowversion can therefore filter on both flags
                    // from the index alone.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // Holds one row per instance and hash key, carrying a required FQN string and a
            // required binary SyncState. The secondary index repeats the key columns and adds FQN
            // and Type, so a lookup by instance and hash can read those two values without
            // touching the table rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448)
                        .HasColumnType("nvarchar(448)");

                    // Required means NOT NULL, so a row needs at least an empty byte array here.
                    // varbinary(max) accepts values up to 2 GB.
                    b.Property<byte[]>("SyncState")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Maps to the table IdentityLinkResults. No HasColumnName calls are made, so the
            // column names are the property names as written, and no relationship or concurrency
            // token is declared. TargetProviderInstanceId is not part of the key, so two rows that
            // differ only in target instance collide on PK_IdentityLinkResult.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId")
                        .HasColumnType("int");

                    b.Property<long>("SourceHashKey")
                        .HasColumnType("bigint");

                    b.Property<long>("TargetHashKey")
                        .HasColumnType("bigint");

                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // A plain varbinary(max) rather than a rowversion, so SQL Server does not fill
                    // it and EF does not check it on update. It holds whatever bytes are written.
                    b.Property<byte[]>("LastModified")
                        .HasColumnType("varbinary(max)");

                    b.Property<int>("TargetProviderInstanceId")
                        .HasColumnType("int");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // Keyed by instance and hash key like IdentityLinkKey, with a nullable ManagerName of
            // unlimited length. No relationship is declared, so deleting a ProviderInstance does
            // not cascade to these rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int");

                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("ManagerName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // Stores named property values per identity. The key of instance, hash key and Name
            // allows at most one value per property name for each identity. For example, identity
            // hash 42 in instance 1 can hold one "Email" row, and writing another needs an update,
            // not a second insert.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(256)")
                        .HasMaxLength(256);

                    // smallint maps to C# short, ranging from -32768 to 32767.
                    b.Property<short>("CoreProperty")
                        .HasColumnType("smallint");

                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<System.DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    b.Property<int>("PropertyTypeId")
                        .HasColumnType("int");

                    // Nullable and limited to 512 characters. A longer value makes the write fail,
                    // and NULL is allowed, unlike Name, which is part of the key.
                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(512)")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    // Indexes the foreign key to ProviderObjectPropertyType, so finding or
                    // cascade-deleting the properties of one type does not scan the whole table.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // Supports finding identities by property value within an instance, for
                    // example all rows in instance 1 with Name "Email" and a given Value. A seek
                    // needs ProviderInstanceId because it leads the index.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // A configured provider of one provider type. The unique index on TypeId and Name lets
            // the same name appear once under each type but rejects a second provider with that
            // name under the same type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // Property TypeId is stored in column ProviderTypeID, and the second pass
                    // makes it a required cascading foreign key to ProviderType.
                    b.Property<int>("TypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // One running instance of a provider. It is the parent row for identities, links, link
            // keys, properties, runtime settings and run history, all of which cascade from it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Marked as a concurrency token, so EF only updates the row if ActiveServerID
                    // still holds the value that was read. If two processes both read NULL and
                    // both try to set their own ID, the second SaveChanges matches no row and EF
                    // raises a concurrency exception instead of overwriting the first.
                    b.Property<int?>("ActiveServerId")
                        .IsConcurrencyToken()
                        .HasColumnType("int")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // Nullable, so it stays NULL until a value is written.
                    b.Property<System.DateTimeOffset?>("LastSyncDateOffset")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderID");

                    // Stored as a whole number of minutes.
                    b.Property<int>("SyncIntervalMinutes")
                        .HasColumnType("int");

                    // Held as unbounded text here, whereas IdentityLinkKey keeps its SyncState as
                    // binary.
                    b.Property<string>("SyncState")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // A composite index on the key and ProviderID, next to the single-column
                    // ProviderID index above. Lookups by ID that also need ProviderID can be
                    // answered from the index alone.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Key and value settings per provider instance. The unique index on ProviderInstanceID
            // and ConfigKey allows one value per key for each instance, so setting a key again has
            // to update the existing row. ConfigKey is at most 50 characters, while ConfigValue is
            // required but unbounded.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("ConfigKey")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("ConfigValue")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstanceRuntimeConfig");

                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // Defines the object kinds each provider type exposes. ProviderTypeId is a required
            // cascading foreign key, so deleting a provider type deletes its objects, their
            // properties and the mappings that target them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<int>("ProviderTypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObject");

                    b.HasIndex("ProviderTypeId")
                        .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // Seeds object kinds for provider types 1 to 5. Each type gets a User (IDs 1,
                    // 3, 5, 8 and 10) and a Group (IDs 2, 4, 6, 9 and 11), and type 3 also gets
                    // Fsp as ID 7. The property seed below refers to these IDs by number, so they
                    // must keep their values.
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
                        },
                        new
                        {
                            Id = 10,
                            Name = "User",
                            ProviderTypeId = 5
                        },
                        new
                        {
                            Id = 11,
                            Name = "Group",
                            ProviderTypeId = 5
                        });
                });

            // Declares the properties each provider object carries, each with a value type from
            // ProviderObjectPropertyType. Both foreign keys are required and cascade, so removing
            // either the object or the type removes the property and any mappings that target it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ComputedProperty and IsCore are independent flags. In the seed below, no row
                    // sets both.
                    b.Property<bool>("ComputedProperty")
                        .HasColumnType("bit");

                    b.Property<bool>("IsCore")
                        .HasColumnType("bit");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<int>("ProviderObjectId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderObjectID");

                    b.Property<int>("ProviderObjectPropertyTypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderObjectPropertyTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectProperty");

                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // Every seeded property uses type 17, System.String. Rows are grouped by
                    // ProviderObjectId, not listed in ID order; for example, 59 and 60 sit with
                    // object 4. The IsCore rows are Name, Description, Email and DisplayName
                    // wherever they appear. Objects 3, 7 and 9 lack some of the others: object 3
                    // has only computed row 28, object 7 only ObjectSID row 49, and object 9 only
                    // its four core rows. Rows 28, 43 and 60 are the computed ones, with
                    // pipe-prefixed names.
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
                        new { Id = 87, ComputedProperty = false, IsCore = false, Name = "ObjectId", ProviderObjectId = 11, ProviderObjectPropertyTypeId = 17 });
                });

            // Links a source property to a target property, with the pair forming the key, so the
            // same pair cannot be mapped twice. Only the target column gets a foreign key in this
            // model. The source ID is part of the key but is not tied to ProviderObjectProperty by
            // a relationship, so deleting a source property leaves its mapping rows in place.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnType("int")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnType("int")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    // Indexes the target column, which backs the cascade from
                    // ProviderObjectProperty. Source lookups already use the leading column of the
                    // primary key.
                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Traced through the property seed, source 28, the computed property on object
                    // 3, maps to three targets. These are 21 and 81, the UserPrincipalName rows of
                    // objects 1 and 10, and 43, the computed row on object 5. Source 60 on object
                    // 4 maps to the ObjectId rows 27 and 87 of objects 2 and 11. Sources 59 and 49
                    // map ObjectSID rows onto the ObjectSID rows 48 and 40.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 27 },
                        new { SourceProviderObjectPropertyId = 59, TargetProviderObjectPropertyId = 48 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 81 },
                        new { SourceProviderObjectPropertyId = 60, TargetProviderObjectPropertyId = 87 });
                });

            // Lists value types by name. ID has no ValueGeneratedOnAdd, so it is not an identity
            // column and every row is written with an explicit ID.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // IDs 0 to 18 name single-value types, and 32 to 50 name list types. Each list
                    // entry's ID is the matching single type's ID plus 32: for example, 17
                    // System.String pairs with 49, the list of System.String, and 18 System.Guid
                    // pairs with 50. IDs 19 to 31 are unused.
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

            // Registers each provider type with an optional assembly-qualified ExecutingType of up
            // to 255 characters and a required Type name of up to 50 characters. The unique index
            // on Type means each name can be registered only once.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("ExecutingType")
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Lists all six provider types, including ID 6 with exactly the values Up
                    // inserts. Keeping these equal means the model seed matches what the database
                    // holds after Up. Changing either copy alone would make them disagree.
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
                        },
                        new
                        {
                            Id = 5,
                            ExecutingType = "SourceCode.Sync.Providers.MSGraph.IdentityProvider, SourceCode.Sync.Providers.MSGraph, Culture=neutral, PublicKeyToken=c323d472a7df518e",
                            Type = "MSGraph"
                        },
                        new
                        {
                            Id = 6,
                            ExecutingType = "SourceCode.Sync.Providers.Scim.ScimIdentityProvider, SourceCode.Sync.Providers.SCIM, Culture=neutral, PublicKeyToken=c323d472a7df518e",
                            Type = "SCIM"
                        });
                });

            // Keyed by a GUID that is not database-generated, so the writer supplies it, plus
            // ConfigKey. As part of the key, ConfigKey cannot be null even though it is not marked
            // IsRequired. One GUID can hold many settings, for example the same ID with keys "A"
            // and "B" as two rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<System.Guid>("Id")
                        .HasColumnType("uniqueidentifier")
                        .HasColumnName("ID");

                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("ConfigValue")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // A bigint IDENTITY key, so the number of runs can exceed the int range. SyncStart and
            // RunStatus are required, while SyncEnd and the three counts are nullable, so a row
            // can be written with only the start and status and completed later.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo")
                        .HasColumnType("nvarchar(max)");

                    b.Property<int?>("IdentityCount")
                        .HasColumnType("int");

                    b.Property<int?>("LinkCount")
                        .HasColumnType("int");

                    b.Property<int?>("PropertyCount")
                        .HasColumnType("int");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("RunStatus")
                        .HasColumnType("tinyint");

                    b.Property<System.DateTimeOffset?>("SyncEnd")
                        .HasColumnType("datetimeoffset");

                    b.Property<System.DateTimeOffset>("SyncStart")
                        .HasColumnType("datetimeoffset");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // The second pass reopens entity types by name and adds only their foreign keys. Every
            // relationship here is required and cascades on delete, so a deleted parent always
            // takes its dependent rows with it rather than leaving them or setting them to NULL.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Links belong to a provider instance only. Deleting the instance removes all of its
            // link rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // IdentityProperty has two required cascading parents. Deleting either a
            // ProviderObjectPropertyType or a ProviderInstance removes the property rows that
            // reference it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("PropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The cascade chain starts here: deleting a ProviderType deletes its Providers, and
            // the next relationship takes their instances with them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting a Provider deletes all its instances, and with them every row that cascades
            // from ProviderInstance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A second path from ProviderType leads to object definitions. Deleting a type also
            // deletes its ProviderObject rows and, through the relationships below, their
            // properties and target mappings.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A ProviderObjectProperty depends on both its object and its value type. Removing
            // either one deletes the property.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Only the target side is a declared relationship. Deleting a property removes the
            // mappings that point at it, but not the mappings where it is the source.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Run history rows belong to one instance and are deleted with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
        }
    }
}
