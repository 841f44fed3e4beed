/*
 * Builds one parameterized T-SQL batch that lists forms, views, style profiles, processes or
 * view-source objects, with filtering, sorting, grouping and paging. BuildCommandText assembles it
 * in order: any authorization variable declarations, a [Query] CTE over the union of the caller's
 * checked-out design rows and the live rows, join fragments for only those related types the
 * criteria reference, a [Results] CTE, then a page range. The column mappers and the
 * GetRelatedType methods must accept the same properties, since one supplies the column text and
 * the other the join that brings its alias into scope. Filter values reach SQL only as named
 * parameters collected in one shared dictionary.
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
    /// Holds no mutable state: its fields are constants and read-only GUIDs, so the text a call
    /// returns depends only on its arguments.
    /// </summary>
    internal static class QueryBuilder
    {
        /// <summary>
        /// Authorization class identifiers for Form, View and StyleProfile results;
        /// GetSelectResults passes the matching one as {0} of AUTHORIZATION_SELECT_RESULTS, where
        /// it is written inside N'...' as a string argument of the rights function. Process and
        /// Object results use none of them.
        /// </summary>
        private static readonly Guid AUTHORIZATION_FORM_CLASS = new Guid("2AC3C9A9-B07D-4678-A657-90DA8405BD7E");
        private static readonly Guid AUTHORIZATION_VIEW_CLASS = new Guid("45D0BFEE-408F-4762-B971-4270B980B279");
        private static readonly Guid AUTHORIZATION_STYLEPROFILE_CLASS = new Guid("8ADC16C9-DF81-4665-AEDB-BD8CFA775429");

        /// <summary>
        /// Appended for Form results when the criteria name a view property. [ViewForm] links forms
        /// to views through area items, tagging design-table links 1 and live links 0 (UNION drops
        /// identical rows), and pairs a link with a form row only when the form's IsCheckedOut
        /// equals the tag, so a draft form meets design links and a live form row meets live links.
        /// [View] then supplies view columns, taking the caller's draft instead of the live row.
        /// Being INNER JOINs, they drop forms with no linked view and repeat a form once per linked
        /// view.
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
        /// Counterpart of RELATED_FORM_VIEW_JOIN for View results when the criteria name a form
        /// property: [FormView] gives every form that places the view, design links tagged 1 and
        /// live links 0, and [Form] supplies form columns matched on FormID and an equal
        /// IsCheckedOut flag. A view placed on several forms appears once per matching form; a view
        /// placed on none drops out.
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
        /// Appended for Object results when the criteria name a view property. Views are matched on
        /// [Object].[ViewID] alone, since the Object union built by GetFromUnion has no
        /// IsCheckedOut column to pair on; [View] takes the caller's draft in place of the live row
        /// as the other view fragments do.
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
        /// Appended for View results when the criteria name an object property. [Object] lists the
        /// view's source rows with SourceTypeID 0, exposing SourceID as [ID] and SourceVersion as
        /// [Version] so [Object].[ID] means the same as in Object results; design rows are tagged
        /// IsCheckedOut 1 and pair only with a view row carrying the same flag. UNION rather than
        /// UNION ALL removes identical rows.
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
        /// Process join shared by Form and View results: {0} is filled with Form or View by
        /// String.Format in GetRelatedJoins, so any literal brace added to this text must be
        /// doubled. It reads action items with TypeID 12 from the design and live tables, naming
        /// the process from ProcessName or, when that is NULL, from ActivityName up to its second
        /// backslash (traced in the Process case of GetFromUnion), with version 0. DISTINCT
        /// collapses repeated rows; matching is on ContextID only, with no check-out flag, and a
        /// context joins once per distinct row.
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
        /// Appended for Process results when the criteria name a form property. Form columns come
        /// from the caller's draft or the live row and are matched on the action item's ContextID
        /// and IsCheckedOut, both produced by the Process union in GetFromUnion; action items with
        /// no matching form drop out.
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
        /// Same as RELATED_PROCESS_FORM_JOIN but for view properties. When both are appended, each
        /// is an INNER JOIN on [Process].[ContextID], so a row survives only if a form and a view
        /// both carry that ID with the same flag.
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
        /// Second CTE for Form, View and StyleProfile results; the leading comma continues the WITH
        /// clause after [Query]. {0} is the class GUID, {1} the rights mask, {2} the output column
        /// list. The inner join keeps only Query rows whose ID the rights function returns, then
        /// renumbers them by Query.RowNumber, so paging counts visible rows only. Example: if Query
        /// holds five rows and only rows 1, 3 and 5 come back, they get __RowNumber 1, 2, 3 and
        /// each carries __TotalResults 3.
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

        internal static string BuildCommandText(string username, ResultType resultType, Criteria criteria, long rights, out object[] parameters)
        {
            // criteria is read by nearly every step below, so a null is rejected before any text
            // is built.
            if (criteria == null) throw new ArgumentNullException("criteria");

            // Names are stored without the @ prefix that the SQL text uses. The same dictionary
            // receives ParseFilter's value parameters and, last, the paging bounds.
            IDictionary<String, Object> allparams = new Dictionary<string, object>();
            allparams.Add("__UserID", username);

            StringBuilder commandText = new StringBuilder();

            // Bracketed alias of the main derived table, such as [Form], used for the default
            // ORDER BY and for the .* that fills the CTE.
            String table = GetTable(resultType);

            // The declarations must precede WITH, and a statement ahead of WITH must end in a
            // semicolon, which the declaration text does; for Process and Object the text is empty
            // and only a blank line is written.
            commandText.AppendLine(GetInitialVariableDeclarations(resultType));
            // Opens the [Query] column list; the first name is RowNumber or __RowNumber depending
            // on how GetSelectResults reads it.
            commandText.Append(GetWithPrefix(resultType));

            // The group key is named second, right after the row number, because the SELECT below
            // emits ROW_NUMBER, then the group expression, then the table columns, and CTE columns
            // are matched by position.
            if (criteria.Groupers.Count > 0)
            {
                commandText.Append("[__Group], ");
            }

            // Names for the columns produced by the table's .*; a count different from the union's
            // SELECT list is a SQL error, and a different order silently mislabels columns.
            commandText.Append(GetCteColumns(resultType));
            commandText.AppendLine(") AS");
            commandText.AppendLine("(");
            // The row number fixes the result order; the paging range and the renumbering in
            // [Results] are both based on it.
            commandText.Append("\tSELECT ROW_NUMBER() OVER (ORDER BY ");
            var sorters = criteria.Sorters;
            // With no sorters the order is by the main table's ID, e.g. [Form].[ID], so numbering
            // is still defined.
            if (sorters.Count == 0)
            {
                commandText.Append(table);
                commandText.Append(".[ID]");
            }
            else
            {
                // Sorters apply in list order, each mapped by GetColumn(SortProperty). Example:
                // FormName ascending then FormModifiedDate descending yields ORDER BY
                // [Form].[Name], [Form].[ModifiedDate] DESC. Columns of other types resolve
                // because GetRelatedJoins reads the same sorters and appends their joins.
                for (int i = 0; i < sorters.Count; i++)
                {
                    if (i > 0) commandText.Append(", ");
                    commandText.Append(GetColumn(sorters[i].Property));
                    if (sorters[i].Direction == SortDirection.Descending)
                    {
                        commandText.Append(" DESC");
                    }
                }
            }
            // Closes OVER and separates the row number from the next column.
            commandText.Append("), ");

            if (criteria.Groupers.Count > 0)
            {
                // The group expression ends with a comma and space, so the table columns follow
                // directly.
                commandText.Append(GetGroupColumns(criteria));
            }

            // Only the main table's columns are selected, so columns of related joins never enter
            // the CTE; those joins serve only the ORDER BY, the group key and the WHERE.
            commandText.Append(table);
            commandText.AppendLine(".*");
            commandText.AppendLine("\tFROM ");
            commandText.AppendLine(GetFromUnion(resultType));
            // Joins are chosen from the same sorters, groupers and filter used in this SELECT, so
            // the other-type aliases those clauses name are added here.
            commandText.AppendLine(GetRelatedJoins(resultType, criteria));
            // A null Filter produces no WHERE clause, keeping every row the union and joins yield.
            if (criteria.Filter != null)
            {
                commandText.Append("\tWHERE ");
                // ParseFilter returns the condition text and adds one entry to allparams for each
                // literal value it meets.
                commandText.AppendLine(ParseFilter(allparams, criteria.Filter));
            }

            // Closes the [Query] CTE; GetSelectResults continues the same WITH clause with
            // [Results] and the final SELECT.
            commandText.AppendLine(")");
            commandText.AppendLine(GetSelectResults(resultType, criteria, rights));

            // Paging applies only for a positive PageSize; otherwise all rows are returned.
            // PageIndex is zero-based: PageIndex 2 with PageSize 10 gives rows 21 to 30. The range
            // tests [Results].[__RowNumber], which both forms of [Results] expose.
            if (criteria.PageSize > 0)
            {
                commandText.Append("WHERE ([Results].[__RowNumber] BETWEEN @__FirstRowNumber AND @__LastRowNumber)");
                allparams.Add("__FirstRowNumber", (criteria.PageIndex * criteria.PageSize) + 1);
                allparams.Add("__LastRowNumber", (criteria.PageIndex + 1) * criteria.PageSize);
            }

            // Flattens the dictionary into alternating name and value slots, 2n entries for n
            // parameters, each name directly followed by its value. Example: __UserID and Value1
            // give __UserID, the user name, Value1, its value.
            parameters = new object[allparams.Count * 2];
            int j = 0;
            foreach (KeyValuePair<String, Object> kvp in allparams)
            {
                parameters[j] = kvp.Key;
                // The pre-increment writes the value right after its name; the next increment
                // moves to the following pair's name slot.
                parameters[++j] = kvp.Value;
                ++j;
            }

            return commandText.ToString();
        }

        /// <summary>
        /// Maps a filter property to SQL column text. The FilterProperty name is formed from the
        /// source type with Member removed plus the source ID, so a new filterable column needs
        /// both that enum member and a case here.
        /// </summary>
        internal static string GetColumn(PropertyExpression property)
        {
            // TypeID is compared by type name rather than number: it becomes a correlated subquery
            // reading [Name] from FormType or ViewType for the current row. Only form and view
            // sources support it; any other source type throws here.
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

            // Example: SourceType FormMember and SourceID Name give FormName, which maps to
            // [Form].[Name]. The parse ignores case, but a string that names no FilterProperty
            // member makes Enum.Parse throw ArgumentException before the switch is reached.
            switch ((FilterProperty)Enum.Parse(typeof(FilterProperty), property.SourceType.Replace("Member", String.Empty) + property.SourceID, true))
            {
                case FilterProperty.FormGuid:
                    return "[Form].[ID]";
                case FilterProperty.FormFlags:
                    return "[Form].[Flags]";
                // Flag properties test one bit of Flags through GetFlagColumn; these bit values (1
                // IsSystem, 2 IsInternal, 4 IsAnonymous, 8 IsApplication, 16 IsOffline, 64
                // IsGenerated, 128 IsUserModified) are repeated in the sort and group mappings and
                // must stay equal across all three.
                case FilterProperty.FormIsSystem:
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
                case FilterProperty.ViewGuid:
                    return "[View].[ID]";
                case FilterProperty.ViewFlags:
                    return "[View].[Flags]";
                // Views use the same bits as forms except 8, which reads as AllowStandalone here
                // instead of IsApplication.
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
                // Object and Process columns resolve only where that alias exists: as the main
                // table of the result type or through a join that GetRelatedJoins adds.
                case FilterProperty.ObjectGuid:
                    return "[Object].[ID]";
                case FilterProperty.ProcessName:
                    return "[Process].[Name]";
                case FilterProperty.ProcessMethod:
                    return "[Process].[Method]";
                // GetRelatedJoins adds no join to or from StyleProfile, so these columns are
                // usable in StyleProfile results only.
                case FilterProperty.StyleProfileGuid:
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
                default:
                    throw new NotSupportedException(SR.GetString("ErrorFilterPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Column text for sorting, matching the filter mapping in table and bit for every member.
        /// GetRelatedType(SortProperty) lists exactly the same members, so a new member needs a
        /// case in both; an unlisted one throws NotSupportedException.
        /// </summary>
        internal static string GetColumn(SortProperty property)
        {
            switch (property)
            {
                case SortProperty.FormGuid:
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
                case SortProperty.ViewGuid:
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
                case SortProperty.ObjectGuid:
                    return "[Object].[ID]";
                case SortProperty.ProcessName:
                    return "[Process].[Name]";
                case SortProperty.ProcessMethod:
                    return "[Process].[Method]";
                case SortProperty.StyleProfileGuid:
                    return "[StyleProfile].[ID]";
                case SortProperty.StyleProfileVersion:
                    return "[StyleProfile].[Version]";
                case SortProperty.StyleProfileName:
                    return "[StyleProfile].[Name]";
                case SortProperty.StyleProfileDescription:
                    return "[StyleProfile].[Description]";
                case SortProperty.StyleProfileCreatedBy:
                    return "[StyleProfile].[CreatedBy]";
                case SortProperty.StyleProfileCreatedDate:
                    return "[StyleProfile].[CreatedDate]";
                case SortProperty.StyleProfileModifiedBy:
                    return "[StyleProfile].[ModifiedBy]";
                case SortProperty.StyleProfileModifiedDate:
                    return "[StyleProfile].[ModifiedDate]";
                case SortProperty.StyleProfileIsCheckedOut:
                    return "[StyleProfile].[IsCheckedOut]";
                case SortProperty.StyleProfileCheckedOutBy:
                    return "[StyleProfile].[CheckedOutBy]";
                case SortProperty.StyleProfileFlags:
                    return "[StyleProfile].[Flags]";
                case SortProperty.StyleProfileIsSystem:
                    return GetFlagColumn("StyleProfile", 1, "IsSystem");
                case SortProperty.StyleProfileIsInternal:
                    return GetFlagColumn("StyleProfile", 2, "IsInternal");
                default:
                    throw new NotSupportedException(SR.GetString("ErrorSortPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// The group version of the column mapping. Every group property that GetRelatedType
        /// accepts has a case here.
        /// </summary>
        internal static string GetColumn(GroupProperty property)
        {
            // StyleProfile grouping covers fewer properties than sorting: Version, DisplayName,
            // CategoryPath, Flags and the flag bits fall to the default and throw.
            switch (property)
            {
                case GroupProperty.FormGuid:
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
                case GroupProperty.ViewGuid:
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
                case GroupProperty.ObjectGuid:
                    return "[Object].[ID]";
                case GroupProperty.ProcessName:
                    return "[Process].[Name]";
                case GroupProperty.ProcessMethod:
                    return "[Process].[Method]";
                case GroupProperty.StyleProfileGuid:
                    return "[StyleProfile].[ID]";
                case GroupProperty.StyleProfileName:
                    return "[StyleProfile].[Name]";
                case GroupProperty.StyleProfileDescription:
                    return "[StyleProfile].[Description]";
                case GroupProperty.StyleProfileCreatedBy:
                    return "[StyleProfile].[CreatedBy]";
                case GroupProperty.StyleProfileCreatedDate:
                    return "[StyleProfile].[CreatedDate]";
                case GroupProperty.StyleProfileModifiedBy:
                    return "[StyleProfile].[ModifiedBy]";
                case GroupProperty.StyleProfileModifiedDate:
                    return "[StyleProfile].[ModifiedDate]";
                case GroupProperty.StyleProfileIsCheckedOut:
                    return "[StyleProfile].[IsCheckedOut]";
                case GroupProperty.StyleProfileCheckedOutBy:
                    return "[StyleProfile].[CheckedOutBy]";
                default:
                    throw new NotSupportedException(SR.GetString("ErrorGroupPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Returns the alias each result type's derived table gets in GetFromUnion; the two must
        /// agree because BuildCommandText writes alias.[ID] and alias.* against that table.
        /// </summary>
        internal static String GetTable(ResultType resultType)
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
                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }
        }

        /// <summary>
        /// Classifies a filter property by its SourceType string, compared exactly and
        /// case-sensitively, whereas GetColumn parses the same string ignoring case; a source type
        /// must therefore be spelled exactly, e.g. FormMember, to pass both.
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
                default:
                    throw new NotSupportedException(SR.GetString("ErrorFilterPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Assigns each sort property to its owning type, which only decides the joins
        /// GetRelatedJoins appends; any member it does not list throws NotSupportedException, even
        /// if GetColumn maps it.
        /// </summary>
        internal static RelatedTypes GetRelatedType(SortProperty property)
        {
            switch (property)
            {
                case SortProperty.FormGuid:
                case SortProperty.FormVersion:
                case SortProperty.FormName:
                case SortProperty.FormDescription:
                case SortProperty.FormCreatedBy:
                case SortProperty.FormCreatedDate:
                case SortProperty.FormModifiedBy:
                case SortProperty.FormModifiedDate:
                case SortProperty.FormIsCheckedOut:
                case SortProperty.FormCheckedOutBy:
                case SortProperty.FormFlags:
                case SortProperty.FormIsAnonymous:
                case SortProperty.FormIsApplication:
                case SortProperty.FormIsOffline:
                case SortProperty.FormIsGenerated:
                case SortProperty.FormIsUserModified:
                case SortProperty.FormDisplayName:
                case SortProperty.FormCategoryPath:
                case SortProperty.FormIsInternal:
                case SortProperty.FormIsSystem:
                    return RelatedTypes.Form;
                case SortProperty.ProcessName:
                case SortProperty.ProcessMethod:
                    return RelatedTypes.Process;
                case SortProperty.ViewGuid:
                case SortProperty.ViewVersion:
                case SortProperty.ViewName:
                case SortProperty.ViewDescription:
                case SortProperty.ViewCreatedBy:
                case SortProperty.ViewCreatedDate:
                case SortProperty.ViewModifiedBy:
                case SortProperty.ViewModifiedDate:
                case SortProperty.ViewIsCheckedOut:
                case SortProperty.ViewCheckedOutBy:
                case SortProperty.ViewFlags:
                case SortProperty.ViewIsAnonymous:
                case SortProperty.ViewAllowStandalone:
                case SortProperty.ViewIsOffline:
                case SortProperty.ViewIsGenerated:
                case SortProperty.ViewIsUserModified:
                case SortProperty.ViewDisplayName:
                case SortProperty.ViewCategoryPath:
                case SortProperty.ViewIsInternal:
                case SortProperty.ViewIsSystem:
                        return RelatedTypes.View;
                case SortProperty.StyleProfileGuid:
                case SortProperty.StyleProfileVersion:
                case SortProperty.StyleProfileName:
                case SortProperty.StyleProfileDescription:
                case SortProperty.StyleProfileCreatedBy:
                case SortProperty.StyleProfileCreatedDate:
                case SortProperty.StyleProfileModifiedBy:
                case SortProperty.StyleProfileModifiedDate:
                case SortProperty.StyleProfileIsCheckedOut:
                case SortProperty.StyleProfileCheckedOutBy:
                case SortProperty.StyleProfileFlags:
                case SortProperty.StyleProfileIsSystem:
                case SortProperty.StyleProfileIsInternal:
                    return RelatedTypes.StyleProfile;
                case SortProperty.ObjectGuid:
                    return RelatedTypes.Object;
                default:
                    throw new NotSupportedException(SR.GetString("ErrorSortPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Same classification for group properties; its StyleProfile list matches the reduced set
        /// GetColumn(GroupProperty) supports.
        /// </summary>
        internal static RelatedTypes GetRelatedType(GroupProperty property)
        {
            switch (property)
            {
                case GroupProperty.FormGuid:
                case GroupProperty.FormVersion:
                case GroupProperty.FormName:
                case GroupProperty.FormDisplayName:
                case GroupProperty.FormDescription:
                case GroupProperty.FormCreatedBy:
                case GroupProperty.FormCreatedDate:
                case GroupProperty.FormModifiedBy:
                case GroupProperty.FormModifiedDate:
                case GroupProperty.FormIsCheckedOut:
                case GroupProperty.FormCheckedOutBy:
                case GroupProperty.FormCategoryPath:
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
                case GroupProperty.ProcessMethod:
                    return RelatedTypes.Process;
                case GroupProperty.ViewGuid:
                case GroupProperty.ViewVersion:
                case GroupProperty.ViewName:
                case GroupProperty.ViewDisplayName:
                case GroupProperty.ViewDescription:
                case GroupProperty.ViewCreatedBy:
                case GroupProperty.ViewCreatedDate:
                case GroupProperty.ViewModifiedBy:
                case GroupProperty.ViewModifiedDate:
                case GroupProperty.ViewIsCheckedOut:
                case GroupProperty.ViewCheckedOutBy:
                case GroupProperty.ViewCategoryPath:
                case GroupProperty.ViewFlags:
                case GroupProperty.ViewIsAnonymous:
                case GroupProperty.ViewAllowStandalone:
                case GroupProperty.ViewIsInternal:
                case GroupProperty.ViewIsSystem:
                case GroupProperty.ViewIsOffline:
                case GroupProperty.ViewIsGenerated:
                case GroupProperty.ViewIsUserModified:
                    return RelatedTypes.View;
                case GroupProperty.StyleProfileGuid:
                case GroupProperty.StyleProfileName:
                case GroupProperty.StyleProfileDescription:
                case GroupProperty.StyleProfileCreatedBy:
                case GroupProperty.StyleProfileCreatedDate:
                case GroupProperty.StyleProfileModifiedBy:
                case GroupProperty.StyleProfileModifiedDate:
                case GroupProperty.StyleProfileIsCheckedOut:
                case GroupProperty.StyleProfileCheckedOutBy:
                    return RelatedTypes.StyleProfile;
                case GroupProperty.ObjectGuid:
                    return RelatedTypes.Object;
                default:
                    throw new NotSupportedException(SR.GetString("ErrorGroupPropertyNotSupported", property));
            }
        }

        /// <summary>
        /// Collects with bitwise OR every type named by the sorters, groupers and filter. Example:
        /// sorting by ViewName and filtering on a ProcessMember property gives View | Process = 4 |
        /// 16 = 20. The result type's own flag may be set too; GetRelatedJoins ignores flags that
        /// have no join for that result type.
        /// </summary>
        internal static RelatedTypes GetRelatedTypes(ResultType resultType, Criteria criteria)
        {
            RelatedTypes relatedTypes = RelatedTypes.None;

            foreach (Sorter sorter in criteria.Sorters) relatedTypes |= GetRelatedType(sorter.Property);
            foreach (Grouper grouper in criteria.Groupers) relatedTypes |= GetRelatedType(grouper.Property);
            if (criteria.Filter != null) relatedTypes |= GetRelatedTypes(criteria.Filter);

            return relatedTypes;
        }

        /// <summary>
        /// Walks the filter tree recursively: a property contributes its type, an operator the
        /// union of its operands, and values or any other expression nothing. Example: And(Equals(a
        /// FormMember property, value), IsTrue(a ViewMember property)) yields Form | View = 6.
        /// </summary>
        internal static RelatedTypes GetRelatedTypes(Expression expression)
        {
            RelatedTypes legacyRelatedTypes = RelatedTypes.None;
            PropertyExpression propertyExpression = expression as PropertyExpression;
            if (propertyExpression != null)
            {
                legacyRelatedTypes |= GetRelatedType(propertyExpression);
            }
            else
            {
                OperatorExpression operatorExpression = expression as OperatorExpression;
                if (operatorExpression != null)
                {
                    foreach (Expression operand in operatorExpression.Operands) legacyRelatedTypes |= GetRelatedTypes(operand);
                }
            }

            return legacyRelatedTypes;
        }

        /// <summary>
        /// Builds one string group key from every grouper, in list order. Expects at least one
        /// grouper; BuildCommandText calls it only then.
        /// </summary>
        internal static string GetGroupColumns(Criteria criteria)
        {
            StringBuilder columnText = new StringBuilder();
            columnText.Append("(");

            foreach (Grouper grouper in criteria.Groupers)
            {
                // The builder holds only the opening parenthesis before the first grouper, so
                // separators go between keys and never before the first.
                if (columnText.Length > 1)
                {
                    columnText.Append(" + '/' +  ");
                }

                // Each value is cast to NVARCHAR(MAX), every slash doubled so the single-slash
                // separator stays distinguishable, and NULL written as '(null)'. Example: FormName
                // 'A/B' and FormVersion 3 give 'A//B/3'.
                columnText.Append("ISNULL(REPLACE(CAST(");
                columnText.Append(GetColumn(grouper.Property));
                columnText.Append(" AS NVARCHAR(MAX)), '/', '//'), '(null)')");
            }

            columnText.Append(") AS [__Group], ");
            return columnText.ToString();
        }

        /// <summary>
        /// Form, View and StyleProfile name the first column RowNumber because
        /// AUTHORIZATION_SELECT_RESULTS orders by [Query].[RowNumber] and emits its own
        /// __RowNumber; the default [Results] takes Query's columns unchanged, so there the column
        /// is already __RowNumber for paging and for MAX.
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
                default:
                    return "WITH [Query] ([__RowNumber], ";
            }
        }

        /// <summary>
        /// Column names of the [Query] CTE, also the final output list {2} of
        /// AUTHORIZATION_SELECT_RESULTS. For Form (20 columns), View (19) and StyleProfile (14) the
        /// names follow the SELECT order of the matching union in GetFromUnion, so any change must
        /// be made in both places.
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
                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }
        }

        /// <summary>
        /// Declares what the rights function needs: the caller's integer identity and a table of
        /// that identity plus its containers. Form, View and StyleProfile get them because their
        /// [Results] joins through that function; the other result types get an empty string.
        /// </summary>
        private static string GetInitialVariableDeclarations(ResultType resultType)
        {
            switch (resultType)
            {
                case ResultType.Form:
                case ResultType.View:
                case ResultType.StyleProfile:
                    // @UserIDInt comes from matching FQN to the user name among enabled identities
                    // of Type 1; no match leaves it NULL, and more than one match raises a
                    // subquery error. Only enabled rows from GetIdentityAndContainers go into the
                    // table variable.
                    return @"DECLARE @UserIDInt INT = (SELECT [ID] FROM [Identity].[Identity] WITH (NOLOCK) WHERE [FQN] = @__UserID AND [Enabled] = 1 AND [Type] = 1);
                        DECLARE @IdentityAndContainerIDs [Authorization].[IdentityContainerIDsTable];
                        INSERT INTO @IdentityAndContainerIDs ([ID])
                        SELECT
                            [ID]
                        FROM [Identity].[GetIdentityAndContainers](@UserIDInt)
                        WHERE [Enabled] = 1;";
                case ResultType.Process:
                case ResultType.Object:
                default:
                    return "";
            }
        }

        /// <summary>
        /// Supplies the main derived table for each result type as a UNION ALL of two branches:
        /// design-table rows checked out by the caller, flagged IsCheckedOut 1, and live rows
        /// except those the caller has checked out, so the caller sees their draft in place of the
        /// published row. CategoryPath joins path and name: Path 'Root\Sales' with DisplayName
        /// 'Orders' gives 'Root\Sales\Orders', a NULL Path gives 'Orders', and no category row
        /// gives NULL.
        /// </summary>
        internal static string GetFromUnion(ResultType resultType)
        {
            switch (resultType)
            {
                // The column order of both branches defines the positions that GetCteColumns(Form)
                // names.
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
                // Source columns come from the view's ViewSource row with ContextTypeID 0 through
                // a LEFT JOIN, so a view without one keeps NULL SourceTypeID, SourceID and
                // SourceVersion, and more than one such row would repeat the view.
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
                // Same two-branch pattern over the StyleProfile tables; GetRelatedJoins appends no
                // joins to it.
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
                // One row per action item with TypeID 12. When ProcessName is NULL the name is
                // ActivityName up to its second backslash: for 'Folder\Proc\Step' the first
                // backslash is at 7, the search from 8 finds 12, and SUBSTRING from 0 for 12
                // characters returns positions 1 to 11, 'Folder\Proc'. With fewer than two
                // backslashes the length is 0 and the name is an empty string. ProcessVersion is
                // the literal 0 in both branches.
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
                // Object rows are view sources with SourceTypeID 0: SourceID becomes [ID] and
                // SourceVersion [Version], while the view's own ID and version stay as ViewID and
                // ViewVersion. One row is produced per referencing view, so the same object ID can
                // appear more than once.
                case ResultType.Object:
                    return @"
        (
            SELECT [ViewID], [Version] AS [ViewVersion], [SourceID] AS [ID], [SourceVersion] AS [Version] FROM [Form].[ViewSource_Design]
            WHERE ([CheckedOutBy] = @__UserID) AND ([SourceTypeID] = 0)

            UNION ALL

            SELECT [ViewID], [Version] AS [ViewVersion], [SourceID] AS [ID], [SourceVersion] AS [Version] FROM [Form].[ViewSource]
            WHERE (NOT ([IsCheckedOut] = 1 AND [CheckedOutBy] = @__UserID)) AND ([SourceTypeID] = 0)
        ) [Object]";
                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }
        }

        /// <summary>
        /// Turns the related-type flags into join fragments, appending each only when needed so
        /// unrelated tables are not read. Joins exist only for Object to View, Form to View and
        /// Process, Process to Form and View, and View to Form, Object and Process; StyleProfile
        /// has none, and flags with no join for the result type are ignored.
        /// </summary>
        internal static String GetRelatedJoins(ResultType resultType, Criteria criteria)
        {
            var text = new StringBuilder();
            
            RelatedTypes related = GetRelatedTypes(resultType, criteria);

            switch (resultType)
            {
                case ResultType.Object:
                    if ((related & RelatedTypes.View) != 0) text.AppendLine(RELATED_OBJECT_VIEW_JOIN);
                    break;

                case ResultType.Form:
                    if ((related & RelatedTypes.View) != 0) text.AppendLine(RELATED_FORM_VIEW_JOIN);
                    // The shared process fragment is formatted with the alias it hangs off, here
                    // Form.
                    if ((related & RelatedTypes.Process) != 0) text.AppendLine(String.Format(RELATED_FORM_OR_VIEW_PROCESS_JOIN, "Form"));
                    break;

                case ResultType.Process:
                    if ((related & RelatedTypes.Form) != 0) text.AppendLine(RELATED_PROCESS_FORM_JOIN);
                    if ((related & RelatedTypes.View) != 0) text.AppendLine(RELATED_PROCESS_VIEW_JOIN);
                    break;

                case ResultType.View:
                    // For View results the form, object and process joins can combine; each is an
                    // INNER JOIN, so a view must satisfy every one appended.
                    if ((related & RelatedTypes.Form) != 0) text.AppendLine(RELATED_VIEW_FORM_JOIN);
                    if ((related & RelatedTypes.Object) != 0) text.AppendLine(RELATED_VIEW_OBJECT_JOIN);
                    if ((related & RelatedTypes.Process) != 0) text.AppendLine(String.Format(RELATED_FORM_OR_VIEW_PROCESS_JOIN, "View"));
                    break;

                // Style profiles have no related joins, so any related flags are dropped.
                case ResultType.StyleProfile:
                    break;

                default:
                    throw new NotSupportedException(SR.GetString("ErrorResultTypeNotSupported", resultType));
            }

            return text.ToString();
        }

        /// <summary>
        /// Produces the [Results] CTE and the final SELECT. Form, View and StyleProfile go through
        /// AUTHORIZATION_SELECT_RESULTS with their class GUID and the rights mask, formatted with
        /// the invariant culture so the number has no culture-specific symbols; Process and Object
        /// take the unfiltered default.
        /// </summary>
        private static string GetSelectResults(ResultType resultType, Criteria criteria, long rights)
        {
            switch (resultType)
            {
                case ResultType.Form:
                    // The output list repeats the Query columns, preceded by [__Group] when
                    // grouping, so the caller receives the group key next to each row.
                    return String.Format(CultureInfo.InvariantCulture, AUTHORIZATION_SELECT_RESULTS, AUTHORIZATION_FORM_CLASS, rights, ((criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType)));
                case ResultType.View:
                    return String.Format(CultureInfo.InvariantCulture, AUTHORIZATION_SELECT_RESULTS, AUTHORIZATION_VIEW_CLASS, rights, ((criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType)));
                case ResultType.StyleProfile:
                    return String.Format(CultureInfo.InvariantCulture, AUTHORIZATION_SELECT_RESULTS, AUTHORIZATION_STYLEPROFILE_CLASS, rights, ((criteria.Groupers.Count > 0 ? "[__Group], " : "") + GetCteColumns(resultType)));
                // Without authorization, [Results] is Query unchanged, whose first column is
                // already __RowNumber. The total is MAX(__RowNumber), equal to the row count
                // because ROW_NUMBER runs 1 to n; with five rows every row reports 5.
                default:
                    return @", [Results] AS (SELECT * FROM [Query])
        SELECT (SELECT MAX([Results].[__RowNumber]) FROM [Results]) [__TotalResults], [Results].* FROM [Results]";
            }
        }

        /// <summary>
        /// Turns a filter expression into SQL text by its kind: operators recurse through
        /// ParseOperator, properties become column text through GetColumn, and values become
        /// parameters. Any other expression, or null, yields an empty string.
        /// </summary>
        internal static string ParseFilter(IDictionary<string, object> parameters, Expression expression)
        {
            string queryString = string.Empty;

            OperatorExpression operatorExpression = expression as OperatorExpression;
            if (operatorExpression != null)
            {
                return ParseOperator(parameters, operatorExpression);
            }

            PropertyExpression propertyExpression = expression as PropertyExpression;
            if (propertyExpression != null)
            {
                return GetColumn(propertyExpression);
            }

            ValueExpression valueExpression = expression as ValueExpression;
            if (valueExpression != null)
            {
                // Picks the first free name among Value1, Value2, and so on, so each literal in
                // the tree gets its own entry in the shared dictionary. Example: with __UserID and
                // Value1 already present, the next value becomes Value2 and the text @Value2.
                int count = 0;
                String name;

                do
                {
                    count = count + 1;
                    // Invariant formatting keeps the digits of the name plain in any culture.
                    name = "Value" + count.ToString(NumberFormatInfo.InvariantInfo);
                }
                while (parameters.ContainsKey(name));

                parameters.Add(name, valueExpression.Value);
                return '@' + name;
            }

            return queryString;
        }

        private static string ParseOperator(IDictionary<string, object> parameters, OperatorExpression operation)
        {
            StringBuilder queryString = new StringBuilder();
            queryString.Append("(");
            switch (operation.Operator)
            {
                case OperatorExpression.OperatorType.And:
                    // An And with no operands renders (1=0), which matches no rows. The separator
                    // test relies on the builder holding only the opening parenthesis before the
                    // first operand.
                    if (operation.Operands.Count == 0) queryString.Append("1=0");
                    foreach (Expression value in operation.Operands)
                    {
                        if (queryString.Length > 1)
                        {
                            queryString.Append(" AND ");
                        }
                        queryString.Append(ParseFilter(parameters, value));
                    }
                    break;
                case OperatorExpression.OperatorType.Or:
                    // The same rules hold for Or: an empty list gives (1=0), and operands are
                    // joined with OR.
                    if (operation.Operands.Count == 0) queryString.Append("1=0");
                    foreach (Expression value in operation.Operands)
                    {
                        if (queryString.Length > 1)
                        {
                            queryString.Append(" OR ");
                        }
                        queryString.Append(ParseFilter(parameters, value));
                    }
                    break;
                // Bitwise operators join operands with T-SQL &, | and ^ and yield a number, so a
                // condition needs them inside a comparison: Equals(BitwiseAnd(FormFlags, 4), 4)
                // gives (([Form].[Flags] & @Value1) = @Value2).
                case OperatorExpression.OperatorType.BitwiseAnd:
                    if (operation.Operands.Count == 0) queryString.Append("1=0");
                    foreach (Expression value in operation.Operands)
                    {
                        if (queryString.Length > 1)
                        {
                            queryString.Append(" & ");
                        }
                        queryString.Append(ParseFilter(parameters, value));
                    }
                    break;
                case OperatorExpression.OperatorType.BitwiseOr:
                    if (operation.Operands.Count == 0) queryString.Append("1=0");
                    foreach (Expression value in operation.Operands)
                    {
                        if (queryString.Length > 1)
                        {
                            queryString.Append(" | ");
                        }
                        queryString.Append(ParseFilter(parameters, value));
                    }
                    break;
                case OperatorExpression.OperatorType.BitwiseExclusiveOr:
                    if (operation.Operands.Count == 0) queryString.Append("1=0");
                    foreach (Expression value in operation.Operands)
                    {
                        if (queryString.Length > 1)
                        {
                            queryString.Append(" ^ ");
                        }
                        queryString.Append(ParseFilter(parameters, value));
                    }
                    break;
                // Not reads only its first operand and ignores any others. Example: Not(IsNull(x))
                // gives (NOT (x IS NULL)).
                case OperatorExpression.OperatorType.Not:
                    queryString.Append("NOT ");
                    queryString.Append(ParseFilter(parameters, operation.Operands[0]));
                    break;
                case OperatorExpression.OperatorType.BitwiseNot:
                    if (operation.Operands.Count == 0) queryString.Append("1=0");
                    foreach (Expression value in operation.Operands)
                    {
                        if (queryString.Length > 1)
                        {
                            queryString.Append(" ~ ");
                        }
                        queryString.Append(ParseFilter(parameters, value));
                    }
                    break;
                // CHARINDEX returns the 1-based position of the value inside the column, or 0 when
                // absent. Example: column 'Sales Form' with value 'Form' gives 7, so the test > 0
                // holds.
                case OperatorExpression.OperatorType.Contains:
                    {
                        string propertyExpression = ParseFilter(parameters, operation.Operands[0]);
                        string value = ParseFilter(parameters, operation.Operands[1]);
                        queryString.Append(@"CHARINDEX(");
                        queryString.Append(value);
                        queryString.Append(@", ");
                        queryString.Append(propertyExpression);
                        queryString.Append(@") > 0");
                    }
                    break;
                // Compares the column's tail with the value. Example: 'OrderForm' (length 9) and
                // 'Form' (4) start at 9 - 4 + 1 = 6 and take up to 9 characters, giving 'Form', a
                // match. A value longer than the column gives a start below 1, an empty substring
                // and no match.
                case OperatorExpression.OperatorType.EndsWith:
                    {
                        // Each operand is parsed once and its text reused, so the column text
                        // appears three times and the value twice while only one parameter is
                        // added.
                        string propertyExpression = ParseFilter(parameters, operation.Operands[0]);
                        string value = ParseFilter(parameters, operation.Operands[1]);
                        queryString.Append(@"SUBSTRING(");
                        queryString.Append(propertyExpression);
                        queryString.Append(@", LEN(");
                        queryString.Append(propertyExpression);
                        queryString.Append(@") - LEN(");
                        queryString.Append(value);
                        queryString.Append(@") + 1, LEN(");
                        queryString.Append(propertyExpression);
                        queryString.Append(@")) = ");
                        queryString.Append(value);
                    }
                    break;
                // Compares the column's first LEN(value) characters with the value: 'OrderForm'
                // and 'Order' give SUBSTRING of 1 for 5, 'Order', a match.
                case OperatorExpression.OperatorType.StartsWith:
                    {
                        string propertyExpression = ParseFilter(parameters, operation.Operands[0]);
                        string value = ParseFilter(parameters, operation.Operands[1]);
                        queryString.Append(@"SUBSTRING(");
                        queryString.Append(propertyExpression);
                        queryString.Append(@", 1, ");
                        queryString.Append(@"LEN(");
                        queryString.Append(value);
                        queryString.Append(@")) = ");
                        queryString.Append(value);
                    }
                    break;
                // IsNull and IsNotNull apply to the first operand only.
                case OperatorExpression.OperatorType.IsNull:
                    queryString.Append(ParseFilter(parameters, operation.Operands[0]));
                    queryString.Append(@" IS NULL");
                    break;
                case OperatorExpression.OperatorType.IsNotNull:
                    queryString.Append(ParseFilter(parameters, operation.Operands[0]));
                    queryString.Append(@" IS NOT NULL");
                    break;
                case OperatorExpression.OperatorType.IsTrue:
                    queryString.Append(ParseFilter(parameters, operation.Operands[0]));
                    queryString.Append(" = 1");
                    break;
                case OperatorExpression.OperatorType.IsFalse:
                    queryString.Append(ParseFilter(parameters, operation.Operands[0]));
                    queryString.Append(" = 0");
                    break;
                // The six comparisons share one shape: left operand, symbol from
                // GetComparisonOperator, right operand. Example: GreaterThan(FormVersion, 3) gives
                // ([Form].[Version] > @Value1).
                case OperatorExpression.OperatorType.Equals:
                case OperatorExpression.OperatorType.NotEquals:
                case OperatorExpression.OperatorType.GreaterThan:
                case OperatorExpression.OperatorType.GreaterThanEquals:
                case OperatorExpression.OperatorType.LessThan:
                case OperatorExpression.OperatorType.LessThanEquals:
                    queryString.Append(ParseFilter(parameters, operation.Operands[0]));
                    queryString.Append(" ");
                    queryString.Append(GetComparisonOperator(operation.Operator));
                    queryString.Append(" ");
                    queryString.Append(ParseFilter(parameters, operation.Operands[1]));
                    break;
            }

            queryString.Append(")");
            return queryString.ToString();
        }

        /// <summary>
        /// Maps the six comparison kinds to T-SQL symbols. Its one caller passes only these six, so
        /// the ArgumentException is not reached from there.
        /// </summary>
        private static string GetComparisonOperator(OperatorExpression.OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorExpression.OperatorType.Equals:
                    return "=";
                case OperatorExpression.OperatorType.NotEquals:
                    return "<>";
                case OperatorExpression.OperatorType.GreaterThan:
                    return ">";
                case OperatorExpression.OperatorType.GreaterThanEquals:
                    return ">=";
                case OperatorExpression.OperatorType.LessThan:
                    return "<";
                case OperatorExpression.OperatorType.LessThanEquals:
                    return "<=";
                default:
                    throw new ArgumentException(SR.GetString("ErrorOperatorTypeNotSupported", operatorType));
            }
        }

        /// <summary>
        /// Returns a 0/1 column for one bit of a table's Flags; CONVERT to BIT turns any non-zero
        /// result into 1. Example: Flags 6 with flag 4 gives 6 &amp; 4 = 4, hence 1; Flags 3 gives
        /// 0. The description only labels the bit inside a SQL comment.
        /// </summary>
        private static string GetFlagColumn(string table, int flag, string description)
        {
            return "CONVERT(BIT, [" + table + "].[Flags] & " + flag + " /*" + description + "*/)";
        }

        /// <summary>
        /// Set of entity types the criteria reference, built with | in GetRelatedTypes and tested
        /// with &amp; in GetRelatedJoins; each named type has its own bit, so several can be set at
        /// once.
        /// </summary>
        [Flags]
        internal enum RelatedTypes
        {
            /// <summary>
            /// Starting value for the OR accumulation in GetRelatedTypes.
            /// </summary>
            None = 0x00,
            Form = 2,
            View = 4,
            StyleProfile = 8,
            Process = 16,
            Object = 32,
            /// <summary>
            /// 0x3f covers every named flag.
            /// </summary>
            All = 0x3f
        }

        /// <summary>
        /// Selects the entity type a query lists. Object and StyleProfile take 3 and 4 implicitly,
        /// so inserting a member before them would shift their values.
        /// </summary>
        internal enum ResultType
        {
            Form = 0,
            View = 1,
            Process = 2,
            Object,
            StyleProfile,
        }
    }
}
