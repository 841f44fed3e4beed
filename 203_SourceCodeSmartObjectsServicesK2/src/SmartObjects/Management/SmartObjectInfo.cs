namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Management
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using SourceCode.SmartObjects.Services.K2Management.Data;
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using SourceCode.SmartObjects.Services.K2Management.Model.Cache;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using Management = SourceCode.SmartObjects.Management;

    /// <summary>
    /// ?????????? (SmartObjectInfo), a lightweight representation of a ???????????? (SmartObject) used to list ???????????? (SmartObject) instances.
    /// </summary>
    public class SmartObjectInfo
    {
        /// <summary>
        /// The column list and joins must stay in step with SmoInfoCountQuery so that the count and
        /// the rows describe the same filtered set. Display names fall back to the raw FQN when no
        /// identity of Type 1 matches.
        /// </summary>
        private const string SmoInfoQuery =
               @"SELECT
	[SO].[Name],
	[SO].[Guid],
	[SO].[Version],
	[SO].[CreatedBy],
	[SO].[CreateDate],
	[SO].[ModifiedBy],
	[SO].[ModifiedDate],
	[SO].[Name],
	[SO].[DisplayName],
	[SO].[IsSystem],
	[Category] = [C].[CatPath],
	[CreatedByDisplayName] = ISNULL([Created].[DisplayName],[SO].[CreatedBy]),
	[DeployedByDisplayName] = ISNULL([Modified].[DisplayName], [SO].[ModifiedBy]),
	[Description] = [SO].[Description]
FROM [SmartBroker].[vw_SmartObjectLatestVersion] AS [SO]
	LEFT JOIN [Category].[Data] AS [D] ON [SO].[Guid] = [D].[Guid]
	LEFT JOIN [Category].[GetCategoryPaths] (1) AS [C] ON [D].[CategoryId] = [C].[Id]
	LEFT JOIN [Identity].[Identity] AS [Created] ON [Created].[FQN] = [SO].[CreatedBy] AND [Created].[Type] = 1
	LEFT JOIN [Identity].[Identity] AS [Modified] ON [Modified].[FQN] = [SO].[ModifiedBy] AND [Modified].[Type] = 1";

        /// <summary>
        /// Shares the FROM and JOIN clauses of SmoInfoQuery, so the same WHERE text can follow
        /// either query.
        /// </summary>
        private const string SmoInfoCountQuery =
            @"SELECT COUNT(*)  AS totalCount
FROM[SmartBroker].[vw_SmartObjectLatestVersion] AS [SO]
	LEFT JOIN [Category].[Data] AS [D] ON [SO].[Guid] = [D].[Guid]
	LEFT JOIN [Category].[GetCategoryPaths] (1) AS [C] ON [D].[CategoryId] = [C].[Id]
	LEFT JOIN [Identity].[Identity] AS [Created] ON [Created].[FQN] = [SO].[CreatedBy] AND [Created].[Type] = 1
	LEFT JOIN [Identity].[Identity] AS [Modified] ON [Modified].[FQN] = [SO].[ModifiedBy] AND [Modified].[Type] = 1";

        /// <summary>
        /// Built once by GetColumnMap and shared by filtering and sorting for the life of the
        /// process.
        /// </summary>
        private static Dictionary<string, string> predicateMap;

        /// <summary>Gets or sets the category for a ???????????? (SmartObject) which helps organise and locate ???????????? (SmartObject) by function (such as User Related Operations).</summary>
        public string Categories { get; set; }

        /// <summary>Gets or sets the time this revision of the ???????????? (SmartObject) was deployed.</summary>
        public System.DateTime Deployed { get; set; }

        /// <summary>Gets or sets the SourceCode username (in FQN format) who deployed this particular revision of the ???????????? (SmartObject).</summary>
        public string DeployedBy { get; set; }

        /// <summary>Gets or sets a human readable description for the ???????????? (SmartObject). The CALRELIO definition for what a description may contain may not be properly followed in all cases.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets a friendly name for the ???????????? (SmartObject).</summary>
        public string DisplayName { get; set; }

        /// <summary>Gets or sets the globally unique identifier (GUID) for the object.</summary>
        public System.Guid Guid { get; set; }

        /// <summary>Gets or sets the short name for the object. This term is usually the lower case of the entity name and is unique within its scope.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the  ???????????? (SmartObject) deployment revision number.</summary>
        public long Version { get; set; }

        /// <summary>Gets or sets the FQN of the user who created the smartobject </summary>
        public string CreatedBy { get; set; }

        /// <summary> Gets or sets the DateTime of when the smartobject was created </summary>
        public System.DateTime Created { get; set; }

        /// <summary>Gets or sets the display name of the user who created the smartobject </summary>
        public string CreatedByDisplayName { get; set; }

        /// <summary>Gets or sets the displayname of the user who created this revision of the smartobject </summary>
        public string DeployedByDisplayName { get; set; }

        /// <summary>Gets or sets a boolean value indicating whether the smartobject is a system object.</summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Leaves Categories, DeployedByDisplayName and Detail-like extras unset. Only the
        /// creator's display name is resolved, through the cache.
        /// </summary>
        internal static SmartObjectInfo Convert(Management.SmartObjectInfo value, UserRoleManagerCache userRoleManagerCache)
        {
            return new SmartObjectInfo
            {
                // Core Properties
                Name = value.Name,
                Guid = value.Guid,
                DisplayName = value.Metadata.DisplayName,
                Description = value.Metadata.Description,
                Deployed = value.ModifiedDate,
                DeployedBy = value.ModifiedBy,
                Version = value.Version,
                Created = value.CreateDate,
                CreatedBy = value.CreatedBy,
                CreatedByDisplayName = userRoleManagerCache.GetUserGroupDisplayName(value.CreatedBy),
                IsSystem = value.Types != null && value.Types.Contains(Management.SmartObjectInfoType.SystemObject),
            };
        }

        /// <summary>
        /// Sorts by display name and materialises the list, so callers get a snapshot that does not
        /// reread the source.
        /// </summary>
        internal static IEnumerable<SmartObjectInfo> GetEnumerable(IEnumerable<Management.SmartObjectInfo> values, UserRoleManagerCache userRoleManagerCache)
        {
            List<SmartObjectInfo> results = new List<SmartObjectInfo>();

            foreach (Management.SmartObjectInfo soInfo in values.OrderBy(i => i.Metadata.DisplayName))
            {
                results.Add(Convert(soInfo, userRoleManagerCache));
            }

            return results.ToArray();
        }

        /// <summary>
        /// Lazy over the reader: it must be fully enumerated before the reader is disposed. Column
        /// names here match the aliases in SmoInfoQuery, not the property names.
        /// </summary>
        internal static IEnumerable<SmartObjectInfo> GetEnumerable(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return new SmartObjectInfo
                {
                    // Core Properties
                    Name = reader.GetValueOrDefault<string>("Name"),
                    Guid = reader.GetValueOrDefault<Guid>("Guid"),
                    DisplayName = reader.GetValueOrDefault<string>("DisplayName"),
                    Description = reader.GetValueOrDefault<string>("Description"),
                    Deployed = reader.GetValueOrDefault<DateTime>("ModifiedDate"),
                    DeployedBy = reader.GetValueOrDefault<string>("ModifiedBy"),
                    DeployedByDisplayName = reader.GetValueOrDefault<string>("DeployedByDisplayName"),
                    Version = reader.GetValueOrDefault<int>("Version"),
                    Created = reader.GetValueOrDefault<DateTime>("CreateDate"),
                    CreatedBy = reader.GetValueOrDefault<string>("CreatedBy"),
                    CreatedByDisplayName = reader.GetValueOrDefault<string>("CreatedByDisplayName"),
                    IsSystem = reader.GetValueOrDefault<bool>("IsSystem"),
                    Categories = reader.GetValueOrDefault<string>("Category")
                };
            }
        }

        /// <summary>
        /// With includeTotalRecordCount the command returns two result sets, the count first and
        /// then the rows. totalRecordCount stays 0 when the count is not requested.
        /// </summary>
        internal static SmartObjectInfo[] GetPagedFilteredSmoList(out int totalRecordCount,
                                                    string xmlFilter = "",
                                                    Dictionary<string, string> orderBy = null,
                                                    int pageSize = 0,
                                                    int pageNumber = 0,
                                                    bool includeTotalRecordCount = false)
        {
            // intialize return variable to 0
            totalRecordCount = 0;

            // generate full query
            string generatedQuery = GenerateFullQuery(xmlFilter, orderBy, pageSize, pageNumber, includeTotalRecordCount);

            // execute generated query
            using (var cmd = DatabaseContext.CreateCommand())
            {
                cmd.CommandText = generatedQuery;

                using(IDataReader reader = cmd.ExecuteReader())
                {
                    if (includeTotalRecordCount)
                    {
                        // get the first result
                        reader.Read();
                        // The count query yields a single row with a single int column, read by
                        // ordinal.
                        totalRecordCount = reader.GetInt32(0);

                        //get the next result
                        reader.NextResult();
                    }

                    // ToArray forces every row to be read while the reader and command are still
                    // open. Returning the lazy sequence would read from a disposed reader.
                    return GetEnumerable(reader).ToArray();
                }
            }
        }

        /// <summary>
        /// Generates the entire query required to interact with the database
        /// </summary>
        /// <param name="xmlFilter"></param>
        /// <param name="orderBy"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNumber"></param>
        /// <param name="includeTotalRecordCount"></param>
        /// <returns></returns>
        private static string GenerateFullQuery(string xmlFilter,
                                                Dictionary<string, string> orderBy,
                                                int pageSize,
                                                int pageNumber,
                                                bool includeTotalRecordCount)
        {
            // The order is fixed: the optional count query, then the row query, each with the same
            // WHERE text, then ORDER BY and paging. This order must match how
            // GetPagedFilteredSmoList reads the result sets.
            StringBuilder queryBuilder = new StringBuilder();

            // get where predicates
            // this will map the any fields the user
            // may have supplied to the respective
            // db field
            string wherePredicates = ParseXmlFilterToPredicates(xmlFilter);

            // check if we should include the total
            // record count in the query
            if (includeTotalRecordCount)
            {
                // insert the count query first
                queryBuilder.AppendLine(SmoInfoCountQuery);

                // check if we have nwhere predicates
                if (!string.IsNullOrEmpty(wherePredicates))
                {
                    // add the where predicates to the query
                    queryBuilder.AppendLine("WHERE ");
                    // The predicates contain no leading WHERE; it is added here for each query
                    // that uses them.
                    queryBuilder.Append(wherePredicates);
                }

                // add a new line after appending where predicates
                queryBuilder.AppendLine();
            }

            // insert the main query
            queryBuilder.AppendLine(SmoInfoQuery);

            // check if we have nwhere predicates
            if (!string.IsNullOrEmpty(wherePredicates))
            {
                // add the where predicates to the query
                queryBuilder.AppendLine("WHERE ");
                // Paging is applied only to the row query. The count therefore covers all matching
                // rows, not just one page.
                queryBuilder.Append(wherePredicates);
            }

            // add a new line after appending where predicates
            queryBuilder.AppendLine();

            // add the page size and page number
            queryBuilder.AppendLine(GenerateOffset(pageSize: pageSize, pageNumber: pageNumber, orderBy: orderBy));

            // return the generated query
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Parses xml filters from  xml string to where predicates and maps property names to their db fields
        /// </summary>
        /// <param name="xmlFilter">Xml  string</param>
        /// <returns></returns>
        private static string ParseXmlFilterToPredicates(string xmlFilter)
        {
            // An empty or blank filter means no WHERE clause at all.
            if (string.IsNullOrWhiteSpace(xmlFilter))
            {
                return string.Empty;
            }

            // get the column map
            Dictionary<string, string> columnmap = GetColumnMap();

            // parse the string as XElement for programatic manipulation
            XElement xElement = XElement.Parse(xmlFilter);

            // loop through all propertyexp nodes
            foreach (XElement propexp in xElement.Descendants("propertyexp"))
            {
                // Property names with no mapping are passed to SqlFilter unchanged.
                if (propexp.Attribute("name") != null && columnmap.ContainsKey(propexp.Attribute("name").Value))
                {
                    // update property name
                    propexp.Attribute("name").Value = columnmap[propexp.Attribute("name").Value];
                }
            }

            // get predicates from parsed filter
            string wherePredicates = new SqlFilter(xElement.ToString()).ToString();

            // A filter whose XML yields no predicates is treated the same as no filter.
            if (string.IsNullOrWhiteSpace(wherePredicates))
            {
                return string.Empty;
            }

            // A bracketed XML value() expression is not a valid column reference, so the
            // surrounding brackets are stripped to leave a callable expression.
            if (wherePredicates.Contains("[SO.SmartObjectXML.value('(/smartobjectroot/metadata/display/description/text())[1]','nvarchar(max)')]"))
            {
                wherePredicates = wherePredicates.Replace("[SO.SmartObjectXML.value('(/smartobjectroot/metadata/display/description/text())[1]','nvarchar(max)')]", "SO.SmartObjectXML.value('(/smartobjectroot/metadata/display/description/text())[1]','nvarchar(max)')");
            }

            return wherePredicates;
        }

        /// <summary>
        /// Generate the offset part of the query.
        /// For example, page 3 with a page size of 20 returns records 41 to 60.
        /// </summary>
        /// <param name="pageSize">Page size</param>
        /// <param name="pageNumber">The page number.</param> 
        /// <param name="orderBy">The list of columns to orderby.</param>
        /// <returns></returns>
        private static string GenerateOffset(int pageSize, int pageNumber, Dictionary<string, string> orderBy)
        {
            // PageNumber is 1-based. Page 3 with size 20 gives skip 40, so rows 41 to 60 are
            // returned. A pageNumber of 0 gives a negative skip, which turns paging off.
            int skip = pageSize * (pageNumber - 1);
            string orderbyColumns = GenerateOrderBy(orderBy);

            // OFFSET/FETCH needs an ORDER BY, so the ORDER BY clause is always emitted before it.
            // A zero or negative page size returns every row.
            if (pageSize > 0 && skip >= 0)
            {
                return string.Concat(orderbyColumns," OFFSET ", skip, " ROWS  FETCH NEXT ", pageSize, " ROWS ONLY");
            }
            return string.Concat(orderbyColumns);
        }

        /// <summary>
        /// Generates the order by predicates to sort the results back to the user
        /// </summary>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        internal static string GenerateOrderBy(Dictionary<string, string> orderBy)
        {
            // A null or empty orderBy sorts by display name.
            if (orderBy == null || orderBy.Count == 0)
            {
                // sort my display name by default
                return @"ORDER BY [SO].[DisplayName]";
            }

            // get the column map
            Dictionary<string, string> columnmap = GetColumnMap();

            // generate a oder by caluase from the dynamic list
            return orderBy.Where(c => columnmap.ContainsKey(c.Key))
                                 .Aggregate(new StringBuilder("ORDER BY "), (sb, kvp) => sb.Append((sb.Length > 9) ? ", " : " ")
                                                                          .Append("[" + columnmap[kvp.Key] + "]")
                                                                          .Append(' ')
                                                                          .Append(string.Equals((kvp.Value ?? string.Empty).Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC"),
                                                                           sb => (sb.Length > 9) ? sb.ToString() : @"ORDER BY [SO].[DisplayName]");
        }

        /// <summary>
        /// Map Xml property fields to their respective Db fields
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string,string> GetColumnMap()
        {
            // The values lack their outer brackets on purpose. Callers wrap them, so "SO].[Name"
            // becomes "[SO].[Name]".
            if (predicateMap == null)
            {
                // add column mapping
                predicateMap = new Dictionary<string, string>
                {
                    {"Categories", "C].[CatPath"},
                    {"Deployed", "SO].[ModifiedDate"},
                    {"DeployedBy", "SO].[ModifiedBy"},
                    {"Description", "SO].[Description"},
                    {"DisplayName", "SO].[DisplayName"},
                    {"Guid", "SO].[Guid"},
                    {"Name", "SO].[Name"},
                    {"Version", "SO].[Version"},
                    {"CreatedBy", "SO].[CreatedBy"},
                    {"Created", "SO].[CreateDate"},
                    {"CreatedByDisplayName", "Created].[DisplayName"},
                    {"DeployedByDisplayName", "Modified].[DisplayName"},
                    {"IsSystem","SO].[IsSystem"}
                };
            }

            return predicateMap;
        }
    }
}
