/*
 * Adds a nullable ScimID column to the SyncEngine Identity table and rewrites the GetIdentities
 * stored procedure so its result set returns that column; Down undoes both steps in reverse order.
 * Up and Down each hand AlterProcedure a full procedure body plus four parameter descriptors, so
 * the SELECT list, the rowversion window, the ordering and the closing GetDTUStatus call have to
 * stay in step between the two. BuildTargetModel does not touch the database. It records the whole
 * entity model as it stands after this migration, including seed rows and relationships, and EF
 * Core diffs against that record when it scaffolds later migrations. The two attributes bind the
 * class to SyncEngineContext and give the migration identifier that places it among the others.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Models;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// Adds ScimID to Identity table and updates GetIdentities stored procedure to return it.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20250926143629_AddIdentityScimID")]
    public class AddIdentityScimID : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Add new nullable column
            migrationBuilder.AddColumn<string>(
                name: "ScimID",
                schema: "SyncEngine",
                table: "Identity",
                maxLength: 256,
                nullable: true);

            // Recreate GetIdentities to include ScimID
            migrationBuilder.AlterProcedure("SyncEngine", "GetIdentities",
                $@"
                    SELECT 
                        [ProviderInstanceID]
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
                        ,[ExternalID]
                        ,[ScimID]
                    FROM [SyncEngine].[Identity] WITH (READCOMMITTED)
                    WHERE [Type] IN (1,3) -- User & Group
                        AND ([LastModified] > @Start AND [LastModified] <= @End)
                    ORDER BY [LastModified];
                    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT,  @DTUPercentage = @DTUPercentage OUTPUT;",
                new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true });
        }

        /// <summary>
        /// Reverses Up in the opposite order. The procedure is first rewritten without [ScimID] and
        /// only then is the column dropped, so the procedure text never names a column that no
        /// longer exists. Apart from that one column, the filter, the ordering, the GetDTUStatus
        /// call and the four parameter descriptors match Up, so callers keep the same window and
        /// the same output contract. The body here is built from two literals, and the second
        /// supplies the line break before the EXEC statement explicitly. Dropping the column
        /// discards any ScimID values written since Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Restore GetIdentities without ScimID
            migrationBuilder.AlterProcedure("SyncEngine", "GetIdentities",
                $@"
                    SELECT 
                        [ProviderInstanceID]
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
                        ,[ExternalID]
                    FROM [SyncEngine].[Identity] WITH (READCOMMITTED)
                    WHERE [Type] IN (1,3) -- User & Group
                        AND ([LastModified] > @Start AND [LastModified] <= @End)
                    ORDER BY [LastModified];
"
+ "\r\n                    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT, \u00A0@DTUPercentage = @DTUPercentage OUTPUT;",
                new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true });

            // Drop ScimID column
            migrationBuilder.DropColumn(
                name: "ScimID",
                schema: "SyncEngine",
                table: "Identity");
        }

        /// <summary>
        /// Describes, for EF Core's migration tooling, the full model after this migration: column
        /// types and lengths, keys, index names, concurrency tokens, seed rows and relationships.
        /// Nothing here runs against the database. The next migration is computed as the difference
        /// between this snapshot and the context's model at that time. Editing a value here
        /// therefore changes what the next scaffolded migration emits, not the current schema. The
        /// entries must match the schema that Up actually produces, or the next diff will try to
        /// add things that already exist or drop things that are already gone.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The default schema puts every ToTable call below that gives only a bare name into
            // SyncEngine, the same schema that Up and Down name explicitly. The annotations record
            // the tooling version and SQL Server's 128-character identifier limit. They also
            // record that integer keys marked ValueGeneratedOnAdd default to IDENTITY columns.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "3.1.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity is the only table whose shape this migration changes. Its property list now
            // includes ScimID, and its (LastModified, Type) index covers the same two columns that
            // GetIdentities filters on.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Surrogate key. The CLR property Id maps to column ID and is filled by an
                    // IDENTITY column on insert. A new entity therefore carries 0 until
                    // SaveChanges reads the generated value back.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // None of these text columns calls IsRequired, so each is nullable. Each
                    // HasMaxLength matches the size in its nvarchar type, and the two must change
                    // together.
                    b.Property<string>("Description")
                        .HasMaxLength(1024)
                        .HasColumnType("nvarchar(1024)");

                    b.Property<string>("DisplayName")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    b.Property<string>("Email")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    // ExternalID is capped at 255 characters, while the new ScimID allows 256.
                    // Both are optional and both appear in the GetIdentities SELECT list.
                    b.Property<string>("ExternalID")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    // HashKey is a plain bigint with no uniqueness of its own. The composite
                    // (ProviderInstanceId, HashKey, Type) index below is not unique either, so
                    // this model does not prevent duplicate triples.
                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    // KEY is a reserved word in T-SQL, which is why the GetIdentities body
                    // brackets this column as [Key]. Any hand-written SQL against this table must
                    // do the same.
                    b.Property<string>("Key")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    // LastModified is a SQL Server rowversion. The server writes a new, higher
                    // 8-byte value across the database on every insert and update, which is what
                    // lets GetIdentities use it as a change cursor. As a concurrency token, EF
                    // adds the originally read value to the WHERE clause of updates and deletes.
                    // If another writer changed the row in between, no row matches and SaveChanges
                    // throws DbUpdateConcurrencyException.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // LastModifiedDateOffset is an ordinary datetimeoffset. Unlike the rowversion
                    // beside it, nothing in this model generates it, so whatever code saves the
                    // row must set it.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    // ManagerHashKey is a nullable bigint with no relationship declared in this
                    // model, so the database does not check its value against any other row.
                    b.Property<long?>("ManagerHashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("Name")
                        .HasMaxLength(200)
                        .HasColumnType("nvarchar(200)");

                    // The CLR name ProviderInstanceId maps to column ProviderInstanceID. This is
                    // the required foreign key to ProviderInstance, configured with cascade delete
                    // near the end of this method.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // This is the column Up adds. It is nvarchar(256) and nullable because it has
                    // no IsRequired, matching maxLength 256 and nullable true in the AddColumn
                    // call. If either side changes alone, the next scaffolded migration will emit
                    // an AlterColumn to reconcile them.
                    b.Property<string>("ScimID")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    // Status and Type are single-byte tinyint codes with a range of 0 to 255.
                    // GetIdentities returns only rows whose Type is 1 or 3.
                    b.Property<byte>("Status")
                        .HasColumnType("tinyint");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    // The primary key is on ID alone. HasName fixes the constraint name as
                    // PK_Identity, so scripts and later migrations can refer to it directly.
                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // Non-unique index whose leading column is the rowversion that GetIdentities
                    // ranges over, followed by Type, the procedure's second filter column.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // Non-unique index that leads with the foreign key column and adds HashKey and
                    // Type, suited to looking up an identity within one provider instance.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // IdentityAudit maps to the underscore-prefixed table _IdentityAudit and has no
            // relationships. Each row carries a task name, a row count, a timestamp and the two
            // DTU figures.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    // Same IDENTITY surrogate-key pattern as Identity.Id. The CLR property Id maps
                    // to column ID.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DTUEndTime is datetime2 here, while the GetIdentities output parameter of
                    // the same name is declared DATETIME.
                    b.Property<DateTime>("DTUEndTime")
                        .HasColumnType("datetime2");

                    // Stored as decimal(18,2), which is wider than the DECIMAL(5, 2) output
                    // parameter of GetIdentities. That parameter tops out at 999.99.
                    b.Property<decimal>("DTUPercentage")
                        .HasColumnType("decimal(18,2)");

                    // The name RowCount is used as is; as a CLR property, EF maps it to a column
                    // of the same name.
                    b.Property<int>("RowCount")
                        .HasColumnType("int");

                    // Task is optional and capped at 256 characters.
                    b.Property<string>("Task")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    // TimeStamp is a datetime2 column, not a rowversion, so nothing generates it.
                    b.Property<DateTime>("TimeStamp")
                        .HasColumnType("datetime2");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    b.ToTable("_IdentityAudit");
                });

            // IdentityLink has no surrogate key. Its key is the composite set a few lines below,
            // so each source–target pair can appear only once per provider instance, and inserting
            // it again fails with a key violation.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    // This is part of the composite key and also the required foreign key to
                    // ProviderInstance, configured with cascade delete further down.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // SourceHashKey and TargetHashKey are bigint values with no relationship
                    // declared in this model, so nothing links them to Identity rows in the
                    // database.
                    b.Property<long>("SourceHashKey")
                        .HasColumnType("bigint");

                    b.Property<long>("TargetHashKey")
                        .HasColumnType("bigint");

                    // Enabled is a bit column and is also the last column of the LastModified
                    // index below.
                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // Same rowversion and concurrency-token setup as Identity.LastModified. It is
                    // server-stamped on every change, and EF checks it on update and delete.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // An application-set offset alongside the server-generated rowversion; nothing
                    // in this model generates it.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    // The composite primary key is (ProviderInstanceId, SourceHashKey,
                    // TargetHashKey). The pair alone is not unique across instances.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // Non-unique index that leads with the rowversion, so change scans over links
                    // can seek by stamp and then narrow by Type and Enabled.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // IdentityLinkKey is keyed by (ProviderInstanceId, HashKey), so each instance holds at
            // most one row per hash.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // HashKey is the second half of the composite key and has no uniqueness on its
                    // own.
                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    // FQN is required, so saving it as null fails. It is capped at 448 characters
                    // and is also part of the wider index below.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448)
                        .HasColumnType("nvarchar(448)");

                    // SyncState here is required binary data (varbinary(max)).
                    // ProviderInstance.SyncState, by contrast, is text (nvarchar(max)).
                    b.Property<byte[]>("SyncState")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    // Type is a tinyint code that sits only in the non-unique index, not in the
                    // key.
                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    // The composite primary key of the two leading columns, with a fixed
                    // constraint name.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // This index repeats the key columns and adds FQN and Type. It is not unique,
                    // so it adds no constraint beyond the primary key.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // IdentityLinkResult maps to the plural table IdentityLinkResults and has no foreign
            // keys or secondary indexes. Its column names are the CLR property names unchanged, so
            // SourceProviderInstanceId is not renamed to an ID suffix the way other tables do.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    // SourceProviderInstanceId is part of the key. No HasColumnName is given, so
                    // the column keeps this exact name.
                    b.Property<int>("SourceProviderInstanceId")
                        .HasColumnType("int");

                    b.Property<long>("SourceHashKey")
                        .HasColumnType("bigint");

                    b.Property<long>("TargetHashKey")
                        .HasColumnType("bigint");

                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // LastModified here is plain varbinary(max), not a rowversion. Nothing
                    // generates it and EF performs no concurrency check on it.
                    b.Property<byte[]>("LastModified")
                        .HasColumnType("varbinary(max)");

                    // TargetProviderInstanceId is carried as data but is not in the key.
                    b.Property<int>("TargetProviderInstanceId")
                        .HasColumnType("int");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");
                    // The key leaves TargetProviderInstanceId out. Two rows that differ only in
                    // target instance therefore collide on the primary key.
                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // IdentityManagerResult maps to IdentityManagerResults and is keyed by
            // (ProviderInstanceId, HashKey), so there is at most one manager name per hash per
            // instance. No relationships are declared for it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int");

                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    // ManagerName is optional and unbounded (nvarchar(max)).
                    b.Property<string>("ManagerName")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // IdentityProperty stores named values per identity. Its key (ProviderInstanceId,
            // HashKey, Name) means that writing the same Name twice for one hash in one instance
            // is a key violation, not a second row.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // HashKey is the middle column of the key. No relationship to Identity is
                    // declared in this model.
                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    // Name is part of the primary key, so even though no IsRequired is written it
                    // cannot be null. It is capped at 256 characters.
                    b.Property<string>("Name")
                        .HasMaxLength(256)
                        .HasColumnType("nvarchar(256)");

                    // CoreProperty is a smallint, so its range is -32768 to 32767.
                    b.Property<short>("CoreProperty")
                        .HasColumnType("smallint");

                    // Same server-stamped rowversion concurrency token as the other identity
                    // tables.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    // PropertyTypeId is a required foreign key into the ProviderObjectPropertyType
                    // lookup seeded below. For example, 17 there is System.String and 49 is
                    // IList<System.String>.
                    b.Property<int>("PropertyTypeId")
                        .HasColumnType("int");

                    // Value is capped at 512 characters and is the last column of the
                    // (ProviderInstanceId, Name, Value) index, so lookups by property value within
                    // one instance can use that index.
                    b.Property<string>("Value")
                        .HasMaxLength(512)
                        .HasColumnType("nvarchar(512)");

                    // The composite primary key, with a fixed constraint name.
                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    // Non-unique index on the PropertyTypeId foreign key column.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // Non-unique index on (ProviderInstanceId, Name, Value). Unlike the key, it
                    // has no HashKey, so it serves searches that start from a property name and
                    // value.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // Provider is a named configuration under one ProviderType. The unique (TypeId, Name)
            // index lets two providers share a Name only when their types differ.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    // IDENTITY surrogate key mapped to column ID.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Enabled is a non-nullable bit, so every Provider row must carry a value.
                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // Name is required and at most 50 characters, and it is the second column of
                    // the unique index.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // The CLR name is TypeId but the column is ProviderTypeID. This is the
                    // required foreign key to ProviderType, with cascade delete.
                    b.Property<int>("TypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderTypeID");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // Unique index on (TypeId, Name). Inserting a second provider with the same
                    // name under the same type fails with a unique-key violation.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // ProviderInstance is the parent of identities, links, link keys, properties, runtime
            // config and run history through the cascade relationships at the end of this method.
            // Deleting one instance therefore removes all of those rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    // IDENTITY surrogate key mapped to column ID.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ActiveServerId is a nullable concurrency token that the server does not
                    // generate. EF puts the value it last read into the WHERE clause of every
                    // update and delete. If two contexts read the same ActiveServerID and both
                    // save a change, the second save matches no row and throws
                    // DbUpdateConcurrencyException.
                    b.Property<int?>("ActiveServerId")
                        .IsConcurrencyToken()
                        .HasColumnType("int")
                        .HasColumnName("ActiveServerID");

                    // Enabled is a non-nullable bit.
                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // LastSyncDateOffset is nullable, so an instance can exist without any
                    // recorded sync time.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset")
                        .HasColumnType("datetimeoffset");

                    // Name is required and up to 255 characters. No unique index is declared on
                    // it.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    // The CLR name ProviderId maps to column ProviderID. This is the required
                    // foreign key to Provider, with cascade delete.
                    b.Property<int>("ProviderId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderID");

                    // SyncIntervalMinutes is a non-nullable int; this model declares no range
                    // check on it.
                    b.Property<int>("SyncIntervalMinutes")
                        .HasColumnType("int");

                    // SyncState here is optional text of unbounded length, unlike the required
                    // binary SyncState on IdentityLinkKey.
                    b.Property<string>("SyncState")
                        .HasColumnType("nvarchar(max)");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    // Non-unique index on the ProviderId foreign key column.
                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // A second non-unique index that leads with the primary key and appends
                    // ProviderId.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // ProviderInstanceRuntimeConfig holds per-instance key/value settings. The unique
            // (ProviderInstanceId, ConfigKey) index allows at most one value per key per instance,
            // and a second insert of the same key fails.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    // IDENTITY surrogate key mapped to column ID.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ConfigKey is required and at most 50 characters, and it forms the second
                    // column of the unique index.
                    b.Property<string>("ConfigKey")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // ConfigValue is required and unbounded (nvarchar(max)).
                    b.Property<string>("ConfigValue")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // The required foreign key to ProviderInstance, with cascade delete.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderInstanceRuntimeConfig");

                    // Unique index on (ProviderInstanceId, ConfigKey). The constraint name given
                    // here must be used exactly as written when referring to it.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject lists the object kinds each provider type handles. The seed gives
            // every ProviderTypeId from 1 to 5 a User row and a Group row, and type 3 also has a
            // third kind with Id 7, for eleven rows in all. Nothing stops the same Name appearing
            // under different types.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    // The key is an IDENTITY column, yet the seed supplies explicit Ids. EF Core's
                    // SQL Server provider inserts seed rows with their given key values.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Name is required and at most 50 characters, and it is not unique.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // ProviderTypeId is the required foreign key to ProviderType, with cascade
                    // delete, mapped to column ProviderTypeID.
                    b.Property<int>("ProviderTypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderTypeID");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderObject");

                    // Non-unique index on the ProviderTypeId foreign key column.
                    b.HasIndex("ProviderTypeId")
                        .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                    // EF matches seed rows by Id against the previous snapshot. Changing a value
                    // below produces an UpdateData in the next migration, and removing a row
                    // produces a DeleteData.
                    b.ToTable("ProviderObject");

                    // Seed data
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

            // ProviderObjectProperty defines which named properties each ProviderObject has.
            // ProviderObjectPropertyMapping further down links these rows by Id, so the seeded Ids
            // carry meaning beyond this table.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    // IDENTITY surrogate key mapped to column ID. Every seeded row supplies its
                    // own Id.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ComputedProperty is true for only three seeded rows, Ids 28, 43 and 60. Each
                    // of those has a name with a pipe-separated prefix.
                    b.Property<bool>("ComputedProperty")
                        .HasColumnType("bit");

                    // IsCore is true exactly on the Name, Description, Email and DisplayName rows.
                    // These four head the property list of most objects.
                    b.Property<bool>("IsCore")
                        .HasColumnType("bit");

                    // Name is required and at most 50 characters. No unique index is declared, so
                    // the same Name repeats across objects, as ObjectSID does on objects 1, 4, 5,
                    // 6, 7 and 10.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // ProviderObjectId is the required foreign key to ProviderObject, with cascade
                    // delete, mapped to column ProviderObjectID.
                    b.Property<int>("ProviderObjectId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderObjectID");

                    // ProviderObjectPropertyTypeId is the required foreign key into the type
                    // lookup. Every seeded row uses 17, which is System.String in that seed.
                    b.Property<int>("ProviderObjectPropertyTypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderObjectPropertyTypeID");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectProperty");

                    // Non-unique index on the ProviderObjectId foreign key column.
                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    // Non-unique index on the type foreign key column.
                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    // Every Id from 1 to 87 is used exactly once, and EF rejects two seed rows
                    // with the same key. Ids 59 and 60 appear after 33 because they belong to
                    // object 4, but list order has no effect. ProviderObjectId 3 holds only Id 28
                    // and object 7 holds only Id 49.
                    b.ToTable("ProviderObjectProperty");

                    // Objects 1 and 10 each carry the same 21-property list, in the same order:
                    // the four core names followed by Manager, ID, ObjectId, ObjectSID, GroupID
                    // and the address and contact fields. Objects 2 and 11 each carry the four
                    // core names plus ID and ObjectId.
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

            // ProviderObjectPropertyMapping pairs a source property with a target property by Id.
            // Its composite key lets one source feed several targets and one target take several
            // sources, with each pair stored once.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    // The source Id has no relationship declared in this model, so the database
                    // does not check it against ProviderObjectProperty.
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnType("int")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    // The target Id is a required foreign key with cascade delete. Deleting a
                    // ProviderObjectProperty removes every mapping in which it is the target.
                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnType("int")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    // The composite primary key is (source, target), with a fixed constraint name.
                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    // Non-unique index on the target column, which the key cannot serve because
                    // the key leads with the source column.
                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    // In the seed that follows, source 28 (the computed property of object 3) maps
                    // to 21, 43 and 81: UserPrincipalName on object 1, the computed property on
                    // object 5, and UserPrincipalName on object 10. Source 60 maps to the ObjectId
                    // rows 27 and 87. Sources 59 and 49, the ObjectSID rows of objects 4 and 7,
                    // map to the ObjectSID rows 48, and 40 and 48, respectively.
                    b.ToTable("ProviderObjectPropertyMapping");

                    // Seed data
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

            // ProviderObjectPropertyType is a lookup of CLR type names. Its Id has no
            // ValueGeneratedOnAdd, so it is an ordinary int key and every value comes from the
            // seed.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    // Ids 0 to 18 hold scalar types and 32 to 50 hold their list forms, leaving 19
                    // to 31 unused. For Ids 0 to 18, the list form sits at scalar Id plus 32. For
                    // example, 17 is System.String and 49 is IList<System.String>, and 0,
                    // System.Object, pairs with 32.
                    b.Property<int>("Id")
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    // Name is required and at most 255 characters. It holds the type names as
                    // text, and nothing here makes it unique.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    // The primary key is on the hand-assigned Id, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    // This table is the parent of both ProviderObjectProperty and IdentityProperty
                    // through cascade relationships. Deleting a type row therefore removes every
                    // property definition and every stored identity property of that type.
                    b.ToTable("ProviderObjectPropertyType");

                    // Seed data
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

            // ProviderType seeds five provider kinds. Each pairs a short Type name with an
            // ExecutingType string in assembly-qualified form: type name, assembly name, culture
            // and public key token.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    // IDENTITY surrogate key mapped to column ID. The seed supplies Ids 1 to 5,
                    // which ProviderObject rows reference through ProviderTypeId.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ExecutingType is optional and capped at 255 characters, so each seeded
                    // string must fit within that length.
                    b.Property<string>("ExecutingType")
                        .HasMaxLength(255)
                        .HasColumnType("nvarchar(255)");

                    // Type is required and at most 50 characters, and the unique index below keeps
                    // it distinct across rows.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // The primary key is on the IDENTITY column, with a fixed constraint name.
                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    // Unique index on Type. Inserting a row with a Type that already exists fails
                    // with a unique-key violation.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    // ProviderType sits at the top of two cascade chains, through Provider and
                    // through ProviderObject. Deleting one of these rows reaches down to
                    // instances, identities, properties and mappings.
                    b.ToTable("ProviderType");

                    // Seed data
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" },
                        new { Id = 5, ExecutingType = "SourceCode.Sync.Providers.MSGraph.IdentityProvider, SourceCode.Sync.Providers.MSGraph, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "MSGraph" }
                        );
                });

            // RepositoryConfig has no generated key. Rows are identified by a Guid ID plus
            // ConfigKey, so one Guid can carry many keys, each once.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    // The Guid ID is supplied by the caller, since no value generation is
                    // configured for it.
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier")
                        .HasColumnName("ID");

                    // ConfigKey has no IsRequired, but as part of the primary key it still cannot
                    // be null.
                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // ConfigValue is required and unbounded (nvarchar(max)).
                    b.Property<string>("ConfigValue")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // The composite primary key is (ID, ConfigKey), with a fixed constraint name.
                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // RunHistory records one row per sync run of a provider instance. Its bigint IDENTITY
            // key can grow past the int range that the other tables use.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // AdditionalInfo is optional, unbounded text.
                    b.Property<string>("AdditionalInfo")
                        .HasColumnType("nvarchar(max)");

                    // IdentityCount, LinkCount and PropertyCount are all nullable, so a row can
                    // exist before any counts are known.
                    b.Property<int?>("IdentityCount")
                        .HasColumnType("int");

                    b.Property<int?>("LinkCount")
                        .HasColumnType("int");

                    b.Property<int?>("PropertyCount")
                        .HasColumnType("int");

                    // ProviderInstanceId is the required foreign key to ProviderInstance, with
                    // cascade delete, mapped to column ProviderInstanceID.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // RunStatus is a single-byte code with a range of 0 to 255.
                    b.Property<byte>("RunStatus")
                        .HasColumnType("tinyint");

                    // SyncEnd is nullable while SyncStart below is not, so a run row can carry its
                    // start time without an end.
                    b.Property<DateTimeOffset?>("SyncEnd")
                        .HasColumnType("datetimeoffset");

                    b.Property<DateTimeOffset>("SyncStart")
                        .HasColumnType("datetimeoffset");

                    // The primary key is on the bigint IDENTITY column, with a fixed constraint
                    // name.
                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    // Non-unique index on the foreign key column, used for listing the runs of one
                    // instance.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Relationships are declared in second Entity blocks for types already configured
            // above, and EF merges each block into the same entity. Each Identity row requires a
            // ProviderInstance and is deleted along with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // IdentityLink depends on ProviderInstance through the ProviderInstanceId that also
            // leads its primary key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    // Cascade delete here means removing an instance also removes all of its
                    // links, in addition to its identities.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // IdentityLinkKey rows belong to one instance each and are removed with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // IdentityProperty has two required parents, the property type and the provider
            // instance. Each has cascade delete, so deleting either parent removes the matching
            // property rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("PropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This is the instance side of the two parents; the navigation on
                    // ProviderInstance is IdentityProperties.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Provider depends on ProviderType through TypeId, the first link in the chain
            // ProviderType → Provider → ProviderInstance → identity data.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Completes that chain. Deleting a Provider cascades to its instances and, through the
            // relationships above, to every identity, link, link key, property, runtime config and
            // run history row under them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Runtime config rows are removed with their instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // ProviderObject rows are removed with their ProviderType, which in turn removes their
            // properties and those properties' mappings.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // ProviderObjectProperty has two required cascading parents, the object it belongs to
            // and its CLR type entry.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // This is the type side. Removing type 17 would delete every seeded property
                    // definition, since all of them use it.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Only the target end of a mapping is tied to ProviderObjectProperty. The navigation
            // Mappings on a property therefore lists the mappings that point to it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Run history rows are removed with their provider instance.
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
