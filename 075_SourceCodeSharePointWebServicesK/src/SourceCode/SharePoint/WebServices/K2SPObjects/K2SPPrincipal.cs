/*
 * Builds a serializable principal from a SharePoint principal's ID plus the type, names, notes and
 * email the caller supplies. The two-argument overload is the user shortcut: it takes every text
 * value from the SPUser and only the ID from the principal argument, and always types the result
 * as User.
 */
using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A user or group of a site as the web services hand it back.
    /// </summary>
    [Serializable]
    public class K2SPPrincipal : K2SPMember
    {
        public string Name { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public K2SPPrincipalType PrincipalType { get; set; }

        public static K2SPPrincipal CreateObject(SPPrincipal principal, SPUser user)
        {
            return CreateObject(principal, K2SPPrincipalType.User, user.Name, user.Notes, user.Email, user.LoginName, false, false);
        }

        public static K2SPPrincipal CreateObject(SPPrincipal principal, K2SPPrincipalType principalType, string name, string notes, string email, string loginName, bool includeObjects, bool includeCollections)
        {
            // Only the ID comes from the SharePoint object; every other value is taken as given,
            // so null arguments stay null in the result.
            K2SPPrincipal result = new K2SPPrincipal();
            result.ID = principal.ID;
            result.PrincipalType = principalType;
            result.Name = name;
            result.Notes = notes;
            result.Email = email;
            result.LoginName = loginName;
            return result;
        }
    }
}
