/*
 * Builds the broker's service objects from the OData EDM model and sends later method calls to the
 * matching handler. AddServiceObjects first fills the containedEntities field through
 * GetContainedEntities. It then walks every schema element: operations that are not declared types
 * become service-operation objects, complex and enum types become serialization objects, and
 * entity types become entity objects unless another entity contains them. Last, it adds HTTP
 * header objects and properties and, when the setting is on, a query options input. ExecuteMethod
 * then dispatches a call by its endpoint method type and, for OData objects, by the object's
 * ODataServiceObjectType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.OData.Edm;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    using SourceCode.SmartObjects.Services.EndpointsV4.OData;
    internal class ODataServiceObjectResolver
    {
        /// <summary>
        /// Supplies the EDM model, connector, service, formatter and paging state that every member
        /// here reads or writes.
        /// </summary>
        private Broker _odataServiceBroker;
        /// <summary>
        /// Each tuple holds a containing entity type, the entity types reached through its
        /// containment navigation properties, and a flag. The flag is true when the container was
        /// already listed as a child in an earlier entry. It stays null until GetContainedEntities
        /// runs and is rebuilt on each AddServiceObjects pass.
        /// </summary>
        private List<Tuple<IEdmSchemaElement, List<IEdmSchemaElement>, bool>> containedEntities;
        internal ODataServiceObjectResolver(Broker odataServiceBroker)
        {
            if (odataServiceBroker == null) throw new ArgumentNullException("odataServiceBroker");
            _odataServiceBroker = odataServiceBroker;
        }

        internal void AddQueryOptionsPropertyToMethods()
        {
            // With the setting off, no method gets the query options input.
            if (!_odataServiceBroker.ODataConnector.ODataConnectorSettings.AddQueryOptions) return;
            // Flattens the methods of all service objects and keeps plain endpoint methods that
            // return lists, so serialization methods and single-item methods are left out.
            var methods = _odataServiceBroker.Service.ServiceObjects.SelectMany(i => i.Methods, (i, m) => new { i, m }).Where(a => a.m.GetEndpointMethodType() == EndpointMethodType.Method && a.m.IsListMethod()).Select(a => a.m);
            foreach (var method in methods)
            {
                Property property = CustomPropertyTypeHelper.AddQueryOptionsProperty(method.Parent.Parent);
                method.InputProperties.Add(property);
            }
        }
       
        internal void AddServiceObjects()
        {
            // One serialization object serves every complex, enum and entity registration in this
            // pass and then adds the HTTP header objects.
            var serializationServiceObject = new SerializationServiceObject(_odataServiceBroker.EndpointFormatter);
            // Must run before the loop, because the entity case reads containedEntities.
            GetContainedEntities();
            foreach (var schemaElement in _odataServiceBroker.ODataProxyAssembly.EdmModel.SchemaElementsAcrossModels())
            {
                var schemaType = _odataServiceBroker.ODataProxyAssembly.EdmModel.FindDeclaredType(schemaElement.FullName());
                // A null result means the element is not a declared type; only operations are
                // handled in that case, and anything else is passed over by the continue below.
                if (schemaType == null)
                {
                    if (schemaElement is IEdmOperation)
                    {
                        var edmOperation = schemaElement as IEdmOperation;
                        var serviceOperationServiceObject = new ODataOperationServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector);
                        var serviceObject = serviceOperationServiceObject.AddODataOperation(edmOperation, _odataServiceBroker.ODataProxyAssembly.EdmModel);
                        if (serviceObject != null)
                        {
                            // Tags the object as a service operation, which
                            // ExecuteODataServiceObject later reads through
                            // GetODataServiceObjectType to choose the operation handler.
                            serviceObject.MetaData.ServiceProperties.Add("ODataServiceObjectTypeName", ODataServiceObjectType.ServiceOperation);
                        }
                    }

                    continue;
                }

                switch (schemaType.TypeKind)
                {
                    case EdmTypeKind.None:
                    case EdmTypeKind.Primitive:
                        break;
                    case EdmTypeKind.Collection: 
                        break;
                    case EdmTypeKind.Complex:
                        AddODataComplexObject(schemaElement, serializationServiceObject);
                        break;
                    case EdmTypeKind.Entity:
                        // Skips any entity type that appears as a contained child in any entry.
                        // For example, if Order has a ContainsTarget navigation property to
                        // OrderLine, then OrderLine gets no service object of its own here, while
                        // Order is still added.
                        if (containedEntities.Any(x => x.Item2.Contains((IEdmSchemaElement)schemaType)))
                            break;
                        var odataEntityServiceObject = new ODataEntityServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector.DataServiceContext);
                        var serviceObject1 = odataEntityServiceObject.AddODataEntity(schemaType, serializationServiceObject);
                        if (serviceObject1 != null)
                        {
                            serviceObject1.MetaData.ServiceProperties.Add("ODataServiceObjectTypeName", ODataServiceObjectType.Entity);
                        }

                        break;
                    case EdmTypeKind.EntityReference:
                        break;
                    case EdmTypeKind.Enum:
                        AddODataEnum(schemaElement, serializationServiceObject);
                        break;
                    case EdmTypeKind.Untyped:
                        break;
                    default:
                        break;
                }
            }

            // Runs after the loop, so header objects and header properties are added once to the
            // finished set of service objects and methods.
            serializationServiceObject.AddHttpHeaderServiceObjects(_odataServiceBroker.Service, _odataServiceBroker.Service.GetSystemTypesFolder());
            _odataServiceBroker.Service.AddHttpHeaderPropertyToMethods(_odataServiceBroker.EndpointFormatter);

            // Called last so that it sees every list method created above.
            AddQueryOptionsPropertyToMethods();
        }

        /// <summary>
        /// Only entity types with at least one containment navigation property get an entry. Child
        /// types are found by matching the target's short Name against the model's entity types and
        /// taking the first match. The flag reflects only entries added earlier in model order.
        /// </summary>
        private void GetContainedEntities()
        {
            containedEntities = new List<Tuple<IEdmSchemaElement, List<IEdmSchemaElement>, bool>>();
            
            var entities = _odataServiceBroker.ODataProxyAssembly.EdmModel.SchemaElementsAcrossModels().Where(x => x is IEdmEntityType);
            foreach (var schemaElement in entities)
            {
                Tuple<IEdmSchemaElement, List<IEdmSchemaElement>, bool> edmElement = null;

                var childEntityList = new List<IEdmSchemaElement>();
                if ((schemaElement as IEdmEntityType).DeclaredNavigationProperties().Any(x => x.ContainsTarget))
                {
                    foreach (string child in (schemaElement as IEdmEntityType).DeclaredNavigationProperties().Where(x => x.ContainsTarget).Select(a => a.ToEntityType().Name))
                    {
                        var edmSchemaElement = entities.FirstOrDefault(x => x.Name == child);
                        childEntityList.Add(edmSchemaElement);
                    }

                    // The two conditions are complements, so edmElement is always assigned before
                    // it is added.
                    if (containedEntities == null || containedEntities.Count == 0 || !containedEntities.Any(x => x.Item2.Contains(schemaElement)))
                        edmElement = Tuple.Create(schemaElement,
                            childEntityList, false);
                    else if (containedEntities.Count > 0 && containedEntities.Any(x => x.Item2.Contains(schemaElement)))
                        edmElement = Tuple.Create(schemaElement,
                            childEntityList, true);

                    containedEntities.Add(edmElement);
                }
            }
        }

        internal void ExecuteMethod(Method method)
        {
            if(method == null)throw new ArgumentNullException("method");
            var so = method.GetServiceObject();
            // A method that has no service object returns without doing anything.
            if (so == null) return;
            switch (method.GetEndpointMethodType())
            {
                case EndpointMethodType.Method:
                    ExecuteODataServiceObject(method, so);
                    // After the OData call, the broker copies the connector's HTTP response
                    // headers into the response properties through the formatter.
                    _odataServiceBroker.SetHttpHeaderResponsePropertyValue(_odataServiceBroker.EndpointFormatter, _odataServiceBroker.ODataConnector.HttpResponseHeaders);
                    break;
                case EndpointMethodType.Serialization:
                    // Serialization methods are handled by a new serialization object, and no
                    // OData request is made.
                    var serializationServiceObject = new SerializationServiceObject(_odataServiceBroker.EndpointFormatter);
                    serializationServiceObject.Execute(method);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("endpointMethodType");
            }
        }

        private void AddODataComplexObject(IEdmSchemaElement schemaElement, SerializationServiceObject serializationObject)
        {
            // If the formatter's assembly has no CLR type for the element, the method returns and
            // no service object is created.
            var type = schemaElement.GetResolvedTypeFromAssembly(_odataServiceBroker.EndpointFormatter.Assembly);
            if (type == null) return;
            var serviceObject = serializationObject.AddServiceObject(_odataServiceBroker.Service, type, _odataServiceBroker.Service.GetObjectTypesFolder());
            serviceObject.MetaData.ServiceProperties.Add("ODataServiceObjectTypeName", ODataServiceObjectType.Complex);
        }

        internal ServiceObject AddODataEnum(IEdmSchemaElement schemaElement, SerializationServiceObject serializationObject)
        {
            var type = schemaElement.GetResolvedTypeFromAssembly(_odataServiceBroker.EndpointFormatter.Assembly);
            if (type == null) return null;
            var serviceObject = serializationObject.AddServiceObject(_odataServiceBroker.Service, type, _odataServiceBroker.Service.GetEnumTypesFolder());
            // Enum objects are tagged under the "EnumTypesFolder" key, whereas complex, entity and
            // operation objects use "ODataServiceObjectTypeName".
            serviceObject.MetaData.ServiceProperties.Add("EnumTypesFolder", ODataServiceObjectType.Enum);
            return serviceObject;
        }

        private void ExecuteODataServiceObject(Method method, ServiceObject serviceObject)
        {
            var odataServiceObjectType = serviceObject.GetODataServiceObjectType();
            // An object without a type tag is not executed.
            if (!odataServiceObjectType.HasValue) return;
            switch (odataServiceObjectType.Value)
            {
                case ODataServiceObjectType.Entity:
                    // HandledPaging is true unless "$skip" is one of the comma-separated entries
                    // of ExcludeParameters. For example, "$top,$skip" gives false and "$top" gives
                    // true.
                    _odataServiceBroker.HandledPaging = !(_odataServiceBroker.ExcludeParameters.Split(',').Contains("$skip"));
                    var odataEntityServiceObject = new ODataEntityServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector.DataServiceContext);
                    odataEntityServiceObject.ExecuteEntityMethod(method);
                    break;
                case ODataServiceObjectType.ServiceOperation:
                    // For operations, HandledPaging changes only when
                    // HandleServiceOperationsFilters is on; otherwise the broker keeps whatever
                    // value it already held.
                    if (_odataServiceBroker.ODataConnector.ODataConnectorSettings.HandleServiceOperationsFilters)
                        _odataServiceBroker.HandledPaging = !(_odataServiceBroker.ExcludeParameters.Split(',').Contains("$skip"));
                    var serviceOperationServiceObject = new ODataOperationServiceObject(_odataServiceBroker, _odataServiceBroker.ODataConnector);
                    serviceOperationServiceObject.ExecuteOperationMethod(method);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("odataServiceObjectType");
            }
        }
    }
}
