/*
 * Escapes text values for an OData filter in a URI, doubling single quotes and percent-encoding
 * characters that would break the query string.
 */
using System;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Filters
{
    public class ODataTextFormatProvider : ICustomFormatter, IFormatProvider
    {
        public string Format(
          string format,
          object arg,
          IFormatProvider formatProvider)
        {
            // Example: O'Brien & Co becomes O''Brien%20%26%20Co.
            return arg == null ? string.Empty : Uri.EscapeUriString(arg.ToString()).Replace("'", "''").Replace("&", "%26").Replace("#", "%23").Replace("+", "%2B");
        }

        public object GetFormat(System.Type formatType) => (object)new ODataTextFormatProvider();
    }
}
