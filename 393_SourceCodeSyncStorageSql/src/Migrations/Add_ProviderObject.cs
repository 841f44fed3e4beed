/*
 * Adds two ProviderObject rows, a "User" with ID 10 and a "Group" with ID 11, both under
 * ProviderTypeID 5, and deletes them again on rollback. EF Core's migrator calls Up when applying
 * this step and Down when reverting it, each against the SyncEngine schema. BuildTargetModel then
 * describes the whole SyncEngine model as it stands after this step. That covers the identity,
 * link and property tables keyed by provider instance and hash key, and the provider chain from
 * ProviderType through Provider to ProviderInstance. It also covers the seeded catalogue of
 * provider objects, their properties, property types and property mappings, with every
 * relationship set to cascade on delete.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// The DbContext attribute binds the migration to SyncEngineContext, so the EF tools use it
    /// only for that context. The Migration attribute supplies the ID under which it is recorded in
    /// the migrations history table. Migrations run in the order of these IDs, so changing the ID
    /// moves the step in that order, and a database that already applied it under the old ID treats
    /// it as new.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20210609081756_Add_ProviderObject")]
    public class Add_ProviderObject : Migration
    {
        /// <summary>
        /// Up writes the rows with explicit key values instead of letting the identity column
        /// assign them. This keeps the IDs equal to the seed rows 10 and 11 declared for
        /// ProviderObject in BuildTargetModel below. It also lets Down remove exactly these rows by
        /// key.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Column names and values pair up by position: "ID" takes 10, "Name" takes "User" and
            // "ProviderTypeID" takes 5. If a row with ID 10 already exists, the insert breaks
            // PK_ProviderObject and the migration stops with an error.
            migrationBuilder.InsertData("ProviderObject", new[] { "ID", "Name", "ProviderTypeID" }, new object[] { 10, "User", 5 }, schema: "SyncEngine");
            // The second row pairs ID 11 with "Group" under the same ProviderTypeID 5. This
            // mirrors the User and Group pairs seeded below for provider types 1 through 4, where
            // type 3 also has a third object, ID 7.
            migrationBuilder.InsertData("ProviderObject", new[] { "ID", "Name", "ProviderTypeID" }, new object[] { 11, "Group", 5 }, schema: "SyncEngine");
        }

        /// <summary>
        /// Down reverses Up by deleting the two rows by their primary key column "ID" and nothing
        /// else. Properties that point at a ProviderObject fall under the cascading
        /// ProviderObjectProperty relationship declared in the model below, though none of the
        /// seeded properties point at objects 10 or 11.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // DeleteData becomes a DELETE filtered on the ID column. If no row with ID 10 exists,
            // nothing is removed and the step does not fail on that account.
            migrationBuilder.DeleteData("ProviderObject", "ID", 10, schema: "SyncEngine");
            // The two deletes do not depend on each other, so swapping their order changes
            // nothing. Each removes at most one row, because ID is the table's primary key.
            migrationBuilder.DeleteData("ProviderObject", "ID", 11, schema: "SyncEngine");
        }

        /// <summary>
        /// BuildTargetModel records the complete model as it stands once this migration has been
        /// applied, seed data included. It names entities by string instead of CLR type, so it does
        /// not depend on how the model classes look later. Every table, key, index, seed row and
        /// relationship below belongs to that description.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // HasDefaultSchema places every table below that names no schema of its own into
            // "SyncEngine", the same schema Up and Down pass explicitly. The value-generation
            // annotation makes SQL Server identity columns the default way keys get values.
            // MaxIdentifierLength caps the length of generated names such as keys and indexes at
            // 128 characters.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.14-servicing-32113")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows belong to a ProviderInstance through the cascading relationship
            // declared further down. Each row has a surrogate ID and a 64-bit HashKey. The text
            // columns Name, DisplayName, Email and Description have the same names as the core
            // properties seeded in ProviderObjectProperty below.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // The key is generated on add through a SQL Server identity column, so the
                    // database assigns ID on insert and EF reads it back afterwards. The property
                    // is called Id while the column is called ID, a pattern repeated across most
                    // entities here.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The text columns carry no IsRequired, so they are nullable, but they are
                    // bounded. Description allows up to 1024 characters, so a longer value is
                    // rejected by the database when the row is saved.
                    b.Property<string>("Description")
                        .HasMaxLength(1024);

                    // DisplayName shares the 200-character limit with Email, Key and Name.
                    // Identifier-like values thus fit in a fifth of the space Description allows.
                    b.Property<string>("DisplayName")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasMaxLength(200);

                    // HashKey is a non-nullable long, so every identity row has one. It takes part
                    // in the ProviderInstanceId, HashKey, Type index below, but nothing in this
                    // model makes that combination unique.
                    b.Property<long>("HashKey");

                    // IdentifierNamePart is the only Identity text column capped at 255 characters
                    // instead of 200 or 1024.
                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // LastModified is a concurrency token that the database sets on every insert
                    // and update. When EF updates or deletes an Identity, it compares the value it
                    // originally read. If another writer changed the row in between, no row
                    // matches, the save throws DbUpdateConcurrencyException, and the caller must
                    // reload the row before retrying.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // Unlike LastModified, this offset timestamp is not marked as generated or as
                    // a concurrency token. Whatever value EF sends on insert or update is stored
                    // as it is, and it takes no part in conflict detection.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // ManagerHashKey is nullable, so an identity may carry no manager value. It is
                    // a plain column: no relationship to another Identity row is declared for it.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // The property ProviderInstanceId maps to the column ProviderInstanceID. It is
                    // the foreign key of the cascading relationship to ProviderInstance declared
                    // near the end of this model.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are single bytes, so each holds a value from 0 to 255. This
                    // model gives those values no names.
                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    // The primary key is the identity ID alone, under the constraint name
                    // PK_Identity. HashKey and ProviderInstanceId are therefore not keys and may
                    // repeat.
                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // This non-unique index starts with LastModified followed by Type. Lookups
                    // that filter or order by LastModified, optionally narrowed by Type, can use
                    // it.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // This index covers ProviderInstanceId, HashKey and Type in that order, so
                    // lookups of an identity by instance and hash can use it. It is not unique, so
                    // the database itself does not reject two rows with the same three values.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    // The table is named Identity and, with no schema given, lands in the
                    // SyncEngine default schema.
                    b.ToTable("Identity");
                });

            // IdentityAudit stands alone: it declares no relationships to any other entity. It
            // maps to the table _IdentityAudit, whose rows record a Task label, a RowCount, a
            // TimeStamp, a DTUEndTime and a DTUPercentage.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    // The audit key follows the same pattern as the others: an int identity column
                    // named ID that the database fills on insert.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // DTUEndTime and TimeStamp are DateTime values without an offset, unlike the
                    // DateTimeOffset columns elsewhere, so they carry no time-zone offset.
                    b.Property<DateTime>("DTUEndTime");

                    // DTUPercentage is a decimal with no column type configured. EF Core's SQL
                    // Server provider maps such a property to decimal(18,2), so a value like
                    // 12.345 keeps only two decimal places once stored.
                    b.Property<decimal>("DTUPercentage");

                    // RowCount is a required int, so every audit row carries a count. Zero is
                    // allowed.
                    b.Property<int>("RowCount");

                    // Task is nullable and limited to 256 characters.
                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    // The audit key is ID alone, named PK_IdentityAudit. No other index is
                    // declared, so queries on Task or TimeStamp scan the table.
                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    // The leading underscore in _IdentityAudit is part of the table name itself,
                    // inside the SyncEngine schema.
                    b.ToTable("_IdentityAudit");
                });

            // IdentityLink records a link from a source hash key to a target hash key within one
            // provider instance. It has no surrogate ID: the three columns of its composite key
            // identify the row.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    // ProviderInstanceId is both the first key column and the foreign key to
                    // ProviderInstance. Deleting an instance therefore removes its links through
                    // the cascade declared below.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // SourceHashKey and TargetHashKey are longs, the same type as
                    // Identity.HashKey. No relationship to Identity is declared for either of
                    // them.
                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    // Enabled is a required bool and also the last column of the LastModified
                    // index below.
                    b.Property<bool>("Enabled");

                    // As on Identity, LastModified is a database-set concurrency token. A
                    // concurrent change to the same link makes the later save fail with
                    // DbUpdateConcurrencyException.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // This offset timestamp is written as EF sends it and, like Identity's, is not
                    // used for conflict detection.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // The composite key allows at most one row per provider instance, source hash
                    // and target hash. For example, instance 3 may hold the link from hash 100 to
                    // hash 200 once. The link from 200 to 100 is a separate row, because the
                    // column order matters.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // This non-unique index leads with LastModified, then Type and Enabled.
                    // Lookups by modification marker that also filter on Type or Enabled can use
                    // it.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // IdentityLinkKey stores one row per provider instance and hash key. Each row pairs
            // the key with a required FQN and a required binary SyncState.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    // ProviderInstanceId is both the leading key column and the foreign key to
                    // ProviderInstance, navigated from the instance as LinkKeys.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // FQN is NOT NULL and capped at 448 characters. Saving a null or longer value
                    // fails at the database.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    // SyncState is a required byte array with no maximum length, which EF maps to
                    // varbinary(max) on SQL Server. Its size is therefore unbounded, but it can
                    // never be null.
                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    // Type is a byte from 0 to 255 and is part of the index below, not of the key.
                    b.Property<byte>("Type");

                    // The key is (ProviderInstanceId, HashKey), so each instance can hold only one
                    // link key per hash. A second row for the same pair breaks PK_IdentityLinkKey.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    // The index starts with the two key columns and adds FQN and Type. Since the
                    // key pair is already unique, every index entry is unique too, even though the
                    // index is not declared unique. Lookups that read FQN and Type can be answered
                    // from the index.
                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // IdentityLinkResult renames none of its columns, so they keep their property names,
            // such as SourceProviderInstanceId. It declares no relationships, so no cascade
            // reaches it. Its LastModified is a plain byte array with no concurrency or generation
            // settings, so values written to it are stored as they are.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<byte[]>("LastModified");

                    // TargetProviderInstanceId is required but not part of the key.
                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    // The key has the same shape as IdentityLink's but uses the source instance.
                    // Because the target instance is left out, two results that differ only in
                    // TargetProviderInstanceId collide. For example, (1, 10, 20) with target
                    // instance 2 and (1, 10, 20) with target instance 3 cannot both be stored.
                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    // The table name is plural, IdentityLinkResults, unlike the singular table
                    // names used for most entities here.
                    b.ToTable("IdentityLinkResults");
                });

            // IdentityManagerResult holds one ManagerName per provider instance and hash key.
            // ManagerName is nullable and has no length limit, so it maps to nvarchar(max). No
            // relationship is declared, so deleting a provider instance does not cascade to these
            // rows.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    // The key (ProviderInstanceId, HashKey) allows a single manager name per
                    // identity hash within an instance.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // IdentityProperty stores name and value pairs for each hash key within a provider
            // instance. It also points at a ProviderObjectPropertyType row that says which type
            // the value stands for.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Name has no IsRequired, but it is part of the primary key, and key columns
                    // are never nullable. Its 256-character cap also limits the key size.
                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    // CoreProperty is a 16-bit short, not a bool like IsCore on
                    // ProviderObjectProperty. This model gives its values no names.
                    b.Property<short>("CoreProperty");

                    // LastModified is again a database-set concurrency token. Two writers changing
                    // the same property value cannot both succeed without one of them reloading
                    // first.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // PropertyTypeId is the foreign key to ProviderObjectPropertyType. For
                    // example, 17 refers to the seeded System.String row and 39 to the IList of
                    // System.Int32 row.
                    b.Property<int>("PropertyTypeId");

                    // Value is nullable and capped at 512 characters, even though it may hold
                    // values of any seeded type. The type is given by PropertyTypeId, not by the
                    // column.
                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    // The key allows one value per property name for each hash key in an instance.
                    // Storing a second Email for instance 1 and hash 10 breaks
                    // PK_IdentityProperty, while a list-typed property has to fit inside the
                    // single 512-character Value.
                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    // This index on PropertyTypeId supports the cascade from
                    // ProviderObjectPropertyType and lookups by type.
                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // This index orders rows by instance, then Name, then Value, so searching an
                    // instance for a given property value can use it. Since Value is part of it,
                    // its 512-character cap also bounds the index entry size.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // Provider is a named, enablable entry of a ProviderType. The property TypeId maps to
            // the column ProviderTypeID and carries the cascading relationship to ProviderType
            // declared below.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("Enabled");

                    // Name is required and limited to 50 characters.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<int>("TypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // The unique index on (TypeId, Name) rejects two providers of the same type
                    // with the same name. Two providers named "X" under TypeId 3 collide, while
                    // "X" under TypeId 3 and "X" under TypeId 4 can coexist.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // ProviderInstance is the hub of the model. Identities, links, link keys, identity
            // properties, runtime configs and run history all hang off it through cascading
            // relationships. It belongs to one Provider through ProviderID.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ActiveServerId is nullable and a concurrency token that is not generated by
                    // the database. When EF updates an instance, it checks the ActiveServerID it
                    // originally read. If another process has set or cleared that column since,
                    // the update matches no row and throws DbUpdateConcurrencyException, so a
                    // changed owner is detected instead of overwritten.
                    b.Property<int?>("ActiveServerId")
                        .IsConcurrencyToken()
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    // LastSyncDateOffset is nullable, so an instance can exist with no recorded
                    // sync time.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    // SyncIntervalMinutes is a required int with no range declared here. The
                    // schema accepts zero or negative values as well as positive ones.
                    b.Property<int>("SyncIntervalMinutes");

                    // This SyncState is an unbounded, nullable string (nvarchar(max)), unlike the
                    // required byte-array SyncState on IdentityLinkKey.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    // The index on ProviderId alone supports the foreign key to Provider and the
                    // cascade from it.
                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // This second index pairs the key ID with ProviderID. Since ID alone is
                    // already unique, it adds ProviderID to each entry, so lookups that read both
                    // can be answered from the index.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // ProviderInstanceRuntimeConfig holds key and value settings for a provider instance.
            // It has its own identity ID, and its unique index keeps each key single per instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ConfigKey is required and limited to 50 characters. ConfigValue is required
                    // but has no length limit.
                    b.Property<string>("ConfigKey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstanceRuntimeConfig");

                    // The unique index on (ProviderInstanceId, ConfigKey) lets an instance hold
                    // each ConfigKey only once. Inserting the same key a second time for the same
                    // instance fails, so changing a setting means updating the existing row.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject names an object kind, such as "User" or "Group", for a ProviderType.
            // No unique index covers (ProviderTypeId, Name), so the same name can appear under
            // several types, as the seed rows show for "User" under types 1 through 5.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    // ID is an identity column, yet the seed rows and Up supply explicit values,
                    // so the catalogue IDs stay fixed across databases.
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

                    // This index on ProviderTypeId supports the foreign key to ProviderType and
                    // the cascade from it.
                    b.HasIndex("ProviderTypeId")
                        .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // The eleven seed rows give each ProviderTypeId from 1 to 5 a "User" and a
                    // "Group" object, and type 3 an extra "Fsp" object with ID 7. Rows 10 and 11
                    // are the two that Up inserts. HasData identifies seed rows by key, so
                    // changing an Id here in a later model counts as deleting one row and
                    // inserting another.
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

            // ProviderObjectProperty lists the properties known for each ProviderObject. Each row
            // is flagged as core or not and as computed or not, and points at a
            // ProviderObjectPropertyType that gives its value type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // ComputedProperty is true for only three seeded rows, 28, 43 and 60. Each of
                    // their names contains a "|" separator, unlike the plain names of the others.
                    b.Property<bool>("ComputedProperty");

                    // IsCore is true only for Name, Description, Email and DisplayName, seeded for
                    // objects 1, 2, 4, 5, 6, 8 and 9. Every other seeded property is non-core.
                    b.Property<bool>("IsCore");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // ProviderObjectId maps to the column ProviderObjectID and is the foreign key
                    // to ProviderObject. Deleting an object removes its properties by cascade.
                    b.Property<int>("ProviderObjectId")
                        .HasColumnName("ProviderObjectID");

                    // ProviderObjectPropertyTypeId maps to ProviderObjectPropertyTypeID and is the
                    // foreign key to ProviderObjectPropertyType.
                    b.Property<int>("ProviderObjectPropertyTypeId")
                        .HasColumnName("ProviderObjectPropertyTypeID");

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectProperty");

                    // These two indexes back the two foreign keys. No uniqueness is declared on
                    // (ProviderObjectId, Name), so the database would accept duplicate names for
                    // one object.
                    b.HasIndex("ProviderObjectId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId")
                        .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // The 60 seed rows use IDs 1 to 60 and are grouped by ProviderObjectId, not
                    // ordered by Id: rows 59 and 60 sit in the object 4 group between 33 and 34.
                    // Object 1 has IDs 1 to 21, object 2 has 22 to 27, object 3 only 28, and
                    // object 4 has 29 to 33 plus 59 and 60. Object 5 has 34 to 43, object 6 has 44
                    // to 48, object 7 only 49, object 8 has 50 to 54 and object 9 has 55 to 58.
                    // Objects 10 and 11 get none. Every row uses type 17, System.String.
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

            // ProviderObjectPropertyMapping links pairs of ProviderObjectProperty rows as source
            // and target. Only the target side is declared as a relationship, so the source column
            // has no foreign key or cascade in this model.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    // The composite key allows each source and target pair once. Property 28 may
                    // map to both 21 and 43 because the targets differ, but storing 28 to 21 a
                    // second time breaks PK_ProviderObjectPropertyMapping.
                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    // Lookups by source can use the primary key, which leads with the source
                    // column. This extra index covers lookups by target and the cascade from the
                    // target property.
                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Traced through the property seeds, the six pairs are as follows. Computed
                    // property 28 of object 3 maps to UserPrincipalName 21 of object 1 and to
                    // computed property 43 of object 5. Computed property 60 of object 4 maps to
                    // ObjectId 27 of object 2. ObjectSID 59 of object 4 maps to ObjectSID 48 of
                    // object 6. ObjectSID 49 of object 7 maps to the ObjectSIDs 40 of object 5 and
                    // 48 of object 6.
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
                        });
                });

            // ProviderObjectPropertyType is a lookup table of .NET type names. Its ID is not
            // generated, so every row must supply its own Id. IdentityProperty and
            // ProviderObjectProperty both point at it, and both relationships cascade on delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    // Name is required and limited to 255 characters, enough for the generic list
                    // type names seeded below.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // Ids 0 to 18 hold scalar type names and Ids 32 to 50 hold list forms, so Ids
                    // 19 to 31 are unused. Each generic list Id is its element type's Id plus 32:
                    // System.Int32 is 7 and its list is 39, and System.String is 17 and its list
                    // is 49. Id 32, the non-generic list, sits where System.Object, Id 0, would
                    // fall.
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

            // ProviderType is the root of the provider chain. Each row has a short, unique Type
            // label and an optional ExecutingType string up to 255 characters, which holds an
            // assembly-qualified type name in the seed rows. Deleting a type cascades to its
            // Providers and ProviderObjects.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("ExecutingType")
                        .HasMaxLength(255);

                    // Type is required and limited to 50 characters. The unique index below turns
                    // it into a second identifier.
                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    // The unique index on Type stops two provider types from sharing a label, so
                    // inserting a second row with an existing Type fails.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Four rows are seeded, with Ids 1 to 4. Each pairs a Type label with an
                    // assembly-qualified type name in ExecutingType, made of the type name
                    // followed by assembly name, culture and public key token.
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

            // RepositoryConfig stores key and value settings grouped under a Guid. Neither key
            // column is generated, so the caller supplies both the Guid and the key.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnName("ID");

                    // ConfigKey has no IsRequired, but as part of the primary key it can never be
                    // null. It is limited to 50 characters.
                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    // The key (Id, ConfigKey) lets one Guid hold many settings, each key only
                    // once. A second row with the same Guid and key breaks PK_RepositoryConfig.
                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // RunHistory logs one row per sync run of a provider instance. Its key is a long
            // identity, so it can grow past the int range that the other identity keys allow.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // AdditionalInfo is an unbounded, nullable string.
                    b.Property<string>("AdditionalInfo");

                    // IdentityCount, LinkCount and PropertyCount are nullable ints, so a run row
                    // can exist before any counts are known.
                    b.Property<int?>("IdentityCount");

                    b.Property<int?>("LinkCount");

                    b.Property<int?>("PropertyCount");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // RunStatus is a single byte from 0 to 255. This model gives its values no
                    // names.
                    b.Property<byte>("RunStatus");

                    // SyncEnd is nullable while SyncStart is required, so a run row can be written
                    // at start and completed later.
                    b.Property<DateTimeOffset?>("SyncEnd");

                    b.Property<DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    // This index on ProviderInstanceId backs the foreign key to ProviderInstance
                    // and the cascade from it.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Each Identity belongs to one ProviderInstance, reached through the Identities
            // collection. With cascade delete, removing an instance removes all its identities.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityLink uses its leading key column as the foreign key to ProviderInstance,
            // reached as IdentityLinks, so an instance's links go with it on delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityLinkKey rows cascade from their ProviderInstance through the LinkKeys
            // collection.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityProperty has two parents, and each cascades on delete. Deleting a
            // ProviderObjectPropertyType removes every identity property of that type. Deleting
            // type 17 would also remove all 60 seeded catalogue properties through the
            // ProviderObjectProperty relationship below, and every mapping that targets them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("PropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a ProviderInstance also removes its IdentityProperty rows through
                    // the IdentityProperties collection.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityProperties")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Provider hangs off ProviderType through TypeId. Deleting a ProviderType thus deletes
            // its providers, then their instances, then every row that cascades from those
            // instances.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each ProviderInstance belongs to one Provider through ProviderId, reached from the
            // provider as Instances. This is the link that carries provider deletes down to all
            // instance-owned data.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Runtime config rows cascade from their ProviderInstance through RuntimeConfigs.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // ProviderObject hangs off ProviderType through ProviderTypeId. Deleting a provider
            // type removes its objects, then their properties, then mappings that target those
            // properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // ProviderObjectProperty has two cascading parents, its ProviderObject and its
            // ProviderObjectPropertyType, reached from each as Properties. Deleting either parent
            // removes the property.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a property type therefore removes catalogue properties as well as
                    // identity properties of that type.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Only the target property is declared as a parent of a mapping, through Mappings.
            // Deleting a property removes the mappings that target it, but mappings that use it as
            // their source have no declared relationship, so no cascade reaches them.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history rows cascade from their ProviderInstance through RunHistoryEntries, so
            // deleting an instance also removes its run log.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
