/*
 * One page of query results: start index, page size, total row count and rows.
 */
using System.Collections.Generic;

namespace SourceCode.Sync.Identity.Interfaces
{
    public interface IPagedResult<T>
    {
        int StartIndex { get; set; }

        int PageSize { get; set; }

        int TotalRowCount { get; set; }

        IList<T> Results { get; set; }
    }
}
