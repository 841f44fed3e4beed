/*
 * A custom formatter that puts a backslash before each backslash, single quote and double quote,
 * and returns empty text for null. GetFormat hands out a new instance for any requested type.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Filters
{
    using System;
    using System.Text;

    public class SalesforceTextFormatProvider : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder(arg.ToString());
            // Backslashes are doubled first, so the escapes added after them stay single: a'b\
            // becomes a\'b\\.
            return builder.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").ToString();
        }

        public object GetFormat(Type formatType)
        {
            return new SalesforceTextFormatProvider();
        }
    }
}
