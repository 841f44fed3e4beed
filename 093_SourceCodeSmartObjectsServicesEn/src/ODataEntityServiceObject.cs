/*
 * Exposes one OData entity type as a SmartObject service object and runs that object's methods
 * against the service. AddODataEntity resolves the generated CLR type and registers the service
 * object. It then adds the Create, Update, Delete, Load, List, serialized-item and link methods in
 * a fixed order, each inserted at the next index tracked by _methodInsertCount.
 * ExecuteEntityMethod later re-reads the service object and type from the called method and
 * dispatches on the method name. Writes go through the shared DataServiceContext followed by
 * SaveChanges; reads go through an IODataQuery that fills the service object's result table.
 * BaseEntityType and ODataQuery are computed on first use and cached, so _serviceObject must
 * already be set by one of the two entry points before either is read.
 */
using Microsoft.OData.Client;
using Microsoft.OData.Edm;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Attributes;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.EndpointsV4.OData;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    /// <summary>
    /// Holds per-instance state that is shared by the design-time Add* methods and the runtime
    /// Execute* methods, so one instance works on one service object at a time.
    /// </summary>
    internal class ODataEntityServiceObject
    {
        private readonly Broker _odataServiceBroker;
        private readonly IEndpointFormatter _endpointFormatter;
        private readonly DataServiceContext _dataServiceContext;
        /// <summary>
        /// Cache behind BaseEntityType; once filled it is not reset.
        /// </summary>
        private Type _entityType;
        /// <summary>
        /// The method being executed; set only by ExecuteEntityMethod and read by the Execute*
        /// methods.
        /// </summary>
        private Method _method;
        /// <summary>
        /// Index for the next Methods.Insert. Methods added here take positions 0, 1, 2, … in call
        /// order, which pushes methods already on the service object after them. Removing a method
        /// does not decrement this counter.
        /// </summary>
        private int _methodInsertCount;
        /// <summary>
        /// Cache behind ODataQuery; the same query object is reused by LoadEntityInstance and
        /// ExecuteList.
        /// </summary>
        private IODataQuery _odataQuery;
        private Type _serializableType;
        private ServiceObject _serviceObject;
        /// <summary>
        /// Stores the broker, its endpoint formatter and the context that the Execute* methods use
        /// to track added, changed, deleted and linked entities.
        /// </summary>
        internal ODataEntityServiceObject(Broker odataServiceBroker,DataServiceContext dataServiceContext)
        {
            _odataServiceBroker = odataServiceBroker;
            _endpointFormatter = odataServiceBroker.EndpointFormatter;
            _dataServiceContext = dataServiceContext;
        }
        /// <summary>
        /// Read back from the service object's metadata, where AddODataEntity stored it through
        /// AddResolvedBaseType. It therefore needs _serviceObject to be set.
        /// </summary>
        private Type BaseEntityType
        {
            get
            {
                if (_entityType == null)
                {
                    _entityType = _serviceObject.MetaData.GetResolvedBaseType(_odataServiceBroker.EndpointFormatter);
                }
                return _entityType;
            }
        }
        /// <summary>
        /// Picks the CLR type the query is rooted on. If the base entity type's own CLR base has
        /// the same name, or is named "BaseEntityType", the query is built on the base entity type
        /// itself. Otherwise it is built on that type's parent. Example: a base entity Customer
        /// deriving from BaseEntityType gets a query on Customer.
        /// </summary>
        private IODataQuery ODataQuery
        {
            get
            {
                if (_odataQuery == null)
                {
                    if (BaseEntityType.Name.Equals(BaseEntityType.BaseType.Name) || BaseEntityType.BaseType.Name.Equals("BaseEntityType"))
                    {
                        _odataQuery = _odataServiceBroker.ODataConnector.CreateQuery(BaseEntityType);
                    }
                    else
                    {
                        _odataQuery = _odataServiceBroker.ODataConnector.CreateQuery(BaseEntityType.BaseType);
                    }
                }
                return _odataQuery;
            }
        }
        /// <summary>
        /// Returns null, and registers nothing, when the schema element has no matching type in the
        /// formatter's assembly. The base type is recorded in metadata before any method is added,
        /// so BaseEntityType can resolve it at execution time.
        /// </summary>
        internal ServiceObject AddODataEntity(IEdmSchemaElement schemaElement, SerializationServiceObject serializationObject)
        {
            _serializableType = schemaElement.GetResolvedTypeFromAssembly(_endpointFormatter.Assembly);
            if (_serializableType == null)
            {
                return null;
            }
            _serviceObject = serializationObject.AddServiceObject(_odataServiceBroker.Service, _serializableType, _odataServiceBroker.Service.GetEntitiesFolder());
            // Strips entity-typed properties from the serialization methods that AddServiceObject
            // created for the new service object.
            _serviceObject.RemoveEntityPropertiesFromSerializationMethods(_odataServiceBroker.ODataConnector, _endpointFormatter);
            _serviceObject.MetaData.AddResolvedBaseType(_endpointFormatter, _serializableType.GetEntityBaseType(_odataServiceBroker.ODataConnector));
            AddMethodCreate();
            AddMethodUpdate();
            AddMethodDelete();
            // Only media or named-resource types get the extra LoadWithoutContent and
            // ListWithoutContent methods.
            bool isNamedOrMediaResourceType = _serializableType.IsMediaOrNamedResourceType();
            if (isNamedOrMediaResourceType)
            {
                AddMethodLoadWithoutContent();
            }
            AddMethodLoad();
            // Stays null for plain types, so List then builds its own input properties instead of
            // copying them.
            IEnumerable<string> listWithoutContentInputProperties = null;
            if (isNamedOrMediaResourceType)
            {
                listWithoutContentInputProperties = AddMethodListWithoutContent();
            }
            // When ListWithoutContent was added, List receives its input names and copies them. In
            // that case the foreign-key inputs are derived only once, and both list methods take
            // the same filters.
            IEnumerable<string> listInputProperties = AddMethodList(listWithoutContentInputProperties);
            // The serialized-item methods reuse the ListWithoutContent inputs when they exist, and
            // otherwise the inputs of List.
            AddMethodListToSerializedItem(listWithoutContentInputProperties ?? listInputProperties);
            AddMethodReadToSerializedItem(listWithoutContentInputProperties ?? listInputProperties);
            AddMethodLinkCreate();
            AddMethodLinkDelete();
            // Runs after every method has been added, so it sees the final property set.
            _serviceObject.UpdateEnumerablePropertyNames(_odataServiceBroker.Service, _endpointFormatter);
            return _serviceObject;
        }
        /// <summary>
        /// Resets _method, _serviceObject and _serializableType from the called method, so a single
        /// instance can run any method of any service object. A method name that is not in the
        /// switch does nothing.
        /// </summary>
        internal void ExecuteEntityMethod(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            _method = method;
            _serviceObject = method.GetServiceObject();
            // Every Execute* method and LoadEntityInstance rely on this resolved type.
            _serializableType = _serviceObject.GetResolvedType(_endpointFormatter);

            switch (method.Name)
            {
                case "Create":
                    ExecuteCreate();
                    break;

                case "Load":
                case "LoadWithoutContent":
                    ExecuteLoad();
                    break;

                case "Update":
                    ExecuteUpdate();
                    break;

                case "Delete":
                    ExecuteDelete();
                    break;

                case "CreateLink":
                    ExecuteLinkCreate();
                    break;

                case "DeleteLink":
                    ExecuteLinkDelete();
                    break;

                // All four list-shaped methods share one execution path; their differences lie in
                // the inputs and return properties set up at design time.
                case "List":
                case "ListToSerializedItem":
                case "ReadToSerializedItem":
                case "ListWithoutContent":
                    ExecuteList();
                    break;
            }
        }
        /// <summary>
        /// Adds foreign-key filter inputs for one navigation property. A collection navigation
        /// property goes to the many-side handler; a single one goes to the one-side handler, keyed
        /// on the target's base entity type. Properties without a complex type add nothing.
        /// </summary>
        private void AddForeignKeyToMethod(PropertyInfo entityProperty, Method method)
        {
            Type entityType = entityProperty.PropertyType.GetComplexType();
            if (entityType == null)
            {
                return;
            }
            Type baseEntityType = entityType.GetEntityBaseType(_odataServiceBroker.ODataConnector);
            // Swaps a derived target for its entity base type, so the one-side keys come from the
            // base type.
            if (entityType != baseEntityType)
            {
                entityType = baseEntityType;
            }
            if (entityProperty.PropertyType.IsValidArrayOrEnumerable())
            {
                // This branch receives the property's declared collection type, not the base type
                // resolved above.
                AddForeignKeyWithManyToAnotherRelationship(method, entityProperty.PropertyType);
                return;
            }
            AddForeignKeyWithOneToAnotherRelationship(entityProperty, method, entityType);
        }
        /// <summary>
        /// Looks on the collection's element type for back-reference properties whose element type
        /// equals the entity being built. It then adds one input per pair of back-reference and
        /// element primary key. If the element type has no such property, nothing is added.
        /// </summary>
        private void AddForeignKeyWithManyToAnotherRelationship(Method method, Type entityType)
        {
            Type arrayOrEnumerableElementType = entityType.GetArrayOrEnumerableElementType();
            IEnumerable<PropertyInfo> foreignKeyPropertiesInArrayType=arrayOrEnumerableElementType.GetProperties().Where(x => x.PropertyType.GetArrayOrEnumerableElementType() == _serializableType);

            if (!foreignKeyPropertiesInArrayType.Any())
            {
                return;
            }
            IEnumerable<PropertyInfo> primaryKeyPropertiesInArrayEntity = arrayOrEnumerableElementType.GetPrimaryKeys();
            foreach (PropertyInfo foreignKeyProperty in foreignKeyPropertiesInArrayType)
            {
                foreach (PropertyInfo primaryKeyInElement in primaryKeyPropertiesInArrayEntity)
                {
                    // Example: element Order with key Id and back-reference Customer gives
                    // "Order[]/Id (Order/Customer) [M:1]". The suffix becomes [M:M] when the
                    // back-reference is itself a collection.
                    StringBuilder propertyNames = new StringBuilder(arrayOrEnumerableElementType.Name);
                    propertyNames.Append("[]/");
                    propertyNames.Append(primaryKeyInElement.Name);
                    propertyNames.Append(" (");
                    propertyNames.Append(arrayOrEnumerableElementType.Name);
                    propertyNames.Append("/");
                    propertyNames.Append(foreignKeyProperty.Name);
                    propertyNames.Append(") [");
                    propertyNames.Append("M:");
                    propertyNames.Append(foreignKeyProperty.PropertyType.IsValidArrayOrEnumerable() ? "M" : "1");
                    propertyNames.Append("]");
                    string fullPropertyName = propertyNames.ToString();
                    string internalPropertyName = fullPropertyName.SystemName();
                    // The SystemName of the display text is the lookup key, so a second navigation
                    // property yielding the same text reuses the existing property instead of
                    // adding a duplicate.
                    Property fkProperty = _serviceObject.GetInputProperty(internalPropertyName);
                    if (fkProperty != null)
                    {
                        // A shared property may already be on this method; the check keeps it from
                        // being listed twice.
                        if (!method.InputProperties.Contains(fkProperty))
                        {
                            method.InputProperties.Add(fkProperty);
                        }
                        continue;
                    }
                    fkProperty = _serviceObject.AddProperty(_endpointFormatter, primaryKeyInElement.PropertyType, internalPropertyName, fullPropertyName);
                    // The resolved type stored here is the collection type passed in. The key
                    // reference stores the back-reference name and the key name stores the element
                    // key, for later use when building filters.
                    fkProperty.AddResolvedType(_endpointFormatter, entityType);
                    fkProperty.MetaData.AddKeyReference(foreignKeyProperty.Name);
                    fkProperty.MetaData.AddKeyName(primaryKeyInElement.Name);
                    method.InputProperties.Add(fkProperty);
                }
            }
        }
        /// <summary>
        /// Adds one input per primary key of the target entity type, named after the navigation
        /// property and key. The inputs are reused across methods when the same property already
        /// exists on the service object.
        /// </summary>
        private void AddForeignKeyWithOneToAnotherRelationship(PropertyInfo entityProperty, Method method, Type entityType)
        {
            IEnumerable<PropertyInfo> primaryKeyProperties = entityType.GetPrimaryKeys();
            foreach (PropertyInfo key in primaryKeyProperties)
            {
                //example:[POAP.CodeElement]/Name
                string fullPropertyName = string.Format(CultureInfo.CurrentCulture, "{0}/{1}", entityProperty.Name, key.Name);
                //example:[POAP.CodeElement]/Name [1:1-M]
                string displayName = string.Format(CultureInfo.CurrentCulture, "{0} [1:1-M]", fullPropertyName);
                string internalPropertyName = displayName.SystemName();
                Property fkProperty = _serviceObject.GetInputProperty(internalPropertyName);
                if (fkProperty == null)
                {
                    // The new property's internal name comes from GetUniquePropertyName on the
                    // display text rather than from the SystemName used for the lookup above.
                    internalPropertyName = _serviceObject.GetUniquePropertyName(displayName);
                    fkProperty = _serviceObject.AddProperty(_endpointFormatter, key.PropertyType, internalPropertyName, displayName);
                    // Records the navigation property's declared type and the "Property/Key" path
                    // as the key reference, for use in filters.
                    fkProperty.AddResolvedType(_endpointFormatter, entityProperty.PropertyType);
                    fkProperty.MetaData.AddKeyReference(fullPropertyName);
                }
                if (!method.InputProperties.Contains(fkProperty))
                {
                    method.InputProperties.Add(fkProperty);
                }
            }
        }
        /// <summary>
        /// File-typed properties are skipped here because AddNamedMediaResourceProperties adds them
        /// separately. A null method throws before any property is read.
        /// </summary>
        private void AddInputProperties(Method method, IEnumerable<PropertyInfo> properties)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            foreach (PropertyInfo property in properties)
            {
                if (property.PropertyType.IsFileType())
                {
                    continue;
                }
                method.AddInputProperty(_endpointFormatter, property);
            }
        }
        /// <summary>
        /// Does nothing unless the entity type carries a stream attribute. withContent is passed
        /// through unchanged to the helper.
        /// </summary>
        private void AddMediaResourceProperties(Method method, bool withContent = true)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            if (!_serializableType.HasStreamAttribute())
            {
                return;
            }
            MediaResourceHelper.AddMediaResourceProperties(method, _endpointFormatter, withContent);
        }
        /// <summary>
        /// Create takes every serializable property that is neither a navigation entity nor a file
        /// as input, plus the media and named-resource inputs with content. It returns only the
        /// primary keys, so the caller receives the key of the new record.
        /// </summary>
        private void AddMethodCreate()
        {
            Method method = new Method();
            method.Type = MethodType.Create;
            method.Name = "Create";
            method.MetaData.DisplayName = Properties.Resources.Create_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            // Inserted before its properties are filled; the Method object is the same one that is
            // then configured.
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            IEnumerable<PropertyInfo> properties = _serializableType.GetComplexType()
                .GetSerializableProperties(_endpointFormatter)
                .Where(i => !_odataServiceBroker.ODataConnector.IsODataEntity(i.PropertyType.GetComplexType()) && !i.PropertyType.IsFileType());
            AddInputProperties(method, properties);
            AddMediaResourceProperties(method, true);
            AddNamedMediaResourceProperties(method, true);
            AddPrimaryKeyReturnProperties(method);
        }
        /// <summary>
        /// Delete needs only the primary keys, each marked as required.
        /// </summary>
        private void AddMethodDelete()
        {
            Method method = new Method();
            method.Type = MethodType.Delete;
            method.Name = "Delete";
            method.MetaData.DisplayName = Properties.Resources.Delete_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            AddRequiredProperties(method);
        }
        /// <summary>
        /// CreateLink needs the required keys plus one input for each entity-collection property.
        /// If the type has no such property, the method is removed again, although its insert index
        /// was already used.
        /// </summary>
        private void AddMethodLinkCreate()
        {
            Method method = new Method();
            method.Type = MethodType.Execute;
            method.Name = "CreateLink";
            method.MetaData.DisplayName = Properties.Resources.Create_Link_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            AddRequiredProperties(method);
            PropertyInfo[] properties = _serializableType.GetEntityCollectionProperties(_odataServiceBroker.ODataConnector).ToArray();
            if (!properties.Any())
            {
                _serviceObject.Methods.Remove(method);
                return;
            }
            AddInputProperties(method, properties);
        }
        /// <summary>
        /// Mirrors AddMethodLinkCreate, including removal when the type has no entity-collection
        /// properties.
        /// </summary>
        private void AddMethodLinkDelete()
        {
            Method method = new Method();
            method.Type = MethodType.Execute;
            method.Name = "DeleteLink";
            method.MetaData.DisplayName = Properties.Resources.Delete_Link_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            AddRequiredProperties(method);
            PropertyInfo[] properties = _serializableType.GetEntityCollectionProperties(_odataServiceBroker.ODataConnector).ToArray();
            if (!properties.Any())
            {
                _serviceObject.Methods.Remove(method);
                return;
            }
            AddInputProperties(method, properties);
        }
        private IEnumerable<string> AddMethodList(IEnumerable<string> inputProperties = null)
        {
            return AddMethodListHelper(false, true, "List", Common.Properties.Resources.List_Method_DisplayName, inputProperties);
        }
        /// <summary>
        /// Shared builder for the list methods. isToSerializedItem swaps the individual return
        /// properties for one return property of the complex type. withContent controls whether
        /// media inputs carry content. The input names are returned so later list methods can copy
        /// them.
        /// </summary>
        private IEnumerable<string> AddMethodListHelper(bool isToSerializedItem, bool withContent, string methodName, string methodDisplayName, IEnumerable<string> inputProperties = null)
        {
            Method method = new Method();
            method.Type = MethodType.List;
            method.Name = methodName;
            method.MetaData.DisplayName = methodDisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            if (!isToSerializedItem)
            {
                AddReturnProperties(method);
            }
            else
            {
                method.AddReturnProperty(_endpointFormatter, _serializableType.GetComplexType());
            }
            // Foreign-key inputs are derived only when no names were passed in and the connector
            // setting allows navigation inputs on list methods.
            if (inputProperties == null && _odataServiceBroker.ODataConnector.ODataConnectorSettings.AddNavigationPropertiesToListMethods)
            {
                foreach (PropertyInfo property in _serializableType.GetEntityProperties(_odataServiceBroker.ODataConnector))
                {
                    AddForeignKeyToMethod(property, method);
                }
            }
            else if (inputProperties != null)
            {
                // Replaces the inputs with a ToList snapshot of the given names. Later additions
                // to this method therefore do not enumerate into the source list.
                method.InputProperties = new InputProperties(inputProperties.ToList());
            }
            // When the setting is on, each scalar return property also becomes a filter input,
            // using the same filter as Create and Update.
            if (_odataServiceBroker.ODataConnector.ODataConnectorSettings.AddInputPropsFromReturn)
            {
                IEnumerable<PropertyInfo> properties = _serializableType.GetComplexType()
                    .GetSerializableProperties(_endpointFormatter)
                    .Where(i => !_odataServiceBroker.ODataConnector.IsODataEntity(i.PropertyType.GetComplexType()) && !i.PropertyType.IsFileType());
                AddInputProperties(method, properties);
            }
            AddMediaResourceProperties(method, withContent);
            AddNamedMediaResourceProperties(method, withContent);
            // The returned value is the method's InputProperties collection, used as a sequence of
            // property names.
            return method.InputProperties;
        }
        private IEnumerable<string> AddMethodListToSerializedItem(IEnumerable<string> inputProperties = null)
        {
            return AddMethodListHelper(true, false, "ListToSerializedItem", Common.Properties.Resources.ListToSerializedItem_Method_DisplayName, inputProperties);
        }
        private IEnumerable<string> AddMethodListWithoutContent(IEnumerable<string> inputProperties = null)
        {
            return AddMethodListHelper(false, false, "ListWithoutContent", Properties.Resources.ListWithoutContent_Method_DisplayName, inputProperties);
        }
        /// <summary>
        /// Load is keyed by the required primary keys and returns scalar properties plus media and
        /// named-resource properties with content.
        /// </summary>
        private void AddMethodLoad()
        {
            Method method = new Method();
            method.Type = MethodType.Read;
            method.Name = "Load";
            method.MetaData.DisplayName = Properties.Resources.Load_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            AddRequiredProperties(method);
            AddReturnProperties(method);
            AddMediaResourceProperties(method, true);
            AddNamedMediaResourceProperties(method, true);
        }
        /// <summary>
        /// Same shape as Load, but the media and named-resource properties are added without
        /// content.
        /// </summary>
        private void AddMethodLoadWithoutContent()
        {
            Method method = new Method();
            method.Type = MethodType.Read;
            method.Name = "LoadWithoutContent";
            method.MetaData.DisplayName = Properties.Resources.Load_Without_Content_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            AddRequiredProperties(method);
            AddReturnProperties(method);
            AddMediaResourceProperties(method, false);
            AddNamedMediaResourceProperties(method, false);
        }
        /// <summary>
        /// Takes the given input names as a ToList snapshot, so inputProperties must not be null.
        /// It returns one property of the array form of the complex type, not one property per
        /// field. Unlike the other methods, no endpoint method type is added here.
        /// </summary>
        private void AddMethodReadToSerializedItem(IEnumerable<string> inputProperties)
        {
            Method method = new Method();
            method.Type = MethodType.Read;
            method.Name = "ReadToSerializedItem";
            method.MetaData.DisplayName = Common.Properties.Resources.ReadToSerializedItem_Method_DisplayName;
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            method.InputProperties = new InputProperties(inputProperties.ToList());
            Type type = _serializableType.GetComplexType().GetArrayType();
            method.AddReturnProperty(_endpointFormatter, type);
        }
        /// <summary>
        /// Update requires the primary keys, then takes every non-navigation, non-file serializable
        /// property as an optional input.
        /// </summary>
        private void AddMethodUpdate()
        {
            Method method = new Method();
            method.Type = MethodType.Update;
            method.Name = "Update";
            method.MetaData.DisplayName = Properties.Resources.Update_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);
            AddRequiredProperties(method);
            IEnumerable<PropertyInfo> properties = _serializableType.GetComplexType()
                .GetSerializableProperties(_endpointFormatter)
                .Where(i => !_odataServiceBroker.ODataConnector.IsODataEntity(i.PropertyType.GetComplexType()) && !i.PropertyType.IsFileType());
            AddInputProperties(method, properties);
            AddMediaResourceProperties(method, true);
            AddNamedMediaResourceProperties(method, true);
        }
        /// <summary>
        /// Collects file-typed properties from all public properties of the complex type, not only
        /// the serializable ones, and hands them to the named-resource helper.
        /// </summary>
        private void AddNamedMediaResourceProperties(Method method, bool withContent = true)
        {
            IEnumerable<PropertyInfo> properties = _serializableType.GetComplexType().GetProperties().Where(i => i.PropertyType.IsFileType());
            NamedResourceHelper.AddNamedMediaResourceProperties(method, _endpointFormatter, properties, withContent);
        }
        /// <summary>
        /// Adds one return property per primary key of the complex type.
        /// </summary>
        private void AddPrimaryKeyReturnProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            IEnumerable<PropertyInfo> primaryKeyProperties = _serializableType.GetComplexType().GetPrimaryKeys();
            foreach (PropertyInfo property in primaryKeyProperties)
            {
                method.AddReturnProperty(_endpointFormatter, property);
            }
        }
        /// <summary>
        /// Adds only those primary keys that also appear in GetValidProperties. Each added key is
        /// put into the method's required list, so a call without it fails validation.
        /// </summary>
        private void AddRequiredProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            IEnumerable<PropertyInfo> properties = _serializableType.GetComplexType().GetValidProperties(_endpointFormatter);
            IEnumerable<PropertyInfo> primaryKeyProperties = _serializableType.GetComplexType().GetPrimaryKeys();
            foreach (PropertyInfo property in primaryKeyProperties)
            {
                if (properties.Contains(property))
                {
                    Property inputProperty = method.AddInputProperty(_endpointFormatter, property);
                    method.Validation.RequiredProperties.Add(inputProperty);
                }
            }
        }
        /// <summary>
        /// Adds scalar return properties, skipping files, entities and collections. removeService
        /// stays true until AddReturnProperty returns a non-null property. If none is added, the
        /// method is removed from the service object, while its insert index stays used.
        /// </summary>
        private void AddReturnProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            IEnumerable<PropertyInfo> properties = _serializableType.GetComplexType().GetSerializableProperties(_endpointFormatter);
            bool removeService = true;
            foreach (PropertyInfo property in properties)
            {
                if (property.PropertyType.IsFileType() || _odataServiceBroker.ODataConnector.IsODataEntity(property.PropertyType) || property.PropertyType.IsValidArrayOrEnumerable())
                {
                    continue;
                }
                Property prop = method.AddReturnProperty(_endpointFormatter, property);
                if (removeService && prop != null)
                {
                    removeService = false;
                }
            }
            if (removeService)
            {
                _serviceObject.Methods.Remove(method);
            }
        }
        /// <summary>
        /// Sets CloseConnections to true, then builds a new entity from the input properties and
        /// adds it to the entity set named by the cached query. The stream helpers then run against
        /// that tracked entity before SaveChanges sends everything in one call.
        /// </summary>
        private void ExecuteCreate()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            object entity = _serviceObject.GetItemInstanceFromInputProperties(_endpointFormatter);
            _dataServiceContext.AddObject(ODataQuery.GetEntitySetName(), entity);

            NamedResourceHelper.PopulateNamedResourceStream(_dataServiceContext, _serviceObject, entity, _endpointFormatter);

            MediaResourceHelper.PopulateMediaResourceStream(_dataServiceContext, _serviceObject, entity);

            // A response that yields no entity is treated as an error, since the return properties
            // could not be filled otherwise.
            object result = _dataServiceContext.SaveChanges().GetEntity();
            if (result == null)
            {
                throw new InvalidDataException(Properties.Resources.Service_Returned_Error_Without_Message);
            }
            else
            {
                // The result table is initialised first and bound last; the returned entity's
                // values are written in between.
                _serviceObject.Properties.InitResultTable();
                _method.PopulatePropertyValues(_endpointFormatter, _method.GetMethodInfoReturnTypeProperty(), result);
                _serviceObject.Properties.BindPropertiesToResultTable();
            }
        }
        /// <summary>
        /// The keys are checked for values before the lookup. A record that is not found returns
        /// quietly with no error, unlike Update.
        /// </summary>
        private void ExecuteDelete()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            _serviceObject.VerifyPrimaryKeyNotNull(_serializableType);
            object entity = LoadEntityInstance();
            if (entity == null)
            {
                return;
            }
            _dataServiceContext.DeleteObject(entity);
            _dataServiceContext.SaveChanges();
        }
        /// <summary>
        /// Loads the source entity by key, queues an AddLink for each supplied collection item and
        /// commits the links in one SaveChanges.
        /// </summary>
        private void ExecuteLinkCreate()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            object entity = LoadEntityInstance();
            ExecuteLinkManagement(entity, LinkType.Create);
            _dataServiceContext.SaveChanges();
        }
        /// <summary>
        /// Same flow as ExecuteLinkCreate, but queues DeleteLink calls.
        /// </summary>
        private void ExecuteLinkDelete()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            object entity = LoadEntityInstance();

            ExecuteLinkManagement(entity, LinkType.Delete);

            _dataServiceContext.SaveChanges();
        }
        /// <summary>
        /// Walks the method's input properties and skips any with no value, no resolved type or a
        /// non-collection type. For each remaining property, the value is deserialized into items.
        /// Every item is attached under the navigation property name and then linked to or unlinked
        /// from the source. The attach comes first because DataServiceContext link calls need both
        /// ends tracked.
        /// </summary>
        private void ExecuteLinkManagement(object source, LinkType linkType)
        {
            foreach (string propertyName in _method.InputProperties)
            {
                Property property = _serviceObject.Properties[propertyName];
                if (property.Value == null)
                {
                    continue;
                }
                Type type = property.GetResolvedType(_endpointFormatter);
                if (type == null)
                {
                    continue;
                }

                if (!type.IsArrayOrEnumerable())
                {
                    continue;
                }
                var items = type.GetDeserializedItem(_endpointFormatter, property.Value) as IEnumerable;
                string navigationProperty = property.GetPropertyInfoName();
                foreach (object item in items)
                {
                    _dataServiceContext.AttachTo(navigationProperty, item);
                    if (linkType == LinkType.Create)
                    {
                        _dataServiceContext.AddLink(source, navigationProperty, item);
                    }
                    else if (linkType == LinkType.Delete)
                    {
                        _dataServiceContext.DeleteLink(source, navigationProperty, item);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the other Execute* methods, this sets CloseConnections to false. Many-side
        /// foreign-key filters are applied to the base query before it is narrowed to the requested
        /// type.
        /// </summary>
        private void ExecuteList()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = false;
            IODataQuery query = ODataQuery;
            query.FilterOnManyToAnotherRelationships(_method, _endpointFormatter);

            // The query is narrowed to _serializableType when it differs from BaseEntityType. It
            // is also narrowed when it equals BaseEntityType but not that type's CLR base.
            if (!(_serializableType.Equals(BaseEntityType)))
            {
                query = query.CreateNewQueryOfType(_serializableType);
            }
            else if ((_serializableType.Equals(BaseEntityType) && !(_serializableType.Equals(BaseEntityType.BaseType))))
            {
                query = query.CreateNewQueryOfType(_serializableType);
            }

            // Builds the filter for the one-side foreign-key inputs; the flag also brings in
            // inputs that were copied from return properties.
            string oneToManyFilter = _serviceObject.GetOneToAnotherRelationshipFilter(_endpointFormatter, _odataServiceBroker.ODataConnector.ODataConnectorSettings.AddInputPropsFromReturn);

            Property customPropertyContainer = CustomPropertyTypeHelper.GetCustomProperty(_serviceObject, CustomPropertyType.QueryOptions);
            string queryOptionAsString = _odataServiceBroker.ServicePackage.GetPagingQueryOptions(_odataServiceBroker.ExcludeParameters);

            // Merges three option strings into one dictionary: the relationship filter, the value
            // of the custom QueryOptions property and the paging options from the service package.
            Dictionary<string, string> queryOptions = QueryOptionsHelper.MergeQueryOptions(new[] { oneToManyFilter, customPropertyContainer.GetStringValue(), queryOptionAsString });
            query.AddQueryOptions(queryOptions);
            // Runs the query and writes all returned entities as rows of the result table.
            _serviceObject.PopulateResultTable(query.GetAllResults(), _odataServiceBroker.ODataConnector, _endpointFormatter);

            // The total count is requested only when the package asks for it, and stored only when
            // the server sent one.
            if (_odataServiceBroker.ServicePackage.IncludeTotalRecordCount)
            {
                long? totalCount = query.GetTotalCount();
                if (totalCount.HasValue)
                {
                    _odataServiceBroker.TotalRecordCount = (int)totalCount;
                }
            }
        }
        /// <summary>
        /// The keys are checked first. A missing record returns before the result table is
        /// initialised, so no row is produced. load is true only for "Load", so LoadWithoutContent
        /// fills media and named-resource properties without their content.
        /// </summary>
        private void ExecuteLoad()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            _serviceObject.VerifyPrimaryKeyNotNull(_serializableType);
            object entity = LoadEntityInstance();
            if (entity == null)
            {
                return;
            }

            _serviceObject.Properties.InitResultTable();
            _method.PopulatePropertyValues(_endpointFormatter, _method.GetMethodInfoReturnTypeProperty(), entity);
            bool load = false;
            if (_method.Name == "Load")
            {
                load = true;
            }
            MediaResourceHelper.PopulateMediaStreamProperty(_method, _endpointFormatter, _odataServiceBroker.ODataConnector, entity, load);
            NamedResourceHelper.PopulateNamedResourceProperties(_method, _endpointFormatter, _odataServiceBroker.ODataConnector, entity, load);
            _serviceObject.Properties.BindPropertiesToResultTable();
        }
        /// <summary>
        /// Unlike Delete, a missing record throws here. Input values are merged onto the loaded
        /// entity, which is then marked as modified. Streams are queued before one SaveChanges
        /// sends them.
        /// </summary>
        private void ExecuteUpdate()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            _serviceObject.VerifyPrimaryKeyNotNull(_serializableType);
            object entity = LoadEntityInstance();
            if (entity == null)
            {
                throw new Exception(Properties.Resources.Error_ODataRecordNotFound);
            }

            _serviceObject.MergeEntity(_endpointFormatter, entity);
            _dataServiceContext.UpdateObject(entity);

            NamedResourceHelper.PopulateNamedResourceStream(_dataServiceContext, _serviceObject, entity, _endpointFormatter);

            MediaResourceHelper.PopulateMediaResourceStream(_dataServiceContext, _serviceObject, entity);

            _dataServiceContext.SaveChanges();
        }
        /// <summary>
        /// Adds an equality condition for each primary-key property that has a formatted value, so
        /// a key with no value adds no condition. Example: key Id set to 5 calls Where("Id", 5).
        /// The query is then narrowed to the requested type by the same rule as ExecuteList, and a
        /// single result is returned.
        /// </summary>
        private object LoadEntityInstance()
        {
            IODataQuery query = ODataQuery;
            IEnumerable<Property> primaryKeys = _serviceObject.GetPrimaryKeyProperties(_serializableType);
            foreach (Property property in primaryKeys)
            {
                object value = property.GetFormattedValue();
                if (value != null)
                {
                    query.Where(property.Name, value);
                }
            }
            // Same narrowing rule as ExecuteList: apply CreateNewQueryOfType when the type differs
            // from BaseEntityType, or when it equals it but not its CLR base.
            if (_serializableType != BaseEntityType)
            {
                query = query.CreateNewQueryOfType(_serializableType);
            }
            else if (_serializableType.Equals(BaseEntityType) && !(_serializableType.Equals(BaseEntityType.BaseType)))
            {
                query = query.CreateNewQueryOfType(_serializableType);
            }
            return query.GetSingleResult();
        }
    }
}
