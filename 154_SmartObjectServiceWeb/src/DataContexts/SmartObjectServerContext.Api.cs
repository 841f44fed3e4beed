/*
 * Lists the published SmartObjects and runs list, SQL, scalar and metadata queries against the
 * SmartObject server. For discovery, the management server returns an explorer list. The client
 * then fetches the full definitions by Guid, and only those that pass _uberFilter are kept. List
 * and SQL reads build their reader options from ContextSettings, so the paging setting decides
 * whether the server returns pages or the code skips rows itself with Seek. Each execution turns
 * off client caching and rewraps a TargetInvocationException as a service API exception that
 * carries the inner message and the SmartObject name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.OData;
using SmartObjectService.Web.Properties;
using ArgumentNullException = System.ArgumentNullException;
using ConnectionClass = SourceCode.Forms.AppFramework.ConnectionClass;

namespace SmartObjectService.Web.DataContexts
{
  /// <summary>
  /// SmartObject Server API calling K2 Component DLL's directly. Use resolver to alter the implementation.
  /// </summary>
  public class SmartObjectServerContext : K2DataContext, ISmartObjectServerContext
  {
    /// <summary>
    /// Resolved again on every read. The Web API resolver is tried first, and the MVC resolver is
    /// used only when that yields null or a different type.
    /// </summary>
    public ISmartObjectSettingsContext ContextSettings =>
      GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext
      ?? System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectSettingsContext>(System.Web.Mvc.DependencyResolver.Current);

    /// <summary>
    /// Return a list of all template <see cref="SmartObject"/>s from the K2 root.
    /// </summary>
    /// <returns>The list of smartobjects.</returns>
    public IEnumerable<SmartObjectFacade> GetSmartObjects()
    {
      // When publishing is disabled, the method returns an empty list without contacting the
      // server.
      if (!ContextSettings.IsEnabled)
        return new List<SmartObjectFacade>();

      IEnumerable<SmartObject> so = null;
      var proxies = ContextSettings.SmartObjectsFilter;
      var pubType = ContextSettings.PublishSmartObjects;
      // Included, which is also the fallback for any unlisted value, fetches only the filter
      // Guids. With a null or empty filter, so stays null. Excluded fetches everything and drops
      // the filter Guids. All ignores the filter.
      switch (pubType)
      {
        case SmartObjectService.Web.PublishSmartObjects.Included:
        default:
          if (proxies != null && proxies.Any())
            so = GetSmartObjects(s => s.GetSmartObjects(proxies.ToArray()));
          break;
        case Web.PublishSmartObjects.Excluded:
          so = GetSmartObjects(s => s.GetSmartObjects());
          if (proxies != null && proxies.Any())
            so = so.Where(o => !proxies.Contains(o.Guid));
          break;
        case Web.PublishSmartObjects.All:
          so = GetSmartObjects(s => s.GetSmartObjects());
          break;
      }

      // A null so, as with Included and no filter, becomes an empty list rather than null.
      return so?.Select(Models.SmartObjectFacade.Create) ?? new List<SmartObjectFacade>();
    }

    /// <summary>
    /// Returns list of SmartObjects where guid in smoGuids.
    /// </summary>
    /// <param name="smoGuids"> The guids to get </param>
    /// <returns>IEnumerable of SmartObjectFacade</returns>
    public IEnumerable<SmartObjectFacade> GetSmartObjects(IEnumerable<Guid> smoGuids)
    {
      DevLog.WarnIfNull(smoGuids, "Null list of guids passed to {0}.{1}", nameof(SmartObjectSettingsContext), nameof(GetSmartObjects));
      // A null argument is logged and treated like an empty array. An empty array returns early,
      // with no server call.
      var guids = smoGuids?.ToArray() ?? new Guid[] { };
      if (!guids.Any())
        return new List<SmartObjectFacade>();

      return GetSmartObjects(s => s.GetSmartObjects(guids))?.Select(Models.SmartObjectFacade.Create) ?? new List<SmartObjectFacade>();
    }

    /// <summary>
    /// Execute a SQL query directly against an available smartobject.
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public QueryResult<SmartObjectFacade> ExecuteSqlQuery(SmartObject smartObject, SqlFilter filter)
    {
      // -1 never equals 1, so this overload always takes the multi-row branch below.
      return ExecuteSqlQuery(smartObject, filter, -1);
    }

    /// <summary>
    /// Search using an arbitrary SQL statement created in the ODATA SQL filter extension.
    /// </summary>
    /// <param name="smartObject">SmartObject to execute.</param>
    /// <param name="filter">A sql filter containing the raw sql query.</param>
    /// <param name="maxRows">The max rows to return from the query.</param>
    public QueryResult<SmartObjectFacade> ExecuteSqlQuery(SmartObject smartObject, SqlFilter filter, int maxRows)
    {

      using (new WebMetrics<SmartObjectServerContext>(nameof(ExecuteSqlQuery)))
      {
        try
        {
          var client = ConnectionClass.GetSmartObjectClient();
          client.UseSmartObjectCaching = false;
          // The options are built without an execution filter, so when paging is on the page
          // number is 1. maxRows and the filter are then folded in by AsSqlQueryOptions.
          var sqlOptions = GetReaderOptions().AsSqlQueryOptions(maxRows, filter);

          // The using declaration disposes the reader on every exit, including the early returns
          // and the throws below.
          using var reader = client.ExecuteSQLQueryReader(filter.CommandText, sqlOptions, filter.DbParameters);
          var result = new QueryResult<SmartObjectFacade>
          {
            TotalCount = 0,
            Items = new List<SmartObjectFacade>()
          };
          // With no rows, the result is TotalCount 0 and an empty Items list.
          if (!reader.HasRows)
            return result;

          // Only when paging is off does this code skip rows itself, by seeking past
          // filter.SkippedRecords. A seek that fails raises SmartObjectNotFoundException instead
          // of returning a short result.
          if (!ContextSettings.PagingEnabled && filter.SkippedRecords > 0 && !reader.Seek(filter.SkippedRecords))
            throw new SmartObjectNotFoundException(Resources.exOData_FailedToSkipRecords);

          // A single-row request reads one row and reports TotalCount 1. If maxRows is 1 but Read
          // finds nothing, control falls through to the else branch.
          if (maxRows == 1 && reader.Read())
          {
            result.TotalCount = 1;
            result.Items = new List<SmartObjectFacade> { SmartObjectFacade.Create(smartObject.Name, smartObject.Guid, reader.GetProperties(smartObject)) };
          }
          else
          {
            // The count comes from the reader, and the facades are built from the remaining rows,
            // limited by maxRows.
            result.TotalCount = reader.TotalRecordCount;
            result.Items = SmartObjectFacade.Create(reader, smartObject, maxRows, true);
            result.SkippedRecords = filter.SkippedRecords;
          }

          return result;
        }
        catch (TargetInvocationException e)
        {
          // The inner exception's message is preferred because the outer TargetInvocationException
          // only wraps the real failure.
          throw ExceptionHelper.SmartObjectServiceApi(string.Concat(Resources.exOData_TargetInvocationExceptionGettingSmartObject, '(', e.InnerException?.Message ?? e.Message, ')'), smartObject?.Name);
        }
      }
    }

    /// <summary>
    /// Read values from a <see cref="SmartObject"/>.
    /// </summary>
    /// <param name="smartObject"></param>
    /// <returns></returns>
    public SmartObjectReader ExecuteListReader(SmartObject smartObject)
    {
      // The cast picks the private overload. Null options make it call the client's
      // ExecuteListReader without options.
      return ExecuteListReader(smartObject, (ExecuteListReaderOptions)null);
    }

    /// <summary>
    /// Perform a list query on a <see cref="SmartObject"/>.
    /// </summary>
    /// <param name="smartObject"></param>
    /// <param name="filterOptions"></param>
    /// <returns></returns>
    public QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject, ISmartObjectExecutionFilter filterOptions)
    {
      if (smartObject == null)
        throw new ArgumentNullException(nameof(smartObject));

      // The reader options carry the paging page number derived from filterOptions. SkippedRecords
      // is reported as 0 when no filter is given.
      var reader = ExecuteListReader(smartObject, GetReaderOptions(filterOptions));
      var result = new QueryResult<SmartObjectFacade>
      {
        TotalCount = reader.TotalRecordCount,
        Items = SmartObjectFacade.Create(reader, smartObject),
        SkippedRecords = filterOptions?.SkippedRecords ?? 0
      };
      return result;
    }

    /// <summary>
    /// Gets a scalar value to a <see cref="SmartObject"/>.
    /// </summary>
    /// <param name="smartObject"></param>
    /// <returns></returns>
    public SmartObject ExecuteScalar(SmartObject smartObject)
    {
      using (new WebMetrics<SmartObjectServerContext>(nameof(ExecuteScalar)))
      {
        var client = ConnectionClass.GetSmartObjectClient();
        // Caching is turned off so the scalar call reads current values from the server.
        client.UseSmartObjectCaching = false;
        try {
          return client.ExecuteScalar(smartObject);
        }
        catch (TargetInvocationException e)
        {
          throw ExceptionHelper.SmartObjectServiceApi(string.Concat(Resources.exOData_TargetInvocationExceptionGettingSmartObject, '(', e.InnerException?.Message ?? e.Message, ')'), smartObject.Name);
        }
      }
    }
    #region Metadata Methods
    /// <summary>
    /// Query whether a smartobject has a known property
    /// </summary>
    /// <param name="smartObjectName">Name of the smartobject</param>
    /// <param name="property">Property name</param>
    /// <returns>True if the property is known</returns>
    public bool SmartObjectHasProperty(string smartObjectName, string property)
    {
      if (string.IsNullOrWhiteSpace(smartObjectName)) throw new ArgumentNullException(nameof(smartObjectName));
      if (string.IsNullOrWhiteSpace(property)) throw new ArgumentNullException(nameof(property));

      using var smartObject = GetSmartObject(smartObjectName);
      // The property name is first converted with AsSmartObjectField. A non-negative index from
      // GetIndexbyName means the property exists.
      return smartObject.Properties.GetIndexbyName(property.AsSmartObjectField()) >= 0;
    }
    public IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName)
    {
      // This defaults the list method name to "GetList".
      return GetSmartObjectListProperties(smartObjectName, "GetList");
    }
    public IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName, string methodName)
    {
      return GetSmartObjectListProperties(smartObjectName, methodName, null);
    }
    public IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName, string methodName, string orderByField)
    {
      Requires.NotNullOrWhiteSpace(smartObjectName, nameof(smartObjectName));
      Requires.NotNullOrWhiteSpace(methodName, nameof(methodName));
      var propValues = new List<IDictionary<string, string>>();
      using (var smartObject = GetSmartObject(smartObjectName))
      {
        // An unresolved SmartObject is logged and yields an empty list rather than an exception.
        if (smartObject == null)
        {
          DevLog.Warn("SmartObject {0} is null!", smartObjectName);
          return propValues;
        }

        DevLog.Debug("Setting <{0}>.MethodToExecute = '{1}'", smartObjectName, methodName);
        // MethodToExecute is set first so that the OrderBy below is added to the method that will
        // actually run. orderByField must be one of that method's return properties.
        smartObject.MethodToExecute = methodName;
        if (!string.IsNullOrEmpty(orderByField))
          smartObject.ListMethods[methodName].OrderBy.Add(smartObject.ListMethods[methodName].ReturnProperties[orderByField], OrderByDirection.Ascending);

        using (var list = ExecuteListReader(smartObject))
        {
          // A null reader or one with no rows returns the empty list.
          if (list == null || !list.HasRows)
          {
            DevLog.Warn("{0}.{1}() returned no rows.", smartObjectName, methodName);
            return propValues;
          }

          // Each row becomes one dictionary keyed by field name, and fields with blank names are
          // skipped. For example, a row with Id 5 and a null Name gives {"Id":"5","Name":null}.
          // Two fields with the same name would make Add throw.
          while (list.Read())
          {
            var propertyCollection = new Dictionary<string, string>();
            for (int i = 0; i < list.FieldCount; i++)
            {
              var name = list.GetName(i);
              if (string.IsNullOrWhiteSpace(name))
                continue;

              propertyCollection.Add(name, list[name]?.ToString());
            }
            propValues.Add(propertyCollection);
          }
        }
      }

      return propValues;
    }
    #endregion
    /// <summary>
    /// Return a list of template <see cref="SmartObject"/>s from the K2 root matching the search term provided.
    /// </summary>
    /// <returns>The list of smartobjects.</returns>
    public IEnumerable<SmartObjectFacade> GetSmartObjects(string searchTerm)
    {
      // Matches names that start with searchTerm. Unlike the parameterless overload, it applies no
      // ContextSettings checks.
      var reader = GetSmartObjects(s => s.GetSmartObjects(SearchProperty.Name, SearchOperator.StartsWith, searchTerm));
      return reader.Select(Models.SmartObjectFacade.Create);
    }

    /// <summary>
    /// Keeps SmartObjects with at least one list method whose Types is null, lacks Implementation,
    /// or has both Implementation and Service. An Implementation without Service is dropped, and so
    /// is any object with no list methods.
    /// </summary>
    private static readonly Func<SmartObject, bool> _uberFilter = (SmartObject s) => (s.ListMethods != null && s.ListMethods.Count > 0) &&
        (s.Types == null ||
            (s.Types.Contains(SmartObjectType.Implementation) && s.Types.Contains(SmartObjectType.Service)) ||
            (!s.Types.Contains(SmartObjectType.Implementation)));

    private SourceCode.SmartObjects.Client.ExecuteListReaderOptions GetReaderOptions()
    {
      return GetReaderOptions(null);
    }
    private SourceCode.SmartObjects.Client.ExecuteListReaderOptions GetReaderOptions(ISmartObjectExecutionFilter filterOptions)
    {
      // By default the total count is not requested and records-affected output is omitted.
      var options = new SourceCode.SmartObjects.Client.ExecuteListReaderOptions
      {
        IncludeTotalRecordCount = false,
        OmitRecordsAffected = true,
      };
      // With paging off, these defaults are returned unchanged, so no page number or size is set.
      if (!ContextSettings.PagingEnabled)
        return options;

      var pageSize = ContextSettings.PageSize;
      options.IncludeTotalRecordCount = true;
      options.PageSize = pageSize;
      // For example, with a page size of 50: skipping 0 gives page 1, skipping 50 gives page 2,
      // and skipping 120 gives 120/50+1 = page 3. Skipping 30 gives page 1, because integer
      // division rounds down to the start of a page.
      if (filterOptions == null || filterOptions.SkippedRecords <= 0)
        options.PageNumber = 1;
      else if (filterOptions.SkippedRecords == pageSize)
        options.PageNumber = 2;
      else
        options.PageNumber = filterOptions.SkippedRecords / pageSize + 1;

      return options;
    }

    private IEnumerable<SmartObject> GetSmartObjects(Func<SmartObjectManagementServer, SmartObjectExplorer> getSmartObjectsFunction)
    {
      using (new WebMetrics<SmartObjectServerContext>(nameof(GetSmartObjects)))
      {
        // The management server supplies only the candidate list. Full definitions are then loaded
        // through the client by Guid.
        var mgr = ConnectionClass.GetSmartObjectManager();
        var soExplorer = getSmartObjectsFunction(mgr);
        // A null explorer, a null list or an empty list returns an empty sequence without calling
        // the client.
        if (soExplorer?.SmartObjectList == null || !soExplorer.SmartObjectList.Any())
          return Enumerable.Empty<SmartObject>();

        var allSos = soExplorer.SmartObjectList.ToList();

        var client = ConnectionClass.GetSmartObjectClient();
        client.UseSmartObjectCaching = false;
        using var connection = client.Connection;
        // The Where clause is applied lazily, so _uberFilter runs as the caller enumerates the
        // result.
        return client.GetSmartObjects(allSos.Select(s => s.Guid).ToArray()).Where(_uberFilter);
      }
    }
    private SmartObjectReader ExecuteListReader(SmartObject smartObject, ExecuteListReaderOptions options)
    {
      using (new WebMetrics<SmartObjectServerContext>(nameof(ExecuteListReader)))
      {
        var client = ConnectionClass.GetSmartObjectClient();
        client.UseSmartObjectCaching = false;
        try {
          // Null options select the client overload that takes no options.
          return options != null
            ? client.ExecuteListReader(smartObject, options)
            : client.ExecuteListReader(smartObject);
        }
        catch (TargetInvocationException e)
        {
          throw ExceptionHelper.SmartObjectServiceApi(string.Concat(Resources.exOData_TargetInvocationExceptionGettingSmartObject, '(', e.InnerException?.Message ?? e.Message, ')'), smartObject?.Name);
        }
      }
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method, together with their argument
    /// evaluation, from builds where DEBUG is not defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void WriteDebug(SmartObjectFacade smartObjectFacade)
    {
      if (smartObjectFacade == null)
        return;

      var _ = smartObjectFacade.Properties.FirstOrDefault();
    }
  }
}
