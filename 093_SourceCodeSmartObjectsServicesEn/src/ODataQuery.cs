/*
 * Wraps a typed DataServiceQuery for one entity set and builds it up step by step. Each composing
 * method (expand, select, filter, where, query options) replaces the stored query with the
 * returned one, cast back to DataServiceQuery<T>. Execution happens only in GetAllResults or
 * GetSingleResult. GetAllResults also records the total count when the request asks for an inline
 * count. The non-generic IODataQuery members forward to the typed ones, so callers can work with
 * element types only known at run time.
 */
using Microsoft.OData.Client;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    /// <summary>
    /// Query an OData data service object set.
    /// </summary>
    internal class ODataQuery<T> : IODataQuery<T>, IODataQuery
    {
        private DataServiceQuery<T> _dataServiceQuery;
        private string _entitySetName;
        private ODataConnector _odataConnector;
        /// <summary>
        /// Stays null until GetAllResults runs a query whose URI requests an inline count.
        /// </summary>
        private long? _totalCount;

        public ODataQuery(string entitySetName, DataServiceQuery<T> dataServiceQuery, ODataConnector odataConnector)
        {
            _entitySetName = entitySetName;
            _odataConnector = odataConnector;
            _dataServiceQuery = dataServiceQuery;
        }

        /// <summary>
        /// Accepts an untyped query and converts it with an as-cast, which yields null when the
        /// query's element type is not T.
        /// </summary>
        private ODataQuery(string entitySetName, DataServiceQuery dataServiceQuery, ODataConnector odataConnector) : this(
            entitySetName, dataServiceQuery as DataServiceQuery<T>, odataConnector)
        {
        }

        public void AddQueryOptions(Dictionary<string, string> queryOptions)
        {
            _dataServiceQuery = _dataServiceQuery.AddQueryOptions(queryOptions) as DataServiceQuery<T>;
        }

        /// <summary>
        /// Builds ODataQuery of the narrowed element type through reflection, keeping the same
        /// entity set name and connector. The result of OfType supplies both the element type and
        /// the query passed to the constructor.
        /// </summary>
        public IODataQuery CreateNewQueryOfType(Type ofType)
        {
            var result = _dataServiceQuery.OfType(ofType);
            return
                (IODataQuery)
                    Activator.CreateInstance(
                        typeof(ODataQuery<>).MakeGenericType(result.ElementType),
                        _entitySetName,
                        result,
                        _odataConnector);
        }

        public void Expand(string path)
        {
            _dataServiceQuery = DataServiceQueryExtensions.Expand(_dataServiceQuery, path) as DataServiceQuery<T>;
        }

        public void FilterOnManyToAnotherRelationships(Method method, IEndpointFormatter endpointFormatter)
        {
            _dataServiceQuery =
                _dataServiceQuery.FilterOnManyToAnotherRelationships(method, endpointFormatter, _odataConnector.DataServiceContext) as
                    DataServiceQuery<T>;
        }

        public IEnumerable<T> GetAllResults()
        {
            // Executing the query sends the request; the response is needed both for the count and
            // for reading results.
            var queryResponse = _dataServiceQuery.Execute() as QueryOperationResponse<T>;

            // The count is read only when the URI contains the inline count option; otherwise
            // _totalCount keeps any earlier value.
            if (_dataServiceQuery.RequestUri.AbsoluteUri.Contains("$inlinecount=allpages"))
            {
                _totalCount = queryResponse.TotalCount;
            }

            // Reads the results through the connector's shared DataServiceContext.
            return queryResponse.GetAllResults(_odataConnector.DataServiceContext);
        }

        public Type GetElementType()
        {
            return _dataServiceQuery.ElementType;
        }

        public string GetEntitySetName()
        {
            return _entitySetName;
        }

        public IODataQuery<ElementType> GetGenericQuery<ElementType>()
        {
            // Only an exact type match succeeds; a base or derived element type throws.
            if (typeof(ElementType) == typeof(T))
            {
                return this as IODataQuery<ElementType>;
            }

            throw new InvalidCastException(Properties.Resources.Failed_To_Convert_To_Generic_Query);
        }

        public Uri GetRequestUri()
        {
            return _dataServiceQuery.RequestUri;
        }

        public T GetSingleResult()
        {
            // Runs the query through LINQ and returns default(T) when no entity matches.
            return _dataServiceQuery.FirstOrDefault();
        }

        public long? GetTotalCount()
        {
            return _totalCount;
        }

        IEnumerable IODataQuery.GetAllResults()
        {
            return GetAllResults();
        }

        object IODataQuery.GetSingleResult()
        {
            return GetSingleResult();
        }

        public void Select(string propertyName)
        {
            _dataServiceQuery = _dataServiceQuery.Select(propertyName) as DataServiceQuery<T>;
        }

        public void SelectMany(string propertyName)
        {
            _dataServiceQuery = _dataServiceQuery.SelectMany(propertyName) as DataServiceQuery<T>;
        }

        public void SelectOneOrMany(string propertyName)
        {
            _dataServiceQuery = _dataServiceQuery.SelectOneOrMany(propertyName) as DataServiceQuery<T>;
        }

        public void Where(string propertyName, object propertyValue)
        {
            _dataServiceQuery = _dataServiceQuery.Where(propertyName, propertyValue) as DataServiceQuery<T>;
        }

    }
}
