using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// The base of the site's pages, with the script helpers that pages, handlers and the application share.
    /// </summary>
    public class BasePage : Page
    {
        private static readonly Regex _tridentVersion = new Regex(@"Trident/(\d+)", RegexOptions.Compiled);

        /// <summary>
        /// Escapes a value for a javascript string literal, apostrophes and quotes included.
        /// </summary>
        public static string EscapeStringForJsVariable(string value)
        {
            return EscapeStringForJsVariable(value, true, true);
        }

        /// <summary>
        /// Escapes a value for a javascript string literal. Backslashes are doubled first, so the escapes added after
        /// them are not doubled; new lines and tabs are always escaped.
        /// </summary>
        public static string EscapeStringForJsVariable(string value, bool escapeApos, bool escapeQuotes = true)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            value = value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            if (escapeApos) value = value.Replace("'", "\\'");
            if (escapeQuotes) value = value.Replace("\"", "\\\"");
            return value;
        }

        /// <summary>
        /// Internet Explorer in compatibility view reports an older version than it is; its Trident token gives the
        /// real one (Trident/4 is IE 8, each later Trident one version more).
        /// </summary>
        public static int FixIEBrowserVersion(int majorVersion)
        {
            var userAgent = HttpContext.Current?.Request.UserAgent;
            var match = userAgent == null ? Match.Empty : _tridentVersion.Match(userAgent);
            if (match.Success)
            {
                return Math.Max(majorVersion, int.Parse(match.Groups[1].Value) + 4);
            }

            return majorVersion;
        }
    }
}
