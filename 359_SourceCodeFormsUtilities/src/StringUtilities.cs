using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper methods for string manipulation.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Special chars regex array.
        /// </summary>
        private static Regex _re = new Regex("[!\"#$%&'()\\*\\+,\\./:;<=>\\?@\\[\\\\\\]^`{\\|}~ ]", RegexOptions.Compiled);

        /// <summary>
        /// CSS Encode method.
        /// </summary>
        /// <param name="value">String value to encode.</param>
        /// <returns>Encoded string value.</returns>
        public static string CssEncode(this String value)
        {
            // Replaces each listed ASCII punctuation character and each space with one hyphen, so
            // "a b.c" gives "a-b-c", and "a.b" and "a b" both give "a-b". Letters, digits,
            // underscore and hyphen pass through. A null value makes Regex.Replace throw.
            return _re.Replace(value, "-");
        } // End of CssEncode method.

        /// <summary>
        /// Extract Message and DisplayMessage to present to the user.
        /// </summary>
        /// <param name="errorXml">Xml to extract Message and Display Message.</param>
        /// <returns>Message &amp; Display Message.</returns>
        public static string ExtractMessageDisplayMessage(string errorXml)
        {
            // Blank input returns empty without parsing. A missing element is left out, and parts
            // join with no space, e.g. "Message: X.DisplayMessage: Y."
            if (String.IsNullOrWhiteSpace(errorXml)) return string.Empty;
            XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(errorXml);

            string errorMessage = xmlDoc.SelectSingleNode("/Exception/Message") != null ? "Message: " + xmlDoc.SelectSingleNode("/Exception/Message")?.InnerText + "." : String.Empty;
            errorMessage = xmlDoc.SelectSingleNode("/Exception/DisplayMessage") != null ? errorMessage + "DisplayMessage: " + xmlDoc.SelectSingleNode("/Exception/DisplayMessage")?.InnerText + "." : errorMessage;
            return errorMessage;
        } // End of ExtractMessageDisplayMessage method.
    }

    #region StringUtilities

    /// <summary>
    /// Shared, settable format strings, so a change applies to every caller in the process. "u"
    /// writes the Z suffix without converting to UTC.
    /// </summary>
    public static class DateFormatStrings
    {
        public static string DateTime { get; set; }

        public static string DateTimeLocal { get; set; }

        public static string Date { get; set; }

        public static string Time { get; set; }

        public static string TimeShort { get; set; }

        static DateFormatStrings()
        {
            Date = "yyyy-MM-dd";
            Time = "HH:mm:ss.FFFFFFF";
            TimeShort = "HH:mm";
            DateTime = "u";
            DateTimeLocal = "s";
        }
    }

    public static class TimeFormatStrings
    {
        public static string Time { get; set; }

        static TimeFormatStrings()
        {
            Time = "c";
        }
    }
    #endregion
}
