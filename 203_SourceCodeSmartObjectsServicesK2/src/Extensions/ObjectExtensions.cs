/*
 * Reflection and conversion helpers for arbitrary objects: reading a property by name, and
 * converting a boxed value to a target type through either Convert.ChangeType or the type's
 * TypeDescriptor converter.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Extension methodss for the <see cref="System.Object"/> class.
    /// </summary>
    internal static class ObjectExtensions
    {
        internal static object GetPropertyValue(this object obj, string fieldName)
        {
            obj.ThrowIfNull(nameof(obj));

            // If the lookup returns null, the next check throws an ArgumentException named
            // propertyValue.
            var propertyValue = TypeExtensions.GetPropertyInfo(obj.GetType(), fieldName);
            propertyValue.ThrowIfNull(nameof(propertyValue));

            return propertyValue.GetValue(obj);
        }

        /// <summary>
        /// Tries to parse the specified value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objectValue">The object value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidCastException"></exception>   
        internal static bool TryParse<T>(this object objectValue, out T value)
        {
            var type = typeof(T);
            // Non-nullable value types use Convert.ChangeType, which throws on bad input instead
            // of returning false; for example, "42" with T as int gives 42.
            if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
            {
                value = (T)Convert.ChangeType(objectValue, type);
                return true;
            }

            // Reference and nullable types go through the TypeDescriptor converter, and conversion
            // errors surface as exceptions.
            var converter = TypeDescriptor.GetConverter(type);
            if (converter != null)
            {
                value = (T)converter.ConvertFrom(objectValue);
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
