/*
 * Formats single CLR values as JSON literal text with the invariant culture, so the output does
 * not depend on the current culture.
 */
using System;
using System.Globalization;

namespace SourceCode.Json
{
    /// <summary>
    /// Provides conversion to JSON standard strings.
    /// </summary>
    public class JsonConvert
    {
        // ReSharper disable InconsistentNaming
        /// <summary> Json true value. </summary>
        public static readonly string True = "true";

        /// <summary> Json false value. </summary>
        public static readonly string False = "false";

        /// <summary> Json null value. </summary>
        public static readonly string Null = "null";

        // ReSharper restore InconsistentNaming

        public static string ToString(bool value)
        {
            return value ? True : False;
        }

        public static string ToString(char value)
        {
            if (value < ' ' || value == '"' || value == '\\')
                return "\"\\u" + ((int)value).ToString("x4", CultureInfo.InvariantCulture) + "\"";
            return "\"" + char.ToString(value) + "\"";
        }

        public static string ToString(Enum value)
        {
            // Format "D" writes the underlying number, not the member name, e.g. a member with
            // value 2 gives "2", and a flags combination gives its combined number.
            return value.ToString("D");
        }

        public static string ToString(int value)
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        public static string ToString(short value)
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        [CLSCompliant(false)]
        public static string ToString(ushort value)
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        [CLSCompliant(false)]
        public static string ToString(uint value)
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }

        public static string ToString(long value)
        {
            return value.ToString(null, CultureInfo.InvariantCulture);
        }
    }
}
