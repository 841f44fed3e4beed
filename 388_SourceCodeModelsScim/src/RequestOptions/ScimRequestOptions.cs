/*
 * Bundles the options for a SCIM request (query options, paging options, a sub-attribute flag and
 * an optional result cap), set all at once through the full constructor or one by one through the
 * setters.
 */
using System.Collections.Generic;
using SourceCode.Models.Scim.Querying;
using SourceCode.Models.Scim.Paging;

namespace SourceCode.Models.Scim.RequestOptions
{
    public class ScimRequestOptions
    {
        public List<ScimQueryOption> QueryOption { get; set; }
        public ScimPagingRequestOptions PagingOptions { get; set; }
        public bool IncludeSubAttributes { get; set; }
        public int? MaxResults { get; set; }

        public ScimRequestOptions(List<ScimQueryOption> queryOption, ScimPagingRequestOptions pagingOptions, bool includeSubAttributes, int? maxResults)
        {
            // Stores the caller's list reference, so later changes to that list show here.
            QueryOption = queryOption;
            PagingOptions = pagingOptions;
            IncludeSubAttributes = includeSubAttributes;
            MaxResults = maxResults;
        }

        /// <summary>
        /// Leaves both lists null, IncludeSubAttributes false and MaxResults null.
        /// </summary>
        public ScimRequestOptions()
        {
        }
    }
}
