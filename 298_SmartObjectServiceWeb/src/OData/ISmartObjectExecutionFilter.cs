using SourceCode.SmartObjects.Client.Filters;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// The SmartObject GetList filter interface.
    /// </summary>
    public interface ISmartObjectExecutionFilter
    {
        /// <summary>
        /// Gets the number of records to skip.
        /// </summary>
        /// <value>The number of records to skip.</value>
        int SkippedRecords { get; }
    }
}
