/*
 * Formats a date-time value for Salesforce in the round-trip "o" form with the local UTC offset,
 * shaped like yyyy-MM-ddTHH:mm:ss.fffffffzzz, after parsing it with the current culture.
 */
using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Filters
{
    public class SalesforceDateTimeFormatProvider : ICustomFormatter, IFormatProvider
    {
        #region Public Methods

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                return string.Empty;
            }

            var dateTime = arg.ToString();
            var formattedDateTime = "";
            DateTime parsedDateTime;
            if (DateTime.TryParse(dateTime, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out parsedDateTime))
            {
                // The parsed value is treated as local time, so DateTimeOffset applies this
                // machine's offset.
                var localTime = DateTime.SpecifyKind(parsedDateTime, DateTimeKind.Local);
                formattedDateTime = string.Format(CultureInfo.InvariantCulture, "{0:s}", new DateTimeOffset(localTime).ToString("o", CultureInfo.InvariantCulture));
            }
            else
            {
                // Unlike the date formatter, text that does not parse is passed through unchanged
                // instead of becoming empty.
                formattedDateTime = arg.ToString();
            }

            return formattedDateTime;
        }

        public object GetFormat(Type formatType)
        {
            return new SalesforceDateTimeFormatProvider();
        }

        #endregion
    }
}
