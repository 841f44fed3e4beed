/*
 * Maps enum member names to values and values back to names. Three dictionaries are filled once
 * per T by the static constructor, so each later call is a single lookup. Parse wraps TryParse and
 * turns a miss into an exception. ToString falls back to the value's own ToString when no name was
 * recorded.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities
{
    public static class EnumParser<T>
    {
        private static Dictionary<string, T> _caseSensitive;
        private static Dictionary<string, T> _caseInsensitive;
        private static Dictionary<T, string> _valueNames;

        static EnumParser()
        {
            _caseSensitive = new Dictionary<string, T>();
            _caseInsensitive = new Dictionary<string, T>();
            _valueNames = new Dictionary<T, string>();

            var type = typeof(T);
            string[] names = Enum.GetNames(type);
            T[] values = Enum.GetValues(type) as T[];

            _caseInsensitive = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            _caseSensitive = new Dictionary<string, T>(StringComparer.Ordinal);
            _valueNames = new Dictionary<T, string>();
            // GetNames and GetValues both order members by underlying value, which lets names[i]
            // pair with values[i].
            for (int i = 0; i < names.Length; i++)
            {
                var name = names[i];
                var val = values[i];
                // Two names differing only in case make Add throw here. Two names for one value
                // keep the first name for that value.
                _caseInsensitive.Add(name, val);
                _caseSensitive.Add(name, val);
                if (!_valueNames.ContainsKey(val))
                    _valueNames.Add(val, name);
            }
        }

        /// <summary>
        /// Only member names match, never numeric strings: with a member Red, Parse("red") throws
        /// ArgumentOutOfRangeException while Parse("red", true) returns Red.
        /// </summary>
        public static T Parse(string candidate, bool ignoreCase = false)
        {
            T result = default(T);
            if (TryParse(candidate, ignoreCase, out result) == false)
            {
                throw new ArgumentOutOfRangeException("candidate");
            }

            return result;
        }

        public static bool TryParse(string candidate, bool ignoreCase, out T result)
        {
            if (ignoreCase)
            {
                // A null candidate makes TryGetValue throw ArgumentNullException rather than
                // return false.
                return _caseInsensitive.TryGetValue(candidate, out result);
            }
            else
            {
                return _caseSensitive.TryGetValue(candidate, out result);
            }
        }

        /// <summary>
        /// Values with no member of their own, such as combined flags, get the enum's default
        /// formatting.
        /// </summary>
        public static string ToString(T value)
        {
            string result;
            if (_valueNames.TryGetValue(value, out result) == false)
            {
                return value.ToString();
            }

            return result;
        }
    }
}
