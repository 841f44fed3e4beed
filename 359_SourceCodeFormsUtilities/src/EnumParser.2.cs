/*
 * Maps between the names and values of the enum type T in both directions. The static constructor
 * runs once for each T used and fills three lookups: exact-case names, any-case names, and value
 * to name. Parse and TryParse read the name lookups, and ToString reads the value lookup. After
 * construction the lookups are only read.
 */
namespace SourceCode.Forms.Utilities
{
    using System;
    using System.Collections.Generic;

    public static class EnumParser<T>
    {
        static Dictionary<string, T> _caseSensitive;
        static Dictionary<string, T> _caseInsensitive;
        static Dictionary<T, string> _valueNames;
        static EnumParser()
        {
            _caseSensitive = new Dictionary<string, T>();
            _caseInsensitive = new Dictionary<string, T>();
            _valueNames = new System.Collections.Generic.Dictionary<T, string>();
            Type enumType = typeof(T);
            // Enum.GetNames and Enum.GetValues list members in the same order, so index i pairs
            // each name with its own value in the loop below.
            var values = Enum.GetNames(enumType);
            var enumValues = Enum.GetValues(enumType) as T[];
            _caseInsensitive = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            _caseSensitive = new Dictionary<string, T>(StringComparer.Ordinal);
            _valueNames = new System.Collections.Generic.Dictionary<T, string>();
            for (var i = 0; i < values.Length; i++)
            {
                var currName = values[i];
                var currVal = enumValues[i];

                _caseInsensitive.Add(currName, currVal);
                _caseSensitive.Add(currName, currVal);
                // Where two names share one value, the first name is kept for that value.
                if (!_valueNames.ContainsKey(currVal))
                    _valueNames.Add(currVal, currName);
            }
        }

        /// <summary>
        /// Wraps TryParse and turns a miss into ArgumentOutOfRangeException. For an enum with a
        /// member named Red, Parse("red") throws, but Parse("red", true) returns Red.
        /// </summary>
        public static T Parse(string candidate, bool ignoreCase = false)
        {
            T result = default(T);
            if (!TryParse(candidate, ignoreCase, out result))
                throw new ArgumentOutOfRangeException("candidate");
            return result;
        }

        public static bool TryParse(string candidate, bool ignoreCase, out T result)
        {
            // A null candidate makes Dictionary.TryGetValue throw ArgumentNullException rather
            // than return false.
            return (ignoreCase ? _caseInsensitive.TryGetValue(candidate, out result) : _caseSensitive.TryGetValue(candidate, out result));
        }

        /// <summary>
        /// Falls back to the value's own ToString when the value has no member name, for example a
        /// cast integer outside the declared members.
        /// </summary>
        public static string ToString(T value)
        {
            string name;
            if (!_valueNames.TryGetValue(value, out name))
                return value.ToString();
            return name;
        }
    }
}
