/*
 * Copies a SharePoint group's ID, names, description and distribution email into a serializable
 * K2SPGroup, marked with the Group principal type. Users are read only when collections are asked
 * for; otherwise Users stays null.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.WebServices.K2SPObjects
{
    /// <summary>
    /// A SharePoint group as the web services hand it back; with collections, its users.
    /// </summary>
    [Serializable]
    public class K2SPGroup : K2SPPrincipal
    {
        public string Description { get; set; }
        public K2SPUser[] Users { get; set; }

        public static K2SPGroup CreateObject(SPGroup group, bool includeObjects, bool includeCollections)
        {
            K2SPGroup result = new K2SPGroup();
            result.ID = group.ID;
            result.PrincipalType = K2SPPrincipalType.Group;
            result.Name = group.Name;
            result.LoginName = group.LoginName;
            result.Description = group.Description;
            result.Email = group.DistributionGroupEmail;
            // Each member is converted with collections turned off, so the copy stops one level
            // down whatever depth the caller asked for; includeObjects is passed through
            // unchanged.
            if (includeCollections)
            {
                List<K2SPUser> users = new List<K2SPUser>();
                foreach (SPUser user in group.Users)
                    users.Add(K2SPUser.CreateObject(user, includeObjects, false));
                result.Users = users.ToArray();
            }
            return result;
        }
    }
}
