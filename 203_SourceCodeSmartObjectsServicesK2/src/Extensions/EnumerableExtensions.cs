/*
 * Lets callers enumerate a possibly null sequence by substituting an empty one for null.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    internal static class EnumerableExtensions
    {
        internal static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
