/*
 * Builds and runs service objects that wrap OData operations. AddODataOperation works at discovery
 * time: it resolves an operation's parameters, return type and bound entity type, creates a
 * service object annotated with the HTTP method and operation name, and adds Load, Execute or
 * List-style methods depending on the return type. ExecuteOperationMethod works at call time: it
 * recovers the service object from the called method, reloads the resolved return type from its
 * metadata, and dispatches by method name to routines that build the request URI, send it through
 * the connector's DataServiceContext and fill the results. The private helpers read the instance
 * fields _serviceObject, _serializableType, _bindableType and _method, so they rely on one of the
 * two entry points having set them first.
 */
using Microsoft.OData.Client;
using Microsoft.OData.Edm;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Filters;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    internal class ODataOperationServiceObject
    {
        /// <summary>
        /// Entity type the operation is bound to, or null for unbound operations; set directly in
        /// AddODataOperation, or read lazily from metadata through BindableEntityType at call time.
        /// </summary>
        private Type _bindableType;
        private IEndpointFormatter _endpointFormatter;
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method _method;
        private ODataConnector _odataConnector;
        private IODataQuery _odataQuery;
        private SourceCode.SmartObjects.Services.EndpointsV4.OData.Broker _odataServiceBroker;
        /// <summary>
        /// One entry per operation parameter: Item1 is the name, Item2 the resolved CLR type, and
        /// Item3 marks the parameter optional, since only entries with Item3 false become required
        /// properties.
        /// </summary>
        private List<Tuple<string, Type, bool>> _operationParameters;
        private Type _serializableType;
        private ServiceObject _serviceObject;

        #region Constructors

        /// <summary>
        /// The formatter is copied from the broker here, so every later type resolution uses the
        /// broker's formatter and its Assembly.
        /// </summary>
        internal ODataOperationServiceObject(SourceCode.SmartObjects.Services.EndpointsV4.OData.Broker odataServiceBroker, ODataConnector odataConnector)
        {
            if (odataServiceBroker == null) throw new ArgumentNullException(nameof(odataServiceBroker));
            if (odataConnector == null) throw new ArgumentNullException(nameof(odataConnector));
            _odataServiceBroker = odataServiceBroker;
            _endpointFormatter = odataServiceBroker.EndpointFormatter;
            _odataConnector = odataConnector;
        }

        #endregion Constructors

        #region Internal Properties

        /// <summary>
        /// Reads the stored bound type from _serviceObject metadata, so _serviceObject must be set
        /// before first use. If the metadata yields null, the lookup runs again on each access.
        /// </summary>
        private Type BindableEntityType
        {
            get
            {
                if (_bindableType == null)
                {
                    _bindableType = _serviceObject.MetaData.GetResolvedBindableType(_odataServiceBroker.EndpointFormatter);
                }

                return _bindableType;
            }
        }

        /// <summary>
        /// Created only when a bound type exists; for unbound operations this stays null, and
        /// Execute then starts from the context's base URI instead of an entity URI.
        /// </summary>
        private IODataQuery ODataQuery
        {
            get
            {
                if ((_odataQuery == null) && (BindableEntityType != null))
                {
                    _odataQuery = _odataConnector.CreateQuery(BindableEntityType);
                }

                return _odataQuery;
            }
        }

        #endregion Internal Properties

        #region Internal Methods

        internal ServiceObject AddODataOperation(IEdmOperation operation, IEdmModel edmModel)
        {
            // Parameters and return type are resolved against the formatter's assembly. If
            // resolving the bound type throws ArgumentOutOfRangeException, the operation is
            // skipped and no service object is created.
            _operationParameters = operation.GetOperationParameters(_endpointFormatter.Assembly);
            _serializableType = operation.ReturnType.GetResolvedType(_endpointFormatter.Assembly);
            try { _bindableType = operation.GetBindableType(_endpointFormatter.Assembly); }
            catch (ArgumentOutOfRangeException) { return null; }

            // Bound operations are named by their qualified full name and unbound ones by their
            // plain name; this name is stored in metadata and later passed to ODataUriBuilder to
            // address the operation.
            string operationName = operation.IsBound ? operation.FullName() : operation.Name;

            // A null result means the display name was empty and nothing was registered.
            _serviceObject = AddBlankServiceObject(operationName, operation.GetOperationDisplayName(_operationParameters, _bindableType), _odataServiceBroker.Service.GetServiceOperationsFolder());
            if (_serviceObject == null) return null;
            _serviceObject.MetaData.AddHttpMethodAnnotation(operation, _odataServiceBroker.DefaultHttpMethodForOperations);
            _serviceObject.MetaData.AddODataOperationName(operationName);
            if (_bindableType != null) _serviceObject.MetaData.AddResolvedBindableType(_endpointFormatter, _bindableType);

            // Collections get List, ListToSerializedItem and ReadToSerializedItem, in that order,
            // which the insert positions in those helpers rely on; void returns get Execute; any
            // other type gets Load.
            if (_serializableType.IsValidArrayOrEnumerable())
            {
                AddMethodList(false);
                AddMethodList(true);
                AddMethodReadToSerializedItem();
            }
            else if (_serializableType == typeof(void))
            {
                AddMethodExecute();
            }
            else
            {
                AddMethodLoad();
            }

            return _serviceObject;
        }

        internal void ExecuteOperationMethod(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));
            _method = method;
            _serviceObject = method.GetServiceObject();
            // The return type is reloaded from the service object's stored metadata so the helpers
            // see the type that was recorded when the object was built.
            _serializableType = _serviceObject.GetResolvedType(_endpointFormatter);
            // A method name matching none of these cases does nothing.
            switch (method.Name)
            {
                case "Load":
                    ExecuteMethodLoad();
                    break;
                case "Execute":
                    ExecuteMethodExecute();
                    break;
                case "List":
                case "ListToSerializedItem":
                case "ReadToSerializedItem":
                    ExecuteMethodList();
                    break;
            }
        }

        #endregion Internal Methods

        #region Private Methods

        private ServiceObject AddBlankServiceObject(string name, string displayName, ServiceFolder folder)
        {
            if (folder == null) throw new ArgumentNullException(nameof(folder));
            // An empty display name aborts creation before anything is registered with the service
            // or folder.
            if (string.IsNullOrEmpty(displayName)) return null;
            // A missing return type is treated as void so AddResolvedType always receives a type.
            if (_serializableType == null) _serializableType = typeof(void);
            var serviceObject = new ServiceObject();
            // The operation name is passed through GetUniqueServiceObjectName before use, so two
            // operations with the same name still yield distinct service object names.
            serviceObject.Name = _odataServiceBroker.Service.GetUniqueServiceObjectName(name);
            serviceObject.MetaData.DisplayName = displayName;
            serviceObject.AddResolvedType(_endpointFormatter, _serializableType);
            serviceObject.Active = true;
            _odataServiceBroker.Service.ServiceObjects.Create(serviceObject);
            folder.Add(serviceObject);
            return serviceObject;
        }

        private void AddInputAndRequiredProperties(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            // Add bindable type primary key properties
            if ((_bindableType != null) && !_bindableType.IsValidArrayOrEnumerable())
            {
                var primaryKeys = _bindableType.GetPrimaryKeys();
                foreach (PropertyInfo primaryKey in primaryKeys)
                {
                    string odataPropertyName = string.Format(CultureInfo.CurrentCulture, "{0}/{1}", _bindableType.Name, primaryKey.Name);
                    var property = _serviceObject.AddProperty(_endpointFormatter, primaryKey.PropertyType, odataPropertyName, odataPropertyName);
                    if (property != null)
                    {
                        property.MetaData.AddKeyName(primaryKey.Name);
                        if (!method.InputProperties.Contains(property.Name))
                        {
                            method.InputProperties.Add(property);
                            method.Validation.RequiredProperties.Add(property);
                        }
                    }
                }
            }

            // Add input parameter properties
            foreach (var operationParameter in _operationParameters)
            {
                // Each parameter becomes an input property named after the parameter. If a
                // property of that name is already an input, for example a key added above, it is
                // neither added again nor made required.
                var param = _serviceObject.AddProperty(_endpointFormatter, operationParameter.Item2, operationParameter.Item1, operationParameter.Item1);
                if ((param != null) && !method.InputProperties.Contains(param.Name))
                {
                    method.InputProperties.Add(param);
                    if (!operationParameter.Item3) method.Validation.RequiredProperties.Add(param);
                }
            }
        }

        private void AddMediaResourceProperties(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            // Only a complex type carrying the stream attribute gets the single hyperlink property
            // for its media resource.
            if (!_serializableType.GetComplexType().HasStreamAttribute()) return;

            var property = _serviceObject.AddMediaResourceProperty(_endpointFormatter, StreamPropertyType.Hyperlink);
            method.ReturnProperties.Add(property);
        }

        private void AddMethodExecute()
        {
            var method = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method();
            method.Type = MethodType.Execute;
            method.Name = "Execute";
            method.MetaData.DisplayName = Resources.Execute_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            // Inserted at position 0 so Execute is the object's first method.
            _serviceObject.Methods.Insert(0, method);
            AddInputAndRequiredProperties(method);
        }

        private void AddMethodList(bool isToSerializedItem)
        {
            string methodName;
            string methodDisplayName;
            if (isToSerializedItem)
            {
                methodName = "ListToSerializedItem";
                methodDisplayName = Common.Properties.Resources.ListToSerializedItem_Method_DisplayName;
            }
            else
            {
                methodName = "List";
                methodDisplayName = Common.Properties.Resources.List_Method_DisplayName;
            }

            var method = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method();
            method.Type = MethodType.List;
            method.Name = methodName;
            method.MetaData.DisplayName = methodDisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);

            // The plain List method returns the complex type's individual properties plus media
            // links, while ListToSerializedItem returns one property holding the whole complex
            // type.
            if (!isToSerializedItem)
            {
                _serviceObject.Methods.Insert(0, method);
                AddInputAndRequiredProperties(method);
                AddReturnProperties(method);
                AddMediaResourceProperties(method);
                AddNamedMediaResourceProperties(method);
            }
            else
            {
                // The insert positions 0, 1 and 2 depend on the order of the calls in
                // AddODataOperation: List first, then ListToSerializedItem, then
                // ReadToSerializedItem. Each is placed after whichever earlier ones remain.
                _serviceObject.Methods.Insert(Math.Min(1, _serviceObject.Methods.Count), method);
                AddInputAndRequiredProperties(method);
                // The return property is typed as the complex type itself rather than split into
                // its fields.
                method.AddReturnProperty(_endpointFormatter, _serializableType.GetComplexType());
            }
        }

        private void AddMethodLoad()
        {
            var method = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method();
            method.Type = MethodType.Read;
            method.Name = "Load";
            method.MetaData.DisplayName = Resources.Load_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);

            _serviceObject.Methods.Insert(0, method);
            AddInputAndRequiredProperties(method);
            AddReturnProperties(method);
            AddMediaResourceProperties(method);
            AddNamedMediaResourceProperties(method);
        }

        private void AddMethodReadToSerializedItem()
        {
            var method = new SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method();
            method.Type = MethodType.Read;
            method.Name = "ReadToSerializedItem";
            method.MetaData.DisplayName = Common.Properties.Resources.ReadToSerializedItem_Method_DisplayName;

            // Position 2 normally lands after List and ListToSerializedItem; Math.Min keeps the
            // index valid when List was removed for having no return properties.
            _serviceObject.Methods.Insert(Math.Min(2, _serviceObject.Methods.Count), method);
            AddInputAndRequiredProperties(method);

            // The return type is derived from the element complex type through GetArrayType, so
            // this single Read method returns all items as one property.
            Type returnType = _serializableType.GetComplexType().GetArrayType();
            method.AddReturnProperty(_endpointFormatter, returnType);
        }

        private void AddNamedMediaResourceProperties(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            // Every property of the complex type whose type is a file type becomes a named media
            // hyperlink return property.
            var fileTypeProperties = _serializableType.GetComplexType().GetProperties().Where(i => i.PropertyType.IsFileType());
            foreach (var fileTypeProperty in fileTypeProperties)
            {
                var property = _serviceObject.AddNamedMediaResourceProperty(_endpointFormatter, StreamPropertyType.Hyperlink, fileTypeProperty);
                method.ReturnProperties.Add(property);
            }
        }

        private void AddReturnProperties(SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            // A simple return type gives one return property named after the type, for example a
            // String result yields a property called "String".
            if (_serializableType.IsSimpleType())
            {
                var property = _serviceObject.AddProperty(_endpointFormatter, _serializableType, _serializableType.Name, _serializableType.Name);
                method.ReturnProperties.Add(property);
                return;
            }

            var serializableProperties = _serializableType.GetComplexType().GetSerializableProperties(_endpointFormatter);
            bool removeMethod = true;
            foreach (var serializableProperty in serializableProperties)
            {
                // File-typed properties, entity-typed properties and collections of entities are
                // skipped; every other serializable property becomes a return property.
                if (!serializableProperty.PropertyType.IsFileType() && !_odataServiceBroker.ODataConnector.IsODataEntity(serializableProperty.PropertyType))
                {
                    if (serializableProperty.PropertyType.IsValidArrayOrEnumerable() && _odataServiceBroker.ODataConnector.IsODataEntity(serializableProperty.PropertyType.GetArrayOrEnumerableElementType())) continue;

                    var returnProperty = method.AddReturnProperty(_endpointFormatter, serializableProperty);
                    if (removeMethod && (returnProperty != null)) removeMethod = false;
                }
            }

            // A method with no return properties is removed from its service object, which is why
            // the insert positions in AddMethodList and AddMethodReadToSerializedItem use
            // Math.Min.
            if (removeMethod) method.GetServiceObject().Methods.Remove(method);
        }

        private IEnumerable Execute(Type returnType)
        {
            // Without a return type no request is sent and null is returned.
            if (returnType == null) return null;
            Uri baseUri = _odataConnector.DataServiceContext.BaseUri;
            // For bound operations the query first binds the called method's key inputs to the
            // entity, and the entity's request URI becomes the base that the operation name is
            // appended to.
            if (ODataQuery != null)
            {
                ODataQuery.BindOperationToEntity(_serviceObject, _method);
                baseUri = ODataQuery.GetRequestUri();
            }

            var odataUriBuilder = new ODataUriBuilder(baseUri, _serviceObject.MetaData.GetODataOperationName());
            string httpMethod = _serviceObject.MetaData.GetHttpMethod();
            // With no stored HTTP method nothing is sent and null is returned.
            if (string.IsNullOrEmpty(httpMethod)) return null;
            BodyOperationParameter[] bodyParameters = new BodyOperationParameter[] { };
            // POST sends the parameters in the request body, while GET adds them to the URI; any
            // other verb sends neither.
            if (httpMethod == "POST")
            {
                bodyParameters = _serviceObject.GetBodyOperationParameters(_method);
            }
            else if (httpMethod == "GET")
            {
                _method.AddParametersToUri(_endpointFormatter, odataUriBuilder);
            }

            // The method's filter is parsed into a logical expression, cleared on the method, and
            // rebuilt as a filter string on the request URI.
            if (_odataConnector.ODataConnectorSettings.HandleServiceOperationsFilters && !string.IsNullOrEmpty(_method.Filter))
            {
                var odataFilter = new ODataFilter(_method.Filter);
                LogicalFilterExp filterExp = odataFilter.LogicalFilterExp;
                _method.Filter = null;
                var odataFilterClient = new ODataFilter(filterExp);
                odataUriBuilder.AddFilter(odataFilterClient.ToString());
            }

            // A QueryOptions custom property on the service object is appended verbatim to the
            // URI.
            var queryOptions = _serviceObject.GetCustomProperty(CustomPropertyType.QueryOptions);
            if (queryOptions != null)
            {
                odataUriBuilder.AddQueryOptions(queryOptions.GetStringValue());
            }

            if (_odataConnector.ODataConnectorSettings.HandleServiceOperationsFilters)
            {
                // Paging options come from the service package and are added only when the
                // connector handles service operation filters.
                odataUriBuilder.AddQueryOptions(_odataServiceBroker.ServicePackage.GetPagingQueryOptions(_odataServiceBroker.ExcludeParameters));
            }

            var executeMethod = _odataConnector.DataServiceContext.GetExecuteMethod(returnType);
            var operationResponse = _odataConnector.DataServiceContext.ExecuteServiceOperation(executeMethod, odataUriBuilder.Uri, returnType, httpMethod, bodyParameters);

            if (_odataConnector.ODataConnectorSettings.HandleServiceOperationsFilters && _odataServiceBroker.ServicePackage.IncludeTotalRecordCount)
            {
                // The total record count comes from the response and is cast to int, so larger
                // counts do not fit.
                _odataServiceBroker.TotalRecordCount = (int)(operationResponse as QueryOperationResponse).TotalCount;
            }

            // The response is returned as IEnumerable, which is null when it does not implement
            // that interface.
            return operationResponse as IEnumerable;
        }

        private void ExecuteMethodExecute()
        {
            // Execute and Load set CloseConnections to true, while List sets it false before
            // GetAllResults reads further through the same DataServiceContext.
            _odataConnector.CloseConnections = true;
            Type returnType = _serviceObject.GetResolvedType(_endpointFormatter);
            // The response is discarded; an Execute method only triggers the operation.
            Execute(returnType);
        }

        private void ExecuteMethodList()
        {
            _odataConnector.CloseConnections = false;
            Type returnType = _serviceObject.GetResolvedType(_endpointFormatter);
            IEnumerable results = Execute(returnType);
            if (results == null) return;
            // Results are gathered by the collection's element type and written row by row into
            // the service object's result table.
            IEnumerable allResults = (results as QueryOperationResponse).GetAllResults(_odataConnector.DataServiceContext, returnType.GetArrayOrEnumerableElementType());
            _serviceObject.PopulateResultTable(allResults, _odataConnector, _endpointFormatter);
        }

        private void ExecuteMethodLoad()
        {
            _odataConnector.CloseConnections = true;
            Type returnType = _serviceObject.GetResolvedType(_endpointFormatter);
            IEnumerable results = Execute(returnType);
            if (results == null) return;
            // Only the first element is used; the result table is initialized before the values
            // and media hyperlinks are populated and bound to it afterwards.
            object result = results.GetFirstElement();
            _serviceObject.Properties.InitResultTable();
            _method.PopulatePropertyValues(_endpointFormatter, _method.GetMethodInfoReturnTypeProperty(), result);
            _serviceObject.PopulateServiceOperationMediaResourceHyperlink(result, _odataConnector);
            _serviceObject.PopulateServiceOperationNamedResourceHyperlink(result, _odataConnector);
            _serviceObject.Properties.BindPropertiesToResultTable();
        }

        #endregion Private Methods
    }
}
