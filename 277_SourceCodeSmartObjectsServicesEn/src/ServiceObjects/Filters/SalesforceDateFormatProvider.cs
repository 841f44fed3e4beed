/*
 * Formats a date value for Salesforce as yyyy-MM-dd, parsing the argument's text with the current
 * culture. Returns an empty string when the argument is null or cannot be parsed.
 */
using System;
using System.Globalization;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Filters
{
    public class SalesforceDateFormatProvider : ICustomFormatter, IFormatProvider
    {
        #region Public Methods

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg == null)
            {
                return string.Empty;
            }

            var date = arg.ToString();
            var formattedDate = "";

            DateTime parsedDate;
            if (DateTime.TryParse(date, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out parsedDate))
            {
                var localTime = DateTime.SpecifyKind(parsedDate, DateTimeKind.Local);
                // The inner ToString already produces the final text. A string is not
                // IFormattable, so the outer "{0:s}" leaves it unchanged.
                formattedDate = string.Format(CultureInfo.InvariantCulture, "{0:s}", new DateTimeOffset(localTime).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }

            return formattedDate;
        }

        public object GetFormat(Type formatType)
        {
            // Every requested format type gets a new formatter of this class.
            return new SalesforceDateFormatProvider();
        }

        #endregion
    }
}
