/*
 * Exposes how many records a query should skip before returning results.
 */
using Microsoft.Data.Edm;

namespace SmartObjectService.Web.OData
{
  public interface ISmartObjectExecutionFilter
  {
    int SkippedRecords { get; }
  }
}
