/*
 * Turns the EDM model of an OData service into SmartObject service objects and routes method
 * execution back to the matching handler. AddServiceObjects walks every schema element. Function
 * imports on entity containers become operation objects, complex types become serialization
 * objects and entity types become entity objects, and each is tagged with an
 * ODataServiceObjectTypeName value. HTTP header objects and properties, then the optional query
 * options property, are added last. ExecuteMethod dispatches on the endpoint method type and, for
 * ordinary methods, on that object kind. It sets the broker's HandledPaging flag before handing
 * over to the entity or operation handler.
 */
using System;
using System.Linq;
using Microsoft.Data.Edm;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
	internal class ODataServiceObjectResolver
	{
		private Broker _odataServiceBroker;

		#region Internal Constructors Area

		internal ODataServiceObjectResolver(Broker odataServiceBroker)
		{
			if (odataServiceBroker == null)
			{
				throw new ArgumentNullException("odataServiceBroker");
			}

			_odataServiceBroker = odataServiceBroker;
		}

		#endregion Internal Constructors Area

		#region Internal Methods Area

		/// <summary>
		/// Gives each list method of endpoint type Method a query options input property, but only
		/// when the connector settings enable it. It runs at the end of AddServiceObjects, so
		/// methods created in that pass are covered.
		/// </summary>
		internal void AddQueryOptionsPropertyToMethods()
		{
			if (!_odataServiceBroker.ODataConnector.ODataConnectorSettings.AddQueryOptions)
			{
				return;
			}
			foreach (var method in _odataServiceBroker.Service.ServiceObjects.SelectMany(i => i.Methods, (i, m) => new { i, m }).Where(e => e.m.GetEndpointMethodType() == EndpointMethodType.Method && e.m.IsListMethod()).Select(e => e.m))
			{
				var queryOptionsProperty = CustomPropertyTypeHelper.AddQueryOptionsProperty(method.Parent.Parent);
				method.InputProperties.Add(queryOptionsProperty);
			}
		}

		internal void AddServiceObjects()
		{
			var serializationObject = new SerializationServiceObject(_odataServiceBroker.EndpointFormatter);
			foreach (var schemaElement in _odataServiceBroker.ODataProxyAssembly.EdmModel.SchemaElementsAcrossModels())
			{
				var odataType = _odataServiceBroker.ODataProxyAssembly.EdmModel.FindDeclaredType(schemaElement.FullName());
				// Elements that are not declared types land here. Only entity containers are used,
				// for their function imports, and anything else is skipped.
				if (odataType == null)
				{
					if (schemaElement is Microsoft.Data.Edm.IEdmEntityContainer)
					{
						var odataOperationObject = new ODataOperationServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector);
						foreach (var functionImport in (schemaElement as Microsoft.Data.Edm.IEdmEntityContainer).FunctionImports())
						{
							var serviceObject = odataOperationObject.AddODataOperation(functionImport, _odataServiceBroker.ODataProxyAssembly.EdmModel);
							// AddODataOperation may return null, in which case no kind tag is
							// stored.
							if (serviceObject != null)
							{
								serviceObject.MetaData.ServiceProperties.Add("ODataServiceObjectTypeName", Enums.ODataServiceObjectType.ServiceOperation);
							}
						}
					}
					continue;
				}
				// Only complex and entity kinds produce service objects; enumerations and every
				// other kind are ignored.
				switch (odataType.TypeKind)
				{
					case Microsoft.Data.Edm.EdmTypeKind.Complex:
						AddODataComplexObject(schemaElement, serializationObject);
						break;

					case Microsoft.Data.Edm.EdmTypeKind.Entity:
						var odataEntity = new ODataEntityServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector.DataServiceContext);
						var serviceObject = odataEntity.AddODataEntity(odataType, serializationObject);
						if (serviceObject != null)
						{
							serviceObject.MetaData.ServiceProperties.Add("ODataServiceObjectTypeName", Enums.ODataServiceObjectType.Entity);
						}
						break;
				}
			}
			// Runs after all types are added, so the header objects and header properties reach
			// the methods created above.
			serializationObject.AddHttpHeaderServiceObjects(_odataServiceBroker.Service, _odataServiceBroker.Service.GetSystemTypesFolder());
			_odataServiceBroker.Service.AddHttpHeaderPropertyToMethods(_odataServiceBroker.EndpointFormatter);
			AddQueryOptionsPropertyToMethods();
		}

		internal void ExecuteMethod(Method method)
		{
			if (method == null)
			{
				throw new ArgumentNullException("method");
			}

			// A method with no owning service object is ignored without error.
			var serviceObject = method.GetServiceObject();
			if (serviceObject == null)
			{
				return;
			}

			switch (method.GetEndpointMethodType())
			{
				case EndpointMethodType.Method:
					ExecuteODataServiceObject(method, serviceObject);
					// Copies the connector's response headers into the method's properties, so it
					// has to follow execution.
					_odataServiceBroker.SetHttpHeaderResponsePropertyValue(_odataServiceBroker.EndpointFormatter, _odataServiceBroker.ODataConnector.HttpResponseHeaders);
					break;

				case EndpointMethodType.Serialization:
					var serializationObject = new SerializationServiceObject(_odataServiceBroker.EndpointFormatter);
					serializationObject.Execute(method);
					break;

				default:
					throw new ArgumentOutOfRangeException("endpointMethodType");
			}
		}

		#endregion Internal Methods Area

		#region Private Methods Area

		private void AddODataComplexObject(Microsoft.Data.Edm.IEdmSchemaElement schemaElement, SerializationServiceObject serializationObject)
		{
			// Resolves the complex type to a CLR type in the endpoint formatter's assembly; if
			// none is found, no service object is added.
			var serviceObjectType = schemaElement.GetResolvedTypeFromAssembly(_odataServiceBroker.EndpointFormatter.Assembly);
			if (serviceObjectType == null)
			{
				return;
			}
			var serviceObject = serializationObject.AddServiceObject(_odataServiceBroker.Service, serviceObjectType, _odataServiceBroker.Service.GetObjectTypesFolder());
			serviceObject.MetaData.ServiceProperties.Add("ODataServiceObjectTypeName", Enums.ODataServiceObjectType.Complex);
		}

		private void ExecuteODataServiceObject(Method method, ServiceObject serviceObject)
		{
			var odataServiceObjectType = serviceObject.GetODataServiceObjectType();
			// A service object without a kind value is ignored.
			if (!odataServiceObjectType.HasValue)
			{
				return;
			}
			switch (odataServiceObjectType)
			{
				case Enums.ODataServiceObjectType.Complex:
					break;

				case Enums.ODataServiceObjectType.Entity:
					// Paging counts as handled unless $skip is one of the comma-separated excluded
					// parameters. For example, "$top,$skip" gives false, while "$top, $skip" gives
					// true because entries are not trimmed.
					_odataServiceBroker.HandledPaging = !_odataServiceBroker.ExcludeParameters.Split(',').Contains("$skip");
					var odataEntity = new ODataEntityServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector.DataServiceContext);
					odataEntity.ExecuteEntityMethod(method);
					return;

				case Enums.ODataServiceObjectType.ServiceOperation:
					// For service operations the flag is set only when the connector handles
					// operation filters; otherwise it keeps whatever value the broker already had.
					if (_odataServiceBroker.ODataConnector.ODataConnectorSettings.HandleServiceOperationsFilters)
					{
						_odataServiceBroker.HandledPaging = !_odataServiceBroker.ExcludeParameters.Split(',').Contains("$skip");
					}
					var odataOperation = new ODataOperationServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector);
					odataOperation.ExecuteOperationMethod(method);
					return;
			}
			throw new ArgumentOutOfRangeException("odataServiceObjectType");
		}

		#endregion Private Methods Area
	}
}
