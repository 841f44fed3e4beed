using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.OData.Query;
using System.Web.Mvc;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Logging;
using Microsoft.Data.Edm;


namespace SmartObjectService.Web.DataContexts
{
    /// <summary>
    /// Wraps one published business object for the lifetime of a request and runs list, read and
    /// association queries through the strategy chosen for it; disposing it disposes the wrapped
    /// object.
    /// </summary>
    public class SmartObjectContext : ISmartObjectContext, IDisposable
    {
        /// <summary>
        /// Number of records returned in the last query.
        /// </summary>
        public int RecordCount { get; private set; }

        /// <summary>
        /// The total number of records matching the request.
        /// </summary>
        public int TotalCount { get; private set; }

        /// <summary>
        /// Recent number of records skipped prior to the current query.
        /// </summary>
        public int RecordsToSkip { get; private set; }

        private readonly SmartObject _smartObject;
        private readonly ISmartObjectExecutionStrategy _executionStrategy;
        private readonly IEdmEntityType _entityType;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectContext" /> class.
        /// </summary>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="queryOptions">The query options.</param>
        internal SmartObjectContext(IEdmEntityType entityType, ODataQueryOptions queryOptions, ISmartObjectServerContext serverContext)
            : this(entityType, serverContext, GetExecutionStrategy(queryOptions))
        { }

        internal SmartObjectContext(IEdmEntityType entityType, ISmartObjectServerContext serverContext, ISmartObjectExecutionStrategy smartObjectExecutionStrategy)
        {
            _entityType = entityType;
            // The object is looked up by the entity type name converted to its field form, so the
            // EDM name and the server name must map through AsSmartObjectField.
            _smartObject = serverContext.GetSmartObject(entityType.Name.AsSmartObjectField());

            // Failing here keeps every later Execute call from dereferencing a null object; the
            // exception carries the converted name, not the EDM name.
            if (_smartObject == null)
            {
                throw new SmartObjectNotFoundException(entityType.Name.AsSmartObjectField());
            }

            _executionStrategy = smartObjectExecutionStrategy;
        }

        /// <summary>
        /// Executes the list method.
        /// </summary>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        public IEnumerable<SmartObjectFacade> ExecuteList()
        {
            // List results update the paging counters; single reads do not, so the counters keep
            // the values of the last list query.
            QueryResult<SmartObjectFacade> queryResult = _executionStrategy.ExecuteList(_smartObject, _entityType);
            return GetQueryResults(queryResult);
        }

        /// <summary>
        /// Executes the read method.
        /// </summary>
        /// <param name="keyValue">The key value.</param>
        /// <returns>SmartObjectFacade.</returns>
        public SmartObjectFacade ExecuteRead(object keyValue)
        {
            return _executionStrategy.ExecuteRead(_smartObject, keyValue, _entityType);
        }

        /// <summary>
        /// Executes the list associations method.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="keyValue">The key value.</param>
        /// <returns>IEnumerable&lt;SmartObjectFacade&gt;.</returns>
        public IEnumerable<SmartObjectFacade> ExecuteAssociationList(string keyName, object keyValue)
        {
            QueryResult<SmartObjectFacade> queryResult = _executionStrategy.ExecuteAssociationList(_smartObject, keyName, keyValue);

            return GetQueryResults(queryResult);
        }

        /// <summary>
        /// Executes the read association method.
        /// </summary>
        /// <param name="keyName">Name of the key.</param>
        /// <param name="keyValue">The key value.</param>
        /// <param name="associatedSelectorKeyName">Name of the associated selector key.</param>
        /// <param name="associatedFilterKeyName">Name of the associated filter key.</param>
        /// <returns>SmartObjectFacade.</returns>
        public SmartObjectFacade ExecuteAssociationRead(string keyName, object keyValue, string associatedSmartObjectName, string associatedSelectorKeyName, string associatedFilterKeyName)
        {
            return _executionStrategy.ExecuteAssociationRead(_smartObject, keyName, keyValue, associatedSmartObjectName, associatedSelectorKeyName, associatedFilterKeyName);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The null check only matters if the constructor threw after assignment; a constructed
            // context always holds an object.
            _smartObject?.Dispose();
        }


        /// <summary>
        /// Gets the query results.
        /// </summary>
        /// <param name="result">The result.</param>
        private List<SmartObjectFacade> GetQueryResults(QueryResult<SmartObjectFacade> result)
        {
            TotalCount = result.TotalCount;
            RecordCount = result.ItemCount;
            // Holds the offset for the next page, not the count skipped so far: with 20 skipped
            // and 10 returned, the next request starts at 30.
            RecordsToSkip = result.SkippedRecords + RecordCount;
            return result.Items;
        }

        /// <summary>
        /// Any ordering, paging or projection, or a filter using operators the client path cannot
        /// express, needs the SQL path; a plain or absent filter stays on the client path.
        /// </summary>
        private static ISmartObjectExecutionStrategy GetExecutionStrategy(ODataQueryOptions options)
        {
            var sqlQueryRequired = false;

            // With no query options at all the client strategy is used, and it receives null
            // options.
            if (options != null)
            {
                sqlQueryRequired = options.OrderBy != null
                                   || options.Top != null
                                   || options.Skip != null
                                   || options.SelectExpand != null
                                   || (options.Filter != null && options.Filter.ContainsSqlQueryOperators());
            }

            if (sqlQueryRequired)
            {
                return new SmartObjectSqlExecutionStrategy(options);
            }

            return new SmartObjectClientExecutionStrategy(options);
        }
    }
}
