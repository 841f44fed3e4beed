namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Constant - CALRELIO Server, Pages, Settings and Tracking lists
    /// </summary>
    public static class K2Lists
    {
        /// <summary>
        /// The k2 settings list title
        /// </summary>
        public const string K2SettingsListTitle = "CALRELIO Settings";

        /// <summary>
        /// The k2 tracking list title
        /// </summary>
        public const string K2TrackingListTitle = "CALRELIO Tracking";

        /// <summary>
        /// The k2 server tracking list title
        /// </summary>
        public const string K2ServerTrackingListTitle = "K2S Tracking";

        /// <summary>
        /// The k2 pages library title
        /// </summary>
        public const string K2PagesLibraryTitle = "K2Pages";

        /// <summary>
        /// The k2 pages library root folder name
        /// </summary>
        public const string K2PagesLibraryRootFolderName = "K2Pages";
    }
}
