// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A group of a site collection with its users.
    /// </summary>
    public class SPGroup : SPPrincipal
    {
        public SPGroup(string name)
        {
            Name = name;
            Users = new SPUserCollection();
        }

        public string Name { get; private set; }

        public SPUserCollection Users { get; private set; }

        /// <summary>The permission levels the group is assigned on the webs.</summary>
        public System.Collections.Generic.List<SPRoleDefinition> Roles { get; } = new System.Collections.Generic.List<SPRoleDefinition>();

        /// <summary>
        /// Whether the user this process runs as is a member.
        /// </summary>
        public bool ContainsCurrentUser
        {
            get { return Users.Find(Environment.UserDomainName + "\\" + Environment.UserName) != null; }
        }

        public void AddUser(SPUser user)
        {
            Users.Add(user);
        }
    }
}
