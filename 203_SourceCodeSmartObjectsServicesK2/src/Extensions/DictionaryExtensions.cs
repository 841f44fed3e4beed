/*
 * Reads bool and long settings from string dictionaries with a fallback, and looks up any
 * dictionary value without throwing on a missing key.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A missing key and an unparsable value are handled alike: errorCallback runs, then
        /// defaultValue is returned. bool.TryParse ignores case, so "True" and "false" parse, while
        /// "1" and "yes" fall back.
        /// </summary>
        public static bool GetBooleanValue(this Dictionary<string, string> dictionary, string key, bool defaultValue, Action errorCallback)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            string value;
            if (!dictionary.TryGetValue(key, out value))
            {
                errorCallback();
                return defaultValue;
            }

            bool result;
            if (!bool.TryParse(value, out result))
            {
                errorCallback();
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetBooleanValue. A number outside the long range also fails TryParse and
        /// falls back, so "99999999999999999999" yields defaultValue.
        /// </summary>
        public static long GetLongValue(this Dictionary<string, string> dictionary, string key, long defaultValue, Action errorCallback)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException("key");

            string value;
            if (!dictionary.TryGetValue(key, out value))
            {
                errorCallback();
                return defaultValue;
            }

            long result;
            if (!long.TryParse(value, out result))
            {
                errorCallback();
                return defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Returns default(TValue), such as null or 0, when the key is absent, so an absent key and
        /// a stored default value look the same.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            dictionary.TryGetValue(key, out TValue value);
            return value;
        }
    }
}
