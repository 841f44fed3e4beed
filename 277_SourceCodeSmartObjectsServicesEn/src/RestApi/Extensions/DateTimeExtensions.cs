using System;
using System.Globalization;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Extensions
{
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// A null input gives an empty string rather than a formatted date.
        /// </summary>
        internal static string ConvertToString(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                return string.Empty;
            }

            // Salesforce only accepts the syntax yyyy-MM-ddTHH:mm:ssZ, all times are in GMT or UTC
            var date = dateTime.Value;
            // ToUniversalTime treats an Unspecified kind as local time and shifts it; a value
            // already in UTC is left as is.
            date = date.ToUniversalTime(); // Force the date to UTC in case the caller messed it all up
            return date.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
    }
}
