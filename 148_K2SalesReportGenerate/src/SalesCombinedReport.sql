-- The environment report that K2SalesReportGenerate runs when no query file is given. It returns the 24 result
-- sets in the order of the program's file names, each from the tables the server's own code names. @ShowUsers
-- is 1 when the program was started with /showusers: only then are user names listed.
SET NOCOUNT ON;

-- EnvVersionDetails
SELECT [UpdateName], [VersionOfK2Patched], [DateImplemented] FROM [HostServer].[UpdateHistory] ORDER BY [DateImplemented];
-- ServerLastActive
SELECT [HostName] FROM [HostServer].[Server] ORDER BY [HostName];
-- SQLInfoSummary
SELECT SERVERPROPERTY('ProductVersion') AS [ProductVersion], SERVERPROPERTY('Edition') AS [Edition], DB_NAME() AS [DatabaseName], SERVERPROPERTY('Collation') AS [Collation];
-- SchemaSizeSummary
SELECT s.[name] AS [SchemaName], SUM(a.[total_pages]) * 8 AS [SizeKB]
FROM sys.schemas s JOIN sys.tables t ON t.[schema_id] = s.[schema_id] JOIN sys.partitions p ON p.[object_id] = t.[object_id]
JOIN sys.allocation_units a ON a.[container_id] = p.[partition_id] GROUP BY s.[name] ORDER BY s.[name];
-- DBOTableSizes
SELECT t.[name] AS [TableName], SUM(CASE WHEN p.[index_id] IN (0, 1) THEN p.[rows] ELSE 0 END) AS [RowCount]
FROM sys.tables t JOIN sys.partitions p ON p.[object_id] = t.[object_id] WHERE t.[schema_id] = SCHEMA_ID('dbo') GROUP BY t.[name] ORDER BY t.[name];
-- LicenseUsageByUser
SELECT CASE WHEN @ShowUsers = 1 THEN [FQN] ELSE '' END AS [User], COUNT(*) AS [Identities]
FROM [Identity].[Identity] WHERE [Type] = 1 AND [Enabled] = 1 GROUP BY CASE WHEN @ShowUsers = 1 THEN [FQN] ELSE '' END;
-- HistoricalLicenseUsage
SELECT COUNT(*) AS [LicenseKeys] FROM [HostServer].[LicenseKey];
-- UserLabelSummary
SELECT LEFT([FQN], CHARINDEX(':', [FQN] + ':') - 1) AS [Label], COUNT(*) AS [Users] FROM [Identity].[Identity] WHERE [Type] = 1
GROUP BY LEFT([FQN], CHARINDEX(':', [FQN] + ':') - 1) ORDER BY [Label];
-- SyncProviderDetails
SELECT COUNT(*) AS [SecurityProviders] FROM [HostServer].[SecurityProvider];
-- OAuthServiceInstances
SELECT COUNT(*) AS [OAuthResources] FROM [Authorization].[OAuthResource];
-- ServiceTypeSummary
SELECT COUNT(*) AS [ServiceTypes] FROM [HostServer].[ServiceType];
-- CloudReadyInstances
SELECT COUNT(*) AS [ServiceInstances] FROM [SmartBroker].[ServiceInstance];
-- ServiceInstanceSummary
SELECT [ID] FROM [SmartBroker].[ServiceInstance] ORDER BY [ID];
-- SmartObjectCloudMap
SELECT COUNT(*) AS [Forms] FROM [Form].[Form];
-- SmartObjectSummary
SELECT COUNT(*) AS [Views] FROM [Form].[View];
-- SmartObjectControlSummary
SELECT [SourceTypeID], COUNT(*) AS [ViewSources] FROM [Form].[ViewSource] GROUP BY [SourceTypeID];
-- ControlCloudSupport
SELECT COUNT(*) AS [StyleProfiles] FROM [Form].[StyleProfile];
-- FormComponentCloudMap
SELECT COUNT(*) AS [Areas] FROM [Form].[Area];
-- FormViewCount
SELECT (SELECT COUNT(*) FROM [Form].[Form]) AS [Forms], (SELECT COUNT(*) FROM [Form].[View]) AS [Views];
-- WorkflowDesignSummary
SELECT COUNT(*) AS [ProcessSets] FROM [Server].[ProcSet];
-- WorkflowTypeCount
SELECT COUNT(*) AS [ProcessSetTypes] FROM [ServerLog].[ProcSetType];
-- ActiveWorkflowStats
SELECT [Status], COUNT(*) AS [Instances] FROM [ServerLog].[ProcInst] WHERE [Status] IN (0, 1, 2) GROUP BY [Status];
-- CompletedWorkflowStats
SELECT COUNT(*) AS [Instances] FROM [ServerLog].[ProcInst] WHERE [Status] = 3;
-- OAuthClientIdUsage
SELECT [ResourceAudience], COUNT(*) AS [Tokens] FROM [Authorization].[OAuthToken] GROUP BY [ResourceAudience];
