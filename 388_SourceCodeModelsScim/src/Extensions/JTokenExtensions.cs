/*
 * Null and emptiness checks for Json.NET tokens. IsNullOrEmpty is true when the token is either
 * null or empty.
 */
using Newtonsoft.Json.Linq;
using System;

namespace SourceCode.Models.Scim.Extensions
{
    internal static class JTokenExtensions
    {
        #region Equal or Default

        internal static bool IsNullOrEmpty(this JToken jToken)
        {
            if (IsNull(jToken) || IsEmpty(jToken)) return true;
            return false;
        }

        internal static bool IsNull(this JToken jToken)
        {
            if (jToken == null) return true;
            if (jToken.Type == JTokenType.Null) return true;
            // Compares against a freshly created null JValue, as a further test after the
            // JTokenType.Null check.
            if (jToken == JValue.CreateNull())
                return true;

            return false;
        }

        internal static bool IsEmpty(this JToken jToken)
        {
            if (jToken == null)
                return false;

            // Only containers can be empty: [] and {} count as empty, while a scalar such as the
            // number 0 never does.
            var asContainer = jToken as JContainer;
            return asContainer != null && !asContainer.HasValues;
        }

        #endregion
    }
}
