/*
 * Joins strings with commas into one value; a null sequence gives an empty string, and null
 * entries become empty text between commas.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions
{
    public static class StringArrayExtensions
    {
        public static string JoinWithSeparator(this IEnumerable<string> values)
        {
            return values == null
                    ? string.Empty
                    : string.Join(Constants.SplitDelimeter.ToString(), values);
        }
    }
}
