/*
 * Builds the initial database for the sync engine. Up creates the SyncEngine schema and its tables
 * in foreign-key order, and most keys cascade deletes down from provider types. It then seeds
 * lookup rows for property types, provider types, provider objects, their properties and property
 * mappings, always inserting a parent before any child that refers to it. Indexes come next, then
 * five more schemas, then the helper steps at the end. The partial class is bound to
 * SyncEngineContext by its DbContext attribute, and the Migration attribute gives the ID that EF
 * sorts and records applied migrations by.
 */
namespace SourceCode.Sync.Storage.Sql.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;
    using System;

    [DbContext(typeof(SyncEngineContext))]
    [Migration("20180913142712_Initialize")]
    public partial class Initialize : Migration
    {
        /// <summary>
        /// Runs when the migration is applied. Statements execute in the order written, so a table
        /// must be created before any table whose foreign key names it, and seed rows must follow
        /// both their table and the parent rows they point at.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // EnsureSchema creates the schema only when it is absent. Every table below names this
            // schema explicitly, so without this call each CreateTable would target a schema that
            // may not exist.
            migrationBuilder.EnsureSchema(
                name: "SyncEngine");

            // Has no foreign keys and a Guid key with no value generation, so every insert must
            // supply its own ID. Source and Target are plain ints tied to no table here.
            // LastIdentitySyncTimestamp is an ordinary nullable byte array, not a rowversion, so
            // the server never fills it.
            migrationBuilder.CreateTable(
                name: "IdentityLinkSyncStatus",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<Guid>(nullable: false),
                    IsMembershipSynced = table.Column<int>(nullable: false),
                    LastIdentitySyncTimestamp = table.Column<byte[]>(nullable: true),
                    Source = table.Column<int>(nullable: false),
                    SourceStatus = table.Column<int>(nullable: false),
                    Target = table.Column<int>(nullable: false),
                    TargetStatus = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IdentityLinkSyncStatus", x => x.ID);
                });

            // Lookup of type names keyed by an ID that is not generated. The seed below fills it
            // with fixed IDs that ProviderObjectProperty rows point at, so it must exist before
            // that table and its seed data.
            migrationBuilder.CreateTable(
                name: "ProviderObjectPropertyType",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 255, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProviderObjectPropertyType", x => x.ID);
                });

            // ID is an identity column, yet the seed below gives explicit IDs 1 to 4 so that
            // ProviderObject seed rows can refer to them. ExecutingType is nullable, so a type can
            // be stored without one; Type is made unique by an index further down.
            migrationBuilder.CreateTable(
                name: "ProviderType",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    Type = table.Column<string>(maxLength: 50, nullable: false),
                    ExecutingType = table.Column<string>(maxLength: 255, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProviderType", x => x.ID);
                });

            // Created after ProviderType because of its foreign key. Deleting a provider type
            // deletes its providers, then their instances, and through them every Identity,
            // ProviderInstanceRuntimeConfig and RunHistory row under those instances.
            migrationBuilder.CreateTable(
                name: "Provider",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderTypeID = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    IsTarget = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Provider", x => x.ID);
                    table.ForeignKey(
                        name: "FK_Provider_ProviderType_ProviderTypeID",
                        column: x => x.ProviderTypeID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderType",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Objects hang off ProviderType directly rather than off Provider, so one set of
            // objects is shared by every provider of that type.
            migrationBuilder.CreateTable(
                name: "ProviderObject",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderTypeID = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProviderObject", x => x.ID);
                    // Cascades as well, so deleting a provider type also removes its objects,
                    // their properties and any mapping rows that name those properties as target.
                    table.ForeignKey(
                        name: "FK_ProviderObject_ProviderType_ProviderTypeID",
                        column: x => x.ProviderTypeID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderType",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Name has no length, so it maps to an unbounded string column, while Configuration is
            // required and capped at 128 characters. RunInterval and LastRunTimestamp may be null
            // but RunHour is required, so a row can exist with no interval or last-run time yet
            // always carries an hour.
            migrationBuilder.CreateTable(
                name: "ProviderInstance",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderID = table.Column<int>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Configuration = table.Column<string>(maxLength: 128, nullable: false),
                    ConfigurationVersion = table.Column<bool>(nullable: false),
                    RunInterval = table.Column<int>(nullable: true),
                    RunHour = table.Column<int>(nullable: false),
                    LastRunTimestamp = table.Column<DateTimeOffset>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProviderInstance", x => x.ID);
                    table.ForeignKey(
                        name: "FK_ProviderInstance_Provider_ProviderID",
                        column: x => x.ProviderID,
                        principalSchema: "SyncEngine",
                        principalTable: "Provider",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Must follow both ProviderObject and ProviderObjectPropertyType, since it has a
            // foreign key to each.
            migrationBuilder.CreateTable(
                name: "ProviderObjectProperty",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderObjectID = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 50, nullable: false),
                    IsCore = table.Column<bool>(nullable: false),
                    ComputedProperty = table.Column<bool>(nullable: false),
                    ProviderObjectPropertyTypeID = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProviderObjectProperty", x => x.ID);
                    table.ForeignKey(
                        name: "FK_ProviderObjectProperty_ProviderObject_ProviderObjectID",
                        column: x => x.ProviderObjectID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderObject",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                    // Second cascading key: a property is removed when its object is deleted and
                    // also when its property type is deleted.
                    table.ForeignKey(
                        name: "FK_ProviderObjectProperty_ProviderObjectPropertyType_ProviderObjectPropertyTypeID",
                        column: x => x.ProviderObjectPropertyTypeID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderObjectPropertyType",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Rows belong to a provider instance and are deleted with it. VersionStamp is a
            // rowversion that the server sets on each insert and update, so code never writes it,
            // and EF can compare it to detect a concurrent change. ExternalID is a required 64-bit
            // value; the key, name, SID and address columns are all optional.
            migrationBuilder.CreateTable(
                name: "Identity",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderInstanceID = table.Column<int>(nullable: false),
                    ExternalID = table.Column<long>(nullable: false),
                    Status = table.Column<byte>(nullable: false),
                    Type = table.Column<byte>(nullable: false),
                    Key = table.Column<string>(maxLength: 200, nullable: true),
                    TimestampUpdated = table.Column<DateTimeOffset>(nullable: false),
                    VersionStamp = table.Column<byte[]>(rowVersion: true, nullable: true),
                    Name = table.Column<string>(maxLength: 255, nullable: true),
                    SidString = table.Column<string>(maxLength: 200, nullable: true),
                    UserPrincipalName = table.Column<string>(maxLength: 200, nullable: true),
                    Email = table.Column<string>(maxLength: 200, nullable: true),
                    ManagerKey = table.Column<string>(maxLength: 1024, nullable: true),
                    ObjectSid = table.Column<long>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Identity", x => x.ID);
                    table.ForeignKey(
                        name: "FK_Identity_ProviderInstance_ProviderInstanceID",
                        column: x => x.ProviderInstanceID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderInstance",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // No foreign keys and no generated ID. SourceID and TargetID are 64-bit values that
            // the schema ties to no table, and the caller must supply ID.
            // IdentityDistributionTimestamp is required, so a row needs a timestamp even when
            // IdentityDistribution is false.
            migrationBuilder.CreateTable(
                name: "IdentityLink",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false),
                    SourceID = table.Column<long>(nullable: false),
                    TargetID = table.Column<long>(nullable: false),
                    Direction = table.Column<byte>(nullable: false),
                    IdentityDistribution = table.Column<bool>(nullable: false),
                    IdentityDistributionTimestamp = table.Column<DateTimeOffset>(nullable: false),
                    VersionStamp = table.Column<byte[]>(rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IdentityLink", x => x.ID);
                });

            // Unlike the other VersionStamp columns, this one is a required plain byte array
            // rather than a rowversion, so every insert must provide it. LinkKey is required and
            // limited to 448 characters. ID is not generated.
            migrationBuilder.CreateTable(
                name: "IdentityLinkKey",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false),
                    LinkID = table.Column<long>(nullable: false),
                    LinkKey = table.Column<string>(maxLength: 448, nullable: false),
                    Type = table.Column<byte>(nullable: false),
                    LinkKeyMatch = table.Column<bool>(nullable: false),
                    VersionStamp = table.Column<byte[]>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IdentityLinkKey", x => x.ID);
                });

            // IdentityID has no foreign key to Identity, so deleting an identity leaves its
            // property rows in place; they must be removed separately. ID is not generated, and
            // VersionStamp is a server-maintained rowversion.
            migrationBuilder.CreateTable(
                name: "IdentityProperty",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false),
                    IdentityID = table.Column<int>(nullable: false),
                    PropertyTypeId = table.Column<long>(nullable: false),
                    PropertyName = table.Column<string>(maxLength: 256, nullable: false),
                    PropertyValue = table.Column<string>(maxLength: 1024, nullable: true),
                    ProviderObjectPropertyId = table.Column<short>(nullable: false),
                    TimestampUpdated = table.Column<DateTimeOffset>(nullable: false),
                    VersionStamp = table.Column<byte[]>(rowVersion: true, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IdentityProperty", x => x.ID);
                });

            // Key/value settings per instance, deleted along with the instance. ConfigValue is
            // required and has no length limit. The unique index further down allows each
            // ConfigKey only once per instance, so a second insert of the same key for the same
            // instance fails.
            migrationBuilder.CreateTable(
                name: "ProviderInstanceRuntimeConfig",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderInstanceID = table.Column<int>(nullable: false),
                    ConfigKey = table.Column<string>(maxLength: 50, nullable: false),
                    ConfigValue = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_providerInstanceRuntimeConfig", x => x.ID);
                    table.ForeignKey(
                        name: "FK_ProviderInstanceRuntimeConfig_ProviderInstance_ProviderInstanceID",
                        column: x => x.ProviderInstanceID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderInstance",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Uses a 64-bit identity ID, unlike the int keys elsewhere. Only ProviderInstanceID,
            // Status and TimestampStarted are required, so a row can be stored with its completion
            // time and counts still null. Rows are deleted with their instance.
            migrationBuilder.CreateTable(
                name: "RunHistory",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<long>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    ProviderInstanceID = table.Column<int>(nullable: false),
                    Status = table.Column<byte>(nullable: false),
                    TimestampStarted = table.Column<DateTimeOffset>(nullable: false),
                    TimestampCompleted = table.Column<DateTimeOffset>(nullable: true),
                    CountProcessed = table.Column<int>(nullable: true),
                    CountUpdated = table.Column<int>(nullable: true),
                    CountError = table.Column<int>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RunHistory", x => x.ID);
                    table.ForeignKey(
                        name: "FK_RunHistory_ProviderInstance_ProviderInstanceID",
                        column: x => x.ProviderInstanceID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderInstance",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table has no primary key, so the schema does not reject a repeated source and
            // target pair; any de-duplication must happen in code. Both columns reference
            // ProviderObjectProperty, but only the target column carries a foreign key: deleting
            // a target property cascades to the mapping row, deleting a source property does not.
            migrationBuilder.CreateTable(
                name: "ProviderObjectPropertyMapping",
                schema: "SyncEngine",
                columns: table => new
                {
                    SourceProviderObjectPropertyID = table.Column<int>(nullable: false),
                    TargetProviderObjectPropertyID = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.ForeignKey(
                        name: "FK_ProviderObjectPropertyMapping_ProviderObjectProperty_TargetProviderObjectPropertyID",
                        column: x => x.TargetProviderObjectPropertyID,
                        principalSchema: "SyncEngine",
                        principalTable: "ProviderObjectProperty",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Cascade);
                });

            // Row order doesn't matter because every ID is explicit. In this data each list
            // entry's ID is its element type's ID plus 32: System.Int32 is 7 and IList<Int32> is
            // 39, System.String is 17 and IList<String> is 49. The non-generic list at 32 sits
            // where System.Object at 0 would land. IDs 19 to 31 are unused.
            migrationBuilder.InsertData(
                schema: "SyncEngine",
                table: "ProviderObjectPropertyType",
                columns: new[] { "ID", "Name" },
                values: new object[,]
                {
                    { 0, "System.Object" },
                    { 35, "System.Collections.Generic.IList<System.SByte>" },
                    { 36, "System.Collections.Generic.IList<System.Byte>" },
                    { 37, "System.Collections.Generic.IList<System.Int16>" },
                    { 38, "System.Collections.Generic.IList<System.UInt16>" },
                    { 39, "System.Collections.Generic.IList<System.Int32>" },
                    { 40, "System.Collections.Generic.IList<System.UInt32>" },
                    { 41, "System.Collections.Generic.IList<System.Int64>" },
                    { 34, "System.Collections.Generic.IList<System.Char>" },
                    { 42, "System.Collections.Generic.IList<System.UInt64>" },
                    { 44, "System.Collections.Generic.IList<System.Double>" },
                    { 45, "System.Collections.Generic.IList<System.Decimal>" },
                    { 46, "System.Collections.Generic.IList<System.DateTime>" },
                    { 47, "System.Collections.Generic.IList<System.DateTimeOffset>" },
                    { 48, "System.Collections.Generic.IList<System.TimeSpan>" },
                    { 49, "System.Collections.Generic.IList<System.String>" },
                    { 50, "System.Collections.Generic.IList<System.Guid>" },
                    { 43, "System.Collections.Generic.IList<System.Single>" },
                    { 32, "System.Collection.IList" },
                    { 33, "System.Collections.Generic.IList<System.Boolean>" },
                    { 8, "System.UInt32" },
                    { 2, "System.Char" },
                    { 3, "System.SByte" },
                    { 4, "System.Byte" },
                    { 5, "System.Int16" },
                    { 6, "System.UInt16" },
                    { 7, "System.Int32" },
                    { 18, "System.Guid" },
                    { 1, "System.Boolean" },
                    { 9, "System.Int64" },
                    { 11, "System.Single" },
                    { 12, "System.Double" },
                    { 13, "System.Decimal" },
                    { 14, "System.DateTime" },
                    { 15, "System.DateTimeOffset" },
                    { 16, "System.TimeSpan" },
                    { 17, "System.String" },
                    { 10, "System.UInt64" }
                });

            // Seeds four provider types with IDs 1 to 4. ExecutingType holds assembly-qualified
            // names giving type, assembly, culture and public key token, with no version part. The
            // four Type values differ, which the unique index on Type, created later, requires.
            migrationBuilder.InsertData(
                schema: "SyncEngine",
                table: "ProviderType",
                columns: new[] { "ID", "ExecutingType", "Type" },
                values: new object[,]
                {
                    { 2, "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", "SharePoint" },
                    { 3, "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", "AD" },
                    { 1, "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", "AzureAD" },
                    { 4, "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", "Legacy" }
                });

            // Types 1, 2 and 4 each get a User and a Group, and type 3 gets User, Group and Fsp,
            // giving IDs 1 to 9 in that order. The ProviderType rows above must already exist or
            // the foreign key rejects these.
            migrationBuilder.InsertData(
                schema: "SyncEngine",
                table: "ProviderObject",
                columns: new[] { "ID", "Name", "ProviderTypeID" },
                values: new object[,]
                {
                    { 1, "User", 1 },
                    { 2, "Group", 1 },
                    { 3, "User", 2 },
                    { 4, "Group", 2 },
                    { 5, "User", 3 },
                    { 6, "Group", 3 },
                    { 7, "Fsp", 3 },
                    { 8, "User", 4 },
                    { 9, "Group", 4 }
                });

            // Seeds 58 properties with IDs 1 to 58, each typed 17 (System.String). IsCore is true
            // exactly for the Name, Description, Email and DisplayName rows. ComputedProperty is
            // true only for IDs 28 and 43, whose names carry a pipe-separated prefix. Object 1
            // owns IDs 1 to 21, object 3 owns only 28, and object 7 owns only 49.
            migrationBuilder.InsertData(
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                columns: new[] { "ID", "ComputedProperty", "IsCore", "Name", "ProviderObjectID", "ProviderObjectPropertyTypeID" },
                values: new object[,]
                {
                    { 1, false, true, "Name", 1, 17 },
                    { 32, false, true, "DisplayName", 4, 17 },
                    { 33, false, false, "Title", 4, 17 },
                    { 34, false, true, "Name", 5, 17 },
                    { 35, false, true, "Description", 5, 17 },
                    { 36, false, true, "Email", 5, 17 },
                    { 37, false, true, "DisplayName", 5, 17 },
                    { 38, false, false, "Manager", 5, 17 },
                    { 39, false, false, "SipAccount", 5, 17 },
                    { 40, false, false, "ObjectSID", 5, 17 },
                    { 41, false, false, "CommonName", 5, 17 },
                    { 42, false, false, "UserPrincipalName", 5, 17 },
                    { 43, true, false, "K2Sync|ADLoginName", 5, 17 },
                    { 44, false, true, "Name", 6, 17 },
                    { 45, false, true, "Description", 6, 17 },
                    { 46, false, true, "Email", 6, 17 },
                    { 47, false, true, "DisplayName", 6, 17 },
                    { 48, false, false, "ObjectSID", 6, 17 },
                    { 49, false, false, "ObjectSID", 7, 17 },
                    { 50, false, true, "Name", 8, 17 },
                    { 51, false, true, "Description", 8, 17 },
                    { 52, false, true, "Email", 8, 17 },
                    { 53, false, true, "DisplayName", 8, 17 },
                    { 54, false, false, "Manager", 8, 17 },
                    { 55, false, true, "Name", 9, 17 },
                    { 56, false, true, "Description", 9, 17 },
                    { 31, false, true, "Email", 4, 17 },
                    { 30, false, true, "Description", 4, 17 },
                    { 29, false, true, "Name", 4, 17 },
                    { 28, true, false, "K2Sync|SPLoginName", 3, 17 },
                    { 2, false, true, "Description", 1, 17 },
                    { 3, false, true, "Email", 1, 17 },
                    { 4, false, true, "DisplayName", 1, 17 },
                    { 5, false, false, "Manager", 1, 17 },
                    { 6, false, false, "ID", 1, 17 },
                    { 7, false, false, "ObjectId", 1, 17 },
                    { 8, false, false, "ObjectSID", 1, 17 },
                    { 9, false, false, "GroupID", 1, 17 },
                    { 10, false, false, "FaxNumber", 1, 17 },
                    { 11, false, false, "GivenName", 1, 17 },
                    { 12, false, false, "Surname", 1, 17 },
                    { 13, false, false, "City", 1, 17 },
                    { 57, false, true, "Email", 9, 17 },
                    { 14, false, false, "Country", 1, 17 },
                    { 16, false, false, "JobTitle", 1, 17 },
                    { 17, false, false, "PostalCode", 1, 17 },
                    { 18, false, false, "State", 1, 17 },
                    { 19, false, false, "StreetAddress", 1, 17 },
                    { 20, false, false, "TelephoneNumber", 1, 17 },
                    { 21, false, false, "UserPrincipalName", 1, 17 },
                    { 22, false, true, "Name", 2, 17 },
                    { 23, false, true, "Description", 2, 17 },
                    { 24, false, true, "Email", 2, 17 },
                    { 25, false, true, "DisplayName", 2, 17 },
                    { 26, false, false, "ID", 2, 17 },
                    { 27, false, false, "ObjectId", 2, 17 },
                    { 15, false, false, "Department", 1, 17 },
                    { 58, false, true, "DisplayName", 9, 17 }
                });

            // Each seeded source maps to two targets. 28, the only property of object 3, maps to
            // 21 (object 1's UserPrincipalName) and to 43 (object 5's computed property). 33
            // (object 4's Title) maps to the DisplayName rows 25 and 47. 49 (object 7's ObjectSID)
            // maps to 40 and 48, the ObjectSID rows of objects 5 and 6. Only the target IDs are
            // checked by a foreign key; the sources are not.
            migrationBuilder.InsertData(
                schema: "SyncEngine",
                table: "ProviderObjectPropertyMapping",
                columns: new[] { "SourceProviderObjectPropertyID", "TargetProviderObjectPropertyID" },
                values: new object[,]
                {
                    { 28, 21 },
                    { 33, 25 },
                    { 49, 40 },
                    { 28, 43 },
                    { 33, 47 },
                    { 49, 48 }
                });

            // Indexes are added after seeding. This one covers the foreign key, serving joins from
            // ProviderInstance and the lookups a cascading delete makes.
            migrationBuilder.CreateIndex(
                name: "IX_Identity_ProviderInstanceID",
                schema: "SyncEngine",
                table: "Identity",
                column: "ProviderInstanceID");

            // PropertyTypeId has no foreign key, so this index serves only lookups by that column.
            migrationBuilder.CreateIndex(
                name: "IX_IdentityProperty_PropertyTypeId",
                schema: "SyncEngine",
                table: "IdentityProperty",
                column: "PropertyTypeId");

            // Unique on the pair, so two providers of the same type cannot share a Name, while the
            // same Name under different types is allowed: (1, "Main") and (2, "Main") can both
            // exist, but a second (1, "Main") fails.
            migrationBuilder.CreateIndex(
                name: "UX_SyncEngine_ProviderType_ProviderTypeID_Name",
                schema: "SyncEngine",
                table: "Provider",
                columns: new[] { "ProviderTypeID", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ProviderInstance_ProviderID",
                schema: "SyncEngine",
                table: "ProviderInstance",
                column: "ProviderID");

            migrationBuilder.CreateIndex(
                name: "UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name",
                schema: "SyncEngine",
                table: "ProviderInstanceRuntimeConfig",
                columns: new[] { "ProviderInstanceID", "ConfigKey" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ProviderObject_ProviderTypeID",
                schema: "SyncEngine",
                table: "ProviderObject",
                column: "ProviderTypeID");

            migrationBuilder.CreateIndex(
                name: "IX_ProviderObjectProperty_ProviderObjectID",
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                column: "ProviderObjectID");

            migrationBuilder.CreateIndex(
                name: "IX_ProviderObjectProperty_ProviderObjectPropertyTypeID",
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                column: "ProviderObjectPropertyTypeID");

            // Covers the one mapping column with a foreign key, which is the column a cascade from
            // ProviderObjectProperty searches; the source column gets no index.
            migrationBuilder.CreateIndex(
                name: "IX_ProviderObjectPropertyMapping_TargetProviderObjectPropertyID",
                schema: "SyncEngine",
                table: "ProviderObjectPropertyMapping",
                column: "TargetProviderObjectPropertyID");

            // Creating this unique index fails if ProviderType already holds a repeated Type
            // value; the four seeded values are distinct.
            migrationBuilder.CreateIndex(
                name: "UX_SyncEngine_ProviderType_Type",
                schema: "SyncEngine",
                table: "ProviderType",
                column: "Type",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_RunHistory_ProviderInstanceID",
                schema: "SyncEngine",
                table: "RunHistory",
                column: "ProviderInstanceID");

            // The remaining five schemas are ensured after every SyncEngine table and index, and
            // before the helper calls. Each one is created only when absent.
            migrationBuilder.EnsureSchema(
                name: "HostServer");

            migrationBuilder.EnsureSchema(
                name: "Identity");

            migrationBuilder.EnsureSchema(
                name: "Authorization");

            migrationBuilder.EnsureSchema(
                name: "Utility");

            migrationBuilder.EnsureSchema(
                name: "Badger");

            // The helper steps run last, once every table, index and schema above exists. They run
            // in the order listed, with each batch-type step placed before the save step that
            // follows it.
            CreateMissingDependantK2Objects(migrationBuilder);

            CreateGetIdentitiesProcedure(migrationBuilder);

            CreateGetMembershipProcedure(migrationBuilder);

            CreateIdentityBatchType(migrationBuilder);

            CreateSaveIdentitiesSproc(migrationBuilder);

            CreateMembershipBatchType(migrationBuilder);

            CreateSaveMembersSproc(migrationBuilder);
        }
    }
}
