/*
 * Joins path segments onto a URI, with one slash at each join.
 */
using System;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    public static class UriExtensions
    {
        public static Uri Append(this Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
        }
    }
}
