using System;
using System.Collections.Generic;

namespace SourceCode.SharePoint15.Client.Shared.RegionalSettings
{
    /// <summary>
    /// The time zone of a web's regional settings, by SharePoint's time zone id, with the .NET
    /// time zone id it matches ("Unknown" for an id the table does not hold).
    /// </summary>
    public class SharePointTimeZoneInfo
    {
        private const string UnknownTimeZoneId = "Unknown";

        private static readonly Dictionary<int, string> DotNetTimeZoneIds = new Dictionary<int, string>
        {
            { 2, "GMT Standard Time" },
            { 3, "Romance Standard Time" },
            { 4, "W. Europe Standard Time" },
            { 10, "Eastern Standard Time" },
            { 11, "Central Standard Time" },
            { 12, "Mountain Standard Time" },
            { 13, "Pacific Standard Time" },
        };

        public SharePointTimeZoneInfo(int sharePointTimeZoneId)
        {
            SharePointTimeZoneId = sharePointTimeZoneId;
            string dotNetTimeZoneId;
            DotNetTimeZoneId = DotNetTimeZoneIds.TryGetValue(sharePointTimeZoneId, out dotNetTimeZoneId) ? dotNetTimeZoneId : UnknownTimeZoneId;
        }

        public int SharePointTimeZoneId { get; }

        public string DotNetTimeZoneId { get; }

        /// <summary>
        /// Converts a time to the destination zone: a UTC time from UTC, any other from the web's
        /// zone (taken as UTC when unknown).
        /// </summary>
        public DateTime ConvertToTimeZone(DateTime dateTime, TimeZoneInfo destinationTimeZone)
        {
            TimeZoneInfo source = dateTime.Kind == DateTimeKind.Utc || DotNetTimeZoneId == UnknownTimeZoneId
                ? TimeZoneInfo.Utc
                : TimeZoneInfo.FindSystemTimeZoneById(DotNetTimeZoneId);
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), source, destinationTimeZone);
        }
    }
}
