/*
 * Adds a nullable ExternalID column of up to 255 characters to the SyncEngine Identity table, and
 * rewrites the GetIdentities stored procedure so that its result set carries that column. Up adds
 * the column before it rewrites the procedure. Down puts back the earlier procedure text before it
 * drops the column, so the procedure and the table agree at each step in both directions.
 * BuildTargetModel runs no SQL. It records the whole model as it stands once this migration has
 * been applied, including the seeded lookup rows and the cascade-delete relationships, and Entity
 * Framework Core compares against it when it generates the next migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext, so only that context's
    /// migration history tracks it. The Migration attribute's identifier is what Entity Framework
    /// Core sorts migrations by to decide where this step falls in the applied sequence. It is also
    /// the value recorded in the history table once Up completes.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20250926130932_AddIdentityExternalID")]
    public class AddIdentityExternalID : Migration
    {
        /// <summary>
        /// Applies the change. The operations run in the order they are queued on the builder, and
        /// that order matters here. SQL Server checks column names against an existing table when a
        /// procedure is altered, so the ALTER that selects ExternalID would fail if it ran before
        /// the column exists.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Adding the column as nullable lets this succeed on a populated table without a
            // default value, and each existing identity row reads NULL for ExternalID until
            // something writes it. The 255 limit becomes nvarchar(255), which matches the
            // ExternalID property in the target model below. A longer value is rejected by the
            // database on insert or update.
            migrationBuilder.AddColumn<string>(
                name: "ExternalID",
                schema: "SyncEngine",
                table: "Identity",
                maxLength: 255,
                nullable: true);

            // Rewrites SyncEngine.GetIdentities from the given text, with four parameter
            // descriptions: the two ROWVERSION bounds of the change window and two OUTPUT values.
            // The select list is the earlier one with ExternalID appended last, so existing column
            // positions keep their offsets. LastModified must be above @Start and at most @End.
            // For windows (0x10, 0x20] and then (0x20, 0x30], a row stamped 0x20 comes back from
            // the first call only, and no row falls between the two. If @Start is not below @End,
            // the set is empty. READCOMMITTED limits the read to committed rows even when the
            // session runs at a lower isolation level.
            migrationBuilder.AlterProcedure("SyncEngine", "GetIdentities", 
                @"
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

                    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT, " + "\u00A0" + @"@DTUPercentage = @DTUPercentage OUTPUT;", 
                new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" }, new ParameterBuilder { Name = "End", DataType = "ROWVERSION" }, new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true }, new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true });
        }

        /// <summary>
        /// Reverses Up in the opposite order. The procedure is rewritten first so that its text
        /// stops naming ExternalID, and only then is the column dropped, so GetIdentities never
        /// selects a column that is gone. Dropping the column discards every ExternalID value
        /// stored since Up ran. Running Up again brings the column back with NULL in each row, not
        /// the old values.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Puts back the text GetIdentities had before Up: the same filter, order, status call
            // and parameters, with ExternalID removed from the select list. The OUTPUT values are
            // filled by GetDTUStatus after the result set has been produced. They are a DATETIME
            // and a DECIMAL(5, 2), which holds at most 999.99 to two places, for example 87.50.
            // This text has to equal the procedure as it was before this migration, because Down
            // keeps no other copy of it.
            migrationBuilder.AlterProcedure("SyncEngine", "GetIdentities", 
                @"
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
                    FROM [SyncEngine].[Identity] WITH (READCOMMITTED)
                    WHERE [Type] IN (1,3) -- User & Group
                        AND ([LastModified] > @Start AND [LastModified] <= @End)
                    ORDER BY [LastModified];

                    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT, " + "\u00A0" + @"@DTUPercentage = @DTUPercentage OUTPUT;", 
                new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" }, new ParameterBuilder { Name = "End", DataType = "ROWVERSION" }, new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true }, new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true });

            // Runs last, once nothing in the procedure refers to the column. The schema and table
            // must be the same ones the AddColumn call in Up names; otherwise the drop aims at a
            // different table or fails.
            migrationBuilder.DropColumn(
                name: "ExternalID",
                schema: "SyncEngine",
                table: "Identity");

        }

        /// <summary>
        /// Describes the complete model after this migration, not just the change. Entity Framework
        /// Core reads it as the starting point when it diffs the context to produce the next
        /// migration, and nothing here touches the database. The properties, keys, indexes and seed
        /// rows of each entity come first. All relationships follow in a second run of Entity
        /// blocks near the end. Editing this by hand changes what the next generated migration
        /// contains.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "3.1.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity is the table this migration changes. Its fifteen mapped columns are exactly
            // the fifteen that the updated GetIdentities returns. A column added here later
            // therefore reaches callers of that procedure only if the procedure text is altered
            // again, as Up does.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // A surrogate key that SQL Server generates as an identity column, so inserts
                    // leave it unset. The property is Id in code, but the column is ID, and the
                    // uppercase name is the one the procedure selects.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Text properties that lack IsRequired are nullable columns. Each HasMaxLength
                    // repeats the length in its column type, so Description holds at most 1024
                    // characters, and DisplayName and Email hold 200 each.
                    b.Property<string>("Description")
                        .HasColumnType("nvarchar(1024)")
                        .HasMaxLength(1024);

                    b.Property<string>("DisplayName")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    // The column that Up adds, with the same length and nullability as the
                    // AddColumn call. Because the two agree, the next diff sees no change for
                    // ExternalID. If either side is edited alone, the next generated migration
                    // will contain an alter of this column.
                    b.Property<string>("ExternalID")
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    // A 64-bit value that, together with ProviderInstanceId and Type, forms the
                    // lookup index below. That index is not unique, so the database does not stop
                    // two rows sharing a HashKey. The primary key stays the identity ID.
                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("IdentifierNamePart")
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    // A rowversion column. SQL Server writes a new, database-wide increasing
                    // 8-byte value whenever the row is inserted or updated, which is why the model
                    // marks it as generated on add or update and never writes it. GetIdentities
                    // relies on this to find the rows changed between two stamps. As a concurrency
                    // token, its original value goes into the WHERE clause of updates and deletes.
                    // A row changed elsewhere in the meantime then makes the save fail with a
                    // concurrency exception instead of being overwritten.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // Sits alongside LastModified because a rowversion carries no clock time. The
                    // model gives this column no default and no generation, so whatever writes
                    // identities has to set it.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    // Nullable, unlike HashKey, so an identity without a manager stores NULL. No
                    // relationship is declared for it in this model, so the database does not
                    // check it against any existing HashKey.
                    b.Property<long?>("ManagerHashKey")
                        .HasColumnType("bigint");

                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(200)")
                        .HasMaxLength(200);

                    // The property name ProviderInstanceId maps to the column ProviderInstanceID,
                    // the spelling the procedure and the index names use. It is the foreign key
                    // declared in the relationship section near the end of this method.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are tinyint, so each holds 0 to 255. Rows whose Type
                    // GetIdentities does not accept are still stored, but that procedure never
                    // returns them.
                    b.Property<byte>("Status")
                        .HasColumnType("tinyint");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    // The primary key constraint is named PK_Identity explicitly rather than left
                    // to a generated name, so later migrations can refer to it by that name.
                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // This index leads with LastModified, so the range test and ORDER BY in
                    // GetIdentities can read it in order, with Type next for the type filter. The
                    // remaining selected columns still come from the table row.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // A non-unique index for finding identities by provider instance and hash. The
                    // same triple can occur more than once, so code that reads by it has to allow
                    // for several rows.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // One row per audited task, holding its row count, timestamp and DTU readings.
            // DTUEndTime is datetime2 and DTUPercentage is decimal(18,2), both wider than the
            // DATETIME and DECIMAL(5, 2) output parameters of GetIdentities, so a value taken from
            // those parameters fits here without loss.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DTUEndTime")
                        .HasColumnType("datetime2");

                    b.Property<decimal>("DTUPercentage")
                        .HasColumnType("decimal(18,2)");

                    b.Property<int>("RowCount")
                        .HasColumnType("int");

                    // Task is nullable and at most 256 characters. RowCount is a plain int with no
                    // default, so every insert supplies it.
                    b.Property<string>("Task")
                        .HasColumnType("nvarchar(256)")
                        .HasMaxLength(256);

                    // Unlike the datetimeoffset columns elsewhere, TimeStamp is datetime2 with no
                    // offset, so it records no time zone.
                    b.Property<DateTime>("TimeStamp")
                        .HasColumnType("datetime2");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    // The table name starts with an underscore but still lives in the default
                    // SyncEngine schema. No relationship is declared for this entity, so deleting
                    // a provider instance leaves its rows in place.
                    b.ToTable("_IdentityAudit");
                });

            // A directed link between two identity hashes within one provider instance. The
            // three-part key allows a given source and target pair once per instance, and
            // direction matters, so (A, B) and (B, A) are separate rows. None of the key columns
            // is generated, so each insert supplies all three.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey")
                        .HasColumnType("bigint");

                    b.Property<long>("TargetHashKey")
                        .HasColumnType("bigint");

                    // Enabled is a bit that defaults to false in code. It is the last column of
                    // the change index below, so queries can filter on it without reading the
                    // table rows.
                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // The same rowversion behaviour as on Identity: the database stamps the row on
                    // every insert and update, and saves check the value as a concurrency token.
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

                    // Leads with LastModified so that links changed within a rowversion window can
                    // be found in stamp order, and then narrowed by Type and Enabled within that
                    // order.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // One row per hash per provider instance, since those two columns form the key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    // FQN is required and capped at 448 characters.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasColumnType("nvarchar(448)")
                        .HasMaxLength(448);

                    // SyncState is required binary data of unbounded length; this model does not
                    // interpret its bytes.
                    b.Property<byte[]>("SyncState")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    b.Property<byte>("Type")
                        .HasColumnType("tinyint");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // The index repeats the two key columns and adds FQN and Type, so a query that
                    // filters on, and reads only, these four columns can be answered from the
                    // index alone.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Unlike IdentityLink, this entity has no relationship, no concurrency token and no
            // index beyond its key. Its LastModified is plain varbinary(max), not rowversion, so
            // the database never fills it in. The key leaves out TargetProviderInstanceId, so only
            // one row may exist per source instance, source hash and target hash, whatever the
            // target instance is.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    // The instance columns here keep the property names as column names,
                    // SourceProviderInstanceId and TargetProviderInstanceId, with no ID spelling.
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

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // One manager name per identity, keyed by instance and hash like IdentityLinkKey. No
            // foreign key is declared, so these rows are not removed when a provider instance is
            // deleted. The column here is named ProviderInstanceId, not the ProviderInstanceID
            // spelling used elsewhere.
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

            // Extra name and value pairs per identity. The key of instance, hash and name allows
            // one value per property name per identity, so writing the same name twice has to be
            // an update, not an insert.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey")
                        .HasColumnType("bigint");

                    // Part of the primary key, so it cannot be NULL even without IsRequired, and
                    // it is limited to 256 characters.
                    b.Property<string>("Name")
                        .HasColumnType("nvarchar(256)")
                        .HasMaxLength(256);

                    b.Property<short>("CoreProperty")
                        .HasColumnType("smallint");

                    // The same rowversion behaviour as on Identity. No index on it is declared for
                    // this table, unlike Identity and IdentityLink.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<DateTimeOffset>("LastModifiedDateOffset")
                        .HasColumnType("datetimeoffset");

                    // Points at a ProviderObjectPropertyType row, whose seeded Ids are 0 to 18 and
                    // 32 to 50. An insert with any other Id fails the foreign key unless that type
                    // row has been added.
                    b.Property<int>("PropertyTypeId")
                        .HasColumnType("int");

                    // Value is nullable and capped at 512 characters; a longer value is rejected
                    // on save.
                    b.Property<string>("Value")
                        .HasColumnType("nvarchar(512)")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    // Supports finding identities by a property value, for example every identity
                    // in one instance whose property of a given name equals a given string. The
                    // index is not unique, so many identities may share a value.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    // Backs the foreign key to the property type, so the cascade from a deleted
                    // type can find its rows without a scan.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

            // A named provider of one provider type.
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

                    // TypeId maps to the column ProviderTypeID and is the foreign key to
                    // ProviderType declared in the relationship section.
                    b.Property<int>("TypeId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // Unique across TypeId and Name, so two providers of the same type cannot
                    // share a name, while providers of different types can reuse one. A duplicate
                    // insert fails in the database.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Unlike the rowversion columns, this is an ordinary nullable int that the
                    // application sets, but it is still a concurrency token. An update saved
                    // through Entity Framework Core succeeds only if the stored value still equals
                    // the one that was read. Two writers that both read NULL and both try to set
                    // it therefore cannot both succeed.
                    b.Property<int?>("ActiveServerId")
                        .IsConcurrencyToken()
                        .HasColumnType("int")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled")
                        .HasColumnType("bit");

                    // Nullable, so an instance can exist with no recorded sync time.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderID");

                    // A plain int with no range rule in this model, so the database accepts zero
                    // or a negative value.
                    b.Property<int>("SyncIntervalMinutes")
                        .HasColumnType("int");

                    // Nullable text of unbounded length, unlike IdentityLinkKey's SyncState, which
                    // is required binary data.
                    b.Property<string>("SyncState")
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    // Backs the foreign key to Provider, so the cascade from a deleted provider
                    // can find its instances.
                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // This index leads with the primary key column, so each entry is already
                    // unique by Id. A lookup by Id can read ProviderId from the index without
                    // touching the table row.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Key and value settings for one provider instance, with a surrogate identity key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ConfigKey and ConfigValue are both required. The key is at most 50
                    // characters, and the value is unbounded.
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

                    // Unique across ProviderInstanceId and ConfigKey, so each instance holds one
                    // value per key, and setting an existing key again has to update the row
                    // rather than insert another.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // A kind of object that a provider type exposes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The name is required but not unique. The seed below uses User and Group for
                    // several provider types, and nothing in the model stops the same name
                    // appearing twice for one type.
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

                    // Seed rows are matched by their explicit Id. When the next migration is
                    // generated, any seed row that differs from this snapshot becomes an insert,
                    // update or delete statement. Each provider type from 1 to 5 gets a User
                    // object and a Group object, so type 1 gets Ids 1 and 2 and type 5 gets 10 and
                    // 11. Type 3 also gets Fsp as Id 7, which makes eleven rows.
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

            // A named property of one provider object, with its value type and whether it is core
            // or computed.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    // An identity column that is nevertheless seeded with explicit Ids from 1 to
                    // 87. Rows inserted later without an Id get their values from SQL Server.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ComputedProperty is true on three seeded rows only, Ids 28, 43 and 60, and
                    // those are also the only names that contain a pipe. Each of the three appears
                    // in the mapping seed: 28 and 60 as sources, and 43 as a target.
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

                    // The column is ProviderObjectPropertyTypeID, a foreign key to
                    // ProviderObjectPropertyType declared in the relationship section.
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

                    // There are eighty-seven rows with Ids 1 to 87, all of type 17, which the type
                    // seed names System.String. The list is grouped by ProviderObjectId rather
                    // than sorted by Id, which is why 59 and 60 sit among object 4's rows;
                    // matching is by Id, so position has no effect. Every object except 3 and 7
                    // gets Name, Description, Email and DisplayName with IsCore set, and no other
                    // name is core. Object 3 has only Id 28, and object 7 has only Id 49. Objects
                    // 10 and 11 repeat the names of objects 1 and 2.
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

            // Each row connects a source property Id to a target property Id. The composite key
            // lets one source feed several targets and one target receive several sources, but it
            // allows the same pair only once. Only the target side is declared as a relationship,
            // so no foreign key in this model ties the source Id to an existing property.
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

                    // This index covers the target column. The key already leads with the source,
                    // so lookups by source use the key instead. The index also serves the cascade
                    // when a target property is deleted.
                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Eight seeded pairs. Source 28, object 3's computed property, maps to 21 and
                    // 81, the UserPrincipalName of objects 1 and 10, and to 43, object 5's
                    // computed property. Source 60, object 4's computed property, maps to 27 and
                    // 87, the ObjectId of objects 2 and 11. Source 59, object 4's ObjectSID, maps
                    // to 48, object 6's ObjectSID. Source 49, object 7's ObjectSID, maps to 40 and
                    // 48, the ObjectSID of objects 5 and 6.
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

            // Unlike the other integer keys here, Id has no value generation, so every row, seeded
            // or added later, must supply its own Id.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnType("int")
                        .HasColumnName("ID");

                    // The name is required but not unique. It is stored only as text, and nothing
                    // in this model checks that it names an existing type.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // The seed covers Ids 0 to 18 and 32 to 50 and leaves 19 to 31 unused. In
                    // these rows, each list type's Id is its element type's Id plus 32. For
                    // example, String is 17 and the list of String is 49, and Guid is 18 and the
                    // list of Guid is 50. Object, at 0, pairs with the non-generic list at 32.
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

            // A provider type, with the type name its providers run under.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("int")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ExecutingType holds an assembly-qualified type name as nullable text of at
                    // most 255 characters, and this model does not check that the type can be
                    // loaded.
                    b.Property<string>("ExecutingType")
                        .HasColumnType("nvarchar(255)")
                        .HasMaxLength(255);

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasColumnType("nvarchar(50)")
                        .HasMaxLength(50);

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    // Type is unique, so each seeded type name exists once, and an insert that
                    // repeats one fails.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Five seeded types with Ids 1 to 5, the same values that the ProviderObject
                    // seed uses for ProviderTypeId. Those eleven objects therefore depend on these
                    // rows existing.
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
                        });
                });

            // The key is a Guid supplied by the caller plus ConfigKey. The Guid has no generation.
            // ConfigKey is not marked required, but it can never be NULL because it is part of the
            // primary key. Each Id can therefore hold many keys, each of them once.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier")
                        .HasColumnName("ID");

                    b.Property<string>("ConfigKey")
                        .HasColumnType("nvarchar(50)")
                        .HasMaxLength(50);

                    // ConfigValue is required and unbounded; ConfigKey is capped at 50 characters.
                    b.Property<string>("ConfigValue")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // The only bigint identity key in this model, so it allows more rows than an int key's
            // limit of about 2.1 billion.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo")
                        .HasColumnType("nvarchar(max)");

                    // The three counts are nullable, so a run row can exist before any totals are
                    // known.
                    b.Property<int?>("IdentityCount")
                        .HasColumnType("int");

                    b.Property<int?>("LinkCount")
                        .HasColumnType("int");

                    b.Property<int?>("PropertyCount")
                        .HasColumnType("int");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnType("int")
                        .HasColumnName("ProviderInstanceID");

                    // A tinyint, so it holds 0 to 255.
                    b.Property<byte>("RunStatus")
                        .HasColumnType("tinyint");

                    // SyncEnd is nullable while SyncStart is required, so a run can be recorded
                    // when it starts and completed later.
                    b.Property<DateTimeOffset?>("SyncEnd")
                        .HasColumnType("datetimeoffset");

                    b.Property<DateTimeOffset>("SyncStart")
                        .HasColumnType("datetimeoffset");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    // Backs the foreign key to ProviderInstance, so one instance's history and the
                    // cascade on delete can find its rows through the index.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Every relationship declared from here on is required and cascades on delete.
            // Deleting a ProviderInstance therefore also removes its identities, links, link keys,
            // identity properties, runtime configs and run history. IdentityAudit,
            // IdentityLinkResult and IdentityManagerResult have no relationship, so they are left
            // untouched.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Links are removed together with their provider instance. The hash keys in a link are
            // not tied to Identity rows by any foreign key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Link keys belong to one provider instance and are removed with it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A property row needs both an existing property type and an existing provider
            // instance, and deleting either parent removes the row.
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

            // Deleting a provider type removes its providers, then through the next relationship
            // their instances, and everything under those instances.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Each instance belongs to one provider and is deleted with it. That in turn removes
            // the rows listed for ProviderInstance above.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Runtime config rows go with their instance, so no key or value outlives it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting a provider type also removes its provider objects, and through the next
            // relationship their properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A property needs an existing provider object and an existing property type, and it
            // is removed when either one is deleted.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Through this path, deleting a property type removes the provider object
                    // properties of that type, as well as the identity properties declared
                    // earlier.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting a property removes the mappings in which it is the target. No relationship
            // is declared for the source side, so a mapping whose source property is deleted stays
            // in place.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Run history rows are removed when their provider instance is deleted.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });
#pragma warning restore 612, 618
        }
    }
}
