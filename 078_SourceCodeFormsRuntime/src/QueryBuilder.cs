/*
 * Builds one T-SQL batch, plus a flat array of parameter names and values, for a paged search over
 * forms, views, style profiles, links, processes or view source objects. The search is driven by a
 * Criteria holding sorters, groupers, a filter tree and page settings. BuildCommandText appends
 * the text in a fixed order: optional identity declarations, a [Query] CTE that numbers rows from
 * a design-plus-published union, joins chosen from the entity kinds the criteria mention, a WHERE
 * built from the filter tree, a [Results] stage that applies authorization or only totals, and a
 * paging clause. The GetColumn overloads turn properties into column expressions, and the
 * GetRelatedType(s) methods compute the RelatedTypes flags that decide which join strings are
 * appended. Filter values never enter the text, because ParseFilter records them in the shared
 * dictionary under generated names.
 */
namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Text;

    using SourceCode.Forms.Management.Filters;

    /// <summary>
    /// Holds no state: every method is static and returns a SQL fragment or reads its arguments.
    /// The only mutable object passed between methods is the parameter dictionary, which
    /// BuildCommandText creates and ParseFilter appends to.
    /// </summary>
    internal static class QueryBuilder
    {
        #region Fields
        /// <summary>
        /// Appended when a form search references view properties. The first derived table lists
        /// each view placed in a form area, tagging design-table rows with IsCheckedOut 1 and
        /// published rows with 0, and UNION drops duplicate pairs. Matching that tag against
        /// [Form].[IsCheckedOut] links a form's design copy only to the views in its design areas,
        /// and its published copy only to published areas. [View] then holds the current user's
        /// checked-out design views plus the published views that user has not checked out, so the
        /// user's own draft takes the place of the published row.
        /// </summary>
        private const string RELATED_FORM_VIEW_JOIN = @"
        INNER JOIN
        (
            SELECT [ViewID], [Area_Design].[FormID], 1 AS [IsCheckedOut]
            FROM [Form].[AreaItem_Design] INNER JOIN [Form].[Area_Design] ON [Area_Design].[ID] = [AreaItem_Design].[AreaID]

            UNION

            SELECT [ViewID], [Area].[FormID], 0 As [IsCheckedOut]
            FROM [Form].[AreaItem] INNER JOIN [Form].[Area] ON [Area].[ID] = [AreaItem].[AreaID]
        ) [ViewForm]
        ON [Form].[ID] = [ViewForm].[FormID] AND [Form].[IsCheckedOut] = [ViewForm].[IsCheckedOut]
        

        INNER JOIN
        (
            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],CAST(1 as bit) AS [IsCheckedOut],v.[CheckedOutBy],v.[RenderVersion], -1 As [Permissions] FROM [Form].[View_Design] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource_Design] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE (v.[CheckedOutBy] = @__UserID)

            UNION ALL

            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],v.[IsCheckedOut],v.[CheckedOutBy],v.[RenderVersion], -1 As [Permissions] FROM [Form].[View] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE NOT (v.[IsCheckedOut] = 1 AND v.[CheckedOutBy] = @__UserID)
        ) [View]
        ON [View].[ID] = [ViewForm].[ViewID]";

        /// <summary>
        /// Mirrors the form-to-view join for view searches that reference form properties.
        /// [FormView] maps each view to the forms whose areas hold it. [Form] is the current user's
        /// checked-out design forms plus the published forms that user has not checked out. The
        /// join on IsCheckedOut pairs a design form only with design area rows, and a published
        /// form only with published ones. Because this is an inner join, a view placed in several
        /// forms repeats once per matching form.
        /// </summary>
        private const string RELATED_VIEW_FORM_JOIN = @"
        INNER JOIN
        (
            SELECT [ViewID], [Area_Design].[FormID], 1 AS [IsCheckedOut]
            FROM [Form].[AreaItem_Design] INNER JOIN [Form].[Area_Design] ON [Area_Design].[ID] = [AreaItem_Design].[AreaID]

            UNION

            SELECT [ViewID], [Area].[FormID], 0 As [IsCheckedOut]
            FROM [Form].[AreaItem] INNER JOIN [Form].[Area] ON [Area].[ID] = [AreaItem].[AreaID]
        ) [FormView]
        ON [View].[ID] = [FormView].[ViewID]
        
        INNER JOIN
        (
            SELECT f.[ID], f.[TypeID], f.[LayoutID], f.[ThemeID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Styles], f.[Properties], f.[Parameters], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Version],CAST(1 as bit) AS [IsCheckedOut],f.[CheckedOutBy],f.[RenderVersion], -1 As [Permissions] FROM [Form].[Form_Design] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE ([CheckedOutBy] = @__UserID)

            UNION ALL

            SELECT f.[ID], f.[TypeID], f.[LayoutID], f.[ThemeID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Styles], f.[Properties], f.[Parameters], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Version], f.[IsCheckedOut], f.[CheckedOutBy],f.[RenderVersion], -1 As [Permissions] FROM [Form].[Form] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE NOT (f.[IsCheckedOut] = 1 AND f.[CheckedOutBy] = @__UserID)
        ) [Form]
        ON [Form].[ID] = [FormView].[FormID] AND [Form].[IsCheckedOut] = [FormView].[IsCheckedOut]";

        /// <summary>
        /// Joins each object row to the view that uses it, matching on the view ID.
        /// </summary>
        private const string RELATED_OBJECT_VIEW_JOIN = @"
        INNER JOIN
        (
            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],CAST(1 as bit) AS [IsCheckedOut],v.[CheckedOutBy],v.[RenderVersion], -1 As [Permissions] FROM [Form].[View_Design] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource_Design] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE (v.[CheckedOutBy] = @__UserID)

            UNION ALL

            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],v.[IsCheckedOut],v.[CheckedOutBy],v.[RenderVersion], -1 As [Permissions] FROM [Form].[View] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE NOT (v.[IsCheckedOut] = 1 AND v.[CheckedOutBy] = @__UserID)
        ) [View]
        ON [View].[ID] = [Object].[ViewID]";

        /// <summary>
        /// Appended when a view search references object properties. It exposes view source rows
        /// whose SourceTypeID is 0 as [Object], renaming SourceID to ID and SourceVersion to
        /// Version, and keeps the view's own version as ViewVersion. Design rows are limited to the
        /// current user's checkouts and tagged IsCheckedOut 1. The IsCheckedOut condition therefore
        /// pairs a design view with design sources and a published view with published sources.
        /// </summary>
        private const string RELATED_VIEW_OBJECT_JOIN = @"
        INNER JOIN
        (
            SELECT [ViewID], [Version] AS [ViewVersion], [SourceID] AS [ID], [SourceVersion] AS [Version], CAST(1 as bit) AS [IsCheckedOut], [CheckedOutBy] FROM [Form].[ViewSource_Design]
            WHERE ([CheckedOutBy] = @__UserID) AND ([SourceTypeID] = 0)

            UNION

            SELECT [ViewID], [Version] AS [ViewVersion], [SourceID] AS [ID], [SourceVersion] AS [Version], [IsCheckedOut], [CheckedOutBy] FROM [Form].[ViewSource]
            WHERE (NOT ([IsCheckedOut] = 1 AND [CheckedOutBy] = @__UserID)) AND ([SourceTypeID] = 0)
        ) [Object]
        ON [Object].[ViewID] = [View].[ID] AND [View].[IsCheckedOut] = [Object].[IsCheckedOut]";

        /// <summary>
        /// Shared by form and view searches that reference process properties. string.Format
        /// replaces {0} with "Form" or "View", so the ON clause targets the root alias, and the
        /// template must therefore contain no other braces. When ProcessName is NULL, the name is
        /// cut from ActivityName up to its second backslash: for 'A\B\C' the two CHARINDEX calls
        /// give 2 and 4, and SUBSTRING from 0 for 4 characters yields 'A\B'. DISTINCT folds items
        /// that share context, version, name and method.
        /// </summary>
        private const string RELATED_FORM_OR_VIEW_PROCESS_JOIN = @"
        INNER JOIN
        (
            SELECT DISTINCT [ContextID], [Version] AS [ContextVersion], [ProcessName] [Name], [ProcessVersion] AS [Version], [Method]
            FROM
                (
                    SELECT [ContextID], [Version], ISNULL([ProcessName], SUBSTRING([ActivityName], 0, CHARINDEX('\', [ActivityName], CHARINDEX('\', [ActivityName], 0) + 1) ) ) [ProcessName], 0 [ProcessVersion], [Method]
                    FROM [Form].[ActionItem_Design]
                    WHERE ([CheckedOutBy] = @__UserID) AND ([TypeID] = 12)

                    UNION ALL

                    SELECT [ContextID], [Version], ISNULL([ProcessName], SUBSTRING([ActivityName], 0, CHARINDEX('\', [ActivityName], CHARINDEX('\', [ActivityName], 0) + 1) ) ) [ProcessName], 0 [ProcessVersion], [Method]
                    FROM [Form].[ActionItem]
                    WHERE NOT ([IsCheckedOut] = 1 AND [CheckedOutBy] = @__UserID) AND ([TypeID] = 12)		
                ) [ProcessContexts]
        ) [Process]
        ON [Process].[ContextID] = [{0}].[ID]";

        /// <summary>
        /// Appended when a process search references form properties. [Form] is the usual union of
        /// the current user's design forms and the published forms that user has not checked out.
        /// It matches [Process] on the context ID and on IsCheckedOut, so a design action item
        /// pairs only with a design form and a published item only with a published form. Both
        /// [Process] columns come from the alias GetFromUnion builds for ResultType.Process.
        /// </summary>
        private const string RELATED_PROCESS_FORM_JOIN = @"
        INNER JOIN
        (
            SELECT f.[ID], f.[TypeID], f.[LayoutID], f.[ThemeID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Styles], f.[Properties], f.[Parameters], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Version],CAST(1 as bit) AS [IsCheckedOut],f.[CheckedOutBy],f.[RenderVersion], -1 As [Permissions] FROM [Form].[Form_Design] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE (f.[CheckedOutBy] = @__UserID)

            UNION ALL

            SELECT f.[ID], f.[TypeID], f.[LayoutID], f.[ThemeID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Styles], f.[Properties], f.[Parameters], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Version], f.[IsCheckedOut], f.[CheckedOutBy],f.[RenderVersion], -1 As [Permissions] FROM [Form].[Form] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE NOT (f.[IsCheckedOut] = 1 AND f.[CheckedOutBy] = @__UserID)
        ) [Form]
        ON [Form].[ID] = [Process].[ContextID] AND [Form].[IsCheckedOut] = [Process].[IsCheckedOut]";

        /// <summary>
        /// Counterpart of the process-to-form join for view properties. It uses the same view union
        /// as elsewhere, joined on [Process].[ContextID] and the IsCheckedOut tag, so each action
        /// item links only to the matching design or published copy of its view.
        /// </summary>
        private const string RELATED_PROCESS_VIEW_JOIN = @"
        INNER JOIN
        (
            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],CAST(1 as bit) AS [IsCheckedOut],v.[CheckedOutBy],v.[RenderVersion], -1 As [Permissions] FROM [Form].[View_Design] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource_Design] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE (v.[CheckedOutBy] = @__UserID)

            UNION ALL

            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],v.[IsCheckedOut],v.[CheckedOutBy],v.[RenderVersion], -1 As [Permissions] FROM [Form].[View] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE NOT (v.[IsCheckedOut] = 1 AND v.[CheckedOutBy] = @__UserID)
        ) [View]
        ON [View].[ID] = [Process].[ContextID] AND [View].[IsCheckedOut] = [Process].[IsCheckedOut]";

        /// <summary>
        /// Second CTE and final SELECT for the four result types that check permissions.
        /// string.Format fills {0} with the class GUID, {1} with the requested rights and {2} with
        /// the output column list. Rows of [Query] with no matching row from the rights function
        /// are dropped. COUNT(*) OVER () then counts only the survivors, and ROW_NUMBER renumbers
        /// them in [Query].[RowNumber] order, so 100 matches with 40 permitted give __TotalResults
        /// 40 and row numbers 1 to 40. The leading comma continues the WITH list that [Query]
        /// opened.
        /// </summary>
        private const string AUTHORIZATION_SELECT_RESULTS = @"
        , [Results] AS
        (
            SELECT
                CONVERT(BIGINT, COUNT(*) OVER ()) AS [__TotalResults],
                ROW_NUMBER() OVER (ORDER BY [Query].[RowNumber]) AS [__RowNumber],
                [Query].*
            FROM [Query]
            INNER JOIN [Authorization].[GetObjectsRightsByClassWithContainers](@UserIDInt, N'{0}', @IdentityAndContainerIDs, {1}) AS [ORT]
            ON [ORT].[ObjectID] = [Query].[ID]
        )
        SELECT [__TotalResults], [__RowNumber], {2} FROM [Results] ";

        /// <summary>
        /// Class identifiers passed as the second argument of the rights function, one per
        /// authorized result type; GetSelectResults picks the form, view, style profile or link
        /// value by ResultType.
        /// </summary>
        private static readonly Guid AUTHORIZATION_FORM_CLASS = new Guid("2AC3C9A9-B07D-4678-A657-90DA8405BD7E");
        private static readonly Guid AUTHORIZATION_VIEW_CLASS = new Guid("45D0BFEE-408F-4762-B971-4270B980B279");
        private static readonly Guid AUTHORIZATION_STYLEPROFILE_CLASS = new Guid("8ADC16C9-DF81-4665-AEDB-BD8CFA775429");
        private static readonly Guid AUTHORIZATION_LINK_CLASS = new Guid("56B849F0-68F3-4D24-AFC3-72606BC490E4");
        #endregion

        #region Methods
        /// <summary>
        /// Returns the SQL text and sets parameters to alternating names and values. The pieces
        /// must stay in the order appended: declarations, the [Query] header and column names, the
        /// numbered SELECT with its optional group column, the FROM union, related joins and WHERE,
        /// then the [Results] stage and the paging clause. Helpers throw NotSupportedException for
        /// result types or properties they do not map. Enum.Parse inside GetColumn throws
        /// ArgumentException for property names it cannot resolve.
        /// </summary>
        internal static string BuildCommandText(string username, ResultType resultType, Criteria criteria, long rights, out object[] parameters)
        {
            // criteria is read for sorters, groupers, filter and page settings, so it is rejected
            // up front. username is not checked here and is only bound as a parameter value.
            if (criteria == null)
                throw new ArgumentNullException("criteria");

            #region Initialise Variables

            // Keys are parameter names without the '@' that the SQL text uses. __UserID goes in
            // first because the unions, joins and identity lookup all compare against @__UserID.
            // The username is compared directly with CheckedOutBy and with the identity FQN.
            IDictionary<string, object> parametersdictionary = new Dictionary<string, object>();
            parametersdictionary.Add("__UserID", username);

            StringBuilder query = new StringBuilder();

            #endregion

            #region Table Alias

            // Root alias, such as "[Form]", used for the default ORDER BY and for selecting every
            // root column. It throws for an unmapped ResultType before any text is built.
            string table = GetTable(resultType);
            #endregion

            #region Initial Variable Declarations

            // Must come first: the declarations end with a semicolon, which T-SQL requires before
            // a statement that starts with WITH. Process and Object searches get an empty line
            // here because their results are not authorization-filtered.
            query.AppendLine(GetInitialVariableDeclarations(resultType));
            #endregion
            #region WITH

            // The CTE column list must name columns in the order the SELECT below produces them:
            // row number, then [__Group] when groupers exist, then the root columns.
            query.Append(GetWithPrefix(resultType));
            if (criteria.Groupers.Count > 0)
                query.Append("[__Group], ");

            // These names rename the root alias's columns by position, so GetCteColumns and
            // GetFromUnion must agree in count and order for each result type.
            query.Append(GetCteColumns(resultType));

            query.AppendLine(") AS");
            query.AppendLine("(");
            #endregion
            #region SELECT

            // The row number fixed here is the sort order for the whole result; later stages order
            // and page by it rather than sorting again.
            query.Append("\tSELECT ROW_NUMBER() OVER (ORDER BY ");

            SorterCollection sorters = criteria.Sorters;

            // Without sorters the rows are ordered by the root ID, for example "ROW_NUMBER() OVER
            // (ORDER BY [Form].[ID])", so the numbering still has a defined order.
            if (sorters.Count == 0)
            {
                query.Append(table);
                query.Append(".[ID]");
            }
            else
            {
                // Sorters are comma-separated in list order and are ascending unless marked
                // descending. FormName ascending followed by FormModifiedDate descending gives
                // "[Form].[Name], [Form].[ModifiedDate] DESC".
                for (int i = 0; i < sorters.Count; i++)
                {
                    if (i > 0)
                        query.Append(", ");

                    // A sorter on another entity's property yields that entity's alias. The alias
                    // exists only because GetRelatedJoins also scans the sorters and appends the
                    // matching join.
                    query.Append(GetColumn(sorters[i].Property));
                    if (sorters[i].Direction == SortDirection.Descending)
                        query.Append(" DESC");
                }
            }

            query.Append("), ");

            // GetGroupColumns returns its expression already ending in "AS [__Group], ", so the
            // root columns can follow directly.
            if (criteria.Groupers.Count > 0)
                query.Append(GetGroupColumns(criteria));

            // table.* supplies the root columns in the order GetFromUnion selects them. Joined
            // aliases add no columns, although a join can repeat a root row once per match.
            query.Append(table);
            query.AppendLine(".*");
            query.AppendLine("\tFROM ");

            #endregion

            #region union

            query.AppendLine(GetFromUnion(resultType));

            #endregion

            #region JOIN

            // Joins sit between FROM and WHERE so that filter, sort and group expressions naming
            // [View], [Form], [Object] or [Process] resolve. Only joins for the entity kinds the
            // criteria reference are added, which keeps unused unions out of the query.
            query.AppendLine(GetRelatedJoins(resultType, criteria));
            #endregion
            #region WHERE

            // A null filter leaves the CTE unfiltered. An empty And or Or still produces "(1=0)"
            // and so returns no rows.
            if (criteria.Filter != null)
            {
                query.Append("\tWHERE ");
                // ParseFilter adds each literal to the same dictionary as @Value1, @Value2 and so
                // on, so the final parameter array includes them.
                query.AppendLine(ParseFilter(parametersdictionary, criteria.Filter));
            }
            #endregion
            // Closes the [Query] CTE opened by the WITH header.
            query.AppendLine(")");

            #region Security Calls

            // Appends the [Results] CTE and the SELECT that reads it; the paging WHERE below
            // attaches to that SELECT.
            query.AppendLine(GetSelectResults(resultType, criteria, rights));

            #endregion

            #region Final Select

            // A PageSize of zero or less skips paging and returns every row in [Results].
            if (criteria.PageSize > 0)
            {
                // [Results].[__RowNumber] exists for every result type. The authorized stage
                // computes it, and the plain stage passes through the [__RowNumber] column that
                // GetWithPrefix names in [Query].
                query.Append("WHERE ([Results].[__RowNumber] BETWEEN @__FirstRowNumber AND @__LastRowNumber)");

                // The bounds are inclusive and PageIndex is zero-based: index 0 with size 25 binds
                // 1 and 25, and index 2 with size 10 binds 21 and 30.
                parametersdictionary.Add("__FirstRowNumber", (criteria.PageIndex * criteria.PageSize) + 1);
                parametersdictionary.Add("__LastRowNumber", (criteria.PageIndex + 1) * criteria.PageSize);
            }
            #endregion

            #region Parameters

            // The output holds twice as many items as the dictionary. With __UserID and Value1
            // present it has four items, each name directly followed by its value.
            parameters = new object[parametersdictionary.Count * 2];
            int index = 0;
            // Dictionary enumeration decides the order of the pairs; each name still stays
            // adjacent to its value.
            foreach (KeyValuePair<string, object> pair in parametersdictionary)
            {
                parameters[index] = pair.Key;
                // The pre-increment writes the value into the slot after its name, and the
                // following increment moves to the next name slot. Names therefore land at even
                // indexes and values at odd ones.
                parameters[++index] = pair.Value;
                index++;
            }

            #endregion

            return query.ToString();
        }

        /// <summary>
        /// Maps a filter property to a SQL expression over the alias of its entity. ParseFilter
        /// inserts the result verbatim, and every returned text is a fixed string or a
        /// GetFlagColumn result built from constants.
        /// </summary>
        internal static string GetColumn(PropertyExpression property)
        {
            // TypeID is compared by type name rather than by number. For forms and views a
            // correlated subquery looks up [Name] in the type table, so "TypeID = @Value1" matches
            // the name. Only form and view members are accepted for TypeID.
            if (property.SourceID.Equals("TypeID", StringComparison.OrdinalIgnoreCase))
            {
                switch (property.SourceType)
                {
                    case "FormMember":
                        return "(SELECT [Name] FROM [Form].[FormType] WHERE [ID] = [Form].[TypeID])";
                    case "ViewMember":
                        return "(SELECT [Name] FROM [Form].[ViewType] WHERE [ID] = [View].[TypeID])";
                    default:
                        throw new NotSupportedException(SR.GetString("ErrorFilterPropertyNotSupported", property));
                }
            }

            // The enum name is built by stripping "Member" from the source type and appending the
            // source ID, ignoring case. SourceType "ViewMember" with SourceID "name" becomes
            // "Viewname", which parses to FilterProperty.ViewName. A name the enum does not define
            // makes Enum.Parse throw ArgumentException before the switch is reached.
            switch ((FilterProperty)Enum.Parse(typeof(FilterProperty), property.SourceType.Replace("Member", string.Empty) + property.SourceID, true))
            {
                #region Form

                case FilterProperty.FormID:
                    return "[Form].[ID]";
                case FilterProperty.FormFlags:
                    return "[Form].[Flags]";
                case FilterProperty.FormIsSystem:
                    // Flag properties test one bit of [Flags]; GetFlagColumn builds the expression
                    // that converts that bit to 0 or 1.
                    return GetFlagColumn("Form", 1, "IsSystem");
                case FilterProperty.FormIsInternal:
                    return GetFlagColumn("Form", 2, "IsInternal");
                case FilterProperty.FormIsAnonymous:
                    return GetFlagColumn("Form", 4, "IsAnonymous");
                case FilterProperty.FormIsApplication:
                    return GetFlagColumn("Form", 8, "IsApplication");
                case FilterProperty.FormIsOffline:
                    return GetFlagColumn("Form", 16, "IsOffline");
                case FilterProperty.FormIsGenerated:
                    return GetFlagColumn("Form", 64, "IsGenerated");
                case FilterProperty.FormIsUserModified:
                    return GetFlagColumn("Form", 128, "IsUserModified");
                case FilterProperty.FormVersion:
                    return "[Form].[Version]";
                case FilterProperty.FormName:
                    return "[Form].[Name]";
                case FilterProperty.FormDisplayName:
                    return "[Form].[DisplayName]";
                case FilterProperty.FormDescription:
                    return "[Form].[Description]";
                case FilterProperty.FormCategoryPath:
                    return "[Form].[CategoryPath]";
                case FilterProperty.FormCreatedBy:
                    return "[Form].[CreatedBy]";
                case FilterProperty.FormCreatedDate:
                    return "[Form].[CreatedDate]";
                case FilterProperty.FormModifiedBy:
                    return "[Form].[ModifiedBy]";
                case FilterProperty.FormModifiedDate:
                    return "[Form].[ModifiedDate]";
                case FilterProperty.FormIsCheckedOut:
                    return "[Form].[IsCheckedOut]";
                case FilterProperty.FormCheckedOutBy:
                    return "[Form].[CheckedOutBy]";

                #endregion
                #region View

                case FilterProperty.ViewID:
                    return "[View].[ID]";
                case FilterProperty.ViewFlags:
                    return "[View].[Flags]";
                case FilterProperty.ViewIsSystem:
                    return GetFlagColumn("View", 1, "IsSystem");
                case FilterProperty.ViewIsInternal:
                    return GetFlagColumn("View", 2, "IsInternal");
                case FilterProperty.ViewIsAnonymous:
                    return GetFlagColumn("View", 4, "IsAnonymous");
                case FilterProperty.ViewAllowStandalone:
                    return GetFlagColumn("View", 8, "AllowStandalone");
                case FilterProperty.ViewIsOffline:
                    return GetFlagColumn("View", 16, "IsOffline");
                case FilterProperty.ViewIsGenerated:
                    return GetFlagColumn("View", 64, "IsGenerated");
                case FilterProperty.ViewIsUserModified:
                    return GetFlagColumn("View", 128, "IsUserModified");
                case FilterProperty.ViewVersion:
                    return "[View].[Version]";
                case FilterProperty.ViewName:
                    return "[View].[Name]";
                case FilterProperty.ViewDisplayName:
                    return "[View].[DisplayName]";
                case FilterProperty.ViewDescription:
                    return "[View].[Description]";
                case FilterProperty.ViewCategoryPath:
                    return "[View].[CategoryPath]";
                case FilterProperty.ViewCreatedBy:
                    return "[View].[CreatedBy]";
                case FilterProperty.ViewCreatedDate:
                    return "[View].[CreatedDate]";
                case FilterProperty.ViewModifiedBy:
                    return "[View].[ModifiedBy]";
                case FilterProperty.ViewModifiedDate:
                    return "[View].[ModifiedDate]";
                case FilterProperty.ViewIsCheckedOut:
                    return "[View].[IsCheckedOut]";
                case FilterProperty.ViewCheckedOutBy:
                    return "[View].[CheckedOutBy]";

                #endregion
                #region Process

                // Process IDs are read from the [Object] alias rather than from [Process].
                case FilterProperty.ProcessID:
                    return "[Object].[ID]";
                case FilterProperty.ProcessName:
                    return "[Process].[Name]";
                case FilterProperty.ProcessMethod:
                    return "[Process].[Method]";

                #endregion

                #region StyleProfile

                // Style profile properties use the [StyleProfile] alias. Only the StyleProfile
                // result type defines it, in GetFromUnion, and no join adds it.
                case FilterProperty.StyleProfileID:
                    return "[StyleProfile].[ID]";
                case FilterProperty.StyleProfileFlags:
                    return "[StyleProfile].[Flags]";
                case FilterProperty.StyleProfileIsSystem:
                    return GetFlagColumn("StyleProfile", 1, "IsSystem");
                case FilterProperty.StyleProfileIsInternal:
                    return GetFlagColumn("StyleProfile", 2, "IsInternal");
                case FilterProperty.StyleProfileVersion:
                    return "[StyleProfile].[Version]";
                case FilterProperty.StyleProfileName:
                    return "[StyleProfile].[Name]";
                case FilterProperty.StyleProfileDisplayName:
                    return "[StyleProfile].[DisplayName]";
                case FilterProperty.StyleProfileDescription:
                    return "[StyleProfile].[Description]";
                case FilterProperty.StyleProfileCategoryPath:
                    return "[StyleProfile].[CategoryPath]";
                case FilterProperty.StyleProfileCreatedBy:
                    return "[StyleProfile].[CreatedBy]";
                case FilterProperty.StyleProfileCreatedDate:
                    return "[StyleProfile].[CreatedDate]";
                case FilterProperty.StyleProfileModifiedBy:
                    return "[StyleProfile].[ModifiedBy]";
                case FilterProperty.StyleProfileModifiedDate:
                    return "[StyleProfile].[ModifiedDate]";
                case FilterProperty.StyleProfileIsCheckedOut:
                    return "[StyleProfile].[IsCheckedOut]";
                case FilterProperty.StyleProfileCheckedOutBy:
                    return "[StyleProfile].[CheckedOutBy]";

                #endregion

                #region Link

                case FilterProperty.LinkID:
                    return "[Link].[ID]";
                case FilterProperty.LinkVersion:
                    return "[Link].[Version]";
                // Link descriptions are read from the [DisplayName] column; the Link union selects
                // no Description column.
                case FilterProperty.LinkDescription:
                    return "[Link].[DisplayName]";
                case FilterProperty.LinkName:
                    return "[Link].[Name]";
                case FilterProperty.LinkCategoryPath:
                    return "[Link].[CategoryPath]";
                case FilterProperty.LinkCreatedBy:
                    return "[Link].[CreatedBy]";
                case FilterProperty.LinkCreatedDate:
                    return "[Link].[CreatedDate]";
                case FilterProperty.LinkModifiedBy:
                    return "[Link].[ModifiedBy]";
                case FilterProperty.LinkModifiedDate:
                    return "[Link].[ModifiedDate]";
                case FilterProperty.LinkUrl:
                    return "[Link].[Url]";


                #endregion

                // Enum members without a column mapping fail with the same message as unsupported
                // TypeID sources.
                default:
                    throw new NotSupportedException(SR.GetString("ErrorFilterPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Sort counterpart of the filter mapping, switching directly on SortProperty.
        /// BuildCommandText places the returned text inside the ORDER BY of ROW_NUMBER.
        /// </summary>
        internal static string GetColumn(SortProperty property)
        {
            switch (property)
            {
                #region Form

                case SortProperty.FormID:
                    return "[Form].[ID]";
                case SortProperty.FormVersion:
                    return "[Form].[Version]";
                case SortProperty.FormName:
                    return "[Form].[Name]";
                case SortProperty.FormDisplayName:
                    return "[Form].[DisplayName]";
                case SortProperty.FormDescription:
                    return "[Form].[Description]";
                case SortProperty.FormCategoryPath:
                    return "[Form].[CategoryPath]";
                case SortProperty.FormCreatedBy:
                    return "[Form].[CreatedBy]";
                case SortProperty.FormCreatedDate:
                    return "[Form].[CreatedDate]";
                case SortProperty.FormModifiedBy:
                    return "[Form].[ModifiedBy]";
                case SortProperty.FormModifiedDate:
                    return "[Form].[ModifiedDate]";
                case SortProperty.FormIsCheckedOut:
                    return "[Form].[IsCheckedOut]";
                case SortProperty.FormCheckedOutBy:
                    return "[Form].[CheckedOutBy]";
                case SortProperty.FormFlags:
                    return "[Form].[Flags]";
                case SortProperty.FormIsAnonymous:
                    // Sorting by a flag orders by the converted bit, so rows with 0 come before
                    // rows with 1 in ascending order.
                    return GetFlagColumn("Form", 4, "IsAnonymous");
                case SortProperty.FormIsInternal:
                    return GetFlagColumn("Form", 2, "IsInternal");
                case SortProperty.FormIsSystem:
                    return GetFlagColumn("Form", 1, "IsSystem");
                case SortProperty.FormIsApplication:
                    return GetFlagColumn("Form", 8, "IsApplication");
                case SortProperty.FormIsOffline:
                    return GetFlagColumn("Form", 16, "IsOffline");
                case SortProperty.FormIsGenerated:
                    return GetFlagColumn("Form", 64, "IsGenerated");
                case SortProperty.FormIsUserModified:
                    return GetFlagColumn("Form", 128, "IsUserModified");


                #endregion

                #region View

                case SortProperty.ViewID:
                    return "[View].[ID]";
                case SortProperty.ViewVersion:
                    return "[View].[Version]";
                case SortProperty.ViewName:
                    return "[View].[Name]";
                case SortProperty.ViewDisplayName:
                    return "[View].[DisplayName]";
                case SortProperty.ViewDescription:
                    return "[View].[Description]";
                case SortProperty.ViewCategoryPath:
                    return "[View].[CategoryPath]";
                case SortProperty.ViewCreatedBy:
                    return "[View].[CreatedBy]";
                case SortProperty.ViewCreatedDate:
                    return "[View].[CreatedDate]";
                case SortProperty.ViewModifiedBy:
                    return "[View].[ModifiedBy]";
                case SortProperty.ViewModifiedDate:
                    return "[View].[ModifiedDate]";
                case SortProperty.ViewIsCheckedOut:
                    return "[View].[IsCheckedOut]";
                case SortProperty.ViewCheckedOutBy:
                    return "[View].[CheckedOutBy]";
                case SortProperty.ViewFlags:
                    return "[View].[Flags]";
                case SortProperty.ViewIsAnonymous:
                    return GetFlagColumn("View", 4, "IsAnonymous");
                case SortProperty.ViewAllowStandalone:
                    return GetFlagColumn("View", 8, "AllowStandalone");
                case SortProperty.ViewIsInternal:
                    return GetFlagColumn("View", 2, "IsInternal");
                case SortProperty.ViewIsSystem:
                    return GetFlagColumn("View", 1, "IsSystem");
                case SortProperty.ViewIsOffline:
                    return GetFlagColumn("View", 16, "IsOffline");
                case SortProperty.ViewIsGenerated:
                    return GetFlagColumn("View", 64, "IsGenerated");
                case SortProperty.ViewIsUserModified:
                    return GetFlagColumn("View", 128, "IsUserModified");

                #endregion

                #region Process

                // As in the filter mapping, ProcessID reads [Object].[ID], and GetRelatedType
                // returns the Object flag for it.
                case SortProperty.ProcessID:
                    return "[Object].[ID]";
                case SortProperty.ProcessName:
                    return "[Process].[Name]";
                case SortProperty.ProcessMethod:
                    return "[Process].[Method]";
                #endregion

                #region StyleProfile

                // FormStyle sort properties address the [StyleProfile] alias.
                case SortProperty.FormStyleID:
                    return "[StyleProfile].[ID]";
                case SortProperty.FormStyleVersion:
                    return "[StyleProfile].[Version]";
                case SortProperty.FormStyleName:
                    return "[StyleProfile].[Name]";
                case SortProperty.FormStyleDescription:
                    return "[StyleProfile].[Description]";
                case SortProperty.FormStyleCreatedBy:
                    return "[StyleProfile].[CreatedBy]";
                case SortProperty.FormStyleCreatedDate:
                    return "[StyleProfile].[CreatedDate]";
                case SortProperty.FormStyleModifiedBy:
                    return "[StyleProfile].[ModifiedBy]";
                case SortProperty.FormStyleModifiedDate:
                    return "[StyleProfile].[ModifiedDate]";
                case SortProperty.FormStyleIsCheckedOut:
                    return "[StyleProfile].[IsCheckedOut]";
                case SortProperty.FormStyleCheckedOutBy:
                    return "[StyleProfile].[CheckedOutBy]";
                case SortProperty.FormStyleFlags:
                    return "[StyleProfile].[Flags]";
                case SortProperty.FormStyleIsSystem:
                    return GetFlagColumn("StyleProfile", 1, "IsSystem");
                case SortProperty.FormStyleIsInternal:
                    return GetFlagColumn("StyleProfile", 2, "IsInternal");

                #endregion

                #region Link

                case SortProperty.LinkID:
                    return "[Link].[ID]";
                case SortProperty.LinkName:
                    return "[Link].[Name]";
                case SortProperty.LinkDescription:
                    return "[Link].[DisplayName]";
                case SortProperty.LinkCreatedBy:
                    return "[Link].[CreatedBy]";
                case SortProperty.LinkCreatedDate:
                    return "[Link].[CreatedDate]";
                case SortProperty.LinkModifiedBy:
                    return "[Link].[ModifiedBy]";
                case SortProperty.LinkModifiedDate:
                    return "[Link].[ModifiedDate]";
                case SortProperty.LinkUrl:
                    return "[Link].[URL]";
                case SortProperty.LinkVersion:
                    return "[Link].[Version]";


                #endregion

                // Unmapped sort values throw NotSupportedException with the value in the message.
                default:
                    throw new NotSupportedException(SR.GetString("ErrorSortPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Maps a group property to the column text that GetGroupColumns casts and escapes. Only
        /// form, view and process values have cases here, so style profile and link values reach
        /// the default and throw.
        /// </summary>
        internal static string GetColumn(GroupProperty property)
        {
            switch (property)
            {
                #region Form
                case GroupProperty.FormID:
                    return "[Form].[ID]";
                case GroupProperty.FormVersion:
                    return "[Form].[Version]";
                case GroupProperty.FormName:
                    return "[Form].[Name]";
                case GroupProperty.FormDisplayName:
                    return "[Form].[DisplayName]";
                case GroupProperty.FormDescription:
                    return "[Form].[Description]";
                case GroupProperty.FormCategoryPath:
                    return "[Form].[CategoryPath]";
                case GroupProperty.FormCreatedBy:
                    return "[Form].[CreatedBy]";
                case GroupProperty.FormCreatedDate:
                    return "[Form].[CreatedDate]";
                case GroupProperty.FormModifiedBy:
                    return "[Form].[ModifiedBy]";
                case GroupProperty.FormModifiedDate:
                    return "[Form].[ModifiedDate]";
                case GroupProperty.FormIsCheckedOut:
                    return "[Form].[IsCheckedOut]";
                case GroupProperty.FormCheckedOutBy:
                    return "[Form].[CheckedOutBy]";
                case GroupProperty.FormFlags:
                    return "[Form].[Flags]";
                case GroupProperty.FormIsAnonymous:
                    return GetFlagColumn("Form", 4, "IsAnonymous");
                case GroupProperty.FormIsInternal:
                    return GetFlagColumn("Form", 2, "IsInternal");
                case GroupProperty.FormIsSystem:
                    return GetFlagColumn("Form", 1, "IsSystem");
                case GroupProperty.FormIsApplication:
                    return GetFlagColumn("Form", 8, "IsApplication");
                case GroupProperty.FormIsOffline:
                    return GetFlagColumn("Form", 16, "IsOffline");
                case GroupProperty.FormIsGenerated:
                    return GetFlagColumn("Form", 64, "IsGenerated");
                case GroupProperty.FormIsUserModified:
                    return GetFlagColumn("Form", 128, "IsUserModified");

                #endregion

                #region View
                case GroupProperty.ViewID:
                    return "[View].[ID]";
                case GroupProperty.ViewVersion:
                    return "[View].[Version]";
                case GroupProperty.ViewName:
                    return "[View].[Name]";
                case GroupProperty.ViewDisplayName:
                    return "[View].[DisplayName]";
                case GroupProperty.ViewDescription:
                    return "[View].[Description]";
                case GroupProperty.ViewCategoryPath:
                    return "[View].[CategoryPath]";
                case GroupProperty.ViewCreatedBy:
                    return "[View].[CreatedBy]";
                case GroupProperty.ViewCreatedDate:
                    return "[View].[CreatedDate]";
                case GroupProperty.ViewModifiedBy:
                    return "[View].[ModifiedBy]";
                case GroupProperty.ViewModifiedDate:
                    return "[View].[ModifiedDate]";
                case GroupProperty.ViewIsCheckedOut:
                    return "[View].[IsCheckedOut]";
                case GroupProperty.ViewCheckedOutBy:
                    return "[View].[CheckedOutBy]";
                case GroupProperty.ViewFlags:
                    return "[View].[Flags]";
                case GroupProperty.ViewIsAnonymous:
                    return GetFlagColumn("View", 4, "IsAnonymous");
                case GroupProperty.ViewAllowStandalone:
                    return GetFlagColumn("View", 8, "AllowStandalone");
                case GroupProperty.ViewIsInternal:
                    return GetFlagColumn("View", 2, "IsInternal");
                case GroupProperty.ViewIsSystem:
                    return GetFlagColumn("View", 1, "IsSystem");
                case GroupProperty.ViewIsOffline:
                    return GetFlagColumn("View", 16, "IsOffline");
                case GroupProperty.ViewIsGenerated:
                    return GetFlagColumn("View", 64, "IsGenerated");
                case GroupProperty.ViewIsUserModified:
                    return GetFlagColumn("View", 128, "IsUserModified");

                #endregion

                #region Process
                case GroupProperty.ProcessID:
                    return "[Object].[ID]";
                case GroupProperty.ProcessName:
                    return "[Process].[Name]";
                case GroupProperty.ProcessMethod:
                    return "[Process].[Method]";
                #endregion

                default:
                    throw new NotSupportedException(SR.GetString("ErrorGroupPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Gives the bracketed alias that closes each FROM union in GetFromUnion. The two must stay
        /// identical, because ORDER BY and the root SELECT use this text.
        /// </summary>
        internal static string GetTable(ResultType resultType)
        {
            switch (resultType)
            {
                case ResultType.Form:
                    return "[Form]";
                case ResultType.View:
                    return "[View]";
                case ResultType.Object:
                    return "[Object]";
                case ResultType.Process:
                    return "[Process]";
                case ResultType.StyleProfile:
                    return "[StyleProfile]";
                case ResultType.Link:
                    return "[Link]";

                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }
        }

        /// <summary>
        /// Classifies a filter property by its SourceType string so GetRelatedJoins knows which
        /// entity it references. The switch compares strings exactly, so casing must match, unlike
        /// the case-insensitive parse in GetColumn.
        /// </summary>
        internal static RelatedTypes GetRelatedType(PropertyExpression property)
        {
            switch (property.SourceType)
            {
                case "FormMember":
                    return RelatedTypes.Form;

                case "ViewMember":
                    return RelatedTypes.View;

                case "ProcessMember":
                    return RelatedTypes.Process;

                case "ObjectMember":
                    return RelatedTypes.Object;

                case "StyleProfileMember":
                    return RelatedTypes.StyleProfile;

                case "LinkMember":
                    return RelatedTypes.Object;
                default:
                    throw new NotSupportedException(SR.GetString("ErrorFilterPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Gives the join flag a sort property needs. ProcessID counts as Object because its column
        /// lives on the [Object] alias.
        /// </summary>
        internal static RelatedTypes GetRelatedType(SortProperty property)
        {
            switch (property)
            {
                case SortProperty.ProcessID:
                    return RelatedTypes.Object;

                case SortProperty.FormID:
                case SortProperty.FormVersion:
                case SortProperty.FormName:
                case SortProperty.FormDisplayName:
                case SortProperty.FormDescription:
                case SortProperty.FormCategoryPath:
                case SortProperty.FormCreatedBy:
                case SortProperty.FormCreatedDate:
                case SortProperty.FormModifiedBy:
                case SortProperty.FormModifiedDate:
                case SortProperty.FormIsCheckedOut:
                case SortProperty.FormCheckedOutBy:
                case SortProperty.FormFlags:
                case SortProperty.FormIsAnonymous:
                case SortProperty.FormIsInternal:
                case SortProperty.FormIsSystem:
                case SortProperty.FormIsApplication:
                case SortProperty.FormIsOffline:
                case SortProperty.FormIsGenerated:
                case SortProperty.FormIsUserModified:
                    return RelatedTypes.Form;

                case SortProperty.ProcessName:
                    return RelatedTypes.Process;
                case SortProperty.ProcessMethod:
                    return RelatedTypes.Process;

                case SortProperty.ViewID:
                case SortProperty.ViewFlags:
                case SortProperty.ViewIsAnonymous:
                case SortProperty.ViewAllowStandalone:
                case SortProperty.ViewIsInternal:
                case SortProperty.ViewIsSystem:
                case SortProperty.ViewIsOffline:
                case SortProperty.ViewIsGenerated:
                case SortProperty.ViewIsUserModified:
                case SortProperty.ViewVersion:
                case SortProperty.ViewName:
                case SortProperty.ViewDisplayName:
                case SortProperty.ViewDescription:
                case SortProperty.ViewCategoryPath:
                case SortProperty.ViewCreatedBy:
                case SortProperty.ViewCreatedDate:
                case SortProperty.ViewModifiedBy:
                case SortProperty.ViewModifiedDate:
                case SortProperty.ViewIsCheckedOut:
                case SortProperty.ViewCheckedOutBy:
                    return RelatedTypes.View;

                case SortProperty.FormStyleID:
                case SortProperty.FormStyleIsSystem:
                case SortProperty.FormStyleIsInternal:
                case SortProperty.FormStyleFlags:
                case SortProperty.FormStyleName:
                case SortProperty.FormStyleDescription:
                case SortProperty.FormStyleVersion:
                case SortProperty.FormStyleCreatedBy:
                case SortProperty.FormStyleCreatedDate:
                case SortProperty.FormStyleModifiedBy:
                case SortProperty.FormStyleModifiedDate:
                case SortProperty.FormStyleIsCheckedOut:
                case SortProperty.FormStyleCheckedOutBy:
                    return RelatedTypes.StyleProfile;


                case SortProperty.LinkID:
                case SortProperty.LinkName:
                case SortProperty.LinkDescription:
                case SortProperty.LinkCreatedBy:
                case SortProperty.LinkCreatedDate:
                case SortProperty.LinkModifiedBy:
                case SortProperty.LinkModifiedDate:
                case SortProperty.LinkUrl:
                case SortProperty.LinkVersion:
                    return RelatedTypes.Object;

                default:
                    throw new NotSupportedException(SR.GetString("ErrorSortPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Same classification for group properties, giving the flags that GetRelatedTypes ORs into
        /// the join set.
        /// </summary>
        internal static RelatedTypes GetRelatedType(GroupProperty property)
        {
            switch (property)
            {
                case GroupProperty.ProcessID:
                    return RelatedTypes.Object;

                case GroupProperty.FormID:
                case GroupProperty.FormVersion:
                case GroupProperty.FormName:
                case GroupProperty.FormDisplayName:
                case GroupProperty.FormDescription:
                case GroupProperty.FormCategoryPath:
                case GroupProperty.FormCreatedBy:
                case GroupProperty.FormCreatedDate:
                case GroupProperty.FormModifiedBy:
                case GroupProperty.FormModifiedDate:
                case GroupProperty.FormIsCheckedOut:
                case GroupProperty.FormCheckedOutBy:
                case GroupProperty.FormFlags:
                case GroupProperty.FormIsAnonymous:
                case GroupProperty.FormIsInternal:
                case GroupProperty.FormIsSystem:
                case GroupProperty.FormIsApplication:
                case GroupProperty.FormIsOffline:
                case GroupProperty.FormIsGenerated:
                case GroupProperty.FormIsUserModified:
                    return RelatedTypes.Form;

                case GroupProperty.ProcessName:
                    return RelatedTypes.Process;
                case GroupProperty.ProcessMethod:
                    return RelatedTypes.Process;

                case GroupProperty.ViewID:
                case GroupProperty.ViewVersion:
                case GroupProperty.ViewName:
                case GroupProperty.ViewDisplayName:
                case GroupProperty.ViewDescription:
                case GroupProperty.ViewCategoryPath:
                case GroupProperty.ViewCreatedBy:
                case GroupProperty.ViewCreatedDate:
                case GroupProperty.ViewModifiedBy:
                case GroupProperty.ViewModifiedDate:
                case GroupProperty.ViewIsCheckedOut:
                case GroupProperty.ViewCheckedOutBy:
                case GroupProperty.ViewFlags:
                case GroupProperty.ViewIsAnonymous:
                case GroupProperty.ViewAllowStandalone:
                case GroupProperty.ViewIsInternal:
                case GroupProperty.ViewIsSystem:
                case GroupProperty.ViewIsOffline:
                case GroupProperty.ViewIsGenerated:
                case GroupProperty.ViewIsUserModified:
                    return RelatedTypes.View;

                case GroupProperty.FormStyleID:
                case GroupProperty.FormStyleFlags:
                case GroupProperty.FormStyleIsSystem:
                case GroupProperty.FormStyleIsInternal:
                case GroupProperty.FormStyleName:
                case GroupProperty.FormStyleDescription:
                case GroupProperty.FormStyleVersion:
                case GroupProperty.FormStyleCreatedBy:
                case GroupProperty.FormStyleCreatedDate:
                case GroupProperty.FormStyleModifiedBy:
                case GroupProperty.FormStyleModifiedDate:
                case GroupProperty.FormStyleIsCheckedOut:
                case GroupProperty.FormStyleCheckedOutBy:
                    return RelatedTypes.StyleProfile;

                case GroupProperty.LinkID:
                case GroupProperty.LinkName:
                case GroupProperty.LinkDescription:
                case GroupProperty.LinkCreatedBy:
                case GroupProperty.LinkCreatedDate:
                case GroupProperty.LinkModifiedBy:
                case GroupProperty.LinkModifiedDate:
                case GroupProperty.LinkUrl:
                case GroupProperty.LinkVersion:

                    return RelatedTypes.Object;

                default:
                    throw new NotSupportedException(SR.GetString("ErrorGroupPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// ORs together the flags of every sorter, grouper and filter node, so a property used
        /// several times still yields a single join.
        /// </summary>
        internal static RelatedTypes GetRelatedTypes(ResultType resultType, Criteria criteria)
        {
            RelatedTypes relatedType = RelatedTypes.None;

            foreach (Sorter sorter in criteria.Sorters)
            {
                relatedType |= GetRelatedType(sorter.Property);
            }

            foreach (Grouper grouper in criteria.Groupers)
            {
                relatedType |= GetRelatedType(grouper.Property);
            }

            // The filter tree is optional; a null filter contributes no flags.
            if (criteria.Filter != null)
            {
                relatedType |= GetRelatedTypes(criteria.Filter);
            }

            return relatedType;
        }

        internal static RelatedTypes GetRelatedTypes(Expression expression)
        {
            RelatedTypes relatedType = RelatedTypes.None;

            PropertyExpression propertyExpression = expression as PropertyExpression;
            if (propertyExpression != null)
            {
                relatedType |= GetRelatedType(propertyExpression);
            }
            else
            {
                OperatorExpression operatorExpression = expression as OperatorExpression;
                if (operatorExpression != null)
                {
                    foreach (Expression operand in operatorExpression.Operands)
                    {
                        relatedType |= GetRelatedTypes(operand);
                    }
                }
            }

            return relatedType;
        }

        /// <summary>
        /// Builds one text key from all groupers for the [__Group] column. Each value is cast to
        /// NVARCHAR(MAX), its slashes are doubled and NULL becomes '(null)', and the parts are
        /// joined with a single '/'. Grouping by Name then Version with 'a/b' and 3 gives 'a//b/3',
        /// which stays distinct from Name 'a' with Version 'b/3', whose key is 'a/b//3'.
        /// BuildCommandText calls this only when groupers exist.
        /// </summary>
        internal static string GetGroupColumns(Criteria criteria)
        {
            StringBuilder group = new StringBuilder();
            group.Append("(");

            foreach (Grouper grouper in criteria.Groupers)
            {
                // The builder starts with "(", so a length above 1 means a part was already
                // written and a separator is due.
                if (group.Length > 1)
                    group.Append(" + '/' +  ");

                group.Append("ISNULL(REPLACE(CAST(");
                group.Append(GetColumn(grouper.Property));
                group.Append(" AS NVARCHAR(MAX)), '/', '//'), '(null)')");
            }

            group.Append(") AS [__Group], ");
            return group.ToString();
        }

        /// <summary>
        /// Names the first [Query] column. Authorized types call it [RowNumber], because
        /// AUTHORIZATION_SELECT_RESULTS computes a fresh [__RowNumber] after dropping rows without
        /// permission. The other types name it [__RowNumber] directly, since their plain [Results]
        /// stage pages on it unchanged.
        /// </summary>
        internal static string GetWithPrefix(ResultType resultType)
        {
            switch (resultType)
            {
                case ResultType.Form:
                    return "WITH [Query] ([RowNumber], ";
                case ResultType.View:
                    return "WITH [Query] ([RowNumber], ";
                case ResultType.StyleProfile:
                    return "WITH [Query] ([RowNumber], ";
                case ResultType.Link:
                    return "WITH [Query] ([RowNumber], ";

                default:
                    return "WITH [Query] ([__RowNumber], ";
            }
        }

        /// <summary>
        /// Column names for the [Query] CTE, matched by position after the row number and optional
        /// group column. They also serve as the output columns of the authorized final SELECT. Any
        /// change to a union in GetFromUnion needs the same change here.
        /// </summary>
        internal static string GetCteColumns(ResultType resultType)
        {
            switch (resultType)
            {
                case ResultType.Form:
                    return "[ID], [TypeID], [LayoutID], [ThemeID], [Name], [DisplayName], [Description], [CategoryPath], [Styles], [Properties], [Parameters], [CreatedBy], [CreatedDate], [ModifiedBy], [ModifiedDate], [Flags], [Version], [IsCheckedOut], [CheckedOutBy], [RenderVersion]";

                case ResultType.View:
                    return "[ID], [TypeID], [Name], [DisplayName], [Description], [CategoryPath], [SourceTypeID], [SourceID], [SourceVersion], [CreatedBy], [CreatedDate], [ModifiedBy], [ModifiedDate], [Flags], [Version], [IsCheckedOut], [CheckedOutBy], [Parameters], [RenderVersion]";

                case ResultType.StyleProfile:
                    return "[ID], [Name], [DisplayName], [Description], [CategoryPath], [Definition], [CreatedBy], [CreatedDate], [ModifiedBy], [ModifiedDate], [Flags], [Version], [IsCheckedOut], [CheckedOutBy]";

                case ResultType.Process:
                    return "[Name], [Version]";

                case ResultType.Object:
                    return "[ID], [Version]";

                case ResultType.Link:
                    return "[ID], [URL], [Name], [DisplayName], [CreatedBy], [CreatedDate], [ModifiedBy], [ModifiedDate], [Version], [CategoryPath]";

                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }
        }

        private static string GetInitialVariableDeclarations(ResultType resultType)
        {
            switch (resultType)
            {
                case ResultType.Form:
                case ResultType.View:
                case ResultType.StyleProfile:
                case ResultType.Link:
                    // The identity lookup uses WITH (NOLOCK), so it reads without waiting on locks
                    // held by other sessions.
                    return @"DECLARE @UserIDInt INT = (SELECT [ID] FROM [Identity].[Identity] WITH (NOLOCK) WHERE [FQN] = @__UserID AND [Enabled] = 1 AND [Type] = 1);
                        DECLARE @IdentityAndContainerIDs [Authorization].[IdentityContainerIDsTable];
                        INSERT INTO @IdentityAndContainerIDs ([ID])
                        EXEC [Identity].[GetIdentityAndContainerIDs] @ForIdentityID = @UserIDInt, @Recursive = 1, @Enabled = 1;";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns the derived table the search is rooted on, aliased to match GetTable. Most
        /// variants union the design copies checked out by the current user, forced to IsCheckedOut
        /// 1, with the published copies other than those the same user has checked out, so the
        /// user's own draft replaces the published row.
        /// </summary>
        internal static string GetFromUnion(ResultType resultType)
        {
            switch (resultType)
            {
                // The category path is the category's Path and DisplayName joined by a backslash,
                // or the DisplayName alone when Path is NULL. Forms without category data get NULL
                // from the left joins.
                case ResultType.Form:
                    return @"
        (
            SELECT f.[ID], f.[TypeID], f.[LayoutID], f.[ThemeID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Styles], f.[Properties], f.[Parameters], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Flags], f.[Version],CAST(1 as bit) AS [IsCheckedOut], f.[CheckedOutBy], f.[RenderVersion] FROM [Form].[Form_Design] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE (f.[CheckedOutBy] = @__UserID)
            
            UNION ALL

            SELECT f.[ID], f.[TypeID], f.[LayoutID], f.[ThemeID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Styles], f.[Properties], f.[Parameters], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Flags], f.[Version], f.[IsCheckedOut], f.[CheckedOutBy], f.[RenderVersion] FROM [Form].[Form] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE NOT (f.[IsCheckedOut] = 1 AND f.[CheckedOutBy] = @__UserID)

        ) [Form]";

                // The view source left join keeps views that have no source with ContextTypeID 0,
                // giving them NULL source columns. Parameters precedes RenderVersion to match the
                // View column list.
                case ResultType.View:
                    return @"
        (
            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags],v.[Version],CAST(1 as bit) AS [IsCheckedOut],v.[CheckedOutBy], v.[Parameters], v.[RenderVersion] FROM [Form].[View_Design] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource_Design] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE (v.[CheckedOutBy] = @__UserID)

            UNION ALL

            SELECT v.[ID],v.[TypeID],v.[Name],v.[DisplayName],v.[Description],
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            vs.[SourceTypeID],vs.[SourceID],vs.[SourceVersion],v.[CreatedBy],v.[CreatedDate],v.[ModifiedBy],v.[ModifiedDate],v.[Flags], v.[Version],v.[IsCheckedOut],v.[CheckedOutBy], v.[Parameters], v.[RenderVersion] FROM [Form].[View] v
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = v.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            LEFT JOIN [Form].[ViewSource] vs ON vs.[ViewID] = v.[ID] AND vs.[ContextTypeID] = 0
            WHERE NOT (v.[IsCheckedOut] = 1 AND v.[CheckedOutBy] = @__UserID)
        ) [View]";

                // Style profiles follow the same draft-or-published split and expose a
                // [Definition] column that only this result type has.
                case ResultType.StyleProfile:
                    return @"
        (
            SELECT f.[ID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Definition], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Flags], f.[Version],CAST(1 as bit) AS [IsCheckedOut], f.[CheckedOutBy] FROM [Form].[StyleProfile_Design] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE (f.[CheckedOutBy] = @__UserID)
            
            UNION ALL

            SELECT f.[ID], f.[Name], f.[DisplayName], f.[Description], 
            CASE WHEN cat.[Path] IS NULL THEN cat.[DisplayName] ELSE cat.[Path] + '\' + cat.[DisplayName] END as [CategoryPath],
            f.[Definition], f.[CreatedBy], f.[CreatedDate], f.[ModifiedBy], f.[ModifiedDate], f.[Flags], f.[Version], f.[IsCheckedOut], f.[CheckedOutBy] FROM [Form].[StyleProfile] f
            LEFT JOIN [Category].[Data] AS dat ON dat.[Guid] = f.[ID]
            LEFT JOIN [Category].[Category] AS cat ON dat.[CategoryId] = cat.[ID]
            WHERE NOT (f.[IsCheckedOut] = 1 AND f.[CheckedOutBy] = @__UserID)

        ) [StyleProfile]";

                // Process rows are action items with the TypeID fixed in both WHERE clauses. Each
                // carries the ContextID of the form or view that owns it and uses the same
                // ProcessName fallback as the process join.
                case ResultType.Process:
                    return @"
        (
            SELECT [ContextID], [Version], ISNULL([ProcessName], SUBSTRING([ActivityName], 0, CHARINDEX('\', [ActivityName], CHARINDEX('\', [ActivityName], 0) + 1) ) ) [ProcessName], 0 [ProcessVersion], [ActivityName], CAST(1 as bit) AS [IsCheckedOut], [CheckedOutBy]
            FROM [Form].[ActionItem_Design]
            WHERE ([CheckedOutBy] = @__UserID) AND ([TypeID] = 12)			

            UNION ALL

            SELECT [ContextID], [Version], ISNULL([ProcessName], SUBSTRING([ActivityName], 0, CHARINDEX('\', [ActivityName], CHARINDEX('\', [ActivityName], 0) + 1) ) ) [ProcessName], 0 [ProcessVersion], [ActivityName], [IsCheckedOut], [CheckedOutBy]
            FROM [Form].[ActionItem]
            WHERE (NOT ([IsCheckedOut] = 1 AND [CheckedOutBy] = @__UserID)) AND ([TypeID] = 12)		
        ) [Process]";

                // Object rows are view sources whose SourceTypeID is 0, with SourceID renamed to
                // ID. The view's ID and version stay available as ViewID and ViewVersion for the
                // view join.
                case ResultType.Object:
                    return @"
        (
            SELECT [ViewID], [Version] AS [ViewVersion], [SourceID] AS [ID], [SourceVersion] AS [Version] FROM [Form].[ViewSource_Design]
            WHERE ([CheckedOutBy] = @__UserID) AND ([SourceTypeID] = 0)

            UNION ALL

            SELECT [ViewID], [Version] AS [ViewVersion], [SourceID] AS [ID], [SourceVersion] AS [Version] FROM [Form].[ViewSource]
            WHERE (NOT ([IsCheckedOut] = 1 AND [CheckedOutBy] = @__UserID)) AND ([SourceTypeID] = 0)
        ) [Object]";

                // Links come from a single table with no design copy and no checkout filter, so
                // every link is a candidate before authorization.
                case ResultType.Link:

                    return @"
         (
                    SELECT
                        l.[ID],
                        l.[Url],
                        l.[Name],
                        l.[DisplayName],
                        l.[CreatedBy],
                        l.[CreatedDate],
                        l.[ModifiedBy],
                        l.[ModifiedDate],
                        l.[Version],
                        CASE WHEN [Category].[Path] IS NULL THEN [Category].[DisplayName] ELSE [Category].[Path] + '\' + [Category].[DisplayName] END AS [CategoryPath]

                    FROM
                        [Form].[Link] l
                            LEFT JOIN [Category].[Data] AS dat 
                                ON dat.[Guid] = l.[ID]
                            LEFT JOIN [Category].[Category] AS [Category] 
                                ON [dat].[CategoryId] = [Category].[ID]
         )[Link]";
            }

            // Reached for any ResultType value without a case above.
            throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
        }

        /// <summary>
        /// Chooses which join strings follow the FROM union, based on the flags of the criteria.
        /// Each result type honors only certain flags, a flag outside that set adds no join, and
        /// style profile and link searches never add one.
        /// </summary>
        internal static string GetRelatedJoins(ResultType resultType, Criteria criteria)
        {
            StringBuilder joins = new StringBuilder();

            RelatedTypes relatedTypes = GetRelatedTypes(resultType, criteria);

            switch (resultType)
            {
                // Object searches can reach view columns only.
                case ResultType.Object:
                    {
                        if (0 != (relatedTypes & RelatedTypes.View))
                            joins.AppendLine(RELATED_OBJECT_VIEW_JOIN);
                        break;
                    }

                // Form searches can join views and processes; the process join has {0} set to the
                // form alias.
                case ResultType.Form:
                    {
                        if (0 != (relatedTypes & RelatedTypes.View))
                            joins.AppendLine(RELATED_FORM_VIEW_JOIN);

                        if (0 != (relatedTypes & RelatedTypes.Process))
                            joins.AppendLine(string.Format(RELATED_FORM_OR_VIEW_PROCESS_JOIN, "Form"));
                        break;
                    }

                // Process searches can join the owning form or view of each action item. Both
                // joins use [Process].[IsCheckedOut] from the process union.
                case ResultType.Process:
                    {
                        if (0 != (relatedTypes & RelatedTypes.Form))
                            joins.AppendLine(RELATED_PROCESS_FORM_JOIN);

                        if (0 != (relatedTypes & RelatedTypes.View))
                            joins.AppendLine(RELATED_PROCESS_VIEW_JOIN);
                        break;
                    }

                // View searches can join forms, objects and processes. The object join needs
                // [View].[IsCheckedOut], which the view union provides.
                case ResultType.View:
                    {
                        if (0 != (relatedTypes & RelatedTypes.Form))
                            joins.AppendLine(RELATED_VIEW_FORM_JOIN);

                        if (0 != (relatedTypes & RelatedTypes.Object))
                            joins.AppendLine(RELATED_VIEW_OBJECT_JOIN);

                        if (0 != (relatedTypes & RelatedTypes.Process))
                            joins.AppendLine(string.Format(RELATED_FORM_OR_VIEW_PROCESS_JOIN, "View"));
                        break;
                    }
                // StyleProfile and Link searches query a single alias, so no join is built for
                // them.
                case ResultType.StyleProfile:
                    break;

                case ResultType.Link:
                    break;

                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }

            return joins.ToString();
        }

        private static string GetSelectResults(ResultType resultType, Criteria criteria, long rights)
        {
            switch (resultType)
            {
                case ResultType.Form:
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        AUTHORIZATION_SELECT_RESULTS,
                        AUTHORIZATION_FORM_CLASS,
                        rights,
                        (criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType));

                case ResultType.View:
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        AUTHORIZATION_SELECT_RESULTS,
                        AUTHORIZATION_VIEW_CLASS,
                        rights,
                        (criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType));

                case ResultType.StyleProfile:
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        AUTHORIZATION_SELECT_RESULTS,
                        AUTHORIZATION_STYLEPROFILE_CLASS,
                        rights,
                        (criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType));

                case ResultType.Link:
                    return string.Format(
                        CultureInfo.InvariantCulture,
                        AUTHORIZATION_SELECT_RESULTS,
                        AUTHORIZATION_LINK_CLASS,
                        rights,
                        (criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType));

                // Process and Object searches skip authorization. [Results] is [Query] unchanged,
                // and __TotalResults is the highest row number, which equals the row count because
                // ROW_NUMBER leaves no gaps. An empty result yields no rows at all.
                default:
                    return @", [Results] AS (SELECT * FROM [Query])
        SELECT (SELECT MAX([Results].[__RowNumber]) FROM [Results]) [__TotalResults], [Results].* FROM [Results]";
            }
        }

        /// <summary>
        /// Turns one filter node into SQL text. Operators recurse through ParseOperator, properties
        /// become column expressions, and values become parameters, so literals never appear in the
        /// text.
        /// </summary>
        internal static string ParseFilter(IDictionary<string, object> parameters, Expression expression)
        {
            string query = string.Empty;

            #region OperatorExpression

            OperatorExpression operatorExpression = expression as OperatorExpression;
            if (operatorExpression != null)
            {
                return ParseOperator(parameters, operatorExpression);
            }
            #endregion

            #region PropertyExpression

            PropertyExpression propertyExpression = expression as PropertyExpression;
            if (propertyExpression != null)
            {
                return GetColumn(propertyExpression);
            }
            #endregion

            #region ValueExpression

            ValueExpression valueExpression = expression as ValueExpression;
            if (valueExpression != null)
            {
                // Picks the first free name in the sequence Value1, Value2 and so on. With
                // __UserID and Value1 already present, the loop tries Value1, finds it taken and
                // settles on Value2.
                int index = 0;

                string key;
                do
                {
                    index++;
                    key = "Value" + index.ToString(NumberFormatInfo.InvariantInfo);
                } while (parameters.ContainsKey(key));

                // The value is stored as given; its SQL type is decided where the parameter array
                // is bound.
                parameters.Add(key, valueExpression.Value);

                return "@" + key;
            }
            #endregion

            // Any other expression type contributes an empty string.
            return query;
        }

        /// <summary>
        /// Wraps every operator in parentheses so nested operators keep their grouping regardless
        /// of SQL precedence: Or(a, And(b, c)) becomes "(a OR (b AND c))".
        /// </summary>
        private static string ParseOperator(IDictionary<string, object> parameters, OperatorExpression operation)
        {
            StringBuilder query = new StringBuilder();

            query.Append("(");
            switch (operation.Operator)
            {
                #region And

                // An And with no operands becomes (1=0), so it matches nothing.
                case OperatorExpression.OperatorType.And:
                    if (operation.Operands.Count == 0)
                        query.Append("1=0");

                    foreach (Expression expression in operation.Operands)
                    {
                        // The builder already holds "(", so a length above 1 means an operand was
                        // written and the joiner is needed.
                        if (query.Length > 1)
                            query.Append(" AND ");

                        query.Append(ParseFilter(parameters, expression));
                    }
                    break;

                #endregion

                #region Or

                // Or follows the same pattern and also turns an empty list into (1=0).
                case OperatorExpression.OperatorType.Or:
                    if (operation.Operands.Count == 0)
                        query.Append("1=0");

                    foreach (Expression expression in operation.Operands)
                    {
                        if (query.Length > 1)
                            query.Append(" OR ");

                        query.Append(ParseFilter(parameters, expression));
                    }
                    break;

                #endregion

                #region BitwiseAnd

                // The bitwise operators join operands with the T-SQL bitwise symbols. Inside a
                // comparison, Equal(BitwiseAnd(ViewFlags, 4), 4) gives "(([View].[Flags] &
                // @Value1) = @Value2)".
                case OperatorExpression.OperatorType.BitwiseAnd:
                    if (operation.Operands.Count == 0)
                        query.Append("1=0");

                    foreach (Expression expression in operation.Operands)
                    {
                        if (query.Length > 1)
                            query.Append(" & ");

                        query.Append(ParseFilter(parameters, expression));
                    }
                    break;

                #endregion

                #region BitwiseOr

                case OperatorExpression.OperatorType.BitwiseOr:
                    if (operation.Operands.Count == 0)
                        query.Append("1=0");

                    foreach (Expression expression in operation.Operands)
                    {
                        if (query.Length > 1)
                            query.Append(" | ");

                        query.Append(ParseFilter(parameters, expression));
                    }
                    break;

                #endregion

                #region BitwiseXor

                case OperatorExpression.OperatorType.BitwiseXor:
                    if (operation.Operands.Count == 0)
                        query.Append("1=0");

                    foreach (Expression expression in operation.Operands)
                    {
                        if (query.Length > 1)
                            query.Append(" ^ ");

                        query.Append(ParseFilter(parameters, expression));
                    }
                    break;

                #endregion

                #region Not

                // Not negates only its first operand; further operands are not read.
                case OperatorExpression.OperatorType.Not:
                    query.Append("NOT ");
                    query.Append(ParseFilter(parameters, operation.Operands[0]));
                    break;


                #endregion

                #region BitwiseNot

                // Operands are joined with " ~ " between them, using the same first-operand test
                // as the other list operators.
                case OperatorExpression.OperatorType.BitwiseNot:
                    if (operation.Operands.Count == 0)
                        query.Append("1=0");

                    foreach (Expression expression in operation.Operands)
                    {
                        if (query.Length > 1)
                            query.Append(" ~ ");

                        query.Append(ParseFilter(parameters, expression));
                    }
                    break;

                #endregion

                #region Contains

                // Tests that the second operand occurs inside the first. CHARINDEX takes the
                // sought string first, so Contains(ViewName, 'emp') becomes "(CHARINDEX(@Value1,
                // [View].[Name]) > 0)".
                case OperatorExpression.OperatorType.Contains:
                    {
                        string left = ParseFilter(parameters, operation.Operands[0]);
                        string right = ParseFilter(parameters, operation.Operands[1]);

                        query.Append("CHARINDEX(");
                        query.Append(right);
                        query.Append(", ");
                        query.Append(left);
                        query.Append(") > 0");
                        break;
                    }

                #endregion

                #region EndsWith

                // Compares the tail of the first operand with the second. For left 'report' and
                // right 'port', LEN gives 6 and 4, the start is 6 - 4 + 1 = 3, and SUBSTRING from
                // 3 returns 'port'. Each operand is parsed once and its text reused, so the
                // repetition creates no extra parameters.
                case OperatorExpression.OperatorType.EndsWith:
                    {
                        string left = ParseFilter(parameters, operation.Operands[0]);
                        string right = ParseFilter(parameters, operation.Operands[1]);

                        query.Append("SUBSTRING(");
                        query.Append(left);
                        query.Append(", LEN(");
                        query.Append(left);
                        query.Append(") - LEN(");
                        query.Append(right);
                        query.Append(") + 1, LEN(");
                        query.Append(left);
                        query.Append(")) = ");
                        query.Append(right);
                        break;
                    }

                #endregion

                #region BeginsWith

                // Takes LEN(right) characters from the start of the first operand: left 'report'
                // and right 'rep' give SUBSTRING('report', 1, 3) = 'rep'.
                case OperatorExpression.OperatorType.BeginsWith:
                    {
                        string left = ParseFilter(parameters, operation.Operands[0]);
                        string right = ParseFilter(parameters, operation.Operands[1]);

                        query.Append("SUBSTRING(");
                        query.Append(left);
                        query.Append(", 1, ");
                        query.Append("LEN(");
                        query.Append(right);
                        query.Append(")) = ");
                        query.Append(right);
                        break;
                    }
                #endregion

                #region IsNull

                // IsNull and IsNotNull read only the first operand and append the SQL null test,
                // since a comparison with = NULL is never true.
                case OperatorExpression.OperatorType.IsNull:
                    query.Append(ParseFilter(parameters, operation.Operands[0]));
                    query.Append(" IS NULL");
                    break;

                #endregion

                #region IsNotNull

                case OperatorExpression.OperatorType.IsNotNull:
                    query.Append(ParseFilter(parameters, operation.Operands[0]));
                    query.Append(" IS NOT NULL");
                    break;

                #endregion

                #region IsTrue

                // IsTrue and IsFalse compare with 1 and 0, which suits bit columns such as the
                // CONVERT(BIT, ...) flag expressions.
                case OperatorExpression.OperatorType.IsTrue:
                    query.Append(ParseFilter(parameters, operation.Operands[0]));
                    query.Append(" = 1");
                    break;

                #endregion

                #region IsFalse

                case OperatorExpression.OperatorType.IsFalse:
                    query.Append(ParseFilter(parameters, operation.Operands[0]));
                    query.Append(" = 0");
                    break;

                #endregion

                #region Equal

                // Binary comparisons write operand 0, the SQL operator and operand 1, so
                // GreaterThan(ViewVersion, 3) becomes "([View].[Version] > @Value1)".
                case OperatorExpression.OperatorType.Equal:
                case OperatorExpression.OperatorType.NotEqual:
                case OperatorExpression.OperatorType.GreaterThan:
                case OperatorExpression.OperatorType.GreaterThanOrEqual:
                case OperatorExpression.OperatorType.LessThan:
                case OperatorExpression.OperatorType.LessThanOrEqual:
                    query.Append(ParseFilter(parameters, operation.Operands[0]));
                    query.Append(" ");
                    query.Append(GetComparisonOperator(operation.Operator));
                    query.Append(" ");
                    query.Append(ParseFilter(parameters, operation.Operands[1]));
                    break;

                #endregion
            }

            // Closes the parenthesis opened at the start for every operator kind.
            query.Append(")");
            return query.ToString();
        }

        /// <summary>
        /// Only the six comparison kinds reach this method, from the grouped case in ParseOperator.
        /// </summary>
        private static string GetComparisonOperator(OperatorExpression.OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorExpression.OperatorType.Equal:
                    return "=";

                case OperatorExpression.OperatorType.NotEqual:
                    return "<>";

                case OperatorExpression.OperatorType.GreaterThan:
                    return ">";

                case OperatorExpression.OperatorType.GreaterThanOrEqual:
                    return ">=";

                case OperatorExpression.OperatorType.LessThan:
                    return "<";

                case OperatorExpression.OperatorType.LessThanOrEqual:
                    return "<=";

                default:
                    throw new ArgumentException(SR.GetString("ErrorOperatorTypeNotSupported", operatorType));
            }
        }

        private static string GetFlagColumn(string table, int flag, string description)
        {
            return "CONVERT(BIT, [" + table + "].[Flags] & " + flag + " /*" + description + "*/)";
        }
        #endregion

        #region Inner Types

        /// <summary>
        /// Bit flags for the entity kinds a query's properties reference. GetRelatedTypes
        /// accumulates them with |= starting from None, and GetRelatedJoins tests each with &amp;
        /// to pick joins.
        /// </summary>
        [Flags()]
        internal enum RelatedTypes
        {
            None = 0x00,
            Form = 0x02,
            View = 0x04,
            StyleProfile = 0x08,
            Process = 0x10,
            Object = 0x20,
            Link = 0x20,
            All = 0x3F
        }

        /// <summary>
        /// Selects the root alias, FROM union, column list, declarations, joins and final stage.
        /// Form, View, StyleProfile and Link searches are authorization-filtered; Process and
        /// Object searches are not.
        /// </summary>
        internal enum ResultType
        {
            Form,
            View,
            Process,
            Object,
            StyleProfile,
            Link
        }
        #endregion
    }
}
