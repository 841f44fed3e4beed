/*
 * Replaces the bodies of three stored procedures in the SyncEngine schema with raw ALTER PROCEDURE
 * scripts, tied to SyncEngineContext by the class attributes. Each procedure pages through rows
 * whose rowversion LastModified lies in the half-open range (@Start, @End], returns at most
 * @BatchSize of them in LastModified order, and can fill two output parameters with resource-usage
 * figures. Up issues the three scripts one after another, and none reads the result of another.
 * ALTER PROCEDURE fails when the procedure does not exist, so each of the three must already be in
 * the database when this runs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
	[DbContext(typeof(SyncEngineContext))]
	[Migration("20190328090154_TimeboxETL")]
	public partial class TimeboxETL : Migration
	{
		/// <summary>
		/// Each helper adds one Sql operation to the builder, and the operations run in the order
		/// they are added.
		/// </summary>
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// Batch read of changed identities.
			AlterGetIdentitiesProcedure(migrationBuilder);
			// Manager names for changed users and for the users they manage.
			AlterGetIdentityManagerProcedure(migrationBuilder);
			// Membership links, with members translated across provider instances where a mapping
			// matches.
			AlterGetMembershipProcedure(migrationBuilder);
		}

		private void AlterGetIdentitiesProcedure(MigrationBuilder migrationBuilder)
		{
			// The audit block runs only when ServerProperty('EngineEdition') is 5 and the
			// RepositoryConfig row with this fixed ID and key EnableAudit holds 'true'. If that
			// row is missing, the subquery yields NULL, the comparison is not true, and the output
			// parameters are never assigned, so they keep whatever the caller passed in.
			// @DTUPercentage is the largest of the three averages. For example, CPU 12.5, data IO
			// 40.0 and log write 7.25 give 40.00.
			migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetIdentities]
	 @Start ROWVERSION
	,@End ROWVERSION
	,@BatchSize INT
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
AS
BEGIN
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
	END
END;");
		}

		private void AlterGetIdentityManagerProcedure(MigrationBuilder migrationBuilder)
		{
			// If no ProviderType row has Type 'SharePoint', @SPProviderTypeID is NULL, and every
			// `<> @SPProviderTypeID` test is unknown. MLM, M and FSP are then empty, and both
			// passes resolve managers only within the same instance. Pass two takes a batch of
			// changed users with their own ManagerName and re-emits each identity whose manager is
			// one of them, either directly through ManagerHashKey or through an FSP match,
			// labelled with that user's name. Inner joins to Identity and ProviderInstance drop
			// any row whose manager identity cannot be found.
			migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetIdentityManager]
  @Start ROWVERSION
 ,@End ROWVERSION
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
	END
END;");
		}

		private void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
		{
			// Example: a link in instance 5 with container 100 and member 200, where member 200 is
			// a User. If its mapped property value equals the target property of hash 900 in
			// instance 7, the row comes back with target 7/900. Without such a match, ISNULL keeps
			// 5/200. The source side, Type, Enabled and LastModified always come from the link
			// itself, so every row in the batch is returned whether or not it was translated.
			migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetMembership]
  @Start ROWVERSION
 ,@End ROWVERSION
 ,@BatchSize INT
 ,@DTUEndTime DATETIME OUTPUT
 ,@DTUPercentage DECIMAL(5, 2) OUTPUT
AS
BEGIN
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
    END
END;
", false);
		}
	}
}
