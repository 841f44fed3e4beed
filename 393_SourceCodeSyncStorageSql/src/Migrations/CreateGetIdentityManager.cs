/*
 * Installs a SQL Server stored procedure that reports, for identities changed since a
 * caller-supplied rowversion, a manager name built from a provider instance Name and an identity's
 * IdentifierNamePart, resolving managers across provider instances by matching the values of
 * mapped properties. Up creates the procedure first, then runs an UPDATE that writes Description
 * back onto itself for every identity whose manager row has Type 6. That advances those
 * identities' LastModified rowversion, so they pass the procedure's change filter again.
 * BuildTargetModel describes the whole EF Core model, including seed rows for provider types,
 * objects, properties, mappings and property types, as it stands once this migration has run. Both
 * SQL steps pass suppressTransaction false, so they run inside the migration's transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Models;
using System;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// SyncEngineContext is the DbContext this migration belongs to. EF Core sorts migrations by
    /// the ID in the Migration attribute to decide where this one falls among the others, and
    /// records that ID in its history table once the migration has been applied.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190220102116_CreateGetIdentityManager")]
    public class CreateGetIdentityManager : Migration
    {
        /// <summary>
        /// Runs the two SQL steps in a fixed order. Each is sent to the database as its own command
        /// inside the migration transaction, so a failure in the second step rolls back the
        /// procedure created by the first.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The procedure's second INSERT reports identities whose manager changed. Its M is the
            // changed Type 1 identities with no manager filter, each carrying a ManagerName built
            // from its own instance name and IdentifierNamePart. FSP finds identities in a
            // mapping's source instance whose source property value equals the changed identity's
            // target property value. Each Identity row of any type is paired with every FSP row in
            // its own instance, or with a null row if there is none. ISNULL then takes the manager
            // from that FSP row or from the row's own instance and ManagerHashKey. The WHERE keeps
            // a row when its ManagerHashKey equals the FSP identity's hash key, or the changed
            // identity's hash key when no FSP row is present.
            CreateGetIdentityManagerProcedure(migrationBuilder);
            // This step only changes rowversions. Identities whose manager is a Type 6 identity
            // get LastModified values above any rowversion read before this migration, so they
            // meet the procedure's LastModified > @Start filter for such a value.
            UpdateIdentitiesWithFSPManagerToForceUpdatePropertiesXml(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        private void CreateGetIdentityManagerProcedure(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(
                "CREATE PROCEDURE [SyncEngine].[GetIdentityManager]\r\n    @Start ROWVERSION\r\n" +
                "\t,@BatchSize INT\r\n\t,@DTUEndTime DATETIME OUTPUT\r\n\t,@DTUPercentage DECIMAL(5, 2) OUTPUT\r\nAS" +
                "\r\nBEGIN\r\n\tDECLARE @Results TABLE (ProviderInstanceID INT, HashKey BIGINT, ManagerName NVARCHAR(426));" +
                "\r\n\r\n\t-- Get changed identity's manager" +
                "\r\n\tWITH [I]\r\n\tAS (SELECT TOP (@BatchSize)" +
                "\r\n\t\t\t[I].[ProviderInstanceID]" +
                "\r\n\t\t\t,[I].[HashKey]" +
                "\r\n\t\t\t,[I].[ManagerHashKey]" +
                "\r\n\t\tFROM" +
                "\r\n\t\t\t[SyncEngine].[Identity] AS [I]" +
                "\r\n\t\tWHERE" +
                "\r\n\t\t\t[Type] = 1" +
                "\r\n\t\t\t\tAND [ManagerHashKey] IS NOT NULL" +
                "\r\n\t\t\t\tAND [LastModified] > @Start" +
                "\r\n\t\tORDER BY [LastModified])" +
                "\r\n\t\t,[MLM]" +
                "\r\n\tAS (SELECT" +
                "\r\n\t\t\t[SourceProviderInstanceID] = [SPI].[ID]" +
                "\r\n\t\t\t,[SourcePropertyName] = [SPOP].[Name]" +
                "\r\n\t\t\t,[SourceIdentityType] = CASE" +
                "\r\n\t\t\t\tWHEN [SPO].[Name] = 'User' THEN 1" +
                "\r\n\t\t\t\tWHEN [SPO].[Name] = 'Group' THEN 3" +
                "\r\n\t\t\t\tWHEN [SPO].[Name] = 'Fsp' THEN 6" +
                "\r\n\t\t\t\tEND" +
                "\r\n\t\t\t,[TargetProviderInstanceID] = [TPI].[ID]" +
                "\r\n\t\t\t,[TargetPropertyName] = [TPOP].[Name]" +
                "\r\n\t\t\t,[TargetIdentityType] = CASE" +
                "\r\n\t\t\t\tWHEN [TPO].[Name] = 'User' THEN 1" +
                "\r\n\t\t\t\tWHEN [TPO].[Name] = 'Group' THEN 3" +
                "\r\n\t\t\t\tWHEN [TPO].[Name] = 'Fsp' THEN 6" +
                "\r\n\t\t\t\tEND" +
                "\r\n\t\tFROM" +
                "\r\n\t\t\t[SyncEngine].[ProviderObjectPropertyMapping] AS [POPM]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObjectProperty] AS [SPOP]" +
                "\r\n\t\t\t\tON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObjectProperty] AS [TPOP]" +
                "\r\n\t\t\t\tON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObject] AS [SPO]" +
                "\r\n\t\t\t\tON [SPO].[ID] = [SPOP].[ProviderObjectID]" +
                "\r\n\t\t\t\tAND [SPO].[Name] <> 'Group'" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObject] AS [TPO]" +
                "\r\n\t\t\t\tON [TPO].[ID] = [TPOP].[ProviderObjectID]" +
                "\r\n\t\t\t\tAND [TPO].[Name] = 'User'" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[Provider] AS [SP]" +
                "\r\n\t\t\t\tON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[Provider] AS [TP]" +
                "\r\n\t\t\t\tON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderInstance] AS [SPI]" +
                "\r\n\t\t\t\tON [SP].[ID] = [SPI].[ProviderID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderInstance] AS [TPI]" +
                "\r\n\t\t\t\tON [TP].[ID] = [TPI].[ProviderID]" +
                "\r\n\t\tWHERE" +
                "\r\n\t\t\t[SPI].[ID] <> [TPI].[ID])" +
                "\r\n\t\t,[M]" +
                "\r\n\tAS (SELECT" +
                "\r\n\t\t\t[ProviderInstanceID] = [SIP].[ProviderInstanceID]" +
                "\r\n\t\t\t,[HashKey] = [SIP].[HashKey]" +
                "\r\n\t\t\t,[ManagerProviderInstanceID] = [TIP].[ProviderInstanceID]" +
                "\r\n\t\t\t,[ManagerHashKey] = [TIP].[HashKey]" +
                "\r\n\t\tFROM" +
                "\r\n\t\t\t[MLM]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[I] " +
                "\r\n\t\t\t\tON [I].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[IdentityProperty] AS [SIP] WITH (READCOMMITTED)" +
                "\r\n\t\t\t\tON [SIP].[HashKey] = [I].[ManagerHashKey]" +
                "\r\n\t\t\t\tAND [SIP].[Name] = [MLM].[SourcePropertyName]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED)" +
                "\r\n\t\t\t\tON [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]" +
                "\r\n\t\t\t\tAND [TIP].[Name] = [MLM].[TargetPropertyName]" +
                "\r\n\t\t\t\tAND [TIP].[Value] = [SIP].[Value])" +
                "\r\n\tINSERT INTO @Results (ProviderInstanceID, HashKey, ManagerName)" +
                "\r\n\tSELECT" +
                "\r\n\t\t[I].[ProviderInstanceID]" +
                "\r\n\t\t,[I].[HashKey]" +
                "\r\n\t\t,[ManagerName] = [PI].[Name] + [MI].[IdentifierNamePart]" +
                "\r\n\tFROM" +
                "\r\n\t\t[I]" +
                "\r\n\tLEFT JOIN" +
                "\r\n\t\t[M]" +
                "\r\n\t\t\tON [M].[ProviderInstanceID] = [I].[ProviderInstanceID]" +
                "\r\n\t\t\tAND [M].[HashKey] = [I].[ManagerHashKey]" +
                "\r\n\tINNER JOIN" +
                "\r\n\t\t[SyncEngine].[Identity] AS [MI]" +
                "\r\n\t\t\tON [MI].[ProviderInstanceID] = ISNULL([M].[ManagerProviderInstanceID], [I].[ProviderInstanceID])" +
                "\r\n\t\t\tAND [MI].[HashKey] = ISNULL([M].[ManagerHashKey], [I].[ManagerHashKey])" +
                "\r\n\tINNER JOIN" +
                "\r\n\t\t[SyncEngine].[ProviderInstance] AS [PI]" +
                "\r\n\t\t\tON [PI].[ID] = ISNULL([M].[ManagerProviderInstanceID], [I].[ProviderInstanceID]);" +
                "\r\n\r\n\t-- Get changed identity's manager of identities" +
                "\r\n\tWITH [M]" +
                "\r\n\tAS (SELECT TOP (@BatchSize)" +
                "\r\n\t\t\t[I].[ProviderInstanceID]" +
                "\r\n\t\t\t,[I].[HashKey]" +
                "\r\n\t\t\t,[ManagerName] = [PI].[Name] + [I].[IdentifierNamePart]" +
                "\r\n\t\tFROM" +
                "\r\n\t\t\t[SyncEngine].[Identity] AS [I]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderInstance] AS [PI]" +
                "\r\n\t\t\t\tON [PI].[ID] = [I].[ProviderInstanceID]" +
                "\r\n\t\tWHERE" +
                "\r\n\t\t\t[Type] = 1" +
                "\r\n\t\t\t\tAND [LastModified] > @Start" +
                "\r\n\t\tORDER BY [LastModified])" +
                "\r\n\t\t,[MLM]" +
                "\r\n\tAS (SELECT" +
                "\r\n\t\t\t[SourceProviderInstanceID] = [SPI].[ID]" +
                "\r\n\t\t\t,[SourcePropertyName] = [SPOP].[Name]" +
                "\r\n\t\t\t,[SourceIdentityType] = CASE" +
                "\r\n\t\t\t\tWHEN [SPO].[Name] = 'User' THEN 1" +
                "\r\n\t\t\t\tWHEN [SPO].[Name] = 'Group' THEN 3" +
                "\r\n\t\t\t\tWHEN [SPO].[Name] = 'Fsp' THEN 6" +
                "\r\n\t\t\t\tEND" +
                "\r\n\t\t\t,[TargetProviderInstanceID] = [TPI].[ID]" +
                "\r\n\t\t\t,[TargetPropertyName] = [TPOP].[Name]" +
                "\r\n\t\t\t,[TargetIdentityType] = CASE" +
                "\r\n\t\t\t\tWHEN [TPO].[Name] = 'User' THEN 1" +
                "\r\n\t\t\t\tWHEN [TPO].[Name] = 'Group' THEN 3" +
                "\r\n\t\t\t\tWHEN [TPO].[Name] = 'Fsp' THEN 6" +
                "\r\n\t\t\t\tEND" +
                "\r\n\t\tFROM" +
                "\r\n\t\t\t[SyncEngine].[ProviderObjectPropertyMapping] AS [POPM]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObjectProperty] AS [SPOP]" +
                "\r\n\t\t\t\tON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObjectProperty] AS [TPOP]" +
                "\r\n\t\t\t\tON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObject] AS [SPO]" +
                "\r\n\t\t\t\tON [SPO].[ID] = [SPOP].[ProviderObjectID]" +
                "\r\n\t\t\t\tAND [SPO].[Name] <> 'Group'" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderObject] AS [TPO]" +
                "\r\n\t\t\t\tON [TPO].[ID] = [TPOP].[ProviderObjectID]" +
                "\r\n\t\t\t\tAND [TPO].[Name] = 'User'" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[Provider] AS [SP]" +
                "\r\n\t\t\t\tON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[Provider] AS [TP]" +
                "\r\n\t\t\t\tON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderInstance] AS [SPI]" +
                "\r\n\t\t\t\tON [SPI].[ProviderID] = [SP].[ID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[ProviderInstance] AS [TPI]" +
                "\r\n\t\t\t\tON [TPI].[ProviderID] = [TP].[ID]" +
                "\r\n\t\tWHERE" +
                "\r\n\t\t\t[SPI].[ID] <> [TPI].[ID])" +
                "\r\n\t\t,[FSP]" +
                "\r\n\tAS (SELECT" +
                "\r\n\t\t\t[ProviderInstanceID] = [SIP].[ProviderInstanceID]" +
                "\r\n\t\t\t,[HashKey] = [SIP].[HashKey]" +
                "\r\n\t\t\t,[ManagerProviderInstanceID] = [M].[ProviderInstanceID]" +
                "\r\n\t\t\t,[ManagerHashKey] = [M].[HashKey]" +
                "\r\n\t\tFROM" +
                "\r\n\t\t\t[MLM]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[M]" +
                "\r\n\t\t\t\tON [M].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[IdentityProperty] AS [SIP] WITH (READCOMMITTED)" +
                "\r\n\t\t\t\tON [SIP].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]" +
                "\r\n\t\t\t\tAND [SIP].[Name] = [MLM].[SourcePropertyName]" +
                "\r\n\t\tINNER JOIN" +
                "\r\n\t\t\t[SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED)" +
                "\r\n\t\t\t\tON [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]" +
                "\r\n\t\t\t\tAND [TIP].[HashKey] = [M].[HashKey]" +
                "\r\n\t\t\t\tAND [TIP].[Name] = [MLM].[TargetPropertyName]" +
                "\r\n\t\t\t\tAND [TIP].[Value] = [SIP].[Value])" +
                "\r\n\tINSERT INTO @Results (ProviderInstanceID, HashKey, ManagerName)" +
                "\r\n\tSELECT" +
                "\r\n\t\t[I].[ProviderInstanceID]" +
                "\r\n\t\t,[I].[HashKey]" +
                "\r\n\t\t,[M].[ManagerName]" +
                "\r\n\tFROM" +
                "\r\n\t\t[SyncEngine].[Identity] AS [I]" +
                "\r\n\tLEFT JOIN" +
                "\r\n\t\t[FSP]" +
                "\r\n\t\t\tON [FSP].[ProviderInstanceID] = [I].[ProviderInstanceID]" +
                "\r\n\tINNER JOIN" +
                "\r\n\t\t[M]" +
                "\r\n\t\t\tON [M].[ProviderInstanceID] = ISNULL([FSP].[ManagerProviderInstanceID], [I].[ProviderInstanceID])" +
                "\r\n\t\t\tAND [M].[HashKey] = ISNULL([FSP].[ManagerHashKey], [I].[ManagerHashKey])" +
                "\r\n\tWHERE" +
                "\r\n\t\t[I].[ProviderInstanceID] = ISNULL([FSP].[ProviderInstanceID], [M].[ProviderInstanceID])" +
                "\r\n\t\t\tAND [I].[ManagerHashKey] = ISNULL([FSP].[HashKey], [M].[HashKey])" +
                "\r\n" +
                "\r\n\tSELECT DISTINCT " +
                "\r\n\t\t[ProviderInstanceID]" +
                "\r\n\t\t,[HashKey]" +
                "\r\n\t\t,[ManagerName]" +
                "\r\n\tFROM" +
                "\r\n\t\t@Results" +
                "\r\n" +
                "\r\n\tIF ((SELECT ServerProperty('EngineEdition')) = 5 " +
                "\r\n            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')" +
                "\r\n\tBEGIN" +
                "\r\n\t    SELECT TOP(1) @DTUEndTime = end_time" +
                "\r\n\t\t    ,@DTUPercentage = (SELECT MAX(V)" +
                "\r\n\t\t\t    FROM (" +
                "\r\n\t\t\t\t    VALUES (avg_cpu_percent)" +
                "\r\n\t\t\t\t\t    ,(avg_data_io_percent)" +
                "\r\n\t\t\t\t\t    ,(avg_log_write_percent)" +
                "\r\n\t\t\t\t    ) AS VALUE(V))" +
                "\r\n\t    FROM sys.dm_db_resource_stats;" +
                "\r\n    END" +
                "\r\nEND;", suppressTransaction: false);
        }

        private void UpdateIdentitiesWithFSPManagerToForceUpdatePropertiesXml(MigrationBuilder migrationBuilder)
        {
            // When an identity matches several Type 6 rows, SQL Server's UPDATE with a FROM clause
            // still updates that target row only once.
            migrationBuilder.Sql(
                "UPDATE" +
                "\r\n\t                                    [I]" +
                "\r\n                                    SET" +
                "\r\n\t                                    [I].[Description] = [I].[Description]" +
                "\r\n                                    FROM" +
                "\r\n\t                                    [SyncEngine].[Identity] AS [I]" +
                "\r\n                                    INNER JOIN" +
                "\r\n\t                                    [SyncEngine].[Identity] AS [MI]" +
                "\r\n\t\t                                    ON [MI].[HashKey] = [I].[ManagerHashKey]" +
                "\r\n\t\t                                    AND [MI].[Type] = 6",
                suppressTransaction: false);
        }

        /// <summary>
        /// Describes the model as it stands after this migration. EF Core compares it with the
        /// model of the next migration to work out schema changes; it is not run against the
        /// database.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Every table defaults to the SyncEngine schema, the same schema the procedure and the
            // UPDATE name explicitly. Key columns with no other setting use SQL Server identity
            // columns to generate their values. The 128 limit caps the length of names EF
            // generates for keys and indexes.
            modelBuilder
                .HasDefaultSchema("SyncEngine")
                .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

            // Identity rows are both the subjects and the managers in the procedure. An identity
            // is addressed by ProviderInstanceId plus HashKey rather than by Id. ManagerHashKey
            // points at another identity's HashKey with no declared foreign key, so the row it
            // names may not exist.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
                {
                    // The procedure never reads this column; it joins identities on
                    // ProviderInstanceID and HashKey instead.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The migration's UPDATE assigns this column to itself. The stored text stays
                    // the same, but the write still counts as an update of the row and changes
                    // LastModified.
                    b.Property<string>("Description")
                        .HasMaxLength(1024);

                    b.Property<string>("DisplayName")
                        .HasMaxLength(200);

                    b.Property<string>("Email")
                        .HasMaxLength(200);

                    // HashKey identifies an identity only together with ProviderInstanceId: every
                    // join in the procedure and the second index below use the pair.
                    b.Property<long>("HashKey");

                    // The procedure appends this value directly after the provider instance Name
                    // to form ManagerName, with no separator. A NULL here makes the concatenated
                    // ManagerName NULL under SQL Server's default CONCAT_NULL_YIELDS_NULL setting.
                    b.Property<string>("IdentifierNamePart")
                        .HasMaxLength(255);

                    b.Property<string>("Key")
                        .HasMaxLength(200);

                    // A byte[] concurrency token regenerated on every add and update is how EF
                    // Core maps a SQL Server rowversion column. The procedure compares it with
                    // @Start and orders by it. Any update of the row, even one that writes
                    // identical values, gives it a new and higher value within the database.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    // This is a separate time value; the procedure filters and orders only by the
                    // LastModified rowversion, never by this column.
                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    // NULL means the identity has no manager. The first query skips such rows
                    // explicitly, and the second cannot match them, because comparing NULL with =
                    // in a join or WHERE is never true.
                    b.Property<long?>("ManagerHashKey");

                    b.Property<string>("Name")
                        .HasMaxLength(200);

                    // The property is named ProviderInstanceId, but the column is
                    // ProviderInstanceID, the spelling the procedure's SQL uses.
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<byte>("Status");

                    // A byte kind code. The procedure's CASE expressions map 1 to User, 3 to Group
                    // and 6 to Fsp, its changed-identity CTEs select Type 1, and the UPDATE picks
                    // managers with Type 6.
                    b.Property<byte>("Type");

                    b.HasKey("Id")
                        .HasName("PK_Identity");

                    // These columns match the procedure's changed-identity filter, which combines
                    // LastModified > @Start with Type = 1 and orders by LastModified.
                    b.HasIndex("LastModified", "Type")
                        .HasName("IX_SyncEngine_Identity_LastModified_Type");

                    // These columns match the procedure's lookup of the resolved manager row by
                    // ProviderInstanceID and HashKey. That lookup is an inner join, so a changed
                    // identity whose resolved manager has no Identity row produces no result row
                    // at all.
                    b.HasIndex("ProviderInstanceId", "HashKey", "Type")
                        .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

                    b.ToTable("Identity");
                });

            // These columns share the names of the procedure's OUTPUT parameters, alongside a row
            // count, a task name and a timestamp. The table name starts with an underscore.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    // The procedure fills @DTUEndTime from end_time of one
                    // sys.dm_db_resource_stats row. It sets @DTUPercentage to the largest of that
                    // row's average CPU, data IO and log write percentages: for example, 40.5,
                    // 12.0 and 63.25 give 63.25.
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

            // The key is the provider instance plus the source and target hash keys, so one
            // instance holds at most one link per ordered pair of hash keys. The second index
            // leads with LastModified, just as the Identity change index does.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    // This column is a rowversion like Identity.LastModified, so every update of a
                    // link raises it.
                    b.Property<byte[]>("LastModified")
                        .IsConcurrencyToken()
                        .ValueGeneratedOnAddOrUpdate();

                    b.Property<DateTimeOffset>("LastModifiedDateOffset");

                    b.Property<byte>("Type");

                    // The composite key has no surrogate ID; a link is found only by all three
                    // values together.
                    b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLink");

                    b.HasIndex("LastModified", "Type", "Enabled")
                        .HasName("IX_SyncEngine_IdentityLink_LastModified_Type_Enabled");

                    b.ToTable("IdentityLink");
                });

            // The key on ProviderInstanceId and HashKey allows at most one row per identity in an
            // instance. FQN and SyncState are both required. The index repeats the key columns
            // before adding FQN and Type.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
                {
                    b.Property<int>("ProviderInstanceId")
                        .HasColumnName("ProviderInstanceID");

                    b.Property<long>("HashKey");

                    b.Property<string>("FQN")
                        .IsRequired()
                        .HasMaxLength(448);

                    b.Property<byte[]>("SyncState")
                        .IsRequired();

                    b.Property<byte>("Type");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityLinkKey");

                    b.HasIndex("ProviderInstanceId", "HashKey", "FQN", "Type")
                        .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type");

                    b.ToTable("IdentityLinkKey");
                });

            // This entity declares no column-name overrides and no relationships. Its key pairs a
            // source instance and hash key with a target hash key, while TargetProviderInstanceId
            // is an ordinary column. The same source pair therefore cannot appear twice for one
            // target hash key, even with different target instances.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
                {
                    b.Property<int>("SourceProviderInstanceId");

                    b.Property<long>("SourceHashKey");

                    b.Property<long>("TargetHashKey");

                    b.Property<bool>("Enabled");

                    b.Property<byte[]>("LastModified");

                    b.Property<int>("TargetProviderInstanceId");

                    b.Property<byte>("Type");

                    b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
                        .HasName("PK_IdentityLinkResult");

                    b.ToTable("IdentityLinkResults");
                });

            // The columns have the same names as the rows the procedure returns:
            // ProviderInstanceID, HashKey as a BIGINT read into a long, and ManagerName. The key
            // allows one row per identity.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityManagerResult", b =>
                {
                    b.Property<int>("ProviderInstanceId");

                    b.Property<long>("HashKey");

                    b.Property<string>("ManagerName");

                    b.HasKey("ProviderInstanceId", "HashKey")
                        .HasName("PK_IdentityManagerResult");

                    b.ToTable("IdentityManagerResults");
                });

            // The key on ProviderInstanceId, HashKey and Name gives each identity one value per
            // property name. The first query finds the manager's source value by HashKey and Name
            // only, then requires that row's instance to equal the changed identity's instance
            // when it joins back to I.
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

                    // This is a foreign key into ProviderObjectPropertyType, whose seeded ID 17 is
                    // named System.String.
                    b.Property<int>("PropertyTypeId");

                    // The procedure pairs identities across instances by comparing Value with =.
                    // Two strings of up to 512 characters match only when they are equal under the
                    // column's collation.
                    b.Property<string>("Value")
                        .HasMaxLength(512);

                    b.HasKey("ProviderInstanceId", "HashKey", "Name")
                        .HasName("PK_IdentityProperty");

                    b.HasIndex("PropertyTypeId")
                        .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

                    // These columns match the procedure's search for a target identity that holds
                    // the same Value under the mapped property Name within one instance.
                    b.HasIndex("ProviderInstanceId", "Name", "Value")
                        .HasName("IX_SyncEngine_IdentityProperty_ProviderInstanceID_Name_Value");

                    b.ToTable("IdentityProperty");
                });

            // A Provider ties a named provider to a ProviderType through the column
            // ProviderTypeID, and the unique index allows each name only once per type. The
            // procedure joins providers by this type ID, so every provider of a type is paired
            // with every mapping whose property object belongs to that type.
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

                    // Two providers of the same type cannot share a Name, but providers of
                    // different types can.
                    b.HasIndex("TypeId", "Name")
                        .IsUnique()
                        .HasName("UX_SyncEngine_Provider_TypeId_Name");

                    b.ToTable("Provider");
                });

            // A ProviderInstance belongs to one Provider. Its required Name, up to 255 characters,
            // is the prefix of every ManagerName. Its ID is the ProviderInstanceID carried by
            // identities, properties, links, link keys and run history.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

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

                    // With no length set, this string maps to an unbounded nvarchar column on SQL
                    // Server.
                    b.Property<string>("SyncState");

                    b.HasKey("Id")
                        .HasName("PK_ProviderInstance");

                    b.HasIndex("ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

                    // These columns match the procedure's joins, which go from a provider's ID to
                    // its instances' ProviderID and then use the instance ID.
                    b.HasIndex("Id", "ProviderId")
                        .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

                    b.ToTable("ProviderInstance");
                });

            // Stores key–value settings per provider instance. The unique index allows each
            // ConfigKey once per instance. ConfigValue is required and has no length limit.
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

                    b.HasIndex("ProviderInstanceId", "ConfigKey")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

                    b.ToTable("ProviderInstanceRuntimeConfig");
                });

            // ProviderObject names the object kinds a provider type exposes. The procedure refers
            // to them by Name ('User', 'Group', 'Fsp') and never by ID, so renaming a row changes
            // which mappings the procedure accepts.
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

                    // There are nine seeded objects. Types 1, 2 and 4 each have User and Group,
                    // and type 3 has User, Group and Fsp, so Id 7 is the only Fsp object. Seed
                    // rows supply explicit IDs even though ID is an identity column, because the
                    // property and mapping seeds refer to these values.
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

            // Each property belongs to one ProviderObject and has one property type. Its Name is
            // what the procedure compares with IdentityProperty.Name, so a mapping finds only
            // values stored under exactly this name.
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

                    // There are 58 seeded properties, all of property type 17. Most objects repeat
                    // Name, Description, Email and DisplayName marked IsCore, but objects 3 and 7
                    // have only one property each: 28 and 49. IDs 28 and 43 are the only ones with
                    // ComputedProperty true. User objects 1, 5 and 8 each carry a Manager
                    // property.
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

            // Each row is a directed pair of properties: the procedure matches values of the
            // source property against values of the target property in another provider instance.
            // The primary key stops the same pair from being stored twice.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.Property<int>("SourceProviderObjectPropertyId")
                        .HasColumnName("SourceProviderObjectPropertyID");

                    b.Property<int>("TargetProviderObjectPropertyId")
                        .HasColumnName("TargetProviderObjectPropertyID");

                    b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
                        .HasName("PK_ProviderObjectPropertyMapping");

                    b.HasIndex("TargetProviderObjectPropertyId")
                        .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

                    b.ToTable("ProviderObjectPropertyMapping");

                    // The procedure's MLM keeps three of these six pairs: 28 to 21 and 28 to 43,
                    // from object 3's User to User objects 1 and 5, and 49 to 40, from Fsp object
                    // 7 to User object 5. Pairs 33 to 25 and 33 to 47 start at Group object 4, and
                    // 49 to 48 ends at Group object 6, so they are dropped. Since 49 and 40 both
                    // belong to type 3, that pair yields rows only when two or more type-3
                    // instances exist.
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
                            SourceProviderObjectPropertyId = 33,
                            TargetProviderObjectPropertyId = 47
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

            // ID has no value generation, so every row's ID is set explicitly, and names are .NET
            // type names. Seeded IDs 0 to 18 are scalar types and 33 to 50 are their list forms,
            // each at its element's ID plus 32: for example, 17 is System.String and 49 is
            // IList<System.String>. ID 32 holds the non-generic list, and IDs 19 to 31 are not
            // seeded.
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

            // Provider types have a required Type name that the unique index keeps distinct.
            // ProviderObject and Provider rows reference these IDs through ProviderTypeID.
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

                    b.HasIndex("Type")
                        .IsUnique()
                        .HasName("UX_SyncEngine_ProviderType_Type");

                    b.ToTable("ProviderType");

                    // There are four seeded types with IDs 1 to 4, each with an assembly-qualified
                    // .NET type name in ExecutingType. The column is optional in the schema, even
                    // though every seeded row sets it.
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

            // The key on Id and ConfigKey means the procedure's subquery for one ID and the key
            // 'EnableAudit' returns at most one value. The audit block runs only when that value
            // equals 'true' and the server's EngineEdition property is 5. If the row is missing,
            // the comparison is with NULL, which is not true, so the OUTPUT parameters are left
            // unassigned.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnName("ID");

                    b.Property<string>("ConfigKey")
                        .HasMaxLength(50);

                    // ConfigValue is required and unbounded, and the procedure compares it with
                    // the literal 'true' as text.
                    b.Property<string>("ConfigValue")
                        .IsRequired();

                    b.HasKey("Id", "ConfigKey")
                        .HasName("PK_RepositoryConfig");

                    b.ToTable("RepositoryConfig");
                });

            // Each row is one sync run of a provider instance. SyncStart is required, while
            // SyncEnd and the three counts are nullable. RunStatus is a byte code, and Id is a
            // long identity column.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("ID")
                        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("AdditionalInfo");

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

                    b.HasIndex("ProviderInstanceId")
                        .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

                    b.ToTable("RunHistory");
                });

            // The remaining blocks declare relationships. Deleting a ProviderInstance cascades to
            // its identities, identity links, link keys, identity properties, runtime configs and
            // run history, removing all data stored under its ID.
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

            // Deleting a ProviderObjectPropertyType cascades both to the IdentityProperty rows
            // that use it and to the ProviderObjectProperty rows declared further down.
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

            // Deletes cascade down a chain. Removing a ProviderType deletes its providers and
            // object kinds, which in turn delete instances and properties, and from there all
            // instance data and mappings.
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

            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
                        .WithMany("ProviderObjects")
                        .HasForeignKey("ProviderTypeId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A property is removed along with either its ProviderObject or its property type.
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

            // Deleting a property removes the mapping rows that name it as their target; the
            // relationship is declared only on TargetProviderObjectPropertyId.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
                        .WithMany("Mappings")
                        .HasForeignKey("TargetProviderObjectPropertyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Run history is removed together with its provider instance.
            modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
                {
                    b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
                        .WithMany("RunHistoryEntries")
                        .HasForeignKey("ProviderInstanceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
