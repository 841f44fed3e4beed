using System;
using System.Collections.Generic;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.DataContexts
{
  /// <summary>
  /// The server-facing data access used by the OData layer, covering discovery, list, SQL, scalar
  /// and metadata calls.
  /// </summary>
  public interface ISmartObjectServerContext : IDataContext
  {
    /// <summary>
    /// The settings that decide which SmartObjects are visible and how paging works.
    /// </summary>
    ISmartObjectSettingsContext ContextSettings { get; }
    /// <summary>
    /// Return a list of all <see cref="SmartObject"/>s that match all or part of the specified search term (by name).
    /// </summary>
    /// <returns>The list of smartobjects matching this search term.</returns>
    IEnumerable<SmartObjectFacade> GetSmartObjects(string searchTerm);
    /// <summary>
    /// Return a list of <see cref="SmartObject"/>s that are associated (by guid).
    /// </summary>
    /// <param name="smoGuids"></param>
    /// <returns></returns>
    IEnumerable<SmartObjectFacade> GetSmartObjects(IEnumerable<Guid> smoGuids);
    /// <summary>
    /// Lists all the available <see cref="SmartObject"/>s.
    /// </summary>
    /// <returns>The list of smartobjects.</returns>
    IEnumerable<SmartObjectFacade> GetSmartObjects();
    /// <summary>
    /// List all the available <see cref="SmartObject"/>s
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="filterOptions"></param>
    /// <returns>List of <see cref="SmartObject"/> values</returns>
    QueryResult<SmartObjectFacade> ExecuteList(SourceCode.SmartObjects.Client.SmartObject smartObject, ISmartObjectExecutionFilter filterOptions);
    /// <summary>
    /// Read from a <see cref="SmartObject"/>
    /// </summary>
    /// <param name="smartObject"></param>
    /// <returns></returns>
    SmartObjectReader ExecuteListReader(SourceCode.SmartObjects.Client.SmartObject smartObject);
    /// <summary>
    /// Executing a generic SQL query using an ODATA filter.
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    QueryResult<SmartObjectFacade> ExecuteSqlQuery(SourceCode.SmartObjects.Client.SmartObject smartObject, SqlFilter filter);
    /// <summary>
    /// Executing a generic SQL query using an ODATA filter.
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="filter"></param>
    /// <param name="maxRows"></param>
    /// <returns></returns>
    QueryResult<SmartObjectFacade> ExecuteSqlQuery(SourceCode.SmartObjects.Client.SmartObject smartObject, SqlFilter filter, int maxRows);
    /// <summary>
    /// Executes a scalar query against <see cref="SmartObject"/>
    /// </summary>
    /// <param name="smartObject"></param>
    /// <returns></returns>
    SmartObject ExecuteScalar(SourceCode.SmartObjects.Client.SmartObject smartObject);
    #region Metadata Methods
    /// <summary>
    /// Query whether a smartobject has a known property
    /// </summary>
    /// <param name="smartObjectName">Name of the smartobject</param>
    /// <param name="property">Property name</param>
    /// <returns>True if the property is known</returns>
    bool SmartObjectHasProperty(string smartObjectName, string property);
    /// <summary>
    /// Each row becomes a dictionary from column name to its string value. A missing object or an
    /// empty list gives an empty list.
    /// </summary>
    IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName, string methodName);
    #endregion
  }
}
