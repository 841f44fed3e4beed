/*
 * Treats two JSON tokens as equal when their "value" and "type" keys match ignoring case, so sets
 * and Distinct count two entries with the same value and type as one. GetHashCode lowercases the
 * same two keys so that equal tokens hash alike.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.Models.Scim.Extensions;

namespace SourceCode.Models.Scim.Patching
{
    /// <summary>
    /// Used to compare JTokens by looking for and comparing the values of the "value" and "type" keys.
    /// </summary>
    internal class JTokenValueKeyAndTypeKeyComparer : IEqualityComparer<JToken>
    {
        private const string _valueKey = "value";
        private const string _typeKey = "type";

        public bool Equals(JToken? x, JToken? y)
        {
            // Two tokens that the IsNullOrEmpty extension reports as null or empty count as equal;
            // if only one is, they are unequal.
            if (x.IsNullOrEmpty() && y.IsNullOrEmpty())
            {
                return true;
            }

            if (x.IsNullOrEmpty() || y.IsNullOrEmpty())
            {
                return false;
            }

            // A missing key reads as null on both sides, so two tokens that both lack "type" still
            // match on that key.
            bool valMatch = x !.Value<string>(_valueKey)?.ToLowerInvariant() == y !.Value<string>(_valueKey)?.ToLowerInvariant();
            bool typeMatch = x.Value<string>(_typeKey)?.ToLowerInvariant() == y.Value<string>(_typeKey)?.ToLowerInvariant();

            return valMatch && typeMatch;
        }

        public int GetHashCode(JToken? obj)
        {
            string? valTypeInTomato = obj?.Value<string>(_valueKey);
            string? typeSnuckInThere = obj?.Value<string>(_typeKey);

            // 0 will eliminate hashcode uniqueness
            // when empty or null.
            int valHash = string.IsNullOrEmpty(valTypeInTomato) ? 0 : valTypeInTomato!.ToLowerInvariant().GetHashCode();
            int typeHash = string.IsNullOrEmpty(typeSnuckInThere) ? 0 : typeSnuckInThere!.ToLowerInvariant().GetHashCode();

            // Each key contributes 0 when it is null or empty, so a token with only a value hashes
            // to the hash of its lowercased value.
            return valHash ^ typeHash;
        }
    }
}
