using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SC = SourceCode.SmartObjects.Services.Endpoints.Common.Properties.Resources;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary>
    /// Extensions for .Net Types
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Add Serialization Object from the value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="endpointFormatter"></param>
        /// <returns></returns>
        public static bool AddSerializationObject(this Type value, IEndpointFormatter endpointFormatter)
        {
            // Enums pass even without properties; complex types must both be valid and expose at
            // least one valid property.
            if (!(value.IsValidComplexType(endpointFormatter) && value.HasProperties(endpointFormatter)) && !value.IsEnum)
                return false;

            var dictionaryType = typeof(IDictionary);
            // Excludes listed types, abstract types, interfaces, collections and dictionaries, so
            // only concrete single-instance types become serialization objects.
            return !StaticProperties.NonSerializationObjectTypes.Contains(value)
                   && value.IsAbstract == false && value.IsInterface == false
                   && IsArrayOrEnumerable(value) == false
                   && dictionaryType.IsAssignableFrom(value) == false;
        }

        /// <summary>
        /// Convert the value to a type safe object
        /// </summary>
        /// <param name="objectType">object type</param>
        /// <param name="propertyValue">value</param>
        /// <returns></returns>
        public static object ConvertValue(this Type objectType, object propertyValue)
        {
            object deserialisedValue = null;

            if (propertyValue == null)
                return null; // nothing to convert

            // Simple means present in StaticProperties.TypeMappings; Uri is special-cased because
            // Convert.ChangeType cannot build one from a string.
            if (objectType.IsSimpleType())
            {
                if (objectType != typeof(Uri))
                    deserialisedValue = Convert.ChangeType(propertyValue, objectType.GetUnderlyingType());
                else
                    deserialisedValue = new Uri(propertyValue.ToString(),
                                                UriKind.RelativeOrAbsolute);
            }
            else if (objectType.IsEnum)
            {
                // Enum can pass as value or key
                int val;
                // Numeric text such as "2" maps by value even if no member has that value;
                // otherwise the value must be a defined member name, else the result stays null.
                if (int.TryParse(propertyValue.ToString(), out val))
                    deserialisedValue = Enum.ToObject(objectType, val);
                else if (Enum.IsDefined(objectType, propertyValue))
                    deserialisedValue = Enum.Parse(objectType, propertyValue.ToString());
            }
            else
            {
                // Non-simple, non-enum values are returned unchanged with no conversion.
                deserialisedValue = propertyValue;
            }

            return deserialisedValue;
        }

        /// <summary>
        /// Create an instance of the underlying type
        /// </summary>
        /// <param name="underlyingType">the type</param>
        /// <returns>an instance of the underlying type</returns>
        public static object CreateInstance(this Type underlyingType)
        {
            try
            {
                // Types without a public parameterless constructor are created without running any
                // constructor, so their fields keep default values.
                return underlyingType.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(underlyingType) : FormatterServices.GetUninitializedObject(underlyingType);
            }
            catch (Exception)
            {
                // A throwing constructor falls back to an uninitialized instance rather than
                // failing.
                return FormatterServices.GetUninitializedObject(underlyingType);
            }
        }

        /// <summary>
        /// Get the type of an element in the array or enumerable, returns null if it's not an array or enumerable
        /// </summary>
        /// <param name="type">the type of the array</param>
        /// <returns>the type of an element in the array or enumerable</returns>
        public static Type GetArrayOrEnumerableElementType(this Type type)
        {
            // Unwraps nested collections level by level, e.g. List<int[]> becomes int[] and then
            // int; a non-generic collection with no useful base type yields null.
            while (type != null && type.IsArrayOrEnumerable())
            {
                if (type.IsArray)
                    type = type.GetElementType();
                else if (type.GetGenericArguments().Count() == 1)
                    type = type.GetGenericArguments()[0];
                else if (type.BaseType != null && !type.BaseType.Equals(typeof(object)))
                    type = type.BaseType;
                else
                    type = null;
            }

            return type;
        }

        /// <summary>
        /// Convert the value into a array type
        /// </summary>
        /// <param name="value">object type</param>
        /// <returns>type as array</returns>
        public static Type GetArrayType(this Type value)
        {
            // have to create an instance and then get the type to convert to array of type
            return Array.CreateInstance(value, 0).GetType();
        }

        /// <summary>
        /// Convert the type to a complex type
        /// </summary>
        /// <param name="value">type</param>
        /// <returns>value type</returns>
        public static Type GetComplexType(this Type value)
        {
            Type objectType = value.GetUnderlyingType();

            // Loops until no valid collection remains, so int[][] resolves to int.
            while (objectType.IsValidArrayOrEnumerable())
                objectType = objectType.GetArrayOrEnumerableElementType();

            if (objectType.IsGenericType)
            {
                if (objectType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    objectType = Nullable.GetUnderlyingType(objectType);
                else if (objectType.GetInterfaces().Contains(typeof(IEnumerable)))
                    objectType = objectType.GetGenericArguments()[0];
            }

            return objectType;
        }

        /// <summary>
        /// Convert the property value into the deserialized item
        /// </summary>
        /// <param name="objectType">object type</param>
        /// <param name="endpointFormatter">endpoint formatter</param>
        /// <param name="propertyValue">value of the property</param>
        /// <returns>converted value</returns>
        [DebuggerHidden]
        public static object GetDeserializedItem(this Type objectType, IEndpointFormatter endpointFormatter, object propertyValue)
        {
            if (propertyValue == null)
                return null;

            string value = propertyValue.ToString();
            if (string.IsNullOrEmpty(value))
                return null;

            try
            {
                // The formatter is tried first; the simple-value conversion is only a fallback
                // when it throws.
                return endpointFormatter.Deserialize(value, objectType);
            }
            catch
            {
                // If the fallback also yields null, for example an undefined enum name, the
                // original formatter exception is rethrown.
                if (objectType.IsEnum || objectType.IsSimpleType())
                {
                    var deserializedValue = ConvertValue(objectType, propertyValue);
                    if (deserializedValue != null) return deserializedValue;
                }
                throw;
            }
        }

        /// <summary>
        /// Get the display name of the type
        /// </summary>
        /// <param name="value">the value</param>
        /// <returns>return the display name</returns>
        public static string GetDisplayName(this Type value)
        {
            return value.ToGenericTypeString();
        }

        /// <summary>
        /// Gets the generic list type of the value
        /// </summary>
        /// <param name="value">value type</param>
        /// <returns>list of type</returns>
        public static Type GetListType(this Type value)
        {
            return typeof(List<>).MakeGenericType(value);
        }

        /// <summary>
        /// Get the type converted into a string.  Appending the type if it's a simple type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="endpointPropertyType"></param>
        /// <returns></returns>
        public static string GetPropertyDisplayName(this Type type, EndpointPropertyType endpointPropertyType)
        {
            string value;
            Type finalType = type;
            var appendType = false;

            switch (endpointPropertyType)
            {
                case EndpointPropertyType.SerializedItem:
                    value = SC.SerializedItem_DisplayName;
                    appendType = true;
                    break;
                case EndpointPropertyType.SerializedArray:
                    finalType = type.GetArrayType();
                    value = SC.SerializedArray_DisplayName;
                    break;

                case EndpointPropertyType.SerializedList:
                    finalType = type.GetListType();
                    value = SC.SerializedList_DisplayName;
                    break;
                case EndpointPropertyType.ItemValue:
                    value = SC.ItemProperty_DisplayName;
                    break;
                case EndpointPropertyType.EnumValue:
                    value = SC.EnumValue_DisplayName;
                    break;
                case EndpointPropertyType.EnumName:
                    value = SC.EnumName_DisplayName;
                    break;
                case EndpointPropertyType.SoapHttpClientProtocol:
                    value = SC.SoapHttpClientProtocolValue_DisplayName;
                    break;
                case EndpointPropertyType.HttpHeaders:
                    value = SC.HttpHeaders_DisplayName;
                    break;
                case EndpointPropertyType.UsernameToken:
                    value = SC.UsernameToken_DisplayName;
                    break;
                default:
                    // Every EndpointPropertyType must have a case here or this call throws.
                    throw new ArgumentOutOfRangeException("endpointPropertyType", endpointPropertyType.ToString());
            }

            // Simple types show just the label unless the kind is SerializedItem; otherwise the
            // label gets the type appended, e.g. "Label (List<Order>)" for SerializedList.
            return !appendType && type.IsSimpleType() ? value : finalType.GetPropertyDisplayNameAppendType(value);
        }

        /// <summary>
        /// Get the type converted into the string with the value
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static string GetPropertyDisplayNameAppendType(this Type type, string propertyName)
        {
            return string.Format("{0} ({1})", propertyName, type.GetDisplayName());
        }

        /// <summary>
        /// Returns the fully qualified type name for this instance. 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="endpointFormatter"></param>
        /// <returns></returns>
        public static string GetQualifiedName(this Type type, IEndpointFormatter endpointFormatter)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (endpointFormatter == null)
                throw new ArgumentNullException("endpointFormatter");

            // if the type is from the same assembly as the types formatter (e.g. soap formatter) just return the full name
            if (type.Assembly == endpointFormatter.Assembly)
                return type.FullName;

            // if the type can be resolved, meaning the assembly is loaded in the app domain
            if (Type.GetType(type.FullName) != null)
                return type.FullName;

            // type hasn't been loaded into the application domain so return the qualified name
            return type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Gets all properties with a data member attribute where IsRequired = true, as well as properties
        /// of other classes required by the current one.
        /// </summary>
        /// <param name="type">the type.</param>
        /// <returns>an IEnumerable<PropertyInfo> with the required properties, excluding the current type, and an empty IEnumerable if none exist.</returns>
        public static IEnumerable<PropertyInfo> GetRequiredProperties(this Type type)
        {
            var allTypes = new List<Type>();
            // A fresh visited list per call stops cycles in self-referencing type graphs.
            return type.GetRequiredProperties(allTypes);
        }

        /// <summary>
        /// Get the serializable types
        /// </summary>
        /// <param name="type"></param>
        /// <param name="returnVal"></param>
        /// <param name="endpointFormatter"></param>
        /// <returns></returns>
        public static List<Type> GetSerializableTypes(this Type type, List<Type> returnVal, IEndpointFormatter endpointFormatter)
        {
            Type resolvedType = type.GetComplexType();
            // The visited check runs before recursion, so cyclic or repeated types are added only
            // once and recursion terminates.
            if (returnVal.Contains(resolvedType) || !resolvedType.AddSerializationObject(endpointFormatter))
                return returnVal;

            returnVal.Add(resolvedType);

            IEnumerable<PropertyInfo> properties = resolvedType.GetValidProperties(endpointFormatter);

            foreach (PropertyInfo p in properties)
            {
                // Skips direct self-references; deeper cycles are stopped by the Contains check.
                if (p.PropertyType != type && p.PropertyType != resolvedType)
                    GetSerializableTypes(p.PropertyType, returnVal, endpointFormatter);
            }

            return returnVal;
        }

        /// <summary>
        /// Serializes the object based on complex type settings
        /// </summary>
        /// <param name="objectType">type of object</param>
        /// <param name="endpointFormatter">formatter</param>
        /// <param name="obj">the object to serialize</param>
        /// <returns>a serialized string value</returns>
        public static object GetSerializedItem(this Type objectType, IEndpointFormatter endpointFormatter, object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (objectType == null)
                throw new ArgumentNullException("objectType");

            // Simple values are passed through untouched and never sent to the formatter.
            if (objectType.IsSimpleType())
                return obj;

            return endpointFormatter.Serialize(obj, objectType);
        }

        /// <summary>
        /// Gets the service SDK type equivalent for the .NET type.
        /// </summary>
        /// <param name="value">The type.</param>
        /// <returns>Only .NET primitive types supported by SDK are returned.</returns>
        public static string GetServiceSDKType(this Type value)
        {
            if (value.IsSimpleType())
            {
                // Nullable<int> reports "System.Int32"; every non-simple type is reported as
                // string.
                if (value.IsGenericType)
                {
                    if (value.GetGenericTypeDefinition() == typeof(Nullable<>))
                        return Nullable.GetUnderlyingType(value).FullName;
                }
                return value.FullName;
            }

            return typeof(string).FullName;
        }

        /// <summary>
        /// Get the SMO type from the underlying value parameter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static SoType GetSoType(this Type value)
        {
            // Unmapped types return SoType.Unknown instead of throwing.
            return StaticProperties.TypeMappings.ContainsKey(value) ? StaticProperties.TypeMappings[value] : SoType.Unknown;
        }

        /// <summary>
        /// Gets the system name based on the type
        /// </summary>
        /// <param name="value">type</param>
        /// <returns>the system name</returns>
        public static string GetSystemName(this Type value)
        {
            return value.ToGenericTypeString().SystemName();
        }

        /// <summary>
        /// unwrap nullable, byref and enumerable types
        /// </summary>
        /// <param name="value">Type to unwrap</param>
        /// <returns>the underlying type</returns>
        public static Type GetUnderlyingType(this Type value)
        {
            Type underlyingType = value;

            // strip off ByRef
            while (underlyingType.IsByRef)
                underlyingType = underlyingType.GetElementType();

            if (underlyingType.IsGenericType && underlyingType.GetGenericTypeDefinition() == typeof(Nullable<>))
                underlyingType = Nullable.GetUnderlyingType(underlyingType);

            // DataServiceQuery<T> is treated as T[] so it is handled like an ordinary array.
            if (underlyingType.IsGenericType && underlyingType.GetGenericTypeDefinition() == typeof(DataServiceQuery<>))
                underlyingType = Array.CreateInstance(underlyingType.GetArrayOrEnumerableElementType(), 0).GetType();

            return underlyingType;
        }

        /// <summary>
        /// Gets all valid and serializable properties of the type. (Strips out invalid type such as IntPtr function delegates, etc.)
        /// </summary>
        public static IEnumerable<PropertyInfo> GetValidProperties(this Type type, IEndpointFormatter endpointFormatter)
        {
            foreach (PropertyInfo p in type.GetProperties())
            {
                // Indexers are excluded because they cannot be read without arguments.
                if (p.PropertyType.IsValidParameter() && (endpointFormatter.AddNonSerializable || p.PropertyType.IsSerializable(endpointFormatter)))
                {
                    if (p.GetIndexParameters().Length == 0)
                    {
                        yield return p;
                    }
                }
            }
        }

        /// <summary>
        /// Check if the type has properties
        /// </summary>
        /// <param name="value"></param>
        /// <param name="endpointFormatter"></param>
        /// <returns></returns>
        public static bool HasProperties(this Type value, IEndpointFormatter endpointFormatter)
        {
            return value.GetUnderlyingType().GetValidProperties(endpointFormatter).Count() > 0;
        }

        /// <summary>
        /// Gets whether or not the type, or any types required by this type, have a data member attribute where IsRequired = true
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value">The value object to check if the type is null.</param>
        /// <returns>returns true if a valid required property is found.  False otherwise.</returns>
        public static bool HasRequiredProperty(this Type type, object value)
        {
            if (type == null)
                type = value.GetType();

            bool returnVal = type.GetRequiredProperties().Any();

            if (returnVal)
                return returnVal;

            // If the type has no required properties and the value is a collection, the first
            // element's runtime type is checked too; a null or empty collection gives false.
            object firstElement = (value as IEnumerable).GetFirstElement();
            return firstElement != null && firstElement.GetType().GetRequiredProperties().Any();
        }

        /// <summary>
        /// Check is the type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsArrayOrEnumerable(this Type type)
        {
            // String implements IEnumerable but must be treated as a scalar.
            if (type.Equals(typeof(string)))
                return false;

            if (type.IsArray || typeof(IEnumerable).IsAssignableFrom(type))
                return true;
            return false;
        }

        /// <summary>
        /// Is the type a nullable object
        /// </summary>
        public static bool IsNullable(this Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Returns whether or not the type can be serialized
        /// It's the most expensive way of determining
        /// </summary>
        /// <param name="type">the type</param>
        /// <param name="endpointFormatter">the formatter</param>
        /// <returns></returns>
        public static bool IsSerializable(this Type type, IEndpointFormatter endpointFormatter)
        {
            Type underlyingType = type.GetUnderlyingType();

            // Cheap checks come first; only remaining concrete classes reach the costly
            // create-and-serialize test.
            if (underlyingType.IsSimpleType() || underlyingType.IsEnum || underlyingType.IsArrayOrEnumerable() || underlyingType == typeof(void)) return true;
            if (underlyingType.IsInterface || underlyingType.IsAbstract || typeof(Delegate).IsAssignableFrom(underlyingType)) return false;
            try
            {
                //somethimes will throw exception when trying to get instance of class.  I.E. TEST.SO.PSET_ParameterSets2.ParametersRow
                object value = underlyingType.CreateInstance();
                // Any exception from construction or serialization counts as not serializable.
                endpointFormatter.Serialize(value, underlyingType);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Determine if the type is simple type
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsSimpleType(this Type value)
        {
            return value != null
                   && !string.IsNullOrEmpty(value.FullName)
                   && StaticProperties.TypeMappings.ContainsKey(value);
        }

        /// <summary>
        /// Determine if the type is a valid array or enumerable
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsValidArrayOrEnumerable(this Type type)
        {
            return type.IsArrayOrEnumerable() && type.GetArrayOrEnumerableElementType() != null;
        }

        /// <summary>
        /// Method for determining whether the class is valid complex type
        /// - not a simple type, not an enum, not void, not an array
        /// </summary>
        public static bool IsValidComplexType(this Type value, IEndpointFormatter endpointFormatter)
        {
            if (value == null)
                return false;

            if (value.IsSimpleType())
                return false;

            if (value.IsEnum)
                return false;

            if (value == typeof(void))
                return false;

            if (value.IsArray)
                return false;

            return value.IsValidParameter() && value.IsSerializable(endpointFormatter);
        }

        /// <summary>
        /// Determine if the type is a valid parameter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsValidParameter(this Type value)
        {
            Type resolvedtype = value.GetUnderlyingType();

            if (resolvedtype.IsSimpleType())
                return true;

            if (resolvedtype.IsEnum)
                return true;

            // Open generic parameters and non-public types cannot be exposed.
            if (resolvedtype.IsGenericParameter || resolvedtype.IsNotPublic)
                return false;

            if (resolvedtype.IsValidArrayOrEnumerable())
            {
                var complexType = resolvedtype.GetComplexType();
                // Collections are judged by their element type; the comparison avoids infinite
                // recursion when unwrapping changes nothing.
                if (complexType != resolvedtype)
                    return complexType.IsValidParameter();
            }

            return true;
        }

        /// <summary>
        /// Raise the deserialize exception
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public static void RaiseDeserializeException(this Type from, Type to)
        {
            if (from == null)
                throw new ArgumentNullException("from");
            if (to == null)
                throw new ArgumentNullException("to");

            throw new Exception(String.Format("{0} {1} to {2}.", SC.ErrorDeserializeValue, from.GetDisplayName(), to.GetDisplayName()));
        }

        /// <summary>
        /// Equalities of the run time type handles
        /// </summary>
        /// <param name="type"></param>
        /// <param name="type2"></param>
        public static bool RuntimeTypeHandleEquals(this Type type, Type type2)
        {
            return type.TypeHandle.Equals(type2.TypeHandle);
        }

        /// <summary>
        /// Get the type as a generic type string
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ToGenericTypeString(this Type type)
        {
            if (!type.IsGenericType)
                return type.GetUnderlyingType().Name;

            var name = type.GetGenericTypeDefinition().Name;
            // Generic types with no arity marker in their name fall back to the plain name.
            if (name.IndexOf('`') == -1) return type.Name;

            name = name.Substring(0, name.IndexOf('`'));
            // Recurses into arguments, e.g. Dictionary`2 becomes "Dictionary<String,List<Int32>>".
            string types = string.Join(",", type.GetGenericArguments().Select(ta => ta.ToGenericTypeString()).ToArray());
            return string.Format("{0}<{1}>", name, types);
        }

        #region Private Methods

        private static IEnumerable<PropertyInfo> GetRequiredProperties(this Type type, List<Type> allTypes)
        {
            var resolvedType = type.GetComplexType();
            // Already visited types yield nothing, which also breaks cycles between sibling
            // members.
            if (allTypes.Contains(resolvedType))
                yield break;

            allTypes.Add(resolvedType);

            var dataMemberProperty = typeof(DataMemberAttribute);

            // Only properties carrying DataMemberAttribute with IsRequired set are returned.
            IEnumerable<PropertyInfo> requiredProperties =
                resolvedType
                    .GetProperties()
                    .SelectMany(p => p.GetCustomAttributes(dataMemberProperty, true), (p, a) => new {p, a})
                    .Select(a => new {a, dataMemberAttribute = a.a as DataMemberAttribute})
                    .Where(a => a.dataMemberAttribute.IsRequired)
                    .Select(a => a.a.p);

            foreach (PropertyInfo p in requiredProperties)
                yield return p;

            // Recurse into child members
            foreach (PropertyInfo p in resolvedType.GetProperties())
            {
                Type t = p.PropertyType.GetComplexType();
                if (t.IsSimpleType())
                    continue;

                if (allTypes.Contains(t))
                    continue; // handle case where item is self-referencing such as an ADO.NET datarow member

                foreach (var pi in t.GetRequiredProperties(allTypes))
                    yield return pi;
            }
        }

        #endregion
    }
}
