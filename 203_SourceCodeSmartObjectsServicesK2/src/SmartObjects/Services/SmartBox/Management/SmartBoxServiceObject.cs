/*
 * Wraps SmartBox object key/value pairs as Name and DisplayName records, converting sequences
 * lazily.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.SmartBox.Management
{
    public class SmartBoxServiceObject
    {
        #region "Properties"

        public string DisplayName { get; set; }

        public string Name { get; set; }

        #endregion

        #region "Methods"

        /// <summary>
        /// Key becomes Name and Value becomes DisplayName; for example, the pair ("orders",
        /// "Orders") gives Name "orders" and DisplayName "Orders".
        /// </summary>
        internal static SmartBoxServiceObject Convert(KeyValuePair<string, string> value)
        {
            return new SmartBoxServiceObject()
            {
                Name = value.Key,
                DisplayName = value.Value
            };
        }

        /// <summary>
        /// Lazy through yield: the input goes through EmptyIfNull, and each pair is converted only
        /// as it is enumerated.
        /// </summary>
        internal static IEnumerable<SmartBoxServiceObject> GetEnumerable(IEnumerable<KeyValuePair<string, string>> values)
        {
            foreach (KeyValuePair<string, string> value in values.EmptyIfNull())
            {
                yield return Convert(value);
            }
        }

        #endregion
    }
}
