/*
 * Builds SmartObject service object definitions for one OData entity type and later runs those
 * methods against a WCF Data Services DataServiceContext. AddODataEntity resolves the entity's CLR
 * type, registers a service object, records the entity set's base type in metadata, and inserts
 * the Create, Update, Delete, Load, List, serialized-item and link methods in a fixed order.
 * ExecuteEntityMethod takes a configured Method, restores the service object and CLR type from it,
 * and dispatches by method name. Single-entity operations load or queue entities in the context
 * and call SaveChanges, while the list operations build a filtered query and fill the result
 * table. The lazily cached base type and query both read _serviceObject, so it must be set before
 * either is touched.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Enums;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
    /// <summary>
    /// Holds state for one entity at a time; _serviceObject, _serializableType and _method keep
    /// whatever the last call to AddODataEntity or ExecuteEntityMethod assigned.
    /// </summary>
    internal class ODataEntityServiceObject
    {
        private readonly DataServiceContext _dataServiceContext;
        private readonly IEndpointFormatter _endpointFormatter;

        private readonly Broker _odataServiceBroker;
        /// <summary>
        /// Cache behind BaseEntityType; stays null until that property is first read, then keeps
        /// its value for the life of the instance.
        /// </summary>
        private Type _entityType;

        // Used for execute methods.
        private Method _method;

        // Used for setting methods' order
        private int _methodInsertCount;

        /// <summary>
        /// Cache behind ODataQuery; created on first use and returned as the same object on every
        /// later read.
        /// </summary>
        private IODataQuery _odataQuery;

        /// <summary>
        /// CLR type of the entity this service object maps, which may be a type derived from the
        /// entity set's base type.
        /// </summary>
        private Type _serializableType;
        private ServiceObject _serviceObject;

        /// <summary>
        /// Only stores its arguments; no service object exists until AddODataEntity or
        /// ExecuteEntityMethod assigns one.
        /// </summary>
        internal ODataEntityServiceObject(Broker odataServiceBroker, DataServiceContext dataServiceContext)
        {
            _odataServiceBroker = odataServiceBroker;
            _endpointFormatter = odataServiceBroker.EndpointFormatter;
            _dataServiceContext = dataServiceContext;
        }

        #region Helper Properties

        /// <summary>
        /// Gets the base entity type tha maps to the Entity Set.
        /// </summary>
        /// <value>
        /// The type of the base entity.
        /// </value>
        private Type BaseEntityType
        {
            get
            {
                // Resolved once, so _serviceObject must already be assigned when this is first
                // read.
                if (_entityType == null)
                {
                    // Reads the base type that AddODataEntity stored in the service object
                    // metadata, so execution can recover it from the method's service object
                    // alone.
                    _entityType = _serviceObject.MetaData.GetResolvedBaseType(_odataServiceBroker.EndpointFormatter);
                }
                return _entityType;
            }
        }

        private IODataQuery ODataQuery
        {
            get
            {
                if (_odataQuery == null)
                {
                    // The query is rooted at the base type because the entity set is defined for
                    // it; derived types are narrowed later with CreateNewQueryOfType.
                    _odataQuery = _odataServiceBroker.ODataConnector.CreateQuery(BaseEntityType);
                }
                return _odataQuery;
            }
        }

        #endregion 

        #region Add ServiceObject and Methods

        internal ServiceObject AddODataEntity(Microsoft.Data.Edm.IEdmSchemaElement schemaElement, SerializationServiceObject serializationObject)
        {
            // When the schema element has no matching type in the formatter's assembly, no service
            // object is created and the caller receives null.
            _serializableType = schemaElement.GetResolvedTypeFromAssembly(_endpointFormatter.Assembly);
            if (_serializableType == null)
            {
                return null;
            }

            _serviceObject = serializationObject.AddServiceObject(_odataServiceBroker.Service, _serializableType, _odataServiceBroker.Service.GetEntitiesFolder());

            // Navigation (entity-typed) properties are removed from the serialization methods that
            // AddServiceObject created.
            _serviceObject.RemoveEntityPropertiesFromSerializationMethods(_odataServiceBroker.ODataConnector, _endpointFormatter);
            // Stored so BaseEntityType can be resolved later during execution, when only the
            // method's service object is available.
            _serviceObject.MetaData.AddResolvedBaseType(_endpointFormatter, _serializableType.GetEntityBaseType(_odataServiceBroker.ODataConnector));

            // Each Add call inserts at the running _methodInsertCount, so the methods appear in
            // call order: Create, Update, Delete, LoadWithoutContent (media only), Load,
            // ListWithoutContent (media only), List, ListToSerializedItem, ReadToSerializedItem,
            // CreateLink, DeleteLink.
            AddMethodCreate();
            AddMethodUpdate();
            AddMethodDelete();

            // Load and List methods do not add properties from returned object
            // We need add them from other methods
            var containsMediaResource = _serializableType.IsMediaOrNamedResourceType();
            if (containsMediaResource)
            {
                AddMethodLoadWithoutContent();
            }
            AddMethodLoad();

            // Stays null for entities without media or named resources, letting List compute its
            // own inputs.
            IEnumerable<string> inputPropertiesForAdditionalMethodsIfNeeded = null;
            if (containsMediaResource)
            {
                inputPropertiesForAdditionalMethodsIfNeeded = AddMethodListWithoutContent();
            }
            // Without media, List builds its own inputs and returns their names, and those seed
            // the two serialized-item methods; with media, ListWithoutContent's names are copied
            // into List and both serialized-item methods.
            IEnumerable<string> resultList = AddMethodList(inputPropertiesForAdditionalMethodsIfNeeded);
            AddMethodListToSerializedItem(inputPropertiesForAdditionalMethodsIfNeeded ?? resultList);
            AddMethodReadToSerializedItem(inputPropertiesForAdditionalMethodsIfNeeded ?? resultList);

            AddMethodLinkCreate();
            AddMethodLinkDelete();

            // Runs after every method is added, so it sees all properties created along the way,
            // including foreign-key inputs.
            _serviceObject.UpdateEnumerablePropertyNames(_odataServiceBroker.Service, _endpointFormatter);

            return _serviceObject;
        }

        /// <summary>
        /// For one navigation property, adds input properties that let a list be filtered by the
        /// related entity's primary keys.
        /// </summary>
        private void AddForeignKeyToMethod(PropertyInfo entityProperty, Method method)
        {
            // Properties with no complex type are not relationships and add nothing.
            var resolvedType = entityProperty.PropertyType.GetComplexType();
            if (resolvedType == null)
            {
                return;
            }

            // A derived related type is replaced by its entity base type, so the keys used are
            // those of the base type.
            var entityBaseType = resolvedType.GetEntityBaseType(_odataServiceBroker.ODataConnector);
            if (resolvedType != entityBaseType)
            {
                resolvedType = entityBaseType;
            }

            // A collection navigation property takes the many-side path; a single reference takes
            // the one-side path.
            if (entityProperty.PropertyType.IsValidArrayOrEnumerable())
            {
                AddForeignKeyWithManyToAnotherRelationship(method, entityProperty.PropertyType);
            }
            else
            {
                AddForeignKeyWithOneToAnotherRelationship(entityProperty, method, resolvedType);
            }
        }

        /// <summary>
        /// entityType here is the collection type itself; its element type gives the related entity
        /// whose keys become inputs.
        /// </summary>
        private void AddForeignKeyWithManyToAnotherRelationship(Method method, Type entityType)
        {
            var entityConcreteType = entityType.GetArrayOrEnumerableElementType();

            // Find all the Input Parameters that correspond to this relationship
            // e.g. For Category ListByRelationship
            // Find all entityConcreteType that match the _serializableType that need to be added
            // as Inputs to the method
            IEnumerable<PropertyInfo> entityConcreteTypeElements = entityConcreteType.GetProperties()
                .Where(x => (x.PropertyType.GetArrayOrEnumerableElementType() == _serializableType));

            // Only the related entity's properties whose element type is this entity count; when
            // none point back, no inputs are added.
            if (!entityConcreteTypeElements.Any())
            {
                return;
            }

            // Get all the Primary Keys on the Entity
            IEnumerable<PropertyInfo> primaryKeys = entityConcreteType.GetPrimaryKeys();

            // Arrange for each LST going in, add
            // an Input param for each Primary Key
            foreach (var entityConcreteTypeElement in entityConcreteTypeElements)
            {
                foreach (var primaryKeyProperty in primaryKeys)
                {
                    // e.g. ProductsCollection[]/ProductId (Category/Products) [M:M]
                    var builder = new StringBuilder(entityConcreteType.Name);
                    builder.Append(@"[]/");
                    builder.Append(primaryKeyProperty.Name);
                    builder.Append(@" (");
                    builder.Append(entityConcreteType.Name);
                    builder.Append(@"/");
                    builder.Append(entityConcreteTypeElement.Name);
                    builder.Append(@") [M:");
                    builder.Append(entityConcreteTypeElement.PropertyType.IsValidArrayOrEnumerable() ? @"M" : @"1");
                    builder.Append(@"]");
                    string tempName = builder.ToString();
                    string foreignKeyName = FormatText.SystemName(tempName);

                    // An existing property with this system name is reused and only added to the
                    // method if it is not already there, so several list methods share one
                    // property.
                    Property foreignKeyProperty = _serviceObject.GetInputProperty(foreignKeyName);
                    if (foreignKeyProperty != null)
                    {
                        if (!method.InputProperties.Contains(foreignKeyProperty))
                        {
                            method.InputProperties.Add(foreignKeyProperty);
                        }
                    }
                    else
                    {
                        // The new property takes the key's CLR type and keeps the readable text as
                        // its display name.
                        foreignKeyProperty = _serviceObject.AddProperty(_endpointFormatter, primaryKeyProperty.PropertyType, foreignKeyName, tempName);
                        foreignKeyProperty.AddResolvedType(_endpointFormatter, entityType);

                        // The back-reference name and key name are kept in metadata, since the
                        // system name alone does not carry them.
                        foreignKeyProperty.MetaData.AddKeyReference(entityConcreteTypeElement.Name); // e.g. Category/Products
                        foreignKeyProperty.MetaData.AddKeyName(primaryKeyProperty.Name);

                        method.InputProperties.Add(foreignKeyProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one input per primary key of the referenced entity for a single-valued navigation
        /// property.
        /// </summary>
        private void AddForeignKeyWithOneToAnotherRelationship(PropertyInfo entityProperty, Method method, Type entityType)
        {
            IEnumerable<PropertyInfo> entityTypePrimaryKeys = entityType.GetPrimaryKeys();
            foreach (PropertyInfo entityTypePrimaryKeyProperty in entityTypePrimaryKeys)
            {
                // Example: navigation property Category with key CategoryID gives
                // "Category/CategoryID" and the display text "Category/CategoryID [1:1-M]".
                var foreignKeyPropertyName = string.Format(CultureInfo.CurrentCulture, @"{0}/{1}", entityProperty.Name, entityTypePrimaryKeyProperty.Name);
                var tempName = string.Format(CultureInfo.CurrentCulture, @"{0} [1:1-M]", foreignKeyPropertyName);
                string foreignKeyName = FormatText.SystemName(tempName);
                Property foreignKeyProperty = _serviceObject.GetInputProperty(foreignKeyName);
                // The lookup uses the SystemName form, while a new property is named by
                // GetUniquePropertyName from the display text.
                if (foreignKeyProperty == null)
                {
                    foreignKeyName = _serviceObject.GetUniquePropertyName(tempName);
                    foreignKeyProperty = _serviceObject.AddProperty(_endpointFormatter, entityTypePrimaryKeyProperty.PropertyType, foreignKeyName, tempName);

                    foreignKeyProperty.AddResolvedType(_endpointFormatter, entityProperty.PropertyType);
                    // The key reference stores the "Navigation/Key" path for later filtering.
                    foreignKeyProperty.MetaData.AddKeyReference(foreignKeyPropertyName);
                }

                // Checked in both branches so a reused property is never listed twice on one
                // method.
                if (!method.InputProperties.Contains(foreignKeyProperty))
                {
                    method.InputProperties.Add(foreignKeyProperty);
                }
            }
        }

        /// <summary>
        /// Adds each property as an input, skipping file-typed (stream) properties; the null check
        /// guards only the method, not the sequence.
        /// </summary>
        private void AddInputProperties(Method method, IEnumerable<PropertyInfo> properties)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            foreach (PropertyInfo propertyInfo in properties)
            {
                // Will not add stream properties as input in methods other than Create/Update/Delete.
                if (!propertyInfo.PropertyType.IsFileType())
                {
                    method.AddInputProperty(_endpointFormatter, propertyInfo);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the entity type has the stream attribute; withContent is passed
        /// through to the helper.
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
        /// Inputs are the entity's serializable properties minus navigation entities and files;
        /// files come through the media helpers, and the return is the primary keys.
        /// </summary>
        private void AddMethodCreate()
        {
            var method = new Method { Type = MethodType.Create, Name = @"Create" };
            method.MetaData.DisplayName = Resources.Create_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            // Inserted before its properties are added; the counter moves forward on every insert.
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            IEnumerable<PropertyInfo> inputProperties = _serializableType.GetComplexType()
            .GetSerializableProperties(_endpointFormatter)
            .Where(i => !_odataServiceBroker.ODataConnector.IsODataEntity(i.PropertyType.GetComplexType()) &&
            !i.PropertyType.IsFileType());
            AddInputProperties(method, inputProperties);
            AddMediaResourceProperties(method);
            AddNamedMediaResourceProperties(method);
            AddPrimaryKeyReturnProperties(method);
        }

        /// <summary>
        /// Takes only the primary-key inputs that AddRequiredProperties marks as required.
        /// </summary>
        private void AddMethodDelete()
        {
            var method = new Method { Type = MethodType.Delete, Name = @"Delete" };
            method.MetaData.DisplayName = Resources.Delete_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            AddRequiredProperties(method);
        }

        /// <summary>
        /// Inputs are the required keys plus the entity's collection navigation properties, whose
        /// values carry the targets to link.
        /// </summary>
        private void AddMethodLinkCreate()
        {
            var method = new Method { Type = MethodType.Execute, Name = @"CreateLink" };
            method.MetaData.DisplayName = Resources.Create_Link_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            AddRequiredProperties(method);
            PropertyInfo[] entityCollectionPropertyInfos = _serializableType.GetEntityCollectionProperties(_odataServiceBroker.ODataConnector).ToArray();
            // An entity with no collection navigation properties has nothing to link, so the
            // just-inserted method is removed again.
            if (!entityCollectionPropertyInfos.Any())
            {
                _serviceObject.Methods.Remove(method);
                return;
            }
            AddInputProperties(method, entityCollectionPropertyInfos);
        }

        /// <summary>
        /// Same shape as CreateLink; ExecuteLinkManagement decides between adding and deleting
        /// links.
        /// </summary>
        private void AddMethodLinkDelete()
        {
            var method = new Method { Type = MethodType.Execute, Name = @"DeleteLink" };
            method.MetaData.DisplayName = Resources.Delete_Link_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            AddRequiredProperties(method);
            PropertyInfo[] entityCollectionPropertyInfos = _serializableType.GetEntityCollectionProperties(_odataServiceBroker.ODataConnector).ToArray();
            if (!entityCollectionPropertyInfos.Any())
            {
                _serviceObject.Methods.Remove(method);
                return;
            }
            AddInputProperties(method, entityCollectionPropertyInfos);
        }

        private IEnumerable<string> AddMethodList(IEnumerable<string> inputProperties = null)
        {
            return AddMethodListHelper(false, true, @"List", Common.Properties.Resources.List_Method_DisplayName, inputProperties);
        }

        /// <summary>
        /// Shared builder for the three list methods: isToSerializedItem picks the return shape,
        /// withContent is passed to the media helpers, and inputProperties, when given, replaces
        /// the computed inputs.
        /// </summary>
        private IEnumerable<string> AddMethodListHelper(bool isToSerializedItem, bool withContent, string methodName, string methodDisplayName, IEnumerable<string> inputProperties = null)
        {
            var method = new Method { Type = MethodType.List, Name = methodName };
            method.MetaData.DisplayName = methodDisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            // To get more data we have to call the Generic method with type
            if (!isToSerializedItem)
            {
                // AddReturnProperties removes the method again when no scalar return property
                // could be added.
                AddReturnProperties(method);
            }
            else
            {
                // The serialized variant returns the whole complex type as a single property
                // rather than one property per field.
                method.AddReturnProperty(_endpointFormatter, _serializableType.GetComplexType());
            }

            // Add Input Headers to the Method for each Relationship
            if (inputProperties == null && _odataServiceBroker.ODataConnector.ODataConnectorSettings.AddNavigationPropertiesToListMethods)
            {
                foreach (var navigationPropertyInfo in _serializableType.GetEntityProperties(_odataServiceBroker.ODataConnector))
                {
                    AddForeignKeyToMethod(navigationPropertyInfo, method);
                }
            }
            else if (inputProperties != null)
            {
                // Replaces the whole input collection, so copied names include any foreign keys
                // the first list method created.
                method.InputProperties = new InputProperties(inputProperties.ToList());
            }

            // Add message properties as input.
            if (_odataServiceBroker.ODataConnector.ODataConnectorSettings.AddInputPropsFromReturn)
            {
                IEnumerable<PropertyInfo> inputProperties2 = _serializableType.GetComplexType()
                    .GetSerializableProperties(_endpointFormatter)
                    .Where(i => !_odataServiceBroker.ODataConnector.IsODataEntity(i.PropertyType.GetComplexType()) &&
                        !i.PropertyType.IsFileType());
                AddInputProperties(method, inputProperties2);
            }

            AddMediaResourceProperties(method, withContent);
            AddNamedMediaResourceProperties(method, withContent);

            // Returns the method's input property names, which later list methods copy.
            return method.InputProperties;
        }

        private IEnumerable<string> AddMethodListToSerializedItem(IEnumerable<string> inputProperties = null)
        {
            return AddMethodListHelper(true, false, @"ListToSerializedItem",
                Common.Properties.Resources.ListToSerializedItem_Method_DisplayName, inputProperties);
        }

        private IEnumerable<string> AddMethodListWithoutContent(IEnumerable<string> inputProperties = null)
        {
            return AddMethodListHelper(false, false, @"ListWithoutContent",
                Resources.ListWithoutContent_Method_DisplayName, inputProperties);
        }

        /// <summary>
        /// Keys are required inputs; all scalar fields plus media and named-resource properties,
        /// with content, are returned.
        /// </summary>
        private void AddMethodLoad()
        {
            var method = new Method { Type = MethodType.Read, Name = @"Load" };
            method.MetaData.DisplayName = Resources.Load_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            AddRequiredProperties(method);
            AddReturnProperties(method);
            AddMediaResourceProperties(method);
            AddNamedMediaResourceProperties(method);
        }

        /// <summary>
        /// Same as Load except withContent is false, so stream content is not included.
        /// </summary>
        private void AddMethodLoadWithoutContent()
        {
            var method = new Method { Type = MethodType.Read, Name = @"LoadWithoutContent" };
            method.MetaData.DisplayName = Resources.Load_Without_Content_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            AddRequiredProperties(method);
            AddReturnProperties(method);
            AddMediaResourceProperties(method, false);
            AddNamedMediaResourceProperties(method, false);
        }

        /// <summary>
        /// This method is added as a workaround for CRM to have ReadToSerializedItem method no provide input parameters as required.
        /// Otherwise, it would break backward compatibility.
        /// </summary>
        private void AddMethodReadToSerializedItem(IEnumerable<string> inputProperties)
        {
            var method = new Method { Type = MethodType.Read, Name = @"ReadToSerializedItem" };
            method.MetaData.DisplayName = Common.Properties.Resources.ReadToSerializedItem_Method_DisplayName;
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            // The names are copied but no RequiredProperties are set, so none of these inputs is
            // required.
            method.InputProperties = new InputProperties(inputProperties.ToList());
            // Returns an array of the complex type instead of per-field properties.
            Type returnType = _serializableType.GetComplexType().GetArrayType();
            method.AddReturnProperty(_endpointFormatter, returnType);
        }

        /// <summary>
        /// Keys are required inputs, and the same non-entity, non-file fields as Create are
        /// optional inputs.
        /// </summary>
        private void AddMethodUpdate()
        {
            var method = new Method { Type = MethodType.Update, Name = @"Update" };
            method.MetaData.DisplayName = Resources.Update_Method_DisplayName;
            method.AddEndpointMethodType(EndpointMethodType.Method);
            _serviceObject.Methods.Insert(_methodInsertCount++, method);

            AddRequiredProperties(method);

            IEnumerable<PropertyInfo> inputProperties = _serializableType.GetComplexType()
            .GetSerializableProperties(_endpointFormatter)
            .Where(i => !_odataServiceBroker.ODataConnector.IsODataEntity(i.PropertyType.GetComplexType()) &&
            !i.PropertyType.IsFileType());
            AddInputProperties(method, inputProperties);
            AddMediaResourceProperties(method);
            AddNamedMediaResourceProperties(method);
        }

        /// <summary>
        /// Passes all file-typed properties of the complex type to the helper, including an empty
        /// sequence when there are none.
        /// </summary>
        private void AddNamedMediaResourceProperties(Method method, bool withContent = true)
        {
            IEnumerable<PropertyInfo> namedResourcePropertyInfos =
                _serializableType.GetComplexType().GetProperties().Where(i => i.PropertyType.IsFileType());

            NamedResourceHelper.AddNamedMediaResourceProperties(method, _endpointFormatter, namedResourcePropertyInfos,
                withContent);
        }

        /// <summary>
        /// Create returns only the primary keys, so the caller gets the identity assigned by the
        /// service.
        /// </summary>
        private void AddPrimaryKeyReturnProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            IEnumerable<PropertyInfo> primaryKeyPropertyInfos = _serializableType.GetComplexType().GetPrimaryKeys();
            foreach (PropertyInfo propertyInfo in primaryKeyPropertyInfos)
            {
                // This will create a Return Property for the CLR PrimaryKey
                method.AddReturnProperty(_endpointFormatter, propertyInfo);
            }
        }

        /// <summary>
        /// A primary key becomes a required input only if it is also among GetValidProperties;
        /// other keys are skipped.
        /// </summary>
        private void AddRequiredProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // To get all Required params, either to by the Primary Keys or the [Required] Attribute
            // Input Params.
            IEnumerable<PropertyInfo> requiredPropertyInfos = _serializableType.GetComplexType().GetValidProperties(_endpointFormatter);

            // Consider the Primary Key to be required
            foreach (PropertyInfo propertyInfo in _serializableType.GetComplexType().GetPrimaryKeys())
            {
                if (requiredPropertyInfos.Contains(propertyInfo))
                {
                    Property property = method.AddInputProperty(_endpointFormatter, propertyInfo);
                    method.Validation.RequiredProperties.Add(property);
                }
            }
        }

        /// <summary>
        /// Adds a return property for each serializable field that is not a file, an OData entity
        /// or a collection; if none is added, the method is removed from the service object.
        /// </summary>
        private void AddReturnProperties(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            IEnumerable<PropertyInfo> returnPropertyInfos = _serializableType.GetComplexType().GetSerializableProperties(_endpointFormatter);
            bool removeMethod = true;
            foreach (PropertyInfo propertyInfo in returnPropertyInfos)
            {
                if (propertyInfo.PropertyType.IsFileType()) continue;

                if (
                !_odataServiceBroker.ODataConnector.IsODataEntity(propertyInfo.PropertyType) &&
                !propertyInfo.PropertyType.IsValidArrayOrEnumerable())
                {
                    Property property = method.AddReturnProperty(_endpointFormatter, propertyInfo);
                    // A field counts only when AddReturnProperty returns a property, so a null
                    // result does not keep the method.
                    if (removeMethod && property != null)
                    {
                        removeMethod = false;
                    }
                }
            }

            if (removeMethod)
            {
                _serviceObject.Methods.Remove(method);
            }
        }

        #endregion

        #region Execute Methods

        /// <summary>
        /// Unknown method names fall through the switch and do nothing.
        /// </summary>
        internal void ExecuteEntityMethod(Method method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // Instance state is replaced on every call, so the same instance can execute methods
            // of different service objects; the lazily cached base type and query are not reset
            // here.
            _method = method;
            _serviceObject = method.GetServiceObject();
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

                case "List":
                case "ListToSerializedItem":
                case "ReadToSerializedItem":
                case "ListWithoutContent":
                    ExecuteList();
                    break;
            }
        }

        private void ExecuteCreate()
        {
            // Every single-entity operation sets this to true; only ExecuteList sets it to false.
            _odataServiceBroker.ODataConnector.CloseConnections = true;

            // Builds a new entity from the method's input property values.
            object entity = _serviceObject.GetItemInstanceFromInputProperties(_endpointFormatter);

            // The entity set name comes from the query built on the base type.
            _dataServiceContext.AddObject(ODataQuery.GetEntitySetName(), entity);
            // Stream content is attached after AddObject, so the context already tracks the entity
            // when SaveChanges runs.
            MediaResourceHelper.PopulateMediaResourceStream(_dataServiceContext, _serviceObject, entity);
            NamedResourceHelper.PopulateNamedResourceStream(_dataServiceContext, _serviceObject, entity, _endpointFormatter);

            var response = _dataServiceContext.SaveChanges();

            // A save that returns no entity is treated as an error with a generic message.
            object returnEntity = response.GetEntity();
            if (returnEntity == null)
            {
                throw new InvalidDataException(Resources.Service_Returned_Error_Without_Message);
            }

            // The result table is initialised, filled from the returned entity, then bound;
            // binding before filling would publish empty values.
            _serviceObject.Properties.InitResultTable();
            _method.PopulatePropertyValues(_endpointFormatter, _method.GetMethodInfoReturnTypeProperty(), returnEntity);
            _serviceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// A key that matches no entity leaves nothing to delete and completes without an error.
        /// </summary>
        private void ExecuteDelete()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            _serviceObject.VerifyPrimaryKeyNotNull(_serializableType);

            object entity = LoadEntityInstance();
            if (entity != null)
            {
                _dataServiceContext.DeleteObject(entity);
                _dataServiceContext.SaveChanges();
            }
        }

        /// <summary>
        /// Loads the source entity by key, queues one link per target in every collection input,
        /// then sends them all in one SaveChanges.
        /// </summary>
        private void ExecuteLinkCreate()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;

            var source = LoadEntityInstance();

            ExecuteLinkManagement(source, LinkType.Create);

            _dataServiceContext.SaveChanges();
        }

        private void ExecuteLinkDelete()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;

            var source = LoadEntityInstance();

            ExecuteLinkManagement(source, LinkType.Delete);

            _dataServiceContext.SaveChanges();
        }

        /// <summary>
        /// Walks the method's inputs, skipping null values and any property whose resolved type is
        /// not a collection, so key inputs add no links.
        /// </summary>
        private void ExecuteLinkManagement(object source, LinkType linkType)
        {
            foreach (string inputPropertyName in _method.InputProperties)
            {
                Property property = _serviceObject.Properties[inputPropertyName];
                if (property.Value == null)
                {
                    continue;
                }

                Type propertyType = property.GetResolvedType(_endpointFormatter);
                if (propertyType == null || !propertyType.IsArrayOrEnumerable())
                {
                    continue;
                }

                // The input value is deserialized into a collection of target entities of the
                // navigation property's element type.
                var entityCollection = propertyType.GetDeserializedItem(_endpointFormatter, property.Value) as System.Collections.IEnumerable;
                string linkPropertyName = property.GetPropertyInfoName();
                foreach (object target in entityCollection)
                {
                    // Each target is attached before AddLink or DeleteLink so the context tracks
                    // it as an existing entity.
                    _dataServiceContext.AttachTo(linkPropertyName, target);
                    switch (linkType)
                    {
                        case LinkType.Create:
                            _dataServiceContext.AddLink(source, linkPropertyName, target);
                            break;
                        case LinkType.Delete:
                            _dataServiceContext.DeleteLink(source, linkPropertyName, target);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the list query, fills the result table and, when asked, records the total record
        /// count on the broker.
        /// </summary>
        private void ExecuteList()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = false;

            IODataQuery oDataQuery = ODataQuery;
            // Many-side foreign-key inputs are applied to the base query before it is narrowed to
            // a derived type.
            oDataQuery.FilterOnManyToAnotherRelationships(_method, _endpointFormatter);

            if (_serializableType != BaseEntityType)
            {
                oDataQuery = oDataQuery.CreateNewQueryOfType(_serializableType);
            }

            // Get One-To-Another Filter
            string oneToAnotherFilter = _serviceObject.GetOneToAnotherRelationshipFilter(_endpointFormatter, _odataServiceBroker.ODataConnector.ODataConnectorSettings.AddInputPropsFromReturn);
            // Three option sources are merged: the one-side relationship filter, the value of the
            // service object's custom QueryOptions property, and the package's paging options.
            Property customPropertyType = CustomPropertyTypeHelper.GetCustomProperty(_serviceObject, CustomPropertyType.QueryOptions);
            string pagingOptions = _odataServiceBroker.ServicePackage.GetPagingQueryOptions(_odataServiceBroker.ExcludeParameters);
            var queryOptions = QueryOptionsHelper.MergeQueryOptions(oneToAnotherFilter, customPropertyType.GetStringValue(), pagingOptions);

            oDataQuery.AddQueryOptions(queryOptions);

            _serviceObject.PopulateResultTable(oDataQuery.GetAllResults(), _odataServiceBroker.ODataConnector, _endpointFormatter);
            if (_odataServiceBroker.ServicePackage.IncludeTotalRecordCount)
            {
                // Special handling for List with the Total Record Count
                long? totalRecordCount = oDataQuery.GetTotalCount();
                if (totalRecordCount != null)
                {
                    // The count is stored as an int; a null count leaves the broker's value
                    // unchanged.
                    _odataServiceBroker.TotalRecordCount = (int)totalRecordCount.Value;
                }
            }
        }

        /// <summary>
        /// A missing entity leaves the result table uninitialised, so the call returns no row.
        /// </summary>
        private void ExecuteLoad()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            _serviceObject.VerifyPrimaryKeyNotNull(_serializableType);
            object entity = LoadEntityInstance();
            if (entity != null)
            {
                _serviceObject.Properties.InitResultTable();

                _method.PopulatePropertyValues(_endpointFormatter, _method.GetMethodInfoReturnTypeProperty(), entity);

                // Add Media Resource
                bool isLoadMethod = false;
                // isLoadMethod is true only for Load, so both helpers can tell Load from
                // LoadWithoutContent.
                if (_method.Name == "Load")
                {
                    isLoadMethod = true;
                }
                MediaResourceHelper.PopulateMediaStreamProperty(_method, _endpointFormatter, _odataServiceBroker.ODataConnector, entity, isLoadMethod);

                // Add Named Resource
                NamedResourceHelper.PopulateNamedResourceProperties(_method, _endpointFormatter, _odataServiceBroker.ODataConnector, entity, isLoadMethod);

                _serviceObject.Properties.BindPropertiesToResultTable();
            }
        }

        /// <summary>
        /// Unlike Delete, a missing entity raises an error.
        /// </summary>
        private void ExecuteUpdate()
        {
            _odataServiceBroker.ODataConnector.CloseConnections = true;
            _serviceObject.VerifyPrimaryKeyNotNull(_serializableType);

            object entity = LoadEntityInstance();
            if (entity == null)
            {
                throw new Exception(Resources.Error_ODataRecordNotFound);
            }

            // Input values are merged into the loaded entity and it is then marked modified, so
            // only what was loaded plus the inputs is sent.
            _serviceObject.MergeEntity(_endpointFormatter, entity);
            _dataServiceContext.UpdateObject(entity);

            MediaResourceHelper.PopulateMediaResourceStream(_dataServiceContext, _serviceObject, entity);
            NamedResourceHelper.PopulateNamedResourceStream(_dataServiceContext, _serviceObject, entity, _endpointFormatter);

            _dataServiceContext.SaveChanges();
        }

        /// <summary>
        /// Adds one Where clause per primary-key property with a non-null formatted value, narrows
        /// to the derived type when needed, and returns a single result.
        /// </summary>
        private object LoadEntityInstance()
        {
            IODataQuery oDataQuery = ODataQuery;
            foreach (Property primaryKeyProperty in _serviceObject.GetPrimaryKeyProperties(_serializableType))
            {
                object primaryKeyValue = primaryKeyProperty.GetFormattedValue();
                if (primaryKeyValue != null)
                {
                    // Null keys are skipped here; Delete, Load and Update call
                    // VerifyPrimaryKeyNotNull first, while the link operations do not.
                    oDataQuery.Where(primaryKeyProperty.Name, primaryKeyValue);
                }
            }

            // Narrowing comes after the key filters so the filters are applied to the base query.
            if (_serializableType != BaseEntityType)
            {
                oDataQuery = oDataQuery.CreateNewQueryOfType(_serializableType);
            }

            return oDataQuery.GetSingleResult();
        }

        #endregion
    }
}
