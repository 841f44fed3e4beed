namespace SourceCode.Forms.Utilities.SmartObjectPreview
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Contract for a SmartObject client implementation.
    /// </summary>
    internal interface ISmartObjectClient
    {
        /// <summary>
        /// Executes a smartobject list method and returns a data table with the results.
        /// </summary>
        /// <param name="smoGuid">The smartobject guid.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>A data table with the results in the SmartObject Fields.</returns>
        DataTable ExecuteListDataTable(Guid smoGuid, string methodName, int pageNumber, int pageSize);

        /// <summary>
        /// Gets a collection of Smartobject Return properties Exposed in the default List Method.
        /// </summary>
        /// <remarks>
        /// This collection will not return System Name fields as those are extracted as part of the execution.
        /// </remarks>
        /// <returns>A collection of SmartObject Return properties Exposed in the default List Method.</returns>
        List<SmartObjectReturnColumn> GetDefaultListMethodReturnProperties(Guid smoGuid, string methodName);
    }

    /// <summary>
    /// Contract for SmartObject execution.
    /// </summary>
    internal interface ISmartObjectExecution
    {
        /// <summary>
        /// Executes and returns an xml string containing the results of the List Method.
        /// </summary>
        /// <param name="smoGuid">The smartobject guid.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">The page size.</param>
        /// <param name="includedColumnsFilter">The included columns filter.</param>
        /// <returns>The xml list method return string.</returns>
        string SmartObjectListMethodExecution(Guid smoGuid, string methodName, int pageNumber, int pageSize, List<string> includedColumnsFilter = null);
    }
}
