/*
 * Searches a StringBuilder backwards for a character without converting it to a string, optionally
 * ignoring case under the given culture or the current one.
 */
using System;
using System.Globalization;
using System.Text;
using SourceCode.Web.Api.Common.Resources;

namespace SourceCode.Web.Api.Common.Extensions
{
    /// <summary>
    /// Extensions for StringBuilder
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Finds the index of the last occurrence of the given character.
        /// </summary>
        public static int LastIndexOf(this StringBuilder sb, char find, bool ignoreCase = false, int startIndex = -1, CultureInfo culture = null)
        {
            Requires.NotNull(sb, nameof(sb));
            // -1 means start at the last character. For an empty builder this stays -1, so the
            // loop never runs and -1 is returned.
            if (startIndex == -1)
            {
                startIndex = sb.Length - 1;
            }
            if (startIndex >= sb.Length)
            {
                throw new ArgumentException(ExceptionMsg.StartIndexTooLarge);
            }

            culture = culture ?? CultureInfo.CurrentCulture;

            int result = -1;

            if (ignoreCase)
            {
                // The target and each scanned character are upper-cased with the same culture, so
                // 'b' finds 'B'. For example, searching "abcB" for 'b' from the end returns 3.
                find = Char.ToUpper(find, culture);
            }
            for (int c = startIndex; c >= 0; c--)
            {
                char check = ignoreCase ? Char.ToUpper(sb[c], culture) : sb[c];
                if (find == check)
                {
                    result = c;
                    break;
                }
            }
            return result;
        }
    }
}
