using System;
using System.Collections.Generic;
using Microsoft.Data.Edm;
using SmartObjectService.Web.Models;
using System.Web.Http.OData.Query;

namespace SmartObjectService.Web.DataContexts
{
  /// <summary>
  /// One query context; its counts describe the last executed list.
  /// </summary>
  public interface ISmartObjectContext : IDisposable
  {
    int RecordCount { get; }
    /// <summary>
    /// TotalCount is the server total across all pages, and RecordCount counts only the rows
    /// returned.
    /// </summary>
    int TotalCount { get; }
    int RecordsToSkip { get; }
    IEnumerable<SmartObjectFacade> ExecuteList();
    SmartObjectFacade ExecuteRead(object keyValue);
    IEnumerable<SmartObjectFacade> ExecuteAssociationList(string keyName, object keyValue);
    SmartObjectFacade ExecuteAssociationRead(string filterKeyName, object filterKeyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName);
  }
  /// <summary>
  /// Builds query contexts from an entity type and OData query options.
  /// </summary>
  public interface ISmartObjectContextFactory
  {
    /// <summary>
    /// Create a new context with all <see cref="SmartObject"/> details.
    /// </summary>
    /// <param name="entityType"></param>
    /// <param name="queryOptions"></param>
    /// <returns></returns>
    ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions);
    /// <summary>
    /// Create a new context with <see cref="SmartObject"/> details with the specified <see cref="SmartObjectExecutionStrategy"/>.
    /// </summary>
    /// <param name="entityType"></param>
    /// <param name="queryOptions"></param>
    /// <param name="smartObjectExecutionStrategy"></param>
    /// <returns></returns>
    ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions, ISmartObjectExecutionStrategy smartObjectExecutionStrategy);
  }
}
