namespace SourceCode.SharePoint15.Utilities
{
    /// <summary>
    /// This is an enumeration of the different types of Smart Objects that we create for the management of the rest of the environment
    /// </summary>
    public enum ManagmentSmartObjectType
    {
        /// <summary>
        /// The value names are placed directly into management SmartObject names by ToString, so
        /// renaming a member changes the generated names.
        /// </summary>
        K2Application,
        Event,
        Group,
        Library,
        List,
        ListTemplate,
        RecycleBin,
        Role,
        Site,
        SiteCollection,
        SiteTemplate,
        User
    }
}
