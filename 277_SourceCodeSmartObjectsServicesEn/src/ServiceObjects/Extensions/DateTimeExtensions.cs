using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions
{
    internal static class DateTimeExtensions
    {
        #region Internal Methods

        /// <summary>
        /// The incoming value is ignored; the result is always the local time now plus two days.
        /// </summary>
        internal static DateTime? GetDefaultEndDate(this DateTime? endDate)
        {
            // Add 2 days to the current date - This is to ensure that users in all timezones are included in the request.
            endDate = DateTime.Now.AddDays(2);
            return endDate;
        }

        /// <summary>
        /// The incoming value is ignored. The result is the local time now, minus 30 days, plus 30
        /// minutes.
        /// </summary>
        internal static DateTime? GetDefaultStartDate(this DateTime? startDate)
        {
            // Set to roughly 30 days before now by default to reduce the amount of data returned.
            var thirtyDaysBeforeNow = DateTime.Now;
            thirtyDaysBeforeNow = thirtyDaysBeforeNow.AddDays(-30);
            startDate = thirtyDaysBeforeNow.AddMinutes(30);
            return startDate;
        }

        #endregion
    }
}
