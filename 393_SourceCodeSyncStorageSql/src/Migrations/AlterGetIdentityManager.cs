/*
 * Running this migration replaces the body of the [SyncEngine].[GetIdentityManager] stored
 * procedure and changes no tables; the partial class in the Designer file supplies the model
 * snapshot. The procedure reads up to @BatchSize changed type-1 Identity rows after the @Start
 * rowversion and resolves manager names in two passes. Both passes collect rows into the @Results
 * table variable, which is returned with SELECT DISTINCT. The DTU output parameters are set only
 * when the audit condition at the end holds.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    public partial class AlterGetIdentityManager : Migration
    {
        /// <summary>
        /// Up only calls the helper, so all of the schema effect of this migration is the one raw
        /// SQL statement built there.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // First pass of the procedure: the CTE [I] takes type-1 identities with a non-null
            // ManagerHashKey, ordered by LastModified. [MLM] pairs mapped source and target
            // properties across two different provider instances. It drops Group source objects,
            // keeps only User targets and excludes the provider type found in @SPProviderTypeID.
            // [M] then finds a target identity whose mapped property Value equals the manager's.
            // When [M] has no row, ISNULL falls back to the manager in the same instance. For
            // example, identity (3, HashKey h) with ManagerHashKey 77 and no match gets PI(3).Name
            // + MI(3,77).IdentifierNamePart.
            AlterGetIdentityManagerProcedure(migrationBuilder);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }

        private void AlterGetIdentityManagerProcedure(MigrationBuilder migrationBuilder)
        {
            // The audit block runs only when ServerProperty('EngineEdition') returns 5 and the
            // RepositoryConfig row with that fixed ID and the EnableAudit key holds exactly
            // 'true'. If the row is missing, the subquery yields NULL, the comparison fails, and
            // both OUTPUT parameters stay unassigned. Inside the block, @DTUPercentage is the
            // largest of avg_cpu_percent, avg_data_io_percent and avg_log_write_percent in the row
            // picked by TOP(1) from sys.dm_db_resource_stats. For example, values 12.5, 40 and 7
            // give 40.
            migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetIdentityManager]
    @Start ROWVERSION
	,@BatchSize INT
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
AS
BEGIN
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
				AND [LastModified] > @Start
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
				AND [LastModified] > @Start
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
    END
END;");
        }
    }
}
