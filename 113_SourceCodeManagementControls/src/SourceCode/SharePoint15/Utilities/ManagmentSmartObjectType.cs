/*
 * Kinds of management SmartObjects, from application and site objects to users and roles. Values
 * are implicit: 0 for the first member through 11 for User.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using System.Xml.Xsl;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Security;

namespace SourceCode.SharePoint15.Utilities
{
    public enum ManagmentSmartObjectType
    {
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
