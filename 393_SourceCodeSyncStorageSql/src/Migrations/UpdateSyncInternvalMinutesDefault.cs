/*
 * Sets a usable sync interval on existing provider instance rows and records the EF Core model as
 * it stands after that step. Up sends one raw SQL batch: it reads a default interval from
 * RepositoryConfig and writes it into enabled ProviderInstance rows whose interval is still 0 and
 * that have never synced. Down changes nothing. BuildTargetModel does not run against the
 * database. It rebuilds the whole model (tables, keys, indexes, seed rows and cascade
 * relationships) so EF can compare it with the model of a later migration. The SQL in Up relies on
 * the RepositoryConfig and ProviderInstance columns described in that model.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute ties this migration to SyncEngineContext. EF orders a context's
    /// migrations by the id in the Migration attribute and writes that id to its history table once
    /// Up has been applied.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190821092121_UpdateSyncInternvalMinutesDefault")]
    public class UpdateSyncInternvalMinutesDefault : Migration
    {
        /// <summary>
        /// Changes data only. It issues no schema operations, so the tables and columns are the
        /// same before and after it runs.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The DECLARE falls back to 15 through COALESCE: when no RepositoryConfig row has this
            // key, the scalar subquery yields NULL, so @intervalMinutes is 15, while a stored '30'
            // converts to 30. The lookup filters on ConfigKey alone although the table's key is
            // (Id, ConfigKey), so at most one row may match; SQL Server raises an error if the
            // subquery returns more, or if the value is not an integer. The UPDATE sets only rows
            // that are enabled, still at 0 and have null SyncState and LastSyncDateOffset, so a
            // disabled or already-synced instance keeps 0.
            migrationBuilder.Sql("DECLARE @intervalMinutes INT = COALESCE((SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ConfigKey] = 'SyncProviderInstanceDefaultIntervalMinutes'),15);\r\n" +
                "UPDATE \r\n" +
                "    [SyncEngine].[ProviderInstance]\r\n" +
                "SET \r\n" +
                "    [SyncIntervalMinutes] =  @intervalMinutes\r\n" +
                "WHERE\r\n" +
                "    [Enabled] = 1 AND \r\n" +
                "    [SyncIntervalMinutes] = 0 AND\r\n" +
                "    [SyncState] IS NULL AND\r\n" +
                "    [LastSyncDateOffset] IS NULL;");
        }

        /// <summary>
        /// Makes no schema or data change, so reverting past this migration leaves the interval
        /// values written by Up in place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // no-op
        }

        /// <summary>
        /// EF builds this model when it needs the schema as of this migration, for example to
        /// compute the differences for the next one. Entities are named by string rather than by
        /// CLR type, so this code does not depend on the current model classes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Tables declared without a schema go into SyncEngine, which matches the [SyncEngine]
            // prefix used in the raw SQL in Up. The identity-column strategy is the model-wide
            // default and is repeated on each generated key below. EF uses the 128-character limit
            // when it generates or shortens identifier names.
            modelBuilder
            .HasDefaultSchema("SyncEngine")
            .HasAnnotation("ProductVersion", "2.1.11-servicing-32099")
            .HasAnnotation("Relational:MaxIdentifierLength", 128)
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows belong to one provider instance through ProviderInstanceId and have a
            // surrogate ID key. The triple (ProviderInstanceId, HashKey, Type) is only a
            // non-unique index, so this model does not stop two rows from sharing those values.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                // The property is Id in the model and ID in the table. The SQL Server identity
                // column fills it on insert, so new rows are saved without it and EF reads the
                // value back afterwards.
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // Each string column here has a maximum length, which bounds what a sync can
                // store. Description allows 1024 characters, and the name-like columns allow 200
                // or 255.
                b.Property<string>("Description")
                    .HasMaxLength(1024);

                b.Property<string>("DisplayName")
                    .HasMaxLength(200);

                b.Property<string>("Email")
                    .HasMaxLength(200);

                // HashKey is a required long and has no relationship configured, so other tables
                // match it by value (IdentityLink source and target hashes, IdentityProperty,
                // IdentityLinkKey) rather than through a foreign key.
                b.Property<long>("HashKey");

                b.Property<string>("IdentifierNamePart")
                    .HasMaxLength(255);

                b.Property<string>("Key")
                    .HasMaxLength(200);

                // The database generates LastModified on every insert and update, and EF treats it
                // as a concurrency token: it puts the original value in the WHERE clause of each
                // UPDATE and DELETE, so a row changed since it was read makes the save fail with a
                // concurrency exception.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                // Unlike LastModified, this value is not marked as generated, so whatever code
                // writes the row must set it; EF does not refresh it after a save.
                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                // Nullable and not tied to any relationship in this model, so an identity without
                // a manager stores null and a value here is not checked against any row.
                b.Property<long?>("ManagerHashKey");

                b.Property<string>("Name")
                    .HasMaxLength(200);

                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                // Stored as a single byte, so any status code written here must fit in 0 to 255.
                b.Property<byte>("Status");

                // Also a single byte. It takes part in both indexes below, so queries filtering on
                // Type together with LastModified or with the provider instance and hash can use
                // an index.
                b.Property<byte>("Type");

                b.HasKey("Id")
                    .HasName("PK_Identity");

                // LastModified is the leading column, so this index serves range scans on
                // LastModified with Type as a second filter. A filter on Type alone cannot seek on
                // it.
                b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                // Not unique. It speeds up lookups of an identity by instance, hash and type, but
                // it does not enforce uniqueness.
                b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                b.ToTable("Identity");
            });

            // A standalone table with no relationships, mapped to the name _IdentityAudit. Its
            // DTUEndTime and TimeStamp are DateTime without an offset, unlike the DateTimeOffset
            // columns of the other entities, so they carry no time zone information.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<DateTime>("DTUEndTime");

                // A decimal with no precision configured in this model, so its column type comes
                // from the provider's default mapping for decimal.
                b.Property<decimal>("DTUPercentage");

                b.Property<int>("RowCount");

                // Task is capped at 256 characters and is nullable, since it is not marked
                // required.
                b.Property<string>("Task")
                    .HasMaxLength(256);

                b.Property<DateTime>("TimeStamp");

                b.HasKey("Id")
                    .HasName("PK_IdentityAudit");

                b.ToTable("_IdentityAudit");
            });

            // IdentityLink has no surrogate key. The composite key (ProviderInstanceId,
            // SourceHashKey, TargetHashKey) allows one link per source and target pair per
            // instance; inserting the pair (5, 10) twice for instance 1 violates PK_IdentityLink.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("SourceHashKey");

                b.Property<long>("TargetHashKey");

                // Enabled is a stored flag and is also the last column of the LastModified index,
                // so queries can filter on it without reading the table rows.
                b.Property<bool>("Enabled");

                // Same generated concurrency token as on Identity: an update based on a stale read
                // fails rather than overwriting a newer change.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                b.Property<byte>("Type");

                // The key is what identifies a link; there is no ID column, so updates and deletes
                // address a link by all three values.
                b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                b.ToTable("IdentityLink");
            });

            // IdentityLinkKey holds one row per (ProviderInstanceId, HashKey), so a given hash can
            // have only one FQN and one SyncState within an instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                // FQN is required and limited to 448 characters. It is also a column of the index
                // below, so longer values cannot be stored.
                b.Property<string>("FQN")
                    .IsRequired()
                    .HasMaxLength(448);

                // Required binary data, so a row cannot be saved without it. This differs from
                // ProviderInstance.SyncState, which is a nullable string.
                b.Property<byte[]>("SyncState")
                    .IsRequired();

                b.Property<byte>("Type");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityLinkKey");

                // This index starts with the full primary key columns, so each entry is already
                // unique on its first two columns. FQN and Type are stored alongside them in the
                // index.
                b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                    .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                b.ToTable("IdentityLinkKey");
            });

            // IdentityLinkResult has no HasColumnName calls, so its columns are named exactly like
            // its properties, for example SourceProviderInstanceId rather than the ID suffix used
            // elsewhere. It has no relationships, and its LastModified is a plain byte array that
            // is neither generated nor a concurrency token.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
            {
                b.Property<int>("SourceProviderInstanceId");

                b.Property<long>("SourceHashKey");

                b.Property<long>("TargetHashKey");

                b.Property<bool>("Enabled");

                b.Property<byte[]>("LastModified");

                b.Property<int>("TargetProviderInstanceId");

                b.Property<byte>("Type");

                // TargetProviderInstanceId is not part of the key, so two rows with the same
                // source instance, source hash and target hash cannot differ only by target
                // instance.
                b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLinkResult");

                b.ToTable("IdentityLinkResults");
            });

            // IdentityManagerResult is keyed by (ProviderInstanceId, HashKey) with no
            // relationships. ManagerName has no length limit or required flag, so it may be null.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
            {
                b.Property<int>("ProviderInstanceId");

                b.Property<long>("HashKey");

                b.Property<string>("ManagerName");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityManagerResult");

                b.ToTable("IdentityManagerResults");
            });

            // IdentityProperty holds one value per property name for each identity, keyed by
            // (ProviderInstanceId, HashKey, Name). It is matched to Identity only by value, with
            // no foreign key to it. Writing Name 'Email' twice for instance 1 and hash 7 violates
            // PK_IdentityProperty.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                // Name allows 256 characters here, while ProviderObjectProperty.Name allows only
                // 50. A property definition name therefore always fits, but this column also
                // accepts longer names that have no definition.
                b.Property<string>("Name")
                    .HasMaxLength(256);

                // A required short, separate from the IsCore flag on ProviderObjectProperty. This
                // model does not link the two.
                b.Property<short>("CoreProperty");

                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                // A foreign key to ProviderObjectPropertyType (configured further down). For
                // example, 17 refers to the seeded row named System.String, and deleting that type
                // row cascades to these properties.
                b.Property<int>("PropertyTypeId");

                // Value is capped at 512 characters and is also a column of the Name and Value
                // index below.
                b.Property<string>("Value")
                    .HasMaxLength(512);

                b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                // Lets a lookup by instance, property name and value seek the index. For example,
                // it can find which identity in instance 1 has Email equal to a given address
                // without scanning the table.
                b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                b.ToTable("IdentityProperty");
            });

            // Provider belongs to a ProviderType through TypeId, which is stored in the
            // ProviderTypeID column. Enabled is a required flag.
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

                // The unique index rejects two providers with the same name within one type, for
                // example two type-1 providers both named 'Main'. The same name under type 1 and
                // type 2 is allowed.
                b.HasIndex("TypeId", "Name")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Provider_TypeId_Name");

                b.ToTable("Provider");
            });

            // ProviderInstance is the parent of the identity, link, property, runtime config and
            // run history rows through cascading foreign keys declared below. Its columns are the
            // ones the SQL in Up reads and writes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // Nullable and a concurrency token. EF includes its original value in the WHERE
                // clause of each update, so if another writer has changed it since the entity was
                // read, the update affects no rows and the save fails.
                b.Property<int?>("ActiveServerId")
                    .IsConcurrencyToken()
                    .HasColumnName("ActiveServerID");

                b.Property<bool>("Enabled");

                // Nullable. Null, together with a null SyncState, is the condition Up uses to
                // select instances that have never synced.
                b.Property<DateTimeOffset?>("LastSyncDateOffset");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255);

                b.Property<int>("ProviderId")
                    .HasColumnName("ProviderID");

                // Not nullable, so an unset interval is stored as 0. That is why Up matches on 0
                // and not on NULL.
                b.Property<int>("SyncIntervalMinutes");

                // A nullable string with no length limit. Up treats null as meaning the instance
                // has no sync state yet.
                b.Property<string>("SyncState");

                b.HasKey("Id")
                    .HasName("PK_ProviderInstance");

                // Supports lookups and joins from Provider to its instances through ProviderId.
                b.HasIndex("ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                // Leads with Id, which is already the primary key, and adds ProviderId, so a query
                // filtering on both can be answered from this index alone.
                b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                b.ToTable("ProviderInstance");
            });

            // ProviderInstanceRuntimeConfig holds key and value settings for each provider
            // instance. ConfigKey (up to 50 characters) and ConfigValue (no length limit) are both
            // required.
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

                // Unique on (ProviderInstanceId, ConfigKey), so each instance holds at most one
                // value per key, and adding a key that already exists fails rather than creating a
                // duplicate.
                b.HasIndex("ProviderInstanceId", "ConfigKey")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                b.ToTable("ProviderInstanceRuntimeConfig");
            });

            // ProviderObject names the kinds of object a provider type exposes. Name is limited to
            // 50 characters and is not unique within a type in this model.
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

                // Seeds 11 rows. Provider types 1, 2, 4 and 5 each get a User and a Group, and
                // type 3 also gets a third object named Fsp (ids 5 to 7). EF compares seed data
                // with the previous model, so editing these values in a later model produces
                // insert, update or delete operations.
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

            // ProviderObjectProperty defines the named properties of each provider object.
            // ComputedProperty and IsCore are required flags, and each row points to one object
            // and one value type.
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

                // Seeds 69 rows with ids 1 to 69, listed out of order (59 and 60 appear after 33).
                // Every row uses type 17, the seeded System.String. IsCore is true only for Name,
                // Description, Email and DisplayName, names that also exist as columns on
                // Identity. Objects 3 and 7 have no core rows. Only rows 28, 43 and 60 are
                // computed, and their names contain a '|' separator.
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

            // ProviderObjectPropertyMapping links a source property to a target property using a
            // composite key of both ids. Only the target side has a relationship configured, so
            // the model does not check the source id against ProviderObjectProperty.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                b.Property<int>("SourceProviderObjectPropertyId")
                    .HasColumnName("SourceProviderObjectPropertyID");

                b.Property<int>("TargetProviderObjectPropertyId")
                    .HasColumnName("TargetProviderObjectPropertyID");

                // The composite key allows each source and target pair once. A source can map to
                // several targets, and a target can have several sources.
                b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                    .HasName("PK_ProviderObjectPropertyMapping");

                b.HasIndex("TargetProviderObjectPropertyId")
                    .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                b.ToTable("ProviderObjectPropertyMapping");

                // Eight seed mappings. Property 28 (computed, object 3) maps to 21
                // (UserPrincipalName, object 1) and to 43 (computed, object 5). Target 48
                // (ObjectSID, object 6) has two sources, 59 and 49.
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

            // ProviderObjectPropertyType has no ValueGeneratedOnAdd on its Id, so ids are supplied
            // explicitly, as the seed rows do, rather than generated by an identity column.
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

                // Ids 0 to 18 name scalar types and ids 32 to 50 name list types, leaving 19 to 31
                // unused. For ids 1 to 18, the list type's id is the scalar id plus 32. For
                // example, System.String is 17 and the list of System.String is 49, while 32 is
                // the non-generic list.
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

            // ProviderType is the root of the provider hierarchy. Type is required, at most 50
            // characters and unique. ExecutingType is optional and holds up to 255 characters.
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

                // Unique on Type, so two provider types with the same Type string cannot exist;
                // adding a second 'AD' row fails.
                b.HasIndex("Type")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderType_Type");

                b.ToTable("ProviderType");

                // Seeds four types with ids 1 to 4. Each ExecutingType is an assembly-qualified
                // type name (type, assembly, culture and public key token), and each Type is the
                // short unique label checked by the index above.
                b.HasData(
                    new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                    new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                    new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                    new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                );
            });

            // RepositoryConfig is a key and value store keyed by (Id, ConfigKey), with Id a GUID
            // that is not generated. The SQL in Up reads it by ConfigKey alone.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnName("ID");

                b.Property<string>("ConfigKey")
                    .HasMaxLength(50);

                b.Property<string>("ConfigValue")
                    .IsRequired();

                // ConfigKey is part of the key, so it cannot be null in the database. The same
                // ConfigKey may still appear under different Ids, which is the case the lookup in
                // Up cannot handle.
                b.HasKey("Id", "ConfigKey")
                    .HasName("PK_RepositoryConfig");

                b.ToTable("RepositoryConfig");
            });

            // RunHistory records one row per sync run for a provider instance, with a long
            // identity key that allows more rows than an int key would.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnName("ID")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<string>("AdditionalInfo");

                // The three counts are nullable, so a run can be stored before its counts are
                // known, as can SyncEnd. Only SyncStart and RunStatus are required.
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

                // Supports fetching the run history of one provider instance and the cascade
                // delete from ProviderInstance.
                b.HasIndex("ProviderInstanceId")
                    .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                b.ToTable("RunHistory");
            });

            // This second block for Identity, like the ones that follow, adds its relationships to
            // the entity configured above; EF merges repeated Entity calls for the same name.
            // Every relationship here uses DeleteBehavior.Cascade.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                // Deleting a ProviderInstance removes its Identity rows. The same holds for
                // IdentityLink, IdentityLinkKey, IdentityProperty, ProviderInstanceRuntimeConfig
                // and RunHistory below.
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
                // IdentityProperty has two cascading parents: removing a
                // ProviderObjectPropertyType row or the owning ProviderInstance deletes its
                // property values.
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
                // Deleting a ProviderType cascades to its Providers, then through the next
                // relationship to their ProviderInstances and everything under them.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                    .WithMany("Providers")
                    .HasForeignKey("TypeId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                // ProviderInstance.ProviderId is required, so every instance must point to an
                // existing Provider, and deleting that Provider removes the instance.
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
                // A ProviderType delete also cascades along this branch, to ProviderObjects, then
                // to their ProviderObjectProperties, then to mappings that target those
                // properties.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                    .WithMany("ProviderObjects")
                    .HasForeignKey("ProviderTypeId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
            {
                // A property is deleted when either its ProviderObject or its value type is
                // deleted, because both relationships cascade.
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
                // Only the target side cascades. Deleting property 21 removes the mapping 28 to
                // 21, while deleting property 28 leaves that mapping row in place.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                    .WithMany("Mappings")
                    .HasForeignKey("TargetProviderObjectPropertyId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
            {
                // Removing a ProviderInstance also removes its run history, so the history does
                // not outlive the instance.
                b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                    .WithMany("RunHistoryEntries")
                    .HasForeignKey("ProviderInstanceId")
                    .OnDelete(DeleteBehavior.Cascade);
            });
        }
    }
}
