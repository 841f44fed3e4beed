using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AssureSign.Extensions
{
    /// <summary>
    /// Typed reads of the input properties and parameters a call was given.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A missing key gives default(T), or throws when throwNotFound is set; a value is
        /// converted to T ("true" to a bool, "5" to an int).
        /// </summary>
        public static T TryGetValue<T>(this Dictionary<string, object> collection, string key, bool throwNotFound = false)
        {
            if (!collection.ContainsKey(key))
            {
                if (throwNotFound)
                    ThrowHelper.ThrowMissingCollectionKey(key);
                return default(T);
            }
            return (T)Convert.ChangeType(collection[key], Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <summary>
        /// A missing key gives the default value passed in.
        /// </summary>
        public static T TryGetValue<T>(this Dictionary<string, object> collection, string key, T defaultValue)
        {
            return collection.ContainsKey(key) ? collection.TryGetValue<T>(key, false) : defaultValue;
        }
    }
}
