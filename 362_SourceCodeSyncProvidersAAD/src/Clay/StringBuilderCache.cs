using System;
using System.Text;

namespace SourceCode.Sync.Providers.AAD.Clay
{
    /// <summary>
    /// Reuses one string builder a thread for the short strings built in a loop, such as query
    /// strings.
    /// </summary>
    internal static class StringBuilderCache
    {
        private const int MaxBuilderSize = 360;

        [ThreadStatic]
        private static StringBuilder t_cachedInstance;

        public static StringBuilder Acquire(int capacity)
        {
            StringBuilder builder = t_cachedInstance;
            if (builder != null && capacity <= builder.Capacity)
            {
                t_cachedInstance = null;
                return builder.Clear();
            }

            return new StringBuilder(capacity);
        }

        public static string BuildAndRelease(StringBuilder builder)
        {
            string result = builder.ToString();
            if (builder.Capacity <= MaxBuilderSize)
            {
                t_cachedInstance = builder;
            }

            return result;
        }
    }
}
