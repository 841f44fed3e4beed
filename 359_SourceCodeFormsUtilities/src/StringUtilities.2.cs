/*
 * Provides string helpers that turn text into CSS-safe tokens and read error messages out of
 * exception XML.
 */
using System.Text.RegularExpressions;

namespace SourceCode.Forms.Utilities
{
    /// <summary>Extension methods for <see cref="string" />.</summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Matches ASCII punctuation and space; for example, "My Form.1" becomes "My-Form-1".
        /// </summary>
        private static Regex _re = new Regex("[!\"#$%&'()\\*\\+,\\./:;<=>\\?@\\[\\\\\\]^`{\\|}~ ]", RegexOptions.Compiled);

        public static string CssEncode(this string value)
        {
            return _re.Replace(value, "-");
        }

        public static string ExtractMessageDisplayMessage(string errorXml)
        {
            if (string.IsNullOrWhiteSpace(errorXml))
            {
                return string.Empty;
            }

            var xmlErrorResponse = XmlHelper.CreateXmlDocument(errorXml);

            // Each part ends with a period and the parts are joined with no space, so Message A
            // and DisplayMessage B give "Message: A.DisplayMessage: B."; if neither node exists
            // the result is empty.
            var errorResponse = xmlErrorResponse.SelectSingleNode("/Exception/Message") != null ? "Message: " + xmlErrorResponse.SelectSingleNode("/Exception/Message")?.InnerText + "." : string.Empty;

            errorResponse = xmlErrorResponse.SelectSingleNode("/Exception/DisplayMessage") != null ? errorResponse + "DisplayMessage: " + xmlErrorResponse.SelectSingleNode("/Exception/DisplayMessage")?.InnerText + "." : errorResponse;

            return errorResponse;
        }
    }
}
