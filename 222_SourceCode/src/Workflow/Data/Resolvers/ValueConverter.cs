/*
 * Converts runtime values between CLR types, plain strings and XML lexical text. ToStringList
 * flattens any value into strings for list-style consumers. ConvertTo first maps null or an empty
 * string for a value type to the type's default, returns exact-type matches unchanged, handles
 * Base64 for byte arrays, and otherwise parses the value's text. It parses with XmlConvert when
 * asked; otherwise it calls the target type's static Parse(string). ToXmlString goes the other way
 * and formats a value of a known type in XmlConvert's culture-invariant form. GetDefaultValue
 * keeps one boxed default per value type in a static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.ComponentModel;
using System.Collections;
using System.Globalization;

namespace SourceCode.Workflow.Data.Resolvers
{
    internal static class ValueConverter
    {
        /// <summary>
        /// Converts a value into a string, or a list of string.
        /// </summary>
        public static IEnumerable<String> ToStringList(object value)
        {
            // Strings are tested before IEnumerable because string is itself a sequence of chars;
            // without this check "ab" would flatten into "a" and "b".
            string text = value as string;
            if (text != null)
                return new[] { text };

            // Nested sequences are flattened recursively and lazily, on enumeration. For example,
            // ["a", [1, null], ""] yields "a", "1", "": the empty string is kept because it is a
            // string, while the null is dropped by the branch below.
            var sequence = value as IEnumerable;
            if (sequence != null)
                return from item in sequence.Cast<object>()
                       from str in ToStringList(item)
                       select str;

            // Convert.ToString turns null into an empty string, so a null value gives an empty
            // sequence; the current culture applies, so 1.5 may become "1,5".
            value = Convert.ToString(value, CultureInfo.CurrentCulture);
            if (string.IsNullOrEmpty((string)value))
                return Enumerable.Empty<string>();

            return new[] { (string)value };
        }

        /// <summary>
        /// This two-argument overload always takes the Parse(string) path, not XmlConvert, for
        /// types that need parsing.
        /// </summary>
        public static object ConvertTo(object value, Type type)
        {
            return ConvertTo(value, type, false);
        }

        /// <summary>
        /// The value is unboxed to exactly the given type, so it must already be boxed as that
        /// type; a boxed int passed with typeof(long) throws InvalidCastException.
        /// </summary>
        public static string ToXmlString(object value, Type type)
        {
            if (type == typeof(bool))
            {
                return XmlConvert.ToString((bool)value);
            }
            if (type == typeof(byte))
            {
                return XmlConvert.ToString((byte)value);
            }
            if (type == typeof(char))
            {
                return XmlConvert.ToString((char)value);
            }
            if (type == typeof(DateTime))
            {
                // Unspecified mode writes the date and time without any time zone designator.
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Unspecified);
            }
            if (type == typeof(DateTimeOffset))
            {
                return XmlConvert.ToString((DateTimeOffset)value);
            }
            if (type == typeof(decimal))
            {
                return XmlConvert.ToString((decimal)value);
            }
            if (type == typeof(double))
            {
                return XmlConvert.ToString((double)value);
            }
            if (type == typeof(Guid))
            {
                return XmlConvert.ToString((Guid)value);
            }
            if (type == typeof(short))
            {
                return XmlConvert.ToString((short)value);
            }
            if (type == typeof(int))
            {
                return XmlConvert.ToString((int)value);
            }
            if (type == typeof(long))
            {
                return XmlConvert.ToString((long)value);
            }
            if (type == typeof(sbyte))
            {
                return XmlConvert.ToString((sbyte)value);
            }
            if (type == typeof(float))
            {
                return XmlConvert.ToString((float)value);
            }
            // Strings pass through untouched, so null stays null.
            if (type == typeof(string))
            {
                return (string)value;
            }
            if (type == typeof(TimeSpan))
            {
                return XmlConvert.ToString((TimeSpan)value);
            }
            if (type == typeof(ushort))
            {
                return XmlConvert.ToString((ushort)value);
            }
            if (type == typeof(uint))
            {
                return XmlConvert.ToString((uint)value);
            }
            if (type == typeof(ulong))
            {
                return XmlConvert.ToString((ulong)value);
            }
            // For byte arrays, null stays null, a string is returned as-is because it is taken to
            // be Base64 already, a byte[] is encoded to Base64, and any other value type throws
            // NotSupportedException.
            if (type == typeof(byte[]))
            {
                if (value == null)
                {
                    return null;
                }
                if (value.GetType() == typeof(string))
                {
                    return (String)value;
                }
                if (value.GetType() == typeof(byte[]))
                {
                    return Convert.ToBase64String((byte[])value);
                }
                throw new NotSupportedException();
            }
            return ConvertTo(value, type).ToString();
        }

        /// <summary>
        /// Converts a value to the given type.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="type">Type to convert to</param>
        /// <returns>converted object</returns>
        public static object ConvertTo(object value, Type type, bool useXmlConvert)
        {
            // Null becomes the target type's default, for example 0 for int and null for any
            // reference type.
            if (value == null)
            {
                return GetDefaultValue(type);
            }
            // An empty string aimed at a value type also yields the default: "" to int gives 0,
            // and "" to DateTime gives DateTime.MinValue.
            if (type.IsValueType && value.GetType().Equals(typeof(string)) &&  ((string)value).Length == 0)
            {
                return GetDefaultValue(type);
            }
            if (value.GetType().Equals(type))
            {
                return value;
            }

            object retval = null;

            if (type.IsAssignableFrom(value.GetType()))
            {
                TypeConverter converter = new TypeConverter();
                retval = converter.ConvertTo(value, type);
            }
            else if (type == typeof(byte[]) && value.GetType() == typeof(string))
            {
                // A string aimed at byte[] is decoded as Base64; text that is not valid Base64
                // throws FormatException.
                retval = Convert.FromBase64String(value.ToString());
            }
            else if (type == typeof(string) && value.GetType() == typeof(byte[]))
            {
                retval = Convert.ToBase64String((byte[])value);
            }
            else if (type == typeof(Uri))
            {
                if (value != null)
                {
                    retval = value.ToString();
                }
                else {
                    retval = string.Empty;
                }
            }
            else
            {
                // In XmlConvert mode the value's text is parsed with culture-invariant XML rules,
                // so "1.5" becomes 1.5 as a double in any culture. Types not listed fall through
                // to the Parse(string) path.
                if (useXmlConvert)
                {
                    if (type == typeof(bool))
                    {
                        // bool.ToString gives "True", which XmlConvert rejects; lowercasing turns
                        // it into the accepted "true".
                        return XmlConvert.ToBoolean(value.ToString().ToLower());  //Cast from XmlVariant to XmlType is not supported trying to convert boolean with capital F
                    }
                    if (type == typeof(byte))
                    {
                        return XmlConvert.ToByte(value.ToString());
                    }
                    if (type == typeof(char))
                    {
                        return XmlConvert.ToChar(value.ToString());
                    }
                    if (type == typeof(DateTime))
                    {
                        return XmlConvert.ToDateTime(value.ToString());
                    }
                    if (type == typeof(DateTimeOffset))
                    {
                        return XmlConvert.ToDateTimeOffset(value.ToString());
                    }
                    if (type == typeof(decimal))
                    {
                        return XmlConvert.ToDecimal(value.ToString());
                    }
                    if (type == typeof(double))
                    {
                        return XmlConvert.ToDouble(value.ToString());
                    }
                    if (type == typeof(Guid))
                    {
                        return XmlConvert.ToGuid(value.ToString());
                    }
                    if (type == typeof(short))
                    {
                        return XmlConvert.ToInt16(value.ToString());
                    }
                    if (type == typeof(int))
                    {
                        return XmlConvert.ToInt32(value.ToString());
                    }
                    if (type == typeof(long))
                    {
                        return XmlConvert.ToInt64(value.ToString());
                    }
                    if (type == typeof(sbyte))
                    {
                        return XmlConvert.ToSByte(value.ToString());
                    }
                    if (type == typeof(float))
                    {
                        return XmlConvert.ToSingle(value.ToString());
                    }
                    if (type == typeof(string))
                    {
                        return value.ToString();
                    }
                    if (type == typeof(TimeSpan))
                    {
                        return XmlConvert.ToTimeSpan(value.ToString());
                    }
                    if (type == typeof(ushort))
                    {
                        return XmlConvert.ToUInt16(value.ToString());
                    }
                    if (type == typeof(uint))
                    {
                        return XmlConvert.ToUInt32(value.ToString());
                    }
                    if (type == typeof(ulong))
                    {
                        return XmlConvert.ToUInt64(value.ToString());
                    }
                    return ConvertTo(value, type);
                }
                else
                {
                    // Types without a public static Parse(string) cannot be converted here; parse
                    // failures surface wrapped in TargetInvocationException because the call goes
                    // through reflection.
                    MethodInfo castMethod = type.GetMethod("Parse", new[] { typeof(string) });

                    if (castMethod == null)
                    {
                        throw new InvalidCastException("Unable to cast result.");
                    }

                    retval = castMethod.Invoke(type, new object[] { value });
                }
            }

            return retval;
        }

        /// <summary>
        /// Reference types default to null; a value type is zero-initialized once through Activator
        /// and its boxed default is reused on later calls.
        /// </summary>
        private static object GetDefaultValue(Type t)
        {
            if (!t.IsValueType)
                return null;

            object retval;
            if (cache.TryGetValue(t, out retval))
            {
                return retval;
            }

            retval = Activator.CreateInstance(t);
            cache[t] = retval;
            return retval;
        }

        /// <summary>
        /// This cache is static, so every caller of the converter shares it.
        /// </summary>
        static readonly Dictionary<Type, object> cache = new Dictionary<Type, object>();
    }
}
