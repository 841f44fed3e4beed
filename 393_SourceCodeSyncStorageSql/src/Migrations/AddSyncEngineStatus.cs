/*
 * Creates the SyncEngine.Status table, with at most one row per host name holding two short status
 * strings and two optional timestamps, and records the full shape of the SQL storage model as it
 * stands once that table exists. EF Core runs Up when the migration is applied and Down when it is
 * reverted. The two mirror each other, because dropping the table also drops its key and its three
 * indexes. BuildTargetModel runs in neither path: it rebuilds every entity, key, index, seeded row
 * and cascade relationship by string name, and EF Core exposes the result as this migration's
 * target model. The StatusIndicator entity inside it must stay column for column in step with what
 * Up creates.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute means EF Core only lists this migration for SyncEngineContext. The
    /// Migration attribute's id is the value EF Core sorts migrations by and writes to its history
    /// table once the migration is applied. Changing that id makes an already migrated database see
    /// this as a new, unapplied migration, and a later Up would then fail because the Status table
    /// already exists.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20260223085501_AddSyncEngineStatus")]
    public class AddSyncEngineStatus : Migration
    {
        /// <summary>
        /// Each operation names the SyncEngine schema itself, so the new table lands beside the
        /// tables that BuildTargetModel maps under that default schema. The order matters: the
        /// table and its primary key must exist before the three indexes that refer to its columns
        /// can be created.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Column types come from the CLR types through the SQL Server provider. For example,
            // long becomes bigint, string with maxLength 255 becomes nvarchar(255), and
            // DateTimeOffset becomes datetimeoffset. The identity annotation "1, 1" means seed 1
            // and step 1, so the first inserted row gets ID 1 and the next gets ID 2. Only
            // HostName is NOT NULL, so a row can be inserted with just a host name and filled in
            // later. A status string longer than 50 characters is rejected by SQL Server with a
            // truncation error rather than stored.
            migrationBuilder.CreateTable(
                name: "Status",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    HostName = table.Column<string>(maxLength: 255, nullable: false),
                    SyncEngineStatus = table.Column<string>(maxLength: 50, nullable: true),
                    ResolversStatus = table.Column<string>(maxLength: 50, nullable: true),
                    SyncEngineLastDate = table.Column<DateTimeOffset>(nullable: true),
                    ResolversLastDate = table.Column<DateTimeOffset>(nullable: true)
                },
                constraints: table =>
                {
                    // The key is named PK_Status, the same name the target model gives at the
                    // StatusIndicator key. Keeping the two names equal stops a later model
                    // comparison from seeing a renamed constraint.
                    table.PrimaryKey("PK_Status", x => x.ID);
                });

            // A unique index on HostName lets the database reject a second row for a host that
            // already has one. Code that reports status for a host therefore has to update that
            // host's existing row instead of inserting another. A 255-character nvarchar key takes
            // at most 510 bytes, which is under SQL Server's 900-byte index key limit.
            migrationBuilder.CreateIndex(
                name: "UX_SyncEngine_Status_HostName",
                schema: "SyncEngine",
                table: "Status",
                column: "HostName",
                unique: true);

            // This is a non-unique index, so many hosts can share a time, and NULL is allowed for
            // hosts that never set it. Queries that filter or sort by ResolversLastDate, such as
            // finding rows older than some cutoff, can seek on this index instead of scanning the
            // table.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_Status_ResolversLastDate",
                schema: "SyncEngine",
                table: "Status",
                column: "ResolversLastDate");

            // This index does the same job as the previous one, but for SyncEngineLastDate. The
            // two dates are indexed separately, so a query on one of them does not depend on the
            // other being set.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_Status_SyncEngineLastDate",
                schema: "SyncEngine",
                table: "Status",
                column: "SyncEngineLastDate");
        }

        /// <summary>
        /// Dropping the table also removes PK_Status and the three indexes, so Down needs no
        /// separate DropIndex calls. Every stored status row is lost. No relationship in the target
        /// model points at Status, so no other table has to change first.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Status",
                schema: "SyncEngine");
        }

        /// <summary>
        /// EF Core does not call this while running Up or Down. It builds a description of every
        /// table the context maps once this migration is applied. Entities are named by string, not
        /// by CLR type, so this description stays valid even if the model classes later change
        /// shape.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Because the default schema is set here, every ToTable call below puts its table in
            // SyncEngine without naming the schema. MaxIdentifierLength 128 matches SQL Server's
            // identifier limit. EF Core shortens any generated name longer than that, although
            // most keys and indexes here are named explicitly. The IdentityColumn strategy is the
            // default for keys marked ValueGeneratedOnAdd.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "3.1.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // This entity uses an int surrogate key and carries ProviderInstanceID as a required
            // foreign key. The relationship declared near the end of the method ties each row to
            // one ProviderInstance and deletes the row with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                // The CLR property is Id, but the column is ID. LINQ queries use Id, and raw SQL
                // or index definitions at the database level see ID. ValueGeneratedOnAdd together
                // with the identity strategy lets SQL Server assign the value on insert, so
                // inserted entities leave it unset.
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                // HashKey is not unique on its own. The index further down combines it with
                // ProviderInstanceId and Type for lookups, and that index is also not unique, so
                // the database itself does not prevent duplicates.
                b.Property<long>("HashKey")
                    .HasColumnType("bigint");

                b.Property<string>("IdentifierNamePart")
                    .HasColumnType("nvarchar(255)")
                    .HasMaxLength(255);

                b.Property<string>("Key")
                    .HasColumnType("nvarchar(200)")
                    .HasMaxLength(200);

                // rowversion is a value SQL Server changes on every insert and update of the row.
                // As a concurrency token, EF Core adds it to the WHERE clause of its UPDATE and
                // DELETE statements. If the row changed since it was read, zero rows are affected
                // and EF Core throws DbUpdateConcurrencyException instead of overwriting the
                // change.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                // This is a readable date and time kept next to the opaque rowversion counter. No
                // value generation is configured for it here, so it holds whatever the writing
                // code sets, unlike LastModified, which the database maintains.
                b.Property<DateTimeOffset>("LastModifiedDateOffset")
                    .HasColumnType("datetimeoffset");

                // This is the only nullable bigint on Identity, so a row can exist with no value
                // here. HashKey next to it is NOT NULL.
                b.Property<long?>("ManagerHashKey")
                    .HasColumnType("bigint");

                b.Property<string>("Name")
                    .HasColumnType("nvarchar(200)")
                    .HasMaxLength(200);

                // The property is named ProviderInstanceId, but the column is ProviderInstanceID.
                // The required relationship below makes this a NOT NULL foreign key into
                // ProviderInstance.
                b.Property<int>("ProviderInstanceId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderInstanceID");

                b.Property<string>("ScimID")
                    .HasColumnType("nvarchar(256)")
                    .HasMaxLength(256);

                // tinyint holds 0 to 255, which matches the C# byte range exactly, so every byte
                // value round-trips without overflow. The meaning of each value is defined outside
                // this model.
                b.Property<byte>("Status")
                    .HasColumnType("tinyint");

                b.Property<byte>("Type")
                    .HasColumnType("tinyint");

                b.HasKey("Id")
                    .HasName("PK_Identity");

                // LastModified leads this index, so a range condition on the rowversion, for
                // example rows changed after a stored value, can seek on it. Type then narrows the
                // result within that range.
                b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                // ProviderInstanceId comes first, so a lookup of one instance's identities, or of
                // one hash within an instance, can seek on this index. Adding Type narrows it
                // further, and leaving out a leading column loses the seek.
                b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                b.ToTable("Identity");
            });

            // This is a standalone table named _IdentityAudit. It has no foreign keys, and no
            // relationship below mentions it, so deleting providers or instances never touches it.
            // Its times are datetime2, which has no offset, unlike the datetimeoffset columns on
            // the other entities.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<DateTime>("DTUEndTime")
                    .HasColumnType("datetime2");

                // decimal(18,2) keeps two fractional digits and at most sixteen integer digits. A
                // percentage such as 87.5 is stored as 87.50.
                b.Property<decimal>("DTUPercentage")
                    .HasColumnType("decimal(18,2)");

                b.Property<int>("RowCount")
                    .HasColumnType("int");

                // Task is optional and limited to 256 characters. The audit row carries no
                // provider or instance column, so this text and the timestamps are all that
                // describe a row.
                b.Property<string>("Task")
                    .HasColumnType("nvarchar(256)")
                    .HasMaxLength(256);

                b.Property<DateTime>("TimeStamp")
                    .HasColumnType("datetime2");

                b.HasKey("Id")
                    .HasName("PK_IdentityAudit");

                b.ToTable("_IdentityAudit");
            });

            // There is no surrogate key. The primary key is the triple (ProviderInstanceID,
            // SourceHashKey, TargetHashKey), so each instance can hold at most one row per source
            // and target pair. The pair (A, B) and the pair (B, A) are distinct rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("SourceHashKey")
                    .HasColumnType("bigint");

                b.Property<long>("TargetHashKey")
                    .HasColumnType("bigint");

                // Enabled is a bit and NOT NULL. It also appears in the LastModified index below,
                // so filtering on it can use that index once LastModified and Type lead.
                b.Property<bool>("Enabled")
                    .HasColumnType("bit");

                // This rowversion works as a concurrency token in the same way as on Identity: a
                // stale update or delete of a link affects no row and raises
                // DbUpdateConcurrencyException.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<DateTimeOffset>("LastModifiedDateOffset")
                    .HasColumnType("datetimeoffset");

                b.Property<byte>("Type")
                    .HasColumnType("tinyint");

                b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                // LastModified, then Type, then Enabled. A query for rows changed since a stored
                // rowversion, of one type and one enabled state, can seek on all three columns in
                // that order.
                b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                b.ToTable("IdentityLink");
            });

            // This table is keyed by (ProviderInstanceID, HashKey), so each instance has at most
            // one key row per hash. FQN and SyncState are both required, so a row cannot be saved
            // with either one null. FQN's limit of 448 characters means up to 896 bytes in
            // nvarchar.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey")
                    .HasColumnType("bigint");

                b.Property<string>("FQN")
                    .IsRequired()
                    .HasColumnType("nvarchar(448)")
                    .HasMaxLength(448);

                // SyncState here is varbinary(max), required binary data. By contrast,
                // ProviderInstance.SyncState further down is nvarchar(max) text, so the two are
                // not interchangeable.
                b.Property<byte[]>("SyncState")
                    .IsRequired()
                    .HasColumnType("varbinary(max)");

                b.Property<byte>("Type")
                    .HasColumnType("tinyint");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityLinkKey");

                // The index begins with the same two columns as the primary key, then adds FQN and
                // Type. Because the primary key already makes that pair unique, this index serves
                // reading the extra columns in key order rather than enforcing anything new.
                b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                    .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                b.ToTable("IdentityLinkKey");
            });

            // This is mapped to the table IdentityLinkResults and has no relationship, so its rows
            // are not removed when an instance is deleted. TargetProviderInstanceId is not part of
            // the key, so two results that differ only in target instance collide on
            // PK_IdentityLinkResult. LastModified here is plain varbinary(max), not a rowversion
            // or a concurrency token, so it holds whatever bytes the writer supplies.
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

                b.Property<byte[]>("LastModified")
                    .HasColumnType("varbinary(max)");

                b.Property<int>("TargetProviderInstanceId")
                    .HasColumnType("int");

                b.Property<byte>("Type")
                    .HasColumnType("tinyint");

                // The key uses SourceProviderInstanceId together with both hashes. The key and
                // column names here use "Id", while the other tables use "ID".
                b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLinkResult");

                b.ToTable("IdentityLinkResults");
            });

            // Keying on (ProviderInstanceId, HashKey) allows at most one ManagerName per hash per
            // instance. ManagerName is nullable nvarchar(max). There is no relationship, so these
            // rows outlive the instance they name.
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

            // The key (ProviderInstanceID, HashKey, Name) holds one value per property name per
            // hash within an instance. Inserting a second row with the same name is rejected as a
            // key violation, so a changed value has to update the existing row. Names can be up to
            // 256 characters and values up to 512.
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

                // smallint covers -32768 to 32767, and the C# short maps onto it exactly.
                b.Property<short>("CoreProperty")
                    .HasColumnType("smallint");

                // This rowversion is the concurrency token for a property row. Two writers
                // updating the same name and hash race: the one that read the older value gets
                // DbUpdateConcurrencyException.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<DateTimeOffset>("LastModifiedDateOffset")
                    .HasColumnType("datetimeoffset");

                // PropertyTypeId is a required foreign key into ProviderObjectPropertyType. With
                // the seed data below, for example, 17 refers to the row named "System.String". It
                // is not part of the key, so changing it updates the row in place.
                b.Property<int>("PropertyTypeId")
                    .HasColumnType("int");

                b.Property<string>("Value")
                    .HasColumnType("nvarchar(512)")
                    .HasMaxLength(512);

                b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                // The foreign key relationship cascades from ProviderObjectPropertyType. This
                // index lets a delete of a type find the dependent property rows without scanning
                // the table.
                b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                // Leading with ProviderInstanceID, then Name, then Value supports finding the
                // identities in one instance whose named property has a given value, such as every
                // row where Email equals some address.
                b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                b.ToTable("IdentityProperty");
            });

            // Name is required and limited to 50 characters. TypeId maps to column ProviderTypeID
            // and is the required foreign key into ProviderType.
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
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                b.Property<int>("TypeId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderTypeID");

                b.HasKey("Id")
                    .HasName("PK_Provider");

                // The unique index on (TypeId, Name) means two providers of the same type cannot
                // share a name, while providers of different types can.
                b.HasIndex("TypeId", "Name")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Provider_TypeId_Name");

                b.ToTable("Provider");
            });

            // This entity is the parent that most of the other tables hang off. It is a required
            // child of Provider, and its own Id is the foreign key target for identities, links,
            // link keys, properties, runtime configs, operation logs and run history.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // This nullable int is a concurrency token without being a rowversion. EF Core
                // includes its original value in the WHERE clause whenever it updates this row. If
                // another writer has set a different server id in the meantime, the update affects
                // no row and EF Core throws DbUpdateConcurrencyException.
                b.Property<int?>("ActiveServerId")
                    .IsConcurrencyToken()
                    .HasColumnType("int")
                    .HasColumnName("ActiveServerID");

                b.Property<bool>("Enabled")
                    .HasColumnType("bit");

                // This is nullable, so an instance row can exist without a value.
                b.Property<DateTimeOffset?>("LastSyncDateOffset")
                    .HasColumnType("datetimeoffset");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(255)")
                    .HasMaxLength(255);

                b.Property<int>("ProviderId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderID");

                // The column is a plain int with no check constraint in this model, so zero or
                // negative values are accepted by the database. Any range rule has to be enforced
                // by the code that writes the row.
                b.Property<int>("SyncIntervalMinutes")
                    .HasColumnType("int");

                // Here SyncState is nullable text, unlike the required binary SyncState on
                // IdentityLinkKey.
                b.Property<string>("SyncState")
                    .HasColumnType("nvarchar(max)");

                b.HasKey("Id")
                    .HasName("PK_ProviderInstance");

                // This index supports both the cascade from Provider and queries for one
                // provider's instances.
                b.HasIndex("ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                // Id is already the unique primary key. This index pairs it with ProviderId, so a
                // query reading both columns by Id can be served from the index.
                b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                b.ToTable("ProviderInstance");
            });

            // The config key is required and limited to 50 characters. The value is required
            // nvarchar(max), so an empty string is allowed but null is not. The unique index below
            // holds one value per key per instance, and the cascade from ProviderInstance removes
            // an instance's config with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<string>("ConfigKey")
                    .IsRequired()
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                b.Property<string>("ConfigValue")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<int>("ProviderInstanceId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderInstanceID");

                b.HasKey("Id")
                    .HasName("PK_ProviderInstanceRuntimeConfig");

                // A second row with the same ProviderInstanceID and ConfigKey fails the unique
                // index. Changing a setting therefore has to update the existing row. The index
                // name ends in "_Name", but the column it covers is ConfigKey.
                b.HasIndex("ProviderInstanceId", "ConfigKey")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                b.ToTable("ProviderInstanceRuntimeConfig");
            });

            // Name is required and limited to 50 characters. Each row belongs to one ProviderType
            // through ProviderTypeID, and this table is not unique on (ProviderTypeId, Name), so
            // the database itself does not block duplicate names for one type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                b.Property<int>("ProviderTypeId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderTypeID");

                b.HasKey("Id")
                    .HasName("PK_ProviderObject");

                b.HasIndex("ProviderTypeId")
                    .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                b.ToTable("ProviderObject");

                // The seed holds eleven rows. ProviderTypeId values 1 to 5 each get a "User" and a
                // "Group" row, and type 3 also gets "Fsp" with Id 7. Type 6 gets no rows. Because
                // Id is an identity column, EF Core inserts these fixed ids with IDENTITY_INSERT
                // switched on. Later migrations match seed rows by Id, so editing a row produces
                // an update and removing one produces a delete.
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

            // Each row names one property of one ProviderObject and has a
            // ProviderObjectPropertyType. ComputedProperty and IsCore are NOT NULL bits. There is
            // no unique index on (ProviderObjectId, Name), so the database does not prevent the
            // same name twice on one object.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<bool>("ComputedProperty")
                    .HasColumnType("bit");

                b.Property<bool>("IsCore")
                    .HasColumnType("bit");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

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

                // The seed holds 87 rows with ids 1 to 87. They are matched by Id, not by
                // position, so rows 59 and 60 sit among object 4's rows. Every row uses
                // ProviderObjectPropertyTypeId 17, which the type seed names "System.String".
                // Name, Description, Email and DisplayName are the IsCore rows on objects 1, 2, 4,
                // 5, 6, 8, 9, 10 and 11. Objects 10 and 11 repeat the names of 1 and 2. Only rows
                // 28, 43 and 60 have ComputedProperty true, and their names contain a '|'.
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
                    },
                    new
                    {
                        Id = 61,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "Name",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 62,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "Description",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 63,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "Email",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 64,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "DisplayName",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 65,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "Manager",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 66,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "ID",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 67,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "ObjectId",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 68,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "ObjectSID",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 69,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "GroupID",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 70,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "FaxNumber",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 71,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "GivenName",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 72,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "Surname",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 73,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "City",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 74,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "Country",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 75,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "Department",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 76,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "JobTitle",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 77,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "PostalCode",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 78,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "State",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 79,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "StreetAddress",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 80,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "TelephoneNumber",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 81,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "UserPrincipalName",
                        ProviderObjectId = 10,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 82,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "Name",
                        ProviderObjectId = 11,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 83,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "Description",
                        ProviderObjectId = 11,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 84,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "Email",
                        ProviderObjectId = 11,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 85,
                        ComputedProperty = false,
                        IsCore = true,
                        Name = "DisplayName",
                        ProviderObjectId = 11,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 86,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "ID",
                        ProviderObjectId = 11,
                        ProviderObjectPropertyTypeId = 17
                    },
                    new
                    {
                        Id = 87,
                        ComputedProperty = false,
                        IsCore = false,
                        Name = "ObjectId",
                        ProviderObjectId = 11,
                        ProviderObjectPropertyTypeId = 17
                    });
            });

            // This entity pairs two ProviderObjectProperty ids. The composite key is its only
            // data. The relationship declared later ties only TargetProviderObjectPropertyID to a
            // property.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.Property<int>("SourceProviderObjectPropertyId")
                    .HasColumnType("int")
                    .HasColumnName("SourceProviderObjectPropertyID");

                b.Property<int>("TargetProviderObjectPropertyId")
                    .HasColumnType("int")
                    .HasColumnName("TargetProviderObjectPropertyID");

                // Because the pair itself is the key, a source can map to many targets and a
                // target can have many sources. Repeating the same pair is rejected.
                b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                    .HasName("PK_ProviderObjectPropertyMapping");

                // The primary key leads with the source column, so a lookup by target alone, such
                // as the cascade delete when a target property goes, needs this separate index.
                b.HasIndex("TargetProviderObjectPropertyId")
                    .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                b.ToTable("ProviderObjectPropertyMapping");

                // The seed holds eight pairs. Property 28 (computed, object 3) maps to 21
                // (UserPrincipalName on object 1), to 43 (computed, object 5) and to 81
                // (UserPrincipalName on object 10). Property 60 (computed, object 4) maps to 27
                // and 87, the ObjectId rows on objects 2 and 11. Property 59 (ObjectSID, object 4)
                // maps to 48 (ObjectSID, object 6). Property 49 (ObjectSID on Fsp object 7) maps
                // to 40 and 48, the ObjectSID rows on objects 5 and 6.
                b.HasData(
                    new
                    {
                        SourceProviderObjectPropertyId = 28,
                        TargetProviderObjectPropertyId = 21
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
                    },
                    new
                    {
                        SourceProviderObjectPropertyId = 28,
                        TargetProviderObjectPropertyId = 81
                    },
                    new
                    {
                        SourceProviderObjectPropertyId = 60,
                        TargetProviderObjectPropertyId = 87
                    });
            });

            // Id has no ValueGeneratedOnAdd and no identity strategy, so it is a plain int key.
            // Every inserted row, seeded or not, must supply its own Id. Name is required and
            // limited to 255 characters.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
            {
                b.Property<int>("Id")
                    .HasColumnType("int")
                    .HasColumnName("ID");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(255)")
                    .HasMaxLength(255);

                b.HasKey("Id")
                    .HasName("PK_ProviderObjectPropertyType");

                b.ToTable("ProviderObjectPropertyType");

                // The seed holds 38 rows. Ids 0 to 18 name scalar types, and ids 32 to 50 name the
                // matching list types. Each list row's Id is its element type's Id plus 32: for
                // example, 17 "System.String" pairs with 49, and 18 "System.Guid" pairs with 50.
                // Ids 19 to 31 are not seeded. Id 0 is a valid key here because the column is not
                // an identity.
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

            // Id is an identity, but the seed below supplies explicit ids 1 to 6, so EF Core
            // writes them with IDENTITY_INSERT. Rows added later by the application get values the
            // identity assigns, which are ordinarily above the seeded ones. Type is required and
            // unique through the index below. ExecutingType is optional.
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
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                b.HasKey("Id")
                    .HasName("PK_ProviderType");

                // Type holds up to 50 characters and must be unique across all provider types. A
                // seven-row insert that reuses any seeded label fails this index.
                b.HasIndex("Type")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderType_Type");

                b.ToTable("ProviderType");

                // The seed holds six provider types. Each ExecutingType is in the
                // assembly-qualified form .NET type loading accepts: type name, assembly name,
                // culture and public key token, separated by commas. Every string must fit in 255
                // characters. The short Type labels are what the unique index compares.
                // ProviderObject seeds reference ids 1 to 5, not 6.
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

            // The key is (ID, ConfigKey), so one Guid can own many keys, each with one value.
            // ConfigKey has no IsRequired, but as part of the primary key it cannot be null.
            // ConfigValue is required nvarchar(max). There are no relationships, so nothing
            // cascades into this table.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnType("uniqueidentifier")
                    .HasColumnName("ID");

                b.Property<string>("ConfigKey")
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                b.Property<string>("ConfigValue")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.HasKey("Id", "ConfigKey")
                    .HasName("PK_RepositoryConfig");

                b.ToTable("RepositoryConfig");
            });

            // This is a bigint identity log table. Url, User, Data and OperationName are unbounded
            // nullable text. Each row must name an existing ProviderInstance, and the cascade
            // declared later deletes an instance's log rows with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ResourceOperationLog", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("bigint")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // Entries that share a CorrelationID can be fetched together through the index on
                // this column.
                b.Property<Guid>("CorrelationId")
                    .HasColumnType("uniqueidentifier")
                    .HasColumnName("CorrelationID");

                b.Property<string>("Data")
                    .HasColumnType("nvarchar(max)");

                // DurationTime is a NOT NULL int, so a missing duration has to be written as some
                // value instead of null.
                b.Property<int>("DurationTime")
                    .HasColumnType("int")
                    .HasColumnName("DurationTime");

                b.Property<byte>("LogType")
                    .HasColumnType("tinyint");

                b.Property<string>("OperationName")
                    .HasColumnType("nvarchar(max)")
                    .HasColumnName("OperationName");

                b.Property<int>("ProviderInstanceId")
                    .HasColumnType("int")
                    .HasColumnName("ProviderInstanceID");

                b.Property<DateTimeOffset>("Timestamp")
                    .HasColumnType("datetimeoffset");

                b.Property<string>("Url")
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("User")
                    .HasColumnType("nvarchar(max)");

                b.HasKey("Id")
                    .HasName("PK_ResourceOperationLog");

                // This index serves lookups by correlation id, and the next two serve per-instance
                // queries and time-range queries. None of the three is unique.
                b.HasIndex("CorrelationId")
                    .HasName("IX_SyncEngine_ResourceOperationLog_CorrelationId");

                b.HasIndex("ProviderInstanceId")
                    .HasName("IX_SyncEngine_ResourceOperationLog_ProviderInstanceId");

                b.HasIndex("Timestamp")
                    .HasName("IX_SyncEngine_ResourceOperationLog_Timestamp");

                b.ToTable("ResourceOperationLog");
            });

            // The key is a bigint identity, and rows hang off ProviderInstance. SyncStart is
            // required. SyncEnd and the three counts are nullable, so a row can be saved before
            // those values exist.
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

                // RunStatus is a tinyint, so it can hold 0 to 255. Its meaning is defined outside
                // this model.
                b.Property<byte>("RunStatus")
                    .HasColumnType("tinyint");

                b.Property<DateTimeOffset?>("SyncEnd")
                    .HasColumnType("datetimeoffset");

                b.Property<DateTimeOffset>("SyncStart")
                    .HasColumnType("datetimeoffset");

                b.HasKey("Id")
                    .HasName("PK_RunHistory");

                b.HasIndex("ProviderInstanceId")
                    .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                b.ToTable("RunHistory");
            });

            // The CLR entity is named StatusIndicator, but it maps to the table Status. It must
            // match Up: ID as a bigint identity, HostName as required nvarchar(255), both status
            // columns as nvarchar(50), and both dates as nullable datetimeoffset. If this
            // description and Up disagree, the model EF Core records for this migration no longer
            // matches the table it created.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.StatusIndicator", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("bigint")
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // IsRequired here corresponds to nullable: false for HostName in Up. The explicit
                // column names on this entity equal the property names, so each mapping reads the
                // same on both sides.
                b.Property<string>("HostName")
                    .IsRequired()
                    .HasColumnType("nvarchar(255)")
                    .HasMaxLength(255)
                    .HasColumnName("HostName");

                b.Property<DateTimeOffset?>("ResolversLastDate")
                    .HasColumnType("datetimeoffset")
                    .HasColumnName("ResolversLastDate");

                b.Property<string>("ResolversStatus")
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50)
                    .HasColumnName("ResolversStatus");

                b.Property<DateTimeOffset?>("SyncEngineLastDate")
                    .HasColumnType("datetimeoffset")
                    .HasColumnName("SyncEngineLastDate");

                b.Property<string>("SyncEngineStatus")
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50)
                    .HasColumnName("SyncEngineStatus");

                // This key has the same name, PK_Status, that Up gives the primary key.
                b.HasKey("Id")
                    .HasName("PK_Status");

                // This unique index on HostName has the same name as the one Up creates, so the
                // model and the database agree on it.
                b.HasIndex("HostName")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Status_HostName");

                b.HasIndex("ResolversLastDate")
                    .HasName("IX_SyncEngine_Status_ResolversLastDate");

                b.HasIndex("SyncEngineLastDate")
                    .HasName("IX_SyncEngine_Status_SyncEngineLastDate");

                b.ToTable("Status");
            });

            // Relationships come after every entity has been declared, because each one refers to
            // other entities by name. In this one, deleting a ProviderInstance makes SQL Server
            // delete its Identity rows through ON DELETE CASCADE, and EF Core also deletes any
            // matching rows it is tracking. IsRequired makes ProviderInstanceId a non-null foreign
            // key. IdentityAudit, IdentityLinkResult, IdentityManagerResult, RepositoryConfig and
            // StatusIndicator get no relationship in this method.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("Identities")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting an instance removes all of its link rows. The WithMany name "IdentityLinks"
            // is the collection that ProviderInstance exposes for them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("IdentityLinks")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Link key rows are keyed by (ProviderInstanceID, HashKey), so this foreign key is
            // also the first column of their primary key. Deleting the instance clears them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("LinkKeys")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // IdentityProperty has two required parents, and deleting either one removes the row.
            // For example, deleting property type 17 would remove every IdentityProperty row of
            // that type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
            {
                // The same type table is also the parent of ProviderObjectProperty below. With the
                // seed data, all 87 seeded properties use type 17, so deleting that type cascades
                // through every seeded property and then into their mappings.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                    .WithMany("IdentityProperties")
                    .HasForeignKey("PropertyTypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // This is the second parent. Deleting an instance removes all of its property rows
                // as well as its identities.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("IdentityProperties")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // This is the top of the longest cascade chain. Deleting a ProviderType row deletes
            // its Providers, then their ProviderInstances, then everything keyed to those
            // instances. Separately, it deletes its ProviderObjects and their properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                    .WithMany("Providers")
                    .HasForeignKey("TypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting a Provider deletes its instances, and through them every identity, link,
            // link key, property, runtime config, operation log and run history row that belongs
            // to them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                    .WithMany("Instances")
                    .HasForeignKey("ProviderId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Runtime config rows cannot outlive their instance. Together with the unique index on
            // (ProviderInstanceID, ConfigKey), each live instance has at most one value per key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("RuntimeConfigs")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting a ProviderType also removes its ProviderObjects. For seeded type 3, that
            // means the User, Group and Fsp rows, ids 5 to 7.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                    .WithMany("ProviderObjects")
                    .HasForeignKey("ProviderTypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // ProviderObjectProperty has two required parents, its object and its value type, and
            // deleting either one removes the property row.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                    .WithMany("Properties")
                    .HasForeignKey("ProviderObjectId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // This is the second cascade path into ProviderObjectProperty, starting from the
                // type table instead of from ProviderObject.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                    .WithMany("Properties")
                    .HasForeignKey("ProviderObjectPropertyTypeId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Only the target column is tied to a property here. Deleting property 48 removes the
            // mappings 59→48 and 49→48 through this cascade, while the source column has no
            // foreign key in this model.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                    .WithMany("Mappings")
                    .HasForeignKey("TargetProviderObjectPropertyId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Operation log rows go with their instance, so deleting the instance also removes its
            // log history.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ResourceOperationLog", b =>
            {
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("ResourceOperationLogs")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Run history rows also cascade from their instance. Once an instance is deleted, its
            // run records are gone as well.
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
