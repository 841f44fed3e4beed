/*
 * Returns only the current page's items of a Graph collection page, or an empty list for a null
 * page.
 */
using System.Collections.Generic;
using Microsoft.Graph;

namespace SourceCode.Azure.ActiveDirectory.GraphClient.Extensions
{
    public static class GraphObjectExtensions
    {
        public static IEnumerable<T> GetEnumerable<T>(this ICollectionPage<T> values) where T : DirectoryObject
        {
            return values == null ? new List<T>() : values.CurrentPage;
        }
    }
}
