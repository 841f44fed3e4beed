/*
 * Wraps a WCF Data Services query for one entity set so callers can refine it step by step and
 * then run it, either typed or untyped through IODataQuery. Each refining method replaces the held
 * DataServiceQuery with the composed one. The instance therefore acts as a mutable builder, and
 * options affect only later calls to GetRequestUri, GetAllResults or GetSingleResult.
 * GetAllResults also records the server's total count when inline counting was requested. The
 * connector supplies the DataServiceContext used for reading results and for relationship filters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
	internal class ODataQuery<T> : IODataQuery<T>, IODataQuery
	{
		private DataServiceQuery<T> _dataServiceQuery;
		private string _entitySetName;
		private ODataConnector _odataConnector;
		/// <summary>
		/// Null until GetAllResults runs a query whose URI asks for $inlinecount=allpages, and set
		/// only there.
		/// </summary>
		private long? _totalCount;

		public ODataQuery(string entitySetName, DataServiceQuery<T> dataServiceQuery, ODataConnector odataConnector)
		{
			_entitySetName = entitySetName;
			_odataConnector = odataConnector;
			_dataServiceQuery = dataServiceQuery;
		}

		private ODataQuery(string entitySetName, DataServiceQuery dataServiceQuery, ODataConnector odataConnector) : this(entitySetName, dataServiceQuery as DataServiceQuery<T>, odataConnector)
		{

		}

		public void AddQueryOptions(Dictionary<string, string> queryOptions)
		{
			_dataServiceQuery = _dataServiceQuery.AddQueryOptions(queryOptions) as DataServiceQuery<T>;
		}

		public IODataQuery CreateNewQueryOfType(System.Type ofType)
		{
			var query = _dataServiceQuery.OfType(ofType);
			// The element type is known only at run time, so the closed ODataQuery type is built
			// by reflection. The new query shares this entity set name and connector, and this
			// instance keeps its own query unchanged.
			return (IODataQuery)System.Activator.CreateInstance(typeof(ODataQuery<>).MakeGenericType(query.ElementType), _entitySetName, query, _odataConnector);
		}

		public void Expand(string path)
		{
			_dataServiceQuery = DataServiceQueryExtensions.Expand(_dataServiceQuery, path) as DataServiceQuery<T>;
		}

		public void FilterOnManyToAnotherRelationships(ServiceSDK.Objects.Method method, IEndpointFormatter endpointFormatter)
		{
			_dataServiceQuery = _dataServiceQuery.FilterOnManyToAnotherRelationships(method, endpointFormatter, _odataConnector.DataServiceContext) as DataServiceQuery<T>;
		}

		public IEnumerable<T> GetAllResults()
		{
			var queryOperationResponse = _dataServiceQuery.Execute() as QueryOperationResponse<T>;
			// A plain text check on the built URI: the count is read only when inline counting was
			// requested, for example through AddQueryOptions with $inlinecount=allpages.
			if (_dataServiceQuery.RequestUri.AbsoluteUri.Contains("$inlinecount=allpages"))
			{
				_totalCount = queryOperationResponse.TotalCount;
			}
			return queryOperationResponse.GetAllResults(_odataConnector.DataServiceContext);
		}

		public System.Type GetElementType()
		{
			return _dataServiceQuery.ElementType;
		}

		public string GetEntitySetName()
		{
			return _entitySetName;
		}

		public IODataQuery<ElementType> GetGenericQuery<ElementType>()
		{
			// Only an exact match with T succeeds; asking for a base or derived type throws
			// instead of converting.
			if (typeof(ElementType) == typeof(T))
			{
				return this as IODataQuery<ElementType>;
			}
			throw new System.InvalidCastException(Properties.Resources.Failed_To_Convert_To_Generic_Query);
		}

		public System.Uri GetRequestUri()
		{
			return _dataServiceQuery.RequestUri;
		}

		public T GetSingleResult()
		{
			// Runs the query and returns the first entity, or default(T) when nothing comes back.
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
