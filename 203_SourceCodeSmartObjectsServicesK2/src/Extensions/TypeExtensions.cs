#region Using Directives

using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using System;
using System.Linq.Expressions;
using System.Reflection;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Determines whether the two objects serialize to the same text for the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="obj1">The item.</param>
        /// <param name="obj2">The item.</param>
        /// <returns>
        ///   <c>true</c> if both objects serialize to the same text; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreEqualObjects(this Type type, IEndpointFormatter endpointFormatter, object obj1, object obj2)
        {
            // Null on either side counts as unequal, even when both are null.
            if (obj1 == null || obj2 == null)
            {
                return false;
            }

            // Equality is textual, so it holds only if the formatter writes equal objects
            // identically, for example with the same member order.
            var obj1Text = endpointFormatter.Serialize(obj1, type);
            var obj2Text = endpointFormatter.Serialize(obj2, type);
            return obj1Text == obj2Text;
        }

        /// <summary>
        /// Deserializes the item into an array.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="serializedItemValue">The serialized item value.</param>
        public static Array DeserializeItemToArray(this Type type, IEndpointFormatter endpointFormatter, string serializedItemValue)
        {
            // This zero-length array exists only to obtain the type[] type for the fallback below.
            Array arrayItemType = Array.CreateInstance(type, 0);

            try
            {
                // A result that is already an array is returned as it is. A single object is
                // wrapped in a one-element array.
                var deserializedObject = endpointFormatter.Deserialize(serializedItemValue, type);
                var deserializedObjectAsArray = deserializedObject as Array;
                if (deserializedObjectAsArray != null)
                {
                    return deserializedObjectAsArray;
                }

                var result = Array.CreateInstance(type, 1);
                result.SetValue(deserializedObject, 0);
                return result;
            }
            catch (Exception)
            {
                // If reading the text as a single item throws, it is read as type[]. A failure
                // here propagates, and a non-array result gives null.
                return endpointFormatter.Deserialize(serializedItemValue, arrayItemType.GetType()) as Array;
            }
        }

        /// <summary>
        /// Determines whether the specified type derives from the management server base.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <exception cref="System.ArgumentNullException">type</exception>
        public static bool IsManagementServerBase(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The base class itself is excluded; only derived types return true.
            var baseType = typeof(K2ManagementServerBase);
            if (baseType == type)
            {
                return false;
            }
            return baseType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Sets the private field value.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">obj</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">fieldName</exception>
        /// <param name="type">The type.</param>
        /// <param name="obj">The Object.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldValue">The field value.</param>
        public static void SetPrivateFieldValue(this Type type, object obj, string fieldName, object fieldValue)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Instance fields are searched, public and non-public. Private fields declared only on
            // a base class are not found.
            var fieldInfo = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (fieldInfo == (FieldInfo)null)
            {
                throw new ArgumentOutOfRangeException("fieldName");
            }

            fieldInfo.SetValue(obj, fieldValue);
        }

        #region Internal Methods

        internal static PropertyInfo GetPropertyInfo(this Type type, string propertyName)
        {
            PropertyInfo propertyInfo;

            do
            {
                // Walks up the base types because private properties of a base class are not
                // returned for a derived type. Returns null when no type in the chain has the
                // property.
                propertyInfo = type.GetProperty(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                type = type.BaseType;
            } while (propertyInfo == null && type != null);

            return propertyInfo;
        }

        #endregion
    }
}
