// Stand-in: the framework's System.Web.Security.AntiXss.AntiXssEncoder, which Mono's System.Web
// lacks. Declared in this project, it is the one the broker's calls bind to (warning CS0436).
namespace System.Web.Security.AntiXss
{
    using System.Text;

    /// <summary>
    /// Encodes text for URLs, HTML and XML attributes.
    /// </summary>
    internal static class AntiXssEncoder
    {
        /// <summary>
        /// Keeps letters, digits and - _ . ~; every other character becomes its UTF-8 bytes as
        /// %XX with upper-case hex, so ":" gives "%3A".
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (value == null)
            {
                return null;
            }

            var encoded = new StringBuilder(value.Length);
            foreach (var b in Encoding.UTF8.GetBytes(value))
            {
                var c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                {
                    encoded.Append(c);
                }
                else
                {
                    encoded.Append('%').Append(b.ToString("X2"));
                }
            }

            return encoded.ToString();
        }

        /// <summary>
        /// HTML-encodes the text.
        /// </summary>
        public static string HtmlEncode(string value, bool useNamedEntities)
        {
            return HttpUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Escapes the characters an XML attribute value cannot hold as they are.
        /// </summary>
        public static string XmlAttributeEncode(string value)
        {
            if (value == null)
            {
                return null;
            }

            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
