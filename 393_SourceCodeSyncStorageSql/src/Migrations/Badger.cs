/*
 * Moves the older Badger and link storage onto the SyncEngine schema by sending raw T-SQL through
 * MigrationBuilder.Sql, with one private helper for each database object. Up first records the
 * legacy script names in [dbo].[SchemaVersions]. It then drops and recreates the Badger procedures
 * and table types so that they read and write the SyncEngine Identity, IdentityLink,
 * IdentityProperty and ProviderInstance tables. Next it copies provider rows and moves the link
 * tables out of the [Identity] schema, and finally it drops that schema's old procedures and
 * types. Every statement is queued on the same MigrationBuilder and runs in the order Up issues
 * it, and several steps rely on that order.
 */
namespace SourceCode.Sync.Storage.Sql.Migrations
{
	using System;
	using Microsoft.EntityFrameworkCore.Infrastructure;
	using Microsoft.EntityFrameworkCore.Migrations;

	[DbContext(typeof(SyncEngineContext))]
	[Migration("20180913142928_Badger")]
	public partial class Badger : Migration
	{
		/// <summary>
		/// The order of calls matters. ErrorRethrow must exist before the CATCH blocks that EXEC it
		/// can run. The three table types must be recreated before BulkInstructionUpdate, because
		/// CREATE PROCEDURE fails when a table-valued parameter type does not exist. The procedures
		/// are dropped before their types, because SQL Server will not drop a type that a procedure
		/// parameter still references. Each Sql call passes false for suppressTransaction, so the
		/// statements run inside the migration's transaction.
		/// </summary>
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// The schema has to exist before the CREATE TABLE, TYPE and PROCEDURE statements below
			// can name [Badger].
			migrationBuilder.EnsureSchema("Badger");

			// This bookkeeping runs before any object changes. Each script name is inserted only
			// when it is missing, so running Up again adds no duplicate rows.
			this.EnsureBadgerSchemaVersions(migrationBuilder);

			// These drops come before the matching CREATE PROCEDURE calls below, which would fail
			// on a name that already exists. They also have to come before the type drops, because
			// BulkInstructionUpdate declares all three Badger types as parameters.
			migrationBuilder.DropProcedure("Badger", "BulkInstructionUpdate");
			migrationBuilder.DropProcedure("Badger", "RemoveIdentities");
			migrationBuilder.DropProcedure("Badger", "ErrorRethrow");
			migrationBuilder.DropProcedure("Badger", "GetOrAddRegisteredInstance");
			migrationBuilder.DropProcedure("Badger", "SetRegisteredInstanceSyncState");

			// A table type can be dropped only after no procedure uses it as a parameter, which is
			// why these drops follow the procedure drops above.
			Common.DropTypeIfExist("[Badger].[IdentityInstructionBatch]", migrationBuilder);
			Common.DropTypeIfExist("[Badger].[LinkInstructionBatch]", migrationBuilder);
			Common.DropTypeIfExist("[Badger].[PropertyInstructionBatch]", migrationBuilder);

			// This is created first because BulkInstructionUpdate and RemoveIdentities call it
			// from their CATCH blocks to re-raise errors.
			this.CreateErrorRethrowProcedure(migrationBuilder);
			// The table is guarded by OBJECT_ID, so an existing RegisteredInstance table and its
			// rows stay as they are. GetOrAddRegisteredInstance, created next, reads and inserts
			// into this table.
			this.EnsureBadgerRegisteredInstanceTable(migrationBuilder);
			this.CreateGetOrAddRegisteredInstanceProcedure(migrationBuilder);
			// SyncStatus holds the rows that SetRegisteredInstanceSyncState upserts, so it is
			// ensured just before that procedure is created.
			this.EnsureBadgerSyncStatusTable(migrationBuilder);
			this.CreateSetRegisteredInstanceSyncStateProcedure(migrationBuilder);
			// All three types must exist before CreateBulkInstructionUpdateProcedure, whose
			// parameters are declared READONLY with these types.
			this.CreateIdentityInstructionBatchType(migrationBuilder);
			this.CreateLinkInstructionBatchType(migrationBuilder);
			this.CreatePropertyInstructionBatchType(migrationBuilder);
			this.CreateBulkInstructionUpdateProcedure(migrationBuilder);
			this.CreateRemoveIdentitiesProcedure(migrationBuilder);
			// This reads [Identity].[BadgerLinkProvider] together with the SyncEngine ProviderType
			// and Provider rows. It only inserts ProviderInstance rows and does not drop the
			// source table.
			this.EnsureBadgerLinkProvidersInSyncEngineProviderInstances(migrationBuilder);
			// Each rename only happens when the [Identity] table still exists, so running it
			// against a database without the link tables does nothing.
			this.RenameBadgerLinkSyncStatusTable(migrationBuilder);
			this.RenameBadgerLinkKeyTable(migrationBuilder);

			// The old [Identity] procedures are removed only after the table moves above. Their
			// table types are dropped after them, because a type that a procedure still references
			// cannot be dropped.
			migrationBuilder.DropProcedure("Identity", "BadgerLinkGetSyncStatus");
			migrationBuilder.DropProcedure("Identity", "BadgerLinkUpdateSyncStatus");
			migrationBuilder.DropProcedure("Identity", "BadgerLinkUpdateProviders");
			migrationBuilder.DropProcedure("Identity", "BadgerLinkSaveIdentities");
			migrationBuilder.DropProcedure("Identity", "BadgerLinkSaveMembers");
			migrationBuilder.DropProcedure("Identity", "BadgerLinkUpdateProperties");

			Common.DropTypeIfExist("[Identity].[BadgerLinkProviderBatch]", migrationBuilder);
			Common.DropTypeIfExist("[Identity].[BadgerLinkIdentityBatch]", migrationBuilder);
			Common.DropTypeIfExist("[Identity].[BadgerLinkMigrateBadger]", migrationBuilder);
			Common.DropTypeIfExist("[Identity].[BadgerLinkPropertyBatch]", migrationBuilder);
			Common.DropTypeIfExist("[Identity].[BadgerLinkMembershipBatch]", migrationBuilder);
		}

		/// <summary>
		/// Down makes no changes. Reverting this migration leaves the Badger objects,
		/// SchemaVersions rows and moved tables in place.
		/// </summary>
		protected override void Down(MigrationBuilder migrationBuilder)
		{
		}

		/// <summary>
		/// This creates [dbo].[SchemaVersions] only when OBJECT_ID finds no such table, and then
		/// adds one row for each legacy script name. The names are written exactly as given, and
		/// some have no .sql suffix.
		/// </summary>
		private void EnsureBadgerSchemaVersions(MigrationBuilder migrationBuilder)
		{
			// In the table, Id is an IDENTITY starting at 1, ScriptName allows 255 characters and
			// Applied stores a datetime.
			migrationBuilder.Sql(
				"IF OBJECT_ID(N'[dbo].[SchemaVersions]') IS NULL" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"    CREATE TABLE [dbo].[SchemaVersions] (" + Environment.NewLine +
				"	    [Id] [int] IDENTITY(1, 1) NOT NULL" + Environment.NewLine +
				"	    ,[ScriptName] [nvarchar](255) NOT NULL" + Environment.NewLine +
				"	    ,[Applied] [datetime] NOT NULL" + Environment.NewLine +
				"	    ,CONSTRAINT [PK_SchemaVersions_Id] PRIMARY KEY CLUSTERED ([Id] ASC)" + Environment.NewLine +
				"	    )" + Environment.NewLine +
				"END",
				false);

			// Original Badger script entries
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.160912120100_CreateUser.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.160912120132_CreateSchema.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.160913134641_CreateTables.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.160913134645_CreateTypes.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.160913134700_CreateStoredProcedures.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170127122722_InjectPropertyMapping.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170502103757_ExtendRegisteredInstance.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170505152228_UpdateIdentityStatusConstraints.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170515144750_AlterBulkInstructionUpdate.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170605075237_HOLDLOCK.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170629105629_IndexesForETL.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.170822120100_CreateStoredProcedures.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("SourceCode.Badger.Storage.Sql.Scripts.171024120100_AlterBulkInstructionUpdate.sql", migrationBuilder);

			// Link database script entries
			this.EnsureSchemaVersionsScriptEntry("180123120050_AlterSyncStateTable.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180123120100_AlterIdentityTable.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180202090200_CreateQueryStoredProcedures.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180222203800_AlterIdentityTable.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180423134400_AlterGetIdentitiesStoredProcedure.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180711090000_AlterRemoveIdentitiesStoredProcedure.sql", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180903215600_AlterIdentityBatchTvp", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180911214000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("180917204400_AlterGetIdentitiesSproc_AddIdentityIndexes", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("181002140000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("181011120000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("181022170000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("181115210000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("181218120000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("190116120000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("190121100000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("190401100000_AlterBulkInstructionUpdate", migrationBuilder);
			this.EnsureSchemaVersionsScriptEntry("190411124000_SE_IdentityInstructionBatch", migrationBuilder);
		}

		/// <summary>
		/// The row is inserted only when no row already has exactly this ScriptName, which makes
		/// repeated runs harmless. Applied takes GETDATE(), the server's local time rather than
		/// UTC. The name is concatenated directly into the two string literals of the batch.
		/// </summary>
		private void EnsureSchemaVersionsScriptEntry(string scriptName, MigrationBuilder migrationBuilder)
		{
			migrationBuilder.Sql(
				"IF NOT EXISTS (" + Environment.NewLine +
				"		SELECT [ID]" + Environment.NewLine +
				"		FROM [dbo].[SchemaVersions]" + Environment.NewLine +
				@"		WHERE [ScriptName] = '" + scriptName + "'" + Environment.NewLine +
				"		)" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"	INSERT INTO [dbo].[SchemaVersions] (" + Environment.NewLine +
				"		[ScriptName]" + Environment.NewLine +
				"		,[Applied]" + Environment.NewLine +
				"		)" + Environment.NewLine +
				"	VALUES (" + Environment.NewLine +
				"		'" + scriptName + "'" + Environment.NewLine +
				"		,GETDATE()" + Environment.NewLine +
				"		)" + Environment.NewLine +
				"END",
				false);
		}

		private void CreateErrorRethrowProcedure(MigrationBuilder migrationBuilder)
		{
			// The re-raised error keeps the original severity but always has state 1. ISNULL puts
			// '-' in place of the procedure name when the error came from an ad-hoc batch.
			migrationBuilder.Sql(
			@"
				CREATE PROCEDURE [Badger].[ErrorRethrow]
				AS
				BEGIN
					SET NOCOUNT ON;

					-- Return if there is no error information to retrieve.
					IF ERROR_NUMBER() IS NULL
						RETURN;

					-- Declare variables for error-handling information
					DECLARE
						@ErrorMessage    NVARCHAR(4000),
						@ErrorNumber     INT,
						@ErrorSeverity   INT,
						@ErrorState      INT,
						@ErrorLine       INT,
						@ErrorProcedure  NVARCHAR(200);

					-- Assign variables to error-handling functions that
					-- capture information for RAISERROR.
					SELECT
						@ErrorNumber = ERROR_NUMBER(),
						@ErrorSeverity = ERROR_SEVERITY(),
						@ErrorState = ERROR_STATE(),
						@ErrorLine = ERROR_LINE(),
						@ErrorProcedure = ISNULL(ERROR_PROCEDURE(), '-');

					-- Build the message string that will contain original
					-- error information.
					IF @ErrorNumber = 50000
						SELECT @ErrorMessage = ERROR_MESSAGE();
					ELSE
						SELECT @ErrorMessage = N'Error %d, Level %d, State %d, Procedure %s, Line %d' + ERROR_MESSAGE();

					-- Raise an error: msg_str parameter of RAISERROR will contain
					-- the original error information.
					RAISERROR
					(
						@ErrorMessage,
						@ErrorSeverity,
						1,
						@ErrorNumber,    -- parameter: original error number.
						@ErrorSeverity,  -- parameter: original error severity.
						@ErrorState,     -- parameter: original error state.
						@ErrorProcedure, -- parameter: original error procedure name.
						@ErrorLine       -- parameter: original error line number.
					);

					SET NOCOUNT OFF;
				END;",
			false);
		}

		/// <summary>
		/// This creates [Badger].[RegisteredInstance] only when it is absent. Its ID is an IDENTITY
		/// column that GetOrAddRegisteredInstance returns through SCOPE_IDENTITY. LastModified is a
		/// ROWVERSION, so SQL Server changes it on every insert and update.
		/// </summary>
		private void EnsureBadgerRegisteredInstanceTable(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.Sql(
				"IF OBJECT_ID(N'[Badger].[RegisteredInstance]') IS NULL" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"    CREATE TABLE [Badger].[RegisteredInstance]" + Environment.NewLine +
				"    (" + Environment.NewLine +
				"	    [ID]\t\t\t\t    INT IDENTITY(1,1) NOT NULL," + Environment.NewLine +
				"	    [ProviderName]\t\t    NVARCHAR(20) NOT NULL," + Environment.NewLine +
				"	    [ProviderType]\t\t    TINYINT NOT NULL," + Environment.NewLine +
				"	    [Name]\t\t\t\t    NVARCHAR(50) NOT NULL," + Environment.NewLine +
				"	    [Status]\t\t\t\tTINYINT NOT NULL," + Environment.NewLine +
				"	    [LastModifiedDateUtc]\tDATETIME NOT NULL," + Environment.NewLine +
				"	    [LastModified]\t\t\tROWVERSION NOT NULL" + Environment.NewLine +
				"    );" + Environment.NewLine +
				"END",
				false);
		}

		private void CreateGetOrAddRegisteredInstanceProcedure(MigrationBuilder migrationBuilder)
		{
			// When a SELECT assignment matches no row, it leaves @ID as it was passed in. An
			// insert therefore happens only when the caller passes NULL or 0, and NULL is the
			// default. The lookup reads with READCOMMITTED.
			migrationBuilder.Sql(
				@"
				CREATE PROCEDURE [Badger].[GetOrAddRegisteredInstance]
				(
					@ProviderName	NVARCHAR(20),
					@ProviderType	TINYINT,
					@Name			NVARCHAR(50),
					@ID				INT = NULL OUTPUT
				)
				AS
				BEGIN
					SET NOCOUNT ON;
					SET XACT_ABORT ON;

					DECLARE @LastModifiedDateUtc DATETIME = GETUTCDATE();

					SELECT
						@ID = [ID]
					FROM
						[Badger].[RegisteredInstance] WITH (READCOMMITTED)
					WHERE
						[ProviderName] = @ProviderName
						AND [Name] = @Name;

					IF (@ID = 0 OR @ID IS NULL)
					BEGIN
						INSERT INTO [Badger].[RegisteredInstance]
						(
							[ProviderName],
							[ProviderType],
							[Name],
							[Status],
							[LastModifiedDateUtc]
						)
						VALUES
						(
							@ProviderName,
							@ProviderType,
							@Name,
							0, -- Enabled
							@LastModifiedDateUtc
						);

						SET @ID = SCOPE_IDENTITY();
					END;
				END;",
				false);
		}

		/// <summary>
		/// SyncStatus keeps the sync state text for each RegisteredInstanceID. The table is created
		/// only when absent, and NVARCHAR(MAX) NULL allows state of any length or none.
		/// </summary>
		private void EnsureBadgerSyncStatusTable(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.Sql(
				"IF OBJECT_ID(N'[Badger].[SyncStatus]') IS NULL" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"    CREATE TABLE [Badger].[SyncStatus]" + Environment.NewLine +
				"    (" + Environment.NewLine +
				"	    [RegisteredInstanceID]\tINT NOT NULL," + Environment.NewLine +
				"	    [SyncState]\t\t\t\tNVARCHAR(MAX) NULL," + Environment.NewLine +
				"	    [LastModifiedDateUtc]\tDATETIME NOT NULL," + Environment.NewLine +
				"	    [LastModified]\t\t\tROWVERSION NOT NULL" + Environment.NewLine +
				"    );" + Environment.NewLine +
				"END",
				false);
		}

		private void CreateSetRegisteredInstanceSyncStateProcedure(MigrationBuilder migrationBuilder)
		{
			// Passing NULL, which is the default for @SyncState, stores NULL rather than keeping
			// the earlier state. The timestamp is taken once as UTC, so the insert branch and the
			// update branch write the same value.
			migrationBuilder.Sql(
				"CREATE PROCEDURE [Badger].[SetRegisteredInstanceSyncState] (" + Environment.NewLine +
				"	@ID INT" + Environment.NewLine +
				"	,@SyncState NVARCHAR(MAX) = NULL" + Environment.NewLine +
				"	)" + Environment.NewLine +
				"AS" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"	SET NOCOUNT ON;" + Environment.NewLine +
				"	SET XACT_ABORT ON;" + Environment.NewLine +
				Environment.NewLine +
				"	DECLARE @LastModifiedDateUtc DATETIME = GETUTCDATE();" + Environment.NewLine +
				Environment.NewLine +
				"	MERGE [Badger].[SyncStatus] WITH (ROWLOCK) AS target" + Environment.NewLine +
				"	USING (" + Environment.NewLine +
				"		SELECT @ID AS [ID]" + Environment.NewLine +
				"			,@SyncState AS [SyncState]" + Environment.NewLine +
				"		) AS source" + Environment.NewLine +
				"		ON target.[RegisteredInstanceID] = source.[ID]" + Environment.NewLine +
				"	WHEN NOT MATCHED BY TARGET" + Environment.NewLine +
				"		THEN" + Environment.NewLine +
				"			INSERT (" + Environment.NewLine +
				"				[RegisteredInstanceID]" + Environment.NewLine +
				"				,[SyncState]" + Environment.NewLine +
				"				,[LastModifiedDateUtc]" + Environment.NewLine +
				"				)" + Environment.NewLine +
				"			VALUES (" + Environment.NewLine +
				"				source.[ID]" + Environment.NewLine +
				"				,source.[SyncState]" + Environment.NewLine +
				"				,@LastModifiedDateUtc" + Environment.NewLine +
				"				)" + Environment.NewLine +
				"	WHEN MATCHED" + Environment.NewLine +
				"		THEN" + Environment.NewLine +
				"			UPDATE" + Environment.NewLine +
				"			SET target.[SyncState] = source.[SyncState]" + Environment.NewLine +
				"				,target.[LastModifiedDateUtc] = @LastModifiedDateUtc;" + Environment.NewLine +
				"END;",
				false);
		}

		private void CreateIdentityInstructionBatchType(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.Sql(
				@"CREATE TYPE [Badger].[IdentityInstructionBatch] AS TABLE(
					[Key] [nvarchar](200) NULL,
					[HashKey] [bigint] NOT NULL,
					[Status] [tinyint] NOT NULL,
					[Type] [tinyint] NOT NULL,
					[Name] [nvarchar](200) NOT NULL,
					[DisplayName] [nvarchar](200) NOT NULL,
					[Description] [nvarchar](255) NOT NULL,
					[Email] [nvarchar](200) NOT NULL,
					[Manager] [nvarchar](200) NOT NULL,
					[ManagerHashKey] [bigint] NULL
				)",
				false);
		}

		private void CreateLinkInstructionBatchType(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.Sql(
				@"CREATE TYPE [Badger].[LinkInstructionBatch] AS TABLE(
					[SourceHashKey] [bigint] NOT NULL,
					[TargetHashKey] [bigint] NOT NULL,
					[Type] [tinyint] NOT NULL,
					[SyncOperation] [tinyint] NOT NULL
				)",
				false);
		}

		private void CreatePropertyInstructionBatchType(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.Sql(
				@"CREATE TYPE [Badger].[PropertyInstructionBatch] AS TABLE(
					[HashKey] [bigint] NOT NULL,
					[Name] [nvarchar](256) NOT NULL,
					[Value] [nvarchar](512) NULL,
					[PropertyType] [tinyint] NOT NULL,
					[CoreProperty] [tinyint] NOT NULL,
					[SyncOperation] [tinyint] NOT NULL
				)",
				false);
		}

		private void CreateBulkInstructionUpdateProcedure(MigrationBuilder migrationBuilder)
		{
			// When the provider is 'spo', Type is 3 and Name contains no '|', IdentifierNamePart
			// gets a leading backslash; for example, 'Owners' becomes '\Owners'. Replacing links
			// sets Type to 1 and recomputes Enabled on every stored link with that SourceHashKey.
			// Merged links are inserted with Type 1. Replacing properties deletes every stored
			// property of that HashKey, and only merge rows add values back. Identities inserted
			// in this batch refresh LastModifiedDateOffset on any identity whose ManagerHashKey
			// points to them. The batch ends by saving @SyncState and LastSyncDateOffset on the
			// instance.
			migrationBuilder.Sql(
				"CREATE PROCEDURE [Badger].[BulkInstructionUpdate] (" + Environment.NewLine +
				"	@Identities [Badger].[IdentityInstructionBatch] READONLY" + Environment.NewLine +
				"	,@Properties [Badger].[PropertyInstructionBatch] READONLY" + Environment.NewLine +
				"	,@Links [Badger].[LinkInstructionBatch] READONLY" + Environment.NewLine +
				"	,@ProviderName NVARCHAR(20)" + Environment.NewLine +
				"	,@ProviderType TINYINT" + Environment.NewLine +
				"	,@ProviderInstanceName NVARCHAR(50)" + Environment.NewLine +
				"	,@SyncState NVARCHAR(MAX) = NULL)" + Environment.NewLine +
				"AS" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"	SET NOCOUNT ON;" + Environment.NewLine +
				"	SET XACT_ABORT ON;" + Environment.NewLine +
				Environment.NewLine +
				"	DECLARE @UseAmbientTran INT = @@TRANCOUNT;" + Environment.NewLine +
				Environment.NewLine +
				"	BEGIN TRY" + Environment.NewLine +
				"		IF (@UseAmbientTran = 0) BEGIN TRANSACTION;-- Create local transaction if no transaction exists." + Environment.NewLine +
				Environment.NewLine +
				"		DECLARE @LastModifiedDateOffset DATETIMEOFFSET = SYSDATETIMEOFFSET();" + Environment.NewLine +
				"		DECLARE @ProviderInstanceID INT = (SELECT [PI].[ID]" + Environment.NewLine +
				"										FROM [SyncEngine].[ProviderInstance] AS [PI]" + Environment.NewLine +
				"										INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]" + Environment.NewLine +
				"											AND [P].[Name] = CASE WHEN @ProviderName = 'spo' THEN 'SP' ELSE @ProviderName END" + Environment.NewLine +
				"											AND [P].[Enabled] = 1" + Environment.NewLine +
				"										WHERE [PI].[Name] = CASE WHEN @ProviderInstanceName = 'aad' THEN '' ELSE @ProviderInstanceName END" + Environment.NewLine +
				"											AND [PI].[Enabled] = 1);" + Environment.NewLine +
				Environment.NewLine +
				"		IF (@ProviderInstanceID IS NULL OR @ProviderInstanceID = 0)" + Environment.NewLine +
				"		BEGIN" + Environment.NewLine +
				"			RAISERROR (N'RegisteredInstanceNotFound,%d', 15, 1, @ProviderInstanceID);" + Environment.NewLine +
				"		END" + Environment.NewLine +
				Environment.NewLine +
				"		DECLARE @Changes TABLE ([Action] VARCHAR(20), [HashKey] BIGINT);" + Environment.NewLine +
				Environment.NewLine +
				"        -- Merge identities" + Environment.NewLine +
				"		WITH [seIdentities] AS" + Environment.NewLine +
				"		(" + Environment.NewLine +
				"			SELECT " + Environment.NewLine +
				"				 [Key]" + Environment.NewLine +
				"				,[HashKey]" + Environment.NewLine +
				"				,[Status]" + Environment.NewLine +
				"				,[Type]" + Environment.NewLine +
				"				,[IdentifierNamePart] = CASE" + Environment.NewLine +
				"					WHEN @ProviderName = 'spo' AND [Type] = 3 AND [Name] NOT LIKE '%|%'" + Environment.NewLine +
				"						THEN CASE" + Environment.NewLine +
				"							WHEN LEFT([Name], 1) = '\\'" + Environment.NewLine +
				"								THEN [Name]" + Environment.NewLine +
				"							ELSE CONCAT('\\', [Name])" + Environment.NewLine +
				"							END" + Environment.NewLine +
				"					ELSE [Name]" + Environment.NewLine +
				"					END" + Environment.NewLine +
				"				,[Name]" + Environment.NewLine +
				"				,[DisplayName]" + Environment.NewLine +
				"				,[Description]" + Environment.NewLine +
				"				,[Email]" + Environment.NewLine +
				"				,[ManagerHashKey]" + Environment.NewLine +
				"			FROM @Identities" + Environment.NewLine +
				"		)" + Environment.NewLine +
				"		MERGE " + Environment.NewLine +
				"            [SyncEngine].[Identity] WITH (HOLDLOCK) AS target" + Environment.NewLine +
				"		USING " + Environment.NewLine +
				"            [seIdentities] AS source" + Environment.NewLine +
				"			ON target.[HashKey] = source.[HashKey]" + Environment.NewLine +
				"			AND target.[ProviderInstanceID] = @ProviderInstanceID" + Environment.NewLine +
				"		WHEN NOT MATCHED BY TARGET" + Environment.NewLine +
				"			THEN INSERT (" + Environment.NewLine +
				"					[ProviderInstanceID]" + Environment.NewLine +
				"					,[Key]" + Environment.NewLine +
				"					,[HashKey]" + Environment.NewLine +
				"					,[Type]" + Environment.NewLine +
				"					,[Status]" + Environment.NewLine +
				"					,[IdentifierNamePart]" + Environment.NewLine +
				"					,[Name]" + Environment.NewLine +
				"					,[DisplayName]" + Environment.NewLine +
				"					,[Description]" + Environment.NewLine +
				"					,[Email]" + Environment.NewLine +
				"					,[ManagerHashKey]" + Environment.NewLine +
				"					,[LastModifiedDateOffset])" + Environment.NewLine +
				"				VALUES (" + Environment.NewLine +
				"					@ProviderInstanceID" + Environment.NewLine +
				"					,source.[Key]" + Environment.NewLine +
				"					,source.[HashKey]" + Environment.NewLine +
				"					,source.[Type]" + Environment.NewLine +
				"					,CASE WHEN source.[Status] = 0 THEN 1 ELSE source.[Status] END -- Assume 'Enabled' for new Identities if the Status is set to 'None'." + Environment.NewLine +
				"					,source.[IdentifierNamePart]" + Environment.NewLine +
				"					,source.[Name]" + Environment.NewLine +
				"					,source.[DisplayName]" + Environment.NewLine +
				"					,source.[Description]" + Environment.NewLine +
				"					,source.[Email]" + Environment.NewLine +
				"					,source.[ManagerHashKey]" + Environment.NewLine +
				"					,@LastModifiedDateOffset)" + Environment.NewLine +
				"		WHEN MATCHED" + Environment.NewLine +
				"				AND (	-- Check for an actual change before updating" + Environment.NewLine +
				"						(target.[Status] <> source.[Status] AND source.[Status] <> 0) OR" + Environment.NewLine +
				"						(target.[IdentifierNamePart] <> source.[IdentifierNamePart] AND source.[IdentifierNamePart] <> '') OR" + Environment.NewLine +
				"						(target.[Name] <> source.[Name] AND source.[Name] <> '') OR" + Environment.NewLine +
				"						(target.[DisplayName] <> source.[DisplayName] AND source.[DisplayName] <> '') OR" + Environment.NewLine +
				"						(target.[Description] <> source.[Description] AND source.[Description] <> '') OR" + Environment.NewLine +
				"						(target.[Email] <> source.[Email] AND source.[Email] <> '') OR" + Environment.NewLine +
				"						(target.[ManagerHashKey] <> source.[ManagerHashKey] AND source.[ManagerHashKey] <> '') " + Environment.NewLine +
				"					)" + Environment.NewLine +
				"			THEN UPDATE" + Environment.NewLine +
				"				SET target.[Status] = CASE " + Environment.NewLine +
				"						WHEN source.[Status] <> 0 THEN source.[Status] -- Do not update Status if it is set to 'None'" + Environment.NewLine +
				"						ELSE target.[Status] END" + Environment.NewLine +
				"					,target.[IdentifierNamePart] = CASE " + Environment.NewLine +
				"						WHEN source.[IdentifierNamePart] = '' THEN target.[IdentifierNamePart]" + Environment.NewLine +
				"						ELSE source.[IdentifierNamePart] END" + Environment.NewLine +
				"					,target.[Name] = CASE " + Environment.NewLine +
				"						WHEN source.[Name] = '' THEN target.[Name]" + Environment.NewLine +
				"						ELSE source.[Name] END" + Environment.NewLine +
				"					,target.[DisplayName] = CASE " + Environment.NewLine +
				"						WHEN source.[DisplayName] = '' THEN target.[DisplayName]" + Environment.NewLine +
				"						ELSE source.[DisplayName] END" + Environment.NewLine +
				"					,target.[Description] = CASE " + Environment.NewLine +
				"						WHEN source.[Description] = '' THEN target.[Description]" + Environment.NewLine +
				"						ELSE source.[Description] END" + Environment.NewLine +
				"					,target.[Email] = CASE " + Environment.NewLine +
				"						WHEN source.[Email] = '' THEN target.[Email]" + Environment.NewLine +
				"						ELSE source.[Email]" + Environment.NewLine +
				"					END" + Environment.NewLine +
				"					,target.[ManagerHashKey] = CASE " + Environment.NewLine +
				"						WHEN source.[ManagerHashKey] = '' THEN target.[ManagerHashKey]" + Environment.NewLine +
				"						ELSE source.[ManagerHashKey] END" + Environment.NewLine +
				"					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset " + Environment.NewLine +
				"        OUTPUT " + Environment.NewLine +
				"            $action, inserted.[HashKey] " + Environment.NewLine +
				"        INTO " + Environment.NewLine +
				"            @Changes;" + Environment.NewLine +
				Environment.NewLine +
				"		-- Replace Links" + Environment.NewLine +
				"		UPDATE [IL]" + Environment.NewLine +
				"		WITH (ROWLOCK)" + Environment.NewLine +
				Environment.NewLine +
				"		SET [IL].[Type] = 1" + Environment.NewLine +
				"			,[IL].[Enabled] = CASE WHEN [L].[Type] IN (1, 2) THEN 1 ELSE 0 END" + Environment.NewLine +
				"		FROM @Links AS [L]" + Environment.NewLine +
				"		INNER JOIN [SyncEngine].[IdentityLink] AS [IL] WITH (ROWLOCK) ON [IL].[SourceHashKey] = [L].[SourceHashKey]" + Environment.NewLine +
				"			AND [IL].[ProviderInstanceID] = @ProviderInstanceID" + Environment.NewLine +
				"		WHERE [L].[SyncOperation] = 1 -- Replace" + Environment.NewLine +
				Environment.NewLine +
				"		-- Merge Links" + Environment.NewLine +
				"		MERGE [SyncEngine].[IdentityLink] WITH (HOLDLOCK) AS target" + Environment.NewLine +
				"		USING @Links AS source" + Environment.NewLine +
				"			ON target.[SourceHashKey] = source.[SourceHashKey]" + Environment.NewLine +
				"				AND target.[TargetHashKey] = source.[TargetHashKey]" + Environment.NewLine +
				"				AND target.[ProviderInstanceID] = @ProviderInstanceID" + Environment.NewLine +
				"		WHEN NOT MATCHED BY TARGET" + Environment.NewLine +
				"			AND source.[SyncOperation] IN (0) -- Merge" + Environment.NewLine +
				"			THEN INSERT (" + Environment.NewLine +
				"					[ProviderInstanceID]" + Environment.NewLine +
				"					,[SourceHashKey]" + Environment.NewLine +
				"					,[TargetHashKey]" + Environment.NewLine +
				"					,[Type]" + Environment.NewLine +
				"					,[Enabled]" + Environment.NewLine +
				"					,[LastModifiedDateOffset])" + Environment.NewLine +
				"				VALUES (" + Environment.NewLine +
				"					@ProviderInstanceID" + Environment.NewLine +
				"					,source.[SourceHashKey]" + Environment.NewLine +
				"					,source.[TargetHashKey]" + Environment.NewLine +
				"					,1" + Environment.NewLine +
				"					,CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END" + Environment.NewLine +
				"					,@LastModifiedDateOffset)" + Environment.NewLine +
				"		WHEN MATCHED" + Environment.NewLine +
				"			AND source.[SyncOperation] IN (0) -- Merge" + Environment.NewLine +
				"			AND (target.[Type] <> source.[Type]" + Environment.NewLine +
				"				OR target.[Enabled] <> (CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END))" + Environment.NewLine +
				"			THEN UPDATE" + Environment.NewLine +
				"				SET target.[LastModifiedDateOffset] = @LastModifiedDateOffset" + Environment.NewLine +
				"					,target.[Type] = source.[Type]" + Environment.NewLine +
				"					,target.[Enabled] = CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END;" + Environment.NewLine +
				Environment.NewLine +
				"		-- Replace Properties" + Environment.NewLine +
				"		DELETE [IP]" + Environment.NewLine +
				"		WITH (ROWLOCK)" + Environment.NewLine +
				"		FROM @Properties AS [P]" + Environment.NewLine +
				"		INNER JOIN [SyncEngine].[IdentityProperty] AS [IP] WITH (ROWLOCK) ON [IP].[HashKey] = [P].[HashKey]" + Environment.NewLine +
				"			AND [IP].[ProviderInstanceID] = @ProviderInstanceID" + Environment.NewLine +
				"		WHERE [P].[SyncOperation] = 1 -- Replace" + Environment.NewLine +
				Environment.NewLine +
				"		-- Merge Properties" + Environment.NewLine +
				"		MERGE [SyncEngine].[IdentityProperty] WITH (HOLDLOCK) AS target" + Environment.NewLine +
				"		USING @Properties AS source" + Environment.NewLine +
				"			ON target.[HashKey] = source.[HashKey]" + Environment.NewLine +
				"				AND target.[Name] = source.[Name]" + Environment.NewLine +
				"				AND target.[ProviderInstanceID] = @ProviderInstanceID" + Environment.NewLine +
				"		WHEN NOT MATCHED BY TARGET" + Environment.NewLine +
				"			AND source.[SyncOperation] IN (0) -- Merge" + Environment.NewLine +
				"			THEN INSERT (" + Environment.NewLine +
				"					[ProviderInstanceID]" + Environment.NewLine +
				"					,[HashKey]" + Environment.NewLine +
				"					,[Name]" + Environment.NewLine +
				"					,[Value]" + Environment.NewLine +
				"					,[PropertyTypeID]" + Environment.NewLine +
				"					,[CoreProperty]" + Environment.NewLine +
				"					,[LastModifiedDateOffset])" + Environment.NewLine +
				"				VALUES (" + Environment.NewLine +
				"					@ProviderInstanceID" + Environment.NewLine +
				"					,source.[HashKey]" + Environment.NewLine +
				"					,CASE WHEN source.[Name] = 'Badger|LoginName' THEN 'K2Sync|SPLoginName' ELSE source.[Name] END" + Environment.NewLine +
				"					,source.[Value]" + Environment.NewLine +
				"					,source.[PropertyType]" + Environment.NewLine +
				"					,source.[CoreProperty]" + Environment.NewLine +
				"					,@LastModifiedDateOffset)" + Environment.NewLine +
				"		WHEN MATCHED" + Environment.NewLine +
				"			AND source.[SyncOperation] IN (0) -- Merge" + Environment.NewLine +
				"			THEN UPDATE" + Environment.NewLine +
				"				SET target.[Value] = source.[Value]" + Environment.NewLine +
				"					,target.[PropertyTypeID] = source.[PropertyType]" + Environment.NewLine +
				"					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset" + Environment.NewLine +
				"		WHEN MATCHED" + Environment.NewLine +
				"			AND source.[SyncOperation] IN (2) -- Delete" + Environment.NewLine +
				"			THEN DELETE;" + Environment.NewLine +
				Environment.NewLine +
				"        -- Force update managed by" + Environment.NewLine +
				"        UPDATE " + Environment.NewLine +
				"			[T] WITH (ROWLOCK)" + Environment.NewLine +
				"		SET" + Environment.NewLine +
				"			[T].[LastModifiedDateOffset] = @LastModifiedDateOffset " + Environment.NewLine +
				"		FROM " + Environment.NewLine +
				"			@Changes AS [I]" + Environment.NewLine +
				"		INNER JOIN" + Environment.NewLine +
				"			 [SyncEngine].[Identity] AS [T] WITH (ROWLOCK)" + Environment.NewLine +
				"			 ON	[T].[ManagerHashKey] = [I].[HashKey]" + Environment.NewLine +
				"		WHERE" + Environment.NewLine +
				"			[Action] = 'INSERT'; -- See http://www.sqlservercentral.com/articles/T-SQL/156901/" + Environment.NewLine +
				Environment.NewLine +
				"		-- Set ProviderInstance sync state" + Environment.NewLine +
				"		UPDATE [SyncEngine].[ProviderInstance]" + Environment.NewLine +
				"		SET [SyncState] = @SyncState" + Environment.NewLine +
				"			,[LastSyncDateOffset] = @LastModifiedDateOffset" + Environment.NewLine +
				"		WHERE [ID] = @ProviderInstanceID;" + Environment.NewLine +
				Environment.NewLine +
				"		IF (@UseAmbientTran = 0)" + Environment.NewLine +
				"			COMMIT;-- Commit locally created transaction" + Environment.NewLine +
				"	END TRY" + Environment.NewLine +
				Environment.NewLine +
				"	BEGIN CATCH" + Environment.NewLine +
				"		-- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction" + Environment.NewLine +
				"		IF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;" + Environment.NewLine +
				Environment.NewLine +
				"		EXEC [Badger].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;" + Environment.NewLine +
				"	END CATCH" + Environment.NewLine +
				"END;",
				false);
		}

		/// <summary>
		/// RemoveIdentities clears one provider instance, resolving it with the same name mapping
		/// and the same not-found error as BulkInstructionUpdate. It deletes the instance's
		/// IdentityProperty, IdentityLink and Identity rows, then sets Enabled to 0 on the
		/// ProviderInstance rather than deleting it. Because the lookup requires Enabled = 1, a
		/// second call for the same instance raises RegisteredInstanceNotFound.
		/// </summary>
		private void CreateRemoveIdentitiesProcedure(MigrationBuilder migrationBuilder)
		{
			// When the caller already has a transaction open, the procedure neither commits nor
			// rolls back and leaves that to the caller. Otherwise it commits its own transaction,
			// or rolls it back in CATCH before ErrorRethrow re-raises the error.
			migrationBuilder.Sql(
				"CREATE PROCEDURE [Badger].[RemoveIdentities] (" + Environment.NewLine +
				"	@ProviderName NVARCHAR(20)" + Environment.NewLine +
				"	,@ProviderType TINYINT = NULL" + Environment.NewLine +
				"	,@ProviderInstanceName NVARCHAR(50)" + Environment.NewLine +
				"	)" + Environment.NewLine +
				"AS" + Environment.NewLine +
				"BEGIN" + Environment.NewLine +
				"	SET NOCOUNT ON;" + Environment.NewLine +
				"	SET XACT_ABORT ON;" + Environment.NewLine +
				Environment.NewLine +
				"	DECLARE @UseAmbientTran INT = @@TRANCOUNT;" + Environment.NewLine +
				Environment.NewLine +
				"	BEGIN TRY" + Environment.NewLine +
				"		IF (@UseAmbientTran = 0) BEGIN TRANSACTION; -- Create local transaction if no transaction exists." + Environment.NewLine +
				Environment.NewLine +
				"		DECLARE @ProviderInstanceID INT = (SELECT [PI].[ID]" + Environment.NewLine +
				"										FROM [SyncEngine].[ProviderInstance] AS [PI]" + Environment.NewLine +
				"										INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]" + Environment.NewLine +
				"											AND [P].[Name] = CASE WHEN @ProviderName = 'spo' THEN 'SP' ELSE @ProviderName END" + Environment.NewLine +
				"											AND [P].[Enabled] = 1" + Environment.NewLine +
				"										WHERE [PI].[Name] = CASE WHEN @ProviderInstanceName = 'aad' THEN '' ELSE @ProviderInstanceName END" + Environment.NewLine +
				"											AND [PI].[Enabled] = 1);" + Environment.NewLine +
				Environment.NewLine +
				"		IF (@ProviderInstanceID IS NULL OR @ProviderInstanceID = 0)" + Environment.NewLine +
				"		BEGIN" + Environment.NewLine +
				"			RAISERROR(N'RegisteredInstanceNotFound,%d', 15, 1, @ProviderInstanceID);" + Environment.NewLine +
				"		END" + Environment.NewLine +
				Environment.NewLine +
				"		DELETE FROM [SyncEngine].[IdentityProperty] WITH (ROWLOCK)" + Environment.NewLine +
				"		WHERE [ProviderInstanceID] = @ProviderInstanceID;" + Environment.NewLine +
				Environment.NewLine +
				"		DELETE FROM [SyncEngine].[IdentityLink] WITH (ROWLOCK)" + Environment.NewLine +
				"		WHERE [ProviderInstanceID] = @ProviderInstanceID;" + Environment.NewLine +
				Environment.NewLine +
				"		DELETE FROM [SyncEngine].[Identity] WITH (ROWLOCK)" + Environment.NewLine +
				"		WHERE [ProviderInstanceID] = @ProviderInstanceID;" + Environment.NewLine +
				Environment.NewLine +
				"		UPDATE [SyncEngine].[ProviderInstance] WITH (ROWLOCK)" + Environment.NewLine +
				"		SET [Enabled] = 0 -- Deleted" + Environment.NewLine +
				"		WHERE [ID] = @ProviderInstanceID;" + Environment.NewLine +
				Environment.NewLine +
				"		IF (@UseAmbientTran = 0) COMMIT; -- Commit locally created transaction" + Environment.NewLine +
				"	END TRY" + Environment.NewLine +
				"	BEGIN CATCH" + Environment.NewLine +
				"		-- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction" + Environment.NewLine +
				"		IF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;" + Environment.NewLine +
				"		EXEC [Badger].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;" + Environment.NewLine +
				"	END CATCH" + Environment.NewLine +
				"END;",
				false);
		}

		/// <summary>
		/// This adds a SyncEngine ProviderInstance for each row in [Identity].[BadgerLinkProvider]
		/// whose Label is 'SPO' or 'AAD' and whose provider type has an enabled Provider. Any other
		/// Label makes the CASE return NULL, so the inner join drops that row.
		/// </summary>
		private void EnsureBadgerLinkProvidersInSyncEngineProviderInstances(MigrationBuilder migrationBuilder)
		{
			// The Domain 'aad' becomes the empty instance name, which matches the 'aad' mapping in
			// BulkInstructionUpdate and RemoveIdentities. Only the first 50 characters of the
			// stored Name are compared. Enabled is part of the match, so a stored row that differs
			// only in Enabled counts as unmatched and a new row is inserted. New rows get
			// SyncIntervalMinutes 0.
			migrationBuilder.Sql(
				@"IF OBJECT_ID(N'[Identity].[BadgerLinkProvider]') IS NOT NULL
                                    BEGIN
								        WITH [ProviderInstances] (
									        [ProviderID]
									        ,[ProviderInstanceName]
									        ,[Enabled]
									        )
								        AS (
									        SELECT [P].[ID]
										        ,CASE 
											        WHEN [BLP].[Domain] = 'aad'
												        THEN ''
											        ELSE [BLP].[Domain]
											        END
										        ,[BLP].[Enabled]
									        FROM [Identity].[BadgerLinkProvider] AS [BLP]
									        INNER JOIN [SyncEngine].[ProviderType] AS [PT] ON [PT].[Type] = CASE [BLP].[Label]
											        WHEN 'SPO'
												        THEN 'SharePoint'
											        WHEN 'AAD'
												        THEN 'AzureAD'
											        END
									        INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ProviderTypeID] = [PT].[ID]
										        AND [P].[Enabled] = 1
									        )
								        MERGE [SyncEngine].[ProviderInstance] AS target
								        USING [ProviderInstances] AS source
									        ON target.[ProviderID] = source.[ProviderID]
										        AND LEFT(target.[Name], 50) = source.[ProviderInstanceName]
										        AND target.[Enabled] = source.[Enabled]
								        WHEN NOT MATCHED
									        THEN
										        INSERT (
											        [ProviderID]
											        ,[Name]
											        ,[Enabled]
											        ,[SyncIntervalMinutes]
											        )
										        VALUES (
											        source.[ProviderID]
											        ,source.[ProviderInstanceName]
											        ,source.[Enabled]
											        ,0
											        );
                                    END;",
				false);
		}

		/// <summary>
		/// When the [Identity] table exists, this drops the current SyncEngine table, renames the
		/// [Identity] table and moves it into SyncEngine, so that its rows replace the dropped
		/// ones. The drop comes first because ALTER SCHEMA TRANSFER fails when the target schema
		/// already holds an object with that name. Afterwards an empty table with the old name and
		/// layout is created again in [Identity].
		/// </summary>
		private void RenameBadgerLinkSyncStatusTable(MigrationBuilder migrationBuilder)
		{
			// The primary key is moved along with the table and then renamed to a SyncEngine name.
			// The recreated [Identity] table reuses the original constraint name,
			// PK_Identity_BadgerLinkSyncStatus.
			migrationBuilder.Sql(
				@"IF OBJECT_ID(N'[Identity].[BadgerLinkSyncStatus]') IS NOT NULL
							        BEGIN
									        DROP TABLE [SyncEngine].[IdentityLinkSyncStatus];
									        EXEC sp_rename '[Identity].[BadgerLinkSyncStatus]', 'IdentityLinkSyncStatus';
									        ALTER SCHEMA SyncEngine TRANSFER [Identity].[IdentityLinkSyncStatus];
                                            EXEC sp_rename '[SyncEngine].[IdentityLinkSyncStatus].PK_Identity_BadgerLinkSyncStatus', 'PK_SyncEngine_IdentityLinkSyncStatus';
									        CREATE TABLE [Identity].[BadgerLinkSyncStatus] (
										        [ID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [PK_Identity_BadgerLinkSyncStatus] PRIMARY KEY CLUSTERED ([ID])
										        ,[Interval] INT NOT NULL
										        ,[SyncState] VARBINARY(8) NULL --ROWVERSION
										        ,[ServerID] INT NOT NULL
										        ,[SourceCommandTimeout] INT NOT NULL
										        ,[BatchSize] INT NOT NULL
										        ,[TargetCommandTimeout] INT NOT NULL);
							        END;",
				false);
		}

		/// <summary>
		/// This follows the same sequence as the sync status move: drop the SyncEngine table,
		/// rename the [Identity] table and transfer it, then rename the moved primary key and
		/// unique index. The data ends up in [SyncEngine].[IdentityLinkKey].
		/// </summary>
		private void RenameBadgerLinkKeyTable(MigrationBuilder migrationBuilder)
		{
			// The empty [Identity].[BadgerLinkKey] is rebuilt with its original constraint and
			// index names. These names are free again in [Identity] because the moved objects now
			// belong to SyncEngine and were renamed.
			migrationBuilder.Sql(
				@"IF OBJECT_ID(N'[Identity].[BadgerLinkKey]') IS NOT NULL
							        BEGIN
										DROP TABLE [SyncEngine].[IdentityLinkKey];
										EXEC sp_rename '[Identity].[BadgerLinkKey]', 'IdentityLinkKey';
										ALTER SCHEMA SyncEngine TRANSFER [Identity].[IdentityLinkKey];
										EXEC sp_rename '[SyncEngine].[IdentityLinkKey].PK_Identity_BadgerLinkKey','PK_SyncEngine_IdentityLinkKey';
										EXEC sp_rename '[SyncEngine].[IdentityLinkKey].IX_Identity_BadgerLinkKey_ProviderInstanceID_HashKey_FQN_Type','IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_FQN_Type';
										-- Create BadgerLinkKey table
										CREATE TABLE [Identity].[BadgerLinkKey] (
											[ProviderInstanceID] INT NOT NULL
											,[HashKey] BIGINT NOT NULL
											,[FQN] NVARCHAR(448) NOT NULL
											,[Type] TINYINT NOT NULL
											,[Duplicate] BIT NOT NULL
											,[SyncState] VARBINARY(8) NOT NULL
											,CONSTRAINT [PK_Identity_BadgerLinkKey] PRIMARY KEY CLUSTERED (
												[ProviderInstanceID]
												,[HashKey]));
										CREATE UNIQUE NONCLUSTERED INDEX [IX_Identity_BadgerLinkKey_ProviderInstanceID_HashKey_FQN_Type] ON [Identity].[BadgerLinkKey] (
											[ProviderInstanceID]
											,[HashKey]
											,[FQN]
											,[Type]) INCLUDE ([Duplicate]);
							        END;",
				false);
		}
	}
}
