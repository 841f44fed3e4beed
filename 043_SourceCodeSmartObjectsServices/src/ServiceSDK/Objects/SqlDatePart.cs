/*
 * Formats a date-only filter value: input that parses is cut to its date part, and other text has
 * single quotes doubled.
 */
using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    public class SqlDatePart : ICustomFormatter, IFormatProvider
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string strDate = arg.ToString();
            DateTime dtDate;
            // Unlike SqlDate, this parses with the invariant culture, so input is read by
            // invariant rules rather than the current locale; yyyy-MM-dd drops any time of day.
            if (DateTime.TryParse(strDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate) == true)
            {
                return String.Format("{0:yyyy-MM-dd}", dtDate);
            }
            else
            {
                return SqlFilter.EscapeStringValue(strDate);
            }
        }// public string Format(string format, object arg, IFormatProvider formatProvider)

        public object GetFormat(Type formatType)
        {
            return new SqlDatePart();
        }
    }
}
