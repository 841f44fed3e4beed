namespace SourceCode.SharePoint15.Client
{
    /// <summary>
    /// Defines the types of custom pages which can be made avaiable via a web service. Not all pages will be created.
    /// </summary>
    public enum CustomPageType
    {
        /// <summary>The custom page will be used to display the details of an item in the CALRELIO list using the K2SharePoint app model</summary>
        K2DispForm = 0,
        /// <summary>The custom page will be used to view/edit the details of an item in the CALRELIO list using the K2SharePoint app model</summary>
        K2EditForm = 1,
        /// <summary>The custom page will be used to create new items in the CALRELIO list using the K2SharePoint app model</summary>
        K2NewForm = 2,

        /// <summary>The custom page will be used to display the details of an item in the CALRELIO list using the visual studio deployment model</summary>
        K2DispForm14 = 3,
        /// <summary>The custom page will be used to view/edit the details of an item in the CALRELIO list using the visual studio deployment model</summary>
        K2EditForm14 = 4,
        /// <summary>The custom page will be used to create new items in the CALRELIO list using the visual studio deployment model</summary>
        K2NewForm14 = 5,

        /// <summary>
        /// The custom page will be used to display tasks assigned to the current user in a SharePoint form.
        /// </summary>
        K2SharePointUserTaskForm = 6,

        /// <summary>
        /// The custom page will be used by the Dynamic Task Forms Module in SharePoint 2016/Online to refer and clone the Form's technical design.
        /// </summary>
        K2AppMaster = 7,

        /// <summary>
        /// The custom page will be used by the Dynamic Task Forms Module in SharePoint 2016/Online to verify the Site Collection can be installed for a client side integration with SmartForms.
        /// </summary>
        CheckSiteCollection = 8,
        Default = 9,
        DispForm = 10,
        EditForm = 11,
        SendBy = 12,
        VersionPolicy = 13,
        PublishVersions = 14,
    }
}
