using System;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// Argument and state checks that throw with the texts of CommonResources.
    /// </summary>
    internal static class ThrowHelper
    {
        public static void CheckNull<T>(string parameterName, T argument)
        {
            if (argument == null)
                ArgumentNull(parameterName);
        }

        public static void CheckNullOrEmpty(string parameterName, string argument)
        {
            if (string.IsNullOrEmpty(argument))
                throw ArgumentNullOrEmptyException(parameterName);
        }

        /// <summary>
        /// A cache that was never set, or was set and not yet filled, cannot answer lookups.
        /// </summary>
        public static void CheckCacheInitialized<TKey, TAlternateKey, TItem>(string cacheName, Cache<TKey, TAlternateKey, TItem> cache)
        {
            if (cache == null)
                throw new InvalidOperationException(SR.GetString("ErrorCacheNotInitialized") + " (" + cacheName + ")");
        }

        public static void ArgumentNull(string parameterName)
        {
            throw new ArgumentNullException(parameterName, SR.GetString("ErrorArgumentNull", parameterName));
        }

        public static Exception ArgumentNullOrEmptyException(string parameterName)
        {
            return new ArgumentException(SR.GetString("ErrorArgumentNullOrEmpty", parameterName), parameterName);
        }
    }
}
