#region Using Directives


#endregion Using Directives

namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    /// <summary>
    /// Each member except the first is matched by name to a ServiceObjectName constant. Taxonomy
    /// has a service object name but no member here. Reordering members changes their numeric
    /// values.
    /// </summary>
    public enum ManagmentSmartObjectType
    {
        /// <summary>
        /// The CALRELIO application
        /// </summary>
        K2Application,

        /// <summary>
        /// The event
        /// </summary>
        Event,

        /// <summary>
        /// The group
        /// </summary>
        Group,

        /// <summary>
        /// The document library
        /// </summary>
        Library,

        /// <summary>
        /// The list
        /// </summary>
        List,

        /// <summary>
        /// The list template
        /// </summary>
        ListTemplate,

        /// <summary>
        /// The recycle bin
        /// </summary>
        RecycleBin,

        /// <summary>
        /// The role
        /// </summary>
        Role,

        /// <summary>
        /// The site
        /// </summary>
        Site,

        /// <summary>
        /// The site collection
        /// </summary>
        SiteCollection,

        /// <summary>
        /// The site template
        /// </summary>
        SiteTemplate,

        /// <summary>
        /// The User
        /// </summary>
        User
    }
}
