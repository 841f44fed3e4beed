using System.Collections.Generic;
using SourceCode.Sync.Identity.Interfaces;

namespace SourceCode.Sync.Storage.Sql.Models
{
    /// <summary>
    /// One page of results with the count of all matches.
    /// </summary>
    public class PagedResult<T> : IPagedResult<T>
    {
        public int StartIndex { get; set; }

        public int PageSize { get; set; }

        public int TotalRowCount { get; set; }

        public IList<T> Results { get; set; } = new List<T>();
    }
}
