using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A user of a site as the web services hand it back.
    /// </summary>
    [Serializable]
    public class K2SPUser : K2SPPrincipal
    {
        public bool IsDomainGroup { get; set; }
        public bool IsSiteAdmin { get; set; }
        public K2SPClaimInfo ClaimInfo { get; set; }

        /// <summary>
        /// With includeObjects the claim behind a claims login is read too.
        /// </summary>
        public static K2SPUser CreateObject(SPUser user, bool includeObjects, bool includeCollections)
        {
            K2SPUser result = new K2SPUser();
            result.ID = user.ID;
            result.PrincipalType = K2SPPrincipalType.User;
            result.Name = user.Name;
            result.LoginName = user.LoginName;
            result.Email = user.Email;
            result.Notes = user.Notes;
            result.IsDomainGroup = user.IsDomainGroup;
            result.IsSiteAdmin = user.IsSiteAdmin;
            if (includeObjects)
                result.ClaimInfo = K2SPClaimInfo.CreateObject(user);
            return result;
        }
    }
}
