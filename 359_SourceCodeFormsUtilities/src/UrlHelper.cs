using System;
using System.Text;

namespace SourceCode.Forms.Utilities
{
    public class UrlHelper
    {
        private const string space = " ";

        private static string _invalidPathChars;

        /// <summary>
        /// Built on first use and then cached; this is ASCII 0-31 and 127 plus URL-reserved
        /// characters.
        /// </summary>
        public static string InvalidPathChars
        {
            get
            {
                if (_invalidPathChars == null)
                {
                    StringBuilder invalidPathChars = new StringBuilder();
                    int index = 0;
                    // Copy Path.InvalidPathChars values into invalidPathChars: 0-31, 127, "\"<>|
                    while (index < 32)
                    {
                        invalidPathChars.Append((char)index++);
                    }
                    invalidPathChars.Append((char)127);
                    invalidPathChars.Append("\"<>|:*?\\/#%&+");
                    _invalidPathChars = invalidPathChars.ToString();
                }
                return _invalidPathChars;
            }
        }
        public static string VanityEncode(string text)
        {
            byte[] b = new byte[10];
            int numBytes = 0;
            int len = text.Length;
            StringBuilder output = new StringBuilder();
            for (int i = 0; i < len; i++)
            {
                char c = text[i];
                // A trailing dot is dropped here and written as _2E after the loop.
                if (c == '.' && i == (len - 1))
                    break;
                if (c == ' ')
                {
                    output.Append('+');
                    continue;
                }
                // A literal underscore is doubled so that it cannot be mistaken for an _XX escape.
                if (c == '_')
                {
                    output.Append('_');
                    output.Append('_');
                    continue;
                }
                if (InvalidPathChars.IndexOf(c) != -1)
                {
                    // Each UTF-8 byte becomes _XX, for example '#' becomes _23. Surrogate pairs
                    // are encoded one char at a time.
                    numBytes = System.Text.Encoding.UTF8.GetBytes(text, i, 1, b, 0);
                    for (int j = 0; j < numBytes; j++)
                    {
                        output.Append('_');
                        output.Append(b[j].ToString("X2"));
                    }
                    continue;
                }
                output.Append(c);
            }
            if (len > 0)
                if (text[len - 1] == '.')
                    output.Append("_2E");
            return output.ToString();
        }

        public static string VanityDecode(string text)
        {
            // Order matters: '+' becomes _20 first, then every '_' becomes '%', and '%%' from a
            // doubled underscore goes back to '_'. After that the %XX escapes are unescaped.
            return Uri.UnescapeDataString(text.Replace("+", "_20").Replace("_", "%").Replace("%%", "_"));
        }

        /// <summary>
        /// Returns true if the URL is a well-formed absolute URL with a safe protocol.
        /// </summary>
        /// <param name="url">The url to check</param>
        public static bool IsValidURL(string url)
        {
            Uri uri;
            // Relative URLs parse but are turned down here, because IsAbsoluteUri is false for
            // them.
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri) //checks for well-formed absolute urls
            {
                //only allow for specified safe protocols
                switch (uri.Scheme.ToLower())
                {
                    case "http":
                    case "https":
                    case "ftp":
                    case "ftps":
                    case "news":
                    case "mailto":
                    case "file":
                        return true;
                    default:
                        //other protocols are thought to be a js injection of sorts
                        return false;
                }
            }

            return false;
        }

        #region Attacker Defense
        /// <summary>
        /// Sanitizes the provided input by trimming leading and trailing double quotes and backslashes, and replacing linebreaks and carriage returns with spaces.
        /// </summary>
        /// <param name="input">The input being sanitized</param>
        /// <returns>The sanitized input</returns>
        public static string SanitizeLogOutput(string input)
        {
            // A null or empty input is returned unchanged.
            string output = input;               //original incomming string
            if (!string.IsNullOrEmpty(input))
            {
                // Trim removes backslashes and quotes only at the ends; line breaks anywhere
                // become spaces.
                output = input.Trim(new char[] { '\\', '\"' }).Replace("\r", " ").Replace("\n", " ");
            }
            return output;
        }
        #endregion
    }
}
