using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;
using SourceCode.Sync.Storage.Sql;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class Initialize : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Every table below is created in the SyncEngine schema unless a table names another
            // schema.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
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

                    // HashKey, not Id, is the value that IdentityLink, IdentityLinkKey and
                    // IdentityProperty use to refer to an identity, always together with
                    // ProviderInstanceId.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // SQL Server fills this rowversion column on every insert and update, and EF
                    // Core adds it to the WHERE clause of each update or delete. If another writer
                    // changed the row after it was read, zero rows match and EF Core throws a
                    // concurrency exception instead of overwriting that change.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // A null ManagerHashKey means no manager is recorded. It is a plain column
                    // with no constraint, so it may name a hash that has no stored identity.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // This index backs the cascading foreign key to ProviderInstance.
                    b.HasIndex("ProviderInstanceId");

                    b.ToTable("Identity");
                });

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

                    // The key has no HashKey column. A row is addressed only by the pair of hashes
                    // within one provider instance, so storing the same source and target pair
                    // twice for an instance fails on the primary key.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.ToTable("IdentityLink");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<bool>("Duplicate");

                    // At 448 characters this column still fits inside the SQL Server index key
                    // size limit, so it could be indexed later without shortening it.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    // The sync state bytes are required here. An insert with a null array fails at
                    // the database, not in EF Core.
                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    // HashKey is unique only within a provider instance. The same hash under two
                    // instances gives two separate rows, and inserting an existing pair fails on
                    // the primary key.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.ToTable("IdentityLinkKey");
                });

            // No relationship is configured for this table. Rows are not removed when a provider
            // instance is deleted.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    // Rows are keyed by source instance and both hashes. TargetProviderInstanceId
                    // is not part of the key, so the same source and target hash pair cannot be
                    // stored twice for one source instance, even with different target instances.
                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkSyncStatus", b =>
                {
                    // The Guid key is generated on add. No SQL Server default is configured, so EF
                    // Core assigns it on the client before insert.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID");

                    b.Property<int>("BatchSize");

                    b.Property<int>("Interval");

                    b.Property<int>("ServerId")
                        .HasColumnName("ServerID");

                    b.Property<int>("SourceCommandTimeout");

                    b.Property<byte[]>("SyncState");

                    b.Property<int>("TargetCommandTimeout");

                    b.HasKey("Id")
                        .HasName("PK_IdentityLinkSyncStatus");

                    b.ToTable("IdentityLinkSyncStatus");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    b.Property<short>("CoreProperty");

                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<int>("PropertyTypeId");

                    // Values longer than 1024 characters are rejected by the column. Longer values
                    // have to be cut or stored some other way.
                    b.Property<string>("Value")
                        .HasMaxLength(1024);

                    // A property is keyed by instance, identity hash and property name, so each
                    // identity has at most one value per name. Name is part of the key and so
                    // cannot be null, even though it is not marked required.
                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId");

                    b.ToTable("IdentityProperty");
                });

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

                    // A provider name must be unique within its provider type. The same name is
                    // allowed under different types.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_ProviderTypeID_Name");

                    b.ToTable("Provider");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // This column is nullable, so an instance may have no active server assigned.
                    b.Property<int?>("ActiveServerId")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(128);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    b.Property<int>("SyncIntervalMinutes");

                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId");

                    b.ToTable("ProviderInstance");
                });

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
                        .HasName("PK_providerInstanceRuntimeConfig");

                    // Each provider instance holds at most one value per config key. Writing a key
                    // a second time must update the existing row, because a second insert fails on
                    // this index.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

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

                    b.HasIndex("ProviderTypeId");

                    b.ToTable("ProviderObject");

                    // The seeded Ids are fixed. The property seed and mapping seed below refer to
                    // these objects and properties by number, so renumbering any row here breaks
                    // those references.
                    b.HasData(
                        new { Id = 1, Name = "User", ProviderTypeId = 1 },
                        new { Id = 2, Name = "Group", ProviderTypeId = 1 },
                        new { Id = 3, Name = "User", ProviderTypeId = 2 },
                        new { Id = 4, Name = "Group", ProviderTypeId = 2 },
                        new { Id = 5, Name = "User", ProviderTypeId = 3 },
                        new { Id = 6, Name = "Group", ProviderTypeId = 3 },
                        new { Id = 7, Name = "Fsp", ProviderTypeId = 3 },
                        new { Id = 8, Name = "User", ProviderTypeId = 4 },
                        new { Id = 9, Name = "Group", ProviderTypeId = 4 }
                    );
                });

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

                    b.HasIndex("ProviderObjectId");

                    b.HasIndex("ProviderObjectPropertyTypeId");

                    b.ToTable("ProviderObjectProperty");

                    // Every seeded property uses type 17, which is System.String. Ids 28 and 43
                    // are the computed properties. Several mapping rows below point at these Ids.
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
                        new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 }
                    );
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    // Both Ids together form the key, so a given source-to-target pair can be
                    // mapped only once. One source can still feed several targets, as source 28
                    // does with targets 21 and 43.
                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    b.HasIndex("TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Each row maps a seeded source property Id to a target property Id. For
                    // example, 49 (ObjectSID on object 7) maps to 40 (user ObjectSID) and to 48
                    // (group ObjectSID). Every Id used here must exist in the property seed.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    // There is no value generation on this key. The Ids are assigned by hand:
                    // scalar types use 0 to 18, and list types use 32 to 50, with the list type at
                    // 32 plus n matching scalar type n. For example, 49 is the list of 17, which
                    // is String.
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // These Ids are referenced by number, both from the property seed and from the
                    // PropertyTypeId column of IdentityProperty. Existing Ids must not be reused
                    // or renumbered.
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

                    // Type is unique, so each provider kind can be registered only once.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // ExecutingType holds an assembly-qualified type name with its culture and
                    // public key token. Changing the assembly name or its signing key means this
                    // seed has to change with it, or the name no longer matches the assembly.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    // The key is a long, unlike the int keys of other tables, so more run records
                    // can be stored before the identity column overflows.
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<int?>("IdentityCount");

                    b.Property<int?>("LinkCount");

                    b.Property<int?>("PropertyCount");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("RunStatus");

                    // SyncEnd and the counts are nullable, so a run row can be written when it
                    // starts and completed when it finishes.
                    b.Property<DateTimeOffset?>("SyncEnd");

                    b.Property<DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    b.HasIndex("ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Deleting a provider instance cascades to its identities. The same applies to
                    // links, link keys, properties, runtime configs and run history, each
                    // configured below.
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
                    // Deleting a property type cascades to every identity property that uses it,
                    // and it also cascades to the provider object properties configured further
                    // down.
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
                    // The cascade chain runs from provider type to provider, then to instance,
                    // then to all per-instance data. Deleting one provider type removes everything
                    // below it.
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
                    // Only the target side of a mapping has a relationship. Deleting a target
                    // property removes its mappings, but deleting a source property does not.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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
