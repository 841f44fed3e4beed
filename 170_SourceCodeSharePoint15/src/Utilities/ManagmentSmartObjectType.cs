using System.Collections.Generic;
using SourceCode.SharePoint15.Utilities;

namespace SourceCode.SharePoint15.Utilities
{
    /// <summary>
    /// Types of SmartObjects offered up by this General SharePoint Broker
    /// </summary>
    public enum ManagmentSmartObjectType
    {
        /// <summary>
        /// K2 Applicaiton
        /// </summary>
        K2Application,
        /// <summary>
        /// Event
        /// </summary>
        Event,
        /// <summary>
        /// Group
        /// </summary>
        Group,
        /// <summary>
        /// Library
        /// </summary>
        Library,
        /// <summary>
        /// List
        /// </summary>
        List,
        /// <summary>
        /// List Template
        /// </summary>
        ListTemplate,
        /// <summary>
        /// Recycle Bin
        /// </summary>
        RecycleBin,
        /// <summary>
        /// Role
        /// </summary>
        Role,
        /// <summary>
        /// Site
        /// </summary>
        Site,
        /// <summary>
        /// Site Collection
        /// </summary>
        SiteCollection,
        /// <summary>
        /// Site Template
        /// </summary>
        SiteTemplate,
        /// <summary>
        /// User
        /// </summary>
        User
    }
}
