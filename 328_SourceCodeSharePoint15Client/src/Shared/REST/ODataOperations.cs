/*
 * Builds the OData query-string fragments used against SharePoint list item REST endpoints:
 * $select, $expand, $filter, $orderby, $top and Id-based paging. It also translates an XML filter
 * tree into an OData $filter expression. Each Add... method returns a fragment that starts with
 * the prefix the base class produces for the requested QueryStringParameterType, so callers
 * concatenate the fragments in order onto an endpoint URL. ResolveFilter walks and/or nodes and
 * hands each leaf to Resolve, which maps the operator name through GetOperator, finds the field
 * type through DeterminePropertyTypeAsString and formats the clause with
 * GetODataOperatorQueryOptionString. CreatePagingIndexDictionary combines these pieces into one
 * GET request, filters the returned items in memory and maps page positions to item Ids, and along
 * the way overwrites the shared InputPropertyRuntimeFields that the type lookup reads.
 */
namespace SourceCode.SharePoint15.Client.Shared.REST
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    using Microsoft.SharePoint.Client;


    using ListItem = SourceCode.SharePoint15.Client.Shared.REST.JsonData.ListItem;

    /// <summary>
    /// Takes the site URL, service timeout, AppendQueryStringParameterType and
    /// PrepareListItemsBaseQuery from RESTQueryFunctions. The only instance state of its own is
    /// InputPropertyRuntimeFields, so filter resolution on one instance sees whichever field list
    /// was set last.
    /// </summary>
    public class ODataOperations : RESTQueryFunctions, IODataOperations
    {
        /// <summary>
        /// Leaves InputPropertyRuntimeFields null. DeterminePropertyTypeAsString iterates it, so it
        /// must be assigned before resolving a filter on a property whose name does not contain
        /// _Value.
        /// </summary>
        public ODataOperations(int serviceTimeout, string siteUrl) : base(serviceTimeout, siteUrl)
        {
        }

        /// <summary>
        /// Stores the runtime fields whose InternalName and TypeAsString drive the type lookup when
        /// XML filters are resolved.
        /// </summary>
        public ODataOperations(int serviceTimeOut, string siteUrl, IList<RuntimeField> inputPropertyRuntimeFields)
            : base(serviceTimeOut, siteUrl)
        {
            InputPropertyRuntimeFields = inputPropertyRuntimeFields;
        }

        /// <summary>
        /// Read only by DeterminePropertyTypeAsString. CreatePagingIndexDictionary replaces it with
        /// its methodFilterFields argument before it resolves the method filter.
        /// </summary>
        public IList<RuntimeField> InputPropertyRuntimeFields { get; set; }

        #region IODataOperations Members

        /// <summary>
        /// Joins each field's EntityPropertyName, not its display or internal name, into a
        /// comma-separated $select list. Null or empty input yields an empty string with no prefix,
        /// so callers can append the result unconditionally.
        /// </summary>
        public string AddSelectQueryOption(ICollection<RuntimeField> selectOptions, QueryStringParameterType queryStringParameterType)
        {
            if (selectOptions == null || selectOptions.Count <= 0)
            {
                return string.Empty;
            }

            StringBuilder sbSelectQuery = new StringBuilder();
            sbSelectQuery.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbSelectQuery.Append("$select=");

            // count is 1-based, so a comma goes after every item except the last. Title, Id and
            // Author give $select=Title,Id,Author with no trailing comma.
            int count = 1;
            foreach (RuntimeField field in selectOptions)
            {
                sbSelectQuery.Append(field.EntityPropertyName);
                if (selectOptions.Count > 1 && count < selectOptions.Count)
                {
                    sbSelectQuery.Append(",");
                }

                count++;
            }

            return sbSelectQuery.ToString();
        }

        /// <summary>
        /// Same as the RuntimeField overload, but takes the property names directly.
        /// </summary>
        public string AddSelectQueryOption(IEnumerable<string> selectOptions, QueryStringParameterType queryStringParameterType)
        {
            // Materializes the sequence once, so Count and the loop see the same items and a lazy
            // query is not enumerated twice.
            var localselectOptions = selectOptions as IList<string> ?? selectOptions.ToList();
            if (selectOptions == null || localselectOptions.Count <= 0)
            {
                return string.Empty;
            }

            StringBuilder sbSelectQuery = new StringBuilder();
            sbSelectQuery.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbSelectQuery.Append("$select=");

            int count = 1;
            foreach (string selectOption in localselectOptions)
            {
                sbSelectQuery.Append(selectOption);
                if (localselectOptions.Count > 1 && count < localselectOptions.Count)
                {
                    sbSelectQuery.Append(",");
                }

                count++;
            }

            return sbSelectQuery.ToString();
        }

        /// <summary>
        /// Builds a comma-separated $expand list from EntityPropertyName, with the same empty-input
        /// and comma rules as AddSelectQueryOption.
        /// </summary>
        public string AddExpandQueryOption(ICollection<RuntimeField> expandOptions, QueryStringParameterType queryStringParameterType)
        {
            if (expandOptions == null || expandOptions.Count <= 0)
            {
                return string.Empty;
            }

            StringBuilder sbExpandQuery = new StringBuilder();
            sbExpandQuery.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbExpandQuery.Append("$expand=");

            int count = 1;
            foreach (RuntimeField field in expandOptions)
            {
                sbExpandQuery.Append(field.EntityPropertyName);
                if (expandOptions.Count > 1 && count < expandOptions.Count)
                {
                    sbExpandQuery.Append(",");
                }

                count++;
            }

            return sbExpandQuery.ToString();
        }

        /// <summary>
        /// String overload of $expand; the sequence is materialized once for the same reason as in
        /// the string $select overload.
        /// </summary>
        public string AddExpandQueryOption(IEnumerable<string> expandOptions, QueryStringParameterType queryStringParameterType)
        {
            var localExpandOptions = expandOptions as IList<string> ?? expandOptions.ToList();
            if (expandOptions == null || localExpandOptions.Count <= 0)
            {
                return string.Empty;
            }

            StringBuilder sbExpandQuery = new StringBuilder();
            sbExpandQuery.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbExpandQuery.Append("$expand=");

            int count = 1;
            foreach (string expandOption in localExpandOptions)
            {
                sbExpandQuery.Append(expandOption);
                if (localExpandOptions.Count > 1 && count < localExpandOptions.Count)
                {
                    sbExpandQuery.Append(",");
                }

                count++;
            }

            return sbExpandQuery.ToString();
        }

        /// <summary>
        /// Turns each field's Value into one comparison and joins the comparisons with ' and '.
        /// addFilterQueryOption controls whether '$filter=' opens the fragment, and addANDClause
        /// writes ' and ' so the fragment can continue an existing filter. addParenthesis wraps the
        /// clauses, and isLookupThresholdSafe is passed through to choose Id instead of Title for
        /// lookup fields.
        /// </summary>
        public string AddFilterQueryOption(ICollection<RuntimeField> filterOptions, QueryStringParameterType queryStringParameterType, bool addANDClause = false, bool addFilterQueryOption = true, bool addParenthesis = false, bool isLookupThresholdSafe = false)
        {
            if (filterOptions == null || filterOptions.Count <= 0)
            {
                return string.Empty;
            }

            StringBuilder sbFilterQueryOption = new StringBuilder();
            sbFilterQueryOption.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbFilterQueryOption.Append(addFilterQueryOption ? "$filter=" : string.Empty);
            if (addParenthesis)
            {
                sbFilterQueryOption.Append("(");
            }

            sbFilterQueryOption.Append(addANDClause ? " and " : string.Empty);
            int count = 1;

            foreach (RuntimeField field in filterOptions)
            {
                // A leading and trailing asterisk selects substringof, a trailing one selects
                // startswith, and anything else selects equality. Replace strips every asterisk,
                // not only the ends: '*ab*' gives substringof('ab',...), 'ab*' gives
                // startswith(...,'ab'), and a lone '*' passes the first test and searches for an
                // empty string.
                string value = field.Value.ToString();
                if (value.StartsWith("*") && value.EndsWith("*"))
                {
                    value = value.Replace("*", string.Empty);
                    sbFilterQueryOption.Append(GetODataOperatorQueryOptionString(ODataOperator.SubstringOf, true, field.EntityPropertyName, field.DisplayName, value, field.TypeAsString, field.ParentListRelativeUrl, isLookupThresholdSafe));
                }
                else if (value.EndsWith("*"))
                {
                    value = value.Replace("*", string.Empty);
                    sbFilterQueryOption.Append(GetODataOperatorQueryOptionString(ODataOperator.StartsWith, true, field.EntityPropertyName, field.DisplayName, value, field.TypeAsString, field.ParentListRelativeUrl, isLookupThresholdSafe));
                }
                else
                {
                    // Equality is formatted from the field's TypeAsString, so a numeric type
                    // yields Count eq 5 while a text type yields Title eq 'x'.
                    sbFilterQueryOption.Append(GetODataOperatorQueryOptionString(ODataOperator.Equals, true, field.EntityPropertyName, field.DisplayName, value, field.TypeAsString, field.ParentListRelativeUrl, isLookupThresholdSafe));
                }

                if (filterOptions.Count > 1 && count < filterOptions.Count)
                {
                    sbFilterQueryOption.Append(" and ");
                }

                count++;
            }

            if (addParenthesis)
            {
                sbFilterQueryOption.Append(")");
            }

            var returnOption = sbFilterQueryOption.ToString();
            // When addParenthesis is set and every clause came back empty, the fragment ends in
            // '()'. That pair is removed so no empty group reaches the server.
            if (returnOption.Contains("()"))
            {
                returnOption = returnOption.Replace("()", string.Empty);
            }

            return returnOption;
        }
        
        /// <summary>
        /// Restricts results to a folder through FileDirRef. A null recursive returns an empty
        /// string. true matches the folder and everything below it with startswith, and false
        /// matches only items directly in the folder with an equality clause.
        /// </summary>
        public string AddPathFilteringQueryOption(string folderName, QueryStringParameterType queryStringParameterType, bool addANDClause, bool addFilterQueryOption, string listServerRelativeUrl, bool? recursive)
        {
            if (!recursive.HasValue)
            {
                return string.Empty;
            }

            StringBuilder sbPathFilterQueryOption = new StringBuilder();
            // Quotes are doubled for the OData string literal and the name is percent-encoded.
            // Only the recursive branch uses this value; the non-recursive branch passes the raw
            // name so GetODataOperatorQueryOptionString can escape it.
            string folderPath = string.IsNullOrEmpty(folderName) ? string.Empty : Uri.EscapeDataString(folderName.Replace("'", "''"));
            sbPathFilterQueryOption.Append(AppendQueryStringParameterType(queryStringParameterType));
            // The prefix has already been written, so the nested AddFilterQueryOption call below
            // receives Ignore and does not add a second one.
            queryStringParameterType = QueryStringParameterType.Ignore;
            sbPathFilterQueryOption.Append(addFilterQueryOption ? "$filter=" : string.Empty);
            if (recursive.Value)
            {
                if (string.IsNullOrEmpty(folderPath))
                {
                    // Example: list '/sites/a/Docs' with folder 'Q1' and addANDClause false gives
                    // startswith(FileDirRef,'/sites/a/Docs/Q1'). With no folder, the whole list
                    // path is matched.
                    sbPathFilterQueryOption.Append(addANDClause ? $" and startswith(FileDirRef,'{listServerRelativeUrl}')" : $"startswith(FileDirRef,'{listServerRelativeUrl}')");
                }
                else
                {
                    sbPathFilterQueryOption.Append(addANDClause ? $" and startswith(FileDirRef,'{listServerRelativeUrl}/{folderPath}')" : $"startswith(FileDirRef,'{listServerRelativeUrl}/{folderPath}')");
                }
            }
            else
            {
                // A synthetic Text field makes AddFilterQueryOption produce FileDirRef eq
                // '<escaped path>', where the path is the list URL alone or the list URL plus '/'
                // and the folder name. Because that method checks for asterisks, a folder name
                // ending in '*' turns this into a startswith or substringof clause.
                RuntimeField fileDirRefRuntimeField = new RuntimeField("FileDirRef", string.IsNullOrEmpty(folderName) ? $"{listServerRelativeUrl}" : $"{listServerRelativeUrl}/{folderName}")
                {
                    EntityPropertyName = "FileDirRef",
                    ParentListRelativeUrl = listServerRelativeUrl,
                    TypeAsString = "Text"
                };
                List<RuntimeField> fileDirRefFilter = new List<RuntimeField>() { fileDirRefRuntimeField };
                // addFilterQueryOption is false here because '$filter=' was already written above
                // when it was requested, and no parentheses are added.
                sbPathFilterQueryOption.Append(AddFilterQueryOption(fileDirRefFilter, queryStringParameterType, addANDClause, false, false));
            }

            return sbPathFilterQueryOption.ToString();
        }

        /// <summary>
        /// Builds '$orderby=' with one 'name asc' or 'name desc' pair per dictionary entry, in the
        /// dictionary's enumeration order. Null or empty input returns an empty string.
        /// </summary>
        public string AddOrderByClause(System.Collections.Generic.Dictionary<string, string> orderByFields, QueryStringParameterType queryStringParameterType)
        {
            StringBuilder sbOrderByClause = new StringBuilder();
            if (orderByFields != null && orderByFields.Any())
            {
                string queryStringParameter = AppendQueryStringParameterType(queryStringParameterType);
                sbOrderByClause.Append(queryStringParameter);
                sbOrderByClause.Append("$orderby=");
                foreach (KeyValuePair<string, string> orderByField in orderByFields)
                {
                    string propertyName = orderByField.Key;
                    // Names ending in _Value lose that suffix unless it is the encoded-space form
                    // _x0020_Value, which belongs to the column name itself. Replace removes every
                    // '_Value' in the name, not only the suffix.
                    if (propertyName.EndsWith("_Value") && !propertyName.EndsWith("_x0020_Value"))
                    {
                        propertyName = propertyName.Replace("_Value", "");
                    }

                    // Only the exact string 'DESC' sorts descending; 'desc' or any other value
                    // sorts ascending. Example: {Author_Value: DESC, Created: ASC} gives
                    // $orderby=Author desc,Created asc once the trailing comma is removed.
                    sbOrderByClause.Append($"{propertyName} {(orderByField.Value.Equals("DESC") ? "desc," : "asc,")}");
                }

                // Remove last comma
                sbOrderByClause.Remove(sbOrderByClause.Length - 1, 1);
            }

            return sbOrderByClause.ToString();
        }

        /// <summary>
        /// Writes a fixed substringof test against FileLeafRef, optionally opening $filter or
        /// continuing an existing filter with ' and '. CreatePagingIndexDictionary uses it as the
        /// first filter clause for non-library lists.
        /// </summary>
        public string AddFolderExclusionQueryOption(bool addANDClause, QueryStringParameterType queryStringParameterType, bool addFilterQueryOption)
        {
            StringBuilder sbFolderExclusionQueryOption = new StringBuilder();
            sbFolderExclusionQueryOption.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbFolderExclusionQueryOption.Append(addFilterQueryOption ? "$filter=" : string.Empty);
            sbFolderExclusionQueryOption.Append(addANDClause ? " and substringof('_.000',FileLeafRef)" : "substringof('_.000',FileLeafRef)");
            return sbFolderExclusionQueryOption.ToString();
        }

        /// <summary>
        /// Adds '$top=' with the row limit. A limit of 0 is written as $top=0 rather than being
        /// left out.
        /// </summary>
        public string AddRowLimitQueryOption(QueryStringParameterType queryStringParameterType, uint rowLimit)
        {
            StringBuilder sbRowLimitQueryOption = new StringBuilder();
            sbRowLimitQueryOption.Append(AppendQueryStringParameterType(queryStringParameterType));
            sbRowLimitQueryOption.Append($"$top={rowLimit}");
            return sbRowLimitQueryOption.ToString();
        }

        /// <summary>
        /// Builds Id-based paging: a filter for items with an Id greater than the start position,
        /// then '$top=' with the page size. With addFilterQueryOption false, the clause starts with
        /// ' and ' so it continues an existing $filter. Example: start 40, count 20 and
        /// addFilterQueryOption true give '$filter=Id gt 40', then the AND prefix and '$top=20'.
        /// </summary>
        public string AddPagingQueryOptions(QueryStringParameterType queryStringParameterType, uint pageItemCount, uint? pagingItemStartPosition, bool addFilterQueryOption = false)
        {
            // pageItemCount is unsigned, so this test catches only zero.
            if (pageItemCount <= 0 || pageItemCount <= 0)
            {
                return string.Empty;
            }

            StringBuilder sbPagingQueryString = new StringBuilder();
            sbPagingQueryString.Append(AppendQueryStringParameterType(queryStringParameterType));

            // Without a start position no paging clause is produced, and the prefix already
            // written is discarded with the builder.
            if (!pagingItemStartPosition.HasValue)
            {
                return string.Empty;
            }

            sbPagingQueryString.Append(addFilterQueryOption ? "$filter=" : string.Empty);
            // A start position of uint.MaxValue - 1 or higher produces 'Id lt 0', which asks for
            // an Id below zero, so the page comes back empty.
            if (pagingItemStartPosition >= uint.MaxValue - 1)
            {
                sbPagingQueryString.Append(addFilterQueryOption ? "Id lt 0" : " and Id lt 0");
            }
            else
            {
                sbPagingQueryString.Append(addFilterQueryOption ? $"Id gt {pagingItemStartPosition.Value}" : $" and Id gt {pagingItemStartPosition.Value}");
            }

            // $top goes after the filter with an AND prefix, because $filter already occupies this
            // part of the query string.
            sbPagingQueryString.Append(AppendQueryStringParameterType(QueryStringParameterType.ANDType));
            sbPagingQueryString.Append($"$top={pageItemCount}");
            return sbPagingQueryString.ToString();
        }

        /// <summary>
        /// Fetches the Id, folder, object type and content type of up to 1,000,000 matching items
        /// in one GET and narrows them in memory. It then returns a map from 1-based position to
        /// item Id, in the order the server returned the items, which follows orderByFields.
        /// Example: kept items with Ids 7, 12 and 30 give {1:7, 2:12, 3:30}.
        /// </summary>
        public Dictionary<uint, uint> CreatePagingIndexDictionary(Guid listId, string oAuthToken, Dictionary<string, string> orderByFields, IList<RuntimeField> inputPropertyFilterFields, IList<RuntimeField> methodFilterFields, string methodFilter, string listServerRelativeUrl, string folder, bool isLibrary, List list = null, bool recursiveAll = false, bool isDocSetQuery = false)
        {
            StringBuilder endpointQuery = new StringBuilder();
            endpointQuery.Append(PrepareListItemsBaseQuery(SiteUrl, listId));
            // The base query has no query string yet, so '?' starts it, and every later fragment,
            // including $orderby, is requested with the AND prefix.
            endpointQuery.Append("?$select=Id,FileDirRef,FileSystemObjectType,ContentTypeId&$top=1000000");

            string orderByClause = AddOrderByClause(orderByFields, QueryStringParameterType.ANDType);
            if (!string.IsNullOrEmpty(orderByClause))
            {
                endpointQuery.Append(orderByClause);
            }

            bool hasInputPropertyFilters = inputPropertyFilterFields != null && inputPropertyFilterFields.Count > 0;
            // Passed by ref into ResolveFilter so that the first resolved clause gets no leading '
            // and ' or ' or '.
            bool isFirstFilterClause = true;

            XElement methodFilterXml = null;
            if (!string.IsNullOrEmpty(methodFilter))
            {
                // methodFilter must be well-formed XML. XElement.Parse throws otherwise, before
                // any request is made.
                methodFilterXml = XElement.Parse(methodFilter);
            }

            // Overwrites the instance's field list so DeterminePropertyTypeAsString looks up
            // method filter property types in methodFilterFields. The change persists after this
            // call returns.
            InputPropertyRuntimeFields = methodFilterFields;
            if (isLibrary)
            {
                // For libraries, the method filter opens $filter and the input property filters
                // follow with a leading ' and '.
                if (!string.IsNullOrEmpty(methodFilter))
                {
                    endpointQuery.Append(AppendQueryStringParameterType(QueryStringParameterType.ANDType));
                    endpointQuery.Append("$filter=");
                    endpointQuery.Append(ResolveFilter(methodFilterXml, ref isFirstFilterClause, true, listServerRelativeUrl, list));
                    if (hasInputPropertyFilters)
                    {
                        endpointQuery.Append(AddFilterQueryOption(inputPropertyFilterFields, QueryStringParameterType.Ignore, true, false, false));
                    }
                }

                // Without a method filter the input property filters open the $filter option
                // themselves.
                if (hasInputPropertyFilters && string.IsNullOrEmpty(methodFilter))
                {
                    // addANDClause is false because no filter clause precedes this one.
                    endpointQuery.Append(AddFilterQueryOption(inputPropertyFilterFields, QueryStringParameterType.ANDType, false, true, false));
                }
            }
            else
            {
                // Non-library lists always get a $filter, opened by the folder exclusion clause,
                // so the input property filters and the method filter can both follow with ' and
                // '.
                endpointQuery.Append(AddFolderExclusionQueryOption(false, QueryStringParameterType.ANDType, true));
                if (hasInputPropertyFilters)
                {
                    endpointQuery.Append(AddFilterQueryOption(inputPropertyFilterFields, QueryStringParameterType.Ignore, true, false, false));
                }

                if (!string.IsNullOrEmpty(methodFilter))
                {
                    // The method filter is grouped in parentheses so its own or clauses stay
                    // separate from the preceding and clauses.
                    endpointQuery.Append(" and (");
                    endpointQuery.Append(ResolveFilter(methodFilterXml, ref isFirstFilterClause, true, listServerRelativeUrl, list));
                    endpointQuery.Append(")");
                    // If ResolveFilter produced nothing, the empty group 'and ()' is removed,
                    // leaving only the space before it.
                    endpointQuery.Replace("and ()", "");
                }
            }

            WebRequestProvider webRequestProvider = new WebRequestProvider(ServiceTimeout);
            // The verbose JSON response wraps the rows in d.results, and only that array is
            // deserialized.
            string jsonData = webRequestProvider.ExecuteWebRequest(endpointQuery.ToString(), HTTPMethodType.GET, oAuthToken)["d"]["results"].ToString();
            List<ListItem> listItems = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ListItem>>(jsonData);

            // Items directly in the target folder have a FileDirRef equal to the list URL, or to
            // the list URL plus '/folder'. The comparison ignores case.
            string fileDirRefValue = string.IsNullOrEmpty(folder) ? listServerRelativeUrl : listServerRelativeUrl + $"/{folder}";
            List<ListItem> selectedItems = listItems.ToList();
            // Unless recursiveAll is set, items in subfolders are dropped here, because the server
            // query did not restrict FileDirRef.
            if (!recursiveAll)
            {
                selectedItems = selectedItems.Where(listItem => listItem.FileDirRef.Equals(fileDirRefValue, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            if (isLibrary)
            {
                if (isDocSetQuery)
                {
                    // Document set queries keep only items whose ContentTypeId begins with this
                    // fixed prefix.
                    selectedItems = selectedItems.Where(docListItem => docListItem.ContentTypeId.StartsWith("0x0120D520")).ToList();
                }
                else
                {
                    // Other library queries drop items whose FileSystemObjectType is 1, the Folder
                    // value of that client object model enum.
                    selectedItems = selectedItems.Where(docListItem => docListItem.FileSystemObjectType != 1).ToList();
                }
            }

            var orderedPagingDictionary = new Dictionary<uint, uint>();
            // Keys start at 1 and follow the filtered order, so items removed by the local
            // filtering leave no holes in the positions.
            for (uint pagingIndex = 0; pagingIndex < selectedItems.Count; pagingIndex++)
            {
                orderedPagingDictionary.Add(pagingIndex + 1, selectedItems[(int)pagingIndex].Id);
            }

            return orderedPagingDictionary;
        }

        /// <summary>
        /// Formats one OData comparison for a field. It returns an empty string, which callers
        /// treat as no clause, in three cases: field types not filtered here (note, memo,
        /// multi-value lookup or user, url), a null value, and operators unsupported on list item
        /// data. Property names are rewritten first, and then the value is quoted or left bare
        /// depending on the type.
        /// </summary>
        public string GetODataOperatorQueryOptionString(ODataOperator oDataOperator, bool isListItemsData, string property, string displayName, object value, string typeAsString, string listServerRelativeUrl, bool isLookupThresholdSafe = false)
        {
            // A null type, which DeterminePropertyTypeAsString returns for an unknown property,
            // fails the whole filter with the TypeFilterError resource message.
            if (typeAsString == null)
            {
                throw new Exception(string.Format(Properties.Resources.TypeFilterError, property));
            }

            if (typeAsString.Equals("note", StringComparison.OrdinalIgnoreCase) || typeAsString.Equals("memo", StringComparison.OrdinalIgnoreCase) ||
                typeAsString.Equals("lookupmulti", StringComparison.OrdinalIgnoreCase) || typeAsString.Equals("usermulti", StringComparison.OrdinalIgnoreCase) ||
                typeAsString.Equals("url", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            // The Folder property is filtered through FileDirRef, so 'Q1' on list '/sites/a/Docs'
            // becomes a comparison with '/sites/a/Docs/Q1'.
            if (property.Equals("Folder", StringComparison.OrdinalIgnoreCase))
            {
                property = "FileDirRef";
                value = $"{listServerRelativeUrl}/{value}";
            }

            // LinkFilename is compared through FileLeafRef.
            if (property.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
            {
                property = "FileLeafRef";
            }

            // Lookup and user values are compared through a sub-property. A name containing _Value
            // loses it and targets /Title, so Author_Value becomes Author/Title. A bare name
            // targets /Id when isLookupThresholdSafe is set, and /Title otherwise.
            if (typeAsString.Equals("lookup", StringComparison.OrdinalIgnoreCase) || typeAsString.Equals("user", StringComparison.OrdinalIgnoreCase))
            {
                if (property.Contains("_Value"))
                {
                    property = property.Replace("_Value", string.Empty);
                    property = $"{property}/{"Title"}";
                }
                else
                {
                    if (isLookupThresholdSafe)
                    {
                        property = $"{property}/{"Id"}";
                    }
                    else
                    {
                        property = $"{property}/{"Title"}";
                    }
                }
            }

            if (value == null)
            {
                return string.Empty;
            }

            // Single quotes are doubled for the OData string literal before percent-encoding, so
            // O'Brien is sent as O''Brien in escaped form. Only the quoted branches use
            // cleanValue; the unquoted numeric and boolean branches write the raw value.
            string cleanValue = Uri.EscapeDataString(value.ToString().Replace("'", "''"));
            switch (oDataOperator)
            {
                case ODataOperator.EndsWith:
                    // EndsWith, NotSubStringOf, IsNull and IsNotNull produce no clause for list
                    // item data; they are formatted only when isListItemsData is false.
                    if (isListItemsData)
                    {
                        return string.Empty;
                    }

                    return $"(endswith({property},'{cleanValue}'))";
                case ODataOperator.Equals:
                    if (HandleODataFilterAsString(typeAsString))
                    {
                        return $"{property} eq '{cleanValue}'";
                    }

                    // For boolean and yes/no fields, true or yes in any case becomes 1, and false
                    // or no becomes 0. Any other text falls through and is written as given.
                    if (typeAsString.Equals("boolean", StringComparison.OrdinalIgnoreCase) || typeAsString.Equals("yesno", StringComparison.OrdinalIgnoreCase))
                    {
                        if (value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) || value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
                        {
                            return $"{property} eq 1";
                        }

                        if (value.ToString().Equals("false", StringComparison.OrdinalIgnoreCase) || value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase))
                        {
                            return $"{property} eq 0";
                        }
                    }

                    // Numeric types arrive here and are written unquoted, for example Count eq 5.
                    return $"{property} eq {value}";
                case ODataOperator.GreaterOrEqual:
                    if (HandleODataFilterAsString(typeAsString))
                    {
                        return $"{property} ge '{cleanValue}'";
                    }

                    return $"{property} ge {value}";
                case ODataOperator.GreaterThan:
                    if (HandleODataFilterAsString(typeAsString))
                    {
                        return $"{property} gt '{cleanValue}'";
                    }

                    return $"{property} gt {value}";
                case ODataOperator.LessThan:
                    if (HandleODataFilterAsString(typeAsString))
                    {
                        return $"{property} lt '{cleanValue}'";
                    }

                    return $"{property} lt {value}";
                case ODataOperator.LessThanOrEqual:
                    if (HandleODataFilterAsString(typeAsString))
                    {
                        return $"{property} le '{cleanValue}'";
                    }

                    return $"{property} le {value}";
                case ODataOperator.NotEquals:
                    if (HandleODataFilterAsString(typeAsString))
                    {
                        return $"{property} ne '{cleanValue}'";
                    }

                    if (typeAsString.Equals("boolean", StringComparison.OrdinalIgnoreCase) || typeAsString.Equals("yesno", StringComparison.OrdinalIgnoreCase))
                    {
                        if (value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) || value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
                        {
                            return $"{property} ne 1";
                        }

                        if (value.ToString().Equals("false", StringComparison.OrdinalIgnoreCase) || value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase))
                        {
                            return $"{property} ne 0";
                        }
                    }

                    return $"{property} ne {value}";
                // GetOperator also returns NotSubStringOf for not-startswith and not-endswith, so
                // those are formatted as a negated substring test.
                case ODataOperator.NotSubStringOf:
                    if (isListItemsData)
                    {
                        return string.Empty;
                    }

                    return $"(not substringof('{cleanValue}',{property}))";
                case ODataOperator.SubstringOf:
                    return $"substringof('{cleanValue}',{property})";
                case ODataOperator.StartsWith:
                    return $"(startswith({property},'{cleanValue}'))";
                case ODataOperator.IsNull:
                    if (isListItemsData)
                    {
                        return string.Empty;
                    }

                    return $"'{{0}}' eq null";
                case ODataOperator.IsNotNull:
                    if (isListItemsData)
                    {
                        return string.Empty;
                    }

                    return $"'{{0}}' ne null";
            }

            // Reached only for an operator value that has no case above.
            return string.Empty;
        }

        /// <summary>
        /// Decides whether a value is written as a quoted string literal. The listed counter,
        /// numeric, rating and boolean types, compared after lowercasing, are written bare. Every
        /// other type, including text, choice, lookup and datetime, is quoted.
        /// </summary>
        public bool HandleODataFilterAsString(string typeAsString)
        {
            string type = typeAsString.ToLower();
            switch (type)
            {
                case "attachments":
                case "alldayevent":
                case "counter":
                case "freebusy":
                case "number":
                case "integer":
                case "currency":
                case "ratingcount":
                case "averagerating":
                case "yesno":
                case "boolean":
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// Maps an XML filter operator name, matched case-sensitively, to an ODataOperator. Resolve
        /// prefixes 'not-' to a negated predicate's name, and not-startswith, not-endswith and
        /// not-contains all collapse to NotSubStringOf. Any other name throws NotSupportedException
        /// with the name in the message.
        /// </summary>
        public ODataOperator GetOperator(string operatorName)
        {
            switch (operatorName)
            {
                case "equals":
                    return ODataOperator.Equals;
                case "not-equals":
                    return ODataOperator.NotEquals;
                case "isnull":
                    return ODataOperator.IsNull;
                case "not-isnull":
                    return ODataOperator.IsNotNull;
                // A negated comparison maps to the inclusive opposite. For example, not-lessthan
                // becomes ge, so a value equal to the bound is included.
                case "greaterthan":
                    return ODataOperator.GreaterThan;
                case "not-lessthan":
                    return ODataOperator.GreaterOrEqual;
                case "lessthan":
                    return ODataOperator.LessThan;
                case "not-greaterthan":
                    return ODataOperator.LessThanOrEqual;
                case "startswith":
                    return ODataOperator.StartsWith;
                case "endswith":
                    return ODataOperator.EndsWith;
                case "contains":
                    return ODataOperator.SubstringOf;
                case "not-startswith":
                case "not-endswith":
                case "not-contains":
                    return ODataOperator.NotSubStringOf;
                default:
                    throw new NotSupportedException(string.Format(Properties.Resources.error_UnsupportedODataOperation, operatorName));
            }
        }
        
        /// <summary>
        /// Turns an XML filter tree into $filter text. Each child of filterXml is either an and/or
        /// node with left and right operands, or a leaf handled by Resolve. A left operand that
        /// itself holds and/or is resolved recursively, while a right operand is always treated as
        /// a leaf. isFirstClause is shared by ref through the recursion and with the caller, so
        /// only clauses after the first get a connector, and no parentheses are added around nested
        /// groups.
        /// </summary>
        public string ResolveFilter(XElement filterXml, ref bool isFirstClause, bool isListItemData, string listServerRelativeUrl, List list = null)
        {
            StringBuilder resolvedXml = new StringBuilder();

            foreach (XElement el in filterXml.Elements())
            {
                bool isValidOdataOperation;
                string resolvedFilter;

                switch (el.Name.ToString())
                {
                    case "and":
                        XElement leftClauseAND = el.Element("left");
                        if (leftClauseAND != null)
                        {
                            // Passing the left element itself works because ResolveFilter iterates
                            // its children, which are the nested and/or nodes.
                            if (leftClauseAND.Element("and") != null || leftClauseAND.Element("or") != null)
                            {
                                resolvedXml.Append(ResolveFilter(leftClauseAND, ref isFirstClause, isListItemData, listServerRelativeUrl, list));
                            }
                            else
                            {
                                resolvedFilter = Resolve(leftClauseAND, isListItemData, listServerRelativeUrl, out isValidOdataOperation, list);
                                // Clauses that resolve to nothing are skipped without a connector,
                                // so an unsupported operand does not leave a dangling ' and '.
                                if (isValidOdataOperation)
                                {
                                    if (!isFirstClause)
                                    {
                                        resolvedXml.Append(" and ");
                                    }

                                    isFirstClause = false;
                                    resolvedXml.Append(resolvedFilter);
                                }
                            }
                        }

                        var rightClauseAND = el.Element("right");
                        if (rightClauseAND != null)
                        {
                            // Example: an and node whose left is equals Title 'x' and whose right
                            // is greaterthan Count 5 gives Title eq 'x' and Count gt 5 when it is
                            // the first clause.
                            resolvedFilter = Resolve(rightClauseAND, isListItemData, listServerRelativeUrl, out isValidOdataOperation, list);
                            if (isValidOdataOperation)
                            {
                                if (!isFirstClause)
                                {
                                    resolvedXml.Append(" and ");
                                }

                                isFirstClause = false;
                                resolvedXml.Append(resolvedFilter);
                            }
                        }

                        break;
                    // Works like the and case but with ' or '. The connector placed before the
                    // left operand is also ' or ', so an or node that follows earlier clauses is
                    // joined to them with or.
                    case "or":
                        XElement leftClauseOR = el.Element("left");
                        if (leftClauseOR != null)
                        {
                            if (leftClauseOR.Element("and") != null || leftClauseOR.Element("or") != null)
                            {
                                resolvedXml.Append(ResolveFilter(leftClauseOR, ref isFirstClause, isListItemData, listServerRelativeUrl, list));
                            }
                            else
                            {
                                resolvedFilter = Resolve(leftClauseOR, isListItemData, listServerRelativeUrl, out isValidOdataOperation, list);
                                if (isValidOdataOperation)
                                {
                                    if (!isFirstClause)
                                    {
                                        resolvedXml.Append(" or ");
                                    }

                                    isFirstClause = false;
                                    resolvedXml.Append(resolvedFilter);
                                }
                            }
                        }

                        var rightClauseOR = el.Element("right");
                        if (rightClauseOR != null)
                        {
                            resolvedFilter = Resolve(rightClauseOR, isListItemData, listServerRelativeUrl, out isValidOdataOperation, list);
                            if (isValidOdataOperation)
                            {
                                if (!isFirstClause)
                                {
                                    resolvedXml.Append(" or ");
                                }

                                isFirstClause = false;
                                resolvedXml.Append(resolvedFilter);
                            }
                        }

                        break;
                    // A bare comparison at this level is joined with ' and '.
                    default:
                        resolvedFilter = Resolve(el, isListItemData, listServerRelativeUrl, out isValidOdataOperation, list);
                        if (isValidOdataOperation)
                        {
                            if (!isFirstClause)
                            {
                                resolvedXml.Append(" and ");
                            }

                            isFirstClause = false;
                            resolvedXml.Append(resolvedFilter);
                        }

                        break;
                }
            }

            return resolvedXml.ToString();
        }
        #endregion IODataOperations Members

        public string Resolve(XElement el, bool isListItemData, string listServerRelativeUrl, out bool isValidOdataOperation, List list = null)
        {
            StringBuilder resolvedXml = new StringBuilder();
            isValidOdataOperation = false;

            string resolvedFilterQueryOption;

            if (el.Name.ToString().Equals("not"))
            {
                XElement predicate = el.Element("predicate");
                if (predicate != null)
                {
                    // FirstNode must be an element, because it is re-parsed as a standalone
                    // XElement; text or a comment there would make Parse throw.
                    var predicateFirstNode = XElement.Parse(predicate.FirstNode.ToString());
                    // The operator is looked up before the element is inspected, so an unsupported
                    // predicate name throws NotSupportedException here. Example: a not whose
                    // predicate holds contains gives not-contains, and so NotSubStringOf.
                    ODataOperator oDataOperator = GetOperator($"not-{predicateFirstNode.Name}");

                    if (predicateFirstNode.Name.ToString().Equals("isnull"))
                    {
                        XElement propertyNode = predicateFirstNode.Element("property");

                        if (propertyNode != null)
                        {
                            XElement propertyExp = propertyNode.Element("propertyexp");

                            if (propertyExp != null)
                            {
                                // A propertyexp without a name attribute throws
                                // NullReferenceException, because Attribute returns null.
                                string propertyName = propertyExp.Attribute("name").Value;

                                resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, null, "text", listServerRelativeUrl);
                                if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                {
                                    resolvedXml.Append(resolvedFilterQueryOption);
                                    isValidOdataOperation = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        XElement left = predicateFirstNode.Element("left");
                        if (left != null)
                        {
                            XElement propertyExp = left.Element("propertyexp");

                            if (propertyExp != null)
                            {
                                string propertyName = propertyExp.Attribute("name").Value;

                                XElement right = predicateFirstNode.Element("right");
                                if (right != null)
                                {
                                    XElement valueExp = right.Element("valueexp");

                                    if (valueExp != null)
                                    {
                                        var value = valueExp.Value;

                                        // The field type comes from DeterminePropertyTypeAsString.
                                        // If that finds no match it returns null, and
                                        // GetODataOperatorQueryOptionString then throws.
                                        var typeAsString = DeterminePropertyTypeAsString(propertyName, list);
                                        resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, value, typeAsString, listServerRelativeUrl);
                                        if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                        {
                                            resolvedXml.Append(resolvedFilterQueryOption);
                                            isValidOdataOperation = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (el.Name.ToString().Equals("left") || el.Name.ToString().Equals("right"))
            {
                // In a wrapper element, the first child is the real expression, and it is handled
                // like the not and bare cases.
                var firstLevelNode = XElement.Parse(el.FirstNode.ToString());

                if (firstLevelNode.Name.ToString().Equals("not"))
                {
                    XElement predicate = firstLevelNode.Element("predicate");
                    if (predicate != null)
                    {
                        var predicateFirstNode = XElement.Parse(predicate.FirstNode.ToString());
                        ODataOperator oDataOperator = GetOperator($"not-{predicateFirstNode.Name}");

                        if (predicateFirstNode.Name.ToString().Equals("isnull"))
                        {
                            XElement propertyNode = predicateFirstNode.Element("property");

                            if (propertyNode != null)
                            {
                                XElement propertyExp = propertyNode.Element("propertyexp");

                                if (propertyExp != null)
                                {
                                    string propertyName = propertyExp.Attribute("name").Value;

                                    resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, null, "text", listServerRelativeUrl);
                                    if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                    {
                                        resolvedXml.Append(resolvedFilterQueryOption);
                                        isValidOdataOperation = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            XElement left = predicateFirstNode.Element("left");
                            if (left != null)
                            {
                                XElement propertyExp = left.Element("propertyexp");

                                if (propertyExp != null)
                                {
                                    string propertyName = propertyExp.Attribute("name").Value;

                                    XElement right = predicateFirstNode.Element("right");
                                    if (right != null)
                                    {
                                        XElement valueExp = right.Element("valueexp");

                                        if (valueExp != null)
                                        {
                                            var value = valueExp.Value;

                                            var typeAsString = DeterminePropertyTypeAsString(propertyName, list);
                                            resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, value, typeAsString, listServerRelativeUrl);
                                            if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                            {
                                                resolvedXml.Append(resolvedFilterQueryOption);
                                                isValidOdataOperation = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Handles a comparison placed directly inside the wrapper, such as an equals
                    // element under left.
                    ODataOperator oDataOperator = GetOperator(firstLevelNode.Name.ToString());

                    if (firstLevelNode.Name.ToString().Equals("isnull"))
                    {
                        XElement propertyNode = firstLevelNode.Element("property");

                        if (propertyNode != null)
                        {
                            XElement propertyExp = propertyNode.Element("propertyexp");

                            if (propertyExp != null)
                            {
                                string propertyName = propertyExp.Attribute("name").Value;

                                resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, null, "text", listServerRelativeUrl);
                                if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                {
                                    resolvedXml.Append(resolvedFilterQueryOption);
                                    isValidOdataOperation = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        XElement left = firstLevelNode.Element("left");
                        if (left != null)
                        {
                            XElement propertyExp = left.Element("propertyexp");

                            if (propertyExp != null)
                            {
                                string propertyName = propertyExp.Attribute("name").Value;

                                XElement right = firstLevelNode.Element("right");
                                if (right != null)
                                {
                                    XElement valueExp = right.Element("valueexp");

                                    if (valueExp != null)
                                    {
                                        var value = valueExp.Value;

                                        var typeAsString = DeterminePropertyTypeAsString(propertyName, list);
                                        resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, value, typeAsString, listServerRelativeUrl);
                                        if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                        {
                                            resolvedXml.Append(resolvedFilterQueryOption);
                                            isValidOdataOperation = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Here el is itself a comparison such as equals. An and/or name here would throw
                // in GetOperator, since those are handled only by ResolveFilter.
                ODataOperator oDataOperator = GetOperator(el.Name.ToString());

                if (el.Name.ToString().Equals("isnull"))
                {
                    XElement propertyNode = el.Element("property");

                    if (propertyNode != null)
                    {
                        XElement propertyExp = propertyNode.Element("propertyexp");

                        if (propertyExp != null)
                        {
                            string propertyName = propertyExp.Attribute("name").Value;

                            resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, null, "text", listServerRelativeUrl);
                            if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                            {
                                resolvedXml.Append(resolvedFilterQueryOption);
                                isValidOdataOperation = true;
                            }
                        }
                    }
                }
                else
                {
                    XElement left = el.Element("left");
                    if (left != null)
                    {
                        XElement propertyExp = left.Element("propertyexp");

                        if (propertyExp != null)
                        {
                            string propertyName = propertyExp.Attribute("name").Value;

                            XElement right = el.Element("right");
                            if (right != null)
                            {
                                XElement valueExp = right.Element("valueexp");

                                if (valueExp != null)
                                {
                                    var value = valueExp.Value;

                                    var typeAsString = DeterminePropertyTypeAsString(propertyName, list);
                                    resolvedFilterQueryOption = GetODataOperatorQueryOptionString(oDataOperator, isListItemData, propertyName, propertyName, value, typeAsString, listServerRelativeUrl);
                                    if (!string.IsNullOrEmpty(resolvedFilterQueryOption))
                                    {
                                        resolvedXml.Append(resolvedFilterQueryOption);
                                        isValidOdataOperation = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return resolvedXml.ToString();
        }

        /// <summary>
        /// Finds the type name used to format a filter value. Names containing _Value are taken as
        /// lookups without further checks. Otherwise InputPropertyRuntimeFields is searched by
        /// InternalName, then the list's fields, both ignoring case, and the first match wins; the
        /// method returns null if nothing matches.
        /// </summary>
        private string DeterminePropertyTypeAsString(string propertyName, Microsoft.SharePoint.Client.List list = null)
        {
            if (propertyName.Contains("_Value"))
            {
                return "Lookup";
            }

            // Check for Dynamic Fields (ComplexType Properties)
            foreach (var field in InputPropertyRuntimeFields)
            {
                // InputPropertyRuntimeFields must be non-null here. For the paging index it holds
                // methodFilterFields.
                if (field.InternalName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    return field.TypeAsString;
                }
            }

            // Check for Metadata Properties
            if (list != null)
            {
                // list.Fields must already be loaded into the client context for this loop to read
                // it.
                foreach (Field field in list.Fields)
                {
                    if (field.InternalName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        return field.TypeAsString;
                    }
                }
            }

            return null;
        }
    }
}
