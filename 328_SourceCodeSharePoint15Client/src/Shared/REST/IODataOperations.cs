/*
 * Declares the OData query-building and paging contract used for SharePoint REST list requests.
 * Each Add method returns a query-string fragment. Its QueryStringParameterType argument tells it
 * where that fragment falls in the URL. Filter fragments can be chained by their AND and
 * parenthesis flags.
 */
namespace SourceCode.SharePoint15.Client.Shared.REST
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Builds the query options of SharePoint REST (OData) requests and reads list item positions
    /// for paging.
    /// </summary>
    public interface IODataOperations
    {
        /// <summary>
        /// Takes the site URL and the list's id and returns the base request URL for that list.
        /// </summary>
        string PrepareListBaseQuery(string siteUrl, Guid listId);

        /// <summary>
        /// Returns the raw response text of a single-result query, sent with the given method and
        /// token.
        /// </summary>
        string ExecuteRESTSingleResultQueryWithoutParsing(string query, HTTPMethodType method, string oAuthToken);

        string AddSelectQueryOption(ICollection<RuntimeField> selectOptions, QueryStringParameterType queryStringParameterType);

        string AddSelectQueryOption(IEnumerable<string> selectOptions, QueryStringParameterType queryStringParameterType);

        string AddExpandQueryOption(ICollection<RuntimeField> expandOptions, QueryStringParameterType queryStringParameterType);

        string AddExpandQueryOption(IEnumerable<string> expandOptions, QueryStringParameterType queryStringParameterType);

        /// <summary>
        /// With the defaults, the fragment starts its own filter option with no leading AND and no
        /// parentheses. The other flags let a caller append it to a filter already begun.
        /// </summary>
        string AddFilterQueryOption(ICollection<RuntimeField> filterOptions, QueryStringParameterType queryStringParameterType, bool addANDClause = false, bool addFilterQueryOption = true, bool addParenthesis = false, bool isLookupThresholdSafe = false);

        /// <summary>
        /// A null recursive leaves the folder scope to the implementation. The list's
        /// server-relative URL anchors the folder path.
        /// </summary>
        string AddPathFilteringQueryOption(string folderName, QueryStringParameterType queryStringParameterType, bool addANDClause, bool addFilterQueryOption, string listServerRelativeUrl, bool? recursive);

        string AddOrderByClause(System.Collections.Generic.Dictionary<string, string> orderByFields, QueryStringParameterType queryStringParameterType);

        string AddFolderExclusionQueryOption(bool addANDClause, QueryStringParameterType queryStringParameterType, bool addFilterQueryOption);

        string AddRowLimitQueryOption(QueryStringParameterType queryStringParameterType, uint rowLimit);

        /// <summary>
        /// A null start position asks for the first page.
        /// </summary>
        string AddPagingQueryOptions(QueryStringParameterType queryStringParameterType, uint pageItemCount, uint? pagingItemStartPosition, bool addFilterQueryOption = false);

        /// <summary>
        /// Returns a map between two unsigned numbers that paging later reads back. The list,
        /// recursion and document-set arguments are optional and default to a plain list query.
        /// </summary>
        Dictionary<uint, uint> CreatePagingIndexDictionary(Guid listId, string oAuthToken, Dictionary<string, string> orderByFields, IList<RuntimeField> inputPropertyFilterFields, IList<RuntimeField> methodFilterFields, string methodFilter, string listServerRelativeUrl, string folder, bool isLibrary, List list = null, bool recursiveAll = false, bool isDocSetQuery = false);

        string GetODataOperatorQueryOptionString(ODataOperator oDataOperator, bool isListItemsData, string property, string displayName, object value, string typeAsString, string listServerRelativeUrl, bool isLookupThresholdSafe = false);

        bool HandleODataFilterAsString(string typeAsString);

        ODataOperator GetOperator(string operatorName);

        /// <summary>
        /// isFirstClause is passed by ref, so one flag can carry across several calls. That way
        /// only the first clause is written without a joining operator.
        /// </summary>
        string ResolveFilter(XElement filterXml, ref bool isFirstClause, bool isListItemData, string listServerRelativeUrl, List list = null);
    }
}
