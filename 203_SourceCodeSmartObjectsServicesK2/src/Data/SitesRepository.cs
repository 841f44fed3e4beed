/*
 * Builds and runs SQL against a recent-items table and several stored procedures through
 * DatabaseContext commands. The schema and object prefix given to the constructor are interpolated
 * into every table and procedure name except the Authorization procedure. The recent-items methods
 * form a create, read, update and delete set keyed on a Site.RecentItem. Insert writes the new ID
 * back onto the item, and update and delete require one. The tree and rights lookups return open
 * readers, so the caller reads and disposes them.
 */
using System;
using System.Data;
using System.Text;
using SourceCode.Data.DacClient;
namespace SourceCode.SmartObjects.Services.K2Management.Data
{
    class SitesRepository
    {
        /// <summary>
        /// Schema name placed inside brackets ahead of each table and procedure name; the
        /// constructor rejects null or empty.
        /// </summary>
        private readonly string _databaseSchema;
        /// <summary>
        /// Text prepended to table and procedure names; null becomes empty, so schema "S" with
        /// prefix "P" targets [S].[PRecentListForUser], and without a prefix
        /// [S].[RecentListForUser].
        /// </summary>
        private readonly string _objectPrefix;
        public SitesRepository(string databaseSchema, string objectPrefix)
        {
            if (string.IsNullOrEmpty(databaseSchema))
            {
                throw new System.ArgumentNullException(nameof(databaseSchema));
            }
            _databaseSchema = databaseSchema;
            _objectPrefix = objectPrefix ?? string.Empty;
        }
        /// <summary>
        /// Deletes the row whose ID matches; the item must carry an ID of zero or more. A missing
        /// row is not reported, since the affected-row count is not used.
        /// </summary>
        internal void DeleteRecentListForUser(Site.RecentItem recentItem)
        {
            if (!recentItem.ID.HasValue || recentItem.ID < 0)
            {
                throw new System.ArgumentException(nameof(recentItem.ID));
            }
            DacCommand command = DatabaseContext.CreateCommand();
            command.CommandText = $@"
DELETE [{_databaseSchema}].[{_objectPrefix}RecentListForUser]
WHERE [ID] = @ID";
            command.Parameters.AddWithValue("ID", recentItem.ID.Value);
            command.ExecuteNonQuery();
        }
        internal IDataReader GetTreeCategoriesWithExclude(int id,
            bool isSolutionAdministratratorsRole,
            bool isAppitEnvironment,
            bool isSecurityAdministrator,
            bool isSecurityAndWorkflowAdmin,
            bool isIntegrationUser,
            bool isServerAdmin)
        {
            var command = DatabaseContext.CreateCommand();
            command.CommandText = $@"[{_databaseSchema}].[{_objectPrefix}GetTreeCategoriesWithExclude]";
            command.CommandType = CommandType.StoredProcedure;
            // An id of zero or less is sent as NULL, so 0 and -1 both reach the procedure as no
            // specific id.
            command.Parameters.AddWithValue("@ID", id <= 0 ? DBNull.Value : (object)id);
            command.Parameters.AddWithValue("@IsSolutionAdministratratorsRole", isSolutionAdministratratorsRole);
            command.Parameters.AddWithValue("@IsAppitEnvironment", isAppitEnvironment);
            command.Parameters.AddWithValue("@IsSecurityAdministrator", isSecurityAdministrator);
            command.Parameters.AddWithValue("@IsSecurityAndWorkflowAdmin", isSecurityAndWorkflowAdmin);
            command.Parameters.AddWithValue("@IsIntegrationUser", isIntegrationUser);
            command.Parameters.AddWithValue("@IsServerAdminOrSecurityAdmin", isServerAdmin);
            return command.ExecuteReader();
        }
        /// <summary>
        /// Follows the category lookup, with the parent node, category and node ids each sent as
        /// NULL when zero or less, and the FQN passed through unchanged.
        /// </summary>
        internal IDataReader GetTreeNodesWithExclude(int parentNodeId, int categoryId, int id,
            bool isSolutionAdministratratorsRole,
            bool isAppitEnvironment,
            bool isSecurityAdministrator,
            bool isSecurityAndWorkflowAdmin,
            string FQN,
            bool isIntegrationUser,
            bool isServerAdmin)
        {
            var command = DatabaseContext.CreateCommand();
            command.CommandText = $@"[{_databaseSchema}].[{_objectPrefix}GetTreeNodesWithExclude]";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@ParentNodeID", parentNodeId <= 0 ? DBNull.Value : (object)parentNodeId);
            command.Parameters.AddWithValue("@CategoryID", categoryId <= 0 ? DBNull.Value : (object)categoryId);
            command.Parameters.AddWithValue("@ID", id <= 0 ? DBNull.Value : (object)id);
            command.Parameters.AddWithValue("@IsSolutionAdministratratorsRole", isSolutionAdministratratorsRole);
            command.Parameters.AddWithValue("@IsAppitEnvironment", isAppitEnvironment);
            command.Parameters.AddWithValue("@IsSecurityAdministrator", isSecurityAdministrator);
            command.Parameters.AddWithValue("@IsSecurityAndWorkflowAdmin", isSecurityAndWorkflowAdmin);
            command.Parameters.AddWithValue("@FQN", FQN);
            command.Parameters.AddWithValue("@IsIntegrationUser", isIntegrationUser);
            command.Parameters.AddWithValue("@IsServerAdminOrSecurityAdmin", isServerAdmin);
            return command.ExecuteReader();
        }

        internal IDataReader GetTreeNodeLandingInfosWithExclude(int parentNodeId, int categoryId,
            bool isSolutionAdministratratorsRole,
            bool isAppitEnvironment,
            bool isSecurityAdministrator,
            bool isSecurityAndWorkflowAdmin)
        {
            var command = DatabaseContext.CreateCommand();
            command.CommandText = $@"[{_databaseSchema}].[{_objectPrefix}GetTreeNodeLandingInfosWithExclude]";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@TreeNodeID", parentNodeId <= 0 ? DBNull.Value : (object)parentNodeId);
            command.Parameters.AddWithValue("@CategoryID", categoryId <= 0 ? DBNull.Value : (object)categoryId);
            command.Parameters.AddWithValue("@IsSolutionAdministratratorsRole", isSolutionAdministratratorsRole);
            command.Parameters.AddWithValue("@IsAppitEnvironment", isAppitEnvironment);
            command.Parameters.AddWithValue("@IsSecurityAdministrator", isSecurityAdministrator);
            command.Parameters.AddWithValue("@IsSecurityAndWorkflowAdmin", isSecurityAndWorkflowAdmin);
            return command.ExecuteReader();
        }
        /// <summary>
        /// Calls a procedure in the fixed [Authorization] schema, so neither the repository schema
        /// nor the prefix applies here.
        /// </summary>
        internal IDataReader GetImplementedRightsByClassID(System.Guid objectID)
        {
            var command = DatabaseContext.CreateCommand();
            command.CommandText = $@"[Authorization].[GetImplementedRightsByClassID]";
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@ObjectID", objectID);
            return command.ExecuteReader();
        }
        /// <summary>
        /// Inserts a recent item and returns its new identity; FQN must be non-blank, while Type
        /// and Value are sent as given.
        /// </summary>
        internal long? InsertRecentListForUser(Site.RecentItem recentItem)
        {
            if (string.IsNullOrWhiteSpace(recentItem.FQN))
            {
                throw new System.ArgumentException(nameof(recentItem.FQN));
            }
            DacCommand command = DatabaseContext.CreateCommand();
            command.CommandText = $@"
INSERT INTO [{_databaseSchema}].[{_objectPrefix}RecentListForUser] (
	[FQN]
	,[Type]
	,[Value]
	,[Created_At]
	)
VALUES (
	@FQN
	,@Type
	,@Value
	,@Created_At
	);

SELECT SCOPE_IDENTITY()
";
            command.Parameters.AddWithValue("FQN", recentItem.FQN);
            command.Parameters.AddWithValue("Type", recentItem.Type);
            command.Parameters.AddWithValue("Value", recentItem.Value);
            // The stored timestamp is the current UTC time, not the item's CreatedAt.
            command.Parameters.AddWithValue("Created_At", System.DateTime.Now.ToUniversalTime());
            // SCOPE_IDENTITY in the same batch yields the identity created by this insert; it is
            // read as an int and stored on the item before being returned.
            recentItem.ID = command.ExecuteScalar<int>();
            return recentItem.ID;
        }
        /// <summary>
        /// Reads recent items for one FQN, newest first, adding a filter for each optional field
        /// the item carries.
        /// </summary>
        internal IDataReader SelectRecentListForUser(Site.RecentItem recentItem, int recentListSize = 0)
        {
            if (string.IsNullOrWhiteSpace(recentItem.FQN))
            {
                throw new System.ArgumentException(nameof(recentItem.FQN));
            }
            string numberOfRecentItems = string.Empty;
            // Only a positive size limits the rows: 5 gives "SELECT TOP 5 [ID]", while 0 or a
            // negative size returns every match.
            if (recentListSize > 0)
            {
                numberOfRecentItems = $@"TOP {recentListSize}";
            }
            StringBuilder queryStringBuilder = new StringBuilder();
            queryStringBuilder.AppendFormat($@"
SELECT {numberOfRecentItems} [ID]
	,[FQN]
	,[Type]
	,[Value]
	,[Created_At]
FROM [{_databaseSchema}].[{_objectPrefix}RecentListForUser]
");

            DacCommand command;
            command = DatabaseContext.CreateCommand(string.Empty);
            queryStringBuilder.AppendLine("WHERE [FQN] = @FQN");
            command.Parameters.AddWithValue("FQN", recentItem.FQN);
            // Type is a semicolon-separated list whose non-blank entries are ORed inside one
            // group; "a;b" yields "AND ([Type] = @Type0" followed by a line "OR[Type] = @Type1)".
            if (!string.IsNullOrWhiteSpace(recentItem.Type))
            {
                queryStringBuilder.Append("AND (");
                bool typeWritten = false;
                string[] types = recentItem.Type.Split(';');
                for (int index = 0; index < types.Length; index++)
                {
                    string type = types[index];
                    if (!string.IsNullOrWhiteSpace(type))
                    {
                        // The OR is keyed on the terms already written, so a blank first entry,
                        // as in ";a", does not start the group with OR.
                        if (typeWritten)
                        {
                            queryStringBuilder.AppendLine().Append("OR");
                        }
                        queryStringBuilder.AppendFormat($@"[Type] = @Type{index}");
                        // Parameter names use the entry's position in the split, so "a; ;b" binds
                        // @Type0 and @Type2 with trimmed values.
                        command.Parameters.AddWithValue($@"Type{index}", type.Trim());
                        typeWritten = true;
                    }
                }
                // If every entry was blank, as in ";;", the group becomes (1 = 1) and matches any
                // type.
                if (!typeWritten)
                {
                    queryStringBuilder.Append("1 = 1");
                }
                queryStringBuilder.Append(")");
            }
            // The ID filter applies whenever the item has one, including zero or negative values.
            if (recentItem.ID.HasValue)
            {
                queryStringBuilder.AppendLine("AND [ID] = @ID");
                command.Parameters.AddWithValue("ID", recentItem.ID.Value);
            }
            if (!string.IsNullOrWhiteSpace(recentItem.Value))
            {
                queryStringBuilder.AppendLine("AND [Value] = @Value");
                command.Parameters.AddWithValue("Value", recentItem.Value);
            }
            // CreatedAt is converted to UTC and must equal the stored value exactly.
            if (recentItem.CreatedAt.HasValue)
            {
                queryStringBuilder.AppendLine("AND [Created_At] = @CreatedAt");
                command.Parameters.AddWithValue("CreatedAt", recentItem.CreatedAt.Value.ToUniversalTime());
            }
            // Descending order on Created_At makes TOP keep the newest items.
            queryStringBuilder.AppendLine("ORDER BY [Created_At] DESC");
            command.CommandText = queryStringBuilder.ToString();
            return command.ExecuteReader();
        }

        /// <summary>
        /// Updates an existing row by ID, which must be present and zero or more.
        /// </summary>
        internal void UpdateRecentListForUser(Site.RecentItem recentItem)
        {
            if (!recentItem.ID.HasValue || recentItem.ID < 0)
            {
                throw new System.ArgumentException(nameof(recentItem.ID));
            }
            DacCommand command = DatabaseContext.CreateCommand();
            StringBuilder queryStringBuilder = new StringBuilder();
            queryStringBuilder.AppendFormat($@"
UPDATE [{_databaseSchema}].[{_objectPrefix}RecentListForUser]
SET [Created_At] = @Created_At
");
            // Created_At is reset to now on every update, which moves the item to the head of the
            // newest-first listing.
            command.Parameters.AddWithValue("Created_At", System.DateTime.Now.ToUniversalTime());
            // Only a non-blank FQN, Type or Value is written; a blank one leaves its stored column
            // unchanged, so this method cannot clear a column.
            if (!string.IsNullOrWhiteSpace(recentItem.FQN))
            {
                queryStringBuilder.AppendLine(" ,[FQN] = @FQN");
                command.Parameters.AddWithValue("FQN", recentItem.FQN);
            }
            if (!string.IsNullOrWhiteSpace(recentItem.Type))
            {
                queryStringBuilder.AppendLine(" ,[Type] = @Type");
                command.Parameters.AddWithValue("Type", recentItem.Type);
            }
            if (!string.IsNullOrWhiteSpace(recentItem.Value))
            {
                queryStringBuilder.AppendLine(" ,[Value] = @Value");
                command.Parameters.AddWithValue("Value", recentItem.Value);
            }
            // The WHERE clause goes last, after all SET assignments have been appended.
            queryStringBuilder.AppendLine("WHERE [ID] = @ID");
            command.Parameters.AddWithValue("ID", recentItem.ID.Value);
            command.CommandText = queryStringBuilder.ToString();
            command.ExecuteNonQuery();
        }
    }
}
