/*
 * Wraps the System.ComponentModel converters from TypeDescriptor. ChangeType throws when a
 * conversion fails, while ConvertToType returns null instead. RegisterTypeConverter attaches a
 * converter attribute to a type, so later GetConverter calls for that type use it.
 */
using System;
using System.ComponentModel;

namespace SourceCode.Install.Reflection
{
    public static class TypeConverter
    {
        public static T ChangeType<T>(object value)
        {
            return (T)ChangeType(typeof(T), value);
        }

        public static object ChangeType(Type t, object value)
        {
            System.ComponentModel.TypeConverter tc = TypeDescriptor.GetConverter(t);
            return tc.ConvertFrom(value);
        }

        public static void RegisterTypeConverter<T, TC>() where TC : System.ComponentModel.TypeConverter
        {
            TypeDescriptor.AddAttributes(typeof(T), new TypeConverterAttribute(typeof(TC)));
        }

        public static object ConvertToType(Type type, string valueString)
        {
            System.ComponentModel.TypeConverter converter = TypeDescriptor.GetConverter(type);
            object result = null;
            // Only converters that accept a string are tried. An unsupported type or a failed
            // parse both return null, so a caller cannot tell these apart from a converter that
            // returned null.
            if (converter.CanConvertFrom(valueString.GetType()))
            {
                try
                {
                    result = converter.ConvertFrom(valueString);
                }
                catch
                {
                    /* failed to convert */
                }
            }

            return result;
        }
    }
}
