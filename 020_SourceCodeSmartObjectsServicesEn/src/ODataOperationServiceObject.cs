using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Attributes;
using SourceCode.SmartObjects.Services.Endpoints.OData.Enums;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.Endpoints.OData.Filters;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Microsoft.Data.Edm;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
    /// <summary>
    /// Represents a OData service operation object.
    /// </summary>
    internal class ODataOperationServiceObject
    {
        #region Fields

        private Type _bindableType;
        private IEndpointFormatter _endpointFormatter;
        private Method _method;
        private ODataConnector _odataConnector;
        private IODataQuery _odataQuery;
        private Broker _odataServiceBroker;
        private List<Tuple<String, Type, Boolean>> _operationParameters;
        private Type _serializableType;
        private ServiceObject _serviceObject;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataOperationServiceObject"/> class.
        /// </summary>
        /// <param name="odataServiceBroker">The OData service broker.</param>
        /// <param name="odataConnector">The OData connector.</param>
        /// <exception cref="System.ArgumentNullException">
        /// odataServiceBroker
        /// or
        /// odataConnector
        /// </exception>
        internal ODataOperationServiceObject(Broker odataServiceBroker, ODataConnector odataConnector)
        {
            if (odataServiceBroker == null)
            {
                throw new ArgumentNullException("odataServiceBroker");
            }

            if (odataConnector == null)
            {
                throw new ArgumentNullException("odataConnector");
            }

            _odataServiceBroker = odataServiceBroker;
            _endpointFormatter = odataServiceBroker.EndpointFormatter;
            _odataConnector = odataConnector;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the bindable type.
        /// </summary>
        private Type BindableEntityType
        {
            get
            {
                // Filled lazily from metadata because at execution time this instance is rebuilt
                // from the method alone, not from AddODataOperation.
                if (_bindableType == null)
                {
                    _bindableType = _serviceObject.MetaData.GetResolvedBindableType(_odataServiceBroker.EndpointFormatter);
                }

                return _bindableType;
            }
        }

        /// <summary>
        /// Gets the OData query.
        /// </summary>
        private IODataQuery ODataQuery
        {
            get
            {
                // Stays null when nothing is bound, so Execute falls back to the context base URI.
                if (_odataQuery == null && BindableEntityType != null)
                {
                    _odataQuery = _odataConnector.CreateQuery(BindableEntityType);
                }

                return _odataQuery;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds an OData operation.
        /// </summary>
        /// <param name="functionImport">The function import.</param>
        /// <param name="edmModel">The EDM model.</param>
        internal ServiceObject AddODataOperation(IEdmFunctionImport functionImport, IEdmModel edmModel)
        {
            // Get the operation parameters from the function import.
            _operationParameters = functionImport.GetOperationParameters(_endpointFormatter.Assembly);
            // A null parameter list means the operation cannot be described, so no service object
            // is made.
            if (_operationParameters == null)
            {
                return null;
            }

            // Get the serialiable type from the function return entity type.
            _serializableType = functionImport.ReturnType.GetResolvedType(_endpointFormatter.Assembly);

            // Get the bindable type from the first parameter with an attribute for binding it.
            try
            {
                _bindableType = functionImport.GetBindableType(_endpointFormatter.Assembly);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }

            // Try to add a service object.
            _serviceObject = AddBlankServiceObject(functionImport.Name, functionImport.GetOperationDisplayName(_operationParameters, _bindableType), _odataServiceBroker.Service.GetServiceOperationsFolder());
            // Null comes back when the display name is empty; the operation is then dropped.
            if (_serviceObject == null)
            {
                return null;
            }

            // Add annotations.
            _serviceObject.MetaData.AddHttpMethodAnnotation(functionImport, edmModel, _odataServiceBroker.DefaultHttpMethodForOperations);
            _serviceObject.MetaData.AddODataOperationName(functionImport.Name);

            // Add the bindable type as an annotation.
            if (_bindableType != null)
            {
                _serviceObject.MetaData.AddResolvedBindableType(_endpointFormatter, _bindableType);
            }

            // Add a list method.
            if (_serializableType.IsValidArrayOrEnumerable())
            {
                // The order List, ListToSerializedItem, ReadToSerializedItem matters because each
                // later method is inserted after whichever earlier ones remain.
                AddMethodList(false);
                AddMethodList(true);
                AddMethodReadToSerializedItem();
            }

            // Add a execute method.
            else if (_serializableType == typeof(void))
            {
                AddMethodExecute();
            }

            // Add a load method.
            else
            {
                AddMethodLoad();
            }

            return _serviceObject;
        }

        /// <summary>
        /// Executes a load method on an OData service object.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <exception cref="System.ArgumentNullException">method</exception>
        internal void ExecuteOperationMethod(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            _method = method;
            _serviceObject = method.GetServiceObject();
            // Rebuilt on every call, since this instance may be reused for another method.
            _serializableType = _serviceObject.GetResolvedType(_endpointFormatter);

            // Decide which method to execute.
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

        /// <summary>
        /// Adds a blank service object.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="folder">The folder.</param>
        /// <exception cref="System.ArgumentNullException">folder</exception>
        private ServiceObject AddBlankServiceObject(String name, String displayName, ServiceFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            // Check for an invalid display name.
            if (String.IsNullOrEmpty(displayName))
            {
                return null;
            }

            // If there is no serializable type set it to void type.
            if (_serializableType == null)
            {
                _serializableType = typeof(void);
            }

            // Add the initial service object.
            ServiceObject serviceObject = new ServiceObject();
            // The name is made unique since several operations may share a name within the
            // service.
            serviceObject.Name = _odataServiceBroker.Service.GetUniqueServiceObjectName(name);
            serviceObject.MetaData.DisplayName = displayName;
            serviceObject.AddResolvedType(_endpointFormatter, _serializableType);
            serviceObject.Active = true;

            // Add the service object to the collection and to the folder.
            _odataServiceBroker.Service.ServiceObjects.Create(serviceObject);
            folder.Add(serviceObject);

            // Return the resulting service object.
            return serviceObject;
        }

        /// <summary>
        /// Adds the input and required properties.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <exception cref="System.ArgumentNullException">method</exception>
        private void AddInputAndRequiredProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // Add the key parameters if we have a bindable type that is not a collection.
            if (_bindableType != null && !_bindableType.IsValidArrayOrEnumerable())
            {
                IEnumerable<PropertyInfo> keys = _bindableType.GetPrimaryKeys();
                foreach (PropertyInfo key in keys)
                {
                    // Construct the parameter name.
                    String parameterName = String.Format(CultureInfo.CurrentCulture, "{0}/{1}", _bindableType.Name, key.Name);

                    // Add a property of the correct type.
                    Property property = _serviceObject.AddProperty(_endpointFormatter, key.PropertyType, parameterName, parameterName);
                    if (property != null)
                    {
                        // Add key annotation.
                        property.MetaData.AddKeyName(key.Name);

                        // Check the operation specifically.
                        if (!method.InputProperties.Contains(property.Name))
                        {
                            // Add the property to the required collection.
                            method.InputProperties.Add(property);
                            method.Validation.RequiredProperties.Add(property);
                        }
                    }
                }
            }

            // Add operation parameters so they reflect the to and from OData operation.
            foreach (Tuple<String, Type, Boolean> operationParameter in _operationParameters)
            {
                // Add a property of the correct type.
                Property property = _serviceObject.AddProperty(_endpointFormatter, operationParameter.Item2, operationParameter.Item1, operationParameter.Item1);
                if (property != null && !method.InputProperties.Contains(property.Name))
                {
                    // Add the property to the required collection if its not null.
                    method.InputProperties.Add(property);
                    // Item3 marks a parameter that may be null; only non-nullable parameters
                    // become required.
                    if (!operationParameter.Item3)
                    {
                        method.Validation.RequiredProperties.Add(property);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the media resource properties.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <exception cref="System.ArgumentNullException">method</exception>
        private void AddMediaResourceProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // We only want to create a custom media resource.
            if (!_serializableType.GetComplexType().HasStreamAttribute())
            {
                return;
            }

            // Add the media resource property.
            Property property = MediaResourceHelper.AddMediaResourceProperty(_serviceObject, _endpointFormatter, StreamPropertyType.Hyperlink);
            method.ReturnProperties.Add(property);
        }

        /// <summary>
        /// Adds the method for execute.
        /// </summary>
        private void AddMethodExecute()
        {
            // Build the base method.
            Method method = new Method();
            method.Type = MethodType.Execute;
            method.Name = "Execute";
            method.MetaData.DisplayName = Resources.Execute_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);

            // Add the method to the service object.
            _serviceObject.Methods.Insert(0, method);

            // Add input and required properties.
            AddInputAndRequiredProperties(method);
        }

        /// <summary>
        /// Adds the method for list.
        /// </summary>
        /// <param name="isToSerializedItem">if set to <c>true</c> [option is to serialized item].</param>
        private void AddMethodList(Boolean isToSerializedItem)
        {
            // Get the proper display name and method name for one or the other.
            String displayName, methodName;
            if (!isToSerializedItem)
            {
                methodName = "List";
                displayName = Endpoints.Common.Properties.Resources.List_Method_DisplayName;
            }
            else
            {
                methodName = "ListToSerializedItem";
                displayName = Endpoints.Common.Properties.Resources.ListToSerializedItem_Method_DisplayName;
            }

            // Build the base method.
            Method method = new Method();
            method.Type = MethodType.List;
            method.Name = methodName;
            method.MetaData.DisplayName = displayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);

            // Determine where to put the method based on the type of list being performed.
            if (!isToSerializedItem)
            {
                _serviceObject.Methods.Insert(0, method);

                // Add input, required and return properties.
                AddInputAndRequiredProperties(method);
                AddReturnProperties(method);
                AddMediaResourceProperties(method);
                AddNamedMediaResourceProperties(method);
            }
            else
            {
                // Placed after the plain List method when that method was kept;
                // AddMethodList(false) must run before AddMethodList(true).
                _serviceObject.Methods.Insert(Math.Min(1, _serviceObject.Methods.Count), method);

                // Add input and required properties.
                AddInputAndRequiredProperties(method);

                // Ensure that ListToSerializedItem returns as singular.
                Type returnType = _serializableType.GetComplexType();
                method.AddReturnProperty(_endpointFormatter, returnType);
            }
        }

        /// <summary>
        /// Adds the method for load.
        /// </summary>
        private void AddMethodLoad()
        {
            // Build the base method.
            Method method = new Method();
            method.Type = MethodType.Read;
            method.Name = "Load";
            method.MetaData.DisplayName = Resources.Load_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);

            // Add the method to the service object.
            _serviceObject.Methods.Insert(0, method);

            // Add input, required and return properties.
            AddInputAndRequiredProperties(method);
            AddReturnProperties(method);
            AddMediaResourceProperties(method);
            AddNamedMediaResourceProperties(method);
        }

        /// <summary>
        /// Adds the method for read to serialized item.
        /// </summary>
        private void AddMethodReadToSerializedItem()
        {
            // Build the base method.
            Method method = new Method();
            method.Type = MethodType.Read;
            method.Name = "ReadToSerializedItem";
            method.MetaData.DisplayName = Endpoints.Common.Properties.Resources.ReadToSerializedItem_Method_DisplayName;

            // Add the method to the service object.
            _serviceObject.Methods.Insert(Math.Min(2, _serviceObject.Methods.Count), method);

            // Add input and required properties.
            AddInputAndRequiredProperties(method);

            // Ensure that ReadToSerializedItem returns as an array.
            Type arrayType = _serializableType.GetComplexType().GetArrayType();
            method.AddReturnProperty(_endpointFormatter, arrayType);
        }

        /// <summary>
        /// Adds the named media resource properties.
        /// </summary>
        /// <param name="method">The method.</param>
        private void AddNamedMediaResourceProperties(Method method)
        {
            IEnumerable<PropertyInfo> propertiesInfos =
                from i in _serializableType.GetComplexType().GetProperties() where i.PropertyType.IsFileType() select i;

            // Add a media resource for each named media resource.
            foreach (PropertyInfo propertyInfo in propertiesInfos)
            {
                // Add a new property object.
                Property property = NamedResourceHelper.AddNamedMediaResourceProperty(_serviceObject, _endpointFormatter, StreamPropertyType.Hyperlink, propertyInfo);
                method.ReturnProperties.Add(property);
            }
        }

        /// <summary>
        /// Adds the return properties.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <exception cref="System.ArgumentNullException">method</exception>
        private void AddReturnProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // Check for a simple type.
            if (_serializableType.IsSimpleType())
            {
                // Add a property of the correct type.
                Property property = _serviceObject.AddProperty(_endpointFormatter, _serializableType, _serializableType.Name, _serializableType.Name);
                method.ReturnProperties.Add(property);
            }

            // Must be a complex type.
            else
            {
                IEnumerable<PropertyInfo> propertyInfos = _serializableType.GetComplexType().GetSerializableProperties(_endpointFormatter);
                // Stays true until at least one return property is really added; a null from
                // AddReturnProperty does not count.
                Boolean addedEmptyProperty = true;
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    // Check against custom media resource and other relationship entities.
                    if (!propertyInfo.PropertyType.IsFileType() && !_odataServiceBroker.ODataConnector.IsODataEntity(propertyInfo.PropertyType))
                    {
                        // Check against list of other relationship entities.
                        if (!propertyInfo.PropertyType.IsValidArrayOrEnumerable() || !_odataServiceBroker.ODataConnector.IsODataEntity(propertyInfo.PropertyType.GetArrayOrEnumerableElementType()))
                        {
                            // Continue with the return property.
                            Property property = method.AddReturnProperty(_endpointFormatter, propertyInfo);
                            if (addedEmptyProperty && property != null)
                            {
                                addedEmptyProperty = false;
                            }
                        }
                    }
                }

                if (addedEmptyProperty)
                {
                    // Remove the method from the service object and the index object if no return properties are added
                    method.GetServiceObject().Methods.Remove(method);
                }
            }
        }

        /// <summary>
        /// Executes the specified return type.
        /// </summary>
        /// <param name="returnType">Type of the return.</param>
        private IEnumerable Execute(Type returnType)
        {
            // Check for a null return type.
            if (returnType == null)
            {
                return null;
            }

            // Build the URI w/ operation, filters, and query options as needed.
            Uri baseUri =  _odataConnector.DataServiceContext.BaseUri;
            if (ODataQuery != null)
            {
                // The bound entity and its keys are applied to the query before its URI is read,
                // so the operation is addressed under that entity.
                ODataQuery.BindOperationToEntity(_serviceObject, _method);
                baseUri = ODataQuery.GetRequestUri();
            }

            ODataUriBuilder uriBuilder = new ODataUriBuilder(baseUri, _serviceObject.MetaData.GetODataOperationName());

            // Build the HTTP method and parameters.
            String httpMethod = _serviceObject.MetaData.GetHttpMethod();
            // With no HTTP method set, nothing is sent and callers get null.
            if (String.IsNullOrEmpty(httpMethod))
            {
                return null;
            }

            // Build the body parameters for POST.
            BodyOperationParameter[] bodyParameters = new BodyOperationParameter[] { };
            // POST parameters travel in the body; GET parameters go in the URI; any other verb
            // sends neither.
            if (httpMethod == "POST")
            {
                bodyParameters = _serviceObject.GetBodyOperationParameters(_method);
            }

            // Build the URI for add parameters for GET.
            else if (httpMethod == "GET")
            {
                _method.AddParametersToUri(_endpointFormatter, uriBuilder);
            }

            // Add filters if we are the root and not just a link from another method.
            if (_odataConnector.ODataConnectorSettings.HandleServiceOperationsFilters && !String.IsNullOrEmpty(_method.Filter))
            {
                // Since we will handle the filter, lets do it through our logical filter expression so we letting the
                // consumer fix the visitor to use this endpoint provider as a OData endpoint. 
                ODataFilter tempFilter = new ODataFilter(_method.Filter);
                // The logical expression is read before Filter is cleared, so the tree survives
                // the reset; filter is then rebuilt from that tree, not from the raw string.
                var tempExp = tempFilter.LogicalFilterExp;
                // Remove the filter.
                _method.Filter = null;
                ODataFilter filter = new ODataFilter(tempExp);
                uriBuilder.AddFilter(filter.ToString());
            }

            // Add query options.
            Property queryOptionsProperty = CustomPropertyTypeHelper.GetCustomProperty(_serviceObject, CustomPropertyType.QueryOptions);
            // Free query options from the custom property are appended as given.
            if (queryOptionsProperty != null)
            {
                uriBuilder.AddQueryOptions(queryOptionsProperty.GetStringValue());
            }
            
            // Add paging options if we are the root and not just a link from a method.
            if (_odataConnector.ODataConnectorSettings.HandleServiceOperationsFilters)
            {
                // Paging applies only when this connector handles service operation filters
                // itself.
                uriBuilder.AddQueryOptions(_odataServiceBroker.ServicePackage.GetPagingQueryOptions(_odataServiceBroker.ExcludeParameters));
            }

            // Execute the method.
            MethodInfo executeMethod = _odataConnector.DataServiceContext.GetExecuteMethod(returnType);
            Object response = _odataConnector.DataServiceContext.ExecuteServiceOperation(executeMethod, uriBuilder.Uri, returnType, httpMethod, bodyParameters);

            // Get the total count if we need it.
            if (_odataConnector.ODataConnectorSettings.HandleServiceOperationsFilters && _odataServiceBroker.ServicePackage.IncludeTotalRecordCount)
            {
                // Only reached when HandleServiceOperationsFilters and IncludeTotalRecordCount are
                // both set; the response is cast to QueryOperationResponse, so a response of
                // another type ends in a NullReferenceException here, and the 64-bit TotalCount is
                // narrowed to Int32.
                _odataServiceBroker.TotalRecordCount = (Int32)(response as QueryOperationResponse).TotalCount;
            }

            return response as IEnumerable;
        }

        /// <summary>
        /// Executes a OData execute method on the specified service object.
        /// </summary>
        private void ExecuteMethodExecute()
        {
            // Close the connection for Execute since we only support a root service object.
            _odataConnector.CloseConnections = true;

            // Get the return type.
            Type returnType = _serviceObject.GetResolvedType(_endpointFormatter);

            // Execute.
            Execute(returnType);
        }

        /// <summary>
        /// Executes a OData list method on the specified service object.
        /// </summary>
        private void ExecuteMethodList()
        {
            // Do not close the connection for List since we need it for binding and nested methods.
            _odataConnector.CloseConnections = false;

            // Get the return type.
            Type returnType = _serviceObject.GetResolvedType(_endpointFormatter);

            // Execute.
            IEnumerable response = Execute(returnType);
            if (response == null)
            {
                return;
            }

            // Build the result table.
            IEnumerable results = (response as QueryOperationResponse).GetAllResults(_odataConnector.DataServiceContext, returnType.GetArrayOrEnumerableElementType());
            _serviceObject.PopulateResultTable(results, _odataConnector, _endpointFormatter);
        }

        /// <summary>
        /// Executes a OData load method on the specified service object.
        /// </summary>
        private void ExecuteMethodLoad()
        {
            // Close the connection for Load since we only support a root service object.
            _odataConnector.CloseConnections = true;

            // Get the return type.
            Type returnType = _serviceObject.GetResolvedType(_endpointFormatter);

            // Execute.
            IEnumerable response = Execute(returnType);
            if (response == null)
            {
                return;
            }

            // Get the first element and populate the property values.
            Object element = response.GetFirstElement();

            // The table is initialised before values are filled and bound after the media
            // hyperlinks are set, so those links are included in the row.
            _serviceObject.Properties.InitResultTable();
            _method.PopulatePropertyValues(_endpointFormatter, _method.GetMethodInfoReturnTypeProperty(), element);

            // Add custom media resource for selfhosting.
            MediaResourceHelper.PopulateServiceOperationMediaResourceHyperlink(_serviceObject, element, _odataConnector);

            // Add named media resources.
            NamedResourceHelper.PopulateServiceOperationNamedResourceHyperlink(_serviceObject, element, _odataConnector);
            _serviceObject.Properties.BindPropertiesToResultTable();
        }

        #endregion Methods
    }
}
