/*
 * Where a page starts (StartIndex, 1-based) and how many rows it may hold.
 */
using System.Linq;

namespace SourceCode.Models.Scim.Interfaces
{
    public interface IPagingOptions
    {
        /// <summary>
        /// Index to start from. StartIndex of 1 represents the initial item in the result set.
        /// </summary>
        int StartIndex { get; set; }

        /// <summary>
        /// Max number of rows to return
        /// </summary>
        int PageSize { get; set; }
    }
}
