/*
 * Paging options that derive whether paging applies from StartIndex and PageSize, with a readable
 * ToString for logging.
 */
using SourceCode.Models.Scim.Interfaces;

namespace SourceCode.Models.Scim.Paging
{
    public class ScimPagingRequestOptions : ScimPagingOptions, IPagingRequestOptions
    {
        /// <summary>
        /// Whether paging is required
        /// </summary>
        public bool PagingRequired
        {
            get
            {
                // Either value being positive is enough. StartIndex 0 with PageSize 10 gives true,
                // while both 0, or negative values, give false.
                return StartIndex > 0 || PageSize > 0;
            }
        }

        public override string ToString()
        {
            return string.Format("'{0}' - {1}; '{2}' - {3}", "StartIndex", StartIndex, "PageSize", PageSize);
        }
    }
}
