/*
 * Searches a StringBuilder backwards for one character without building a string, returning the
 * index of the last match at or before startIndex, or -1 when there is none.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
    [SuppressMessage("Design", "CA1062", Justification = "Internal use only.")]
    public static class StringBuilderExtensions
    {
        public static int LastIndexOf(this StringBuilder sb, char find, bool ignoreCase = false, int startIndex = -1, CultureInfo culture = null)
        {
            Requires.NotNull(sb, nameof(sb));

            // The default of -1 starts at the last character: for "abca" and 'a', the search
            // starts at index 3 and returns 3.
            if (startIndex == -1)
            {
                startIndex = sb.Length - 1;
            }

            // Only the upper bound is checked; an empty builder with the default start gives -1
            // and the loop never runs.
            if (startIndex >= sb.Length)
            {
                throw new ArgumentException(Resources.ExceptionMsg.StartIndexTooLarge);
            }

            culture = culture ?? CultureInfo.CurrentCulture;
            var position = -1;
            if (ignoreCase)
            {
                // Both sides are upper-cased with the same culture, so 'a' finds 'A' in "xA" at
                // index 1.
                find = char.ToUpper(find, culture);
            }

            for (var i = startIndex; i >= 0; i--)
            {
                var cur = ignoreCase ? char.ToUpper(sb[i], culture) : sb[i];
                if (find == cur)
                {
                    position = i;
                    break;
                }
            }

            return position;
        }
    }
}
