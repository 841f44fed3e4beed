namespace SourceCode.SharePoint15.Client.Shared {
    using System;

    /// <summary>
    /// Web Locale Date/Time conversion and Web Application TimeZone conversion functions
    ///
    /// SharePoint stores dates in utc format so the dates have to be converted to user's local time zone befor showing to user.
    /// </summary>
    public static class DateTimeFunctions {

        /// <summary>
        /// Converts a System Date or string value to SharePoint web local datetime
        /// </summary>
        /// <param name="dateTime">System.datetime or string</param>
        /// <param name="sharePointTimeZoneId">Unique id of a succesfully retrieved timezone info id</param>
        /// <returns></returns>
        public static DateTime ConvertToSharePointDateTime(object dateTime, int sharePointTimeZoneId)
        {
            if (dateTime == null)
            {
                throw new ArgumentNullException("dateTime", Properties.Resources.error_UnableToConvertToSharePointWebLocalTime);
            }
            DateTime result2;
            if (dateTime is string)
            {
                // TryParse uses the current thread culture, so the same text can give different
                // dates on different servers.
                if (!DateTime.TryParse(dateTime.ToString(), out result2))
                {
                    throw new System.InvalidCastException(Properties.Resources.error_InvalidDateTimeFormat);
                }
            }
            else if (dateTime is DateTime)
            {
                result2 = (DateTime)dateTime;
            }
            else if (dateTime is RuntimeField)
            {
                // This unwraps the field and converts its Value with the same rules. A null Value
                // then hits the null check above.
                return DateTimeFunctions.ConvertToSharePointDateTime(((RuntimeField)dateTime).Value, sharePointTimeZoneId);
            }
            else
            {
                throw new ArgumentException(Properties.Resources.error_InvalidDateTimeFormat, "dateTime");
            }

            // A value of Unspecified kind is treated as server local time here, and a Utc value
            // passes through unchanged. So a text date is read as server time, not web time.
            result2 = result2.ToUniversalTime();
            SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointTimeZoneInfo webLocale = new SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointTimeZoneInfo(sharePointTimeZoneId);
            var targetDotNetTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(webLocale.DotNetTimeZoneId);
            // The result is marked Unspecified because it is in the web's zone, which is neither
            // this machine's zone nor UTC. Later calls should not shift it again.
            return new DateTime(webLocale.ConvertToTimeZone(result2, targetDotNetTimeZoneInfo).Ticks, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Converts a SharePoint item Date to a regular System Date.
        /// </summary>
        /// <param name="dateTime">System.datetime or string</param>
        /// <param name="sharePointTimeZoneId">Unique id of a succesfully retrieved timezone info id</param>
        /// <returns></returns>
        public static DateTime ConvertFromSharePointDateTime(object dateTime, int sharePointTimeZoneId)
        {
            DateTime result2;
            if (dateTime is string)
            {
                if (!DateTime.TryParse(dateTime.ToString(), out result2))
                {
                    throw new System.InvalidCastException(Properties.Resources.error_InvalidDateTimeFormat);
                }
            }
            else if (dateTime is DateTime)
            {
                result2 = (DateTime)dateTime;
            }
            else if (dateTime is RuntimeField)
            {
                // This unwraps the field, and its Value must be text or a DateTime.
                return DateTimeFunctions.ConvertFromSharePointDateTime(((RuntimeField)dateTime).Value, sharePointTimeZoneId);
            }
            else
            {
                // Unlike the reverse conversion, null input ends up here as an ArgumentException
                // rather than an ArgumentNullException.
                throw new ArgumentException(Properties.Resources.error_InvalidDateTimeFormat, "dateTime");
            }
            SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointTimeZoneInfo webLocale = new SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointTimeZoneInfo(sharePointTimeZoneId);
            // This is correct. The dotnet methods automatically account for DST for local timezone which is the machine that is running this code.
            string dotNetSharePointTimeZoneId = webLocale.DotNetTimeZoneId;

            if (!dotNetSharePointTimeZoneId.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            {
                _ = TimeZoneInfo.FindSystemTimeZoneById(dotNetSharePointTimeZoneId);
            }

            // The result is tagged Local because it is converted into this machine's zone.
            return new DateTime(webLocale.ConvertToTimeZone(result2, TimeZoneInfo.Local).Ticks, DateTimeKind.Local);
        }

        public static DateTime ConverToSharePointDateTimeFromUtc(DateTime dateTime, int sharePointTimeZoneId) {
            SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointTimeZoneInfo webLocale = new SourceCode.SharePoint15.Client.Shared.RegionalSettings.SharePointTimeZoneInfo(sharePointTimeZoneId);
            var targetDotNetTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(webLocale.DotNetTimeZoneId);
            // ConvertTime throws when dateTime has Local kind, because the source zone is UTC. Utc
            // and Unspecified values are both taken as UTC.
            return new DateTime(TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.Utc, targetDotNetTimeZoneInfo).Ticks, DateTimeKind.Unspecified);
        }

        internal static DateTime GetCalenaderEventStartDate(Microsoft.SharePoint.Client.ListItem listItem) {

            DateTime? dateStarted = null;
            if (listItem.FieldValues.ContainsKey("EventDate")) {
                // Unboxing a null field value to DateTime throws rather than leaving dateStarted
                // empty.
                dateStarted = (DateTime)listItem["EventDate"];
            }

            // StartDate is read second, so it wins when an item has both fields.
            if (listItem.FieldValues.ContainsKey("StartDate")) {
                dateStarted = (DateTime)listItem["StartDate"];
            }

            if (!dateStarted.HasValue) {
                // This is thrown only when neither EventDate nor StartDate is among the loaded
                // field values.
                throw new ArgumentNullException();
            }
            return dateStarted.Value;
        }
    }
}
