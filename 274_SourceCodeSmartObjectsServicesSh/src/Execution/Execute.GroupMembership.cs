/*
 * Decides whether a user belongs to any of a set of SharePoint groups by intersecting two lists of
 * upper-cased names: the user's groups from the UMGroup SmartObject's FindUserGroups method, and
 * the titles for the given group IDs from the site's Management_Group SmartObject. The SharePoint
 * lookup runs under the process identity, with the thread principal restored afterwards.
 */
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// This method uses the Smart Object to get the CALRELIO and SharePoint groups, then compairs ifthe users belongs to any of the groups
        /// </summary>
        /// <param name="instanceSiteUrl">SharePoint Intance Url</param>
        /// <param name="k2UserFqn">CALRELIO User Fully Qualified Name</param>
        /// <param name="groupIds">SharePiont Group Ids</param>
        /// <returns>True if the user belongs in one of the group</returns>
        private bool IsUserInAnyOneGroup(string instanceSiteUrl, string k2UserFqn, string groupIds)
        {
            List<string> k2Groups = new List<string>();
            List<string> spGroups = new List<string>();
            string uMSystemName = "UMGroup";
            string uMMethodName = "FindUserGroups";
            Dictionary<string, string> uMInputParameters;
            DataTable dt;

            if (!string.IsNullOrEmpty(k2UserFqn))
            {
                // The FQN is split at its first colon: "L:dom\bob" gives label "L" and user
                // "dom\bob", and "L:a:b" gives user "a:b" because the second split is limited to
                // two parts.
                uMInputParameters = new Dictionary<string, string>
                {
                    { "labelName", k2UserFqn.Split(':')[0] },
                    { "userName", k2UserFqn.Split(new char[] { ':' }, 2)[1] }
                };
                dt = this.ExecuteSmartObjectListMethod(uMSystemName, uMMethodName, uMInputParameters, false, null);
                foreach (DataRow dr in dt.Rows)
                {
                    k2Groups.Add(dr["GroupName"].ToString().ToUpperInvariant());
                }
            }

            // With no user groups the SharePoint call is skipped and the empty intersection yields
            // false.
            if (k2Groups.Count > 0)
            {
                spGroups = this.GetSPGroupTitles(instanceSiteUrl, groupIds);
            }

            // Names were upper-cased on both sides, so this ordinal intersection matches names
            // that differ only in case.
            return spGroups.Intersect(k2Groups).Any();
        }

        private List<string> GetSPGroupTitles(string instanceSiteUrl, string groupIds)
        {
            List<string> sPGroups = new List<string>();
            DataTable dt = null;
            IPrincipal oldContext = Thread.CurrentPrincipal;
            try
            {
                // Impersonating IntPtr.Zero reverts to the process identity for this block, and
                // the thread principal is set to match it.
                using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    dt = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(instanceSiteUrl, "Management_Group"),
                    "GetGroupTitlesForIds", new Dictionary<string, string> { { "GroupIds", groupIds.ToString() } }, true, null);
                }

                foreach (DataRow dr in dt.Rows)
                {
                    sPGroups.Add(dr["Title"].ToString().ToUpperInvariant());
                }
            }
            finally
            {
                // The earlier principal is put back even when the SmartObject call throws.
                if (oldContext != null)
                {
                    Thread.CurrentPrincipal = oldContext; oldContext = null;
                }
            }
            return sPGroups;
        }


    }
}
