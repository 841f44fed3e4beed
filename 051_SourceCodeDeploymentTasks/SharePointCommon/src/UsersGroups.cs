using System.Net;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.SharePoint.Common
{
    /// <summary>
    /// The users and groups of a SharePoint site, through its K2SPUsersGroups service.
    /// </summary>
    public class UsersGroups : SharePointService
    {
        public UsersGroups(string siteURL)
            : base(siteURL)
        {
        }

        /// <summary>Removes the user or group of the given login name from the site.</summary>
        public void DeletePrincipal(string loginName, CredentialCache credentials)
        {
            GetService<K2SPUsersGroups>(credentials).DeletePrincipal(loginName);
        }
    }
}
