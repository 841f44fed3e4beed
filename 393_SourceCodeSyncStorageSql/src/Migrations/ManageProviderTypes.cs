/*
 * Migration that, when applied, passes four provider type keys with assembly-qualified type names
 * to Common.ManageProviderType and, when reverted, passes three of those keys with type names
 * under the SourceCode.Identity namespace. Each call gets the same migrationBuilder, so any
 * operations it records join this migration in call order. BuildTargetModel describes the whole
 * model as it stands after this migration: tables in the SyncEngine schema, their keys and
 * indexes, seed rows for provider types, objects, properties, property types and mappings, and
 * cascade deletes hanging from ProviderType, Provider and ProviderInstance. EF Core diffs the next
 * model change against this model, not against the live database.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations;
namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// DbContext ties this migration to SyncEngineContext, so EF Core tools list it only for that
    /// context. The Migration id orders it among the other migrations and is the key written to the
    /// migrations history table once applied. If the id is renamed, a database that already ran it
    /// sees an unapplied migration.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190620140211_ManageProviderTypes")]
    public class ManageProviderTypes : Migration
    {
        /// <summary>
        /// Runs when the database moves forward past this migration. The four calls have no data
        /// dependency on each other, but they run in the written order, and so does anything they
        /// record on the builder.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The type names passed for AzureAD, SharePoint and AD match, character for character,
            // the ExecutingType values seeded for ProviderType Ids 1 to 3 in BuildTargetModel.
            Common.ManageProviderType("AzureAD", "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
            Common.ManageProviderType("SharePoint", "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
            Common.ManageProviderType("AD", "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
            // SQLUM has no row in the ProviderType seed below, which ends with Legacy as Id 4, and
            // Down makes no SQLUM call. Whatever Common.ManageProviderType does for this key is
            // therefore left in place when the migration is reverted.
            Common.ManageProviderType("SQLUM", "SourceCode.Sync.Providers.SQLUM.SqlProvider, SourceCode.Sync.Providers.SQLUM, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
        }

        /// <summary>
        /// Runs when the database is rolled back past this migration. It passes the AzureAD,
        /// SharePoint and AD keys again, in the same order as Up, but with type names whose
        /// namespace and assembly start with SourceCode.Identity instead of SourceCode.Sync.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            Common.ManageProviderType("AzureAD", "SourceCode.Identity.Providers.AAD.AadIdentityProvider, SourceCode.Identity.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
            Common.ManageProviderType("SharePoint", "SourceCode.Identity.Providers.SP.SpoIdentityProvider, SourceCode.Identity.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
            Common.ManageProviderType("AD", "SourceCode.Identity.Providers.AD.Provider, SourceCode.Identity.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", migrationBuilder);
        }

        /// <summary>
        /// Builds the snapshot of the model this migration leaves behind. Removing a migration and
        /// adding the next one both compare against it. It calls only the string-based Entity
        /// overloads, so the snapshot does not depend on the model classes still existing with
        /// these names.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            #pragma warning disable 612, 618
            // Entities that name no schema of their own are placed in SyncEngine.
            // MaxIdentifierLength 128 caps generated key and index names at the SQL Server
            // identifier limit. The ValueGenerationStrategy annotation makes integer keys that are
            // configured to be generated on add into IDENTITY columns unless an entity overrides
            // it.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.11-servicing-32099")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows belong to one ProviderInstance through ProviderInstanceId (see the
            // relationship near the end). Within an instance they are looked up through the
            // composite index on ProviderInstanceId, HashKey and Type, not through the surrogate
            // ID.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Surrogate key, mapped to column ID and filled by SQL Server IDENTITY on
                    // insert. EF Core leaves it out of the INSERT and reads back the generated
                    // value.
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

                    // Non-null 64-bit value. The same HashKey name also appears in the keys of
                    // IdentityLinkKey, IdentityProperty and IdentityManagerResult, where it is
                    // paired with ProviderInstanceId.
                    b.Property<long>("HashKey");

                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // Row-version style column. ValueGeneratedOnAddOrUpdate means the database
                    // writes it on every insert and update, so EF Core never sends a value. As a
                    // concurrency token it is added to the WHERE clause of updates and deletes. If
                    // another writer has changed the row since it was read, zero rows match and
                    // SaveChanges throws DbUpdateConcurrencyException.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // Plain DateTimeOffset column the application sets itself. Unlike
                    // LastModified, nothing here generates it.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Nullable, so an identity may have no manager hash. No relationship is
                    // declared on it, so the database enforces no link to another Identity row.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // Foreign key to ProviderInstance, stored in column ProviderInstanceID while
                    // the property keeps the name ProviderInstanceId.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    // Status and Type are stored as single bytes, so each holds values 0 to 255
                    // only.
                    b.Property<byte>("Status");

                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // Index ordered LastModified then Type. A query can seek on it only when it
                    // filters on LastModified; a filter on Type alone cannot use the leading
                    // column.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // Non-unique, so the schema does not stop two identities in one instance from
                    // sharing HashKey and Type.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // Table name carries a leading underscore. The entity has no foreign keys and no
            // relationships, so its rows do not follow any cascade delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<DateTime>("DTUEndTime");

                    // Declared as decimal without precision, so EF Core's SQL Server provider uses
                    // its default decimal(18,2) mapping.
                    b.Property<decimal>("DTUPercentage");

                    b.Property<int>("RowCount");

                    b.Property<string>("Task")
                        .HasMaxLength(256);

                    b.Property<DateTime>("TimeStamp");

                    b.HasKey("Id")
                        .HasName("PK_IdentityAudit");

                    // Mapped to _IdentityAudit in the SyncEngine default schema.
                    b.ToTable("_IdentityAudit");
                });

            // Link rows have no surrogate key. Their identity is the tuple of instance and source
            // and target hashes.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    // Non-null bool, so every link is either enabled or disabled; the Enabled
                    // column in the index below never holds null.
                    b.Property<bool>("Enabled");

                    // Same database-generated concurrency token pattern as Identity.LastModified:
                    // updates that carry a stale value affect no rows and raise a concurrency
                    // exception.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // Composite primary key: a second link with the same ProviderInstanceId,
                    // SourceHashKey and TargetHashKey is rejected, whatever its Type or Enabled
                    // value. The column order ProviderInstanceId, SourceHashKey, TargetHashKey
                    // also decides which lookups can seek on the key.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    // Leads with LastModified, then Type and Enabled, the same ordering pattern as
                    // the Identity index on LastModified and Type.
                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // One row per (ProviderInstanceId, HashKey), holding a required FQN string and a
            // required SyncState blob.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Required and limited to 448 characters, so neither null nor longer values
                    // are accepted by the column.
                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    // Required binary column with no length limit.
                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    // The key already makes (ProviderInstanceId, HashKey) unique. The index below
                    // starts with the same two columns and adds FQN and Type, which lets a read of
                    // those two extra columns be answered from the index alone.
                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // Unlike IdentityLink, the instance ids here have no HasColumnName, no max lengths and
            // no relationships. The two instance ids keep their property names as column names,
            // and nothing cascades into this table.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // Plain byte array with no concurrency token and no value generation, so EF
                    // Core treats it as ordinary data.
                    b.Property<byte[]>("LastModified");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    // Key is SourceProviderInstanceId, SourceHashKey and TargetHashKey.
                    // TargetProviderInstanceId is not part of it, so two rows differing only in
                    // target instance collide.
                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    // Table name is plural, IdentityLinkResults, unlike the singular names used
                    // for the other tables.
                    b.ToTable("IdentityLinkResults");
                });

            // Keyed by (ProviderInstanceId, HashKey) with a ManagerName string of no fixed length.
            // No relationship is declared, so nothing here checks that the instance or identity
            // exists.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // One row per named property of an identity. The key is (ProviderInstanceId, HashKey,
            // Name), so an identity holds at most one value per property name.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    // Part of the primary key and capped at 256 characters, which limits property
                    // names for every provider.
                    b.Property<string>("Name")
                        .HasMaxLength(256);

                    b.Property<short>("CoreProperty");

                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // Foreign key to ProviderObjectPropertyType.Id. The type rows are seeded below
                    // with explicit ids, such as 17 for System.String.
                    b.Property<int>("PropertyTypeId");

                    // Values are capped at 512 characters. The index on ProviderInstanceId, Name
                    // and Value serves lookups that match an exact value of a named property
                    // within one instance.
                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // Provider rows are created at runtime with IDENTITY ids; nothing is seeded for them
            // here.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<bool>("Enabled");

                    // Required and at most 50 characters.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50);

                    // Property TypeId is stored in column ProviderTypeID and is the foreign key to
                    // ProviderType declared near the end.
                    b.Property<int>("TypeId")
                        .HasColumnName("ProviderTypeID");

                    b.HasKey("Id")
                        .HasName("PK_Provider");

                    // Unique on (TypeId, Name): two providers may share a name only if they belong
                    // to different provider types. Inserting a duplicate pair fails at the
                    // database.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // A configured instance of a Provider. Most per-sync data (identities, links, link
            // keys, properties, runtime config and run history) hangs from it by foreign key with
            // cascade delete.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Nullable, so an instance may have no active server. No relationship is
                    // declared for it in this model.
                    b.Property<int?>("ActiveServerId")
                        .HasColumnName("ActiveServerID");

                    b.Property<bool>("Enabled");

                    // Nullable: null means no sync time has been stored for the instance yet.
                    b.Property<DateTimeOffset?>("LastSyncDateOffset");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.Property<int>("ProviderId")
                        .HasColumnName("ProviderID");

                    // Non-null int, so every instance has an interval value; the schema sets no
                    // range on it.
                    b.Property<int>("SyncIntervalMinutes");

                    // Unbounded nullable string, unlike IdentityLinkKey.SyncState, which is
                    // required binary.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    // There are two indexes: one on ProviderId alone and one on (Id, ProviderId).
                    // Because Id is already the primary key, the second one carries ProviderId
                    // alongside Id rather than adding uniqueness.
                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Key-value settings per instance, with a required value of unbounded length.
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

                    // Unique on (ProviderInstanceId, ConfigKey): each instance has at most one
                    // value per key, and a second insert of the same pair fails.
                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // Object kinds per provider type. The seed gives each of ProviderType Ids 1 to 4 a
            // User and a Group row, and type 3 also an Fsp row.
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

                    // HasData needs explicit key values even though Id is an IDENTITY column. EF
                    // Core writes seed rows with these exact ids, so the numbers below are
                    // referenced elsewhere. For example, ProviderObjectProperty uses
                    // ProviderObjectId 5 for the User row of type 3.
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

            // Property catalogue per provider object. IsCore marks the shared core fields, and
            // ComputedProperty marks names that are not plain stored properties.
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

                    // Foreign key into ProviderObject. Each seeded property names one of the
                    // ProviderObject ids 1 to 9 seeded above.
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

                    // There are 58 seed rows. Each one has ProviderObjectPropertyTypeId 17, which
                    // is System.String in the type seed below. Only ids 28 and 43 are
                    // ComputedProperty, and both names contain a pipe. IsCore is true only for
                    // Name, Description, Email and DisplayName, the same four names that Identity
                    // has as columns. Objects 3 and 7 get no core rows: 3 has only id 28, and 7
                    // has only id 49.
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

            // Links one catalogue property to another. The composite key stops the same pair from
            // being stored twice, and only the target side has a declared relationship.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    // The key leads with SourceProviderObjectPropertyId, so lookups by source can
                    // seek on the key. The separate index on TargetProviderObjectPropertyId covers
                    // lookups from the target side.
                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // Each source maps to two targets. For example, 28 (object 3) maps to 21,
                    // UserPrincipalName on object 1, and to 43, the computed login name on object
                    // 5. Likewise 33 maps to DisplayName 25 and 47, and 49 maps to ObjectSID 40
                    // and 48.
                    b.HasData(
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
                        new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
                        new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
                        new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 }
                    );
                });

            // Lookup table whose ids are not generated: there is no ValueGeneratedOnAdd, so every
            // row needs an explicit Id, as the seed gives.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
                {
                    // Column ID. It keeps the default EF Core key handling but has no IDENTITY
                    // annotation, unlike the other integer ids.
                    b.Property<int>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(255);

                    b.HasKey("Id")
                        .HasName("PK_ProviderObjectPropertyType");

                    b.ToTable("ProviderObjectPropertyType");

                    // Ids 0 to 18 are scalar type names and ids 19 to 31 are unused. Ids 33 to 50
                    // are list types whose id minus 32 gives the scalar id: 49 minus 32 is 17, so
                    // IList<System.String> pairs with System.String. Id 32 sits opposite id 0.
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

            // Provider types, keyed by a short unique Type string, with the assembly-qualified
            // class name in ExecutingType.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // Nullable and capped at 255 characters. The seeded assembly-qualified names
                    // below fit under that limit.
                    b.Property<string>("ExecutingType")
                        .HasMaxLength(255);

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("Id")
                        .HasName("PK_ProviderType");

                    // Unique on Type, so each type key such as AzureAD can exist only once. A
                    // second insert with the same key fails.
                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // Seeded with explicit ids 1 to 4. ProviderObject seed rows refer to these ids
                    // through ProviderTypeId, so changing an id here changes which object rows
                    // belong to which type.
                    b.HasData(
                        new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                        new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                        new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                        new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                    );
                });

            // Settings keyed by a Guid plus a ConfigKey, with no generated value and no
            // relationships.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnName("ID");

                    // Part of the composite primary key and capped at 50 characters.
                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    // Composite key (Id, ConfigKey): one Guid can hold many keys, but each key
                    // only once.
                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // One row per sync run. The id is a 64-bit IDENTITY, unlike the 32-bit ids of the
            // other tables.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo");

                    // The three counts are nullable, so a run can be stored before or without any
                    // counts.
                    b.Property<int?>("IdentityCount");

                    b.Property<int?>("LinkCount");

                    b.Property<int?>("PropertyCount");

                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("RunStatus");

                    // Nullable, so a run with no end time can be stored; SyncStart is always
                    // required.
                    b.Property<DateTimeOffset?>("SyncEnd");

                    b.Property<DateTimeOffset>("SyncStart");

                    b.HasKey("Id")
                        .HasName("PK_RunHistory");

                    // Non-unique index, so an instance can have any number of history rows.
                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // Relationships are declared after all entities. Every one shown uses
            // DeleteBehavior.Cascade, so deleting a parent row deletes its dependents in the
            // database.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // Deleting a ProviderInstance deletes its Identity rows. Identities is the
                    // collection on ProviderInstance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("Identities")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    // Deleting a ProviderInstance also removes its IdentityLink rows.
                    // ProviderInstanceId is both the first key column and the foreign key here.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("IdentityLinks")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    // Link keys follow their instance on delete in the same way.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("LinkKeys")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // IdentityProperty has two cascade parents. Deleting either the property type row or
            // the instance row removes the matching identity properties.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
                {
                    // Deleting a ProviderObjectPropertyType row, for example Id 17, deletes every
                    // IdentityProperty that uses it.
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
                    // Chain start: deleting a ProviderType deletes its Providers, then their
                    // ProviderInstances, then everything each instance owns.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                        .WithMany("Providers")
                        .HasForeignKey("TypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    // Deleting a Provider removes all of its instances, and through them every
                    // instance-owned row declared above and below.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
                        .WithMany("Instances")
                        .HasForeignKey("ProviderId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
                {
                    // Runtime config rows are removed together with their instance.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RuntimeConfigs")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    // Deleting a ProviderType also deletes its ProviderObjects, and through the
                    // next relationship their properties and the mappings that target them.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
                {
                    // Deleting a ProviderObject deletes its ProviderObjectProperty rows.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Deleting a property type also deletes catalogue properties of that type.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
                        .WithMany("Properties")
                        .HasForeignKey("ProviderObjectPropertyTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    // Only TargetProviderObjectPropertyId has a relationship, to
                    // ProviderObjectProperty, and it cascades. The source id has none, so the
                    // schema does not require it to match an existing property.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    // Run history rows are removed when their ProviderInstance is deleted.
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
            #pragma warning restore 612, 618
        }
    }
}
