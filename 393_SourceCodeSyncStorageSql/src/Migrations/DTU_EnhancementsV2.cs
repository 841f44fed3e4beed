/*
 * An Entity Framework Core schema migration for the SyncEngine schema. Up drops
 * IdentityLinkSyncStatus and renames most indexes to an IX_SyncEngine_<Table>_<Columns> form. It
 * also narrows IdentityProperty.Value to 512 characters, re-creates the
 * ProviderInstanceRuntimeConfig primary key under a differently cased name, adds the
 * _IdentityAudit and RepositoryConfig tables with new lookup indexes, and then rewrites five
 * stored procedures through raw SQL. Down reverses the table, key, index and column changes in
 * mirrored order. BuildTargetModel records the entity model as it stands after Up. Four of the
 * rewritten procedures share a block that reads RepositoryConfig and returns a resource-usage
 * sample through output parameters.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace SourceCode.Sync.Storage.Sql.Migrations
{
    /// <summary>
    /// Binds this migration to SyncEngineContext. The Migration attribute's ID is what EF Core
    /// records in its migrations history table, and EF Core sorts those IDs to order migrations.
    /// </summary>
    [DbContext(typeof(SyncEngineContext))]
    [Migration("20181114105420_DTU_EnhancementsV2")]
    public class DTU_EnhancementsV2 : Migration
    {
        /// <summary>
        /// Builds the upgrade migration DDL/DML.
        /// </summary>
        /// <param name="migrationBuilder">Migration builder.</param>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // IdentityLinkSyncStatus is dropped together with its rows. Down re-creates it with
            // the same columns and key but empty, so data removed here does not come back on a
            // downgrade.
            migrationBuilder.DropTable(
                name: "IdentityLinkSyncStatus",
                schema: "SyncEngine");

            // The key is dropped here and re-added later in Up as
            // PK_ProviderInstanceRuntimeConfig. Only the casing of the constraint name changes; ID
            // stays the key column. The drop must come first because a table cannot hold two
            // primary keys.
            migrationBuilder.DropPrimaryKey(
                name: "PK_providerInstanceRuntimeConfig",
                table: "ProviderInstanceRuntimeConfig",
                schema: "SyncEngine");

            // Removes the index on IdentityProperty.Name without a replacement. After this
            // migration the model keeps only the PropertyTypeId index on this table, besides its
            // primary key.
            migrationBuilder.DropIndex(
                name: "IX_IdentityProperty_Name",
                table: "IdentityProperty",
                schema: "SyncEngine");

            // The single-column ProviderInstanceID index gives way to the composite
            // (ProviderInstanceID, HashKey, Type) index created later in Up. That index leads with
            // the same column, so lookups by instance can still seek on it.
            migrationBuilder.DropIndex(
                name: "IX_Identity_ProviderInstanceID",
                table: "Identity",
                schema: "SyncEngine");

            // Replaced later in Up by two indexes: one on HashKey alone, and the composite one
            // that puts ProviderInstanceID first, matching the procedures' joins on instance plus
            // hash key.
            migrationBuilder.DropIndex(
                name: "IX_Identity_HashKey_Type",
                table: "Identity",
                schema: "SyncEngine");

            // RenameIndex changes only the name, never the columns. Each new name set here is the
            // same string that BuildTargetModel passes to HasName for that index.
            migrationBuilder.RenameIndex(
                name: "IX_RunHistory_ProviderInstanceID",
                schema: "SyncEngine",
                table: "RunHistory",
                newName: "IX_SyncEngine_RunHistory_ProviderInstanceId");

            // This index covers TargetProviderObjectPropertyID, the column on which the model
            // declares the mapping's relationship to ProviderObjectProperty. GetMembership's MLM
            // step joins on it.
            migrationBuilder.RenameIndex(
                name: "IX_ProviderObjectPropertyMapping_TargetProviderObjectPropertyID",
                schema: "SyncEngine",
                table: "ProviderObjectPropertyMapping",
                newName: "IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

            // The trailing ID becomes Id in the new name. Down restores the former casing exactly.
            migrationBuilder.RenameIndex(
                name: "IX_ProviderObjectProperty_ProviderObjectPropertyTypeID",
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                newName: "IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

            // Same pattern as the other renames: only the name gains the SyncEngine_ segment and
            // an Id suffix, and the index on ProviderObjectID is otherwise untouched.
            migrationBuilder.RenameIndex(
                name: "IX_ProviderObjectProperty_ProviderObjectID",
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                newName: "IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

            // Index on ProviderObject.ProviderTypeID. GetMembership joins Provider to
            // ProviderObject on this column to work out which object names belong to which
            // provider.
            migrationBuilder.RenameIndex(
                name: "IX_ProviderObject_ProviderTypeID",
                schema: "SyncEngine",
                table: "ProviderObject",
                newName: "IX_SyncEngine_ProviderObject_ProviderTypeId");

            // Unlike the neighbouring renames, the new name keeps the upper-case ProviderID
            // suffix. This matches the HasName value the target model declares for this index.
            migrationBuilder.RenameIndex(
                name: "IX_ProviderInstance_ProviderID",
                schema: "SyncEngine",
                table: "ProviderInstance",
                newName: "IX_SyncEngine_ProviderInstance_ProviderID");

            // The unique index on (ProviderTypeID, Name) gets a name that refers to its own table,
            // Provider. Its uniqueness rule stays as it is: two providers of one type cannot share
            // a name.
            migrationBuilder.RenameIndex(
                name: "UX_SyncEngine_ProviderType_ProviderTypeID_Name",
                schema: "SyncEngine",
                table: "Provider",
                newName: "UX_SyncEngine_Provider_TypeId_Name");

            // Index on IdentityProperty.PropertyTypeId. It backs the foreign key to
            // ProviderObjectPropertyType declared in the target model.
            migrationBuilder.RenameIndex(
                name: "IX_IdentityProperty_PropertyTypeId",
                schema: "SyncEngine",
                table: "IdentityProperty",
                newName: "IX_SyncEngine_IdentityProperty_PropertyTypeId");

            // Halves the limit from 1024 to 512 characters. SQL Server rejects the change if any
            // stored value is longer, so existing data must already fit. BulkInstructionUpdate now
            // writes LEFT(Value, 512), keeping new input within this limit.
            migrationBuilder.AlterColumn<string>(
                name: "Value",
                schema: "SyncEngine",
                table: "IdentityProperty",
                maxLength: 512,
                nullable: true,
                oldClrType: typeof(string),
                oldMaxLength: 1024,
                oldNullable: true);

            // Re-adds the key on ID under its new name. Between the earlier DropPrimaryKey and
            // this call the table has no primary key, so both must run in this order within the
            // migration.
            migrationBuilder.AddPrimaryKey(
                name: "PK_ProviderInstanceRuntimeConfig",
                table: "ProviderInstanceRuntimeConfig",
                column: "ID",
                schema: "SyncEngine");

            // _IdentityAudit holds resource samples: DTU end time, DTU percentage, a task name of
            // up to 256 characters, a row count and a timestamp. None of the procedures altered
            // here insert into it; they only hand the sample back through output parameters.
            migrationBuilder.CreateTable(
                name: "_IdentityAudit",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<int>(nullable: false)
                        .Annotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn),
                    DTUEndTime = table.Column<DateTime>(nullable: false),
                    TimeStamp = table.Column<DateTime>(nullable: false),
                    DTUPercentage = table.Column<decimal>(nullable: false),
                    Task = table.Column<string>(maxLength: 256, nullable: true),
                    RowCount = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // ID is an IDENTITY column, so each inserted audit row gets the next integer
                    // key without the caller supplying one.
                    table.PrimaryKey("PK_IdentityAudit", x => x.ID);
                });

            // RepositoryConfig is a string key/value store grouped under a GUID. The altered
            // procedures read one row from it, picked by a fixed ID and ConfigKey 'EnableAudit',
            // and sample DTU usage only when its value is the string 'true'.
            migrationBuilder.CreateTable(
                name: "RepositoryConfig",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<Guid>(nullable: false),
                    ConfigKey = table.Column<string>(maxLength: 50, nullable: false),
                    ConfigValue = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The composite key (ID, ConfigKey) allows one value per key within each GUID
                    // group. Inserting the same pair twice fails instead of overwriting.
                    table.PrimaryKey("PK_RepositoryConfig", x => new { x.ID, x.ConfigKey });
                });

            // Adds a composite (ID, ProviderID) index next to the existing ProviderID-only index
            // on ProviderInstance.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_ProviderInstance_ID_ProviderID",
                schema: "SyncEngine",
                table: "ProviderInstance",
                columns: new[] { "ID", "ProviderID" });

            // Lets joins on IdentityLinkKey by instance and hash key also filter on Type from the
            // index. SaveMembers and SaveIdentities look keys up by (ProviderInstanceID, HashKey).
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_Type",
                schema: "SyncEngine",
                table: "IdentityLinkKey",
                columns: new[] { "ProviderInstanceID", "HashKey", "Type" });

            // LastModified on IdentityLink is a rowversion. This index lets GetMembership seek to
            // rows above its @Start watermark and read them in LastModified order.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_IdentityLink_LastModified",
                schema: "SyncEngine",
                table: "IdentityLink",
                column: "LastModified");

            // Index on HashKey alone, for lookups that match an identity by hash without knowing
            // its provider instance.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_Identity_HashKey",
                schema: "SyncEngine",
                table: "Identity",
                column: "HashKey");

            // Serves GetIdentities' paging: WHERE LastModified > @Start ORDER BY LastModified can
            // read forward from the watermark instead of sorting the table.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_Identity_LastModified",
                schema: "SyncEngine",
                table: "Identity",
                column: "LastModified");

            // Matches how BulkInstructionUpdate merges identities (HashKey within one
            // ProviderInstanceID) and how GetMembership joins Identity on instance, hash key and
            // type.
            migrationBuilder.CreateIndex(
                name: "IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type",
                schema: "SyncEngine",
                table: "Identity",
                columns: new[] { "ProviderInstanceID", "HashKey", "Type" });

            // The procedure rewrites run after every table and index change, so RepositoryConfig,
            // which four of them query, already exists. Each uses ALTER PROCEDURE, so the
            // procedure must already exist in the database or the statement fails.
            AlterBulkInstructionUpdateProcedure(migrationBuilder);
            // Rewrites the identity paging read and adds the optional DTU sample to it.
            AlterGetIdentitiesProcedure(migrationBuilder);
            // Rewrites the membership read, which can redirect link members to identities in
            // mapped instances.
            AlterGetMembershipProcedure(migrationBuilder);
            // Rewrites the identity save into the [Identity] schema, including rename and
            // duplicate handling.
            AlterSaveIdentitiesProcedure(migrationBuilder);
            // Rewrites the membership save. It resolves hash keys through IdentityLinkKey, so it
            // relies on keys written by SaveIdentities.
            AlterSaveMembersProcedure(migrationBuilder);
        }

        /// <summary>
        /// Builds the downgrade migration DDL/DML.
        /// </summary>
        /// <param name="migrationBuilder">Migration builder.</param>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down first drops the two tables Up created, discarding any audit samples and
            // configuration rows stored since.
            migrationBuilder.DropTable(
                name: "_IdentityAudit",
                schema: "SyncEngine");

            // Dropping RepositoryConfig leaves the procedures' EnableAudit lookup with no table to
            // read.
            migrationBuilder.DropTable(
                name: "RepositoryConfig",
                schema: "SyncEngine");

            // Drops the key under its new name, so it can be re-added under the old casing later
            // in Down.
            migrationBuilder.DropPrimaryKey(
                name: "PK_ProviderInstanceRuntimeConfig",
                table: "ProviderInstanceRuntimeConfig",
                schema: "SyncEngine");

            // Removes the composite (ID, ProviderID) index that Up added to ProviderInstance.
            migrationBuilder.DropIndex(
                name: "IX_SyncEngine_ProviderInstance_ID_ProviderID",
                schema: "SyncEngine",
                table: "ProviderInstance");

            // Removes the IdentityLinkKey lookup index created in Up; the table's primary key is
            // untouched.
            migrationBuilder.DropIndex(
                name: "IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_Type",
                schema: "SyncEngine",
                table: "IdentityLinkKey");

            // Drops the rowversion index on IdentityLink that Up added for GetMembership's paging.
            migrationBuilder.DropIndex(
                name: "IX_SyncEngine_IdentityLink_LastModified",
                schema: "SyncEngine",
                table: "IdentityLink");

            // Drops the HashKey-only index on Identity.
            migrationBuilder.DropIndex(
                name: "IX_SyncEngine_Identity_HashKey",
                schema: "SyncEngine",
                table: "Identity");

            // Drops the rowversion index on Identity used by GetIdentities' paging.
            migrationBuilder.DropIndex(
                name: "IX_SyncEngine_Identity_LastModified",
                schema: "SyncEngine",
                table: "Identity");

            // Drops the composite instance/hash/type index on Identity. The older indexes it
            // replaced are re-created at the end of Down.
            migrationBuilder.DropIndex(
                name: "IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type",
                schema: "SyncEngine",
                table: "Identity");

            // Each rename here is the exact inverse of one in Up, restoring the earlier name and
            // casing.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_RunHistory_ProviderInstanceId",
                schema: "SyncEngine",
                table: "RunHistory",
                newName: "IX_RunHistory_ProviderInstanceID");

            // Restores the former mapping index name with its upper-case ID suffix.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId",
                schema: "SyncEngine",
                table: "ProviderObjectPropertyMapping",
                newName: "IX_ProviderObjectPropertyMapping_TargetProviderObjectPropertyID");

            // Restores the former name of the property-type index on ProviderObjectProperty.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId",
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                newName: "IX_ProviderObjectProperty_ProviderObjectPropertyTypeID");

            // Restores the former name of the ProviderObjectID index.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_ProviderObjectProperty_ProviderObjectId",
                schema: "SyncEngine",
                table: "ProviderObjectProperty",
                newName: "IX_ProviderObjectProperty_ProviderObjectID");

            // Restores the former name of the ProviderTypeID index on ProviderObject.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_ProviderObject_ProviderTypeId",
                schema: "SyncEngine",
                table: "ProviderObject",
                newName: "IX_ProviderObject_ProviderTypeID");

            // Restores the name without the SyncEngine_ segment; the ProviderID casing is the same
            // in both directions.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_ProviderInstance_ProviderID",
                schema: "SyncEngine",
                table: "ProviderInstance",
                newName: "IX_ProviderInstance_ProviderID");

            // Puts back the unique index's earlier name, which mentions ProviderType although the
            // index is on Provider.
            migrationBuilder.RenameIndex(
                name: "UX_SyncEngine_Provider_TypeId_Name",
                schema: "SyncEngine",
                table: "Provider",
                newName: "UX_SyncEngine_ProviderType_ProviderTypeID_Name");

            // Restores the PropertyTypeId index's earlier name.
            migrationBuilder.RenameIndex(
                name: "IX_SyncEngine_IdentityProperty_PropertyTypeId",
                schema: "SyncEngine",
                table: "IdentityProperty",
                newName: "IX_IdentityProperty_PropertyTypeId");

            // Widens Value back to 1024 characters. No stored value can be cut, because Up limited
            // every value to 512.
            migrationBuilder.AlterColumn<string>(
                name: "Value",
                schema: "SyncEngine",
                table: "IdentityProperty",
                maxLength: 1024,
                nullable: true,
                oldClrType: typeof(string),
                oldMaxLength: 512,
                oldNullable: true);

            // Re-adds the key on ID under its lower-case-initial name; the preceding
            // DropPrimaryKey made room for it.
            migrationBuilder.AddPrimaryKey(
                name: "PK_providerInstanceRuntimeConfig",
                table: "ProviderInstanceRuntimeConfig",
                column: "ID",
                schema: "SyncEngine");

            // Re-creates IdentityLinkSyncStatus with its earlier column set and a GUID key. Its
            // rows were dropped in Up and are not restored.
            migrationBuilder.CreateTable(
                name: "IdentityLinkSyncStatus",
                schema: "SyncEngine",
                columns: table => new
                {
                    ID = table.Column<Guid>(nullable: false),
                    LastIdentityLinkID = table.Column<int>(nullable: false),
                    LastIdentityPropertyID = table.Column<int>(nullable: false),
                    LinkBookmark = table.Column<int>(nullable: false),
                    PropertyBookmark = table.Column<int>(nullable: false),
                    SyncState = table.Column<byte[]>(nullable: true),
                    SyncSummary = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Single-column GUID primary key, as before Up ran.
                    table.PrimaryKey("PK_IdentityLinkSyncStatus", x => x.ID);
                });

            // Re-creates the Name index on IdentityProperty that Up removed.
            migrationBuilder.CreateIndex(
                name: "IX_IdentityProperty_Name",
                schema: "SyncEngine",
                table: "IdentityProperty",
                column: "Name");

            // Re-creates the single-column ProviderInstanceID index on Identity.
            migrationBuilder.CreateIndex(
                name: "IX_Identity_ProviderInstanceID",
                schema: "SyncEngine",
                table: "Identity",
                column: "ProviderInstanceID");

            // Re-creates the (HashKey, Type) index on Identity, which has no ProviderInstanceID
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_Identity_HashKey_Type",
                schema: "SyncEngine",
                table: "Identity",
                columns: new[] { "HashKey", "Type" });
}

/// <summary>
/// Alters the Badger.BulkInstructionUpdate Procedure
/// </summary>
private void AlterBulkInstructionUpdateProcedure(MigrationBuilder migrationBuilder)
{
    // Applies one provider batch in one transaction, joining an ambient one if present. The
    // instance is found by name ('spo' becomes provider 'SP', instance 'aad' becomes '') or
    // RegisteredInstanceNotFound is raised. Identities merge on HashKey: empty strings and Status
    // 0 keep stored values, new rows with Status 0 get 1, and 'spo' Type 3 names without '|' gain
    // a leading backslash ('Sales' becomes '\Sales'). SyncOperation 1 resets links and deletes
    // properties per hash key, 0 upserts, and 2 deletes properties; values are cut to 512
    // characters. Identities whose manager was just inserted are touched so their rowversion
    // advances, and the instance's SyncState is saved last.
    migrationBuilder.Sql(@"ALTER PROCEDURE [Badger].[BulkInstructionUpdate] (
	@Identities [Badger].[IdentityInstructionBatch] READONLY
	,@Properties [Badger].[PropertyInstructionBatch] READONLY
	,@Links [Badger].[LinkInstructionBatch] READONLY
	,@ProviderName NVARCHAR(20)
	,@ProviderType TINYINT
	,@ProviderInstanceName NVARCHAR(255)
	,@SyncState NVARCHAR(MAX) = NULL)
AS
BEGIN
	SET NOCOUNT ON;
	SET XACT_ABORT ON;

	DECLARE @UseAmbientTran INT = @@TRANCOUNT;

	BEGIN TRY
		IF (@UseAmbientTran = 0) BEGIN TRANSACTION;-- Create local transaction if no transaction exists.

		DECLARE @LastModifiedDateOffset DATETIMEOFFSET = SYSDATETIMEOFFSET();
		DECLARE @ProviderInstanceID INT = (SELECT [PI].[ID]
											FROM [SyncEngine].[ProviderInstance] AS [PI]
											INNER JOIN [SyncEngine].[Provider] AS [P] ON [P].[ID] = [PI].[ProviderID]
												AND [P].[Name] = CASE WHEN @ProviderName = 'spo' THEN 'SP' ELSE @ProviderName END
												AND [P].[Enabled] = 1
											WHERE [PI].[Name] = CASE WHEN @ProviderInstanceName = 'aad' THEN '' ELSE @ProviderInstanceName END
												AND [PI].[Enabled] = 1);

		IF (@ProviderInstanceID IS NULL OR @ProviderInstanceID = 0)
		BEGIN
			RAISERROR (N'RegisteredInstanceNotFound,%d', 15, 1, @ProviderInstanceID);
		END

		DECLARE @Changes TABLE ([Action] VARCHAR(20), [HashKey] BIGINT);

        -- Merge identities
		WITH [seIdentities] AS
		(
			SELECT 
				 [Key]
				,[HashKey]
				,[Status]
				,[Type]
				,[IdentifierNamePart] = CASE
					WHEN @ProviderName = 'spo' AND [Type] = 3 AND [Name] NOT LIKE '%|%'
						THEN CASE
							WHEN LEFT([Name], 1) = '\'
								THEN [Name]
							ELSE CONCAT('\', [Name])
							END
					ELSE [Name]
					END
				,[Name]
				,[DisplayName]
				,[Description]
				,[Email]
				,[ManagerHashKey]
			FROM @Identities
		)
		MERGE 
            [SyncEngine].[Identity] WITH (HOLDLOCK) AS target
		USING 
            [seIdentities] AS source
			ON target.[HashKey] = source.[HashKey]
			AND target.[ProviderInstanceID] = @ProviderInstanceID
		WHEN NOT MATCHED BY TARGET
			THEN INSERT (
					[ProviderInstanceID]
					,[Key]
					,[HashKey]
					,[Type]
					,[Status]
					,[IdentifierNamePart]
					,[Name]
					,[DisplayName]
					,[Description]
					,[Email]
					,[ManagerHashKey]
					,[LastModifiedDateOffset])
				VALUES (
					@ProviderInstanceID
					,source.[Key]
					,source.[HashKey]
					,source.[Type]
					,CASE WHEN source.[Status] = 0 THEN 1 ELSE source.[Status] END -- Assume 'Enabled' for new Identities if the Status is set to 'None'.
					,source.[IdentifierNamePart]
					,source.[Name]
					,source.[DisplayName]
					,source.[Description]
					,source.[Email]
					,source.[ManagerHashKey]
					,@LastModifiedDateOffset)
		WHEN MATCHED
				AND (	-- Check for an actual change before updating
						(ISNULL(target.[Status], '') <> source.[Status] AND source.[Status] <> 0) OR
						(ISNULL(target.[IdentifierNamePart], '') <> source.[IdentifierNamePart] AND source.[IdentifierNamePart] <> '') OR
						(ISNULL(target.[Name], '') <> source.[Name] AND source.[Name] <> '') OR
						(ISNULL(target.[DisplayName], '') <> source.[DisplayName] AND source.[DisplayName] <> '') OR
						(ISNULL(target.[Description], '') <> source.[Description] AND source.[Description] <> '') OR
						(ISNULL(target.[Email], '') <> source.[Email] AND source.[Email] <> '') OR
						(ISNULL(target.[ManagerHashKey], '') <> source.[ManagerHashKey] AND source.[ManagerHashKey] <> '') OR
						source.[ManagerHashKey] IS NULL
					)
			THEN UPDATE
				SET target.[Status] = CASE 
						WHEN source.[Status] <> 0 THEN source.[Status] -- Do not update Status if it is set to 'None'
						ELSE target.[Status] END
					,target.[IdentifierNamePart] = CASE 
						WHEN source.[IdentifierNamePart] = '' THEN target.[IdentifierNamePart]
						ELSE source.[IdentifierNamePart] END
					,target.[Name] = CASE 
						WHEN source.[Name] = '' THEN target.[Name]
						ELSE source.[Name] END
					,target.[DisplayName] = CASE 
						WHEN source.[DisplayName] = '' THEN target.[DisplayName]
						ELSE source.[DisplayName] END
					,target.[Description] = CASE 
						WHEN source.[Description] = '' THEN target.[Description]
						ELSE source.[Description] END
					,target.[Email] = CASE 
						WHEN source.[Email] = '' THEN target.[Email]
						ELSE source.[Email]	END
					,target.[ManagerHashKey] = CASE 
						WHEN source.[ManagerHashKey] IS NULL THEN NULL
						WHEN source.[ManagerHashKey] = '' THEN target.[ManagerHashKey]
						ELSE source.[ManagerHashKey] END
					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset 
        OUTPUT 
            $action, inserted.[HashKey] 
        INTO 
            @Changes;

		-- Replace Links
		UPDATE [IL]
		WITH (ROWLOCK)

		SET [IL].[Type] = 1
			,[IL].[Enabled] = CASE WHEN [L].[Type] IN (1, 2) THEN 1 ELSE 0 END
		FROM @Links AS [L]
		INNER JOIN [SyncEngine].[IdentityLink] AS [IL] WITH (ROWLOCK) ON [IL].[SourceHashKey] = [L].[SourceHashKey]
			AND [IL].[ProviderInstanceID] = @ProviderInstanceID
		WHERE [L].[SyncOperation] = 1 -- Replace

		-- Merge Links
		MERGE [SyncEngine].[IdentityLink] WITH (HOLDLOCK) AS target
		USING @Links AS source
			ON target.[SourceHashKey] = source.[SourceHashKey]
				AND target.[TargetHashKey] = source.[TargetHashKey]
				AND target.[ProviderInstanceID] = @ProviderInstanceID
		WHEN NOT MATCHED BY TARGET
			AND source.[SyncOperation] IN (0) -- Merge
			THEN INSERT (
					[ProviderInstanceID]
					,[SourceHashKey]
					,[TargetHashKey]
					,[Type]
					,[Enabled]
					,[LastModifiedDateOffset])
				VALUES (
					@ProviderInstanceID
					,source.[SourceHashKey]
					,source.[TargetHashKey]
					,1
					,CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END
					,@LastModifiedDateOffset)
		WHEN MATCHED
			AND source.[SyncOperation] IN (0) -- Merge
			AND (target.[Type] <> source.[Type]
				OR target.[Enabled] <> (CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END))
			THEN UPDATE
				SET target.[LastModifiedDateOffset] = @LastModifiedDateOffset
					,target.[Type] = source.[Type]
					,target.[Enabled] = CASE WHEN source.[Type] IN (1, 2) THEN 1 ELSE 0 END;

		-- Replace Properties
		DELETE [IP]
		WITH (ROWLOCK)
		FROM @Properties AS [P]
		INNER JOIN [SyncEngine].[IdentityProperty] AS [IP] WITH (ROWLOCK) ON [IP].[HashKey] = [P].[HashKey]
			AND [IP].[ProviderInstanceID] = @ProviderInstanceID
		WHERE [P].[SyncOperation] = 1 -- Replace

		-- Merge Properties
		MERGE [SyncEngine].[IdentityProperty] WITH (HOLDLOCK) AS target
		USING @Properties AS source
			ON target.[HashKey] = source.[HashKey]
				AND target.[Name] = source.[Name]
				AND target.[ProviderInstanceID] = @ProviderInstanceID
		WHEN NOT MATCHED BY TARGET
			AND source.[SyncOperation] IN (0) -- Merge
			THEN INSERT (
					[ProviderInstanceID]
					,[HashKey]
					,[Name]
					,[Value]
					,[PropertyTypeID]
					,[CoreProperty]
					,[LastModifiedDateOffset])
				VALUES (
					@ProviderInstanceID
					,source.[HashKey]
					,CASE WHEN source.[Name] = 'Badger|LoginName' THEN 'K2Sync|SPLoginName' ELSE source.[Name] END
					,LEFT(source.[Value], 512)
					,source.[PropertyType]
					,source.[CoreProperty]
					,@LastModifiedDateOffset)
		WHEN MATCHED
			AND source.[SyncOperation] IN (0) -- Merge
			THEN UPDATE
				SET target.[Value] = LEFT(source.[Value], 512)
					,target.[PropertyTypeID] = source.[PropertyType]
					,target.[LastModifiedDateOffset] = @LastModifiedDateOffset
		WHEN MATCHED
			AND source.[SyncOperation] IN (2) -- Delete
			THEN DELETE;

        -- Force update managed by
        UPDATE 
			[T] WITH (ROWLOCK)
		SET
			[T].[LastModifiedDateOffset] = @LastModifiedDateOffset 
		FROM 
			@Changes AS [I]
		INNER JOIN
			 [SyncEngine].[Identity] AS [T] WITH (ROWLOCK)
			 ON	[T].[ManagerHashKey] = [I].[HashKey]
		WHERE
			[Action] = 'INSERT'; -- See http://www.sqlservercentral.com/articles/T-SQL/156901/

		-- Set ProviderInstance sync state
		UPDATE [SyncEngine].[ProviderInstance]
		SET [SyncState] = @SyncState
			,[LastSyncDateOffset] = @LastModifiedDateOffset
		WHERE [ID] = @ProviderInstanceID;

		IF (@UseAmbientTran = 0)
			COMMIT;-- Commit locally created transaction
	END TRY

	BEGIN CATCH
		-- Rollback current transaction when we have an Un-committable(-1) OR a Committable(1) local transaction
		IF (XACT_STATE() <> 0 AND @UseAmbientTran = 0) ROLLBACK;

		EXEC [Badger].[ErrorRethrow];-- Error handling. *NOTE: THROW statement is only supported for SQL2012 onwards;
	END CATCH
END;");
}

/// <summary>
/// Alters the SyncEngine.GetIdentities Procedure
/// </summary>
private void AlterGetIdentitiesProcedure(MigrationBuilder migrationBuilder)
{
    // Returns at most @BatchSize User (1) and Group (3) identities whose rowversion LastModified
    // is above @Start, in rowversion order, so a caller can page by passing the last row's
    // LastModified as the next @Start. The outputs are set only on Azure SQL Database
    // (EngineEdition 5) when the RepositoryConfig 'EnableAudit' value is 'true'. @DTUPercentage is
    // then the largest of the CPU, data IO and log-write percentages from
    // sys.dm_db_resource_stats; for example, 40, 72.5 and 10 give 72.5. A missing config row makes
    // the comparison NULL, which skips sampling.
    migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetIdentities]
    @Start ROWVERSION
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
		AND [LastModified] > @Start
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

/// <summary>
/// Alters the SyncEngine.GetMembership Procedure
/// </summary>
private void AlterGetMembershipProcedure(MigrationBuilder migrationBuilder)
{
    // Reads the next @BatchSize IdentityLink rows above @Start by rowversion (CTE L). MLM lists
    // every property mapping between provider instances, turning the object names User, Group and
    // Fsp into types 1, 3 and 6. S looks in a mapped target instance for identity properties whose
    // Value equals the member's mapped source property. The final select then reports that
    // instance and hash key as the link's target; links with no match keep their own through
    // ISNULL. OPTION (RECOMPILE) plans each call for its actual parameter values. The DTU sample
    // works as in GetIdentities.
    migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[GetMembership]
    @Start ROWVERSION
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
		WHERE [LastModified] > @Start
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
		WHERE
			[I].[Type] = [MLM].[TargetIdentityType]) 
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
END;");
}

/// <summary>
/// Alters the SyncEngine.SaveIdentities Procedure
/// </summary>
private void AlterSaveIdentitiesProcedure(MigrationBuilder migrationBuilder)
{
    // Upserts a batch into [Identity].[Identity], keyed by FQN and Type, for enabled instances
    // only; when a batch repeats an FQN and Type, the row with the highest SyncState wins.
    // IdentityLinkKey is upserted next, before the checks that compare it with Identity rows. A
    // key whose FQN and Type belong to another instance or hash is marked Duplicate. An Identity
    // row whose key now carries another FQN or Type is disabled as renamed, its memberships are
    // copied to the enabled identity with the new FQN (skipping self-links), and the old ones are
    // deleted. Batch identities listed as role members are then linked under their Type 2 role
    // identity.
    migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[SaveIdentities]
(
	@Identities	[SyncEngine].[IdentityBatch] READONLY
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
)
AS 
BEGIN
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

		/*
		Populate Key table for Property and Membership merging
		*/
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
					,[Duplicate]
					,[SyncState]
					)
				VALUES (
					[source].[ProviderInstanceID]
					,[source].[HashKey]
					,[source].[FQN]
					,[source].[Type]
					,0
					,[source].[SyncState]
					)
		WHEN MATCHED
			THEN
				UPDATE
				SET [target].[FQN] = [source].[FQN]
					,[target].[Type] = [source].[Type]
					,[target].[SyncState] = [source].[SyncState];

		/*
		Re-calc duplicates introduced in batch
		=> FQN match, Key mismatch = Duplicate
		*/
		UPDATE [K]
		WITH (ROWLOCK)

		SET [K].[Duplicate] = CASE 
				WHEN [I].[ID] IS NULL
					THEN 0
				ELSE 1
				END
		FROM @Identities AS [S]
		INNER JOIN [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) ON [K].[FQN] = [S].[FQN]
			AND [K].[Type] = [S].[Type]
		LEFT JOIN [Identity].[Identity] AS [I] WITH (READCOMMITTED) ON [I].[FQN] = [K].[FQN]
			AND [I].[Type] = [K].[Type]
			AND (
				[I].[ProviderInstanceID] <> [K].[ProviderInstanceID]
				OR [I].[HashKey] <> [K].[HashKey]
				);

		/*
		Disable renamed identities
		=> FQN mismatch, Key match = Renamed
		*/
		UPDATE [I]
		WITH (ROWLOCK)

		SET [I].[Enabled] = 0
			,[I].[LastModifiedUtc] = @LastModifiedUtc
		FROM @Identities AS [S]
		INNER JOIN [SyncEngine].[IdentityLinkKey] AS [K] WITH (READCOMMITTED) ON [K].[FQN] = [S].[FQN]
			AND [K].[Type] = [S].[Type]
		INNER JOIN [Identity].[Identity] AS [I] WITH (READCOMMITTED) ON [I].[ProviderInstanceID] = [K].[ProviderInstanceID]
			AND [I].[HashKey] = [K].[HashKey]
			AND (
				[I].[FQN] <> [K].[FQN]
				OR [I].[Type] <> [K].[Type]
				);

		/*
		Transfer renamed identity members to new container.
		If not found, delete.
		*/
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

		/*
		Transfer renamed identity links.
		Delete original links.
		*/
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
	END CATCH
END;");
}

/// <summary>
/// Alters the SyncEngine.SaveMembers Procedure
/// </summary>
private void AlterSaveMembersProcedure(MigrationBuilder migrationBuilder)
{
    // Translates each membership row from (instance, hash key) pairs into Identity IDs, going
    // through IdentityLinkKey to FQN and Type for both the container (source) and the member
    // (target). Only LinkType 1 rows count, self-links are dropped, and DISTINCT collapses
    // repeated rows. A pair missing from IdentityMember is inserted when Enabled is 1, and an
    // existing pair is deleted when Enabled is 0; any other case changes nothing. A row whose hash
    // key has no IdentityLinkKey entry drops out of the inner joins, so the keys written by
    // SaveIdentities must exist before a membership takes effect.
    migrationBuilder.Sql(@"ALTER PROCEDURE [SyncEngine].[SaveMembers]
(
	@Members	[SyncEngine].[MembershipBatch] READONLY
	,@DTUEndTime DATETIME OUTPUT
	,@DTUPercentage DECIMAL(5, 2) OUTPUT
)
AS 
BEGIN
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
	END CATCH
END;");
}
/// <summary>
/// Describes the whole entity model as it stands once Up has run. EF Core reads it as this
/// migration's target model; it issues no SQL against the database.
/// </summary>
protected override void BuildTargetModel(ModelBuilder modelBuilder)
{
    // Sets SyncEngine as the default schema. Integer keys marked ValueGeneratedOnAdd map to SQL
    // Server IDENTITY columns, and identifier names are limited to 128 characters.
    modelBuilder
        .HasDefaultSchema("SyncEngine")
        .HasAnnotation("ProductVersion", "2.1.2-rtm-30932")
        .HasAnnotation("Relational:MaxIdentifierLength", 128)
        .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

    // Identity rows have a surrogate ID, but BulkInstructionUpdate merges them on HashKey within
    // one ProviderInstanceID, not on ID.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
    {
        // ID is generated by the database on insert. The procedures never supply it and never join
        // on it.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // Description allows up to 1024 characters. An empty incoming value keeps the stored one
        // when BulkInstructionUpdate updates a row.
        b.Property<string>("Description")
            .HasMaxLength(1024);

        // DisplayName, Email, Key and Name are each capped at 200 characters.
        b.Property<string>("DisplayName")
            .HasMaxLength(200);

        b.Property<string>("Email")
            .HasMaxLength(200);

        // HashKey is a 64-bit value supplied by the batch, never generated here. Together with
        // ProviderInstanceID it identifies one provider identity.
        b.Property<long>("HashKey");

        // For 'spo' groups, BulkInstructionUpdate derives this from Name with a leading backslash;
        // otherwise it copies Name.
        b.Property<string>("IdentifierNamePart")
            .HasMaxLength(255);

        // Key, like Type, is written only when a row is inserted; the update branch of the
        // identity merge leaves both unchanged.
        b.Property<string>("Key")
            .HasMaxLength(200);

        // A rowversion: the server rewrites it on every insert or update. This lets GetIdentities
        // use it as a read watermark and lets the manager-touch step in BulkInstructionUpdate move
        // rows past that watermark.
        b.Property<byte[]>("LastModified")
            .IsConcurrencyToken()
            .ValueGeneratedOnAddOrUpdate();

        // BulkInstructionUpdate sets this from one SYSDATETIMEOFFSET value taken at the start of
        // each call, so every row changed in a call shares the same offset.
        b.Property<DateTimeOffset>("LastModifiedDateOffset");

        // Nullable. BulkInstructionUpdate stores NULL when the incoming ManagerHashKey is NULL,
        // and a NULL incoming value alone is enough to trigger an update.
        b.Property<long?>("ManagerHashKey");

        b.Property<string>("Name")
            .HasMaxLength(200);

        // Maps to ProviderInstanceID. The cascading foreign key is declared in the relationship
        // section at the end of the model.
        b.Property<int>("ProviderInstanceId")
            .HasColumnName("ProviderInstanceID");

        // Incoming Status 0 means 'leave as is' on update. On insert it is stored as 1.
        b.Property<byte>("Status");

        // GetIdentities returns only Types 1 and 3. GetMembership compares Type with the values it
        // derives from object names (1, 3, 6).
        b.Property<byte>("Type");

        // Primary key on the surrogate ID, named PK_Identity.
        b.HasKey("Id")
            .HasName("PK_Identity");

        // Declares under the same name the HashKey index that Up creates.
        b.HasIndex("HashKey")
            .HasName("IX_SyncEngine_Identity_HashKey");

        // Declares the rowversion index that Up creates for paging.
        b.HasIndex("LastModified")
            .HasName("IX_SyncEngine_Identity_LastModified");

        // Declares the composite (ProviderInstanceID, HashKey, Type) index that Up creates.
        b.HasIndex("ProviderInstanceId", "HashKey", "Type")
            .HasName("IX_SyncEngine_Identity_ProviderInstanceID_HashKey_Type");

        // Maps to SyncEngine.Identity. SaveIdentities and SaveMembers write a different table,
        // [Identity].[Identity], which this model does not map.
        b.ToTable("Identity");
    });

    // Audit table model, matching the columns created in Up. Its table name begins with an
    // underscore.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityAudit", b =>
    {
        // IDENTITY key, generated on insert.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // DTUEndTime and DTUPercentage mirror the procedures' output parameters of the same names.
        b.Property<DateTime>("DTUEndTime");

        // The procedures declare their output as DECIMAL(5, 2), so a sample such as 72.5 fits with
        // two decimals.
        b.Property<decimal>("DTUPercentage");

        // RowCount is a required integer with no default; any writer must supply it.
        b.Property<int>("RowCount");

        // Task is optional and limited to 256 characters.
        b.Property<string>("Task")
            .HasMaxLength(256);

        // TimeStamp is a plain DateTime, not a rowversion, so the database does not set it.
        b.Property<DateTime>("TimeStamp");

        // Key name as given in Up's CreateTable, without the leading underscore.
        b.HasKey("Id")
            .HasName("PK_IdentityAudit");

        // Binds the entity to the underscore-prefixed table name.
        b.ToTable("_IdentityAudit");
    });

    // IdentityLink stores one directed source-to-target link per instance, the same triple the
    // link MERGE in BulkInstructionUpdate matches on.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
    {
        // Maps to ProviderInstanceID; it is both part of the key and the cascading foreign key.
        b.Property<int>("ProviderInstanceId")
            .HasColumnName("ProviderInstanceID");

        // Source and target hash keys are provider values, not Identity IDs. GetMembership exposes
        // them as container and member.
        b.Property<long>("SourceHashKey");

        b.Property<long>("TargetHashKey");

        // Derived, not sent: BulkInstructionUpdate stores 1 when the link Type is 1 or 2 and 0
        // otherwise. For example, Type 3 gives Enabled 0.
        b.Property<bool>("Enabled");

        // Rowversion used by GetMembership as its read watermark.
        b.Property<byte[]>("LastModified")
            .IsConcurrencyToken()
            .ValueGeneratedOnAddOrUpdate();

        // Updated only when Type or the derived Enabled value actually changes, or when a new link
        // is inserted.
        b.Property<DateTimeOffset>("LastModifiedDateOffset");

        // A Replace operation resets Type to 1 on every existing link from the same source hash
        // key before the merge runs.
        b.Property<byte>("Type");

        // Composite primary key (ProviderInstanceID, SourceHashKey, TargetHashKey), so repeating a
        // pair within an instance updates the row instead of adding one.
        b.HasKey("ProviderInstanceId", "SourceHashKey", "TargetHashKey")
            .HasName("PK_IdentityLink");

        // Declares the rowversion index that Up creates on IdentityLink.
        b.HasIndex("LastModified")
            .HasName("IX_SyncEngine_IdentityLink_LastModified");

        // Maps to SyncEngine.IdentityLink.
        b.ToTable("IdentityLink");
    });

    // IdentityLinkKey maps a provider's (instance, hash key) to an FQN and Type. SaveIdentities
    // maintains it, and SaveMembers uses it to turn hash keys into Identity IDs.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
    {
        // Instance part of the key; a cascading foreign key to ProviderInstance.
        b.Property<int>("ProviderInstanceId")
            .HasColumnName("ProviderInstanceID");

        // Hash key as sent in the SaveIdentities batch.
        b.Property<long>("HashKey");

        // Set by SaveIdentities to 1 when an Identity row with the same FQN and Type belongs to
        // another instance or hash key, and back to 0 otherwise.
        b.Property<bool>("Duplicate");

        // Required and capped at 448 characters. It is the join column to [Identity].[Identity] in
        // both save procedures.
        b.Property<string>("FQN")
            .IsRequired()
            .HasMaxLength(448);

        // Required. SaveIdentities copies it from the batch and sorts batch rows by it, highest
        // first, to pick one row per FQN and Type.
        b.Property<byte[]>("SyncState")
            .IsRequired();

        // Type is copied alongside FQN, and every FQN join in the save procedures also matches on
        // Type.
        b.Property<byte>("Type");

        // Primary key (ProviderInstanceID, HashKey): one row per provider identity, the same pair
        // SaveIdentities merges on.
        b.HasKey("ProviderInstanceId", "HashKey")
            .HasName("PK_IdentityLinkKey");

        // Adds Type after the key columns for lookups that also filter on it.
        b.HasIndex("ProviderInstanceId", "HashKey", "Type")
            .HasName("IX_SyncEngine_IdentityLinkKey_ProviderInstanceID_HashKey_Type");

        // Maps to SyncEngine.IdentityLinkKey.
        b.ToTable("IdentityLinkKey");
    });

    // Its columns line up with the result set of GetMembership: source instance, source hash,
    // target instance, target hash, Type, Enabled and LastModified.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkResult", b =>
    {
        // Source instance ID of a link result; it has no relationship declared in this model.
        b.Property<int>("SourceProviderInstanceId");

        // With the source instance and target hash key, forms this entity's key.
        b.Property<long>("SourceHashKey");

        // Target hash key; after GetMembership's redirection it may belong to a different instance
        // than the source.
        b.Property<long>("TargetHashKey");

        // Enabled flag carried through from the stored link.
        b.Property<bool>("Enabled");

        // Plain byte array, without the concurrency-token setting that the stored rowversion
        // columns have.
        b.Property<byte[]>("LastModified");

        // Target instance ID. It differs from the source instance when GetMembership finds a
        // mapped match.
        b.Property<int>("TargetProviderInstanceId");

        // Link Type, copied unchanged from IdentityLink.
        b.Property<byte>("Type");

        // The key does not include TargetProviderInstanceId.
        b.HasKey("SourceProviderInstanceId", "SourceHashKey", "TargetHashKey")
            .HasName("PK_IdentityLinkResult");

        // Maps to a table named IdentityLinkResults.
        b.ToTable("IdentityLinkResults");
    });

    // Identity properties are keyed by instance, hash key and property name, the same triple the
    // property MERGE in BulkInstructionUpdate matches on.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
    {
        // Instance part of the key; a cascading foreign key to ProviderInstance.
        b.Property<int>("ProviderInstanceId")
            .HasColumnName("ProviderInstanceID");

        // Hash key of the owning identity. A Replace operation deletes every property of that hash
        // key within the instance.
        b.Property<long>("HashKey");

        // Name, up to 256 characters, is part of the key. A property named 'Badger|LoginName' is
        // stored under the login-name property name seeded as ID 28.
        b.Property<string>("Name")
            .HasMaxLength(256);

        // CoreProperty is written on insert only; the update branch of the property merge leaves
        // it unchanged.
        b.Property<short>("CoreProperty");

        // Rowversion, advanced by the server on each change.
        b.Property<byte[]>("LastModified")
            .IsConcurrencyToken()
            .ValueGeneratedOnAddOrUpdate();

        // Refreshed on each merged update, even when the value is the same.
        b.Property<DateTimeOffset>("LastModifiedDateOffset");

        // Foreign key to ProviderObjectPropertyType. BulkInstructionUpdate fills it from the
        // batch's PropertyType column.
        b.Property<int>("PropertyTypeId");

        // Matches the 512-character limit set in Up; longer incoming values are truncated by
        // LEFT(Value, 512).
        b.Property<string>("Value")
            .HasMaxLength(512);

        // Composite key (ProviderInstanceID, HashKey, Name): one value per property name for each
        // identity.
        b.HasKey("ProviderInstanceId", "HashKey", "Name")
            .HasName("PK_IdentityProperty");

        // The only secondary index on this table after Up removes the Name index.
        b.HasIndex("PropertyTypeId")
            .HasName("IX_SyncEngine_IdentityProperty_PropertyTypeId");

        // Maps to SyncEngine.IdentityProperty.
        b.ToTable("IdentityProperty");
    });

    // BulkInstructionUpdate finds a Provider by Name and requires Enabled = 1.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
    {
        // IDENTITY key referenced by ProviderInstance.ProviderID.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // A disabled provider makes BulkInstructionUpdate's instance lookup fail for all of its
        // instances.
        b.Property<bool>("Enabled");

        // Name is required, up to 50 characters, and unique within a provider type.
        b.Property<string>("Name")
            .IsRequired()
            .HasMaxLength(50);

        // The property is TypeId, but the column is ProviderTypeID. GetMembership joins on that
        // column to link providers with their object definitions.
        b.Property<int>("TypeId")
            .HasColumnName("ProviderTypeID");

        // Primary key on ID, named PK_Provider.
        b.HasKey("Id")
            .HasName("PK_Provider");

        // Unique (ProviderTypeID, Name) index under the name Up renamed it to.
        b.HasIndex("TypeId", "Name")
            .IsUnique()
            .HasName("UX_SyncEngine_Provider_TypeId_Name");

        // Maps to SyncEngine.Provider.
        b.ToTable("Provider");
    });

    // ProviderInstance is a configured instance of a provider. Most identity data cascades from
    // it.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
    {
        // IDENTITY key. Identity, IdentityLink, IdentityLinkKey, IdentityProperty, RuntimeConfig
        // and RunHistory all reference it.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // Nullable server reference; no relationship is declared for it in this model.
        b.Property<int?>("ActiveServerId")
            .HasColumnName("ActiveServerID");

        // Both BulkInstructionUpdate and SaveIdentities ignore instances whose Enabled is 0.
        b.Property<bool>("Enabled");

        // Set by BulkInstructionUpdate to the call's timestamp when a batch commits.
        b.Property<DateTimeOffset?>("LastSyncDateOffset");

        // Name, required and up to 255 characters, is the instance name that BulkInstructionUpdate
        // matches; 'aad' is looked up as the empty string.
        b.Property<string>("Name")
            .IsRequired()
            .HasMaxLength(255);

        // Foreign key to Provider, cascading on delete.
        b.Property<int>("ProviderId")
            .HasColumnName("ProviderID");

        // Required integer with no default declared here.
        b.Property<int>("SyncIntervalMinutes");

        // Free-text state, overwritten by BulkInstructionUpdate with @SyncState, which may be
        // NULL.
        b.Property<string>("SyncState");

        // Primary key on ID, named PK_ProviderInstance.
        b.HasKey("Id")
            .HasName("PK_ProviderInstance");

        // Single-column ProviderID index under its renamed name.
        b.HasIndex("ProviderId")
            .HasName("IX_SyncEngine_ProviderInstance_ProviderID");

        // Declares the composite (ID, ProviderID) index that Up creates.
        b.HasIndex("Id", "ProviderId")
            .HasName("IX_SyncEngine_ProviderInstance_ID_ProviderID");

        // Maps to SyncEngine.ProviderInstance.
        b.ToTable("ProviderInstance");
    });

    // Per-instance configuration entries. The primary key name matches the one Up re-adds.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
    {
        // IDENTITY key; the Down and Up key changes alter only the constraint's name.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // ConfigKey is required and limited to 50 characters.
        b.Property<string>("ConfigKey")
            .IsRequired()
            .HasMaxLength(50);

        // ConfigValue is required and has no length limit.
        b.Property<string>("ConfigValue")
            .IsRequired();

        // Foreign key to ProviderInstance, cascading on delete.
        b.Property<int>("ProviderInstanceId")
            .HasColumnName("ProviderInstanceID");

        // Primary key named with the capitalisation that Up introduces.
        b.HasKey("Id")
            .HasName("PK_ProviderInstanceRuntimeConfig");

        // Unique (ProviderInstanceID, ConfigKey) index, so an instance holds at most one value per
        // key.
        b.HasIndex("ProviderInstanceId", "ConfigKey")
            .IsUnique()
            .HasName("UX_SyncEngine_ProviderInstanceRuntimeConfig_ProviderInstanceID_Name");

        // Maps to SyncEngine.ProviderInstanceRuntimeConfig.
        b.ToTable("ProviderInstanceRuntimeConfig");
    });

    // ProviderObject lists the object kinds each provider type exposes. GetMembership turns the
    // names User, Group and Fsp into identity types 1, 3 and 6.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
    {
        // IDENTITY key, though the seed rows below set fixed IDs.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // Name is matched literally in GetMembership's CASE. Any other name yields a NULL type and
        // matches no identity.
        b.Property<string>("Name")
            .IsRequired()
            .HasMaxLength(50);

        // Foreign key to ProviderType, cascading on delete.
        b.Property<int>("ProviderTypeId")
            .HasColumnName("ProviderTypeID");

        // Primary key on ID, named PK_ProviderObject.
        b.HasKey("Id")
            .HasName("PK_ProviderObject");

        // Index on ProviderTypeID under its renamed name.
        b.HasIndex("ProviderTypeId")
            .HasName("IX_SyncEngine_ProviderObject_ProviderTypeId");

        // Maps to SyncEngine.ProviderObject.
        b.ToTable("ProviderObject");

        // Seed IDs are fixed, and the ProviderObjectProperty seeds refer to them. For example, ID
        // 7, 'Fsp' of provider type 3, becomes identity type 6 in GetMembership.
        b.HasData(
            new { Id = 1, Name = "User", ProviderTypeId = 1 },
            new { Id = 2, Name = "Group", ProviderTypeId = 1 },
            new { Id = 3, Name = "User", ProviderTypeId = 2 },
            new { Id = 4, Name = "Group", ProviderTypeId = 2 },
            new { Id = 5, Name = "User", ProviderTypeId = 3 },
            new { Id = 6, Name = "Group", ProviderTypeId = 3 },
            new { Id = 7, Name = "Fsp", ProviderTypeId = 3 },
            new { Id = 8, Name = "User", ProviderTypeId = 4 },
            new { Id = 9, Name = "Group", ProviderTypeId = 4 });
    });

    // ProviderObjectProperty names the properties of each provider object.
    // ProviderObjectPropertyMapping pairs them by ID.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
    {
        // IDENTITY key; the seed rows set fixed IDs that the mapping seeds refer to.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // ComputedProperty is true only for the seeded rows with IDs 28 and 43.
        b.Property<bool>("ComputedProperty");

        // IsCore is true exactly for the seeded Name, Description, Email and DisplayName rows.
        b.Property<bool>("IsCore");

        // Name, up to 50 characters, is what GetMembership matches against IdentityProperty.Name
        // for mapped properties.
        b.Property<string>("Name")
            .IsRequired()
            .HasMaxLength(50);

        // Foreign key to ProviderObject, cascading on delete.
        b.Property<int>("ProviderObjectId")
            .HasColumnName("ProviderObjectID");

        // Foreign key to ProviderObjectPropertyType, cascading on delete.
        b.Property<int>("ProviderObjectPropertyTypeId")
            .HasColumnName("ProviderObjectPropertyTypeID");

        // Primary key on ID, named PK_ProviderObjectProperty.
        b.HasKey("Id")
            .HasName("PK_ProviderObjectProperty");

        // Index on ProviderObjectID under its renamed name.
        b.HasIndex("ProviderObjectId")
            .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectId");

        // Index on the property-type column under its renamed name.
        b.HasIndex("ProviderObjectPropertyTypeId")
            .HasName("IX_SyncEngine_ProviderObjectProperty_ProviderObjectPropertyTypeId");

        // Maps to SyncEngine.ProviderObjectProperty.
        b.ToTable("ProviderObjectProperty");

        // Every seeded property uses type ID 17, the System.String row seeded later in the model.
        // Names repeat across objects, for example 'Name' on objects 1, 2, 4, 5, 6, 8 and 9, so a
        // property is only unique together with its ProviderObjectId.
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
            new { Id = 58, ComputedProperty = false, IsCore = true, Name = "DisplayName", ProviderObjectId = 9, ProviderObjectPropertyTypeId = 17 });
    });

    // Pairs a source property with a target property. GetMembership follows these pairs to
    // redirect link members to identities in another instance.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
    {
        // Source side of a mapping; it is part of the key, and no relationship is declared on this
        // column in the model.
        b.Property<int>("SourceProviderObjectPropertyId")
            .HasColumnName("SourceProviderObjectPropertyID");

        // Target side, with a cascading foreign key to ProviderObjectProperty.
        b.Property<int>("TargetProviderObjectPropertyId")
            .HasColumnName("TargetProviderObjectPropertyID");

        // Composite key, so one source can map to several targets, as the seeds show.
        b.HasKey("SourceProviderObjectPropertyId", "TargetProviderObjectPropertyId")
            .HasName("PK_ProviderObjectPropertyMapping");

        // Index on the target column under its renamed name.
        b.HasIndex("TargetProviderObjectPropertyId")
            .HasName("IX_SyncEngine_ProviderObjectPropertyMapping_TargetProviderObjectPropertyId");

        // Maps to SyncEngine.ProviderObjectPropertyMapping.
        b.ToTable("ProviderObjectPropertyMapping");

        // For example, source 49 (ObjectSID of object 7, 'Fsp') maps to both 40 (ObjectSID of
        // object 5) and 48 (ObjectSID of object 6). Source 28 maps to both 21 and 43.
        b.HasData(
            new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 21 },
            new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 25 },
            new { SourceProviderObjectPropertyId = 28, TargetProviderObjectPropertyId = 43 },
            new { SourceProviderObjectPropertyId = 33, TargetProviderObjectPropertyId = 47 },
            new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 40 },
            new { SourceProviderObjectPropertyId = 49, TargetProviderObjectPropertyId = 48 });
    });

    // Lookup of .NET type names that IdentityProperty.PropertyTypeId points to.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", b =>
    {
        // ID is not generated by the database; the seed rows set every value explicitly.
        b.Property<int>("Id")
            .HasColumnName("ID");

        // Name is required and up to 255 characters.
        b.Property<string>("Name")
            .IsRequired()
            .HasMaxLength(255);

        // Primary key on ID, named PK_ProviderObjectPropertyType.
        b.HasKey("Id")
            .HasName("PK_ProviderObjectPropertyType");

        // Maps to SyncEngine.ProviderObjectPropertyType.
        b.ToTable("ProviderObjectPropertyType");

        // Scalar types take IDs 0 to 18 and list types 32 to 50, with no rows seeded between 18
        // and 32. ID 17, System.String, is the type every seeded property uses.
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
            new { Id = 50, Name = "System.Collections.Generic.IList<System.Guid>" });
    });

    // ProviderType names each kind of provider and the .NET type that implements it.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderType", b =>
    {
        // IDENTITY key, seeded with fixed IDs 1 to 4 that ProviderObject rows refer to.
        b.Property<int>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // ExecutingType holds an assembly-qualified type name, up to 255 characters.
        b.Property<string>("ExecutingType")
            .HasMaxLength(255);

        // Type is required, up to 50 characters, and unique through the index that follows.
        b.Property<string>("Type")
            .IsRequired()
            .HasMaxLength(50);

        // Primary key on ID, named PK_ProviderType.
        b.HasKey("Id")
            .HasName("PK_ProviderType");

        // Unique index, so two provider types cannot share a Type string.
        b.HasIndex("Type")
            .IsUnique()
            .HasName("UX_SyncEngine_ProviderType_Type");

        // Maps to SyncEngine.ProviderType.
        b.ToTable("ProviderType");

        // The seeded IDs are fixed; Provider.ProviderTypeID and the ProviderObject seeds depend on
        // them.
        b.HasData(
            new { Id = 1, ExecutingType = "SourceCode.Sync.Providers.AAD.AadIdentityProvider, SourceCode.Sync.Providers.AAD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AzureAD" },
            new { Id = 2, ExecutingType = "SourceCode.Sync.Providers.SP.SpoIdentityProvider, SourceCode.Sync.Providers.SP, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "SharePoint" },
            new { Id = 3, ExecutingType = "SourceCode.Sync.Providers.AD.Provider, SourceCode.Sync.Providers.AD, Culture=neutral, PublicKeyToken=c323d472a7df518e", Type = "AD" },
            new { Id = 4, ExecutingType = "SourceCode.Sync.Providers.Legacy.LegacyProvider, SourceCode.Sync.Providers.Legacy, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", Type = "Legacy" });
    });

    // Matches the RepositoryConfig table that Up creates.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RepositoryConfig", b =>
    {
        // GUID ID, not generated; the procedures look up one fixed value.
        b.Property<Guid>("Id")
            .HasColumnName("ID");

        // ConfigKey is part of the key and limited to 50 characters; 'EnableAudit' is the key the
        // procedures read.
        b.Property<string>("ConfigKey")
            .HasMaxLength(50);

        // ConfigValue is required. The procedures compare it with the string 'true', so any other
        // value, including 'True' under a case-sensitive collation, leaves auditing off.
        b.Property<string>("ConfigValue")
            .IsRequired();

        // Composite key (ID, ConfigKey), named as in Up's CreateTable.
        b.HasKey("Id", "ConfigKey")
            .HasName("PK_RepositoryConfig");

        // Maps to SyncEngine.RepositoryConfig.
        b.ToTable("RepositoryConfig");
    });

    // RunHistory records sync runs per provider instance.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.RunHistory", b =>
    {
        // A 64-bit IDENTITY key, unlike the int keys elsewhere.
        b.Property<long>("Id")
            .ValueGeneratedOnAdd()
            .HasColumnName("ID")
            .HasAnnotation("SqlServer:ValueGenerationStrategy", SqlServerValueGenerationStrategy.IdentityColumn);

        // The identity, link and property counts are nullable, so a row can be stored without
        // them.
        b.Property<int?>("IdentityCount");

        b.Property<int?>("LinkCount");

        b.Property<int?>("PropertyCount");

        // Foreign key to ProviderInstance, cascading on delete.
        b.Property<int>("ProviderInstanceId")
            .HasColumnName("ProviderInstanceID");

        // RunStatus is a required byte.
        b.Property<byte>("RunStatus");

        // SyncEnd is nullable while SyncStart is required.
        b.Property<DateTimeOffset?>("SyncEnd");

        b.Property<DateTimeOffset>("SyncStart");

        // Primary key on ID, named PK_RunHistory.
        b.HasKey("Id")
            .HasName("PK_RunHistory");

        // Index on ProviderInstanceID under the name Up renamed it to.
        b.HasIndex("ProviderInstanceId")
            .HasName("IX_SyncEngine_RunHistory_ProviderInstanceId");

        // Maps to SyncEngine.RunHistory.
        b.ToTable("RunHistory");
    });

    // Relationships come after all entities. Every one in this model cascades on delete, so
    // deleting a ProviderInstance also removes its identities, links, link keys, properties,
    // runtime configs and run history.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Identity", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
            .WithMany("Identities")
            .HasForeignKey("ProviderInstanceId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Links cascade from their instance.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLink", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
            .WithMany("IdentityLinks")
            .HasForeignKey("ProviderInstanceId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Link keys cascade from their instance, which removes the hash-key translations SaveMembers
    // depends on.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityLinkKey", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
            .WithMany("LinkKeys")
            .HasForeignKey("ProviderInstanceId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // IdentityProperty has two cascading parents: its property type and its instance.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.IdentityProperty", b =>
    {
        // Deleting a ProviderObjectPropertyType row deletes every IdentityProperty that uses it.
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "PropertyType")
            .WithMany("IdentityProperties")
            .HasForeignKey("PropertyTypeId")
            .OnDelete(DeleteBehavior.Cascade);

        // Properties cascade from their instance as well.
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
            .WithMany("IdentityProperties")
            .HasForeignKey("ProviderInstanceId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Deleting a ProviderType deletes its providers, and through them their instances and all data
    // below.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.Provider", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "Type")
            .WithMany("Providers")
            .HasForeignKey("TypeId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Instances cascade from their provider.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.Provider", "Provider")
            .WithMany("Instances")
            .HasForeignKey("ProviderId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Runtime config entries cascade from their instance.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderInstanceRuntimeConfig", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderInstance", "ProviderInstance")
            .WithMany("RuntimeConfigs")
            .HasForeignKey("ProviderInstanceId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Provider objects cascade from their provider type.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObject", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderType", "ProviderType")
            .WithMany("ProviderObjects")
            .HasForeignKey("ProviderTypeId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // ProviderObjectProperty has two cascading parents: its object and its property type.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObject", "ProviderObject")
            .WithMany("Properties")
            .HasForeignKey("ProviderObjectId")
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a property type also removes the provider object properties declared with it.
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyType", "ProviderObjectPropertyType")
            .WithMany("Properties")
            .HasForeignKey("ProviderObjectPropertyTypeId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Only TargetProviderObjectPropertyId has a relationship here, the column the renamed mapping
    // index covers.
    modelBuilder.Entity("SourceCode.Sync.Storage.Sql.Models.ProviderObjectPropertyMapping", b =>
    {
        b.HasOne("SourceCode.Sync.Storage.Sql.Models.ProviderObjectProperty", "TargetProperty")
            .WithMany("Mappings")
            .HasForeignKey("TargetProviderObjectPropertyId")
            .OnDelete(DeleteBehavior.Cascade);
    });

    // Run history cascades from its instance.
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
