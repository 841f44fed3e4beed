namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Metadata Service ServiceObject Names
    /// </summary>
    public static class ServiceObjectName
    {
        /// <summary>
        /// The CALRELIO application service object name
        /// </summary>
        public const string K2Application = "Management K2Application";

        /// <summary>
        /// The event service object name
        /// </summary>
        public const string Event = "Management Event";

        /// <summary>
        /// The group service object name
        /// </summary>
        public const string Group = "Management Group";

        /// <summary>
        /// The library service object name
        /// </summary>
        public const string Library = "Management Library";

        /// <summary>
        /// The list service object name
        /// </summary>
        public const string List = "Management List";

        /// <summary>
        /// The list template service object name
        /// </summary>
        public const string ListTemplate = "Management ListTemplate";

        /// <summary>
        /// The recycle bin service object name
        /// </summary>
        public const string RecycleBin = "Management RecycleBin";

        /// <summary>
        /// The role service object name
        /// </summary>
        public const string Role = "Management Role";

        /// <summary>
        /// The site service object name
        /// </summary>
        public const string Site = "Management Site";

        /// <summary>
        /// The site collection service object name
        /// </summary>
        public const string SiteCollection = "Management SiteCollection";

        /// <summary>
        /// The site template service object name
        /// </summary>
        public const string SiteTemplate = "Management SiteTemplate";

        /// <summary>
        /// The User service object name
        /// </summary>
        public const string User = "Management User";

        /// <summary>
        /// The taxonomy service object name
        /// </summary>
        public const string Taxonomy = "Management Taxonomy";
    }
}
