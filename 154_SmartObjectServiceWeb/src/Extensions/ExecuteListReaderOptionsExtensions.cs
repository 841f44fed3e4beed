/*
 * Turns list-reader paging options and a filter's skip count into SQL query reader options,
 * capping the row count by whichever of maxRows and page size are positive.
 */
using System;
using SourceCode.SmartObjects.Client;
using SmartObjectService.Web.OData;

namespace SmartObjectService.Web.Extensions
{
  public static class ExecuteListReaderOptionsExtensions
  {
    public static ExecuteSQLQueryReaderOptions AsSqlQueryOptions(this ExecuteListReaderOptions listOptions, int maxRows, SqlFilter filter)
    {
      // The filter's skip is used only when paging is on, and a negative skip is clamped to 0.
      ExecuteSQLQueryReaderOptions queryOptions =  new ExecuteSQLQueryReaderOptions
      {
        IncludeTotalRecordCount = listOptions.IncludeTotalRecordCount,
        StartRecord = (listOptions.PageSize > 0) ? Math.Max(filter.SkippedRecords, 0) : 0
      };

      if (maxRows > 0 || listOptions.PageSize > 0)
      {
        // With maxRows 100 and PageSize 0 this gives 100; a positive page size caps it.
        queryOptions.MaxRecords = maxRows > 0 ? (listOptions.PageSize > 0 ? Math.Min(maxRows, listOptions.PageSize) : maxRows) : listOptions.PageSize;
      }

      return queryOptions;
    }
  }
}
