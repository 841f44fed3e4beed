using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The converter class.
    /// </summary>
    public static class Converter
    {

        /// <summary>
        /// Changes the type of the given object val.
        /// </summary>
        /// <param name="value">Value to be converted.</param>
        /// <param name="toType">Value is to be converted to this type.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>Object </returns>
        public static object ChangeType(this object value, Type toType, System.Globalization.CultureInfo cultureInfo)
        {
            // Looks up the generic overload by its parameter types and closes it over toType, so
            // the runtime type gets the same conversion rules as the generic call.
            return typeof(Converter).GetMethod("ChangeType", new System.Type[] { typeof(object), typeof(System.Globalization.CultureInfo) }).MakeGenericMethod(toType).Invoke(null, new object[] { value, cultureInfo });
        }

        /// <summary>
        /// Changes the type of the given object val.
        /// </summary>
        /// <typeparam name="T">Type to be converted to.</typeparam>
        /// <param name="value">Value to be converted.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>Type T</returns>
        public static T ChangeType<T>(this object value, CultureInfo cultureInfo)
        {
            // A null culture falls back to the current thread culture, so parsing and formatting
            // follow the user's settings.
            if(cultureInfo == null)
                cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

            Type t = typeof(T);
            
            // Check the null case
            if(value == null)
                return default(T);

            // Convert from string
            if(value is string)
            {
                // Strings get special handling first because several target types cannot be
                // reached from a string by Convert.ChangeType alone.
                string stringValue = (string)value;
                // An empty string converts to the default of the target, so "" gives null for
                // nullable targets and zero for plain value types.
                if(stringValue == string.Empty && t != typeof(string))
                    return ChangeType<T>(null, cultureInfo);
                if (t == typeof(System.Guid))
                    return ChangeType<T>(new Guid(stringValue), cultureInfo);
                // Integer targets are parsed as long after dropping any decimal part, so "12.7"
                // becomes 12 and the recursive call then narrows the long to short or int.
                if(t == typeof(short) || t == typeof(int) || t == typeof(long))
                    return ChangeType<T>(long.Parse(stringValue.TrimDecimalPart(cultureInfo)), cultureInfo);
                if(t == typeof(DateTimeOffset))
                    return ChangeType<T>(DateTimeOffset.Parse(stringValue, cultureInfo), cultureInfo);
            }
            else if(typeof(T) == typeof(string))
            {
                // Any non-string value going to string is formatted with the given culture, so
                // numbers and dates follow its separators.
                return ChangeType<T>(Convert.ToString(value, cultureInfo), cultureInfo);
            }

            // A nullable target is reduced to its underlying type so Convert.ChangeType and type
            // converters see the real value type.
            if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                t = Nullable.GetUnderlyingType(t);
            
            // Invalid cast and format failures are caught so the value can still reach the
            // TypeDescriptor converter below.
            try
            {
                if(t is IConvertible || (t.IsValueType && !t.IsEnum))
                    return (T) Convert.ChangeType(value, t, cultureInfo);
            }
            catch(InvalidCastException)
            {
                // No problem, convert object then
            }
            catch(FormatException)
            {
                //No problem, convert object then
            }

            // Last resort: a type converter that accepts the source type does the work, otherwise
            // the value is cast directly and may throw InvalidCastException.
            var converter = TypeDescriptor.GetConverter(t);
            if(converter != null && converter.CanConvertFrom(value.GetType()))
                return (T) converter.ConvertFrom(null, cultureInfo, value);
            else
                return (T) value;
        }


        /// <summary>
        /// Cuts the fraction off a numeric string by truncating, not rounding, using the culture's
        /// decimal separator.
        /// </summary>
        private static string TrimDecimalPart(this string value, CultureInfo cultureInfo)
        {
            if(cultureInfo == null)
                cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

            // The separator depends on the culture, so "3,5" is cut at the comma under a culture
            // that uses one.
            int decimalPosition = value.IndexOf(cultureInfo.NumberFormat.NumberDecimalSeparator);

            // Convert .1 to 0.1
            if(decimalPosition == 0)
                return cultureInfo.NumberFormat.NativeDigits[0];

            // No decimal point, do not convert
            if(decimalPosition < 0)
                return value;

            // For "42.9" with "." as separator this returns "42".
            return value.Substring(0, decimalPosition);
        }

    }
}
