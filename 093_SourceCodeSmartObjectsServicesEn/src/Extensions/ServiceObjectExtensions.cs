namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Microsoft.OData.Client;
    using Newtonsoft.Json.Linq;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Filters;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
    using SourceCode.SmartObjects.Services.Service.Filters;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    /// <summary>
    /// Service Object Extensions
    /// </summary>
    internal static class ServiceObjectExtensions
    {
        /// <summary>
        /// Adds the file property.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="resolvedType">The serializable type.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>Property</returns>
        internal static FileProperty AddFileProperty(this ServiceObject serviceObject, Type resolvedType, string name, string displayName, IEndpointFormatter endpointFormatter)
        {
            var fileProperty = new FileProperty();
            fileProperty.Name = FormatText.SystemName(name);
            fileProperty.MetaData.DisplayName = displayName;
            fileProperty.SoType = SoType.File; // The serializable file
            fileProperty.AddResolvedType(endpointFormatter, resolvedType);
            serviceObject.Properties.Create(fileProperty);
            return fileProperty;
        }

        /// <summary>
        /// Adds the hyperlink property.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="resolvedType">The serializable type.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>Property</returns>
        internal static Property AddHyperlinkProperty(this ServiceObject serviceObject, Type resolvedType, string name, string displayName, IEndpointFormatter endpointFormatter)
        {
            var property = new Property();
            property.Name = FormatText.SystemName(name);
            property.MetaData.DisplayName = displayName;
            property.SoType = SoType.Text; // The serializable Media Resource Uri
            property.AddResolvedType(endpointFormatter, resolvedType);
            serviceObject.Properties.Create(property);
            return property;
        }

        /// <summary>
        /// Gets the body operation parameters.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="method">The method.</param>
        /// <returns></returns>
        internal static BodyOperationParameter[] GetBodyOperationParameters(this ServiceObject serviceObject, Method method)
        {
            // Only properties with no key name that are inputs of this method take part; key-named
            // properties are left out of the body.
            var serializableParameters = serviceObject.Properties.Where(x => string.IsNullOrEmpty(x.MetaData.GetKeyName()) && method.InputProperties.Contains(x));
            var bop = new List<BodyOperationParameter>();

            foreach (var serializableParameter in serializableParameters)
            {
                var value = serializableParameter.GetFormattedValue();

                // Only populated properties are passed on
                if (value == null)
                {
                    // The property is not populated, check to see its required
                    if (method.Validation.RequiredProperties.Contains(serializableParameter))
                    {
                        // The property is required, but is not populated: Throw
                        throw new InvalidOperationException(Resources.AllRequiredPropertiesMustBePopulated);
                    }
                }
                else
                {
                    // Populated: Add to list
                    bop.Add(new BodyOperationParameter(serializableParameter.MetaData.DisplayName, value));
                }
            }

            return bop.ToArray();
        }

        /// <summary>
        /// Gets the input property.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        internal static Property GetInputProperty(this ServiceObject serviceObject, string name)
        {
            // The first method that lists the name as an input returns the property; null means no
            // method uses it as an input, even if a property of that name exists.
            foreach (var smoMethod in serviceObject.Methods)
            {
                if (smoMethod.InputProperties.Contains(name))
                {
                    return serviceObject.Properties[name];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the item instance from input properties.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>The intance object</returns>
        internal static object GetItemInstanceFromInputProperties(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter)
        {
            var serializableType = serviceObject.GetResolvedType(endpointFormatter);
            var instance = serviceObject.GetDeserializedInstance(endpointFormatter, serializableType);

            // Ensure Decimal Precision < 19: sum(p & s) does not exceed 19
            var decimals = from x in instance.GetType().GetProperties()
                           where x.PropertyType == typeof(decimal)
                           select x;
            foreach (var d in decimals)
            {
                var v = d.GetValue(instance);

                // Only decimal precision is important when setting the value
                var info = DecimalHelper.GetDecimalInfo((decimal)v);
                // The check is on the digits before the decimal point: precision minus scale. For
                // 12345.678, precision 8 and scale 3 give 5 integer digits, well inside the limit;
                // only a value with more than 19 integer digits throws.
                if (info.Precision - info.Scale > 19)
                {
                    // s and p are not important as they do not exceed allowable
                    throw new OverflowException($"{Resources.DecimalValueOutOfRange} {d.Name} ({(decimal)v})");
                }
            }

            return instance;
        }

        /// <summary>
        /// Gets the type of the o data service object.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <returns></returns>
        internal static ODataServiceObjectType? GetODataServiceObjectType(this ServiceObject serviceObject)
        {
            // Any missing piece, a null object, null metadata or no type-name entry, gives null
            // rather than an exception.
            if (serviceObject == null || serviceObject.MetaData == null || !serviceObject.MetaData.ServiceProperties.Contains("ODataServiceObjectTypeName"))
            {
                return null;
            }

            // An entry whose text does not parse as an ODataServiceObjectType also gives null.
            if (Enum.TryParse(serviceObject.MetaData.ServiceProperties["ODataServiceObjectTypeName"].ToString(), out ODataServiceObjectType result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the one to another relationship filter.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="addInputPropsFromReturn">Add the return properties to the filter</param>
        /// <returns>The OData filter</returns>
        internal static string GetOneToAnotherRelationshipFilter(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, bool addInputPropsFromReturn = false)
        {
            // Service object has 1 Method and can have many Properties
            var method = serviceObject.Methods[0]; // For an OdataEntity Relationship serviceObject, there is only one method

            // As the serviceobject relationship filters do not support custom filters, the Filters cannot be applied to other serviceobject relationship properties
            // As such custom filters are removed from the serviceObject method and applied to the OData SO directly
            FilterExp customLogicalFilterExp = null;
            if (!string.IsNullOrEmpty(method.Filter))
            {
                var customFilter = new ODataFilter(method.Filter);
                customLogicalFilterExp = customFilter.LogicalFilterExp;
                // Clearing the filter changes the method itself, so a second call on the same
                // service object no longer sees the custom filter; it lives only in the returned
                // string.
                method.Filter = null;
            }

            var inputProperties = method.GetEntityInputProperties();
            foreach (var serializableProperty in inputProperties)
            {
                var serializableType = serializableProperty.GetResolvedType(endpointFormatter);
                // Collection-valued inputs cannot be expressed as a single equality, so they never
                // reach the filter.
                if (serializableType.IsValidArrayOrEnumerable())
                {
                    // Array or enumerable values are not added to the filter
                    continue;
                }

                var value = serializableProperty.GetFormattedValue();
                // A null formatted value means the input was not supplied, and it adds no
                // condition.
                if (value != null)
                {
                    PropertyExp propCondition;

                    // The key reference is used whenever one exists, and also whenever return
                    // properties are not being added; the display name is used only for non-key
                    // properties when addInputPropsFromReturn is true.
                    if (serializableProperty.MetaData.GetKeyReference() != null || !addInputPropsFromReturn)
                    {
                        propCondition = new PropertyExp(serializableProperty.MetaData.GetKeyReference());
                    }
                    else
                    {
                        propCondition = new PropertyExp(serializableProperty.MetaData.DisplayName);
                    }

                    // ValueExp is created through Activator with nonPublic set to true, so a
                    // non-public parameterless constructor can be used here.
                    var valueCondition = Activator.CreateInstance(typeof(ValueExp), true) as ValueExp;
                    valueCondition.Value = value;
                    valueCondition.SoType = serializableProperty.SoType;

                    var comparison = new Equals(propCondition, valueCondition);
                    // The first comparison starts the expression; each later one is wrapped as
                    // And(previous, next), so a custom filter followed by inputs A and B becomes
                    // ((custom and A) and B).
                    if (customLogicalFilterExp == null)
                    {
                        customLogicalFilterExp = comparison;
                    }
                    else
                    {
                        customLogicalFilterExp = new And(customLogicalFilterExp as LogicalFilterExp, comparison);
                    }
                }
            }

            // When no custom filter and no populated scalar input exist, the expression stays
            // null; an empty serialized filter makes the method return null rather than a bare
            // "$filter=".
            var serializedFilter = new ODataFilter(customLogicalFilterExp).ToString();
            if (!string.IsNullOrEmpty(serializedFilter))
            {
                return "$filter=" + serializedFilter.ToString();
            }

            return null;
        }

        /// <summary>
        /// Gets the primary key properties.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="entityType">The entity type.</param>
        /// <returns></returns>
        internal static IEnumerable<Property> GetPrimaryKeyProperties(this ServiceObject serviceObject, Type entityType)
        {
            // Check the type for primary keys
            var primaryKeys = entityType.GetPrimaryKeys();

            // A type with no primary keys yields nothing, so callers such as the key check below
            // pass without error.
            if (primaryKeys != null)
            {
                foreach (var key in primaryKeys)
                {
                    // Keys are matched by exact, case-sensitive system name; a key with no
                    // matching property is skipped silently.
                    var property = serviceObject.Properties.FirstOrDefault(x => x.Name == key.Name);
                    if (property != null)
                    {
                        yield return property;
                    }
                }
            }
        }

        internal static Dictionary<string, PropertyInfoExtension> GetPropertyInfoLookupTable(this ServiceObject serviceObject, Type resultType)
        {
            var lookupTable = new Dictionary<string, PropertyInfoExtension>();
            // Cache all return properties and types
            foreach (var returnProperty in serviceObject.Methods[0].ReturnProperties)
            {
                PropertyInfo propertyInfo;
                var sp = serviceObject.Properties[returnProperty];

                // Get the cached name. If null it is not important which means we are returning all properties in return type
                if (!string.IsNullOrEmpty(sp.GetPropertyInfoName()))
                {
                    propertyInfo = resultType.GetProperty(sp.GetPropertyInfoName());
                    if (propertyInfo != null)
                    {
                        var pie = new PropertyInfoExtension
                        {
                            IsNonEntityComplexProperty = !EdmMappings.Mappings.Where(x => x.Value == propertyInfo.PropertyType.GetUnderlyingType()).Any()
                        };
                        pie.PropertyInfo = propertyInfo;
                        lookupTable.Add(sp.Name, pie);
                    }
                }
            }

            return lookupTable;
        }

        /// <summary>
        /// Since all PascalCased OData input properties are camelCased, creating a new PascalCased property makes sure the SmartObject service still functions
        /// If your service object contains a list of Product, this will add productCollection or products (If no collection) - THIS DOES NOT APPLY TO METHOD INPUT/OUTPUT PARAMETERS
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        internal static string GetUniquePropertyName(this ServiceObject serviceObject, string name)
        {
            name = FormatText.SystemName(name);
            int i = 1;
            string newName = name;

            // Both queries are lazy and capture newName, so each pass of the loop below re-runs
            // them against the latest candidate instead of the original name.
            var serviceObjectProperties = serviceObject.Properties.OfType<Property>().Where(p => string.Compare(p.Name, newName, StringComparison.OrdinalIgnoreCase) == 0);
            var serviceObjectParameters = serviceObject.Methods.OfType<Method>().SelectMany(m => m.MethodParameters.OfType<MethodParameter>(), (m, p) => new { m, p }).Where(a => string.Compare(a.p.Name, newName, StringComparison.OrdinalIgnoreCase) == 0).Select(a => a.p);
            // Names are compared ignoring case, against both properties and every method
            // parameter. If "Name" and "name_1" are taken, the loop tries "Name_1", finds it
            // taken, and returns "Name_2"; the suffix always builds on the base name, never on the
            // previous candidate.
            while (serviceObjectProperties.Any() || serviceObjectParameters.Any())
            {
                newName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", name, i);
                i++;
            }

            return newName;
        }

        /// <summary>
        /// Merges the entity.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="instance">The instance.</param>
        /// <exception cref="ArgumentNullException">serviceObject
        /// or
        /// endpointFormatter
        /// or
        /// instance</exception>
        internal static void MergeEntity(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, object instance)
        {
            // All three arguments are checked before anything on the instance is changed.
            if (serviceObject == null)
            {
                throw new ArgumentNullException("serviceObject");
            }

            if (endpointFormatter == null)
            {
                throw new ArgumentNullException("endpointFormatter");
            }

            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            // Only the first method's inputs are merged into the instance.
            var method = serviceObject.Methods[0]; // MergeEntity is employed
            var instanceType = instance.GetType();

            foreach (var inputProperty in method.InputProperties)
            {
                var serializableParameter = serviceObject.Properties[inputProperty];

                // Only camelCased first character properties are serializable: Make sure this is the situation
                var instancePropertyName = serializableParameter.GetPropertyInfoName();
                if (!string.IsNullOrEmpty(instancePropertyName))
                {
                    var pi = instanceType.GetProperty(instancePropertyName);
                    // An input with no matching property on the instance type is ignored rather
                    // than treated as an error.
                    if (pi == null)
                    {
                        // The field does not exist on the type
                        continue;
                    }

                    // Clear takes precedence over value: the property is set to null even when a
                    // value was also supplied.
                    if (serializableParameter.IsClear)
                    {
                        // Clear Value to remove Navigation Property
                        pi.SetValue(instance, null, null);
                        continue;
                    }

                    // A null value means "leave unchanged", which is different from the explicit
                    // clear above.
                    if (serializableParameter.Value == null)
                    {
                        // No Value Specified means no change: Skip
                        continue;
                    }

                    // Deserialize Value: Set
                    var formattedValue = serializableParameter.GetFormattedValue();
                    // The value is deserialized to the underlying type, so a nullable target gets
                    // its inner type; if deserialization gives null, the property keeps its
                    // current value.
                    var deserializedObject = pi.PropertyType.GetUnderlyingType().GetDeserializedItem(endpointFormatter, formattedValue);
                    if (deserializedObject == null)
                    {
                        continue;
                    }

                    if (deserializedObject.GetType() == typeof(decimal))
                    {
                        // Only decimal precision is important when setting the value
                        var info = DecimalHelper.GetDecimalInfo((decimal)deserializedObject);
                        // Same rule as for whole instances: precision minus scale counts the
                        // integer digits, and more than 19 of them raises an OverflowException
                        // naming the input property and the value, before anything is written to
                        // the instance.
                        if (info.Precision - info.Scale > 19)
                        {
                            // s and p are not important as they do not exceed allowable
                            throw new OverflowException($"{Resources.DecimalValueOutOfRange} {inputProperty} ({(decimal)deserializedObject})");
                        }
                    }

                    pi.SetValue(instance, deserializedObject, null);
                }
            }
        }

        /// <summary>
        /// Populates the result table.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="allResults">All results.</param>
        /// <param name="odataConnector">The OData connector.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void PopulateListResultTable(this ServiceObject serviceObject, IEnumerable allResults, IODataConnector odataConnector, IEndpointFormatter endpointFormatter)
        {
            // The table is initialised before rows are added, so each call starts from a fresh
            // result layout.
            serviceObject.Properties.InitResultTable();

            var resultTable = serviceObject.Parent.Parent.Parent.ServicePackage.ResultTable;
            // BeginLoadData suspends constraints and index updates while many rows are added;
            // EndLoadData turns them back on after AcceptChanges, which marks every row unchanged.
            resultTable.BeginLoadData();

            var resolvedType = serviceObject.GetResolvedType(endpointFormatter).GetArrayOrEnumerableElementType();
            var lookupTable = GetPropertyInfoLookupTable(serviceObject, resolvedType);

            // Get Resource Properties
            var hyperlinkProperty = MediaResourceHelper.GetMediaResourceProperty(serviceObject, StreamPropertyType.Hyperlink);
            var streamProperty = MediaResourceHelper.GetMediaResourceProperty(serviceObject, StreamPropertyType.Stream);
            var mimeTypeProperty = MediaResourceHelper.GetMediaResourceProperty(serviceObject, StreamPropertyType.MimeType);

            // Get Named Resource Properties
            var namedResourceNames = serviceObject.Properties.Select(p => new { p, r = NamedResourceHelper.GetNamedResourcePropertyInfoName(p) }).Where(a => a.r != null).Select(a => a.r);
            var namedHyperlinkProperties = namedResourceNames.Select(r => new { r, sp = NamedResourceHelper.GetNamedMediaResourceProperty(serviceObject, StreamPropertyType.Hyperlink, r) }).Where(a => a.sp != null).Select(a => a.sp).Distinct().ToArray();
            var namedStreamProperties = namedResourceNames.Select(r => new { r, sp = NamedResourceHelper.GetNamedMediaResourceProperty(serviceObject, StreamPropertyType.Stream, r) }).Where(a => a.sp != null).Select(a => a.sp).Distinct().ToArray();
            var namedMimeTypeProperties = namedResourceNames.Select(r => new { r, sp = NamedResourceHelper.GetNamedMediaResourceProperty(serviceObject, StreamPropertyType.MimeType, r) }).Where(a => a.sp != null).Select(a => a.sp).Distinct().ToArray();

            foreach (var all in allResults)
            {
                var row = resultTable.NewRow();
                foreach (var nvp in lookupTable)
                {
                    var value = nvp.Value.PropertyInfo.GetValue(all);
                    // A null source value leaves the cell as the column default instead of writing
                    // anything.
                    if (value != null)
                    {
                        if (!nvp.Value.IsNonEntityComplexProperty)
                        {
                            row[nvp.Key] = value;
                        }
                        else
                        {
                            // Text Property: Serialize
                            row[nvp.Key] = endpointFormatter.Serialize(value, nvp.Value.PropertyInfo.PropertyType);
                        }
                    }
                }

                // Inject value for Resource Properties
                if (hyperlinkProperty != null)
                {
                    row[hyperlinkProperty.Name] = odataConnector.GetReadStreamUri(all);
                    if (streamProperty != null)
                    {
                        MediaResourceHelper.PopulateMediaResourceStreamColumn(all, streamProperty, mimeTypeProperty, odataConnector, row);
                    }
                }

                // Named Resource Stream Properties
                if (namedHyperlinkProperties.Any())
                {
                    NamedResourceHelper.PopulateNamedResourceHyperlinkColumns(all, namedHyperlinkProperties, row);
                    if (namedStreamProperties.Any())
                    {
                        NamedResourceHelper.PopulateNamedResourceStreamColumns(all, namedStreamProperties, namedMimeTypeProperties, odataConnector, row);
                    }
                }

                resultTable.Rows.Add(row);
            }

            resultTable.AcceptChanges();
            resultTable.EndLoadData();
        }

        /// <summary>
        /// Populates the list to serialized item result table.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="allResults">All results.</param>
        /// <param name="method">The method.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void PopulateListToSerializedItemResultTable(this ServiceObject serviceObject, IEnumerable allResults, Method method, IEndpointFormatter endpointFormatter)
        {
            serviceObject.Properties.InitResultTable();

            var resultTable = serviceObject.Parent.Parent.Parent.ServicePackage.ResultTable;
            resultTable.BeginLoadData();

            var resolvedType = serviceObject.GetResolvedType(endpointFormatter).GetArrayOrEnumerableElementType();
            var returnType = method.GetMethodInfoReturnTypeProperty();

            // Simple element types go into the first column as is; anything else is stored as
            // serialized text, so the table always has one value per result.
            var isSimpleType = resolvedType.IsSimpleType();

            // Method can have many outputs but in the smartbox Read operation, retVal should be the only output parameter
            foreach (var all in allResults)
            {
                var row = resultTable.NewRow();

                // We need to send back the JSON for custom SO packages
                if (isSimpleType)
                {
                    row[0] = all;
                }
                else
                {
                    row[0] = endpointFormatter.Serialize(all, resolvedType);
                }

                resultTable.Rows.Add(row);
            }

            resultTable.AcceptChanges();
            resultTable.EndLoadData();
        }

        /// <summary>
        /// Populates the read to serialized item result table.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="allResults">All results.</param>
        /// <param name="method">The method.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void PopulateReadToSerializedItemResultTable(this ServiceObject serviceObject, IEnumerable allResults, Method method, IEndpointFormatter endpointFormatter)
        {
            serviceObject.Properties.InitResultTable();

            var returnType = method.GetMethodInfoReturnTypeProperty();
            var resolvedType = returnType.GetResolvedType(endpointFormatter).GetArrayOrEnumerableElementType();

            // The results are copied into a typed list and then into an array of the element type,
            // so the serializer receives the exact array type it expects, including an empty array
            // when there are no results.
            var generic = resolvedType.GetListType().CreateInstance() as IList;
            foreach (var all in allResults)
            {
                generic.Add(all);
            }

            var array = Array.CreateInstance(resolvedType, generic.Count);
            generic.CopyTo(array, 0);

            // Method can have many outputs but in the smartbox Read operation, retVal should be the only output parameter
            var serializableItem = resolvedType.GetSerializedItem(endpointFormatter, array);

            // Set the returned internal value
            returnType.Value = serializableItem;

            serviceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Populates the result table.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="allResults">All results.</param>
        /// <param name="odataConnector">The odata connector.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void PopulateResultTable(this ServiceObject serviceObject, IEnumerable allResults, IODataConnector odataConnector, IEndpointFormatter endpointFormatter)
        {
            // Only the first method decides the path; a method that is neither Read nor List
            // leaves the result table untouched.
            var method = serviceObject.Methods[0]; // methodResults array should only have one value as all methods OData structure support one Return Type (or none)
            if (method.Type == MethodType.Read)
            {
                PopulateReadToSerializedItemResultTable(serviceObject, allResults, method, endpointFormatter);
                return;
            }

            if (method.Type == MethodType.List)
            {
                var isComplexType = false;
                // Only the "List" and "ListWithoutContent" methods can take the
                // column-per-property path; every other List method returns serialized items.
                switch (method.Name)
                {
                    case "List":
                    case "ListWithoutContent":
                        isComplexType = serviceObject.GetResolvedType(endpointFormatter).GetArrayOrEnumerableElementType().IsValidComplexType(endpointFormatter);
                        break;
                }

                if (isComplexType)
                {
                    PopulateListResultTable(serviceObject, allResults, odataConnector, endpointFormatter);
                    return;
                }

                PopulateListToSerializedItemResultTable(serviceObject, allResults, method, endpointFormatter);
            }
        }

        /// <summary>
        /// Removes the entity properties from serialization methods.
        /// Used when OData entity exists in the serialization methods
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="odataConnector">The odata connector.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void RemoveEntityPropertiesFromSerializationMethods(this ServiceObject serviceObject, IODataConnector odataConnector, IEndpointFormatter endpointFormatter)
        {
            // A property counts as an entity if either its element type or, when it has no element
            // type, its own type is an OData entity.
            var odataEntitySmartObjectProperties = serviceObject.Properties.Where(x => odataConnector.IsODataEntity(x.GetResolvedType(endpointFormatter).GetArrayOrEnumerableElementType() ?? x.GetResolvedType(endpointFormatter)));
            // With no entity properties the methods are not looked up or changed at all.
            if (!odataEntitySmartObjectProperties.Any())
            {
                return;
            }

            // Each method is looked up once by exact name and may be missing; missing methods are
            // skipped below.
            var serialize = serviceObject.Methods.Where(x => x.Name == "Serialize").FirstOrDefault();
            var serializeItemToArray = serviceObject.Methods.Where(x => x.Name == "SerializeItemToArray").FirstOrDefault();
            var serializeAddItemToArray = serviceObject.Methods.Where(x => x.Name == "SerializeAddItemToArray").FirstOrDefault();
            var deserialize = serviceObject.Methods.Where(x => x.Name == "Deserialize").FirstOrDefault();
            var deserializeTypedArray = serviceObject.Methods.Where(x => x.Name == "DeserializeTypedArray").FirstOrDefault();

            foreach (var odataEntitySmartObjectProperty in odataEntitySmartObjectProperties)
            {
                if (serialize != null)
                {
                    if (serialize.InputProperties.Contains(odataEntitySmartObjectProperty))
                    {
                        serialize.InputProperties.Remove(odataEntitySmartObjectProperty);
                    }
                }

                if (serializeItemToArray != null)
                {
                    if (serializeItemToArray.InputProperties.Contains(odataEntitySmartObjectProperty))
                    {
                        serializeItemToArray.InputProperties.Remove(odataEntitySmartObjectProperty);
                    }
                }

                if (serializeAddItemToArray != null)
                {
                    if (serializeAddItemToArray.InputProperties.Contains(odataEntitySmartObjectProperty))
                    {
                        serializeAddItemToArray.InputProperties.Remove(odataEntitySmartObjectProperty);
                    }
                }

                // The deserialize methods return values rather than take them, so entity
                // properties are removed from their return properties instead of their inputs.
                if (deserialize != null)
                {
                    if (deserialize.ReturnProperties.Contains(odataEntitySmartObjectProperty))
                    {
                        deserialize.ReturnProperties.Remove(odataEntitySmartObjectProperty);
                    }
                }

                if (deserializeTypedArray != null)
                {
                    if (deserializeTypedArray.ReturnProperties.Contains(odataEntitySmartObjectProperty))
                    {
                        deserializeTypedArray.ReturnProperties.Remove(odataEntitySmartObjectProperty);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the enumerable property names.
        /// If a service object property is an entity list but it is named a single entity, renaming the SO property to a list will change the guid/name but maintain functionality
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void UpdateEnumerablePropertyNames(this ServiceObject serviceObject, ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            // A copy of the properties is taken, so the loop is not affected by changes that
            // adding a resolved type may make to the collection.
            foreach (var property in serviceObject.Properties.ToArray())
            {
                var propertyType = property.GetResolvedType(endpointFormatter);
                // Only non-array enumerables such as lists are renamed; plain arrays already carry
                // the array form.
                if (propertyType.IsArrayOrEnumerable() && !propertyType.IsArray)
                {
                    // If the entity name was modified, rename the SO property to indicate it can return many values
                    var serializableName = property.GetPropertyInfoName();
                    if (!string.IsNullOrEmpty(serializableName))
                    {
                        var elementType = propertyType.GetArrayOrEnumerableElementType();
                        if (elementType != null)
                        {
                            // Set the displayname directly because MetaDataExtensions.AddResolvedType modifies the displayname
                            var arrayType = elementType.GetArrayType();
                            property.MetaData.DisplayName = serviceInstance.GetPropertyDisplayName(serializableName, arrayType);
                            property.MetaData.AddResolvedType(endpointFormatter, arrayType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Verifies the primary key is not empty.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="serializableType">Type of the serializable.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal static void VerifyPrimaryKeyNotNull(this ServiceObject serviceObject, Type serializableType)
        {
            var primaryKeyProperties = serviceObject.GetPrimaryKeyProperties(serializableType);
            foreach (var primaryKeyProperty in primaryKeyProperties)
            {
                // The key check stops at the first key with no formatted value and names that
                // property in the exception.
                if (primaryKeyProperty.GetFormattedValue() == null)
                {
                    throw new ArgumentNullException(primaryKeyProperty.Name);
                }
            }
        }
    }
}
