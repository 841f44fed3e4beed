using SmartObjectService.Web.OData;
using SourceCode.SmartObjects.Client;
using System;

namespace SmartObjectService.Web.Extensions
{
    /// <summary>
    /// Turns list reader paging settings into the equivalent SQL query reader options.
    /// </summary>
    public static class ExecuteListReaderOptionsExtensions
    {
        public static ExecuteSQLQueryReaderOptions AsSqlQueryOptions(this ExecuteListReaderOptions listOptions, int maxRows, SqlFilter filter)
        {
            var sqlOptions = new ExecuteSQLQueryReaderOptions
            {
                IncludeTotalRecordCount = listOptions.IncludeTotalRecordCount,
                StartRecord = listOptions.PageSize > 0 ? Math.Max(filter.SkippedRecords, 0) : 0, // start at the beginning if we have no page size -- bad combination
            };
            // Turn our listOptions into an equivalent SQL query options.
            if (maxRows > 0 || listOptions.PageSize > 0)
            {
                // MaxRecords is set only when a row cap or a page size is positive. For example,
                // maxRows 100 and PageSize 50 give 50.
                sqlOptions.MaxRecords = maxRows > 0
                    ? (listOptions.PageSize > 0 ? Math.Min(maxRows, listOptions.PageSize) : maxRows)
                    : listOptions.PageSize;
            }
            return sqlOptions;
        }
    }
}
