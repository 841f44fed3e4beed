namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Well known IDs for Content Types.
    /// </summary>
    public static class ContentTypeId
    {
        /// <summary>
        /// Folder content type id.
        /// </summary>
        public const string Folder = "0x0120";

        /// <summary>
        /// Summary Task content type id.
        /// </summary>
        public const string SummaryTask = "0x012004";

        /// <summary>
        /// Document Set content type id.
        /// </summary>
        public const string DocumentSet = "0x0120D520";

        /// <summary>
        /// Video content type id.
        /// </summary>
        public const string Video = "0x0120D520A808";

        /// <summary>
        /// System Media Collection content type id.
        /// </summary>
        public const string SystemMediaCollection = "0x0120D520A8";

        /// <summary>
        /// Discussion type id
        /// </summary>
        public const string Discussion = "0x012002";
    }
}
