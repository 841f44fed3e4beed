using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.Endpoints.Common.Extensions
{
    /// <summary>
    /// Extension helpers for JSON text handled by the common endpoint code.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Only a LastRunDate value directly followed by a SuccessfulCount property is cleaned; any
        /// other order leaves the text unchanged. Singleline lets the lazy match run past line
        /// breaks.
        /// </summary>
        public static string CleanThaiWrappersInLastRunDate(this string json){


            // Null or empty input is returned as given, so callers may pass null.
            if (string.IsNullOrEmpty(json))
            {
                return json;
            }

            // Regex :
            // 1. Look-behind for "LastRunDate":"
            // 2. Lazily capture everything up to the closing quote
            //    (but stop *just before* the closing quote)
            // 3. Lookahead for ","   **and following property name**
            json = Regex.Replace(
                json,
                @"(?<=""LastRunDate""\s*:\s*"")               # opening
                 (.*?)                                       # value we want to clean
                 (?=""\s*,\s*""SuccessfulCount"")            # look‑ahead to next prop
                ",
                m => m.Value                                 // raw inner text
                    .Replace("วัน", string.Empty)
                    .Replace("ที่", string.Empty),
                RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace | RegexOptions.Compiled);

            return json;
        }
    }
}
