/*
 * Declares the SharePoint lookups a group provider relies on: single groups and users by name,
 * group lists by properties or user name, a group's containers and members mapped to identity
 * type, and batch member and container lookups for many identities.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Providers.SharePoint.Models;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Security.Providers.SharePoint.Shared
{
    public interface ISPGroupProviderClient
    {
        SPGroup GetGroup(string groupName);
        SPGroupCollection GetGroups(IDictionary<string, object> properties);
        SPGroupCollection GetGroups(string userName);
        IDictionary<string, IdentityType> GetGroupContainers(string groupName);
        IDictionary<string, IdentityType> GetGroupMembers(string groupName);
        IUser GetUser(string userName);
        IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities);
        IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities);
    }
}
