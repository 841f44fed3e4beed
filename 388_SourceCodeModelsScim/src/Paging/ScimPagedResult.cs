/*
 * A page of results together with its paging options and the total count. The constructor creates
 * an empty Results list, so a new instance never has null Results unless it is later set to null.
 */
using System.Collections.Generic;
using SourceCode.Models.Scim.Interfaces;

namespace SourceCode.Models.Scim.Paging
{
    public class ScimPagedResult<T> : ScimPagingOptions, IPagedResult<T>
    {
        /// <summary>
        /// The total number of rows. In the scim response, it will be located under 'totalResults'
        /// </summary>
        public int TotalRowCount { get; set; }

        /// <summary>
        /// The collection of items that make up the requested rows based on the IPagingOptions' StartIndex and PageSize
        /// </summary>
        public List<T> Results { get; set; }

        public ScimPagedResult()
        {
            Results = new List<T>();
        }
    }
}
