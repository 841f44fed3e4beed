/*
 * Joins any sequence into one comma-separated string using each item's ToString; a null sequence
 * gives an empty string instead of an exception.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class GenericArrayExtensions
    {
        public static string JoinWithSeparator<T>(this IEnumerable<T> values)
        {
            return values == null
                    ? string.Empty
                    : string.Join(Constants.SplitDelimeter.ToString(), values);
        }
    }
}
