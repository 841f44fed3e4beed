using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.DataContexts;
using System;
using System.Collections.Generic;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;

namespace SmartObjectService.Web.DataContexts
{
    /// <summary>
    /// The interface that is Implemented by all SmartObject server contexts
    /// </summary>
    public interface ISmartObjectServerContext : IDataContext
    {
        /// <summary>
        /// Gets the context settings.
        /// </summary>
        /// <value>The context settings.</value>
        ISmartObjectSettingsContext ContextSettings { get; }

        /// <summary>
        /// Gets the SmartObjects.
        /// </summary>
        /// <param name="searchTerm">The search term.</param>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        IEnumerable<SmartObjectFacade> GetSmartObjects(string searchTerm);

        /// <summary>
        /// Gets the SmartObjects.
        /// </summary>
        /// <param name="smoGuids">The collection of SmartObject Guids.</param>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        IEnumerable<SmartObjectFacade> GetSmartObjects(IEnumerable<Guid> smoGuids);

        /// <summary>
        /// Gets the SmartObjects.
        /// </summary>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        IEnumerable<SmartObjectFacade> GetSmartObjects();

        /// <summary>
        /// Executes the list.
        /// </summary>
        /// <param name="smartObject">The SmartObject.</param>
        /// <param name="filterOptions">The SmartObject filter options.</param>
        /// <returns>QueryResult.</returns>
        QueryResult<SmartObjectFacade> ExecuteList(SourceCode.SmartObjects.Client.SmartObject smartObject, ISmartObjectExecutionFilter filterOptions);

        /// <summary>
        /// Executes the list reader.
        /// </summary>
        /// <param name="smartObject">The SmartObject.</param>
        /// <returns>SmartObjectReader.</returns>
        SmartObjectReader ExecuteListReader(SourceCode.SmartObjects.Client.SmartObject smartObject);

        /// <summary>
        /// Executes a custom SQL query.
        /// </summary>
        /// <param name="smartObject">The SmartObject.</param>
        /// <param name="filter">The SQL filter.</param>
        /// <returns>QueryResult.</returns>
        QueryResult<SmartObjectFacade> ExecuteSqlQuery(SourceCode.SmartObjects.Client.SmartObject smartObject, SqlFilter filter);

        /// <summary>
        /// Executes a custom SQL query.
        /// </summary>
        /// <param name="smartObject">The SmartObject.</param>
        /// <param name="filter">The SQL filter.</param>
        /// <param name="maxRows">The maximum number of rows.</param>
        /// <returns>QueryResult.</returns>
        QueryResult<SmartObjectFacade> ExecuteSqlQuery(SourceCode.SmartObjects.Client.SmartObject smartObject, SqlFilter filter, int maxRows);

        /// <summary>
        /// Executes the SmartObject scalar function.
        /// </summary>
        /// <param name="smartObject">The SmartObject.</param>
        /// <returns>SourceCode.SmartObjects.Client.SmartObject.</returns>
        SourceCode.SmartObjects.Client.SmartObject ExecuteScalar(SourceCode.SmartObjects.Client.SmartObject smartObject);

        /// <summary>
        /// Determines whether a SmartObject contains the specified property.
        /// </summary>
        /// <param name="smartObjectName">The SmartObject Name.</param>
        /// <param name="property">The property name.</param>
        /// <returns><c>true</c> if the specified property has property; otherwise, <c>false</c>.</returns>
        bool SmartObjectHasProperty(string smartObjectName, string property);

        /// <summary>
        /// Gets the SmartObject property list.
        /// </summary>
        /// <param name="smartObjectName">The SmartObject Name.</param>
        /// <param name="methodName">The method Name.</param>
        /// <returns>IList&lt;IDictionary&lt;string, string&gt;&gt;.</returns>
        IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName, string methodName);
    }
}
