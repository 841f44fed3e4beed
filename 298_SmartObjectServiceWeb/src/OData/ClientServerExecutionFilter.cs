/*
 * Holds the SmartObject client filter and skip count built from OData options for one list call.
 */
namespace SmartObjectService.Web.OData
{
    using SourceCode.SmartObjects.Client.Filters;
    
    internal class ClientServerExecutionFilter : ISmartObjectExecutionFilter
    {
        public Filter Filter { get; set; }
        public int SkippedRecords { get; set; }
    }
}
