/*
 * Looks up a key in a dictionary and returns its value, or the default of TValue (null for
 * reference types) when the key is missing.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace SourceCode.Security.AccountManagement.Extensions
{
    public static class ADExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this System.Collections.Generic.Dictionary<TKey, TValue> that, TKey key)
        {
            TValue value = default(TValue);
            that.TryGetValue(key, out value);
            return value;
        }
    }
}
