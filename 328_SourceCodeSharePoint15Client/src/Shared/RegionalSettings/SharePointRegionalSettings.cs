namespace SourceCode.SharePoint15.Client.Shared.RegionalSettings
{
    /// <summary>
    /// The time zone of the web of the last executed query, which list item dates are converted
    /// with.
    /// </summary>
    public static class SharePointRegionalSettings
    {
        public static SharePointTimeZoneInfo SharePointTimeZoneInfo { get; set; }
    }
}
