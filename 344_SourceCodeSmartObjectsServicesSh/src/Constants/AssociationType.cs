namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Document type names
    /// </summary>
    public static class AssociationType
    {
        /// <summary>
        /// Document type name
        /// </summary>
        public const string Document = "Document";

        /// <summary>
        /// Document set type name
        /// </summary>
        public const string DocumentSet = "DocumentSet";

        /// <summary>
        /// List item type name
        /// </summary>
        public const string ListItem = "ListItem";

        /// <summary>
        /// Choice type name
        /// </summary>
        public const string Choice = "Choice";

        /// <summary>
        /// Lookup type name
        /// </summary>
        public const string Lookup = "Lookup";

        /// <summary>
        /// Taxonomy Field type name
        /// </summary>
        public const string TaxonomyField = "TaxonomyField";

        /// <summary>
        /// User or Group Field type name
        /// </summary>
        public const string UserGroupField = "UserGroupField";
    }
}
