/*
 * Moves the sync engine's ETL reads and writes onto shared SQL objects. Up creates the MLMMapping
 * and MLMForETL views and a GetDTUStatus procedure, then rewrites five SyncEngine procedures to
 * use them; Down puts back the earlier procedure bodies and drops the three new objects.
 * MLMMapping turns the seeded property-mapping rows into (instance, property, identity type)
 * pairs. MLMForETL joins those pairs with stored property values to pair concrete identities, and
 * GetIdentityManager and GetMembership read it into temp tables instead of rebuilding the mapping
 * inline. Each rewritten procedure calls GetDTUStatus to fill its DTUEndTime and DTUPercentage
 * outputs, and the three read procedures lose their @BatchSize parameter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Migrations.Operations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20190516060625_ETL_PerfEnhancementsV1")]
    public partial class ETL_PerfEnhancementsV1 : Migration
    {
        /// <summary>
        /// Runs the steps in dependency order: the two views first, with MLMMapping ahead of
        /// MLMForETL, then GetDTUStatus, then the five procedure rewrites that select from
        /// MLMForETL or EXEC GetDTUStatus. Each rewrite goes through AlterProcedure, so
        /// GetIdentities, GetIdentityManager, GetMembership, SaveIdentities and SaveMembers must
        /// already exist in the SyncEngine schema when this migration runs.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Created first because MLMForETL selects from MLMMapping by name, and SQL Server does
            // not create a view over an object that does not exist yet.
            CreateMLMMappingView(migrationBuilder);
            // Depends on MLMMapping and on the IdentityProperty and Identity tables; the rewritten
            // GetIdentityManager and GetMembership both fill their #MlMFiltered temp tables from
            // this view.
            CreateMLMForETLView(migrationBuilder);
            // Created before the rewrites below so that the EXEC [SyncEngine].[GetDTUStatus]
            // inside each altered body resolves to an existing procedure as soon as that body is
            // in place.
            CreateGetDTUStatus(migrationBuilder);
            // Drops the TOP (@BatchSize) limit together with the @BatchSize parameter, so a caller
            // that still passes @BatchSize by name gets a SQL error for an unknown parameter.
            AlterGetIdentitiesProcedure(migrationBuilder);
            // Replaces the CTE chain that rebuilt the property mapping inline with temp-table
            // steps that read MLMForETL, and also removes @BatchSize.
            AlterGetIdentityManagerProcedure(migrationBuilder);
            // Replaces the batch-limited CTE body with temp-table steps that read MLMForETL and
            // always include FSP-backed links; @BatchSize is removed here too.
            AlterGetMembershipProcedure(migrationBuilder);
            // Keeps the merge, key, rename and role steps of SaveIdentities as they were; only the
            // inline DTU query becomes a call to the shared procedure.
            AlterSaveIdentitiesProcedure(migrationBuilder);
            // Adds READCOMMITTED hints on the join sources and HOLDLOCK on the MERGE target, and
            // swaps the inline DTU query for the shared procedure.
            AlterSaveMembersProcedure(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Brings back the TOP (@BatchSize) body and its @BatchSize parameter.
            RevertGetIdentitiesProcedure(migrationBuilder);
            // Brings back the version that builds the mapping inline in CTEs and reads no view.
            RevertGetIdentityManagerProcedure(migrationBuilder);
            // Brings back the batch-limited link read that maps members through an inline CTE.
            RevertGetMembershipProcedure(migrationBuilder);
            // Brings back SaveIdentities with the DTU query written inline inside the TRY block.
            RevertSaveIdentitiesProcedure(migrationBuilder);
            // Brings back SaveMembers without lock hints and with the DTU query inline.
            RevertSaveMembersProcedure(migrationBuilder);

            // Dropped only after all five procedures are back on bodies that compute the DTU
            // figures themselves; dropping it sooner would leave the still-altered bodies with an
            // EXEC that points at nothing until they were reverted.
            migrationBuilder.DropProcedure(schema: "SyncEngine", name: "GetDTUStatus");
            // Dropped before MLMMapping because MLMForETL selects from it; the reverse order would
            // leave MLMForETL referring to a view that no longer exists.
            migrationBuilder.DropView(schema: "SyncEngine", name: "MLMForETL");
            // Last of the new objects to go; at this point nothing this migration created still
            // selects from it.
            migrationBuilder.DropView(schema: "SyncEngine", name: "MLMMapping");
        }

        /// <summary>
        /// Defines the view that expands each ProviderObjectPropertyMapping row into one row per
        /// pair of source and target provider instances. The property IDs are resolved to their
        /// names and owning ProviderObject, the object name becomes an identity type code (User 1,
        /// Group 3, Fsp 6, any other name NULL), and the object's ProviderTypeID reaches
        /// ProviderInstance through Provider. Because the joins go through provider type rather
        /// than one instance, every instance of that type appears on each side, including pairs
        /// where source and target are the same instance.
        /// </summary>
        internal static void CreateMLMMappingView(MigrationBuilder migrationBuilder)
        {
            // Worked through the seed data: mapping (49, 40) joins property 49, ObjectSID on
            // ProviderObject 7 named Fsp, to property 40, ObjectSID on ProviderObject 5 named
            // User, both under ProviderTypeId 3. With one provider of that type and one instance,
            // say instance 5, the view yields (5, ObjectSID, 6, 5, ObjectSID, 1); with two
            // instances 5 and 8 it yields four rows, 5 to 5, 5 to 8, 8 to 5 and 8 to 8. A mapping
            // whose provider type has no Provider or ProviderInstance rows produces no rows at
            // all.
            migrationBuilder.CreateView(
schema: "SyncEngine",
                name: "MLMMapping",
                selectStatement: @"
    SELECT [SourceProviderInstanceID] = [SPI].[ID]
        ,[SourcePropertyName] = [SPOP].[Name]
        ,[SourceIdentityType] = CASE 
            WHEN [SPO].[Name] = 'User'
                THEN 1
            WHEN [SPO].[Name] = 'Group'
                THEN 3
            WHEN [SPO].[Name] = 'Fsp'
                THEN 6
            END
        ,[TargetProviderInstanceID] = [TPI].[ID]
        ,[TargetPropertyName] = [TPOP].[Name]
        ,[TargetIdentityType] = CASE 
            WHEN [TPO].[Name] = 'User'
                THEN 1
            WHEN [TPO].[Name] = 'Group'
                THEN 3
            WHEN [TPO].[Name] = 'Fsp'
                THEN 6
            END
    FROM [SyncEngine].[ProviderObjectPropertyMapping] AS [POPM] WITH (READCOMMITTED)
    INNER JOIN [SyncEngine].[ProviderObjectProperty] AS [SPOP] WITH (READCOMMITTED) ON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]
    INNER JOIN [SyncEngine].[ProviderObjectProperty] AS [TPOP] WITH (READCOMMITTED) ON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]
    INNER JOIN [SyncEngine].[ProviderObject] AS [SPO] WITH (READCOMMITTED) ON [SPO].[ID] = [SPOP].[ProviderObjectID]
    INNER JOIN [SyncEngine].[ProviderObject] AS [TPO] WITH (READCOMMITTED) ON [TPO].[ID] = [TPOP].[ProviderObjectID]
    INNER JOIN [SyncEngine].[Provider] AS [SP] WITH (READCOMMITTED) ON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]
    INNER JOIN [SyncEngine].[Provider] AS [TP] WITH (READCOMMITTED) ON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]
    INNER JOIN [SyncEngine].[ProviderInstance] AS [SPI] WITH (READCOMMITTED) ON [SPI].[ProviderID] = [SP].[ID]
    INNER JOIN [SyncEngine].[ProviderInstance] AS [TPI] WITH (READCOMMITTED) ON [TPI].[ProviderID] = [TP].[ID];",
schemabinding: false);
        }

        /// <summary>
        /// Defines the view that turns MLMMapping's property-level rules into identity-level
        /// matches. A source identity qualifies when it has a property named SourcePropertyName in
        /// the source instance and its Identity row's Type equals SourceIdentityType; a target
        /// identity qualifies the same way, and the two are paired only when their property Value
        /// strings are equal. Mapping rows whose type came out NULL in MLMMapping never equal an
        /// Identity Type, so they drop out here. One source identity can pair with several targets
        /// that share its value.
        /// </summary>
        internal static void CreateMLMForETLView(MigrationBuilder migrationBuilder)
        {
            // Example: MLMMapping row (5, ObjectSID, 6, 5, ObjectSID, 1), Identity hash 100 in
            // instance 5 of Type 6 with ObjectSID 'X', and Identity hash 200 in instance 5 of Type
            // 1 with ObjectSID 'X' give the output row (5, 100, 6, 5, 200, 1). If hash 200 were
            // Type 3 instead, the TI join on TargetIdentityType fails and no row is produced.
            // Values are compared with plain equality, so the column's collation decides case and
            // trailing-space matches.
            migrationBuilder.CreateView(
schema: "SyncEngine",
                name: "MLMForETL",
                selectStatement: @"
    SELECT 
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
schemabinding: false);
        }

        /// <summary>
        /// Creates the single procedure that reports resource use, so each ETL read and write can
        /// return the same two figures without repeating the query. It writes its output parameters
        /// only when the server's EngineEdition is 5, the Azure SQL Database edition, and the
        /// RepositoryConfig row for the given ID and the EnableAudit key holds exactly 'true';
        /// otherwise both outputs keep whatever the caller passed in. A missing config row makes
        /// the subquery NULL, the comparison unknown, and the branch is skipped; the (ID,
        /// ConfigKey) key allows at most one matching row.
        /// </summary>
        internal static void CreateGetDTUStatus(MigrationBuilder migrationBuilder)
        {
            // DTUPercentage is the largest of the three averages in the chosen
            // sys.dm_db_resource_stats row, found by turning the three columns into a VALUES list
            // and taking MAX. For example avg_cpu_percent 40.50, avg_data_io_percent 12.00 and
            // avg_log_write_percent 73.25 give 73.25, and DTUEndTime takes that row's end_time.
            // DECIMAL(5, 2) holds values up to 999.99, so percentages from 0 to 100 keep both
            // decimal places.
            migrationBuilder.CreateProcedure(
                schema: "SyncEngine",
                name: "GetDTUStatus",
                selectStatement: @"
    IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
    BEGIN
        SELECT TOP(1) @DTUEndTime = end_time
            ,@DTUPercentage = (SELECT MAX(V)
                FROM (
                    VALUES (avg_cpu_percent)
                        ,(avg_data_io_percent)
                        ,(avg_log_write_percent)
                    ) AS VALUE(V))
        FROM sys.dm_db_resource_stats;
    END",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        internal static void AlterGetIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // Because the lower bound is exclusive and the upper inclusive, consecutive calls that
            // reuse the previous @End as the next @Start cover each change once: writing
            // rowversions in short form, with windows (0x10, 0x20] and (0x20, 0x30] a row stamped
            // 0x20 comes back only from the first call. A window where @Start equals @End returns
            // no rows. The ORDER BY on LastModified means the last row returned carries the
            // highest rowversion in the window.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetIdentities",
                selectStatement: @"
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

    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT,  @DTUPercentage = @DTUPercentage OUTPUT;",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });        
        }
   
        /// <summary>
        /// Rewrites GetIdentityManager as a chain of temp tables that returns, for changed users
        /// and FSPs and for older identities whose manager is in the changed set, the manager's
        /// provider instance name joined to its IdentifierNamePart. #Identity starts with Type 1 or
        /// 6 identities of Status 1 or 2 changed in the window; #IdentityForManagerLookup holds
        /// those keys plus, through reverse MLM, the source identities that map onto them; older
        /// identities managed by any of those, with an existing manager row, are appended to
        /// #Identity. Each manager is then routed through MLMForETL when a user mapping exists.
        /// </summary>
        internal static void AlterGetIdentityManagerProcedure(MigrationBuilder migrationBuilder)
        {
            // #ManagerIdentityMLM starts with each manager mapped to itself, and the UPDATE
            // rewrites only those that MLMForETL maps to a user, so a manager without a mapping is
            // reported from its own instance. Example: identity 7 in instance 5 has ManagerHashKey
            // 100; hash 100 is an FSP that MLMForETL maps to user 200 in instance 5, so the row
            // becomes source (5, 100, 6) target (5, 200, 1) and the result is instance 5's Name
            // followed by user 200's IdentifierNamePart. The + concatenation yields NULL under
            // default settings when either part is NULL.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetIdentityManager",
                selectStatement: @"
    CREATE TABLE #Results (
        [ProviderInstanceID] INT
        ,[HashKey] BIGINT
        ,[ManagerProviderInstanceName] NVARCHAR(255)
        ,[ManagerIdentifierNamePart] NVARCHAR(255)
        );

    CREATE TABLE #Identity (
        [ProviderInstanceID] INT
        ,[HashKey] BIGINT
        ,[ManagerHashKey] BIGINT
        ,[Type] TINYINT
        );

    --Load Identities for specified TimeBox
    INSERT INTO #Identity (
        [ProviderInstanceID]
        ,[HashKey]
        ,[ManagerHashKey]
        ,[Type]
        )
    SELECT [ProviderInstanceID]
        ,[HashKey]
        ,[ManagerHashKey]
        ,[Type]
    FROM [SyncEngine].[Identity] WITH (READCOMMITTED)
    WHERE [Type] IN (1, 6)
        AND [Status] IN (1,2)
        AND [LastModified] > @Start
        AND [LastModified] <= @End;

    CREATE TABLE #IdentityForManagerLookup (
        [ProviderInstanceID] INT
        ,[HashKey] BIGINT
        ,[Type] TINYINT
        )
    INSERT INTO #IdentityForManagerLookup (
        [ProviderInstanceID]
        ,[HashKey]
        ,[Type]
        )
    SELECT DISTINCT
            [I].[ProviderInstanceID]
        ,[I].[HashKey]
        ,[I].[Type]
    FROM 
        #Identity [I] 

    CREATE TABLE #MlMFiltered (
            [SourceProviderInstanceID]  INT
        ,[SourceIdentityHashKey] BIGINT
        ,[SourceIdentityType]  TINYINT
        ,[TargetProviderInstanceID]  INT
        ,[TargetIdentityHashKey] BIGINT
        ,[TargetIdentityType] TINYINT
    )

    INSERT INTO #MlMFiltered (
        [SourceProviderInstanceID]
        ,[SourceIdentityHashKey]
        ,[SourceIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetIdentityHashKey]
        ,[TargetIdentityType]
        )	
    SELECT
        [SourceProviderInstanceID]
        ,[SourceIdentityHashKey]
        ,[SourceIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetIdentityHashKey]
        ,[TargetIdentityType]
    FROM
        [SyncEngine].[MLMForETL]
    WHERE [MLMForETL].[TargetIdentityType] = 1

    --Apply Reverse MLM for Manager Lookup
    INSERT INTO #IdentityForManagerLookup
    (
        [ProviderInstanceID]
        ,[HashKey]
        ,[Type]
        )
    SELECT
        [MLMForETL].[SourceProviderInstanceID]
        ,[MLMForETL].[SourceIdentityHashKey]
        ,[MLMForETL].[SourceIdentityType]
    FROM 
        #MlMFiltered [MLMForETL] INNER JOIN 
        #IdentityForManagerLookup [PrevMIMLM]
                ON [MLMForETL].[TargetIdentityHashKey] = [PrevMIMLM].[HashKey]
                AND [MLMForETL].[TargetProviderInstanceID] = [PrevMIMLM].[ProviderInstanceID]
                AND [MLMForETL].[TargetIdentityType] = [PrevMIMLM].[Type] 

    --Load Identities previously processed which has a manager that exists in TimeBox set
    INSERT INTO #Identity (
        [ProviderInstanceID]
        ,[HashKey]
        ,[ManagerHashKey]
        ,[Type]
        )
    SELECT [PrevI].[ProviderInstanceID]
        ,[PrevI].[HashKey]
        ,[PrevI].[ManagerHashKey]
        ,[PrevI].[Type]
    FROM 
        [SyncEngine].[Identity] AS [PrevI] WITH (READCOMMITTED)	
    INNER JOIN 
        #IdentityForManagerLookup AS [I] 
            ON [PrevI].[ProviderInstanceID] = [I].[ProviderInstanceID] 
            AND [PrevI].[ManagerHashKey] = [I].[HashKey]
    INNER JOIN
        [SyncEngine].[Identity] AS [IMan] WITH (READCOMMITTED)	
            ON [I].[ProviderInstanceID] = [IMan].[ProviderInstanceID] 
            AND [I].[HashKey] = [IMan].[HashKey] 
            AND [I].[Type] = [IMan].[Type]
    WHERE  [PrevI].[Status] IN (1,2)
        AND [PrevI].[LastModified] <= @Start

    CREATE TABLE #ManagerIdentityMLM (
        [SourceProviderInstanceID] INT
        ,[SourceHashKey] BIGINT
        ,[SourceType] TINYINT
        ,[TargetProviderInstanceID] INT
        ,[TargetHashKey] BIGINT
        ,[TargetType] TINYINT
        )

    INSERT INTO #ManagerIdentityMLM (
        [SourceProviderInstanceID]
        ,[SourceHashKey]
        ,[SourceType]
        ,[TargetProviderInstanceID]
        ,[TargetHashKey]
        ,[TargetType]
        )
    SELECT DISTINCT [IM].[ProviderInstanceID]
        ,[IM].[HashKey]
        ,[IM].[Type]
        ,[IM].[ProviderInstanceID]
        ,[IM].[HashKey]
        ,[IM].[Type]
    FROM #Identity [I]
    INNER JOIN [SyncEngine].[Identity] [IM] WITH (READCOMMITTED) ON [I].[ProviderInstanceID] = [IM].[ProviderInstanceID]
        AND [I].[ManagerHashKey] = [IM].[HashKey]
    WHERE [I].[ManagerHashKey] IS NOT NULL
        AND [IM].[LastModified] <= @End

    --Apply MLM
    UPDATE #ManagerIdentityMLM
    SET [TargetProviderInstanceID] = [MLMForETL].[TargetProviderInstanceID]
        ,[TargetHashKey] = [MLMForETL].[TargetIdentityHashKey]
        ,[TargetType] = [MLMForETL].[TargetIdentityType]
    FROM 
        #MlMFiltered [MLMForETL] INNER JOIN 
        #ManagerIdentityMLM [MIMLM]
                ON [MLMForETL].[SourceIdentityHashKey] = [MIMLM].[SourceHashKey]
                AND [MLMForETL].[SourceProviderInstanceID] = [MIMLM].[SourceProviderInstanceID]
                AND [MLMForETL].[SourceIdentityType] = [MIMLM].[SourceType] 

    INSERT INTO #Results (
        [ProviderInstanceID]
        ,[HashKey]
        ,[ManagerProviderInstanceName]
        ,[ManagerIdentifierNamePart]
        )
    SELECT [I].[ProviderInstanceID]
        ,[I].[HashKey]
        ,[PI].[Name]
        ,[IM].[IdentifierNamePart]
    FROM #Identity [I]
    INNER JOIN #ManagerIdentityMLM [MI_ST] ON [I].[ManagerHashKey] = [MI_ST].[SourceHashKey]
        AND [I].[ProviderInstanceID] = [MI_ST].[SourceProviderInstanceID]
    INNER JOIN [SyncEngine].[Identity] [IM] WITH (NOLOCK) ON [IM].[HashKey] = [MI_ST].[TargetHashKey]
        AND [IM].[ProviderInstanceID] = [MI_ST].[TargetProviderInstanceID]
    INNER JOIN [SyncEngine].[ProviderInstance] AS [PI] WITH (NOLOCK) ON [PI].[ID] = [IM].[ProviderInstanceID]

    SELECT [ProviderInstanceID]
        ,[HashKey]
        ,[ManagerName] = [ManagerProviderInstanceName] + [ManagerIdentifierNamePart]
    FROM #Results

    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT,  @DTUPercentage = @DTUPercentage OUTPUT;",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        internal static void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
        {
            // #IdentityLinkMLM seeds each distinct target with a mapping to itself, and the UPDATE
            // swaps in the MLMForETL target of User or Group type when one exists. Example: group
            // 10 in instance 5 links to FSP 100 in instance 5; MLMForETL maps (5, 100, 6) to (5,
            // 200, 1), so the caller receives source (5, 10) with target (5, 200), keeping the
            // link's Type, Enabled and LastModified. A target with no mapping keeps its own
            // instance and hash. The final result leaves out the identity type columns held in
            // #Results and is ordered by the link's LastModified.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetMembership",
                selectStatement: @"
    CREATE TABLE #Results (
        [SourceProviderInstanceID] INT
        ,[SourceHashKey] BIGINT
        ,[SourceIdentityType] TINYINT
        ,[TargetProviderInstanceID] INT
        ,[TargetHashKey] BIGINT
        ,[TargetIdentityType] TINYINT
        ,[Type] TINYINT
        ,[Enabled] BIT
        ,[LastModified] BINARY(8)
        );
    
    INSERT INTO #Results
        ([SourceProviderInstanceID]
        ,[SourceHashKey]
        ,[SourceIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetHashKey]
        ,[TargetIdentityType]
        ,[Type]
        ,[Enabled]
        ,[LastModified])
    SELECT 
        [ISource].[ProviderInstanceID],
        [ISource].[HashKey],
        [ISource].[Type],
        [ITarget].[ProviderInstanceID],
        [ITarget].[HashKey],
        [ITarget].[Type],
        [IL].[Type],
        [IL].[Enabled],
        [IL].[LastModified]
    FROM 
        [SyncEngine].[IdentityLink] [IL] WITH (READCOMMITTED)
    INNER JOIN 
        [SyncEngine].[Identity] [ISource] WITH (READCOMMITTED) ON [IL].[SourceHashKey] = [ISource].[HashKey] AND [IL].[ProviderInstanceID] = [ISource].[ProviderInstanceID]
    INNER JOIN 
        [SyncEngine].[Identity] [ITarget] WITH (READCOMMITTED) ON [IL].[TargetHashKey] = [ITarget].[HashKey] AND [IL].[ProviderInstanceID] = [ITarget].[ProviderInstanceID]
    WHERE 
        [IL].[Type] = 1 AND 
        ([IL].[LastModified] > @Start AND [IL].[LastModified] <= @End) OR 
        ([IL].[LastModified] <= @Start AND ([ISource].[LastModified] > @Start AND ([ISource].[LastModified] <= @End) OR ([ITarget].[LastModified] > @Start AND [ITarget].[LastModified] <= @End)))
    ORDER BY 
        [IL].[LastModified]

    --Include FSP as this could possible have changed
    INSERT INTO #Results
        ([SourceProviderInstanceID]
        ,[SourceHashKey]
        ,[SourceIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetHashKey]
        ,[TargetIdentityType]
        ,[Type]
        ,[Enabled]
        ,[LastModified])
    SELECT 
        [ISource].[ProviderInstanceID],
        [ISource].[HashKey],
        [ISource].[Type],
        [ITargetFSP].[ProviderInstanceID],
        [ITargetFSP].[HashKey],
        [ITargetFSP].[Type],
        [IL].[Type],
        [IL].[Enabled],
        [IL].[LastModified]
    FROM 
        [SyncEngine].[IdentityLink] [IL] WITH (READCOMMITTED)
    INNER JOIN 
        [SyncEngine].[Identity] [ISource] WITH (READCOMMITTED) ON [IL].[SourceHashKey] = [ISource].[HashKey] AND [IL].[ProviderInstanceID] = [ISource].[ProviderInstanceID]
    INNER JOIN 
        [SyncEngine].[Identity] [ITargetFSP] WITH (READCOMMITTED) ON [IL].[TargetHashKey] = [ITargetFSP].[HashKey] AND [IL].[ProviderInstanceID] = [ITargetFSP].[ProviderInstanceID]
    WHERE
        [IL].[Type] = 1 AND [IL].[LastModified] <= @Start AND [ITargetFSP].[Type] = 6 AND [IL].[Enabled] = 1

    CREATE TABLE #IdentityLinkMLM (
        [SourceProviderInstanceID] INT
        ,[SourceHashKey] BIGINT
        ,[SourceType] TINYINT
        ,[TargetProviderInstanceID] INT
        ,[TargetHashKey] BIGINT
        ,[TargetType] TINYINT
        )

    INSERT INTO #IdentityLinkMLM (
        [SourceProviderInstanceID]
        ,[SourceHashKey]
        ,[SourceType]
        ,[TargetProviderInstanceID]
        ,[TargetHashKey]
        ,[TargetType]
        )
    SELECT DISTINCT 
            [TargetProviderInstanceID]
        ,[TargetHashKey]
        ,[TargetIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetHashKey]
        ,[TargetIdentityType]
    FROM #Results

    CREATE TABLE #MlMFiltered (
            [SourceProviderInstanceID]  INT
        ,[SourceIdentityHashKey] BIGINT
        ,[SourceIdentityType]  TINYINT
        ,[TargetProviderInstanceID]  INT
        ,[TargetIdentityHashKey] BIGINT
        ,[TargetIdentityType] TINYINT
    )

    INSERT INTO #MlMFiltered (
        [SourceProviderInstanceID]
        ,[SourceIdentityHashKey]
        ,[SourceIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetIdentityHashKey]
        ,[TargetIdentityType]
        )	
    SELECT
        [SourceProviderInstanceID]
        ,[SourceIdentityHashKey]
        ,[SourceIdentityType]
        ,[TargetProviderInstanceID]
        ,[TargetIdentityHashKey]
        ,[TargetIdentityType]
    FROM
        [SyncEngine].[MLMForETL]
    WHERE [MLMForETL].[TargetIdentityType] IN (1,3)
    
    --Apply MLM
    UPDATE #IdentityLinkMLM
    SET [TargetProviderInstanceID] = [MLMForETL].[TargetProviderInstanceID]
        ,[TargetHashKey] = [MLMForETL].[TargetIdentityHashKey] 
        ,[TargetType] = [MLMForETL].[TargetIdentityType]
    FROM 
        #MlMFiltered [MLMForETL] INNER JOIN 
        #IdentityLinkMLM [IL]
                ON [MLMForETL].[SourceIdentityHashKey] = [IL].[SourceHashKey]
                AND [MLMForETL].[SourceProviderInstanceID] = [IL].[SourceProviderInstanceID]
                AND [MLMForETL].[SourceIdentityType] = [IL].[SourceType] 
    WHERE [MLMForETL].[TargetIdentityType] IN (1,3)
    
    SELECT 
            [R].[SourceProviderInstanceID]
        ,[R].[SourceHashKey]
        ,[ILMLM].[TargetProviderInstanceID]
        ,[ILMLM].[TargetHashKey]
        ,[R].[Type]
        ,[R].[Enabled]
        ,[R].[LastModified]
    FROM 
        #Results [R] INNER JOIN
        #IdentityLinkMLM [ILMLM] ON [R].[TargetProviderInstanceID] = [ILMLM].[SourceProviderInstanceID] 
                                AND [R].[TargetHashKey] = [ILMLM].[SourceHashKey] 
                                AND [R].[TargetIdentityType] = [ILMLM].[SourceType] 
    ORDER BY
        [LastModified]

    EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT,  @DTUPercentage = @DTUPercentage OUTPUT;",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        internal static void AlterSaveIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // Rename detection relies on that order, since the new name is already inserted and
            // the key row already points at it. Example: instance 3, hash 42 was stored as FQN
            // 'A'; the batch sends 'B', so MERGE inserts a 'B' row with hash 42 and the key row
            // switches to 'B'; the old 'A' row still has hash 42 but a different FQN, so it is
            // disabled and (old ID, new ID) goes into @Renamed. Its memberships are copied to the
            // new ID in both directions, skipping self-links, and then deleted from the old ID.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "SaveIdentities",
                selectStatement: @"
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    DECLARE @UseAmbientTran INT = @@TRANCOUNT
        ,@LastModifiedUtc DATETIME = GETUTCDATE()
        ,@ExpireInterval INT = 28880
        ,@BulkID UNIQUEIDENTIFIER = NEWID();

    BEGIN TRY
        IF @UseAmbientTran = 0
            BEGIN TRANSACTION; -- Create local transaction if no transaction exists.

        -- Merge identities
        WITH [V]
        AS (
            -- Filter providers
            SELECT [I].[FQN]
                ,[I].[Name]
                ,[I].[Label]
                ,[I].[Type]
                ,[I].[Enabled]
                ,[I].[Properties]
                ,[I].[ProviderInstanceID]
                ,[I].[HashKey]
                ,[RowNum] = ROW_NUMBER() OVER (
                    PARTITION BY [I].[FQN]
                    ,[I].[Type] ORDER BY [I].[SyncState] DESC
                    )
            FROM @Identities AS [I]
            INNER JOIN [SyncEngine].[ProviderInstance] AS [P] WITH (READCOMMITTED) 
                ON [P].[ID] = [I].[ProviderInstanceID]
                AND [P].[Enabled] = 1
            )
        MERGE [Identity].[Identity] WITH (READCOMMITTED) AS [target]
        USING (
            SELECT *
            FROM [V]
            WHERE [RowNum] = 1 -- Latest change
            ) AS [source]
            ON [target].[FQN] = [source].[FQN]
                AND [target].[Type] = [source].[Type]
        WHEN NOT MATCHED BY TARGET
            THEN
                INSERT (
                    [FQN]
                    ,[Name]
                    ,[Label]
                    ,[Type]
                    ,[Enabled]
                    ,[Properties]
                    ,[ExpireOn]
                    ,[ExpireInterval]
                    ,[Resolved]
                    ,[ContainersResolved]
                    ,[ContainersExpireOn]
                    ,[MembersResolved]
                    ,[MembersExpireOn]
                    ,[Dynamic]
                    ,[ProviderData]
                    ,[ServerID]
                    ,[ContainerServerID]
                    ,[MemberServerID]
                    ,[ProviderInstanceID]
                    ,[HashKey]
                    ,[LastModifiedUtc]
                    )
                VALUES (
                    [source].[FQN]
                    ,[source].[Name]
                    ,[source].[Label]
                    ,[source].[Type]
                    ,[source].[Enabled]
                    ,[source].[Properties]
                    ,@LastModifiedUtc
                    ,28800
                    ,1
                    ,1
                    ,@LastModifiedUtc
                    ,1
                    ,@LastModifiedUtc
                    ,0
                    ,NULL
                    ,0
                    ,0
                    ,0
                    ,[source].[ProviderInstanceID]
                    ,[source].[HashKey]
                    ,@LastModifiedUtc
                    )
        WHEN MATCHED
            THEN
                UPDATE
                SET [target].[Enabled] = [source].[Enabled]
                    ,[target].[Resolved] = 1
                    ,[target].[Properties] = [source].[Properties]
                    ,[target].[ProviderInstanceID] = [source].[ProviderInstanceID]
                    ,[target].[HashKey] = [source].[HashKey]
                    ,[target].[LastModifiedUtc] = @LastModifiedUtc
                    ,[target].[ExpireInterval] = @ExpireInterval
                    ,[target].[ExpireOn] = @LastModifiedUtc
                    ,[target].[ContainersExpireOn] = @LastModifiedUtc
                    ,[target].[MembersExpireOn] = @LastModifiedUtc;

        -- Populate Key table for Property and Membership merging
        MERGE INTO [SyncEngine].[IdentityLinkKey] WITH (ROWLOCK) AS [target]
        USING (
            SELECT DISTINCT [S].[ProviderInstanceID]
                ,[S].[HashKey]
                ,[S].[FQN]
                ,[S].[Type]
                ,[S].[SyncState]
            FROM @Identities AS [S]
            INNER JOIN [SyncEngine].[ProviderInstance] AS [P] WITH (READCOMMITTED) 
                ON [P].[ID] = [S].[ProviderInstanceID]
                AND [P].[Enabled] = 1
            ) AS [source]
            ON [target].[ProviderInstanceID] = [source].[ProviderInstanceID]
                AND [target].[HashKey] = [source].[HashKey]
        WHEN NOT MATCHED BY TARGET
            THEN
                INSERT (
                    [ProviderInstanceID]
                    ,[HashKey]
                    ,[FQN]
                    ,[Type]
                    ,[SyncState]
                    )
                VALUES (
                    [source].[ProviderInstanceID]
                    ,[source].[HashKey]
                    ,[source].[FQN]
                    ,[source].[Type]
                    ,[source].[SyncState]
                    )
        WHEN MATCHED
            THEN
                UPDATE
                SET [target].[FQN] = [source].[FQN]
                    ,[target].[Type] = [source].[Type]
                    ,[target].[SyncState] = [source].[SyncState];

        -- Disable renamed identities => FQN mismatch, Key match = Renamed
        UPDATE [I]
        WITH (ROWLOCK)

        SET [I].[Enabled] = 0
            ,[I].[LastModifiedUtc] = @LastModifiedUtc
        FROM 
            @Identities AS [S]
        INNER JOIN 
            [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) 
                ON [K].[FQN] = [S].[FQN]
                AND [K].[Type] = [S].[Type]
        INNER JOIN 
            [Identity].[Identity] AS [I] WITH (READCOMMITTED) 
                ON [I].[ProviderInstanceID] = [K].[ProviderInstanceID]
                AND [I].[HashKey] = [K].[HashKey]
                AND 1 = CASE 
                    WHEN [I].[FQN] = [K].[FQN]
                        AND [I].[Type] = [K].[Type]
                        THEN 0
                    ELSE 1
                    END

        -- Transfer renamed identity members to new container. If not found, delete.
        DECLARE @Renamed TABLE
        (
            [SourceID] INT NOT NULL PRIMARY KEY,
            [TargetID] INT NOT NULL,
            UNIQUE NONCLUSTERED([SourceID], [TargetID])
        );

        INSERT INTO @Renamed
        (
            [SourceID],
            [TargetID]
        )
        SELECT DISTINCT 
            [R].[ID]
            ,[N].[ID]
        FROM 
            @Identities AS [S]
        INNER JOIN 
            [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) 
                ON [K].[FQN] = [S].[FQN]
                AND [K].[Type] = [S].[Type]
        INNER JOIN 
            [Identity].[Identity] AS [R] WITH (READCOMMITTED) 
                ON [R].[ProviderInstanceID] = [K].[ProviderInstanceID]
                AND [R].[HashKey] = [K].[HashKey]
                AND ([R].[FQN] <> [K].[FQN] OR [R].[Type] <> [K].[Type]) -- Renamed
        INNER JOIN 
            [Identity].[Identity] AS [N] WITH (READCOMMITTED) 
                ON [N].[FQN] = [K].[FQN]
                AND [N].[Type] = [K].[Type]
                AND [N].[Enabled] = 1;

        -- Transfer renamed identity links. Delete original links.
        WITH [T]
        AS (
            SELECT [ContainerID] = [R].[TargetID]
                ,[IM].[MemberID]
                ,[LastModified] = @LastModifiedUtc
                ,[TransactionID] = @BulkID
            FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
            ON [R].[SourceID] = [IM].[ContainerID]
            WHERE [R].[TargetID] IS NOT NULL
                AND [R].[TargetID] <> [IM].[MemberID] -- No self-linking
        
            UNION
        
            SELECT [IM].[ContainerID]
                ,[MemberID] = [R].[TargetID]
                ,[LastModified] = @LastModifiedUtc
                ,[TransactionID] = @BulkID
            FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
            ON [R].[SourceID] = [IM].[MemberID]
            WHERE [R].[TargetID] IS NOT NULL
                AND [R].[TargetID] <> [IM].[ContainerID] -- No self-linking
            )
        MERGE [Identity].[IdentityMember] WITH (ROWLOCK) AS [target]
        USING [T] AS [source]
            ON [target].[ContainerID] = [source].[ContainerID]
                AND [target].[MemberID] = [source].[MemberID]
        WHEN NOT MATCHED
            THEN
                INSERT (
                    [ContainerID]
                    ,[MemberID]
                    ,[LastModified]
                    ,[TransactionID]
                    )
                VALUES (
                    [source].[ContainerID]
                    ,[source].[MemberID]
                    ,[source].[LastModified]
                    ,[source].[TransactionID]
                    );

        DELETE [IM]
        WITH (ROWLOCK)
        FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
                ON [R].[SourceID] = [IM].[ContainerID];

        DELETE [IM]
        WITH (ROWLOCK)
        FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
                ON [R].[SourceID] = [IM].[MemberID];

        --Update IdentityMember for Roles
        MERGE [Identity].[IdentityMember] AS [target]
        USING (
            SELECT [IR].[ID] AS ContainerID
                ,[IRM].[ID] AS MemberID
            FROM @Identities AS [I]
            INNER JOIN [Authorization].[RoleMember] AS [ARM] ON [I].[FQN] = [ARM].[FQN]
                AND [I].[Type] = [ARM].[Type]
            INNER JOIN [Authorization].[Role] AS [AR] ON [AR].[ID] = [ARM].[RoleID]
            INNER JOIN [Identity].[Identity] AS [IRM] ON [ARM].[FQN] = [IRM].[FQN]
                AND [ARM].[Type] = [IRM].[Type]
            INNER JOIN [Identity].[Identity] AS [IR] ON [AR].[Name] = [IR].[FQN]
                AND [IR].[Type] = 2
            ) AS [source]
            ON (
                    [target].[ContainerID] = [source].[ContainerID]
                    AND [target].[MemberID] = [source].[MemberID]
                    )
        WHEN NOT MATCHED BY TARGET
            THEN
                INSERT (
                    [ContainerID]
                    ,[MemberID]
                    )
                VALUES (
                    [source].[ContainerID]
                    ,[source].[MemberID]
                    );

        EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT,  @DTUPercentage = @DTUPercentage OUTPUT;

        IF @UseAmbientTran = 0
            COMMIT; -- Commit locally created transaction
    END TRY

    BEGIN CATCH
        -- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
        IF (
                XACT_STATE() <> 0
                AND @UseAmbientTran = 0
                )
            ROLLBACK;

        EXEC [Utility].[ErrorRethrow]; -- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
    END CATCH",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Identities", DataType = "[SyncEngine].[IdentityBatch]", IsReadonly = true },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }
        
        /// <summary>
        /// Rewrites SaveMembers to apply a membership batch to [Identity].[IdentityMember]. Each
        /// row's source and target (instance, hash) pairs are resolved through IdentityLinkKey to
        /// FQN and Type and from there to Identity IDs; rows that fail any of those joins, are not
        /// LinkType 1, or would link an identity to itself are dropped before the MERGE. The
        /// changes from the earlier body are READCOMMITTED hints on those reads, HOLDLOCK on the
        /// MERGE target and the EXEC of GetDTUStatus.
        /// </summary>
        internal static void AlterSaveMembersProcedure(MigrationBuilder migrationBuilder)
        {
            // The MERGE acts on two cases only: an Enabled 1 row for a pair that is not stored
            // inserts it with ServerID 0, @LastModified and this call's @BulkID as TransactionID,
            // and an Enabled 0 row for a stored pair deletes it. An enabled row for an existing
            // pair and a disabled row for a missing pair change nothing. HOLDLOCK keeps range
            // locks on the target until the transaction ends, so two concurrent calls cannot both
            // find the same pair missing and insert it. @LastModified comes from GETDATE, the
            // server's local time.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "SaveMembers",
                selectStatement: @"
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    DECLARE @UseAmbientTran INT = @@TRANCOUNT
        ,@LastModified DATETIME = GETDATE()
        ,@BulkID UNIQUEIDENTIFIER = NEWID();

    BEGIN TRY
        IF @UseAmbientTran = 0
            BEGIN TRANSACTION;-- Create local transaction if no transaction exists.

        -- Merge links
        WITH [Members]
        AS (
            SELECT DISTINCT [ContainerID] = [S].[ID]
                ,[MemberID] = [T].[ID]
                ,[TransactionID] = @BulkID
                ,[C].[LinkType]
                ,[C].[Enabled]
            FROM @Members AS [C]
            -- Source
            INNER JOIN [SyncEngine].[IdentityLinkKey] AS [KS] WITH (READCOMMITTED) ON [C].[SourceProviderInstanceID] = [KS].[ProviderInstanceID]
                AND [C].[SourceHashKey] = [KS].[HashKey]
            INNER JOIN [Identity].[Identity] AS [S] WITH (READCOMMITTED) ON [KS].[FQN] = [S].[FQN]
                AND [KS].[Type] = [S].[Type]
            -- Target
            INNER JOIN [SyncEngine].[IdentityLinkKey] AS [KT] WITH (READCOMMITTED) ON [C].[TargetProviderInstanceID] = [KT].[ProviderInstanceID]
                AND [C].[TargetHashKey] = [KT].[HashKey]
            INNER JOIN [Identity].[Identity] AS [T] WITH (READCOMMITTED) ON [KT].[FQN] = [T].[FQN]
                AND [KT].[Type] = [T].[Type]
            WHERE [C].[LinkType] = 1 -- Member
                AND [T].[ID] <> [S].[ID] -- Block self-link
            )
        MERGE [Identity].[IdentityMember] WITH (HOLDLOCK) AS [target]
        USING [Members] AS [source]
            ON [target].[ContainerID] = [source].[ContainerID]
                AND [target].[MemberID] = [source].[MemberID]
        WHEN NOT MATCHED BY TARGET
            AND [source].[LinkType] = 1
            AND [source].[Enabled] = 1
            THEN
                INSERT (
                    [ContainerID]
                    ,[MemberID]
                    ,[LastModified]
                    ,[ServerID]
                    ,[TransactionID]
                    )
                VALUES (
                    [source].[ContainerID]
                    ,[source].[MemberID]
                    ,@LastModified
                    ,0
                    ,[source].[TransactionID]
                    )
        WHEN MATCHED
            AND [source].[LinkType] = 1
            AND [source].[Enabled] = 0
            THEN
                DELETE;

        EXEC [SyncEngine].[GetDTUStatus] @DTUEndTime = @DTUEndTime OUTPUT,  @DTUPercentage = @DTUPercentage OUTPUT;

        IF @UseAmbientTran = 0
            COMMIT;-- Commit locally created transaction
    END TRY

    BEGIN CATCH
        -- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
        IF (
                XACT_STATE() <> 0
                AND @UseAmbientTran = 0
                )
            ROLLBACK;

        EXEC [Utility].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
    END CATCH",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Members", DataType = "[SyncEngine].[MembershipBatch]", IsReadonly = true },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        internal static void RevertGetIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // Paging example: with @BatchSize 500 and 1,200 changed rows in the window, three
            // calls return 500, 500 and 200 rows when each call's @Start is the previous call's
            // last LastModified. An @BatchSize of 0 returns no rows but still runs the DTU block.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetIdentities",
                selectStatement: @"
    SELECT TOP (@BatchSize)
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

    IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
    BEGIN
        SELECT TOP(1) @DTUEndTime = end_time
            ,@DTUPercentage = (SELECT MAX(V)
                FROM (
                    VALUES (avg_cpu_percent)
                        ,(avg_data_io_percent)
                        ,(avg_log_write_percent)
                    ) AS VALUE(V))
        FROM sys.dm_db_resource_stats;
    END",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "BatchSize", DataType = "INT" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        internal static void RevertGetIdentityManagerProcedure(MigrationBuilder migrationBuilder)
        {
            // In the first pass a manager that matches an inline mapping is reported from the
            // target instance; when the LEFT JOIN to M finds nothing, ISNULL falls back to the
            // user's own instance and ManagerHashKey. Example: user 7 in instance 5 with
            // ManagerHashKey 100 and no mapping gets instance 5's Name followed by identity 100's
            // IdentifierNamePart. If no ProviderType row is named SharePoint, @SPProviderTypeID is
            // NULL, the <> tests against it are unknown under default ANSI_NULLS, the inline
            // mapping is empty, and every manager falls back to its own instance.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetIdentityManager",
                selectStatement: @"
    DECLARE @Results TABLE (ProviderInstanceID INT, HashKey BIGINT, ManagerName NVARCHAR(426));
    DECLARE @SPProviderTypeID INT = (SELECT [ID] FROM [SyncEngine].[ProviderType] WHERE [Type] = 'SharePoint');

    -- Get changed identity's manager
    WITH [I]
    AS (SELECT TOP (@BatchSize)
            [I].[ProviderInstanceID]
            ,[I].[HashKey]
            ,[I].[ManagerHashKey]
        FROM
            [SyncEngine].[Identity] AS [I]
        WHERE
            [Type] = 1
                AND [ManagerHashKey] IS NOT NULL
                AND ([LastModified] > @Start AND [LastModified] <= @End)
        ORDER BY [LastModified])
        ,[MLM]
    AS (SELECT
            [SourceProviderInstanceID] = [SPI].[ID]
            ,[SourcePropertyName] = [SPOP].[Name]
            ,[SourceIdentityType] = CASE
                WHEN [SPO].[Name] = 'User' THEN 1
                WHEN [SPO].[Name] = 'Group' THEN 3
                WHEN [SPO].[Name] = 'Fsp' THEN 6
                END
            ,[TargetProviderInstanceID] = [TPI].[ID]
            ,[TargetPropertyName] = [TPOP].[Name]
            ,[TargetIdentityType] = CASE
                WHEN [TPO].[Name] = 'User' THEN 1
                WHEN [TPO].[Name] = 'Group' THEN 3
                WHEN [TPO].[Name] = 'Fsp' THEN 6
                END
        FROM
            [SyncEngine].[ProviderObjectPropertyMapping] AS [POPM]
        INNER JOIN
            [SyncEngine].[ProviderObjectProperty] AS [SPOP]
                ON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]
        INNER JOIN
            [SyncEngine].[ProviderObjectProperty] AS [TPOP]
                ON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]
        INNER JOIN
            [SyncEngine].[ProviderObject] AS [SPO]
                ON [SPO].[ID] = [SPOP].[ProviderObjectID]
                AND [SPO].[Name] <> 'Group'
        INNER JOIN
            [SyncEngine].[ProviderObject] AS [TPO]
                ON [TPO].[ID] = [TPOP].[ProviderObjectID]
                AND [TPO].[Name] = 'User'
        INNER JOIN
            [SyncEngine].[Provider] AS [SP]
                ON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]
                AND [SP].[ProviderTypeID] <> @SPProviderTypeID
        INNER JOIN
            [SyncEngine].[Provider] AS [TP]
                ON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]
                AND [TP].[ProviderTypeID] <> @SPProviderTypeID
        INNER JOIN
            [SyncEngine].[ProviderInstance] AS [SPI]
                ON [SPI].[ProviderID] = [SP].[ID]
        INNER JOIN
            [SyncEngine].[ProviderInstance] AS [TPI]
                ON [TPI].[ProviderID] = [TP].[ID]
        WHERE
            [SPI].[ID] <> [TPI].[ID])
        ,[M]
    AS (SELECT
            [ProviderInstanceID] = [SIP].[ProviderInstanceID]
            ,[HashKey] = [SIP].[HashKey]
            ,[ManagerProviderInstanceID] = [TIP].[ProviderInstanceID]
            ,[ManagerHashKey] = [TIP].[HashKey]
        FROM
            [MLM]
        INNER JOIN
            [I] 
                ON [I].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]
        INNER JOIN
            [SyncEngine].[IdentityProperty] AS [SIP] WITH (READCOMMITTED)
                ON [SIP].[HashKey] = [I].[ManagerHashKey]
                AND [SIP].[Name] = [MLM].[SourcePropertyName]
        INNER JOIN
            [SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED)
                ON [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]
                AND [TIP].[Name] = [MLM].[TargetPropertyName]
                AND [TIP].[Value] = [SIP].[Value])
    INSERT INTO @Results (ProviderInstanceID, HashKey, ManagerName)
    SELECT
        [I].[ProviderInstanceID]
        ,[I].[HashKey]
        ,[ManagerName] = [PI].[Name] + [MI].[IdentifierNamePart]
    FROM
        [I]
    LEFT JOIN
        [M]
            ON [M].[ProviderInstanceID] = [I].[ProviderInstanceID]
            AND [M].[HashKey] = [I].[ManagerHashKey]
    INNER JOIN
        [SyncEngine].[Identity] AS [MI]
            ON [MI].[ProviderInstanceID] = ISNULL([M].[ManagerProviderInstanceID], [I].[ProviderInstanceID])
            AND [MI].[HashKey] = ISNULL([M].[ManagerHashKey], [I].[ManagerHashKey])
    INNER JOIN
        [SyncEngine].[ProviderInstance] AS [PI]
            ON [PI].[ID] = ISNULL([M].[ManagerProviderInstanceID], [I].[ProviderInstanceID]);

    -- Get changed identity's manager of identities
    WITH [M]
    AS (SELECT TOP (@BatchSize)
            [I].[ProviderInstanceID]
            ,[I].[HashKey]
            ,[ManagerName] = [PI].[Name] + [I].[IdentifierNamePart]
        FROM
            [SyncEngine].[Identity] AS [I]
        INNER JOIN
            [SyncEngine].[ProviderInstance] AS [PI]
                ON [PI].[ID] = [I].[ProviderInstanceID]
        WHERE
            [Type] = 1
                AND ([LastModified] > @Start AND [LastModified] <= @End)
        ORDER BY [LastModified])
        ,[MLM]
    AS (SELECT
            [SourceProviderInstanceID] = [SPI].[ID]
            ,[SourcePropertyName] = [SPOP].[Name]
            ,[SourceIdentityType] = CASE
                WHEN [SPO].[Name] = 'User' THEN 1
                WHEN [SPO].[Name] = 'Group' THEN 3
                WHEN [SPO].[Name] = 'Fsp' THEN 6
                END
            ,[TargetProviderInstanceID] = [TPI].[ID]
            ,[TargetPropertyName] = [TPOP].[Name]
            ,[TargetIdentityType] = CASE
                WHEN [TPO].[Name] = 'User' THEN 1
                WHEN [TPO].[Name] = 'Group' THEN 3
                WHEN [TPO].[Name] = 'Fsp' THEN 6
                END
        FROM
            [SyncEngine].[ProviderObjectPropertyMapping] AS [POPM]
        INNER JOIN
            [SyncEngine].[ProviderObjectProperty] AS [SPOP]
                ON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]
        INNER JOIN
            [SyncEngine].[ProviderObjectProperty] AS [TPOP]
                ON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]
        INNER JOIN
            [SyncEngine].[ProviderObject] AS [SPO]
                ON [SPO].[ID] = [SPOP].[ProviderObjectID]
                AND [SPO].[Name] <> 'Group'
        INNER JOIN
            [SyncEngine].[ProviderObject] AS [TPO]
                ON [TPO].[ID] = [TPOP].[ProviderObjectID]
                AND [TPO].[Name] = 'User'
        INNER JOIN
            [SyncEngine].[Provider] AS [SP]
                ON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]
                AND [SP].[ProviderTypeID] <> @SPProviderTypeID
        INNER JOIN
            [SyncEngine].[Provider] AS [TP]
                ON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]
                AND [TP].[ProviderTypeID] <> @SPProviderTypeID
        INNER JOIN
            [SyncEngine].[ProviderInstance] AS [SPI]
                ON [SPI].[ProviderID] = [SP].[ID]
        INNER JOIN
            [SyncEngine].[ProviderInstance] AS [TPI]
                ON [TPI].[ProviderID] = [TP].[ID]
        WHERE
            [SPI].[ID] <> [TPI].[ID])
        ,[FSP]
    AS (SELECT
            [ProviderInstanceID] = [SIP].[ProviderInstanceID]
            ,[HashKey] = [SIP].[HashKey]
            ,[ManagerProviderInstanceID] = [M].[ProviderInstanceID]
            ,[ManagerHashKey] = [M].[HashKey]
        FROM
            [MLM]
        INNER JOIN
            [M]
                ON [M].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]
        INNER JOIN
            [SyncEngine].[IdentityProperty] AS [SIP] WITH (READCOMMITTED)
                ON [SIP].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]
                AND [SIP].[Name] = [MLM].[SourcePropertyName]
        INNER JOIN
            [SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED)
                ON [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]
                AND [TIP].[HashKey] = [M].[HashKey]
                AND [TIP].[Name] = [MLM].[TargetPropertyName]
                AND [TIP].[Value] = [SIP].[Value])
    INSERT INTO @Results (ProviderInstanceID, HashKey, ManagerName)
    SELECT
        [I].[ProviderInstanceID]
        ,[I].[HashKey]
        ,[M].[ManagerName]
    FROM
        [SyncEngine].[Identity] AS [I]
    LEFT JOIN
        [FSP]
            ON [FSP].[ProviderInstanceID] = [I].[ProviderInstanceID]
    INNER JOIN
        [M]
            ON [M].[ProviderInstanceID] = ISNULL([FSP].[ManagerProviderInstanceID], [I].[ProviderInstanceID])
            AND [M].[HashKey] = ISNULL([FSP].[ManagerHashKey], [I].[ManagerHashKey])
    WHERE
        [I].[ProviderInstanceID] = ISNULL([FSP].[ProviderInstanceID], [M].[ProviderInstanceID])
            AND [I].[ManagerHashKey] = ISNULL([FSP].[HashKey], [M].[HashKey])

    SELECT DISTINCT 
        [ProviderInstanceID]
        ,[HashKey]
        ,[ManagerName]
    FROM
        @Results

    IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
    BEGIN
        SELECT TOP(1) @DTUEndTime = end_time
            ,@DTUPercentage = (SELECT MAX(V)
                FROM (
                    VALUES (avg_cpu_percent)
                        ,(avg_data_io_percent)
                        ,(avg_log_write_percent)
                    ) AS VALUE(V))
        FROM sys.dm_db_resource_stats;
    END",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "BatchSize", DataType = "INT" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        internal static void RevertGetMembershipProcedure(MigrationBuilder migrationBuilder)
        {
            // ISNULL picks the mapped instance and hash when S has a row and otherwise the link's
            // own ProviderInstanceID and MemberHashKey. Example: a link from container 10 to
            // member 100 in instance 5, with 100 mapped to 200 in instance 5, returns target (5,
            // 200); with no mapping it returns (5, 100). A member that matches several targets
            // yields one output row per target. OPTION (RECOMPILE) builds a fresh plan on each
            // call, fitted to that call's @BatchSize and window.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "GetMembership",
                selectStatement: @"
    WITH [L]
    AS (SELECT TOP (@BatchSize)
            [ProviderInstanceID]
            ,[ContainerHashKey] = [SourceHashKey]
            ,[MemberHashKey] = [TargetHashKey]
            ,[Type]
            ,[Enabled]
            ,[LastModified]
        FROM [SyncEngine].[IdentityLink]
        WHERE ([LastModified] > @Start AND [LastModified] <= @End)
        ORDER BY [LastModified]) 
        ,[MLM]
    AS (SELECT 
            [SourceProviderInstanceID] = [SPI].[ID]
            ,[SourcePropertyName] = [SPOP].[Name]
            ,[SourceIdentityType] = CASE 
                WHEN [SPO].[Name] = 'User' THEN 1
                WHEN [SPO].[Name] = 'Group' THEN 3
                WHEN [SPO].[Name] = 'Fsp' THEN 6
                END
            ,[TargetProviderInstanceID] = [TPI].[ID]
            ,[TargetPropertyName] = [TPOP].[Name]
            ,[TargetIdentityType] = CASE 
                WHEN [TPO].[Name] = 'User' THEN 1
                WHEN [TPO].[Name] = 'Group' THEN 3
                WHEN [TPO].[Name] = 'Fsp' THEN 6
                END
        FROM 
            [SyncEngine].[ProviderObjectPropertyMapping] AS [POPM]
        INNER JOIN 
            [SyncEngine].[ProviderObjectProperty] AS [SPOP]
                ON [SPOP].[ID] = [POPM].[SourceProviderObjectPropertyID]
        INNER JOIN 
            [SyncEngine].[ProviderObjectProperty] AS [TPOP]
                ON [TPOP].[ID] = [POPM].[TargetProviderObjectPropertyID]
        INNER JOIN 
            [SyncEngine].[ProviderObject] AS [SPO]
                ON [SPO].[ID] = [SPOP].[ProviderObjectID]
        INNER JOIN 
            [SyncEngine].[ProviderObject] AS [TPO]
                ON [TPO].[ID] = [TPOP].[ProviderObjectID]
        INNER JOIN 
            [SyncEngine].[Provider] AS [SP]
                ON [SP].[ProviderTypeID] = [SPO].[ProviderTypeID]
        INNER JOIN 
            [SyncEngine].[Provider] AS [TP]
                ON [TP].[ProviderTypeID] = [TPO].[ProviderTypeID]
        INNER JOIN 
            [SyncEngine].[ProviderInstance] AS [SPI]
                ON [SP].[ID] = [SPI].[ProviderID]
        INNER JOIN 
            [SyncEngine].[ProviderInstance] AS [TPI]
                ON [TP].[ID] = [TPI].[ProviderID]) 
        ,[S]
    AS (SELECT [L].[ProviderInstanceID]
            ,[L].[ContainerHashKey]
            ,[L].[MemberHashKey]
            ,[NewProviderInstanceID] = [TIP].[ProviderInstanceID]
            ,[NewHashKey] = [TIP].[HashKey]
        FROM 
            [MLM] 
        INNER JOIN
            [L] 
                ON [L].[ProviderInstanceID] = [MLM].[SourceProviderInstanceID]
        INNER JOIN 
            [SyncEngine].[Identity] AS [I] WITH (READCOMMITTED) 
                ON [I].[ProviderInstanceID] = [L].[ProviderInstanceID]
                AND [I].[HashKey] = [L].[MemberHashKey]
                AND [I].[Type] = [MLM].[SourceIdentityType]
        INNER JOIN 
            [SyncEngine].[IdentityProperty] AS [IP] WITH (READCOMMITTED) 
                ON [IP].[ProviderInstanceID] = [I].[ProviderInstanceID]
                AND [IP].[HashKey] = [I].[HashKey]
                AND [IP].[Name] = [MLM].[SourcePropertyName]	
        INNER JOIN 
            [SyncEngine].[IdentityProperty] AS [TIP] WITH (READCOMMITTED) 
                ON [TIP].[ProviderInstanceID] = [MLM].[TargetProviderInstanceID]
                AND [TIP].[Name] = [MLM].[TargetPropertyName] 
                AND [TIP].[Value] = [IP].[Value] 
        LEFT JOIN 
            [SyncEngine].[Identity] AS [TI] WITH (READCOMMITTED) 
                ON [TI].[ProviderInstanceID] = [TIP].[ProviderInstanceID]
                AND [TI].[HashKey] = [TIP].[HashKey]	
                AND [TI].[Type] = [MLM].[TargetIdentityType]) 
    SELECT [SourceProviderInstanceID] = [L].[ProviderInstanceID]
        ,[SourceHashKey] = [L].[ContainerHashKey]
        ,[TargetProviderInstanceID] = ISNULL([S].[NewProviderInstanceID], [L].[ProviderInstanceID])
        ,[TargetHashKey] = ISNULL([S].[NewHashKey], [L].[MemberHashKey])
        ,[L].[Type]
        ,[L].[Enabled]
        ,[L].[LastModified]
    FROM 
        [L]
    LEFT JOIN 
        [S] 
            ON [S].[ProviderInstanceID] = [L].[ProviderInstanceID]
            AND [S].[MemberHashKey] = [L].[MemberHashKey]
            AND [S].[ContainerHashKey] = [L].[ContainerHashKey]
    ORDER BY [L].[LastModified]
    OPTION (RECOMPILE);

    IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
    BEGIN
        SELECT TOP(1) @DTUEndTime = end_time
            ,@DTUPercentage = (SELECT MAX(V)
                FROM (
                    VALUES (avg_cpu_percent)
                        ,(avg_data_io_percent)
                        ,(avg_log_write_percent)
                    ) AS VALUE(V))
        FROM sys.dm_db_resource_stats;
    END",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Start", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "End", DataType = "ROWVERSION" },
                    new ParameterBuilder { Name = "BatchSize", DataType = "INT" },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        /// <summary>
        /// Restores SaveIdentities with the DTU query inline inside the TRY block in place of the
        /// EXEC of GetDTUStatus; the identity merge, key upsert, rename handling and role steps are
        /// the same as in the Up body. Because the DTU query runs inside the transaction, an error
        /// there also rolls back a locally opened transaction through the CATCH block.
        /// </summary>
        internal static void RevertSaveIdentitiesProcedure(MigrationBuilder migrationBuilder)
        {
            // The role step joins the batch to [Authorization].[RoleMember] by FQN and Type, finds
            // the role's own Identity row by matching the role Name to an FQN of Type 2, and
            // inserts (role identity, member identity) pairs that are missing; it never removes a
            // pair. Example: a batch row for FQN 'B' Type 1 that is a RoleMember of role 'R' adds
            // the pair (ID of Identity 'R' Type 2, ID of Identity 'B' Type 1) when it is not
            // already stored. With XACT_ABORT ON, a failing statement dooms the transaction, which
            // XACT_STATE then reports as -1.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "SaveIdentities",
                selectStatement: @"
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    DECLARE @UseAmbientTran INT = @@TRANCOUNT
        ,@LastModifiedUtc DATETIME = GETUTCDATE()
        ,@ExpireInterval INT = 28880
        ,@BulkID UNIQUEIDENTIFIER = NEWID();

    BEGIN TRY
        IF @UseAmbientTran = 0
            BEGIN TRANSACTION; -- Create local transaction if no transaction exists.

        -- Merge identities
        WITH [V]
        AS (
            -- Filter providers
            SELECT [I].[FQN]
                ,[I].[Name]
                ,[I].[Label]
                ,[I].[Type]
                ,[I].[Enabled]
                ,[I].[Properties]
                ,[I].[ProviderInstanceID]
                ,[I].[HashKey]
                ,[RowNum] = ROW_NUMBER() OVER (
                    PARTITION BY [I].[FQN]
                    ,[I].[Type] ORDER BY [I].[SyncState] DESC
                    )
            FROM @Identities AS [I]
            INNER JOIN [SyncEngine].[ProviderInstance] AS [P] WITH (READCOMMITTED) 
                ON [P].[ID] = [I].[ProviderInstanceID]
                AND [P].[Enabled] = 1
            )
        MERGE [Identity].[Identity] WITH (READCOMMITTED) AS [target]
        USING (
            SELECT *
            FROM [V]
            WHERE [RowNum] = 1 -- Latest change
            ) AS [source]
            ON [target].[FQN] = [source].[FQN]
                AND [target].[Type] = [source].[Type]
        WHEN NOT MATCHED BY TARGET
            THEN
                INSERT (
                    [FQN]
                    ,[Name]
                    ,[Label]
                    ,[Type]
                    ,[Enabled]
                    ,[Properties]
                    ,[ExpireOn]
                    ,[ExpireInterval]
                    ,[Resolved]
                    ,[ContainersResolved]
                    ,[ContainersExpireOn]
                    ,[MembersResolved]
                    ,[MembersExpireOn]
                    ,[Dynamic]
                    ,[ProviderData]
                    ,[ServerID]
                    ,[ContainerServerID]
                    ,[MemberServerID]
                    ,[ProviderInstanceID]
                    ,[HashKey]
                    ,[LastModifiedUtc]
                    )
                VALUES (
                    [source].[FQN]
                    ,[source].[Name]
                    ,[source].[Label]
                    ,[source].[Type]
                    ,[source].[Enabled]
                    ,[source].[Properties]
                    ,@LastModifiedUtc
                    ,28800
                    ,1
                    ,1
                    ,@LastModifiedUtc
                    ,1
                    ,@LastModifiedUtc
                    ,0
                    ,NULL
                    ,0
                    ,0
                    ,0
                    ,[source].[ProviderInstanceID]
                    ,[source].[HashKey]
                    ,@LastModifiedUtc
                    )
        WHEN MATCHED
            THEN
                UPDATE
                SET [target].[Enabled] = [source].[Enabled]
                    ,[target].[Resolved] = 1
                    ,[target].[Properties] = [source].[Properties]
                    ,[target].[ProviderInstanceID] = [source].[ProviderInstanceID]
                    ,[target].[HashKey] = [source].[HashKey]
                    ,[target].[LastModifiedUtc] = @LastModifiedUtc
                    ,[target].[ExpireInterval] = @ExpireInterval
                    ,[target].[ExpireOn] = @LastModifiedUtc
                    ,[target].[ContainersExpireOn] = @LastModifiedUtc
                    ,[target].[MembersExpireOn] = @LastModifiedUtc;

        -- Populate Key table for Property and Membership merging
        MERGE INTO [SyncEngine].[IdentityLinkKey] WITH (ROWLOCK) AS [target]
        USING (
            SELECT DISTINCT [S].[ProviderInstanceID]
                ,[S].[HashKey]
                ,[S].[FQN]
                ,[S].[Type]
                ,[S].[SyncState]
            FROM @Identities AS [S]
            INNER JOIN [SyncEngine].[ProviderInstance] AS [P] WITH (READCOMMITTED) 
                ON [P].[ID] = [S].[ProviderInstanceID]
                AND [P].[Enabled] = 1
            ) AS [source]
            ON [target].[ProviderInstanceID] = [source].[ProviderInstanceID]
                AND [target].[HashKey] = [source].[HashKey]
        WHEN NOT MATCHED BY TARGET
            THEN
                INSERT (
                    [ProviderInstanceID]
                    ,[HashKey]
                    ,[FQN]
                    ,[Type]
                    ,[SyncState]
                    )
                VALUES (
                    [source].[ProviderInstanceID]
                    ,[source].[HashKey]
                    ,[source].[FQN]
                    ,[source].[Type]
                    ,[source].[SyncState]
                    )
        WHEN MATCHED
            THEN
                UPDATE
                SET [target].[FQN] = [source].[FQN]
                    ,[target].[Type] = [source].[Type]
                    ,[target].[SyncState] = [source].[SyncState];

        -- Disable renamed identities => FQN mismatch, Key match = Renamed
        UPDATE [I]
        WITH (ROWLOCK)

        SET [I].[Enabled] = 0
            ,[I].[LastModifiedUtc] = @LastModifiedUtc
        FROM 
            @Identities AS [S]
        INNER JOIN 
            [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) 
                ON [K].[FQN] = [S].[FQN]
                AND [K].[Type] = [S].[Type]
        INNER JOIN 
            [Identity].[Identity] AS [I] WITH (READCOMMITTED) 
                ON [I].[ProviderInstanceID] = [K].[ProviderInstanceID]
                AND [I].[HashKey] = [K].[HashKey]
                AND 1 = CASE 
                    WHEN [I].[FQN] = [K].[FQN]
                        AND [I].[Type] = [K].[Type]
                        THEN 0
                    ELSE 1
                    END

        -- Transfer renamed identity members to new container. If not found, delete.
        DECLARE @Renamed TABLE
        (
            [SourceID] INT NOT NULL PRIMARY KEY,
            [TargetID] INT NOT NULL,
            UNIQUE NONCLUSTERED([SourceID], [TargetID])
        );

        INSERT INTO @Renamed
        (
            [SourceID],
            [TargetID]
        )
        SELECT DISTINCT 
            [R].[ID]
            ,[N].[ID]
        FROM 
            @Identities AS [S]
        INNER JOIN 
            [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) 
                ON [K].[FQN] = [S].[FQN]
                AND [K].[Type] = [S].[Type]
        INNER JOIN 
            [Identity].[Identity] AS [R] WITH (READCOMMITTED) 
                ON [R].[ProviderInstanceID] = [K].[ProviderInstanceID]
                AND [R].[HashKey] = [K].[HashKey]
                AND ([R].[FQN] <> [K].[FQN] OR [R].[Type] <> [K].[Type]) -- Renamed
        INNER JOIN 
            [Identity].[Identity] AS [N] WITH (READCOMMITTED) 
                ON [N].[FQN] = [K].[FQN]
                AND [N].[Type] = [K].[Type]
                AND [N].[Enabled] = 1;

        -- Transfer renamed identity links. Delete original links.
        WITH [T]
        AS (
            SELECT [ContainerID] = [R].[TargetID]
                ,[IM].[MemberID]
                ,[LastModified] = @LastModifiedUtc
                ,[TransactionID] = @BulkID
            FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
            ON [R].[SourceID] = [IM].[ContainerID]
            WHERE [R].[TargetID] IS NOT NULL
                AND [R].[TargetID] <> [IM].[MemberID] -- No self-linking
        
            UNION
        
            SELECT [IM].[ContainerID]
                ,[MemberID] = [R].[TargetID]
                ,[LastModified] = @LastModifiedUtc
                ,[TransactionID] = @BulkID
            FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
            ON [R].[SourceID] = [IM].[MemberID]
            WHERE [R].[TargetID] IS NOT NULL
                AND [R].[TargetID] <> [IM].[ContainerID] -- No self-linking
            )
        MERGE [Identity].[IdentityMember] WITH (ROWLOCK) AS [target]
        USING [T] AS [source]
            ON [target].[ContainerID] = [source].[ContainerID]
                AND [target].[MemberID] = [source].[MemberID]
        WHEN NOT MATCHED
            THEN
                INSERT (
                    [ContainerID]
                    ,[MemberID]
                    ,[LastModified]
                    ,[TransactionID]
                    )
                VALUES (
                    [source].[ContainerID]
                    ,[source].[MemberID]
                    ,[source].[LastModified]
                    ,[source].[TransactionID]
                    );

        DELETE [IM]
        WITH (ROWLOCK)
        FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
                ON [R].[SourceID] = [IM].[ContainerID];

        DELETE [IM]
        WITH (ROWLOCK)
        FROM @Renamed AS [R]
            INNER JOIN [Identity].[IdentityMember] AS [IM] WITH (READCOMMITTED) 
                ON [R].[SourceID] = [IM].[MemberID];

        --Update IdentityMember for Roles
        MERGE [Identity].[IdentityMember] AS [target]
        USING (
            SELECT [IR].[ID] AS ContainerID
                ,[IRM].[ID] AS MemberID
            FROM @Identities AS [I]
            INNER JOIN [Authorization].[RoleMember] AS [ARM] ON [I].[FQN] = [ARM].[FQN]
                AND [I].[Type] = [ARM].[Type]
            INNER JOIN [Authorization].[Role] AS [AR] ON [AR].[ID] = [ARM].[RoleID]
            INNER JOIN [Identity].[Identity] AS [IRM] ON [ARM].[FQN] = [IRM].[FQN]
                AND [ARM].[Type] = [IRM].[Type]
            INNER JOIN [Identity].[Identity] AS [IR] ON [AR].[Name] = [IR].[FQN]
                AND [IR].[Type] = 2
            ) AS [source]
            ON (
                    [target].[ContainerID] = [source].[ContainerID]
                    AND [target].[MemberID] = [source].[MemberID]
                    )
        WHEN NOT MATCHED BY TARGET
            THEN
                INSERT (
                    [ContainerID]
                    ,[MemberID]
                    )
                VALUES (
                    [source].[ContainerID]
                    ,[source].[MemberID]
                    );

        IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
        BEGIN
            SELECT TOP(1) @DTUEndTime = end_time
                ,@DTUPercentage = (SELECT MAX(V)
                    FROM (
                        VALUES (avg_cpu_percent)
                            ,(avg_data_io_percent)
                            ,(avg_log_write_percent)
                        ) AS VALUE(V))
            FROM sys.dm_db_resource_stats;
        END

        IF @UseAmbientTran = 0
            COMMIT; -- Commit locally created transaction
    END TRY

    BEGIN CATCH
        -- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
        IF (
                XACT_STATE() <> 0
                AND @UseAmbientTran = 0
                )
            ROLLBACK;

        EXEC [Utility].[ErrorRethrow]; -- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
    END CATCH",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Identities", DataType = "[SyncEngine].[IdentityBatch]", IsReadonly = true },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }

        /// <summary>
        /// Restores SaveMembers with no lock hints on the key and identity reads or on the MERGE
        /// target and with the DTU query inline, keeping the insert rule for Enabled 1 links and
        /// the delete rule for Enabled 0 links as in the Up body.
        /// </summary>
        internal static void RevertSaveMembersProcedure(MigrationBuilder migrationBuilder)
        {
            // The MERGE here takes the session's default locking rather than range locks. The
            // DISTINCT in the Members CTE collapses batch rows that resolve to the same container,
            // member, LinkType and Enabled, so a pair sent twice with the same flag is handled
            // once, and every row inserted by one call carries the same @BulkID as its
            // TransactionID.
            migrationBuilder.AlterProcedure(
                schema: "SyncEngine",
                name: "SaveMembers",
                selectStatement: @"
    SET NOCOUNT ON;
    SET XACT_ABORT ON;

    DECLARE @UseAmbientTran INT = @@TRANCOUNT
        ,@LastModified DATETIME = GETDATE()
        ,@BulkID UNIQUEIDENTIFIER = NEWID();

    BEGIN TRY
        IF @UseAmbientTran = 0
            BEGIN TRANSACTION;-- Create local transaction if no transaction exists.

        -- Merge links
        WITH [Members]
        AS (
            SELECT DISTINCT [ContainerID] = [S].[ID]
                ,[MemberID] = [T].[ID]
                ,[TransactionID] = @BulkID
                ,[C].[LinkType]
                ,[C].[Enabled]
            FROM @Members AS [C]
            -- Source
            INNER JOIN [SyncEngine].[IdentityLinkKey] AS [KS] ON [C].[SourceProviderInstanceID] = [KS].[ProviderInstanceID]
                AND [C].[SourceHashKey] = [KS].[HashKey]
            INNER JOIN [Identity].[Identity] AS [S] ON [KS].[FQN] = [S].[FQN]
                AND [KS].[Type] = [S].[Type]
            -- Target
            INNER JOIN [SyncEngine].[IdentityLinkKey] AS [KT] ON [C].[TargetProviderInstanceID] = [KT].[ProviderInstanceID]
                AND [C].[TargetHashKey] = [KT].[HashKey]
            INNER JOIN [Identity].[Identity] AS [T] ON [KT].[FQN] = [T].[FQN]
                AND [KT].[Type] = [T].[Type]
            WHERE [C].[LinkType] = 1 -- Member
                AND [T].[ID] <> [S].[ID] -- Block self-link
            )
        MERGE [Identity].[IdentityMember] AS [target]
        USING [Members] AS [source]
            ON [target].[ContainerID] = [source].[ContainerID]
                AND [target].[MemberID] = [source].[MemberID]
        WHEN NOT MATCHED BY TARGET
            AND [source].[LinkType] = 1
            AND [source].[Enabled] = 1
            THEN
                INSERT (
                    [ContainerID]
                    ,[MemberID]
                    ,[LastModified]
                    ,[ServerID]
                    ,[TransactionID]
                    )
                VALUES (
                    [source].[ContainerID]
                    ,[source].[MemberID]
                    ,@LastModified
                    ,0
                    ,[source].[TransactionID]
                    )
        WHEN MATCHED
            AND [source].[LinkType] = 1
            AND [source].[Enabled] = 0
            THEN
                DELETE;

        IF ((SELECT ServerProperty('EngineEdition')) = 5 
            AND (SELECT [ConfigValue] FROM [SyncEngine].[RepositoryConfig] WHERE [ID] = '579E84D3-758B-42F6-A6DB-AB1BD63C0296' AND [ConfigKey] = 'EnableAudit') = 'true')
        BEGIN
            SELECT TOP(1) @DTUEndTime = end_time
                ,@DTUPercentage = (SELECT MAX(V)
                    FROM (
                        VALUES (avg_cpu_percent)
                            ,(avg_data_io_percent)
                            ,(avg_log_write_percent)
                        ) AS VALUE(V))
            FROM sys.dm_db_resource_stats;
        END

        IF @UseAmbientTran = 0
            COMMIT;-- Commit locally created transaction
    END TRY

    BEGIN CATCH
        -- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
        IF (
                XACT_STATE() <> 0
                AND @UseAmbientTran = 0
                )
            ROLLBACK;

        EXEC [Utility].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
    END CATCH",
                parameters: new[]
                {
                    new ParameterBuilder { Name = "Members", DataType = "[SyncEngine].[MembershipBatch]", IsReadonly = true },
                    new ParameterBuilder { Name = "DTUEndTime", DataType = "DATETIME", IsOutput = true },
                    new ParameterBuilder { Name = "DTUPercentage", DataType = "DECIMAL(5, 2)", IsOutput = true },
                });
        }
    }
}
