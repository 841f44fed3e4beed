namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Service Folder Structure
    /// </summary>
    public static class ServiceFolderName
    {
        /// <summary>
        /// The name of list folder
        /// </summary>
        public const string List = "Lists";

        /// <summary>
        /// The name of document library folder
        /// </summary>
        public const string Document = "Libraries";

        /// <summary>
        /// The name of document set
        /// </summary>
        public const string DocumentSet = nameof(DocumentSet);

        /// <summary>
        /// The name of management folder
        /// </summary>
        public const string Management = nameof(Management);

        /// <summary>
        /// The name of sites folder
        /// </summary>
        public const string Sites = nameof(Sites);

        /// <summary>
        /// The name of taxonomy folder
        /// </summary>
        public const string Taxonomy = nameof(Taxonomy);
    }
}
