/*
 * Copies a sequence into a HashSet, dropping duplicates under default equality; a null source
 * makes the HashSet constructor throw ArgumentNullException.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Extensions
{
    internal static class IEnumerableExtensions
    {
        internal static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            return new HashSet<T>(source);
        }
    }
}
