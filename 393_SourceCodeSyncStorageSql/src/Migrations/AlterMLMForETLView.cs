/*
 * Redefines the SyncEngine.MLMForETL view as an EF Core migration and records the model snapshot
 * that EF Core compares against when the next migration is scaffolded. Up passes the builder to
 * the static AlterMLMForETL, which replaces the view's SELECT. The new SELECT pairs each source
 * identity with every target identity whose mapped property holds the same value. BuildTargetModel
 * issues no SQL. It declares the entities' columns, keys, indexes, seed rows and cascade
 * relationships as they stand after this migration.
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
  /// The DbContext attribute ties this migration to SyncEngineContext. The Migration attribute
  /// gives the ID that EF Core sorts migrations by and stores in its history table once applied, so
  /// the ID must stay unchanged after the migration has run against any database.
  /// </summary>
  [DbContext(typeof(SyncEngineContext))]
  [Migration("20190712115558_AlterMLMForETLView")]
  public class AlterMLMForETLView : Migration
  {
    /// <summary>
    /// Applies only the view change. No tables, columns or seed rows are added here, even though
    /// the snapshot below lists them, because the snapshot describes the whole model rather than
    /// this step.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
      // The view definition lives in an internal static method, so other code in the same assembly
      // can issue the identical ALTER without an instance of this migration.
      AlterMLMForETL(migrationBuilder);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
    }

    /// <summary>
    /// Builds the view from four joins over MLMMapping. For each mapping row, SIP picks source
    /// property rows whose Name equals SourcePropertyName in SourceProviderInstanceID. SI then
    /// keeps only rows whose identity, with the same instance and HashKey, has the mapping's
    /// SourceIdentityType. TIP picks target property rows named TargetPropertyName in
    /// TargetProviderInstanceID whose Value equals the source Value, and TI applies the same type
    /// check on the target side. Because every join is INNER, a mapping with no match on either
    /// side yields no row, and a NULL Value never matches.
    /// </summary>
    internal static void AlterMLMForETL(MigrationBuilder migrationBuilder)
    {
      // Example: a mapping from Email in instance 1 to Email in instance 2, where instance 1 holds
      // HashKey 100 with Email value a@x and instance 2 holds HashKeys 200 and 201 with that same
      // value. The view yields two rows, (1, 100, source type, 2, 200, target type) and (1, 100,
      // source type, 2, 201, target type). DISTINCT drops repeats, which can arise because the
      // Identity index on instance, HashKey and Type is not unique and two mapping rows can
      // produce the same pair. The READCOMMITTED hints apply only to the identity tables;
      // MLMMapping is read without a hint.
      migrationBuilder.AlterView(
        "SyncEngine",
        "MLMForETL",
        @"
    SELECT DISTINCT
            [SourceProviderInstanceID] = [SIP].[ProviderInstanceID]
        ,[SourceIdentityHashKey] = [SIP].[HashKey]
        ,[SourceIdentityType] = [MLM].[SourceIdentityType]
        ,[TargetProviderInstanceID] = [TIP].[ProviderInstanceID]
        ,[TargetIdentityHashKey] = [TIP].[HashKey]
        ,[TargetIdentityType] = [MLM].[TargetIdentityType]
    FROM 
        [SyncEngine].[MLMMapping] [MLM]
    INNER JOIN [SyncEngine].[IdentityProperty] AS [SIP] WITH (READCOMMITTED) ON 
        [SIP].[Name] = [MLM].[SourcePropertyName] AND [SIP].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]
    INNER JOIN [SyncEngine].[Identity] AS [SI] WITH (READCOMMITTED) ON
        [SIP].[ProviderInstanceID] = [SI].[ProviderInstanceID] AND [SIP].[HashKey] = [SI].[HashKey] AND [MLM].[SourceIdentityType] = [SI].[Type]
    INNER JOIN [SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED) ON 
        [TIP].[Name] = [MLM].[TargetPropertyName] AND [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID] AND [TIP].[Value] = [SIP].[Value]
    INNER JOIN [SyncEngine].[Identity] AS [TI] WITH (READCOMMITTED) ON
        [TIP].[ProviderInstanceID] = [TI].[ProviderInstanceID] AND [TIP].[HashKey] = [TI].[HashKey] AND [MLM].[TargetIdentityType] = [TI].[Type];",
        true);
    }

    /// <summary>
    /// EF Core reads this method, not the database, to know the model state after this migration.
    /// The next scaffolded migration is the difference between this snapshot and the current
    /// DbContext model, so editing it by hand changes what that diff contains. Entities are named
    /// by string rather than by CLR type, so renaming a model class does not alter this snapshot.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
      #pragma warning disable 612, 618
      modelBuilder
          .HasDefaultSchema("SyncEngine")
          .HasAnnotation("ProductVersion", "2.1.11-servicing-32099")
          .HasAnnotation("Relational:MaxIdentifierLength", 128)
          .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

      // Identity rows are addressed by provider instance, HashKey and Type in the view, but the
      // primary key is the surrogate Id. The schema therefore does not stop two rows from sharing
      // those three values.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
          {
            // Maps Id to a column named ID that SQL Server fills as an IDENTITY column on insert.
            // The same pattern recurs in most entities keyed by Id.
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
            // HashKey is a 64-bit key that, together with ProviderInstanceId, joins Identity to
            // IdentityProperty in the MLMForETL view.
            b.Property<long>("HashKey");
            b.Property<string>("IdentifierNamePart")
                      .HasMaxLength(255);
            b.Property<string>("Key")
                      .HasMaxLength(200);
            // LastModified is generated by the database on every insert and update and is checked
            // as a concurrency token. An EF Core update or delete whose loaded value no longer
            // matches the stored one affects no row and raises DbUpdateConcurrencyException.
            // IdentityLink and IdentityProperty declare the same column the same way.
            b.Property<byte[]>("LastModified")
                      .IsConcurrencyToken()
                      .ValueGeneratedOnAddOrUpdate();
            b.Property<DateTimeOffset>("LastModifiedDateOffset");
            // ManagerHashKey is nullable while HashKey is required, so a row can exist with no
            // manager key at all.
            b.Property<long?>("ManagerHashKey");
            b.Property<string>("Name")
                      .HasMaxLength(200);
            b.Property<int>("ProviderInstanceId")
                      .HasColumnName("ProviderInstanceID");
            // Status and Type are single bytes, so each holds a value from 0 to 255.
            b.Property<byte>("Status");
            b.Property<byte>("Type");
            b.HasKey("Id")
                      .HasName("PK_Identity");
            // Lets queries that filter on LastModified, optionally narrowed by Type, seek on an
            // index instead of scanning the table.
            b.HasIndex("LastModified", "Type")
                      .HasName("IX_SyncEngine_Identity_LastModified_Type");
            // Non-unique index whose three columns match the SI and TI join conditions in the
            // MLMForETL view.
            b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                      .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");
            b.ToTable("Identity");
          });

      // Audit rows live in _IdentityAudit, the only table here whose name starts with an
      // underscore. It has no foreign keys or secondary indexes, and its Task text is capped at
      // 256 characters.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
          {
            b.Property<int>("Id")
                      .ValueGeneratedOnAdd()
                      .HasColumnName("ID")
                      .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
            b.Property<DateTime>("DTUEndTime");
            b.Property<decimal>("DTUPercentage");
            b.Property<int>("RowCount");
            b.Property<string>("Task")
                      .HasMaxLength(256);
            b.Property<DateTime>("TimeStamp");
            b.HasKey("Id")
                      .HasName("PK_IdentityAudit");
            b.ToTable("_IdentityAudit");
          });

      // IdentityLink pairs a source HashKey with a target HashKey inside one provider instance.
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
            // With no surrogate Id, the composite key allows each ordered pair only once per
            // instance. Swapping source and target gives a different key, so (5, 7) and (7, 5) can
            // both exist.
            b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                      .HasName("PK_IdentityLink");
            // Index leads with LastModified and adds Type and Enabled, serving lookups by change
            // stamp that also filter on those two columns.
            b.HasIndex("LastModified", "Type", "Enabled")
                      .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");
            b.ToTable("IdentityLink");
          });

      // IdentityLinkKey holds one row per ProviderInstanceId and HashKey, owned by its provider
      // instance through the cascade declared below.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
          {
            b.Property<int>("ProviderInstanceId")
                      .HasColumnName("ProviderInstanceID");
            b.Property<long>("HashKey");
            // FQN and SyncState are both required, so an insert with either one null is rejected.
            b.Property<string>("FQN")
                      .IsRequired()
                      .HasMaxLength(448);
            b.Property<byte[]>("SyncState")
                      .IsRequired();
            b.Property<byte>("Type");
            b.HasKey("ProviderInstanceId", "HashKey")
                      .HasName("PK_IdentityLinkKey");
            // The index repeats the primary key columns and appends FQN and Type, so a lookup by
            // instance and HashKey can be answered from this index alone.
            b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                      .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");
            b.ToTable("IdentityLinkKey");
          });

      // IdentityLinkResult and IdentityManagerResult map to tables with keys but no foreign keys
      // and no renamed columns. Their column names therefore match the property names, for example
      // SourceProviderInstanceId rather than the ID suffix used elsewhere.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
          {
            b.Property<int>("SourceProviderInstanceId");
            b.Property<long>("SourceHashKey");
            b.Property<long>("TargetHashKey");
            b.Property<bool>("Enabled");
            b.Property<byte[]>("LastModified");
            // TargetProviderInstanceId is outside the key, so two rows that differ only in target
            // instance collide on the primary key.
            b.Property<int>("TargetProviderInstanceId");
            b.Property<byte>("Type");
            b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                      .HasName("PK_IdentityLinkResult");
            b.ToTable("IdentityLinkResults");
          });

      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
          {
            b.Property<int>("ProviderInstanceId");
            b.Property<long>("HashKey");
            // ManagerName has no length limit, so it maps to an unbounded string column.
            b.Property<string>("ManagerName");
            b.HasKey("ProviderInstanceId", "HashKey")
                      .HasName("PK_IdentityManagerResult");
            b.ToTable("IdentityManagerResults");
          });

      // IdentityProperty stores one named value per hash key per instance. Its key has no Type
      // column, so the schema does not tie a property row to one identity type; the MLMForETL view
      // adds that check by joining Identity.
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
            // PropertyTypeId points at ProviderObjectPropertyType through the cascading foreign
            // key declared below.
            b.Property<int>("PropertyTypeId");
            // Value is capped at 512 characters and is the column the view compares across
            // instances, so only values that fit this limit take part in matching.
            b.Property<string>("Value")
                      .HasMaxLength(512);
            // One row per instance, hash key and property name, so writing the same name twice for
            // one identity must update the existing row rather than insert a new one.
            b.HasKey("ProviderInstanceId", "HashKey", "Name")
                      .HasName("PK_IdentityProperty");
            b.HasIndex("PropertyTypeId")
                      .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");
            // This index matches the TIP join, which looks up target rows by instance, property
            // name and value.
            b.HasIndex("ProviderInstanceId", "Name", "Value")
                      .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");
            b.ToTable("IdentityProperty");
          });

      // Provider rows belong to a ProviderType through TypeId, which is stored in a column named
      // ProviderTypeID.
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
            // The unique index forbids two providers of one type from sharing a Name; the same
            // Name under different types is allowed.
            b.HasIndex("TypeId", "Name")
                      .IsUnique()
                      .HasName("UX_SyncEngine_Provider_TypeId_Name");
            b.ToTable("Provider");
          });

      // ProviderInstance is the parent of identities, links, link keys, properties, runtime
      // configs and run history, all through cascade-delete foreign keys declared below.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
          {
            b.Property<int>("Id")
                      .ValueGeneratedOnAdd()
                      .HasColumnName("ID")
                      .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
            // ActiveServerId and LastSyncDateOffset are nullable, so an instance can exist with
            // neither set. SyncState here is an unbounded string, unlike the required byte array
            // of the same name on IdentityLinkKey.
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
            b.Property<string>("SyncState");
            b.HasKey("Id")
                      .HasName("PK_ProviderInstance");
            b.HasIndex("ProviderId")
                      .HasName("IX_SyncEngine_ProviderInstance_ProviderID");
            // A composite index on Id then ProviderId, kept alongside the index on ProviderId
            // alone.
            b.HasIndex("Id", "ProviderId")
                      .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");
            b.ToTable("ProviderInstance");
          });

      // Holds key/value settings per provider instance. ConfigKey (at most 50 characters) and
      // ConfigValue are both required.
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
            // The unique index allows each ConfigKey only once per instance, so a second insert of
            // the same key for that instance fails.
            b.HasIndex("ProviderInstanceId", "ConfigKey")
                      .IsUnique()
                      .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");
            b.ToTable("ProviderInstanceRuntimeConfig");
          });

      // ProviderObject lists the object kinds each provider type exposes. Name is not unique, so
      // User and Group repeat under several types.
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
            // EF Core inserts these seed rows with their explicit Ids, and a later change to any
            // of them makes the next migration emit matching insert, update or delete statements.
            // Types 1 to 4 each get a User and a Group, and type 3 also gets Id 7.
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

      // ProviderObjectProperty names the properties of each object kind and gives each one a
      // property type.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
          {
            b.Property<int>("Id")
                      .ValueGeneratedOnAdd()
                      .HasColumnName("ID")
                      .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
            // ComputedProperty and IsCore are independent flags; none of the seeded rows sets
            // both.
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
            // Every seeded property uses property type 17. Ids are explicit and need not follow
            // list order: Ids 59 and 60 sit among the rows for object 4. Object 3 has a single
            // seeded property, the computed one with Id 28, and object 7 has only Id 49.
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
                          new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 });
          });

      // Each row links a source property Id to a target property Id. Only the target side has a
      // foreign key in this model, so deleting a target property removes its mapping rows, while
      // the source Id is a plain key column.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
          {
            b.Property<int>("SourceProviderObjectPropertyId")
                      .HasColumnName("SourceProviderObjectPropertyID");
            b.Property<int>("TargetProviderObjectPropertyId")
                      .HasColumnName("TargetProviderObjectPropertyID");
            // The composite key lets one source map to several targets and one target receive
            // several sources, but each pair can appear only once.
            b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                      .HasName("PK_ProviderObjectPropertyMapping");
            b.HasIndex("TargetProviderObjectPropertyId")
                      .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");
            b.ToTable("ProviderObjectPropertyMapping");
            // The seed pairs trace through the property seeds above. Property 28 (object 3) maps
            // to 21 (object 1) and to 43 (object 5). Property 49 (object 7) maps to 40 (object 5)
            // and to 48 (object 6), so one source can fan out to more than one object kind.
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

      // ProviderObjectPropertyType lists the .NET type names that properties and identity
      // properties refer to by Id.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
          {
            // Id has no value generation, so every row must supply its own Id, as the seed rows
            // do.
            b.Property<int>("Id")
                      .HasColumnName("ID");
            b.Property<string>("Name")
                      .IsRequired()
                      .HasMaxLength(255);
            b.HasKey("Id")
                      .HasName("PK_ProviderObjectPropertyType");
            b.ToTable("ProviderObjectPropertyType");
            // Scalar types take Ids 0 to 18, and each typed list's Id is its element type's Id
            // plus 32. For example, Boolean is 1 and its list is 33, String is 17 and its list is
            // 49, and Guid is 18 and its list is 50. Id 32 itself is the non-generic list, and Ids
            // 19 to 31 are unused.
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

      // ProviderType is the root of both hierarchies here: providers and object kinds both point
      // at it.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
          {
            b.Property<int>("Id")
                      .ValueGeneratedOnAdd()
                      .HasColumnName("ID")
                      .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
            // ExecutingType is an optional assembly-qualified type name of up to 255 characters.
            // Type is the required short name.
            b.Property<string>("ExecutingType")
                      .HasMaxLength(255);
            b.Property<string>("Type")
                      .IsRequired()
                      .HasMaxLength(50);
            b.HasKey("Id")
                      .HasName("PK_ProviderType");
            // The unique index allows each short type name only once.
            b.HasIndex("Type")
                      .IsUnique()
                      .HasName("UX_SyncEngine_ProviderType_Type");
            b.ToTable("ProviderType");
            // These seed rows supply explicit Ids 1 to 4 even though Id is an IDENTITY column; EF
            // Core turns on identity insert while seeding them. ProviderObject rows reference
            // these Ids through ProviderTypeId.
            b.HasData(
                          new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
                          new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
                          new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
                          new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" }
                      );
          });

      // RepositoryConfig is keyed by a Guid Id plus ConfigKey, with no value generation, so
      // callers must supply both. ConfigValue is required and unbounded.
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

      // RunHistory keeps one row per sync run of a provider instance, keyed by a 64-bit IDENTITY
      // Id.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
          {
            b.Property<long>("Id")
                      .ValueGeneratedOnAdd()
                      .HasColumnName("ID")
                      .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);
            b.Property<string>("AdditionalInfo");
            // The three counts and SyncEnd are nullable while SyncStart is not, so a row can be
            // written when a run starts and filled in later.
            b.Property<int?>("IdentityCount");
            b.Property<int?>("LinkCount");
            b.Property<int?>("PropertyCount");
            b.Property<int>("ProviderInstanceId")
                      .HasColumnName("ProviderInstanceID");
            // RunStatus is a single byte, so it holds a value from 0 to 255.
            b.Property<byte>("RunStatus");
            b.Property<DateTimeOffset?>("SyncEnd");
            b.Property<DateTimeOffset>("SyncStart");
            b.HasKey("Id")
                      .HasName("PK_RunHistory");
            b.HasIndex("ProviderInstanceId")
                      .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");
            b.ToTable("RunHistory");
          });

      // Relationships are declared in a second pass, after every entity above exists, and each one
      // uses DeleteBehavior.Cascade. Deleting a ProviderInstance therefore removes its identities
      // here and, through the blocks below, its links, link keys, properties, runtime configs and
      // run history.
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

      // IdentityProperty has two parents. Besides the cascade from its provider instance, deleting
      // a ProviderObjectPropertyType row removes every identity property of that type.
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

      // The cascade chain starts here: deleting a ProviderType deletes its providers, then their
      // instances, then every row those instances own.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
          {
            b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
                      .WithMany("Providers")
                      .HasForeignKey("TypeId")
                      .OnDelete(DeleteBehavior.Cascade);
          });

      // Each instance belongs to exactly one provider, and deleting the provider removes the
      // instance.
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

      // ProviderType also owns ProviderObject, so deleting a type removes its object kinds and,
      // through the next block, their properties.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
          {
            b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                      .WithMany("ProviderObjects")
                      .HasForeignKey("ProviderTypeId")
                      .OnDelete(DeleteBehavior.Cascade);
          });

      // ProviderObjectProperty cascades from both its object kind and its property type, so
      // deleting either one removes the property and its target-side mappings.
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

      // Only TargetProperty is navigable from a mapping. Deleting property 21 would drop the
      // seeded pair (28, 21), while no foreign key here ties the source Id 28 to a property row.
      modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
          {
            b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                      .WithMany("Mappings")
                      .HasForeignKey("TargetProviderObjectPropertyId")
                      .OnDelete(DeleteBehavior.Cascade);
          });

      // RunHistory cascades from its provider instance, so a run's history is removed together
      // with the instance it belongs to.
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
