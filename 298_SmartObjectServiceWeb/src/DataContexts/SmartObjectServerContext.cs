/*
 * Wraps the SmartObject client and management servers for the web service. It lists the published
 * SmartObjects according to the settings filters, runs list, scalar and SQL queries, and reads
 * list rows into string dictionaries. Servers passed to the internal constructor are reused and
 * are opened lazily with the connection string; without them, each call obtains a server from
 * ConnectionClass. Settings come from ContextSettings, and the paging settings shape the reader
 * options built in GetReaderOptions. TargetInvocationException from client calls is rethrown
 * through ExceptionHelper with the inner message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Mvc;
using SmartObjectService.Web.Exceptions;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SmartObjectService.Web.Properties;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;

namespace SmartObjectService.Web.DataContexts
{
    public class SmartObjectServerContext : K2DataContext, ISmartObjectServerContext
    {
        /// <summary>
        /// With all three values null, every call takes a server from ConnectionClass and the
        /// settings from the resolvers.
        /// </summary>
        public SmartObjectServerContext()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Supplied servers are kept for the object's lifetime. Each one's connection is created
        /// and opened with connectionString only on first use.
        /// </summary>
        internal SmartObjectServerContext(SmartObjectClientServer clientServer, SmartObjectManagementServer managementServer,
                                          string connectionString)
        {
            _smartObjectClientServer = clientServer;
            _smartObjectManagementServer = managementServer;
            _connectionString = connectionString;
        }

        /// <summary>
        /// A null field means a server is fetched from ConnectionClass on every call and never
        /// cached. An injected server is connected once and then reused.
        /// </summary>
        private SmartObjectClientServer GetClientServer()
        {
            if (_smartObjectClientServer == null)
            {
                return ConnectionClass.GetSmartObjectClient();
            }

            if (_smartObjectClientServer.Connection == null)
            {
                _smartObjectClientServer.CreateConnection();
                _smartObjectClientServer.Connection.Open(_connectionString);
            }

            return _smartObjectClientServer;
        }

        /// <summary>
        /// Mirrors GetClientServer for the management server: a per-call server from
        /// ConnectionClass, or the injected one, opened on first use.
        /// </summary>
        private SmartObjectManagementServer GetManagementServer()
        {
            if (_smartObjectManagementServer == null)
            {
                return ConnectionClass.GetSmartObjectManager();
            }

            if (_smartObjectManagementServer.Connection == null)
            {
                _smartObjectManagementServer.CreateConnection();
                _smartObjectManagementServer.Connection.Open(_connectionString);
            }

            return _smartObjectManagementServer;
        }

        public ISmartObjectSettingsContext ContextSettings
        {
            get
            {
                // When no value has been set, the settings are looked up on every read and are not
                // cached. The Web API resolver is tried first and the MVC DependencyResolver
                // second.
                if (_smartObjectSettingsContext == null)
                {
                    return GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext ??
                           DependencyResolver.Current.GetService<ISmartObjectSettingsContext>();
                }

                return _smartObjectSettingsContext;
            }
            internal set
            {
                _smartObjectSettingsContext = value;
            }
        }

        public IEnumerable<SmartObjectFacade> GetSmartObjects()
        {
            // When publishing is disabled, an empty list is returned without contacting the
            // server.
            if (!ContextSettings.IsEnabled)
            {
                return new List<SmartObjectFacade>();
            }

            IEnumerable<SmartObject> query = null;
            var filter = ContextSettings.SmartObjectsFilter;
            // Example with filter {A} and server objects A and B: Included gives A, Excluded gives
            // B, and All gives A and B. Included is also used for any unlisted enum value. With an
            // empty filter it publishes nothing, because query stays null.
            switch (ContextSettings.PublishSmartObjects)
            {
                case PublishSmartObjects.Included:
                default:
                    if (filter != null && filter.Any())
                    {
                        query = GetSmartObjects(s => s.GetSmartObjects(filter.ToArray()));
                    }
                    break;

                case PublishSmartObjects.All:
                    query = GetSmartObjects(s => s.GetSmartObjects());
                    break;

                case PublishSmartObjects.Excluded:
                    query = GetSmartObjects(s => s.GetSmartObjects());
                    if (filter != null && filter.Any())
                    {
                        // This filter is deferred, so the GUID check runs only when the caller
                        // enumerates the result.
                        query = query.Where(so => !filter.Contains(so.Guid));
                    }
                    break;
            }

            // A null query, as in Included with no filter, becomes an empty list.
            return query?.Select(SmartObjectFacade.Create) ??
                   new List<SmartObjectFacade>();
        }

        public IEnumerable<SmartObjectFacade> GetSmartObjects(IEnumerable<Guid> smoGuids)
        {
            DevLog.WarnIfNull(smoGuids, "Null list of guids passed to {0}.{1}", nameof(SmartObjectSettingsContext), nameof(GetSmartObjects));

            // A null sequence is logged and treated like an empty one. No GUIDs means an empty
            // result without a server call.
            var guids = smoGuids?.ToArray() ?? new Guid[0];
            return !guids.Any()
                ? new List<SmartObjectFacade>()
                : GetSmartObjects(s => s.GetSmartObjects(guids))?.Select(SmartObjectFacade.Create) ??
                  new List<SmartObjectFacade>();
        }

        public QueryResult<SmartObjectFacade> ExecuteSqlQuery(SmartObject smartObject, SqlFilter filter)
        {
            // Passes -1 rather than 1 for maxRows, so the single-row scalar branch below is never
            // taken.
            return ExecuteSqlQuery(smartObject, filter, -1);
        }

        public QueryResult<SmartObjectFacade> ExecuteSqlQuery(SmartObject smartObject, SqlFilter filter, int maxRows)
        {
            using (new WebMetrics<SmartObjectServerContext>(nameof(ExecuteSqlQuery)))
            {
                try
                {
                    var client = GetClientServer();
                    // Turns off client-side SmartObject caching for this query.
                    client.UseSmartObjectCaching = false;

                    var options = GetReaderOptions().AsSqlQueryOptions(maxRows, filter);
                    using (var reader = client.ExecuteSQLQueryReader(filter.CommandText, options, filter.DbParameters))
                    {
                        var results = new QueryResult<SmartObjectFacade>
                            {
                                TotalCount = 0,
                                Items = new List<SmartObjectFacade>()
                            };
                        // With no rows, the result keeps TotalCount 0 and an empty item list, and
                        // SkippedRecords is left unset.
                        if (!reader.HasRows)
                        {
                            return results;
                        }

                        // When paging is off, records are skipped here by seeking the reader. If
                        // the seek fails, the query is reported as not found. When paging is on,
                        // this step is skipped.
                        if (!ContextSettings.PagingEnabled && filter.SkippedRecords > 0 && !reader.Seek(filter.SkippedRecords))
                        {
                            throw new SmartObjectNotFoundException(Resources.exOData_FailedToSkipRecords);
                        }

                        // A limit of exactly one row is treated as a scalar query: only the first
                        // row becomes the single item, with TotalCount 1. If that read fails, the
                        // general path below runs instead.
                        if (maxRows == 1 && reader.Read())
                        {   // then must be a scalar query
                            results.TotalCount = 1;
                            results.Items = new List<SmartObjectFacade>
                                        {
                                            SmartObjectFacade.Create(smartObject.Name, smartObject.Guid, reader.GetProperties(smartObject))
                                        };
                            return results;
                        }

                        results.TotalCount = reader.TotalRecordCount;
                        results.Items = SmartObjectFacade.Create(reader, smartObject, maxRows);
                        results.SkippedRecords = filter.SkippedRecords;

                        return results;
                    }
                }
                catch (TargetInvocationException tiex)
                {
                    // The inner exception's message is used when there is one, so the error shows
                    // the real cause and not the reflection wrapper.
                    throw ExceptionHelper.SmartObjectServiceApi($"{Resources.exOData_TargetInvocationExceptionGettingSmartObject}({tiex.InnerException?.Message ?? tiex.Message})", smartObject?.Name);
                }
            }
        }

        public SmartObjectReader ExecuteListReader(SmartObject smartObject)
        {
            return ExecuteListReader(smartObject, null);
        }

        /// <summary>
        /// The page is chosen in GetReaderOptions from filterOptions.SkippedRecords, and the same
        /// skip count is reported in the result.
        /// </summary>
        public QueryResult<SmartObjectFacade> ExecuteList(SmartObject smartObject, ISmartObjectExecutionFilter filterOptions)
        {
            if (smartObject == null)
            {
                throw new ArgumentNullException(nameof(smartObject));
            }

            using (var reader = ExecuteListReader(smartObject, GetReaderOptions(filterOptions)))
            {
                return new QueryResult<SmartObjectFacade>
                    {
                        TotalCount = reader.TotalRecordCount,
                        Items = SmartObjectFacade.Create(reader, smartObject),
                        SkippedRecords = filterOptions.SkippedRecords
                    };
            }
        }

        public SmartObject ExecuteScalar(SmartObject smartObject)
        {
            using (new WebMetrics<SmartObjectServerContext>(nameof(ExecuteScalar)))
            {
                var client = GetClientServer();
                client.UseSmartObjectCaching = false;
                try
                {
                    // Returns the SmartObject that the client call returns.
                    return client.ExecuteScalar(smartObject);
                }
                catch (TargetInvocationException tiex)
                {
                    throw ExceptionHelper.SmartObjectServiceApi($"{Resources.exOData_TargetInvocationExceptionGettingSmartObject}({tiex.InnerException?.Message ?? tiex.Message})", smartObject.Name);
                }
            }
        }

        public bool SmartObjectHasProperty(string smartObjectName, string property)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }

            if (string.IsNullOrWhiteSpace(property))
            {
                throw new ArgumentNullException(nameof(property));
            }

            using (var so = GetSmartObject(smartObjectName))
            {
                // The property name is first passed through AsSmartObjectField, and an index of 0
                // or more counts as present.
                return so.Properties.GetIndexbyName(property.AsSmartObjectField()) >= 0;
            }
        }

        #region Get SmartObjectListProperties

        /// <summary>
        /// Uses the list method named "GetList" with no ordering.
        /// </summary>
        public IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName)
        {
            return GetSmartObjectListProperties(smartObjectName, "GetList");
        }

        public IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName, string methodName)
        {
            return GetSmartObjectListProperties(smartObjectName, methodName, null);
        }

        public IList<IDictionary<string, string>> GetSmartObjectListProperties(string smartObjectName, string methodName, string orderByField)
        {
            if (string.IsNullOrWhiteSpace(smartObjectName))
            {
                throw new ArgumentNullException(nameof(smartObjectName));
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            var results = new List<IDictionary<string, string>>();
            using (var smo = GetSmartObject(smartObjectName))
            {
                // A SmartObject that cannot be obtained yields an empty list and a warning, not an
                // exception.
                if (smo == null)
                {
                    DevLog.Warn("SmartObject {0} is null!", smartObjectName);
                    return results;
                }

                DevLog.Debug("Setting <{0}>.MethodToExecute = '{1}'", smartObjectName, methodName);
                // Selects which list method the reader call below executes.
                smo.MethodToExecute = methodName;

                if (!String.IsNullOrEmpty(orderByField))
                {
                    // Adds an ascending sort on one return property of the chosen method, so
                    // orderByField must name such a property.
                    smo.ListMethods[methodName].OrderBy.Add(smo.ListMethods[methodName].ReturnProperties[orderByField],
                                                  OrderByDirection.ASC);
                }

                using (var reader = ExecuteListReader(smo))
                {
                    // A null reader or one with no rows gives an empty list.
                    if (reader == null || !reader.HasRows)
                    {
                        DevLog.Warn("{0}.{1}() returned no rows.", smartObjectName, methodName);
                        return results;
                    }

                    while (reader.Read())
                    {
                        var temp = new Dictionary<string, string>();
                        // Each row becomes a column-name to string map. Columns with blank names
                        // are skipped, null values are stored as null, and a repeated name would
                        // make Dictionary.Add throw.
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var name = reader.GetName(i);
                            if (String.IsNullOrWhiteSpace(name))
                            {
                                continue;
                            }

                            var value = reader[name]?.ToString();
                            temp.Add(name, value);
                        }

                        results.Add(temp);
                    }
                }
            }

            return results;
        }

        #endregion

        /// <summary>
        /// Keeps SmartObjects whose Types is null or does not include Uber, so Uber objects are
        /// never published.
        /// </summary>
        private static readonly Func<SmartObject, bool> _uberFilter = s => s.Types == null || !s.Types.Contains(SmartObjectType.Uber);

        public IEnumerable<SmartObjectFacade> GetSmartObjects(string searchTerm)
        {
            // Matches SmartObjects whose system name starts with searchTerm.
            return GetSmartObjects(s => s.GetSmartObjects(SearchProperty.SystemName, SearchOperator.StartsWith, searchTerm))
                .Select(SmartObjectFacade.Create);
        }

        private ExecuteListReaderOptions GetReaderOptions()
        {
            return GetReaderOptions(null);
        }

        /// <summary>
        /// By default no total count is requested and records-affected is omitted. With paging on,
        /// the page number is derived from the skip count. For page size 50: skip 0 gives page 1,
        /// skip 50 gives page 2, skip 120 gives 120/50+1 = 3, and skip 30 gives page 1 because of
        /// integer division.
        /// </summary>
        private ExecuteListReaderOptions GetReaderOptions(ISmartObjectExecutionFilter filterOptions)
        {
            var options = new ExecuteListReaderOptions { IncludeTotalRecordCount = false, OmitRecordsAffected = true };
            if (ContextSettings.PagingEnabled)
            {
                var pageSize = ContextSettings.PageSize;
                options.IncludeTotalRecordCount = true;
                options.PageSize = pageSize;
                if (filterOptions == null || filterOptions.SkippedRecords <= 0)
                {
                    options.PageNumber = 1;
                }
                else if (filterOptions.SkippedRecords == pageSize)
                {
                    options.PageNumber = 2;
                }
                else
                {
                    options.PageNumber = filterOptions.SkippedRecords / pageSize + 1;
                }
            }
            return options;
        }

        /// <summary>
        /// Runs in two steps: the management server lists the matching SmartObjects, and then the
        /// client server loads their full definitions by GUID in a single call, leaving out Uber
        /// objects. An empty listing returns an empty sequence without touching the client.
        /// </summary>
        private IEnumerable<SmartObject> GetSmartObjects(Func<SmartObjectManagementServer, SmartObjectExplorer> getSmartObjectsFunction)
        {
            using (new WebMetrics<SmartObjectServerContext>(nameof(GetSmartObjects)))
            {
                var ms = GetManagementServer();
                var sos = getSmartObjectsFunction(ms);
                if (sos?.SmartObjects == null || !sos.SmartObjects.Any())
                {
                    return Enumerable.Empty<SmartObject>();
                }

                var list = sos.SmartObjects.ToList();
                var cs = GetClientServer();
                cs.UseSmartObjectCaching = false;

                // This disposes a per-call client connection when the block ends; an injected
                // server keeps its connection for later calls. The Where is deferred, but it runs
                // only over objects already returned.
                using (cs == _smartObjectClientServer ? null : cs.Connection)
                {
                    return
                        cs.GetSmartObjects(list.Select(s => s.Guid).ToArray())
                        .Where(_uberFilter);
                }
            }
        }

        private SmartObjectReader ExecuteListReader(SmartObject smartObject, ExecuteListReaderOptions options)
        {
            using (new WebMetrics<SmartObjectServerContext>(nameof(ExecuteListReader)))
            {
                var client = GetClientServer();
                client.UseSmartObjectCaching = false;
                try
                {
                    // Null options select the client overload without paging options. The caller
                    // owns the returned reader and must dispose it.
                    return options != null ? client.ExecuteListReader(smartObject, options) : client.ExecuteListReader(smartObject);
                }
                catch (TargetInvocationException tiex)
                {
                    throw ExceptionHelper.SmartObjectServiceApi($"{Resources.exOData_TargetInvocationExceptionGettingSmartObject}({tiex.InnerException?.Message ?? tiex.Message})", smartObject?.Name);
                }
            }
        }

        /// <summary>
        /// A null field means each call gets its own server from ConnectionClass.
        /// </summary>
        private readonly SmartObjectClientServer _smartObjectClientServer;
        private readonly SmartObjectManagementServer _smartObjectManagementServer;
        /// <summary>
        /// Used only to open the connections of injected servers.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Overrides the resolver lookup in ContextSettings once it is set through the internal
        /// setter.
        /// </summary>
        private ISmartObjectSettingsContext _smartObjectSettingsContext;
    }

}
