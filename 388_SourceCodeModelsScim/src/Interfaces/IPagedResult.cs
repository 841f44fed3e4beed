/*
 * Paging options extended with the matched total and the items of the current page. TotalRowCount
 * can exceed Results.Count when only one page is returned.
 */
using System.Collections.Generic;
using SourceCode.Models.Scim.Paging;

namespace SourceCode.Models.Scim.Interfaces
{
    public interface IPagedResult<T> : IPagingOptions
    {
        /// <summary>
        /// The total number of rows. In the scim response, it will be located under 'totalResults'
        /// </summary>
        int TotalRowCount { get; set; }

        /// <summary>
        /// The collection of items that make up the requested rows based on the IPagingOptions' StartIndex and PageSize
        /// </summary>
        List<T> Results { get; set; }
    }
}
