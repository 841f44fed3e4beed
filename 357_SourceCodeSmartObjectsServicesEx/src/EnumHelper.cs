/*
 * Builds lookup tables once per enum type T, so strings can be parsed to members and members
 * printed by name without repeated reflection. The static constructor fills every table from
 * Enum.GetNames and Enum.GetValues, whose arrays are index-aligned. TryParse tries the name table
 * first and then the numeric-string table, and Parse wraps it with an exception.
 */
using System.Collections.Generic;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Exchange
{
    static class EnumHelper<T>
    {
        static Dictionary<string, T> _caseSensitive = new Dictionary<string, T>();
        static Dictionary<string, T> _caseInsensitive = new Dictionary<string, T>();
        static Dictionary<string, T> _longValues = new Dictionary<string, T>();
        static Dictionary<T, string> _valueNames = new Dictionary<T, string>();
        static T[] _values;
        static string[] _names;

        /// <summary>
        /// Runs once per closed type before first use. If T is not an enum, GetNames throws, and
        /// every later use of that EnumHelper&lt;T&gt; fails with a TypeInitializationException.
        /// </summary>
        static EnumHelper()
        {
            var type = typeof(T);
            _names = System.Enum.GetNames(type);
            _values = System.Enum.GetValues(type) as T[];

            _caseInsensitive = new Dictionary<string, T>(System.StringComparer.OrdinalIgnoreCase);
            _caseSensitive = new Dictionary<string, T>(System.StringComparer.Ordinal);
            _longValues = new Dictionary<string, T>();
            _valueNames = new Dictionary<T, string>();

            for (var i = 0; i < _names.Length; i++)
            {
                var name = _names[i];
                var value = _values[i];
                _caseInsensitive.Add(name, value);
                _caseSensitive.Add(name, value);
                // Numeric keys use the invariant text of the value widened to long: a member with
                // value 3 is keyed "3".
                _longValues.Add(System.Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture), value);
                _valueNames.Add(value, name);
            }
        }

        /// <summary>
        /// Returns the same cached array on every call.
        /// </summary>
        internal static T[] GetValues()
        {
            return _values;
        }

        public static T Parse(string candidate, bool ignoreCase = false)
        {
            var result = default(T);
            if (!TryParse(candidate, ignoreCase, out result))
            {
                throw new System.ArgumentOutOfRangeException("candidate");
            }

            return result;
        }

        public static bool TryParse(string candidate, bool ignoreCase, out T result)
        {
            // Null or empty input fails without throwing and yields default(T).
            if (string.IsNullOrEmpty(candidate))
            {
                result = default(T);
                return false;
            }

            var s = ignoreCase
                ? _caseInsensitive.TryGetValue(candidate, out result)
                : _caseSensitive.TryGetValue(candidate, out result);

            // The numeric fallback matches the exact invariant text only, so "3" parses but "03"
            // or " 3" does not, and ignoreCase has no effect on it.
            if (!s)
            {
                s = _longValues.TryGetValue(candidate, out result);
            }

            return s;
        }

        /// <summary>
        /// Values with no entry, such as undefined numeric values, fall back to the value's own
        /// ToString.
        /// </summary>
        public static string ToString(T value)
        {
            if (!_valueNames.TryGetValue(value, out var result))
            {
                return value.ToString();
            }

            return result;
        }
    }
}
