using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    partial class AlterProviderTypes
    {
        /// <summary>
        /// This is the model after Up has run. Its seed rows stop at provider object 9 and property
        /// 60, so the rows Up deletes are absent, and type 4 holds the executing type Up writes.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Every table sits in the "SyncEngine" schema, the same one the DeleteData calls in Up
            // name. 128 is SQL Server's identifier limit, and every key and index name below must
            // fit within it.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.11-servicing-32099")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // One row per synchronised identity, owned by a provider instance. The relationship
            // declared further down deletes these rows with their instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<string>("Description")
                    .HasMaxLength(1024);

                b.Property<string>("DisplayName")
                    .HasMaxLength(200);

                b.Property<string>("Email")
                    .HasMaxLength(200);

                // HashKey has no unique constraint of its own. It is only unique in combination
                // with other columns where a primary key below says so.
                b.Property<long>("HashKey");

                b.Property<string>("IdentifierNamePart")
                    .HasMaxLength(255);

                b.Property<string>("Key")
                    .HasMaxLength(200);

                // The database supplies this value on every insert and update. EF adds the loaded
                // value to the WHERE clause of UPDATE and DELETE, so if another writer changed the
                // row in between, nothing matches and SaveChanges throws
                // DbUpdateConcurrencyException.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                // No foreign key is declared for ManagerHashKey, so the database checks it against
                // no row. Null is allowed.
                b.Property<long?>("ManagerHashKey");

                b.Property<string>("Name")
                    .HasMaxLength(200);

                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                // Status and Type are single bytes, so their values lie in 0–255.
                b.Property<byte>("Status");

                b.Property<byte>("Type");

                b.HasKey("Id")
                    .HasName("PK_Identity");

                b.HasIndex("LastModified", "Type")
                    .HasName("IX_SyncEngine_Identity_LastModified_Type");

                // This index is not unique, so the database accepts two identities with the same
                // instance, hash key and type.
                b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                    .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                b.ToTable("Identity");
            });

            // This entity maps to "_IdentityAudit", not to a table named after the class, and it
            // has no relationships.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<DateTime>("DTUEndTime");

                // No precision is set, so the SQL Server provider's default decimal(18,2) applies:
                // 87.456 is stored as 87.46.
                b.Property<decimal>("DTUPercentage");

                b.Property<int>("RowCount");

                b.Property<string>("Task")
                    .HasMaxLength(256);

                b.Property<DateTime>("TimeStamp");

                b.HasKey("Id")
                    .HasName("PK_IdentityAudit");

                b.ToTable("_IdentityAudit");
            });

            // One link between two hash keys inside a provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("SourceHashKey");

                b.Property<long>("TargetHashKey");

                b.Property<bool>("Enabled");

                // This has the same database-generated concurrency behaviour as
                // Identity.LastModified.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                b.Property<byte>("Type");

                // There is at most one link per source and target pair within an instance.
                // Inserting the same triple again fails on the primary key.
                b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLink");

                b.HasIndex("LastModified", "Type", "Enabled")
                    .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                b.ToTable("IdentityLink");
            });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                // As nvarchar, 448 characters take at most 896 bytes. Adding the 4-byte instance
                // ID, the 8-byte hash key and the 1-byte type, a full key in the index below is
                // 909 bytes.
                b.Property<string>("FQN")
                    .IsRequired()
                    .HasMaxLength(448);

                // SyncState is required binary here, whereas ProviderInstance.SyncState is a
                // nullable string.
                b.Property<byte[]>("SyncState")
                    .IsRequired();

                b.Property<byte>("Type");

                // There is one row per hash key per instance, whatever its Type. The index below
                // starts with the same two columns.
                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityLinkKey");

                b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                    .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                b.ToTable("IdentityLinkKey");
            });

            // This entity maps to "IdentityLinkResults" with no relationships and no column
            // renames. Its columns keep the property names, for example SourceProviderInstanceId
            // rather than an "ID" suffix.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
            {
                b.Property<int>("SourceProviderInstanceId");

                b.Property<long>("SourceHashKey");

                b.Property<long>("TargetHashKey");

                b.Property<bool>("Enabled");

                // Unlike the other LastModified columns, this one is neither generated nor a
                // concurrency token.
                b.Property<byte[]>("LastModified");

                b.Property<int>("TargetProviderInstanceId");

                b.Property<byte>("Type");

                // TargetProviderInstanceId is outside the key. For one source instance and
                // hash-key pair there can be only one row, whichever target instance it names.
                b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                    .HasName("PK_IdentityLinkResult");

                b.ToTable("IdentityLinkResults");
            });

            // This entity maps to "IdentityManagerResults" with no relationships. There is one row
            // per instance and hash key, and ProviderInstanceId keeps its property name as the
            // column name.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
            {
                b.Property<int>("ProviderInstanceId");

                b.Property<long>("HashKey");

                // With no max length, this maps to nvarchar(max).
                b.Property<string>("ManagerName");

                b.HasKey("ProviderInstanceId", "HashKey")
                    .HasName("PK_IdentityManagerResult");

                b.ToTable("IdentityManagerResults");
            });

            // One named value of an identity, keyed by instance, hash key and property name.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
            {
                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<long>("HashKey");

                // Name is part of the primary key. At 256 characters (512 bytes), the key is at
                // most 4 + 8 + 512 = 524 bytes.
                b.Property<string>("Name")
                    .HasMaxLength(256);

                b.Property<short>("CoreProperty");

                // This has the same database-generated concurrency behaviour as
                // Identity.LastModified.
                b.Property<byte[]>("LastModified")
                    .IsConcurrencyToken()
                    .ValueGeneratedOnAddOrUpdate();

                b.Property<DateTimeOffset>("LastModifiedDateOffset");

                // PropertyTypeId refers to a ProviderObjectPropertyType ID (0–18 for scalars,
                // 32–50 for lists). Deleting that type row cascades to every identity property
                // using it.
                b.Property<int>("PropertyTypeId");

                b.Property<string>("Value")
                    .HasMaxLength(512);

                b.HasKey("ProviderInstanceId", "HashKey", "Name")
                    .HasName("PK_IdentityProperty");

                b.HasIndex("PropertyTypeId")
                    .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                // Value holds up to 512 characters (1024 bytes), so this index key reaches 4 + 512
                // + 1024 = 1540 bytes.
                b.HasIndex("ProviderInstanceId", "Name", "Value")
                    .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                b.ToTable("IdentityProperty");
            });

            // A named provider of a given provider type. It owns instances, and through them all
            // synchronised data.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<bool>("Enabled");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(50);

                b.Property<int>("TypeId")
                    .HasColumnName("ProviderTypeID");

                b.HasKey("Id")
                    .HasName("PK_Provider");

                // Provider names are unique only within a provider type. Moving a provider to
                // another type fails if that type already has a provider with the same name.
                b.HasIndex("TypeId", "Name")
                    .IsUnique()
                    .HasName("UX_SyncEngine_Provider_TypeId_Name");

                b.ToTable("Provider");
            });

            // A configured run target of a provider. Deleting it cascades to its identities,
            // links, link keys, identity properties, runtime configs and run history.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // The application sets ActiveServerId; it is not generated. EF puts the original
                // value into the UPDATE condition, so if two writers load the same instance and
                // both change it, the second save matches no row and throws.
                b.Property<int?>("ActiveServerId")
                    .IsConcurrencyToken()
                    .HasColumnName("ActiveServerID");

                b.Property<bool>("Enabled");

                b.Property<DateTimeOffset?>("LastSyncDateOffset");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255);

                b.Property<int>("ProviderId")
                    .HasColumnName("ProviderID");

                b.Property<int>("SyncIntervalMinutes");

                // With no max length, this is nvarchar(max).
                b.Property<string>("SyncState");

                b.HasKey("Id")
                    .HasName("PK_ProviderInstance");

                b.HasIndex("ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                b.HasIndex("Id", "ProviderId")
                    .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                b.ToTable("ProviderInstance");
            });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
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

                // Each instance may hold only one value per ConfigKey. A second row with the same
                // key is rejected.
                b.HasIndex("ProviderInstanceId", "ConfigKey")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                b.ToTable("ProviderInstanceRuntimeConfig");
            });

            // An object kind (User, Group and so on) that a provider type exposes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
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

                // Types 1, 2 and 4 each get a User and a Group; type 3 also gets Fsp (ID 7). The
                // IDs are explicit on an identity column, so EF seeds them with IDENTITY_INSERT
                // on. Property rows and Up refer to these exact IDs.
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

            // A property that a provider object exposes, along with its value type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // This flag is set only on rows 28, 43 and 60 in the seed below.
                b.Property<bool>("ComputedProperty");

                // Seeded rows set IsCore exactly for Name, Description, Email and DisplayName,
                // which are the names of Identity's own columns.
                b.Property<bool>("IsCore");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(50);

                b.Property<int>("ProviderObjectId")
                    .HasColumnName("ProviderObjectID");

                // This refers to ProviderObjectPropertyType. Every seeded row uses 17, which is
                // System.String in that table.
                b.Property<int>("ProviderObjectPropertyTypeId")
                    .HasColumnName("ProviderObjectPropertyTypeID");

                b.HasKey("Id")
                    .HasName("PK_ProviderObjectProperty");

                b.HasIndex("ProviderObjectId")
                    .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

                b.HasIndex("ProviderObjectPropertyTypeId")
                    .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

                b.ToTable("ProviderObjectProperty");

                // IDs are grouped by object, not in numeric order: 59 and 60 belong to object 4
                // and sit between 33 and 34. Names repeat across objects but not within one.
                // Objects 3 and 7 have no core rows; object 3 has only 28 and object 7 only 49.
                // The seed stops at ID 60.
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

            // This links a source property to a target property.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
                // Only the target side has a foreign key, so the database checks the source ID
                // against no row.
                b.Property<int>("SourceProviderObjectPropertyId")
                    .HasColumnName("SourceProviderObjectPropertyID");

                b.Property<int>("TargetProviderObjectPropertyId")
                    .HasColumnName("TargetProviderObjectPropertyID");

                // Each pair appears once. One source can map to several targets (28 goes to 21 and
                // 43), and one target can have several sources (48 comes from 59 and 49).
                b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                    .HasName("PK_ProviderObjectPropertyMapping");

                b.HasIndex("TargetProviderObjectPropertyId")
                    .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                b.ToTable("ProviderObjectPropertyMapping");

                // For example, property 28 (object 3, type 2) maps to 21 (UserPrincipalName,
                // object 1, type 1) and to 43 (computed, object 5, type 3). Every seeded ID is 60
                // or below.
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

            // A .NET type name that property values use, with fixed IDs.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
            {
                // IDs are assigned explicitly, not generated, and 0 is a valid ID.
                b.Property<int>("Id")
                    .HasColumnName("ID");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(255);

                b.HasKey("Id")
                    .HasName("PK_ProviderObjectPropertyType");

                b.ToTable("ProviderObjectPropertyType");

                // Each list type's ID is its element type's ID plus 32: Int32 7 gives 39, Guid 18
                // gives 50, and Object 0 pairs with 32. No rows have IDs 19–31.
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

            // A kind of provider, together with the .NET type the engine runs for it.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
            {
                b.Property<int>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                // ExecutingType is optional and holds at most 255 characters. The seeded values
                // are assembly-qualified type names.
                b.Property<string>("ExecutingType")
                    .HasMaxLength(255);

                // Type is required, up to 50 characters and unique. Up and Down look up rows by
                // this value ("Legacy", "SQLUM").
                b.Property<string>("Type")
                    .IsRequired()
                    .HasMaxLength(50);

                b.HasKey("Id")
                    .HasName("PK_ProviderType");

                b.HasIndex("Type")
                    .IsUnique()
                    .HasName("UX_SyncEngine_ProviderType_Type");

                b.ToTable("ProviderType");

                // The ProviderObject seeds refer to IDs 1–4. Row 4 carries the executing type Up
                // writes, and there is no SQLUM row because Up removes it.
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

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnName("ID");

                b.Property<string>("ConfigKey")
                    .HasMaxLength(50);

                b.Property<string>("ConfigValue")
                    .IsRequired();

                // ConfigKey is part of the key, so the database makes it NOT NULL even though it
                // is not marked required above. There is one value per Id and key.
                b.HasKey("Id", "ConfigKey")
                    .HasName("PK_RepositoryConfig");

                b.ToTable("RepositoryConfig");
            });

            // One run of a provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
            {
                b.Property<long>("Id")
                    .HasColumnName("ID")
                    .ValueGeneratedOnAdd()
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                b.Property<string>("AdditionalInfo");

                // These counts are nullable, so a run row can exist without them.
                b.Property<int?>("IdentityCount");

                b.Property<int?>("LinkCount");

                b.Property<int?>("PropertyCount");

                b.Property<int>("ProviderInstanceId")
                    .HasColumnName("ProviderInstanceID");

                b.Property<byte>("RunStatus");

                // SyncEnd is nullable while SyncStart is not, so a row can record a start with no
                // end.
                b.Property<DateTimeOffset?>("SyncEnd");

                b.Property<DateTimeOffset>("SyncStart");

                b.HasKey("Id")
                    .HasName("PK_RunHistory");

                b.HasIndex("ProviderInstanceId")
                    .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                b.ToTable("RunHistory");
            });

            // Every relationship from here on is declared with cascade delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
            {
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

            // IdentityProperty has two independent cascade parents: removing either its property
            // type or its instance removes the row.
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

            // Removing a provider type removes its providers, their instances and all data under
            // those instances. That is why Up moves K2SQL before SQLUM goes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
            {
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

            // Removing a provider type also removes its provider objects, their properties and the
            // mappings that target those properties.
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

            // Only deleting the target property removes a mapping. Nothing here cascades from the
            // source side.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
            {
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
