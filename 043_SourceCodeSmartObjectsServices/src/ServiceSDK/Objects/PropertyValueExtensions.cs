/*
 * Extension methods that read typed values from a ServiceObject property or a Method parameter by
 * name. Every getter first calls TryGetPropertyValue or TryGetParameterValue, which treat null,
 * empty and "SCNULL" values as missing; properties are also missing when clear or empty by
 * behaviour. The getters then convert the value with a type-specific parser or Convert.ChangeType.
 * A missing value gives null, an empty array, or true with a null result, depending on the getter.
 * Text that does not parse throws from the parser.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects {
    using System;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using System.ComponentModel;
    using System.Linq;

    public static class PropertyValueExtensions {
        #region Common

        public static bool TryGetPropertyValue(this ServiceObject serviceObject, string propertyName, out object value) {
            value = null;
            return TryGetPropertyValue<object>(serviceObject, propertyName, out value);
        }

        /// <summary>
        /// Returns false when there is no usable value, leaving value as default(T). Otherwise it
        /// converts the value to T. Example: T = int with a property value "42" runs through
        /// Int32Converter and yields 42, while a boxed 42 is cast directly.
        /// </summary>
        public static bool TryGetPropertyValue<T>(this ServiceObject serviceObject, string propertyName, out T value) {
            value = default(T);
            Type type = typeof(T);
            Property property = serviceObject.Properties[propertyName];
            if (property.IsClear)
                return false;
            switch (property.ValueBehaviour) {
                case ValueBehaviour.Clear:
                case ValueBehaviour.Empty:
                    return false;
                default:
                    // A null value counts as found only when T is a Nullable<> type, and value
                    // then stays null. For object or any reference type, a null value is a miss.
                    if (property.Value == null) {
                        if (Nullable.GetUnderlyingType(type) != null)
                            return true;
                        else
                            return false;
                    }
                    string str = property.Value.ToString();
                    // An empty string form, or "SCNULL" in any casing, is treated as no value.
                    if (string.IsNullOrEmpty(str) || str.Equals("SCNULL", StringComparison.InvariantCultureIgnoreCase))
                        return false;
                    else {
                        // A value already assignable to T is cast as it is, so with T = object the
                        // raw value comes back. Otherwise the string form goes through the type's
                        // converter, which throws if it cannot handle the text.
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                        if (converter != null) {
                            if (typeof(T).IsAssignableFrom(property.Value.GetType()))
                                value = (T)property.Value;
                            else
                                value = (T)converter.ConvertFromString(str);
                        }
                        else
                            value = (T)property.Value;
                        return true;
                    }
            }
        }

        /// <summary>
        /// Unlike the property lookup, this has no clear or empty behaviour check, and it returns
        /// the raw value without conversion. Only null, empty and "SCNULL" count as missing.
        /// </summary>
        public static bool TryGetParameterValue(this Method method, string parameterName, out object value) {
            value = null;
            MethodParameter parameter = method.MethodParameters[parameterName];
            if (parameter.Value == null)
                return false;

            string str = parameter.Value.ToString();
            if (string.IsNullOrEmpty(str) || str.Equals("SCNULL", StringComparison.InvariantCultureIgnoreCase))
                return false;

            value = parameter.Value;
            return true;
        }

        #endregion

        #region Boolean

        /// <summary>
        /// Shorthand accepted for true and false, compared case-insensitively. Anything else falls
        /// through to bool.Parse, which accepts "true" or "false" in any casing and throws
        /// otherwise. Examples: "yes" gives true, "FALSE" gives false through bool.Parse, and
        /// "maybe" throws.
        /// </summary>
        private static readonly string[] _T = new string[] { "T", "1", "Y", "YES" };
        private static readonly string[] _F = new string[] { "F", "0", "N", "NO" };

        /// <summary>
        /// Returns null when the property has no usable value.
        /// </summary>
        public static bool? GetBool(this ServiceObject serviceObject, string propertyName) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            string strValue = value.ToString();
            if (string.IsNullOrEmpty(strValue))
                return null;
            if (_T.Contains(strValue, StringComparer.OrdinalIgnoreCase))
                return true;
            if (_F.Contains(strValue, StringComparer.OrdinalIgnoreCase))
                return false;
            return bool.Parse(strValue);
        }
        public static bool? GetBool(this Method method, string parameterName) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            string strValue = value.ToString();
            if (string.IsNullOrEmpty(strValue))
                return null;
            if (_T.Contains(strValue, StringComparer.OrdinalIgnoreCase))
                return true;
            if (_F.Contains(strValue, StringComparer.OrdinalIgnoreCase))
                return false;
            return bool.Parse(strValue);
        }

        #endregion

        #region Numbers

        /// <summary>
        /// The numeric parsers use the current culture. Out-of-range text such as "256" for a byte
        /// throws OverflowException, and non-numeric text throws FormatException.
        /// </summary>
        public static byte? GetByte(this ServiceObject serviceObject, string propertyName) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            return byte.Parse(value.ToString());
        }
        public static byte? GetByte(this Method method, string parameterName) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return byte.Parse(value.ToString());
        }

        /// <summary>
        /// DateTime.Parse reads the text with the current culture, so which date formats are
        /// accepted depends on it.
        /// </summary>
        public static DateTime? GetDateTime(this ServiceObject serviceObject, string propertyName) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            return DateTime.Parse(value.ToString());
        }
        public static DateTime? GetDateTime(this Method method, string parameterName) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return DateTime.Parse(value.ToString());
        }

        /// <summary>
        /// new Guid(string) accepts the standard Guid text formats and throws FormatException for
        /// anything else.
        /// </summary>
        public static Guid? GetGuid(this ServiceObject serviceObject, string propertyName) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            string strValue = value.ToString();
            return new Guid(strValue);
        }
        public static Guid? GetGuid(this Method method, string parameterName) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            string strValue = value.ToString();
            return new Guid(strValue);
        }

        public static int? GetInt32(this ServiceObject serviceObject, string propertyName) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            return int.Parse(value.ToString());
        }
        public static int? GetInt32(this Method method, string parameterName) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return int.Parse(value.ToString());
        }

        #endregion

        #region Enum

        /// <summary>
        /// Returns true with a null result when the property has no usable value. It returns false
        /// only when text is present but names no member of T.
        /// </summary>
        public static bool TryGetEnum<T>(this ServiceObject serviceObject, string propertyName, out T? result) where T : struct, IComparable, IFormattable, IConvertible {
            result = null;
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return true;
            var str = value.ToString();
            if (string.IsNullOrEmpty(str))
                return true;
            T tmp;
            if (!EnumTryParse<T>(str, out tmp))
                return false;
            result = tmp;
            return true;
        }

        public static bool TryGetEnum<T>(this Method method, string parameterName, out T? result) where T : struct, IComparable, IFormattable, IConvertible {
            result = null;
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return true;
            var str = value.ToString();
            if (string.IsNullOrEmpty(str))
                return true;
            T tmp;
            if (!EnumTryParse<T>(str, out tmp))
                return false;
            result = tmp;
            return true;
        }

        /// <summary>
        /// Accepts member names only, ignoring case. With a member Red, "Red" passes the exact
        /// IsDefined check and "red" is found by the name loop. Numeric text such as "1", or a
        /// comma list of names, matches no name and fails.
        /// </summary>
        private static bool EnumTryParse<T>(string str, out T result) {
            result = default(T);
            if (string.IsNullOrEmpty(str))
                return false;
            if (Enum.IsDefined(typeof(T), str)) {
                result = (T)Enum.Parse(typeof(T), str, ignoreCase: true);
                return true;
            }
            foreach (var item in Enum.GetNames(typeof(T))) {
                if (item.Equals(str, StringComparison.OrdinalIgnoreCase)) {
                    result = (T)Enum.Parse(typeof(T), str, ignoreCase: true);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region String

        /// <summary>
        /// Returns the value's string form, or null when the lookup fails. The flag decides whether
        /// an empty string comes back as empty or as null.
        /// </summary>
        public static string GetString(this ServiceObject serviceObject, string propertyName, bool emptyStringIsSignificant = false) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;

            string str = value.ToString();
            if (str == null)
                return null;

            if (string.IsNullOrEmpty(str)) {
                if (!emptyStringIsSignificant)
                    return null;
                return str;
            }

            return str;
        }

        public static string GetString(this Method method, string parameterName, bool emptyStringIsSignificant = false) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;

            string str = value.ToString();
            if (str == null)
                return null;

            if (string.IsNullOrEmpty(str)) {
                if (!emptyStringIsSignificant)
                    return null;
                return str;
            }

            return str;
        }

        #endregion

        #region Split

        /// <summary>
        /// When there is no usable value this ServiceObject overload returns an empty array, while
        /// the Method overload below returns null.
        /// </summary>
        public static T[] GetSplit<T>(this ServiceObject serviceObject, string propertyName, char[] separator, Converter<string, T> converter = null) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return new T[0];
            return Split<T>(value.ToString(), separator, converter);
        }

        public static T[] GetSplit<T>(this Method method, string parameterName, char[] separator, Converter<string, T> converter = null) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return Split<T>(value.ToString(), separator, converter);
        }

        /// <summary>
        /// Unlike the generic overloads, the pieces are not trimmed. Empty pieces are dropped
        /// unless other options are passed.
        /// </summary>
        public static string[] GetSplit(this ServiceObject serviceObject, string propertyName, char[] separator, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return new string[0];
            var str = value.ToString();
            if (string.IsNullOrEmpty(str))
                return new string[0];
            return str.Split(separator, options);
        }

        public static string[] GetSplit(this Method method, string parameterName, char[] separator, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            var str = value.ToString();
            if (string.IsNullOrEmpty(str))
                return new string[0];
            return str.Split(separator, options);
        }

        /// <summary>
        /// Splits, trims, drops blank pieces, then converts each piece. Example: " 1, ,2 " with ','
        /// and T = int becomes [" 1"," ","2 "], then ["1","","2"], then ["1","2"], giving [1,2].
        /// </summary>
        private static T[] Split<T>(string str, char[] separator, Converter<string, T> converter = null) {
            if (string.IsNullOrEmpty(str))
                return new T[0];

            var splits = str.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            if (splits == null || splits.Length == 0)
                return new T[0];

            // The default conversion is Convert.ChangeType, which throws when a piece cannot be
            // converted; a supplied converter replaces it entirely.
            Converter<string, T> fn = (n => { return (T)Convert.ChangeType(n, typeof(T)); });
            if (converter != null)
                fn = converter;
            var result =
                splits.
                Where(n => { return !string.IsNullOrEmpty(n); }).
                Select(n => { return n.Trim(); }).
                Where(n => { return !string.IsNullOrEmpty(n); }).
                Select(n => { return fn(n); });
            var arr = result.ToArray();
            if (arr == null || arr.Length == 0)
                return new T[0];
            return arr;
        }

        #endregion

        #region URI

        /// <summary>
        /// The Uri constructor throws UriFormatException when the text is not a valid URI of the
        /// requested kind.
        /// </summary>
        public static Uri GetUri(this ServiceObject serviceObject, string propertyName, UriKind uriKind) {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            return new Uri(value.ToString(), uriKind);
        }

        public static Uri GetUri(this Method method, string parameterName, UriKind uriKind) {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return new Uri(value.ToString(), uriKind);
        }

        #endregion

        #region Nullable

        /// <summary>
        /// Converts the raw value rather than its string form. Example: a string "12" with T = int
        /// gives 12, while "abc" makes Convert.ChangeType throw FormatException.
        /// </summary>
        public static Nullable<T> GetNullable<T>(this ServiceObject serviceObject, string propertyName) where T : struct {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static Nullable<T> GetNullable<T>(this Method method, string parameterName) where T : struct {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        #endregion

        #region Reference

        /// <summary>
        /// Converts the raw value with Convert.ChangeType. With T = string, a convertible value
        /// gives its string form; a value that cannot be converted to T throws
        /// InvalidCastException.
        /// </summary>
        public static T GetValue<T>(this ServiceObject serviceObject, string propertyName) where T : class {
            object value;
            if (!serviceObject.TryGetPropertyValue(propertyName, out value))
                return null;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static T GetValue<T>(this Method method, string parameterName) where T : class {
            object value;
            if (!method.TryGetParameterValue(parameterName, out value))
                return null;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        #endregion
    }
}
