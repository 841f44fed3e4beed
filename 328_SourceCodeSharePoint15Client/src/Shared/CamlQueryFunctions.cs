/*
 * Builds the View XML of SharePoint client CamlQuery objects, either from the dynamic PlanData of
 * an execution plan context or from explicit arguments. Text is appended to a StringBuilder in a
 * fixed order: View, ViewFields, Query (Where, then OrderBy), RowLimit, and the closing View. The
 * public builders share private helpers: BuildQuery nests field conditions and an external filter
 * under binary And/Or elements, GetComparison picks each operator, and SplitUserMulti expands
 * multi-user values. Paging is either a p_ID position on ListItemCollectionPosition or, for paging
 * with sorting, an In list of item IDs chosen by position, and GetFolderPath scopes queries under
 * the list root.
 */
using SourceCode.SharePoint15.Client.Shared.Paging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using CamlQuery = Microsoft.SharePoint.Client.CamlQuery;

namespace SourceCode.SharePoint15.Client.Shared
{
    /// <summary>
    /// Stateless static helpers: each call creates its own CamlQuery and StringBuilder, so calls
    /// share no state.
    /// </summary>
    public static class CamlQueryFunctions
    {
        /// <summary>
        /// CAML element names used as comparison operators. GetComparison returns one of these or
        /// the caller's own comparison text, and that text is written verbatim as an element name.
        /// </summary>
        public const string BEGINSWITH = "BeginsWith";
        public const string CONTAINS = "Contains";
        public const string EQUALS = "Eq";
        public const string NOTEQUALS = "Neq";
        public const string ISNOTNULL = "IsNotNull";
        /// <summary>
        /// Logical element names that join conditions in BuildQuery. AND is the default combiner.
        /// </summary>
        public const string AND = "And";
        public const string OR = "Or";

        /// <summary>
        /// Builds a query for items whose ScalarFieldName equals ScalarFieldValue, compared as
        /// ScalarFieldType. It writes no RowLimit and no OrderBy. The field name and type are
        /// written unescaped, so they must already be valid inside an XML attribute.
        /// </summary>
        public static CamlQuery CreateBasicItemByScalarFieldQuery(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The explicit cast to the concrete context is needed for PropertyExistsInPlanData.
            // Any other IClientExecutionPlanContext implementation makes it throw
            // InvalidCastException.
            var context = (ClientExecutionPlanContext)clientExecutionPlanContext;
            dynamic planData = clientExecutionPlanContext.PlanData;

            string field = planData.ScalarFieldName;
            string type = planData.ScalarFieldType;
            dynamic value = planData.ScalarFieldValue;

            var camlQuery = new CamlQuery();
            StringBuilder viewXml = new StringBuilder();
            viewXml.Append("<View>");

            string[] viewFields = null;
            // IncludeViewFields only gates the read; the names themselves come from ViewFields. If
            // it is absent or the array is empty, no ViewFields element is written.
            if (context.PropertyExistsInPlanData("IncludeViewFields"))
            {
                viewFields = planData.ViewFields;
            }

            if (viewFields != null && viewFields.Length > 0)
            {
                viewXml.Append("<ViewFields>");
                foreach (string viewField in viewFields)
                {
                    viewXml.Append("<FieldRef Name=\"");
                    viewXml.Append(viewField);
                    viewXml.Append("\" />");
                }
                viewXml.Append("</ViewFields>");
            }

            viewXml.Append("<Query><Where><Eq><FieldRef Name=\"");
            viewXml.Append(field);
            viewXml.Append("\"");
            viewXml.Append("/><Value Type=\"");
            viewXml.Append(type);
            viewXml.Append("\">");
            // Only the value is escaped, so a&b is written as a&amp;b. A null value gives null
            // from Escape, which Append ignores, leaving the Value element empty.
            string scalarValue = value != null ? value.ToString() : null;
            viewXml.Append(SecurityElement.Escape(scalarValue));
            viewXml.Append("</Value></Eq></Where></Query>");

            viewXml.Append("</View>");

            // Folder scoping is applied only for a non-empty URL; otherwise the query keeps its
            // default scope.
            if (context.PropertyExistsInPlanData("FolderServerRelativeUrl"))
            {
                string folderServerRelativeUrl = planData.FolderServerRelativeUrl;
                if (!string.IsNullOrEmpty(folderServerRelativeUrl))
                {
                    camlQuery.FolderServerRelativeUrl = folderServerRelativeUrl;
                }
            }

            camlQuery.ViewXml = viewXml.ToString();

            return camlQuery;
        }

        /// <summary>
        /// The query over the items directly in folderPath, without a filter.
        /// </summary>
        public static CamlQuery CreateCamlQuery(uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath)
        {
            return CreateCamlQuery(rowLimit, queryFields, comparison, list, folderPath, false);
        }

        /// <summary>
        /// Forwards to the ten-argument overload with a null content type. That overload lists
        /// every field of the list when includeViewFields is empty and always sorts by LinkFilename
        /// or Title.
        /// </summary>
        public static CamlQuery CreateCamlQuery(uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath, bool recurseiveAll, CAMLLogicalFilter filter = null, uint? pagingIdStartPosition = null, string[] includeViewFields = null)
        {
            return CreateCamlQuery(null, rowLimit, queryFields, comparison, list, folderPath, recurseiveAll, filter, pagingIdStartPosition, includeViewFields);
        }

        /// <summary>
        /// Builder driven by plan data. RecursiveAll, and later ListBaseType when no OrderBy is
        /// given, are read without an existence check, unlike every other setting here, which
        /// PropertyExistsInPlanData tests first.
        /// </summary>
        public static CamlQuery CreateCamlQuery(IClientExecutionPlanContext iClientExecutionPlanContext)
        {
            var clientExecutionPlanContext = (ClientExecutionPlanContext)iClientExecutionPlanContext;
            dynamic planData = clientExecutionPlanContext.PlanData;

            // List is used only for a document-set command, to build the folder path under its
            // root folder.
            Microsoft.SharePoint.Client.List list = planData.List;
            bool isDocumentSet = false;
            if (clientExecutionPlanContext.PropertyExistsInPlanData("IsDocumentSetCommand"))
            {
                isDocumentSet = planData.IsDocumentSetCommand;
            }

            var camlQuery = new CamlQuery();

            StringBuilder viewXml = new StringBuilder();
            bool recursiveAll = planData.RecursiveAll;
            // Scope RecursiveAll makes the query return items from all subfolders, not only from
            // the target folder.
            viewXml.Append(recursiveAll ? "<View Scope=\"RecursiveAll\">" : "<View>");

            List<string> viewFields = null;
            if (clientExecutionPlanContext.PropertyExistsInPlanData("IncludeViewFields"))
            {
                viewFields = planData.ViewFields;
            }

            if (viewFields != null && viewFields.Count > 0)
            {
                viewXml.Append("<ViewFields>");
                foreach (string viewField in viewFields)
                {
                    viewXml.Append("<FieldRef Name=\"");
                    viewXml.Append(viewField);
                    viewXml.Append("\" />");
                }
                viewXml.Append("</ViewFields>");
            }

            viewXml.Append("<Query>");
            // ViewQuery is raw CAML appended verbatim at the start of Query, ahead of anything
            // BuildQuery or AddOrderByClause writes.
            if (clientExecutionPlanContext.PropertyExistsInPlanData("ViewQuery") && !string.IsNullOrEmpty(planData.ViewQuery))
            {
                viewXml.Append(planData.ViewQuery);
            }

            if (clientExecutionPlanContext.PropertyExistsInPlanData("QueryFields"))
            {
                string comparison = string.Empty;
                IList<RuntimeField> queryFields = planData.QueryFields;
                CAMLLogicalFilter camlLogicalFilter = null;

                if (clientExecutionPlanContext.PropertyExistsInPlanData("CAMLLogicalFilter"))
                {
                    camlLogicalFilter = planData.CAMLLogicalFilter;
                }

                // The comparison comes from Operator if present, else from Comparison, else it is
                // Eq. For example, plan data holding only Comparison = Neq yields Neq for typed
                // fields that GetComparison does not override.
                if (clientExecutionPlanContext.PropertyExistsInPlanData("Operator"))
                {
                    comparison = planData.Operator;
                }
                else
                {
                    comparison = clientExecutionPlanContext.PropertyExistsInPlanData("Comparison") ? planData.Comparison : EQUALS;
                }

                // This combiner joins every condition in the Where, including the ContentTypeId
                // condition added below. So Or here also ORs the content-type match.
                string filterCombination = clientExecutionPlanContext.PropertyExistsInPlanData("FilterCombination") ? planData.FilterCombination : AND;

                // && binds tighter than ||, so BuildQuery is reached when there is at least one
                // query field or when a logical filter object exists, even if queryFields is null.
                if (queryFields != null && queryFields.Any() || camlLogicalFilter != null)
                {
                    if (clientExecutionPlanContext.PropertyExistsInPlanData("ContentType"))
                    {
                        Microsoft.SharePoint.Client.ContentType contentType = planData.ContentType;

                        // The content-type condition is added only when queryFields is non-null. A
                        // new list is built so that the caller's collection is left unchanged.
                        if (queryFields != null)
                        {
                            queryFields = new List<RuntimeField>(queryFields) { new RuntimeField("ContentTypeId", "ContentTypeId", false, false, contentType.Id) };
                        }
                    }

                    // Only this caller passes the context and the plan-data combiner; the explicit
                    // builders get the defaults, with no context and And.
                    BuildQuery(queryFields, comparison, viewXml, camlLogicalFilter, clientExecutionPlanContext, filterCombination);
                }
            }

            // OrderBy must follow Where inside Query. AddOrderByClause always writes one, either
            // from OrderBy or as a default sort.
            AddOrderByClause(clientExecutionPlanContext, viewXml);

            viewXml.Append("</Query>");

            if (clientExecutionPlanContext.PropertyExistsInPlanData("RowLimit"))
            {
                // A null RowLimit formats as an empty string, which gives an empty RowLimit
                // element.
                uint? rowLimit = planData.RowLimit;
                viewXml.Append(string.Format(CultureInfo.InvariantCulture, "<RowLimit>{0}</RowLimit>", rowLimit));
            }

            viewXml.Append("</View>");
            camlQuery.ViewXml = viewXml.ToString();

            if (clientExecutionPlanContext.PropertyExistsInPlanData("PagingIdStartPosition"))
            {
                // The page start is an item ID carried in PagingInfo; for example, a position of
                // 40 gives Paged=TRUE&p_ID=40.
                uint idPosition = planData.PagingIdStartPosition;
                camlQuery.ListItemCollectionPosition = new Microsoft.SharePoint.Client.ListItemCollectionPosition();
                camlQuery.ListItemCollectionPosition.PagingInfo = string.Format(CultureInfo.InvariantCulture, "Paged=TRUE&p_ID={0}", idPosition);
            }

            string folderServerRelativeUrl = string.Empty;
            if (clientExecutionPlanContext.PropertyExistsInPlanData("FolderServerRelativeUrl"))
            {
                folderServerRelativeUrl = planData.FolderServerRelativeUrl;
            }

            // A document-set command takes precedence: the folder comes from FolderPath under the
            // list root, and FolderServerRelativeUrl is ignored.
            if (isDocumentSet)
            {
                string folderPath = planData.FolderPath;
                camlQuery.FolderServerRelativeUrl = GetFolderPath(list, folderPath);
            }
            else if (!string.IsNullOrEmpty(folderServerRelativeUrl))
            {
                camlQuery.FolderServerRelativeUrl = folderServerRelativeUrl;
            }

            return camlQuery;
        }

        /// <summary>
        /// Writes OrderBy from the OrderBy dictionary, which maps a field name to a direction. When
        /// the dictionary is missing or empty, it writes a single default sort that depends on
        /// ListBaseType.
        /// </summary>
        private static void AddOrderByClause(ClientExecutionPlanContext clientExecutionPlanContext, StringBuilder stringBuilder)
        {
            bool orderByClauseCreated = false;

            if (clientExecutionPlanContext.PropertyExistsInPlanData("OrderBy"))
            {
                Dictionary<string, string> orderByFields = clientExecutionPlanContext.PlanData.OrderBy;

                if (orderByFields != null && orderByFields.Any())
                {
                    orderByClauseCreated = true;
                    stringBuilder.Append("<OrderBy>");
                    foreach (var keyValuePair in orderByFields)
                    {

                        string key = keyValuePair.Key;

                        //when fetching lookup columns it appends _value instead of _x0020_Value
                        if (key.EndsWith("_Value") && !key.EndsWith("_x0020_Value"))
                        {
                            // Replace removes every occurrence, so Author_Value becomes Author.
                            // Due_x0020_Value is excluded by the check above and stays as it is.
                            key = key.Replace("_Value", "");
                        }

                        // Only the exact, case-sensitive text DESC sorts descending; desc or any
                        // other value sorts ascending. A null direction throws
                        // NullReferenceException.
                        if (keyValuePair.Value.Equals("DESC"))
                        {
                            stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" {1}/>", key, "Ascending='FALSE' "));
                        }
                        else
                        {
                            stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" />", key));
                        }
                    }
                    stringBuilder.Append("</OrderBy>");
                }
            }

            // Document libraries sort by LinkFilename and other lists by Title.
            if (orderByClauseCreated == false)
            {
                Microsoft.SharePoint.Client.BaseType listBaseType = clientExecutionPlanContext.PlanData.ListBaseType;
                if (listBaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
                {
                    stringBuilder.Append("<OrderBy><FieldRef Name=\"LinkFilename\" /></OrderBy>");
                }
                else
                {
                    stringBuilder.Append("<OrderBy><FieldRef Name=\"Title\" /></OrderBy>");
                }
            }
        }

        /// <summary>
        /// Builds one page of a sorted result by selecting item IDs by position. List and
        /// PagingIndex must exist in plan data, otherwise ArgumentException names the missing
        /// property. The scope is always RecursiveAll and no ViewFields are written. PageSize must
        /// be non-null, because .Value throws InvalidOperationException otherwise.
        /// </summary>
        public static CamlQuery CreatePagingAndSortingCamlQuery(IClientExecutionPlanContext clietnExecutionPlanContext)
        {
            var clientExecutionPlanContext = (ClientExecutionPlanContext)clietnExecutionPlanContext;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("List"))
            {
                throw new ArgumentException("List");
            }

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("PagingIndex"))
            {
                throw new ArgumentException("PagingIndex");
            }

            dynamic planData = clietnExecutionPlanContext.PlanData;

            PagingIndex pagingIndex = planData.PagingIndex;
            CamlQuery camlQuery = new CamlQuery();
            StringBuilder sb = new StringBuilder();

            AddViewScopeElementStart(true, sb);

            string contentTypeId = null;

            if (clientExecutionPlanContext.PropertyExistsInPlanData("ContentType"))
            {
                Microsoft.SharePoint.Client.ContentType contentType = planData.ContentType;
                // An absent or null content type leaves contentTypeId null, which drops the
                // content-type condition from the Where.
                contentTypeId = contentType?.StringId;
            }

            uint? pageSize = planData.PageSize;

            // ItemPositionIndex supplies the map from position to ID, and PagingStartingVector
            // supplies the first position of the page.
            BuildPagingAndSortingSpecificCamlQuery(pagingIndex.ItemPositionIndex, pageSize.Value, pagingIndex.PagingStartingVector.PagingIndexStartingPosition, contentTypeId, sb);
            AddRowLimitViewElement(pageSize.Value, sb, true);

            camlQuery.ViewXml = sb.ToString();
            // The query is also stored back into plan data, so later steps that share this context
            // can read it from CamlQuery.
            planData.CamlQuery = camlQuery;
            return camlQuery;
        }

        /// <summary>
        /// Explicit-argument form of the paging-and-sorting query. pagingAndSortingIdCollection
        /// maps item positions to IDs, and pagingIndexStartingPosition picks the first position. A
        /// null list or a missing start position throws ArgumentNullException before anything is
        /// built.
        /// </summary>
        public static CamlQuery CreatePagingAndSortingCamlQuery(Microsoft.SharePoint.Client.ContentType contentType, uint pageSize, Microsoft.SharePoint.Client.List list, string folderPath, bool recursiveAll, uint? pagingIndexStartingPosition, IList<string> viewFields, IDictionary<uint, uint> pagingAndSortingIdCollection)
        {
            if (list == null) { throw new ArgumentNullException("list"); }
            if (!pagingIndexStartingPosition.HasValue) { throw new ArgumentNullException("pagingIndexStartingPosition"); }

            var camlQuery = new CamlQuery();
            StringBuilder sb = new StringBuilder();

            AddViewScopeElementStart(recursiveAll, sb);
            AddViewFieldsToQuery(viewFields, sb);
            string contentTypeId = contentType?.StringId;
            // Unlike the plan-data form, this one honours recursiveAll and writes the given view
            // fields.
            BuildPagingAndSortingSpecificCamlQuery(pagingAndSortingIdCollection, pageSize, pagingIndexStartingPosition.Value, contentTypeId, sb);
            AddRowLimitViewElement(pageSize, sb, true);
            camlQuery.ViewXml = sb.ToString();

            return camlQuery;
        }

        /// <summary>
        /// Builder that takes a content type and view fields but no ordering. Without
        /// includeViewFields it lists every field of the list, which enumerates list.Fields. It
        /// always sorts by LinkFilename or Title, and an empty folderPath scopes the query to the
        /// list root.
        /// </summary>
        public static CamlQuery CreateCamlQuery(Microsoft.SharePoint.Client.ContentType contentType, uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath, bool recursiveAll, CAMLLogicalFilter filter, uint? pagingIdStartPosition, string[] includeViewFields)
        {
            if (list == null) { throw new ArgumentNullException("list"); }

            var camlQuery = new CamlQuery();
            StringBuilder viewXml = new StringBuilder();

            viewXml.Append(recursiveAll ? "<View Scope=\"RecursiveAll\">" : "<View>");

            if (includeViewFields != null && includeViewFields.Length > 0)
            {
                viewXml.Append("<ViewFields>");
                foreach (string viewField in includeViewFields)
                {
                    viewXml.Append("<FieldRef Name=\"");
                    viewXml.Append(viewField);
                    viewXml.Append("\" />");
                }
                viewXml.Append("</ViewFields>");

            }
            else if (list.Fields.Any())
            {
                viewXml.Append("<ViewFields>");
                foreach (Microsoft.SharePoint.Client.Field viewField in list.Fields)
                {
                    viewXml.Append("<FieldRef Name=\"");
                    viewXml.Append(viewField.InternalName);
                    viewXml.Append("\" />");
                }
                viewXml.Append("</ViewFields>");
            }

            viewXml.Append("<Query>");

            if (queryFields != null && queryFields.Any() || filter != null)
            {
                if (contentType != null && queryFields != null)
                {
                    queryFields = new List<RuntimeField>(queryFields) { new RuntimeField("ContentTypeId", "ContentTypeId", false, false, contentType.Id) };
                }
                // No context or combiner is passed, so conditions here are always joined with And.
                BuildQuery(queryFields, comparison, viewXml, filter);
            }

            viewXml.Append(list.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary ? "<OrderBy><FieldRef Name=\"LinkFilename\" /></OrderBy>" : "<OrderBy><FieldRef Name=\"Title\" /></OrderBy>");

            viewXml.Append("</Query>");

            viewXml.Append("<RowLimit>");
            viewXml.Append(rowLimit.ToString(CultureInfo.InvariantCulture));
            viewXml.Append("</RowLimit>");

            viewXml.Append("</View>");
            camlQuery.ViewXml = viewXml.ToString();

            if (pagingIdStartPosition.HasValue)
            {
                camlQuery.ListItemCollectionPosition = new Microsoft.SharePoint.Client.ListItemCollectionPosition();
                camlQuery.ListItemCollectionPosition.PagingInfo = string.Format(CultureInfo.InvariantCulture, "Paged=TRUE&p_ID={0}", pagingIdStartPosition.Value);
            }

            camlQuery.FolderServerRelativeUrl = GetFolderPath(list, folderPath);

            return camlQuery;
        }

        /// <summary>
        /// Expands each UserMulti condition, whose type is matched ignoring case, into one
        /// condition per semicolon-separated value; for example, 3;7 becomes two conditions with 3
        /// and 7. Empty entries are dropped, so 3;;7 gives the same two, and a value of only ;
        /// gives none, which removes that condition. Other fields are passed through as the same
        /// instances.
        /// </summary>
        private static IList<RuntimeField> SplitUserMulti(IList<RuntimeField> queryFields)
        {
            IList<RuntimeField> fields = new List<RuntimeField>();

            foreach (var item in queryFields)
            {
                if (item.Value != null && item.TypeAsString != null && item.TypeAsString.Equals("UserMulti"
                    , StringComparison.OrdinalIgnoreCase))

                {
                    var splitValues = item.Value.ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var splitValue in splitValues)
                    {
                        var field = new RuntimeField(item.InternalName, item.TypeAsString, splitValue);
                        fields.Add(field);
                    }
                }
                else
                {
                    fields.Add(item);
                }
            }

            return fields;
        }

        /// <summary>
        /// Writes the Where element. Fields without a value, and fields whose internal name starts
        /// with "k2_int" in any casing, are dropped. A filter text of "NotSupported" counts as no
        /// filter.
        /// </summary>
        private static void BuildQuery(IList<RuntimeField> queryFields, string comparison, StringBuilder sb, CAMLLogicalFilter camlLogicalFilter, ClientExecutionPlanContext clientExecutionPlanContext = null, string filterCombination = CamlQueryFunctions.AND)
        {
            // Fields are dropped here, before the split, so fieldCount and getLoopCount below
            // count the conditions left after UserMulti expansion.
            IList<RuntimeField> fields = (queryFields ?? new List<RuntimeField>()).Where(runtimeField => runtimeField.Value != null && !runtimeField.InternalName.ToLowerInvariant().StartsWith("k2_int")).ToList();
            int getLoopCount = 1;
            // CamlFilters turns the logical filter, and the context when one is given, into CAML
            // text, which is appended unescaped.
            CamlFilters camlFilters = new CamlFilters(camlLogicalFilter, clientExecutionPlanContext);
            string filter = camlFilters.GetCamlQueryFilter();
            bool filterUsable = !string.IsNullOrEmpty(filter) && !filter.Equals("NotSupported", StringComparison.OrdinalIgnoreCase);
            // This is computed before the split. It tells whether one extra combiner is needed to
            // pair the external filter text with the field conditions.
            bool queryFieldFilter = filterUsable && fields.Any();

            fields = SplitUserMulti(fields);
            // With no field condition and no usable filter, no Where is written: an empty one
            // makes the query invalid.
            if (!fields.Any() && !filterUsable)
            {
                return;
            }

            int fieldCount = fields.Count;
            sb.Append("<Where>");
            // CAML And/Or take exactly two children, so n conditions need n-1 combiners, plus one
            // more when a filter is present. All opening tags are written first, and the closing
            // tags are placed in the loop to build a left-leaning tree. With three fields and no
            // filter the result is And(And(c1,c2),c3); with a filter F and two fields it is
            // And(And(F,c1),c2).
            if (queryFieldFilter)
            {
                sb.Append("<" + filterCombination + ">");
            }

            if (fieldCount > 1)
            {
                for (int i = 1; i < fieldCount; i++)
                {
                    sb.Append("<" + filterCombination + ">");
                }
            }

            if (filterUsable)
            {
                sb.Append(filter);
            }

            if (fields.Any())
            {
                foreach (var field in fields)
                {
                    if (field.Value != null)
                    {
                        // The value is escaped before GetComparison, so its wildcard and boolean
                        // checks see escaped text; for example, a&b* becomes BeginsWith on
                        // a&amp;b. The field name and type are written unescaped.
                        string fieldValue = field.Value != null ? SecurityElement.Escape(field.Value.ToString()) : null;
                        string typeAsString = field.TypeAsString;
                        string fieldComparison = GetComparison(comparison, typeAsString, fieldValue, out fieldValue);
                        sb.Append("<");
                        sb.Append(fieldComparison);
                        sb.Append(">");
                        sb.Append("<FieldRef Name=\"");
                        sb.Append(field.InternalName);
                        sb.Append("\"");
                        if (typeAsString != null)
                        {
                            // User and UserMulti values are matched as user IDs through LookupId.
                            // They are trimmed, so the entry ' 7' split from 3; 7 is compared as
                            // 7. This type check is case-sensitive.
                            if (typeAsString.Equals("UserMulti") || typeAsString.Equals("User"))
                            {
                                sb.Append(" LookupId=\"true\"");
                                fieldValue = fieldValue.Trim();
                            }
                        }
                        sb.Append("/>"); // close FieldRef element
                        sb.Append("<Value Type=\"");
                        sb.Append(typeAsString);
                        // DateTime values get IncludeTimeValue so that the time part is compared,
                        // not only the date.
                        if (typeAsString != null && typeAsString.Equals("DateTime", StringComparison.OrdinalIgnoreCase))
                        {
                            sb.Append("\" IncludeTimeValue='TRUE'>");
                        }
                        else
                        {
                            sb.Append("\">");
                        }
                        sb.Append(fieldValue);
                        sb.Append("</Value>");
                        sb.Append("</"); // close comparison element
                        sb.Append(fieldComparison);
                        sb.Append(">");

                        // From the second condition up to the one before the last, one combiner
                        // closes after each condition, pairing the tree built so far. The last
                        // closing tag is written after the loop, and a single field with no filter
                        // gets no combiner at all.
                        if (getLoopCount > 1 && getLoopCount != fieldCount)
                        {
                            sb.Append("</" + filterCombination + ">");
                        }

                        // With a filter, the first condition closes the innermost combiner, which
                        // pairs it with the filter text.
                        if (queryFieldFilter && getLoopCount == 1)
                        {
                            sb.Append("</" + filterCombination + ">");
                        }

                        getLoopCount++;
                    }
                }

                // Closes the outermost combiner, which was opened only when there are at least two
                // conditions.
                if (fieldCount > 1)
                {
                    sb.Append("</" + filterCombination + ">");
                }
            }
            sb.Append("</Where>");
        }

        /// <summary>
        /// Chooses the CAML operator for one condition and returns the value to write through
        /// returnValue. The checks run in order and the first match wins: no type gives Eq with the
        /// value unchanged, asterisks at both ends give Contains, and a trailing asterisk gives
        /// BeginsWith. Boolean-like types, DateTime and Computed force Eq, and any other type uses
        /// the caller's comparison.
        /// </summary>
        private static string GetComparison(string comparison, string typeAsString, string fieldValue, out string returnValue)
        {
            if (string.IsNullOrEmpty(typeAsString))
            {
                returnValue = fieldValue;
                return CamlQueryFunctions.EQUALS;
            }

            // Every asterisk is removed, not only the outer ones, so *a*b* gives Contains with ab.
            // A lone * also matches and gives Contains with an empty value. A value with only a
            // leading asterisk, such as *ab, matches no wildcard case and keeps its asterisk.
            if (fieldValue.StartsWith("*", StringComparison.OrdinalIgnoreCase) && fieldValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = fieldValue.Replace("*", string.Empty);
                return CamlQueryFunctions.CONTAINS;
            }

            // Wildcards are tested before the type checks, so a Boolean value tru* becomes
            // BeginsWith and is not turned into 0 or 1.
            if (fieldValue.EndsWith("*", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = fieldValue.Replace("*", string.Empty);
                return CamlQueryFunctions.BEGINSWITH;
            }

            // Boolean-like types are compared as 0 or 1, ignoring case: false, 0 and no map to 0,
            // and true, 1 and yes map to 1. Any other text passes through unchanged, and the
            // operator is always Eq whatever the caller asked for.
            if (typeAsString.Equals("Boolean", StringComparison.OrdinalIgnoreCase)
                || typeAsString.Equals("Attachments", StringComparison.OrdinalIgnoreCase)
                || typeAsString.Equals("Recurrence", StringComparison.OrdinalIgnoreCase)
                || typeAsString.Equals("AllDayEvent", StringComparison.OrdinalIgnoreCase))
            {
                if (fieldValue.Equals("false", StringComparison.OrdinalIgnoreCase)
                    || fieldValue.Equals("0", StringComparison.OrdinalIgnoreCase)
                    || fieldValue.Equals("no", StringComparison.OrdinalIgnoreCase))
                {
                    returnValue = "0";
                }
                else if (fieldValue.Equals("true", StringComparison.OrdinalIgnoreCase)
                    || fieldValue.Equals("1", StringComparison.OrdinalIgnoreCase)
                    || fieldValue.Equals("yes", StringComparison.OrdinalIgnoreCase))
                {
                    returnValue = "1";
                }
                else
                {
                    returnValue = fieldValue;
                }

                return CamlQueryFunctions.EQUALS;
            }

            if (typeAsString.Equals("DateTime", StringComparison.OrdinalIgnoreCase)
                    || typeAsString.Equals("Computed", StringComparison.OrdinalIgnoreCase))
            {
                returnValue = fieldValue;
                return CamlQueryFunctions.EQUALS;
            }

            // Remaining types, such as Text or Number, use the caller's comparison, for example
            // Neq or Contains, with the value unchanged.
            returnValue = fieldValue;
            return comparison;
        }

        /// <summary>
        /// This overload and the next two forward to the eleven-argument builder with a null
        /// content type. This one also passes no paging position and no view fields.
        /// </summary>
        public static CamlQuery CreateCamlQuery(uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath, bool recursiveAll, CAMLLogicalFilter filter, Dictionary<string, string> orderByFields = null)
        {
            return CreateCamlQuery(null, rowLimit, queryFields, comparison, list, folderPath, recursiveAll, filter, null, null, orderByFields
            );
        }

        public static CamlQuery CreateCamlQuery(uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath, bool recurseiveAll, CAMLLogicalFilter filter, uint? pagingIdStartPosition, Dictionary<string, string> orderByFields = null)
        {
            return CreateCamlQuery(null, rowLimit, queryFields, comparison, list, folderPath, recurseiveAll, filter, pagingIdStartPosition, null, orderByFields);
        }

        public static CamlQuery CreateCamlQuery(uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath, bool recurseiveAll, CAMLLogicalFilter filter, uint? pagingIdStartPosition, string[] includeViewFields, Dictionary<string, string> orderByFields = null)
        {
            return CreateCamlQuery(null, rowLimit, queryFields, comparison, list, folderPath, recurseiveAll, filter, pagingIdStartPosition, includeViewFields, orderByFields);
        }

        /// <summary>
        /// Main explicit builder. Paging by item ID and explicit ordering cannot be combined:
        /// passing both throws InvalidOperationException before anything is built. Without
        /// includeViewFields it lists every field of the list, which enumerates list.Fields.
        /// </summary>
        public static CamlQuery CreateCamlQuery(Microsoft.SharePoint.Client.ContentType contentType, uint rowLimit, IList<RuntimeField> queryFields, string comparison, Microsoft.SharePoint.Client.List list, string folderPath, bool recursiveAll, CAMLLogicalFilter filter, uint? pagingIdStartPosition, string[] includeViewFields, Dictionary<string, string> orderByFields)
        {
            if (list == null) { throw new ArgumentNullException("list"); }

            bool orderByFieldsAreNotNullOrEmpty = orderByFields != null && orderByFields.Any();
            bool pagingIdStartPositionIsHasValue = pagingIdStartPosition.HasValue;

            if (pagingIdStartPositionIsHasValue && orderByFieldsAreNotNullOrEmpty)
            {
                throw new InvalidOperationException();
            }

            var camlQuery = new CamlQuery();
            StringBuilder viewXml = new StringBuilder();

            AddViewScopeElementStart(recursiveAll, viewXml);

            if (includeViewFields != null && includeViewFields.Length > 0)
            {
                AddViewFieldsToQuery(includeViewFields, viewXml);
            }
            else if (list.Fields.Any())
            {
                AddViewFieldsToQuery(list.Fields.ToList(), viewXml);
            }

            viewXml.Append("<Query>");

            if (queryFields != null && queryFields.Any() || filter != null)
            {
                if (contentType != null && queryFields != null)
                {
                    queryFields = new List<RuntimeField>(queryFields) { new RuntimeField("ContentTypeId", "ContentTypeId", false, false, contentType.Id) };
                }
                BuildQuery(queryFields, comparison, viewXml, filter);
            }

            if (orderByFieldsAreNotNullOrEmpty)
            {
                // Each sort key gets its own FieldRef in a single OrderBy element. A value of
                // "DESC" in any casing sorts descending.
                viewXml.Append("<OrderBy>");
                foreach (var keyValuePair in orderByFields)
                {
                    // Keys are written as given, without the _Value trimming that AddOrderByClause
                    // applies, and DESC is matched here ignoring case.
                    viewXml.Append(string.Format(CultureInfo.InvariantCulture, "<FieldRef Name=\"{0}\" {1}/>", keyValuePair.Key, keyValuePair.Value.Equals("DESC", StringComparison.OrdinalIgnoreCase) ? "Ascending='FALSE' " : string.Empty));
                }
                viewXml.Append("</OrderBy>");
            }
            else
            {
                if (list.BaseType == Microsoft.SharePoint.Client.BaseType.DocumentLibrary)
                {
                    //if we passed view columns in the query, only add linkfilename if it was included in the list of columns, to avoid error:
                    //Microsoft.SharePoint.Client.InvalidClientQueryException: The following columns were in the OrderBy element of the query but not in a View element: 'LinkFilename'. 
                    if (includeViewFields != null && includeViewFields.Length > 0)
                    {
                        // This is an exact, case-sensitive array lookup; if the column is absent,
                        // no OrderBy element is written at all.
                        if (includeViewFields.Contains("LinkFilename"))
                        {
                            viewXml.Append("<OrderBy><FieldRef Name=\"LinkFilename\" /></OrderBy>");
                        }
                    }
                    else
                    {
                        viewXml.Append("<OrderBy><FieldRef Name=\"LinkFilename\" /></OrderBy>");
                    }
                }
                else
                {
                    //if we passed view columns in the query, only add title if it was included in the list of columns, to avoid error:
                    //Microsoft.SharePoint.Client.InvalidClientQueryException: The following columns were in the OrderBy element of the query but not in a View element: 'Title'. 
                    if (includeViewFields != null && includeViewFields.Length > 0)
                    {
                        if (includeViewFields.Contains("Title"))
                        {
                            viewXml.Append("<OrderBy><FieldRef Name=\"Title\" /></OrderBy>");
                        }
                    }
                    else
                    {
                        viewXml.Append("<OrderBy><FieldRef Name=\"Title\" /></OrderBy>");
                    }
                }
            }

            viewXml.Append("</Query>");

            if (pagingIdStartPositionIsHasValue)
            {
                camlQuery.ListItemCollectionPosition = new Microsoft.SharePoint.Client.ListItemCollectionPosition();
                camlQuery.ListItemCollectionPosition.PagingInfo = string.Format(CultureInfo.InvariantCulture, "Paged=TRUE&p_ID={0}", pagingIdStartPosition.Value);
            }

            // An empty folderPath scopes the query to the list root. RowLimit and the closing View
            // tag come last, so this call must follow the closing Query tag.
            camlQuery.FolderServerRelativeUrl = GetFolderPath(list, folderPath);
            AddRowLimitViewElement(rowLimit, viewXml, true);
            camlQuery.ViewXml = viewXml.ToString();

            return camlQuery;
        }

        /// <summary>
        /// Builds a view with no Query element: an optional Method element, the given fields and a
        /// row limit. XmlWriter escapes attribute values, which the string-built builders do not
        /// do.
        /// </summary>
        public static CamlQuery CreateCamlQuery(uint rowLimit, string method, Microsoft.SharePoint.Client.FieldCollection fields, bool recursiveAll)
        {
            var camlQuery = new CamlQuery();

            // Omitting the declaration makes ViewXml start directly with the View element.
            var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true };

            var viewXml = new StringBuilder();
            using (var xmlWriterView = XmlWriter.Create(viewXml, xmlWriterSettings))
            {
                xmlWriterView.WriteStartElement("View");
                if (recursiveAll)
                {
                    xmlWriterView.WriteAttributeString("Scope", "RecursiveAll");
                }

                if (!string.IsNullOrEmpty(method))
                {
                    xmlWriterView.WriteStartElement("Method");
                    xmlWriterView.WriteAttributeString("Name", method);
                    xmlWriterView.WriteEndElement();
                }

                if (fields != null && fields.Any())
                {
                    xmlWriterView.WriteStartElement("ViewFields");
                    foreach (Microsoft.SharePoint.Client.Field field in fields)
                    {
                        xmlWriterView.WriteStartElement("FieldRef");
                        xmlWriterView.WriteAttributeString("Name", field.InternalName);
                        xmlWriterView.WriteEndElement();
                    }
                    xmlWriterView.WriteEndElement();
                }

                xmlWriterView.WriteElementString("RowLimit", rowLimit.ToString(CultureInfo.InvariantCulture));
                xmlWriterView.WriteEndElement();
            }
            // The writer flushes into viewXml when the using block disposes it, so ToString must
            // come after the block.
            camlQuery.ViewXml = viewXml.ToString();

            return camlQuery;
        }

        /// <summary>
        /// A null or empty folderPath means the list root. Otherwise the path is formatted by
        /// UrlFunctions and appended to the root URL with no separator added here.
        /// </summary>
        private static string GetFolderPath(Microsoft.SharePoint.Client.List list, string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return list.RootFolder.ServerRelativeUrl;
            }

            folderPath = UrlFunctions.GetFormattedRelativeUrl(folderPath, true);
            return list.RootFolder.ServerRelativeUrl + folderPath;
        }

        private static void AddViewScopeElementStart(bool recursiveAll, StringBuilder stringBuilder)
        {
            stringBuilder.Append(recursiveAll ? "<View Scope=\"RecursiveAll\">" : "<View>");
        }

        /// <summary>
        /// Every caller passes true, so RowLimit is always the last child of View and this call
        /// ends the XML.
        /// </summary>
        private static void AddRowLimitViewElement(uint rowLimit, StringBuilder stringBuilder, bool closeViewElement = false)
        {
            stringBuilder.Append("<RowLimit>");
            stringBuilder.Append(rowLimit.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append("</RowLimit>");

            if (closeViewElement)
            {
                CloseViewElement(stringBuilder);
            }
        }

        private static void CloseViewElement(StringBuilder stringBuilder)
        {
            stringBuilder.Append("</View>");
        }

        /// <summary>
        /// Writes nothing for a null or empty list, so no ViewFields element appears. Names are
        /// written unescaped.
        /// </summary>
        private static void AddViewFieldsToQuery(IList<string> viewFields, StringBuilder stringBuilder)
        {
            if (viewFields != null && viewFields.Any())
            {
                stringBuilder.Append("<ViewFields>");
                foreach (string viewField in viewFields)
                {
                    AddViewFieldToQuery(viewField, stringBuilder);
                }
                stringBuilder.Append("</ViewFields>");
            }
        }

        /// <summary>
        /// Overload for Field objects; it writes each field's InternalName.
        /// </summary>
        private static void AddViewFieldsToQuery(IList<Microsoft.SharePoint.Client.Field> viewFields, StringBuilder stringBuilder)
        {
            if (viewFields != null && viewFields.Any())
            {
                stringBuilder.Append("<ViewFields>");
                foreach (Microsoft.SharePoint.Client.Field viewField in viewFields)
                {
                    AddViewFieldToQuery(viewField.InternalName, stringBuilder);
                }
                stringBuilder.Append("</ViewFields>");
            }
        }

        private static void AddViewFieldToQuery(string viewField, StringBuilder stringBuilder)
        {
            stringBuilder.Append("<FieldRef Name=\"");
            stringBuilder.Append(viewField);
            stringBuilder.Append("\" />");
        }

        /// <summary>
        /// Writes a Query whose Where keeps only the items whose IDs fall in the page window.
        /// Positions from pagingIndexStartingPosition up to, but not including, start plus pageSize
        /// are looked up in the position-to-ID map. For example, start 11 with pageSize 10 checks
        /// positions 11 to 20 and writes the IDs found, skipping positions that are missing.
        /// </summary>
        private static void BuildPagingAndSortingSpecificCamlQuery(IDictionary<uint, uint> idValueAndPositions, uint pageSize, uint pagingIndexStartingPosition, string contentTypeId, StringBuilder sb)
        {
            // Positions are 1-based: a start of 0 with a non-empty map throws, while a start of 0
            // with an empty map passes and produces the fallback value.
            if (pagingIndexStartingPosition == 0 && idValueAndPositions.Count > 0)
            {
                throw new ArgumentException("pagingIdStartingPosition");
            }

            bool valueIsNotFound = true;
            uint maxIdPosition = pagingIndexStartingPosition + pageSize;

            // Without a content type the Where is a lone In on ID; with one, the In is paired with
            // an Eq on ContentTypeId under And.
            if (contentTypeId == null)
            {
                sb.Append("<Query>" +
                "<Where>");
                sb.Append("<In>");
                sb.Append("<FieldRef Name='ID' />");
                sb.Append("<Values>");

                for (uint i = pagingIndexStartingPosition; i < maxIdPosition; i++)
                {
                    uint id;
                    if (idValueAndPositions.TryGetValue(i, out id))
                    {
                        sb.Append(
                        string.Format(CultureInfo.InvariantCulture,
                            "<Value Type='Number'>{0}</Value>",
                            id));
                        valueIsNotFound = false;
                    }

                }

                //We dont have 0 based indexing for sharepoint so garantie at least one value so we dont get exception.
                if (valueIsNotFound)
                {
                    // Writing 0 when no position matched keeps the Values list non-empty.
                    // SharePoint item IDs start at 1, so this value matches no item.
                    sb.Append("<Value Type='Number'>0</Value>");
                }

                sb.Append("</Values>");
                sb.Append("</In>" +
                    "</Where>" +
                    "</Query>");
            }
            else
            {
                sb.Append("<Query>" +
                    "<Where>" +
                        "<And>");
                sb.Append("<Eq>");
                // contentTypeId is the StringId of the content type and is inserted unescaped.
                sb.Append(
                    string.Format(CultureInfo.InvariantCulture,
                        "<FieldRef Name='ContentTypeId' /><Value Type='ContentTypeId'>{0}</Value>",
                        contentTypeId));
                sb.Append("</Eq>");
                sb.Append("<In>");
                sb.Append("<FieldRef Name='ID' />");
                sb.Append("<Values>");

                for (var i = pagingIndexStartingPosition; i < maxIdPosition; i++)
                {
                    uint id;
                    if (idValueAndPositions.TryGetValue(i, out id))
                    {
                        sb.Append(
                            string.Format(CultureInfo.InvariantCulture,
                                "<Value Type='Number'>{0}</Value>",
                                id));
                        valueIsNotFound = false;
                    }
                }

                // Same fallback as in the branch without a content type: ID 0 keeps Values
                // non-empty when no position in the window has an ID.
                if (valueIsNotFound)
                {
                    sb.Append("<Value Type='Number'>0</Value>");
                }

                sb.Append("</Values>");
                sb.Append("</In>" +
                        "</And>" +
                    "</Where>" +
                "</Query>");
            }
        }
    }
}
