/*
 * Turns enum values into display text. A value listed in the mapping is looked up as a named
 * resource string, in the requested culture or, when none is given, the current thread's culture.
 * Any other value falls back to its ToString name. Looked-up strings are cached in a static
 * dictionary keyed by resource name and culture name, so every instance shares the cache, and a
 * lock guards it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SourceCode.SmartObjects.Services.Exchange
{
    internal class EnumDescriptionHelper : IEnumDescriptionHelper
    {
        /// <summary>
        /// Keyed by (resource name, culture name) and static, so it outlives instances and is
        /// shared between them.
        /// </summary>
        private static readonly IDictionary<Tuple<string, string>, string> _resourceValues = new Dictionary<Tuple<string, string>, string>();
        private readonly IReadOnlyDictionary<Enum, string> _resourceMappings;
        private readonly ResourceManager _resourceManager;

        internal EnumDescriptionHelper(ResourceManager resourceManager, IReadOnlyDictionary<Enum, string> resourceMappings)
        {
            _resourceManager = resourceManager;
            _resourceMappings = resourceMappings;
        }

        public string GetDescription(Enum @enum)
        {
            return GetDescription(@enum, null);
        }

        public string GetDescription(Enum @enum, string cultureName)
        {
            if (@enum == null)
            {
                throw new ArgumentNullException("enum");
            }

            string resourceName = null;
            // A null mapping or an unmapped value skips the resource lookup and returns the member
            // name.
            if (_resourceMappings?.TryGetValue(@enum, out resourceName) ?? false)
            {
                // A blank or whitespace culture name means the calling thread's culture. A name
                // .NET does not know makes the CultureInfo constructor throw.
                var culture = string.IsNullOrWhiteSpace(cultureName) ? Thread.CurrentThread.CurrentCulture : new CultureInfo(cultureName);
                var key = new Tuple<string, string>(resourceName, culture.Name);
                string result = null;
                lock (_resourceValues)
                {
                    // On a cache miss the string is fetched and stored while the lock is still
                    // held, so concurrent callers never add the same key twice.
                    if (_resourceValues?.TryGetValue(key, out result) != true)
                    {
                        result = _resourceManager.GetString(resourceName, culture);
                        _resourceValues.Add(key, result);
                        return result;
                    }
                }

                return result;
            }
            else
            {
                return @enum.ToString();
            }
        }
    }
}
