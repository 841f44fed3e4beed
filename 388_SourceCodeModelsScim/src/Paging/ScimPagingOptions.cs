/*
 * Plain settable StartIndex and PageSize. Both start at 0, which ScimPagingRequestOptions treats
 * as no paging.
 */
using System.Linq;
using SourceCode.Models.Scim.Interfaces;

namespace SourceCode.Models.Scim.Paging
{
    public class ScimPagingOptions : IPagingOptions
    {
        /// <summary>
        /// Index to start from. StartIndex of 1 represents the initial item in the result set.
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Max number of rows to return
        /// </summary>
        public int PageSize { get; set; }
    }
}
