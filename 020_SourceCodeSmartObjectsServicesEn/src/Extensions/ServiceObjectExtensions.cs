/*
 * Extension methods on ServiceObject that move values between SmartObject properties and OData
 * entity instances, build OData $filter query strings, and fill the service package's shared
 * ResultTable from query results. Input values become body parameters, deserialized instances or
 * values merged into an existing entity. When an instance is built or merged, a decimal whose
 * precision minus scale exceeds 19 raises OverflowException. PopulateResultTable routes results by
 * method type and name to one of three population methods, and the list path reads entity values
 * through the reflection map that GetPropertyInfoLookupTable builds. Many of these methods act on
 * Methods[0] only, so the method being executed is expected in first position. Other helpers pick
 * unique property names, remove entity-typed properties from the serialization methods, and add
 * file or hyperlink properties.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.OData.Enums;
using SourceCode.SmartObjects.Services.Endpoints.OData.Filters;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Exceptions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using FilterExp = SourceCode.SmartObjects.Services.Service.Filters.FilterExp;
using And = SourceCode.SmartObjects.Services.Service.Filters.And;
using Property = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property;
using Equals = SourceCode.SmartObjects.Services.Service.Filters.Equals;
using PropertyExp = SourceCode.SmartObjects.Services.Service.Filters.PropertyExp;
using ValueExp = SourceCode.SmartObjects.Services.Service.Filters.ValueExp;
using LogicalFilterExp = SourceCode.SmartObjects.Services.Service.Filters.LogicalFilterExp;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    /// <summary>
    /// Class ServiceObjectExtensions.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "StyleCop doesn't notice the justification is present.")]
    [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Ignoring Unique name result.")]
    internal static class ServiceObjectExtensions
    {
        /// <summary>
        /// Convert to body operation parameters
        /// </summary>
        /// <param name="serviceObject">The service object to convert</param>
        /// <param name="method">Method definition</param>
        /// <returns>The converted service object</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is an internal (not public) method. Validation is done in EnsureValid().")]
        internal static BodyOperationParameter[] GetBodyOperationParameters(this ServiceObject serviceObject, Method method)
        {
            // Only properties without a key name that are also inputs of the given method are
            // selected, so key properties never become body parameters here; the query is deferred
            // and is evaluated by the loop below.
            IEnumerable<Property> properties = from x in serviceObject.Properties where string.IsNullOrEmpty(x.MetaData.GetKeyName()) && method.InputProperties.Contains(x) select x;
            List<BodyOperationParameter> bodyOperationParameters = new List<BodyOperationParameter>();

            foreach (Property property in properties)
            {
                // The formatted value, not the raw Value, is what gets sent; null means the
                // property has nothing to contribute.
                object propertyValue = property.GetFormattedValue();
                if (propertyValue == null)
                {
                    // A null value is an error only when the method's validation lists the
                    // property as required; otherwise the parameter is simply left out of the
                    // body.
                    if (method.Validation.RequiredProperties.Contains(property))
                    {
                        throw new InvalidOperationException(Resources.AllRequiredPropertiesMustBePopulated);
                    }
                    continue;
                }

                // The parameter is named by the display name rather than the system name. An empty
                // selection yields an empty array, never null.
                bodyOperationParameters.Add(new BodyOperationParameter(property.MetaData.DisplayName, propertyValue));
            }

            return bodyOperationParameters.ToArray();
        }

        /// <summary>
        /// Retrives an input property from one of the methods of a service object, based on name.
        /// </summary>
        /// <param name="serviceObject">The service object to search</param>
        /// <param name="name">Name of target property</param>
        /// <returns>Return an input property, if it found; Otherwise null</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in EnsureValid().")]
        internal static Property GetInputProperty(this ServiceObject serviceObject, string name)
        {
            // Methods are searched in order and the first method listing the name as an input
            // decides the result; the returned property is looked up from the object's own
            // Properties by the same name, so it is the same property whichever method matched.
            foreach (Method method in serviceObject.Methods)
            {
                if (method.InputProperties.Contains(name))
                {
                    return serviceObject.Properties[name];
                }
            }

            return null;
        }

        /// <summary>
        /// Retrives an object item instance from property instance of a service object
        /// </summary>
        /// <param name="serviceObject">The service object to operate</param>
        /// <param name="endpointFormatter">The endpoint formatter</param>
        /// <returns>The objects instance retrieved from service object</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in EnsureValid().")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validation is done in EnsureValid().")]
        internal static object GetItemInstanceFromInputProperties(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter)
        {
            // The element type resolved for the service object is used directly as the item type
            // to deserialize the input properties into.
            Type enumarableElementType = serviceObject.GetResolvedType(endpointFormatter);
            Type itemType = enumarableElementType;
            object instance = serviceObject.GetDeserializedInstance(endpointFormatter, itemType);

            // Only public properties whose type is exactly decimal are checked; a decimal?
            // property does not equal typeof(decimal) and is skipped.
            foreach (PropertyInfo i in instance.GetType().GetProperties().Where(x => x.PropertyType == typeof(decimal)))
            {
                object propValue = i.GetValue(instance);
                DecimalHelper.DecimalInfo decimalInfo = DecimalHelper.GetDecimalInfo((decimal)propValue);
                // Precision minus scale is compared with 19, so for example a value with precision
                // 24 and scale 2 gives 22 and throws, while precision 20 and scale 4 gives 16 and
                // passes; the message carries the property name and value.
                if (decimalInfo.Precision - decimalInfo.Scale > 19)
                {
                    throw new OverflowException(new StringBuilder().Append(Resources.DecimalValueOutOfRange).Append(" ").Append(i.Name).Append(" (").Append((decimal)propValue).Append(")").ToString());
                }
            }

            return instance;
        }

        /// <summary>
        /// Gets the type of the o data service object.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <returns>Nullable&lt;ODataServiceObjectType&gt;.</returns>
        internal static ODataServiceObjectType? GetODataServiceObjectType(this ServiceObject serviceObject)
        {
            // Any missing link (null object, null metadata or no ODataServiceObjectTypeName
            // service property) yields null instead of an exception.
            if (serviceObject == null
                || serviceObject.MetaData == null
                || !serviceObject.MetaData.ServiceProperties.Contains("ODataServiceObjectTypeName"))
            {
                return null;
            }

            ODataServiceObjectType objectType;
            // This Enum.TryParse overload is case-sensitive, and a numeric string also parses, so
            // a stored text that matches no member name and is not numeric falls through to null.
            bool parsedSuccessfully = Enum.TryParse(serviceObject.MetaData.ServiceProperties["ODataServiceObjectTypeName"].ToString(), out objectType);
            if (parsedSuccessfully)
            {
                return objectType;
            }

            return null;
        }

        /// <summary>
        /// Constructs a filter expression from the serviceobject's only method, based on the values of the method's input properties.
        /// </summary>
        /// <param name="serviceObject">Service object to operate on</param>
        /// <param name="endpointFormatter">Endpoint formatter</param>
        /// <param name="addInputPropsFromReturn">[OPTIONAL] if true, adds value for the serialized/return property of the method, using the smartobject property display name instead of reference</param>
        /// <returns>A filter expression constructed from the method's input properties.</returns>
        internal static string GetOneToAnotherRelationshipFilter(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, bool addInputPropsFromReturn = false)
        {
            // Only the first method is used; the object is expected to carry exactly the method
            // whose filter is being built.
            Method method = serviceObject.Methods[0];

            FilterExp filterExp = null;

            if (!string.IsNullOrEmpty(method.Filter))
            {
                // An existing method filter becomes the starting expression that the
                // input-property equalities are ANDed onto.
                ODataFilter methodFilter = new ODataFilter(method.Filter);
                filterExp = methodFilter.LogicalFilterExp;
                // Clearing Filter after reading it means a later call on the same method starts
                // without it, so the original filter appears only in the string returned here.
                method.Filter = null;
            }

            // Inputs whose resolved type is an array or enumerable, and inputs with no formatted
            // value, are skipped below, so they add no condition.
            IEnumerable<Property> inputProperties = method.GetEntityInputProperties();

            foreach (Property property in inputProperties)
            {
                if (property.GetResolvedType(endpointFormatter).IsValidArrayOrEnumerable())
                {
                    continue;
                }

                object propVal = property.GetFormattedValue();

                if (propVal == null)
                {
                    continue;
                }

                PropertyExp propExp = null;
                // The key reference is used whenever one exists, and also whenever
                // addInputPropsFromReturn is false, in which case a null reference may be passed
                // to PropertyExp.
                if (property.MetaData.GetKeyReference() != null || !addInputPropsFromReturn)
                {
                    propExp = new PropertyExp(property.MetaData.GetKeyReference());
                }
                else
                {
                    // only happens when getting odata filter and the second SO input property is not mapped. Since the SO input prop doesn't exist in the external system, we must use the return property name
                    propExp = new PropertyExp(property.MetaData.DisplayName);
                }

                // The true argument lets Activator use a non-public parameterless constructor of
                // ValueExp; the SoType is carried along with the value.
                ValueExp valueExp = Activator.CreateInstance(typeof(ValueExp), true) as ValueExp;
                valueExp.Value = propVal;
                valueExp.SoType = property.SoType;

                Equals equals = new Equals(propExp, valueExp);

                // Conditions nest to the left: with an existing filter F and inputs A=1 and B=2
                // the result is And(And(F, A eq 1), B eq 2); without F the first equality becomes
                // the root.
                if (filterExp == null)
                {
                    filterExp = equals;
                }
                else
                {
                    filterExp = new And(filterExp as LogicalFilterExp, equals);
                }
            }

            // When there was no method filter and no input yielded a condition, filterExp is still
            // null here and the resulting text decides whether anything is returned.
            string filter = new ODataFilter(filterExp).ToString();

            // A non-empty expression is returned ready for a query string with the "$filter="
            // prefix; otherwise the caller gets null, not an empty string.
            if (!string.IsNullOrEmpty(filter))
            {
                return "$filter=" + filter.ToString();
            }

            return null;
        }

        /// <summary>
        /// Retrives primary key properties in a service object.
        /// </summary>
        /// <param name="serviceObject">The service objcet.</param>
        /// <param name="entityType">The type of entity.</param>
        /// <returns>Collection of primary key properties.</returns>
        internal static IEnumerable<Property> GetPrimaryKeyProperties(this ServiceObject serviceObject, Type entityType)
        {
            // This is an iterator, so nothing runs until the caller enumerates; a null key list
            // yields an empty sequence.
            IEnumerable<PropertyInfo> primaryKeys = entityType.GetPrimaryKeys();
            if (primaryKeys != null)
            {
                foreach (var key in primaryKeys)
                {
                    // Keys match properties by exact, case-sensitive name, and a key with no
                    // matching property is silently omitted, so fewer properties than keys may be
                    // returned.
                    Property prop = serviceObject.Properties.FirstOrDefault(x => x.Name == key.Name);

                    if (prop != null)
                    {
                        yield return prop;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a lookup table used by the other Get methods in this class.
        /// </summary>
        /// <param name="serviceObject">The service object to operate on.</param>
        /// <param name="resultType">Type of the entity (to establish property information).</param>
        /// <returns>A lookup table containing the table's name, a property info object representing the property, and whether or not its complex (non-entity).</returns>
        internal static Dictionary<string, PropertyInfoExtension> GetPropertyInfoLookupTable(this ServiceObject serviceObject, Type resultType)
        {
            Dictionary<string, PropertyInfoExtension> propertyInfoLookupTable = new Dictionary<string, PropertyInfoExtension>();
            // Only the first method's return properties are mapped, and each must exist in
            // Properties because the indexer is used directly.
            IEnumerable<string> returnProperties = serviceObject.Methods[0].ReturnProperties;

            foreach (string returnProperty in returnProperties)
            {
                PropertyInfo propertyInfo;

                Property prop = serviceObject.Properties[returnProperty];
                // Return properties without a reflected property name, or whose name is not found
                // on resultType, get no entry, so they are never filled by
                // PopulateListResultTable.
                string proprName = prop.GetPropertyInfoName();

                if (string.IsNullOrEmpty(proprName))
                {
                    continue;
                }

                propertyInfo = resultType.GetProperty(proprName);

                if (propertyInfo == null)
                {
                    continue;
                }

                PropertyInfoExtension propExtension = new PropertyInfoExtension
                {
                    IsNonEntityComplexProperty = !EdmMappings.Mappings.Where(x => x.Value == propertyInfo.PropertyType.GetUnderlyingType()).Any(),
                    PropertyInfo = propertyInfo
                };

                // The table is keyed by the SmartObject property name, which is also the result
                // column name used later; Dictionary.Add throws if the same property name occurs
                // twice in the return list.
                propertyInfoLookupTable.Add(prop.Name, propExtension);
            }

            return propertyInfoLookupTable;
        }

        /// <summary>
        /// Takes a base name and analyzes the properties and method parameters, then appends the alphabetical index incrementaly until it finds a unique name
        /// </summary>
        /// <param name="name">The base name of the property</param>
        /// <param name="serviceObject">The service object definition of the metadata</param>
        /// <returns>A name that does not exist in the object properties nor the method parameters</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in EnsureValid()")]
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "This is the recommended way to format the alphabetical index")]
        internal static string GetUniquePropertyName(this ServiceObject serviceObject, string name)
        {
            // The base name is normalized once, and every candidate is built from this normalized
            // form.
            name = FormatText.SystemName(name);
            int idx = 1;
            string newName = name;

            // Both queries capture the variable newName and are deferred, so each Any() call in
            // the loop re-runs the comparison against the current candidate.
            IEnumerable<Property> propertyEquals =
                from Property p in serviceObject.Properties.OfType<Property>() where string.Compare(p.Name, newName, StringComparison.OrdinalIgnoreCase) == 0 select p;

            var methodsParameterEquals =
                from t in serviceObject.Methods.OfType<Method>().SelectMany(m => m.MethodParameters.OfType<MethodParameter>(), (m, p) => new { m, p })
                where string.Compare(t.p.Name, newName, StringComparison.OrdinalIgnoreCase) == 0
                select t.p;

            // Matching ignores case against both property names and every method parameter name;
            // for example, with "Title" and "title_1" already present the loop tries Title_1, then
            // returns Title_2.
            while (propertyEquals.Any() || methodsParameterEquals.Any())
            {
                // Suffixes start at 1 and only the number changes, so candidates are name_1,
                // name_2 and so on, never name_1_1.
                newName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", name, idx);
                idx++;
            }

            return newName;
        }

        /// <summary>
        /// Merges the entity with the model instance.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="instance">The instance.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validation is done in EnsureValid().")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validation is done in EnsureValid().")]
        internal static void MergeEntity(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, object instance)
        {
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

            // Only the first method's input properties are merged into the instance.
            Method method = serviceObject.Methods[0];

            Type instanceType = instance.GetType();
            // Inputs without a reflected property name, or without a matching property on the
            // instance type, are skipped, so the instance keeps its current value for them.
            foreach (string inputPropertyId in method.InputProperties)
            {
                Property inputProp = serviceObject.Properties[inputPropertyId];

                string proprName = inputProp.GetPropertyInfoName();
                if (string.IsNullOrEmpty(proprName))
                {
                    continue;
                }

                PropertyInfo propInfo = instanceType.GetProperty(proprName);

                if (propInfo == null)
                {
                    continue;
                }

                // A cleared property is checked before the null-value test, so clearing explicitly
                // writes null, while an unset value leaves the existing entity value untouched.
                if (inputProp.IsClear)
                {
                    propInfo.SetValue(instance, null, null);
                    continue;
                }

                if (inputProp.Value == null)
                {
                    continue;
                }

                // The formatted value is deserialized to the underlying type of the target
                // property, so nullable targets receive their non-nullable value type; a null
                // result leaves the property unchanged.
                object val = propInfo.PropertyType.GetUnderlyingType().GetDeserializedItem(endpointFormatter, inputProp.GetFormattedValue());

                if (val == null)
                {
                    continue;
                }

                // Deserialized decimals get the same precision-minus-scale limit of 19 as
                // GetItemInstanceFromInputProperties, and the message names the input property id.
                if (val.GetType() == typeof(decimal))
                {
                    DecimalHelper.DecimalInfo decimalInfo = DecimalHelper.GetDecimalInfo((decimal)val);
                    if (decimalInfo.Precision - decimalInfo.Scale > 19)
                    {
                        throw new OverflowException(new StringBuilder().Append(Resources.DecimalValueOutOfRange).Append(" ").Append(inputPropertyId).Append(" (").Append((decimal)val).Append(")").ToString());
                    }
                }

                // The value is written only after the overflow check passes, so a rejected decimal
                // never reaches the instance.
                propInfo.SetValue(instance, val, null);
            }

            return;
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
            // The result table is initialized from the properties first, so it has one column per
            // property before rows are created.
            serviceObject.Properties.InitResultTable();

            // The table belongs to the service package three parents up and is shared, which is
            // why every population method initializes it before writing.
            DataTable resultTable = serviceObject.Parent.Parent.Parent.ServicePackage.ResultTable;

            // BeginLoadData here pairs with AcceptChanges and EndLoadData after the loop, and all
            // rows are added in between.
            resultTable.BeginLoadData();

            Type resolvedType = serviceObject.GetResolvedType(endpointFormatter);
            Type arrayElementType = resolvedType.GetArrayOrEnumerableElementType();

            // The lookup is built against the element type, not the collection type, because each
            // result in allResults is one element.
            Dictionary<string, PropertyInfoExtension> propertyInfoLookupTable = serviceObject.GetPropertyInfoLookupTable(arrayElementType);

            // These three properties can each be null; the hyperlink property decides below
            // whether the stream and MIME type columns are filled at all.
            Property mediaResourceProperty = MediaResourceHelper.GetMediaResourceProperty(serviceObject, StreamPropertyType.Hyperlink);
            Property mediaResourceContentsProperty = MediaResourceHelper.GetMediaResourceProperty(serviceObject, StreamPropertyType.Stream);
            Property mediaResourceMimeTypeProperty = MediaResourceHelper.GetMediaResourceProperty(serviceObject, StreamPropertyType.MimeType);
            // The named-resource names are used by the three queries that follow; each resolves
            // one kind of stream property per name, drops names without one and removes
            // duplicates.
            var namedResourcePropertyInfoNames = from p in serviceObject.Properties.Select(p => new { p, i = NamedResourceHelper.GetNamedResourcePropertyInfoName(p) })
                                                 where p.i != null
                                                 select p.i;
            Property[] namedResourceHyperlinkProperties = namedResourcePropertyInfoNames.Select(r => new { r, p = NamedResourceHelper.GetNamedMediaResourceProperty(serviceObject, StreamPropertyType.Hyperlink, r) }).Where(e => e.p != null).Select(e => e.p).Distinct().ToArray();
            Property[] namedResourceContentsProperties = namedResourcePropertyInfoNames.Select(r => new { r, p = NamedResourceHelper.GetNamedMediaResourceProperty(serviceObject, StreamPropertyType.Stream, r) }).Where(e => e.p != null).Select(e => e.p).Distinct().ToArray();
            Property[] namedResourceMimeTypeProperties = namedResourcePropertyInfoNames.Select(r => new { r, p = NamedResourceHelper.GetNamedMediaResourceProperty(serviceObject, StreamPropertyType.MimeType, r) }).Where(e => e.p != null).Select(e => e.p).Distinct().ToArray();

            // Each result becomes one new row; columns with no value keep their default.
            foreach (object result in allResults)
            {
                DataRow row = resultTable.NewRow();

                foreach (var propertyInfoLookup in propertyInfoLookupTable)
                {
                    // Null values are skipped, leaving the column at its default rather than
                    // writing null.
                    object propertyValue = propertyInfoLookup.Value.PropertyInfo.GetValue(result);
                    if (propertyValue == null)
                    {
                        continue;
                    }

                    if (!propertyInfoLookup.Value.IsNonEntityComplexProperty)
                    {
                        // Non-complex properties are propertypes of which the type is registered in EdmMappings
                        row[propertyInfoLookup.Key] = propertyValue;
                    }
                    else
                    {
                        // Complex properties are propertypes of which the type is not registered and should be serialized to Text (JSON)
                        // NOTE: We're borrowing the JSON serializer from the formatter, but the output is identical (we hope)
                        row[propertyInfoLookup.Key] = endpointFormatter.Serialize(propertyValue, propertyInfoLookup.Value.PropertyInfo.PropertyType);
                    }
                }

                // The stream contents column is filled only when a hyperlink property also exists,
                // even if a contents property was found.
                if (mediaResourceProperty != null)
                {
                    row[mediaResourceProperty.Name] = odataConnector.GetReadStreamUri(result);
                    if (mediaResourceContentsProperty != null)
                    {
                        MediaResourceHelper.PopulateMediaResourceStreamColumn(result, mediaResourceContentsProperty, mediaResourceMimeTypeProperty, odataConnector, row);
                    }
                }

                // Named resource streams follow the same rule: contents are populated only inside
                // the branch that has hyperlink properties.
                if (namedResourceHyperlinkProperties.Any())
                {
                    NamedResourceHelper.PopulateNamedResourceHyperlinkColumns(result, namedResourceHyperlinkProperties, row);

                    if (namedResourceContentsProperties.Any())
                    {
                        NamedResourceHelper.PopulateNamedResourceStreamColumns(result, namedResourceContentsProperties, namedResourceMimeTypeProperties, odataConnector, row);
                    }
                }

                resultTable.Rows.Add(row);
            }

            // Accepting changes marks the loaded rows as unchanged before EndLoadData completes
            // the load.
            resultTable.AcceptChanges();
            resultTable.EndLoadData();
        }

        /// <summary>
        /// Populates the ListToSerializedItem result table.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="allResults">All results.</param>
        /// <param name="method">The method definition.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void PopulateListToSerializedItemResultTable(this ServiceObject serviceObject, IEnumerable allResults, Method method, IEndpointFormatter endpointFormatter)
        {
            serviceObject.Properties.InitResultTable();

            DataTable resultTable = serviceObject.Parent.Parent.Parent.ServicePackage.ResultTable;

            resultTable.BeginLoadData();

            Type resolvedType = serviceObject.GetResolvedType(endpointFormatter);
            Type arrayElementType = resolvedType.GetArrayOrEnumerableElementType();

            Property returnProperty = method.GetMethodInfoReturnTypeProperty();

            // A simple element type is stored as is; any other element is serialized by the
            // formatter, and either way the value goes into the first column only.
            bool isSimpleType = arrayElementType.IsSimpleType();
            foreach (object result in allResults)
            {
                DataRow row = resultTable.NewRow();
                if (isSimpleType)
                {
                    row[0] = result;
                }
                else
                {
                    row[0] = endpointFormatter.Serialize(result, arrayElementType);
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
            // A read collects every result into one serialized array value rather than writing a
            // row per result.
            serviceObject.Properties.InitResultTable();
            // The property that holds the serialized return value also supplies the element type
            // for the typed list.
            Property serializedProperty = method.GetMethodInfoReturnTypeProperty();
            Type resolvedType = serializedProperty.GetResolvedType(endpointFormatter);
            Type arrayElementType = resolvedType.GetArrayOrEnumerableElementType();

            // A list of the element type is created so the untyped results can be copied into an
            // array of that exact element type.
            IList instantiatedList = arrayElementType.GetListType().CreateInstance() as IList;

            foreach (object result in allResults)
            {
                instantiatedList.Add(result);
            }

            const int DefaultArrayLowerBound = 0;
            // Array.CreateInstance builds an array of the element type with exactly the collected
            // count, and CopyTo fills it from index 0; with no results the array is empty.
            Array array = Array.CreateInstance(arrayElementType, instantiatedList.Count);
            instantiatedList.CopyTo(array, DefaultArrayLowerBound);
            var serializedItem = arrayElementType.GetSerializedItem(endpointFormatter, array);

            // The whole serialized array is stored as the value of the single return-type
            // property.
            serializedProperty.Value = serializedItem;

            // Binding runs only after the value is set, so the result table picks up the
            // serialized array.
            serviceObject.Properties.BindPropertiesToResultTable();
        }

        /// <summary>
        /// Populates the result table.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="allResults">All results.</param>
        /// <param name="odataConnector">The OData connector.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void PopulateResultTable(this ServiceObject serviceObject, IEnumerable allResults, IODataConnector odataConnector, IEndpointFormatter endpointFormatter)
        {
            Method method = serviceObject.Methods[0];
            // Methods of types other than Read and List fall through both branches and populate
            // nothing.
            if (method.Type == MethodType.Read)
            {
                serviceObject.PopulateReadToSerializedItemResultTable(allResults, method, endpointFormatter);
            }
            else if (method.Type == MethodType.List)
            {
                // For List methods, the name decides whether results are expanded into
                // per-property columns or serialized into one column.
                switch (method.Name)
                {
                    case "List":
                    case "ListWithoutContent":
                        Type resolvedType = serviceObject.GetResolvedType(endpointFormatter);
                        Type arrayElementType = resolvedType.GetArrayOrEnumerableElementType();
                        // "List" and "ListWithoutContent" get per-column rows only when the
                        // element type is a valid complex type; otherwise they are serialized like
                        // ListToSerializedItem.
                        if (arrayElementType.IsValidComplexType(endpointFormatter))
                        {
                            serviceObject.PopulateListResultTable(allResults, odataConnector, endpointFormatter);
                        }
                        else
                        {
                            serviceObject.PopulateListToSerializedItemResultTable(allResults, method, endpointFormatter);
                        }
                        break;
                    // ListToSerializedItem and any other List name share the serialized
                    // single-column path.
                    case "ListToSerializedItem":
                    default:
                        serviceObject.PopulateListToSerializedItemResultTable(allResults, method, endpointFormatter);
                        break;
                }
            }
        }

        /// <summary>
        /// Removes entity-based properties from serialization methods.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="odataConnector">The OData connector.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        internal static void RemoveEntityPropertiesFromSerializationMethods(this ServiceObject serviceObject, IODataConnector odataConnector, IEndpointFormatter endpointFormatter)
        {
            // Entity-typed properties are found by the element type, so collections of entities
            // count as well; the query is deferred and is evaluated at each use.
            IEnumerable<Property> entityProperties = serviceObject.Properties.Where(x => odataConnector.IsODataEntity(x.GetResolvedType(endpointFormatter).GetArrayOrEnumerableElementType()));
            if (!entityProperties.Any())
            {
                return;
            }

            // Each lookup uses FirstOrDefault, so a missing method is null and its removal is
            // skipped.
            Method serializeMethod = serviceObject.Methods.Where(x => x.Name == "Serialize").FirstOrDefault();
            Method serializeItemToArrayMethod = serviceObject.Methods.Where(x => x.Name == "SerializeItemToArray").FirstOrDefault();
            Method serializeAddItemToArrayMethod = serviceObject.Methods.Where(x => x.Name == "SerializeAddItemToArray").FirstOrDefault();
            Method deserializeMethod = serviceObject.Methods.Where(x => x.Name == "Deserialize").FirstOrDefault();
            Method deserializeTypedArrayMethod = serviceObject.Methods.Where(x => x.Name == "DeserializeTypedArray").FirstOrDefault();

            // Entity properties are dropped from the inputs of the three serialize methods and
            // from the returns of the two deserialize methods.
            foreach (Property property in entityProperties)
            {
                if (serializeMethod != null && serializeMethod.InputProperties.Contains(property))
                {
                    serializeMethod.InputProperties.Remove(property);
                }

                if (serializeItemToArrayMethod != null && serializeItemToArrayMethod.InputProperties.Contains(property))
                {
                    serializeItemToArrayMethod.InputProperties.Remove(property);
                }

                if (serializeAddItemToArrayMethod != null && serializeAddItemToArrayMethod.InputProperties.Contains(property))
                {
                    serializeAddItemToArrayMethod.InputProperties.Remove(property);
                }

                if (deserializeMethod != null && deserializeMethod.ReturnProperties.Contains(property))
                {
                    deserializeMethod.ReturnProperties.Remove(property);
                }

                if (deserializeTypedArrayMethod != null && deserializeTypedArrayMethod.ReturnProperties.Contains(property))
                {
                    deserializeTypedArrayMethod.ReturnProperties.Remove(property);
                }
            }
        }

        /// <summary>
        /// Updates the enumerable property names based on the service instances post processed metadata
        /// </summary>
        /// <param name="serviceObject">The service object to be updated</param>
        /// <param name="serviceInstance">The service instance containing the updated metadata</param>
        /// <param name="endpointFormatter">Endpoint formatter</param>
        internal static void UpdateEnumerablePropertyNames(this ServiceObject serviceObject, ServiceInstance serviceInstance, IEndpointFormatter endpointFormatter)
        {
            // The loop runs over a snapshot array of the properties while it changes their
            // metadata.
            foreach (Property property in serviceObject.Properties.ToArray())
            {
                Type resolvedType = property.GetResolvedType(endpointFormatter);
                // Only non-array enumerables are updated; arrays and non-enumerable types keep
                // their names and types.
                if (!resolvedType.IsArrayOrEnumerable() || resolvedType.IsArray)
                {
                    continue;
                }

                string propName = property.GetPropertyInfoName();

                if (string.IsNullOrEmpty(propName))
                {
                    continue;
                }

                // The element type is turned into its array type, so for example a List<Order>
                // property is re-resolved as Order[].
                Type arrayElementType = resolvedType.GetArrayOrEnumerableElementType().GetArrayType();
                // The display name is recomputed from the service instance for the new array type
                // before the resolved type is replaced.
                property.MetaData.DisplayName = serviceInstance.GetPropertyDisplayName(propName, arrayElementType);
                property.MetaData.AddResolvedType(endpointFormatter, arrayElementType);
            }
        }

        /// <summary>
        /// Verifies the that primary key properties are not null.
        /// </summary>
        /// <param name="serviceObject">The service objcet.</param>
        /// <param name="serializableType">Type of the entity.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This method is internal, and it's always called after EnsureValid() is called.")]
        internal static void VerifyPrimaryKeyNotNull(this ServiceObject serviceObject, Type serializableType)
        {
            // Keys are matched through GetPrimaryKeyProperties, so key members without a matching
            // property are not checked.
            foreach (Property keyProp in serviceObject.GetPrimaryKeyProperties(serializableType))
            {
                if (keyProp.GetFormattedValue() == null)
                {
                    // The first key property with a null formatted value throws, with its name as
                    // the parameter name; later keys are not checked.
                    throw new ArgumentNullException(keyProp.Name);
                }
            }
        }

        /// <summary>
        /// Adds the name of the file property.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="resolvedType">Type of the resolved.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>Property.</returns>
        internal static FileProperty AddFileProperty(this ServiceObject serviceObject, Type resolvedType, string name, string displayName, IEndpointFormatter endpointFormatter)
        {
            // The system name is normalized from name, while the display name is stored exactly as
            // given.
            FileProperty property = new FileProperty { Name = FormatText.SystemName(name) };
            property.MetaData.DisplayName = displayName;
            property.SoType = SoType.File;
            // The resolved type is recorded on the property before it is added to the service
            // object.
            property.AddResolvedType(endpointFormatter, resolvedType);

            serviceObject.Properties.Create(property);
            return property;
        }

        /// <summary>
        /// Adds the name of the hyperlink property.
        /// </summary>
        /// <param name="serviceObject">The service object.</param>
        /// <param name="resolvedType">Type of the resolved.</param>
        /// <param name="name">The name.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <returns>Property.</returns>
        internal static Property AddHyperlinkProperty(this ServiceObject serviceObject, Type resolvedType, string name, string displayName, IEndpointFormatter endpointFormatter)
        {
            // Same steps as AddFileProperty, except that a plain Property with SoType Text is
            // created.
            Property property = new Property { Name = FormatText.SystemName(name) };
            property.MetaData.DisplayName = displayName;
            property.SoType = SoType.Text;
            property.AddResolvedType(endpointFormatter, resolvedType);

            serviceObject.Properties.Create(property);
            return property;
        }
    }
}
