using System;
using System.Text.RegularExpressions;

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

        /// <summary>
        /// Marks every occurrence of the search text in the value, in any case, with a span of the
        /// given CSS class, or in bold where no class is given; both texts come HTML-encoded.
        /// </summary>
        public static string Highlight(string cssClass, string searchText, string value)
        {
            if (string.IsNullOrEmpty(searchText) || string.IsNullOrEmpty(value))
                return value;

            string open = string.IsNullOrEmpty(cssClass) ? "<b>" : "<span class=\"" + cssClass + "\">";
            string close = string.IsNullOrEmpty(cssClass) ? "</b>" : "</span>";
            return Regex.Replace(value, Regex.Escape(searchText), m => open + m.Value + close, RegexOptions.IgnoreCase);
        }
    }
}
