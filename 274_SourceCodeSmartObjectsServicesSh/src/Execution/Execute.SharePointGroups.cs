/*
 * Lists the titles of SharePoint groups for a site by calling GetGroupsForSite on the
 * Management_Group SmartObject of the site's instance URL, passing the subsite relative URL worked
 * out by SiteUrlManager; titles keep their original case.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// This method user Smart Object to get the SharePoint Groups for the site.
        /// </summary>
        /// <param name="siteUrl">SharePoint Site Url</param>
        /// <returns>GroupTitle</returns>
        private List<string> GetSharePointGroupsForSite(string siteUrl)
        {
            List<string> groups = new List<string>();
            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);
            string smartObjectSystemName = ConfigHelper.GenerateSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, "Management_Group");
            string methodName = "GetGroupsForSite";
            Dictionary<string, string> inputParameters = new Dictionary<string, string>
            {
                { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl }
            };

            // Each returned row must hold a Title column; titles are added in the order the rows
            // come back.
            DataTable dt = this.ExecuteSmartObjectListMethod(smartObjectSystemName, methodName, inputParameters, true, null);

            foreach (DataRow dr in dt.Rows)
            {
                // variable holds the Group Title
                groups.Add(dr["Title"].ToString());
            }

            return groups;


        }
    }
}
