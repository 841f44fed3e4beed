/*
 * Reflection helpers over CLR types for mapping OData client classes into service objects. Several
 * ask the IODataConnector whether a type is an entity, and use the answer to find the topmost
 * entity base class and properties holding entities or entity collections. Others read the
 * DataServiceKey and HasStream attributes to list key properties or detect stream-bearing types.
 * GetMethodExt finds a single method by name and parameter types, letting generic parameters match
 * the nested placeholder class T, and throws when two candidates fit.
 */
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Data.Services.Common;
using System.Linq;
using System.Reflection;
using EndpointExtensionsTypeExtensions = SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.TypeExtensions;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// Only attributes declared on this exact type are read because inherit is false, and a
        /// null type returns null instead of throwing.
        /// </summary>
        internal static DataServiceKeyAttribute GetDataServiceKeyAttribute(this global::System.Type type)
        {
            if (type == null)
            {
                return null;
            }

            return type.GetCustomAttributes(typeof(DataServiceKeyAttribute), false).
                FirstOrDefault() as DataServiceKeyAttribute;
        }

        /// <summary>
        /// Returns the highest base class the connector calls an entity, else the type itself,
        /// which is never tested. Example: C : B : A : object with A and B entities gives A, since
        /// the helper recurses to A, stops at object and returns A.
        /// </summary>
        internal static Type GetEntityBaseType(this global::System.Type type, IODataConnector odataConnector)
        {
            if (type.BaseType == null)
            {
                return type;
            }

            var baseEntityType = type.BaseType.GetEntityBaseTypeHelper(odataConnector);

            if (baseEntityType != null)
            {
                return baseEntityType;
            }

            return type;
        }

        internal static IEnumerable<PropertyInfo> GetEntityCollectionProperties(this global::System.Type type, IODataConnector odataConnector)
        {
            // A property qualifies only when its type is an array or enumerable and the connector
            // accepts the element type as an entity.
            return type.GetProperties().Where(p => p.PropertyType.IsValidArrayOrEnumerable() && odataConnector.IsODataEntity(p.PropertyType.GetArrayOrEnumerableElementType()));
        }

        internal static IEnumerable<PropertyInfo> GetEntityProperties(this global::System.Type type, IODataConnector odataConnector)
        {
            return type.GetProperties().Where(p => odataConnector.IsODataEntity(p.PropertyType.GetComplexType()));
        }

        internal static MethodInfo GetMethodExt(this global::System.Type thisType, string name, BindingFlags bindingFlags, params Type[] parameterTypes)
        {
            MethodInfo matchingMethod = null;

            GetMethodExt(ref matchingMethod, thisType, name, bindingFlags, parameterTypes);

            // GetMember on an interface omits members of the interfaces it extends, so when
            // nothing is found directly all inherited interfaces are searched; a match in two of
            // them throws AmbiguousMatchException.
            if ((matchingMethod == null) && (thisType.IsInterface))
            {
                foreach (Type interfaceType in thisType.GetInterfaces())
                {
                    GetMethodExt(ref matchingMethod, interfaceType, name, bindingFlags, parameterTypes);
                }
            }

            return matchingMethod;
        }

        internal static IEnumerable<PropertyInfo> GetPrimaryKeys(this global::System.Type type)
        {
            var dataServiceKeyAttribute = type.GetDataServiceKeyAttribute();
            if (dataServiceKeyAttribute != null)
            {
                // Yields lazily in the attribute's key order; key names with no public property of
                // that name are skipped, and a type without the attribute yields nothing.
                foreach (var primaryKey in dataServiceKeyAttribute.KeyNames)
                {
                    var primaryKeyPropertyInfo = type.GetProperty(primaryKey);
                    if (primaryKeyPropertyInfo != null)
                    {
                        yield return primaryKeyPropertyInfo;
                    }
                }
            }
        }

        internal static IEnumerable<PropertyInfo> GetSerializableProperties(this global::System.Type type, IEndpointFormatter endpointFormatter)
        {
            foreach (PropertyInfo propertyInfo in type.GetProperties())
            {
                // Indexers are excluded because they take index parameters and cannot be read as
                // one value.
                if (propertyInfo.PropertyType.IsValidParameter() && propertyInfo.PropertyType.IsSerializableAndDeserializable(endpointFormatter) && propertyInfo.GetIndexParameters().Length == 0)
                {
                    yield return propertyInfo;
                }
            }
        }

        internal static bool HasStreamAttribute(this global::System.Type type)
        {
            return type.GetCustomAttributes(typeof(HasStreamAttribute), false).OfType<HasStreamAttribute>().FirstOrDefault() != null;
        }

        internal static bool IsFileType(this global::System.Type type)
        {
            return type == typeof(DataServiceStreamLink);
        }

        internal static bool IsMediaOrNamedResourceType(this global::System.Type type)
        {
            // A single DataServiceStreamLink property on the complex form of the type is enough,
            // even without HasStream on the type.
            return type.GetComplexType().GetProperties().Where(i => i.PropertyType.IsFileType()).Any() || type.HasStreamAttribute();
        }

        internal static bool IsSerializableAndDeserializable(this global::System.Type type, IEndpointFormatter endpointFormatter)
        {
            return InstanceCache.Instance.IsSerializableAndDeserializable(type, endpointFormatter);
        }

        internal static object ToPropertyType(this global::System.Type sourceType, string propertyName, object propertyValue)
        {
            var propertyInfo = sourceType.GetProperty(propertyName);

            try
            {
                // Uses the current culture, so a value like "1,5" converts differently per
                // culture. Any failure returns null, including an unknown property name, because
                // the null PropertyInfo is dereferenced inside the try; "12" to an int property
                // gives 12, "abc" gives null.
                return Convert.ChangeType(propertyValue, propertyInfo.PropertyType, System.Globalization.CultureInfo.CurrentCulture);
            }
            catch
            {
                return null;
            }
        }

        private static Type GetEntityBaseTypeHelper(this global::System.Type type, IODataConnector odataConnector)
        {
            // Recursion halts below object, abstract classes and interfaces, so an entity class
            // above an abstract class is never reached.
            if ((type.BaseType != null) && (type.BaseType != typeof(object)) && (!type.BaseType.IsAbstract) && (!type.BaseType.IsInterface))
            {
                var baseType = type.BaseType.GetEntityBaseTypeHelper(odataConnector);

                // Returns the topmost entity found higher up; failing that, this type when it is
                // one; otherwise null.
                return baseType ?? ((odataConnector.IsODataEntity(type)) ? type : null);
            }

            // Reached when the parent cannot be walked; the type is returned only if the connector
            // treats it as an entity.
            if (odataConnector.IsODataEntity(type))
            {
                return type;
            }

            return null;
        }

        private static void GetMethodExt(ref MethodInfo matchingMethod, Type type, string name, BindingFlags bindingFlags, params Type[] parameterTypes)
        {
            foreach (MethodInfo methodInfo in type.GetMember(name, MemberTypes.Method, bindingFlags))
            {
                var parameters = methodInfo.GetParameters();
                // Candidates need the exact parameter count, then IsSimilarType at each position;
                // the index reaching the count means every position matched.
                if (parameters.Length == parameterTypes.Length)
                {
                    int index = 0;
                    for (; index < parameters.Length; index++)
                    {
                        if (!parameters[index].ParameterType.IsSimilarType(parameterTypes[index]))
                        {
                            break;
                        }
                    }

                    if (index == parameters.Length)
                    {
                        if (matchingMethod == null)
                        {
                            matchingMethod = methodInfo;
                        }
                        else
                        {
                            // The ref slot persists across calls, so a second match in this type
                            // or in another searched interface raises this exception.
                            throw new AmbiguousMatchException("More than one matching method found!");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// By-ref wrappers are removed first, so a ref int parameter matches typeof(int) as well as
        /// its by-ref form.
        /// </summary>
        private static bool IsSimilarType(this global::System.Type thisType, Type type)
        {
            if (thisType.IsByRef)
            {
                thisType = thisType.GetElementType();
            }

            if (type.IsByRef)
            {
                type = type.GetElementType();
            }

            if (thisType.IsArray && type.IsArray)
            {
                return thisType.GetElementType().IsSimilarType(type.GetElementType());
            }

            // A generic parameter or the placeholder T on one side matches a generic parameter or
            // T on the other, so a parameter declared as TElement is found by passing typeof(T).
            if (thisType == type ||
                (thisType.IsGenericParameter || thisType == typeof(T)) && (type.IsGenericParameter || type == typeof(T)))
            {
                return true;
            }

            if (thisType.IsGenericType && type.IsGenericType)
            {
                // Generic types are compared argument by argument once their counts agree;
                // List<TElement> against List<T> is similar because TElement is a generic
                // parameter.
                var thisTypeGenericArguments = thisType.GetGenericArguments();
                var typeGenericArguments = type.GetGenericArguments();

                if (thisTypeGenericArguments.Length == typeGenericArguments.Length)
                {
                    for (int i = 0; i < thisTypeGenericArguments.Length; i++)
                    {
                        if (!thisTypeGenericArguments[i].IsSimilarType(typeGenericArguments[i]))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Type name T is used to Assert the generic parameter types in an expression for reflection method calls eg: query.CreateQuery<T>(null);
        /// </summary>
        internal class T { }
    }
}
