/*
 * Wraps one SmartObject, looked up by entity name on a server context, and runs list, read,
 * create, save, delete and association calls on it through an execution strategy. The strategy is
 * either given directly or picked from the OData query options. List results also update paging
 * counters that callers read after the call. The factory resolves the server context from the
 * dependency resolvers and chooses the matching constructor. Disposing the context disposes the
 * SmartObject it looked up.
 */
using System;
using System.Collections.Generic;
using Microsoft.OData.Edm;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SourceCode.SmartObjects.Client;
using System.Web.Http;
using System.Web.Mvc;

namespace SmartObjectService.Web.DataContexts
{
  #region SmartObjectContext

  /// <summary>
  /// Holds one looked-up SmartObject for its lifetime, and every Execute method passes it to the
  /// same strategy instance.
  /// </summary>
  public class SmartObjectContext : ISmartObjectContext, IDisposable
  {
    private readonly SmartObject _smartObject;
    private readonly ISmartObjectExecutionStrategy _executionStrategy;
    private readonly IEdmEntityType _entityType;

    /// <summary>
    /// RecordCount, TotalCount and RecordsToSkip hold zero until a list call runs, and each list
    /// call overwrites them.
    /// </summary>
    public int RecordCount { get; private set; }

    public int TotalCount { get; private set; }

    public int RecordsToSkip { get; private set; }


    /// <summary>
    /// Picks the strategy from the query options, then defers to the constructor that takes an
    /// explicit strategy.
    /// </summary>
    internal SmartObjectContext(
        IEdmEntityType entityType
      , ODataQueryOptions queryOptions
      , ISmartObjectServerContext serverContext)
        : this(entityType, serverContext, GetExecutionStrategy(queryOptions))
    { }

    internal SmartObjectContext(
        string entityTypeName
      , ODataQueryOptions queryOptions
      , ISmartObjectServerContext serverContext)
        : this(entityTypeName, serverContext, GetExecutionStrategy(queryOptions))
    { }

    /// <summary>
    /// Built from a name alone, so _entityType stays null and list and read calls pass a null
    /// entity type to the strategy.
    /// </summary>
    internal SmartObjectContext(
        string entityTypeName
      , ISmartObjectServerContext serverContext
      , ISmartObjectExecutionStrategy smartObjectExecutionStrategy)
    {
      _smartObject = serverContext.GetSmartObject(entityTypeName.AsSmartObjectField());

      // A name that resolves to no SmartObject fails here, so no context ever exists without one.
      if (_smartObject == null)
        throw new SmartObjectNotFoundException(entityTypeName.AsSmartObjectField());

      _executionStrategy = smartObjectExecutionStrategy;
    }

    internal SmartObjectContext(
        IEdmEntityType entityType
      , ISmartObjectServerContext serverContext
      , ISmartObjectExecutionStrategy smartObjectExecutionStrategy)
    {
      _entityType = entityType;
      _smartObject = serverContext.GetSmartObject(entityType.Name.AsSmartObjectField());

      if (_smartObject == null)
        throw new SmartObjectNotFoundException(entityType.Name.AsSmartObjectField());

      _executionStrategy = smartObjectExecutionStrategy;
    }


    /// <summary>
    /// The paging properties are set as a side effect of this call, so read them only after it
    /// returns.
    /// </summary>
    public IEnumerable<SmartObjectFacade> ExecuteList(string methodName = null)
    {
      QueryResult<SmartObjectFacade> result = _executionStrategy.ExecuteList(_smartObject, _entityType, methodName);
      return GetQueryResults(result);
    }

    public SmartObjectFacade ExecuteRead(object keyValue, string methodName = null)
    {
      SmartObjectFacade result = _executionStrategy.ExecuteRead(_smartObject, keyValue, _entityType, methodName);
      return result;
    }

    public SmartObjectFacade ExecuteCreate(string methodName, IEdmEntityObject entityObject)
    {
      SmartObjectFacade result = _executionStrategy.ExecuteCreate(_smartObject, methodName, entityObject);
      return result;
    }

    public SmartObjectFacade ExecuteSave(string methodName, IEdmEntityObject entityObject)
    {
      SmartObjectFacade result = _executionStrategy.ExecuteSave(_smartObject, methodName, entityObject);
      return result;
    }

    public void ExecuteDelete(string methodName, IEdmEntityObject entityObject)
    {
      _executionStrategy.ExecuteDelete(_smartObject, methodName, entityObject);
    }

    /// <summary>
    /// Updates the same paging counters as ExecuteList.
    /// </summary>
    public IEnumerable<SmartObjectFacade> ExecuteAssociationList(string keyName, object keyValue)
    {
      QueryResult<SmartObjectFacade> result = _executionStrategy.ExecuteAssociationList(_smartObject, keyName, keyValue);
      return GetQueryResults(result);
    }

    public SmartObjectFacade ExecuteAssociationRead(string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
    {
      SmartObjectFacade result = _executionStrategy.ExecuteAssociationRead(_smartObject, keyName, keyValue, associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);
      return result;
    }

    public SmartObjectMethodList GetMethodList()
    {
      return _executionStrategy.GetMethodList(_smartObject);
    }


    private List<SmartObjectFacade> GetQueryResults(QueryResult<SmartObjectFacade> result)
    {
      TotalCount = result.TotalCount;
      RecordCount = result.ItemCount;
      // Gives the offset of the next page, e.g. 20 skipped plus 10 returned gives 30.
      RecordsToSkip = result.SkippedRecords + RecordCount;
      return result.Items;
    }

    /// <summary>
    /// Null options, or options with only a filter that has no SQL query operators, get the client
    /// strategy; any ordering, top, skip or select/expand gets the SQL strategy.
    /// </summary>
    private static ISmartObjectExecutionStrategy GetExecutionStrategy(ODataQueryOptions options)
    {
      var queryByFilter = false;

      if (options != null)
        queryByFilter = options.OrderBy != null
                        || options.Top != null
                        || options.Skip != null
                        || options.SelectExpand != null
                        || (options.Filter != null && options.Filter.ContainsSqlQueryOperators());
      return queryByFilter
              ? (ISmartObjectExecutionStrategy) new SmartObjectSqlExecutionStrategy(options)
              : new SmartObjectClientExecutionStrategy(options);
    }

    public void Dispose()
    {
      // The looked-up SmartObject belongs to this context, so disposing the context releases it.
      _smartObject?.Dispose();
    }
  }

  #endregion

  #region SmartObjectContextFactory

  internal class SmartObjectContextFactory : ISmartObjectContextFactory
  {
    /// <summary>
    /// Rejects a null type before the strategy-taking overload, so the null check is done once here
    /// and again there.
    /// </summary>
    public ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions)
    {
      if (entityType == null)
        throw new ArgumentNullException(nameof(entityType));

      return Create(entityType, queryOptions, null);
    }

    public ISmartObjectContext Create(string entityTypeName, ODataQueryOptions queryOptions)
    {
      if (entityTypeName == null)
        throw new ArgumentNullException(nameof(entityTypeName));

      return Create(entityTypeName, queryOptions, null);
    }

    public ISmartObjectContext Create(IEdmEntityType entityType, ODataQueryOptions queryOptions,
                                      ISmartObjectExecutionStrategy smartObjectExecutionStrategy)
    {
      if (entityType == null)
        throw new ArgumentNullException(nameof(entityType));
      // Tries the Web API dependency resolver first and falls back to the MVC resolver when that
      // gives nothing of the right type.
      var serverContext =
              GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as
                      ISmartObjectServerContext ?? DependencyResolver.Current.GetService<ISmartObjectServerContext>();

      // A null strategy means the strategy is derived from the query options; a supplied strategy
      // is used as is and the options are ignored.
      return smartObjectExecutionStrategy == null
              ? new SmartObjectContext(entityType, queryOptions,
                      serverContext) // Assume parameterless factory method caller is not testing OData enhancements.
              : new SmartObjectContext(entityType, serverContext, smartObjectExecutionStrategy);
    }

    public ISmartObjectContext Create(string entityTypeName, ODataQueryOptions queryOptions,
                                      ISmartObjectExecutionStrategy smartObjectExecutionStrategy)
    {
      if (entityTypeName == null)
        throw new ArgumentNullException(nameof(entityTypeName));

      var serverContext =
              GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as
                      ISmartObjectServerContext ?? DependencyResolver.Current.GetService<ISmartObjectServerContext>();

      return smartObjectExecutionStrategy == null
              ? new SmartObjectContext(entityTypeName, queryOptions,
                      serverContext) // Assume parameterless factory method caller is not testing OData enhancements.
              : new SmartObjectContext(entityTypeName, serverContext, smartObjectExecutionStrategy);
    }
  }

  #endregion

}
