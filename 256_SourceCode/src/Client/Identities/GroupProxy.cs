using System.Collections.Generic;
using SI = SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Client.Identities
{
    /// <summary>
    /// Provides a wrapper around an <see cref="SI::IGroup"/>.
    /// </summary>
    public class GroupProxy : IGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupProxy"/> class.
        /// </summary>
        /// <param name="group">The underlying entity.</param>
        public GroupProxy(SI::IGroup group, IEnumerable<IUser> users)
        {
            this.GroupName = group.GroupName;
            this.GroupId = group.GroupID;
            this.Properties = group.Properties;
            this.Users = users;
        }

        /// <summary>
        /// Used for roles: the name serves as both name and id, and the properties are empty, so
        /// IsValid returns false for lack of a "Name" key.
        /// </summary>
        public GroupProxy(string roleName, IEnumerable<IUser> users)
        {
            this.GroupName = roleName;
            this.GroupId = roleName;
            this.Properties = new Dictionary<string, object>();
            this.Users = users;
        }


        /// <summary>
        /// Gets the group name.
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// Gets the group id. This will be in form label:Fqn.
        /// </summary>
        public string GroupId { get; private set; }

        public IDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Gets the users in the group.
        /// </summary>
        public IEnumerable<IUser> Users { get; private set; }

        /// <summary>
        /// A group counts as valid only when its "Name" property is non-empty. A missing key returns
        /// false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                object name;
                return this.Properties.TryGetValue("Name", out name) && !string.IsNullOrEmpty(name.ToString());
            }
        }
    }
}
