/*
 * Maps enum member names to values, ignoring case. The dictionary is built once per TEnum when the
 * type is first used. Only names are accepted, so a numeric string such as "1" is not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Tools
{
    public static class EnumLookupCache<TEnum> where TEnum : struct, IConvertible
    {
        private static readonly Dictionary<string, TEnum> _dictionary = Enum.GetNames(typeof(TEnum)).ToDictionary(x => x, x => (TEnum)Enum.Parse(typeof(TEnum), x), StringComparer.OrdinalIgnoreCase);

        public static TEnum Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }
            // An unknown name throws KeyNotFoundException, while null or empty throws
            // ArgumentNullException first.
            return _dictionary[value];
        }

        public static bool TryParse(string value, out TEnum result)
        {
            result = default(TEnum);
            // Null or unknown names return false and leave the result at its default value.
            return value != null && _dictionary.TryGetValue(value, out result);
        }
    }
}
