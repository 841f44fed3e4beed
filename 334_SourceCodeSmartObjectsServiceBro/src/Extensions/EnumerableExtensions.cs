/*
 * Null-tolerant helpers for sequences, used by the model types' equality checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    internal static class EnumerableExtensions
    {
        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        public static bool SequenceEqualWithNullCheck<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // Null and empty count as the same value: (empty, null) and (null, null) return true,
            // while (null, [a]) returns false; in every other case the elements are compared in
            // order using their default equality.
            if (first == null || !first.Any())
            {
                if (second == null || !second.Any())
                {
                    return true;
                }
            }
            if (first == null || second == null)
            {
                return false;
            }
            return first.SequenceEqual(second);
        }
    }
}
