/*
 * Text helpers for URLs and logs: a reversible encoding of names for URL paths, its decoder, a
 * scheme check for absolute URLs, and a log-line sanitiser. VanityEncode depends on the lazily
 * built InvalidPathChars set, and VanityDecode reverses its escapes by turning underscores into
 * percent signs.
 */
using System;
using System.Text;

namespace SourceCode.Workflow.Design.Forms.Utilities
{
    /// <summary>
    /// 
    /// </summary>
    public class UrlHelper
    {
        const String space = " ";

        static String _invalidPathChars;
        public static String InvalidPathChars
        {
            get
            {
                // Built on first read and cached: control characters 0 to 31, DEL (127), and the
                // punctuation appended below.
                if (_invalidPathChars == null)
                {
                    //Has no public assignment, so hard code it.
                    StringBuilder invalidPathChars = new StringBuilder();
                    int i = 0;
                    while (i < 32)
                    {
                        invalidPathChars.Append((char)i++);
                    }
                    invalidPathChars.Append((char)127);
                    invalidPathChars.Append(@"""<>|:*?\/#%&+");
                    _invalidPathChars = invalidPathChars.ToString();
                }
                return _invalidPathChars;
            }
        }

        public static String VanityEncode(string text)
        {
            byte[] b = new byte[10];
            int count = 0;

            int length = text.Length;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                char c = text[i];

                // A trailing period is skipped here and appended as its escape _2E after the loop;
                // any other period passes through unchanged.
                if (c == '.' && i == length - 1)
                {
                    break;
                }
                else if (c == ' ')
                {
                    // A space becomes '+', which VanityDecode turns back into a space through _20.
                    sb.Append('+');
                }
                else if (c == '_')
                {
                    // Underscores are doubled so a literal one cannot be read as the start of an
                    // escape; "a_b" encodes to "a__b".
                    sb.Append('_');
                    sb.Append('_');
                }
                else if (InvalidPathChars.IndexOf(c) != -1)
                {
                    // Each UTF-8 byte of the character is written as an underscore plus two hex
                    // digits, so "a/b" becomes "a_2Fb" and "Q&A" becomes "Q_26A".
                    count = Encoding.UTF8.GetBytes(text, i, 1, b, 0);
                    for (int j = 0; j < count; j++)
                    {
                        sb.Append('_');
                        sb.Append(b[j].ToString("X2"));
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }

            if (length > 0 && text[length - 1] == '.')
                sb.Append("_2E");

            return sb.ToString();
        }

        public static string VanityDecode(string text)
        {
            // Order matters: '+' becomes _20 first, then every underscore becomes '%', and the
            // "%%" left by a doubled underscore goes back to '_'. "My+Form_2E" becomes
            // "My%20Form%2E" and decodes to "My Form.".
            return Uri.UnescapeDataString(text.Replace("+", "_20").Replace("_", "%").Replace("%%", "_"));
        }

        public static Boolean IsValidURL(String url)
        {
            Uri tempUri;
            // Only absolute URIs with one of the listed schemes pass; relative URLs, text that
            // cannot be parsed and other schemes return false. The scheme is compared in lower
            // case.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out tempUri) && tempUri.IsAbsoluteUri)
            {
                switch (tempUri.Scheme.ToLower())
                {
                    case "http":
                    case "https":
                    case "file":
                    case "ftp":
                    case "ftps":
                    case "mailto":
                    case "news":
                        return true;
                    default:
                        return false;
                }

            }
            return false;
        }

        /// <summary>
        /// Fortify - Log Manipulation Fix. Method protects against benign exploits such as “\n” and “""”
        /// </summary>
        /// <param name="input">The string that defines properties which can be exploited by
        /// malevolent attackers.</param>
        /// <returns>A string with the benign exploits truncated.</returns>
        public static String SanitizeLogOutput(String input)
        {
            String sanitizedString = input;

            // Null and empty input are returned as given. Backslashes and double quotes are
            // trimmed only from the ends, and each CR or LF becomes a space, so "x\r\ny" gives "x
            // y" with two spaces.
            if (!String.IsNullOrEmpty(input))
            {
                // '\"'
                sanitizedString = input.Trim(new char[] { '\\', '"' });
                //'\r'
                sanitizedString = sanitizedString.Replace("\r", " ");
                //'\n'
                sanitizedString = sanitizedString.Replace("\n", " ");
            }

            return sanitizedString;
        }
    }
}
