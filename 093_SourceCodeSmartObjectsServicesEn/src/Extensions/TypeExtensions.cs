/*
 * Reflection helpers over the generated OData client types. They read key and HasStream
 * attributes, pick out entity, collection, key and serializable properties, find the topmost
 * entity class in an inheritance chain, and locate methods, including generic ones, by parameter
 * shape. Every entity test is delegated to the IODataConnector passed in, and serializability to
 * InstanceCache.Instance, so results follow from those. GetMethodExt works with IsSimilarType and
 * the marker class T, which stands for any generic type parameter in a requested signature.
 */
using Microsoft.OData.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class TypeExtensions
    {
        internal static KeyAttribute GetDataServiceKeyAttribute(this Type type)
        {
            // Only attributes declared on the type itself are read, because inherit is false. A
            // null type, or one without KeyAttribute, gives null.
            return type == null ? null : type.GetCustomAttributes(typeof(KeyAttribute), false).FirstOrDefault() as KeyAttribute;
        }

        // See the following for more info about entity inheritance - https://msdn.microsoft.com/en-us/library/dd728283.aspx
        internal static Type GetEntityBaseType(this Type type, IODataConnector odataConnector)
        {
            // The search starts at the base class. For C : B : A where A and B are entities, the
            // helper returns A, the topmost entity; when no ancestor qualifies, C itself comes
            // back.
            if (type.BaseType == null)
                return type;            
            var entityBaseType = type.BaseType.GetEntityBaseTypeHelper(odataConnector);
            if(entityBaseType != null)
                return entityBaseType;

            return type;
        }

        internal static IEnumerable<PropertyInfo> GetEntityCollectionProperties(this Type type, IODataConnector odataConnector)
        {
            // Picks array or enumerable properties whose element type is an OData entity; single
            // entity references come from GetEntityProperties instead.
            return type.GetProperties().Where(p => p.PropertyType.IsValidArrayOrEnumerable() && odataConnector.IsODataEntity(p.PropertyType.GetArrayOrEnumerableElementType()));
        }

        internal static IEnumerable<PropertyInfo> GetEntityProperties(this Type type, IODataConnector odataConnector)
        {
            return type.GetProperties().Where(p => odataConnector.IsODataEntity(p.PropertyType.GetComplexType()));
        }

        internal static MethodInfo GetMethodExt(this Type thisType,
                                     string name,
                                     BindingFlags bindingFlags,
                                     params Type[] parameterTypes)
        {
            MethodInfo matchingMethod = null;
            GetMethodExt(ref matchingMethod, thisType, name, bindingFlags, parameterTypes);
            // Type.GetMember on an interface does not return members of the interfaces it extends,
            // so those are searched one by one. The first matching method found is the one kept.
            if (matchingMethod == null && thisType.IsInterface)
            {
                foreach (Type interfaceType in thisType.GetInterfaces())
                {
                    GetMethodExt(ref matchingMethod, interfaceType, name, bindingFlags, parameterTypes);
                }
            }
            return matchingMethod;
        }

        internal static IEnumerable<PropertyInfo> GetPrimaryKeys(this Type type)
        {
            var key = type.GetDataServiceKeyAttribute();
            if (key != null)
            {
                // Key names with no matching public property are skipped, so fewer properties than
                // KeyNames can come back. The sequence is lazy and is rebuilt on each enumeration.
                foreach (var keyName in key.KeyNames)
                {
                    var property = type.GetProperty(keyName);
                    if(property != null)
                        yield return property;
                }
            }
        }

        internal static IEnumerable<PropertyInfo> GetSerializableProperties(this Type type, IEndpointFormatter endpointFormatter)
        {
            foreach (var p in type.GetProperties())
            {
                // The GetIndexParameters check leaves out indexers, which cannot be read without
                // arguments.
                if (p.PropertyType.IsValidParameter() && IsSerializableAndDeserializable(p.PropertyType, endpointFormatter) && p.GetIndexParameters().Length == 0)
                {
                    yield return p;
                }
            }
        }

        internal static bool HasStreamAttribute(this Type type)
        {
            return type.GetCustomAttributes(typeof(HasStreamAttribute), false).OfType<HasStreamAttribute>().FirstOrDefault() != null;
        }

        internal static bool IsFileType(this Type type)
        {
            return type == typeof(DataServiceStreamLink);
        }

        internal static bool IsMediaOrNamedResourceType(this Type type)
        {
            // True when the type returned by GetComplexType has any DataServiceStreamLink
            // property, or when the type carries HasStreamAttribute.
            return type.GetComplexType().GetProperties().Where(i => i.PropertyType.IsFileType()).Any() || type.HasStreamAttribute();
        }

        internal static bool IsSerializableAndDeserializable(this Type type, IEndpointFormatter endpointFormatter)
        {
            return InstanceCache.Instance.IsSerializableAndDeserializable(type, endpointFormatter);
        }

        internal static object ToPropertyType(this Type sourceType, string propertyName, object propertyValue)
        {
            var propertyInfo = sourceType.GetProperty(propertyName);
            try
            {
                // Conversion uses the current culture, so a string such as "1,5" may convert
                // differently from one machine to another. Any failure yields null instead of an
                // exception, including an unknown property name, which leaves propertyInfo null.
                return Convert.ChangeType(propertyValue, propertyInfo.PropertyType, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch
            {
                return null;
            }
        }

        private static Type GetEntityBaseTypeHelper(this Type type, IODataConnector odataConnector)
        {
            // Recursion stops at object, at an abstract class or at an interface, so no class
            // above an abstract base is ever reached.
            if (type.BaseType != null && type.BaseType != typeof(object)
                                      && !type.BaseType.IsAbstract && !type.BaseType.IsInterface)
            {
                // Returns the topmost entity found higher up; failing that, this type when it is one.
                var baseType = type.BaseType.GetEntityBaseTypeHelper(odataConnector);
                if (baseType == null && odataConnector.IsODataEntity(type))
                {
                    return type;
                }
                else
                    return baseType;
            }
            //type was Entity base type (top most in the hierarchy)
            else if (odataConnector.IsODataEntity(type))
            {
                return type;
            }
            // Null tells the caller that neither this type nor anything above it is an entity.
            return null;
        }

        private static void GetMethodExt(ref MethodInfo matchingMethod,
                                                 Type type,
                                                 string name,
                                                 BindingFlags bindingFlags,
                                                 params Type[] parameterTypes)
        {
            foreach (var candidate in type.GetMember(name, MemberTypes.Method, bindingFlags))
            {
                var method = candidate as MethodInfo;
                var parameters = method.GetParameters();
                if (parameters.Length != parameterTypes.Length)
                    continue;
                int i;
                for (i = 0; i < parameters.Length; i++)
                {
                    if (!parameters[i].ParameterType.IsSimilarType(parameterTypes[i]))
                        break;
                }
                // i reaches parameters.Length only when no parameter broke the loop; any smaller
                // value means a mismatch.
                if (i != parameters.Length)
                    continue;
                if (matchingMethod == null)
                    matchingMethod = method;
                else
                {
                    if (matchingMethod == method)
                        throw new AmbiguousMatchException("More than one matching method found!");
                }
            }
        }

        private static bool IsSimilarType(this Type thisType, Type type)
        {
            // Ref and out parameters
            if (thisType.IsByRef)
                thisType = thisType.GetElementType();
            if (type.IsByRef)
                type = type.GetElementType();

            // Array types
            if (thisType.IsArray && type.IsArray)
                return thisType.GetElementType().IsSimilarType(type.GetElementType());

            // Exactly the same type or one of them is a generic parameter type
            if (thisType == type || (thisType.IsGenericParameter || thisType == typeof(T)) && (type.IsGenericParameter || type == typeof(T)))
                return true;

            // Generic types
            if (thisType.IsGenericType && type.IsGenericType)
            {
                var thisGenericArguments = thisType.GetGenericArguments();
                var typeGenericArguments = type.GetGenericArguments();
                // Generic arguments are compared pairwise and recursively. Searching for
                // Enumerable.Where with typeof(IEnumerable<T>) matches IEnumerable<TSource>,
                // because TSource is a generic parameter and T is the marker.
                if (thisGenericArguments.Length == typeGenericArguments.Length)
                {
                    for (int i = 0; i < thisGenericArguments.Length; ++i)
                    {
                        if (!thisGenericArguments[i].IsSimilarType(typeGenericArguments[i]))
                            return false;
                    }
                    return true;
                }
            }
            // Any other pair is not similar, such as a generic type against a non-generic one, or
            // generics with different argument counts.
            return false;
        }

        /// <summary>
        /// Dummy type used for finding methods with generic parameter type
        /// Not intended to be used for any other purpose
        /// </summary>
        internal class T
        {
        }
    }
}
