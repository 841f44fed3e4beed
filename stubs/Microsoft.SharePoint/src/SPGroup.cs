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
            LoginName = name;
            Users = new SPUserCollection();
        }

        public string Description { get; set; }

        public string DistributionGroupEmail { get; set; }

        public bool OnlyAllowMembersViewMembership { get; set; }

        public bool AllowMembersEditMembership { get; set; }

        public bool AllowRequestToJoinLeave { get; set; }

        public bool AutoAcceptRequestToJoinLeave { get; set; }

        public string RequestToJoinLeaveEmailSetting { get; set; }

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
            user.Groups.Add(this);
        }

        public void RemoveUser(SPUser user)
        {
            Users.RemoveByID(user.ID);
            user.Groups.RemoveByID(ID);
        }

        public void Update()
        {
        }
    }
}
