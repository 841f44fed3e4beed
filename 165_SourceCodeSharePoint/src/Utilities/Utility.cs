using System;
using System.Globalization;
using System.Text.RegularExpressions;
using SourceCode.SharePoint.Filter;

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

        /// <summary>
        /// Whether the text is a number (with an optional sign, thousands separators and decimals).
        /// </summary>
        public static bool IsStringNumeric(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out number);
        }

        /// <summary>
        /// Converts a value read as fromType into toType: an enum member's name becomes its number
        /// where toType is numeric.
        /// </summary>
        public static object ChangeType(object value, Type fromType, Type toType)
        {
            object typed = fromType.IsEnum ? Enum.Parse(fromType, value.ToString(), true) : Convert.ChangeType(value, fromType, CultureInfo.CurrentCulture);
            return Convert.ChangeType(typed, toType, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The comparison a grid filter box's choice names ("Like", "=", "&lt;", "&gt;", "&lt;=",
        /// "&gt;="); anything else compares for equality.
        /// </summary>
        public static Comparison GetComparisons(string value)
        {
            switch (value.Trim())
            {
                case "Like": return Comparison.Like;
                case "<": return Comparison.LessThan;
                case ">": return Comparison.GreaterThan;
                case "<=": return Comparison.LessOrEquals;
                case ">=": return Comparison.GreaterOrEquals;
                default: return Comparison.Equals;
            }
        }
    }
}
