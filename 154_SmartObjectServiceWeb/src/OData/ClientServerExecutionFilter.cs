/*
 * Carries the translated SmartObject filter and the skip count that the query-options mapper
 * derives from $skip through to list execution.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;

namespace SmartObjectService.Web.OData
{
    internal class ClientServerExecutionFilter : ISmartObjectExecutionFilter
    {
        #region Data Members

        public SourceCode.SmartObjects.Client.Filters.Filter Filter { get; set; }

        public int SkippedRecords { get; set; }

        #endregion
    }
}
