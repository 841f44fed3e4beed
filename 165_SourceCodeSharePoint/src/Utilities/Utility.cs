using System;

namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// String helpers of the SharePoint pages.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Splits a value at every occurrence of a multi-character separator.
        /// </summary>
        public static string[] SplitToList(string value, string separator, StringSplitOptions options)
        {
            return value.Split(new[] { separator }, options);
        }
    }
}
