using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Extensions;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// Used to compare JTokens by looking for and comparing the values of the "value" key.
    /// </summary>
    internal class JTokenValueKeyComparer : IEqualityComparer<JToken>
    {
        private const string _valueKey = "value";

        public bool Equals(JToken? x, JToken? y)
        {
            // Two null or empty tokens are equal; one empty and one not never are.
            if (x.IsNullOrEmpty() && y.IsNullOrEmpty())
            {
                return true;
            }
            else if (x.IsNullOrEmpty() || y.IsNullOrEmpty())
            {
                return false;
            }

            // Only "value" is compared, so entries that differ only in type count as duplicates.
            return x !.Value<string>(_valueKey)?.ToLowerInvariant() == y !.Value<string>(_valueKey)?.ToLowerInvariant();
        }

        /// <summary>
        /// Unlike Equals, a null token here throws, because obj is dereferenced without a check.
        /// </summary>
        public int GetHashCode(JToken obj)
        {
            string? valTypeInTomato = obj.Value<string>(_valueKey);
            // 0 will eliminate hashcode uniqueness
            // when empty or null.
            if (!string.IsNullOrEmpty(valTypeInTomato))
            {
                // Lowercased to match the case-insensitive Equals; tokens without a value all hash
                // to 0.
                return valTypeInTomato!.ToLowerInvariant().GetHashCode();
            }

            return 0;
        }
    }
}
