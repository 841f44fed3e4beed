/*
 * Formats a date-time filter value for SQL text: input that parses as a date becomes a sortable
 * timestamp, and any other text has its quotes escaped.
 */
using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlDate : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string strDate = arg.ToString();
            DateTime dtDate;
            // Parsing uses the current culture; the "s" pattern yields yyyy-MM-ddTHH:mm:ss, which
            // SqlFilter wraps in single quotes.
            if (DateTime.TryParse(strDate, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out dtDate) == true)
            {
                return String.Format("{0:s}", dtDate);
            }
            else
            {
                return SqlFilter.EscapeStringValue(strDate);
            }
        }

        public object GetFormat(Type formatType)
        {
            return new SqlDate();
        }
    }
}
