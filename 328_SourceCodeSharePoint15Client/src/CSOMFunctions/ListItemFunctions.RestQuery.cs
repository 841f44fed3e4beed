/*
 * Builds an OData query for the items of one SharePoint list and runs it as a REST GET, returning
 * each item as a dictionary of field values. The query is assembled in a fixed order: base query,
 * select, expand, filter, folder exclusion, method filter, path filter, row limit, paging, then
 * order by. Three local values carry state between steps: parameterType picks the separator for
 * the next fragment, hasFilter records whether a filter condition exists, and isFilterStart
 * records whether the filter clause is still unopened.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.SharePoint15.Client.Properties;
    using SourceCode.SharePoint15.Client.Shared;
    using SourceCode.SharePoint15.Client.Shared.REST;

    /// <summary>
    /// List Item Functions Class
    /// </summary>
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        /// <summary>
        /// Gets the list items using REST API.
        /// </summary>
        /// <param name="listId">The list identifier.</param>
        /// <param name="listServerRelativeUrl">The list server relative URL.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="selectFields">The select fields.</param>
        /// <param name="expandFields">The expand fields.</param>
        /// <param name="filterFields">The filter fields.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="includeFolder">if set to <c>true</c> [include folder].</param>
        /// <param name="recursive">The recursive.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="pagingItemStartingPosition">The paging item starting position.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="methodFilter">The method filter.</param>
        /// <param name="inputPropertyRuntimeFields">The input property runtime fields.</param>
        /// <param name="serviceTimeOut">The OData request timeout</param>
        /// <param name="isLookupThresholdSafe">If true will not look up display column as it could result in exceeding list view threshold</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        private List<System.Collections.Generic.Dictionary<string, object>> GetListItemsViaREST(
            Guid listId,
            string listServerRelativeUrl,
            string siteUrl,
            List<RuntimeField> selectFields,
            List<RuntimeField> expandFields,
            List<RuntimeField> filterFields,
            string folderName,
            bool includeFolder,
            bool? recursive,
            uint? rowLimit,
            uint? pagingItemStartingPosition,
            uint? pageSize,
            string methodFilter,
            IList<RuntimeField> inputPropertyRuntimeFields,
            Dictionary<string, string> orderByFields,
            int serviceTimeOut,
            string oAuthToken,
            bool isLookupThresholdSafe = false)
        {
            // Both the site URL and the list's server-relative URL are required, so a null or
            // empty value in either throws before any request is built.
            if (string.IsNullOrEmpty(siteUrl) || (string.IsNullOrEmpty(listServerRelativeUrl)))
            {
                throw new ArgumentNullException();
            }

            // Only the combination of all three values is rejected. For example, rowLimit 50 with
            // pageSize 10 but no start position passes.
            if (rowLimit.HasValue && pageSize.HasValue && pagingItemStartingPosition.HasValue)
            {
                throw new ArgumentException(Resources.error_REST_RowLimitAndPagingConflict);
            }

            StringBuilder oDataQuery = new StringBuilder();
            ODataOperations oData = new ODataOperations(serviceTimeOut, siteUrl);

            oDataQuery.Append(oData.PrepareListItemsBaseQuery(siteUrl, listId));

            // This starts as StartingType and becomes ANDType after a select or expand fragment,
            // so the next option is joined to the earlier ones instead of opening the query
            // string.
            QueryStringParameterType parameterType = QueryStringParameterType.StartingType;

            if (selectFields != null && selectFields.Count > 0)
            {
                oDataQuery.Append(oData.AddSelectQueryOption(selectFields, parameterType));
                parameterType = QueryStringParameterType.ANDType;
            }

            if (expandFields != null && expandFields.Count > 0)
            {
                oDataQuery.Append(oData.AddExpandQueryOption(expandFields, parameterType));
                parameterType = QueryStringParameterType.ANDType;
            }

            bool hasFilter = false;
            bool isFilterStart = true;

            if (filterFields != null && filterFields.Count > 0)
            {
                oDataQuery.Append(oData.AddFilterQueryOption(filterFields, parameterType, isLookupThresholdSafe: isLookupThresholdSafe));
                // If the helper's output leaves the query ending in the bare "filter=" prefix, no
                // condition was written, so hasFilter stays false. The clause still counts as
                // started.
                if (!oDataQuery.ToString().EndsWith("filter="))
                {
                    hasFilter = true;
                }

                // From here on, the filter-related fragments are passed Ignore as their separator
                // type.
                parameterType = QueryStringParameterType.Ignore;
                isFilterStart = false;
            }

            if (!includeFolder)
            {
                // The folder-exclusion condition is told whether an earlier condition exists and
                // whether the filter clause has been opened. Afterwards, a condition is always
                // present.
                oDataQuery.Append(oData.AddFolderExclusionQueryOption(hasFilter, parameterType, isFilterStart));
                parameterType = QueryStringParameterType.Ignore;
                hasFilter = true;
                isFilterStart = false;
            }

            if (!string.IsNullOrEmpty(methodFilter))
            {
                // methodFilter must be well-formed XML, since XElement.Parse throws on malformed
                // input.
                XElement xEle = XElement.Parse(methodFilter);
                oDataQuery.Append(" and (");
                bool firstFilter = true;
                // oData is replaced with an instance that knows the input property runtime fields.
                // This new instance also serves the path filter, the remaining options and the
                // final execution.
                oData = new ODataOperations(serviceTimeOut, siteUrl, inputPropertyRuntimeFields);
                oDataQuery.Append(oData.ResolveFilter(xEle, ref firstFilter, true, listServerRelativeUrl));
                oDataQuery.Append(")");
                // If ResolveFilter produced nothing, the empty " and ()" group is removed from the
                // query.
                oDataQuery.Replace("and ()", string.Empty);
                isFilterStart = false;
                hasFilter = true;
            }

            // Path filtering is appended on every call, using the folder name, recursion flag and
            // current filter state. After it, the remaining options use the AND separator.
            oDataQuery.Append(oData.AddPathFilteringQueryOption(folderName, parameterType, hasFilter, isFilterStart, listServerRelativeUrl, recursive));
            parameterType = QueryStringParameterType.ANDType;

            // A row limit of zero or no value adds no limit.
            if (rowLimit.HasValue && rowLimit.Value > 0)
            {
                oDataQuery.Append(oData.AddRowLimitQueryOption(parameterType, rowLimit.Value));
            }

            // Paging is added only with a positive page size and a start position. A page size of
            // 0 skips paging, even when a start position is given.
            if (pageSize.HasValue && pageSize.Value > 0 && pagingItemStartingPosition.HasValue)
            {
                oDataQuery.Append(oData.AddPagingQueryOptions(QueryStringParameterType.Ignore, pageSize.Value, pagingItemStartingPosition.Value));
            }

            if (orderByFields != null && orderByFields.Any())
            {
                oDataQuery.Append(oData.AddOrderByClause(orderByFields, QueryStringParameterType.ANDType));
            }

            // The finished query string is sent as a GET with the OAuth token, and the resulting
            // item dictionaries are returned as given.
            List<Dictionary<string, object>> dictionaries = oData.ExecuteRESTMultiResultQuery(oDataQuery.ToString(), HTTPMethodType.GET, oAuthToken);
            return dictionaries;
        }
    }
}
