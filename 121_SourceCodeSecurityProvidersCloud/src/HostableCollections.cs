using System.Collections.ObjectModel;

namespace SourceCode.Security.Providers.CloudElements
{
    /// <summary>
    /// Group exposes its identity as "label:name" while keeping the plain name separately.
    /// </summary>
    public class Group : SourceCode.Hosting.Server.Interfaces.IGroup
    {
        public string GroupID
        {
            get;
            set;
        }

        public string GroupName
        {
            get;
            set;
        }

        public System.Collections.Generic.IDictionary<string, object> Properties
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor for a Group
        /// </summary>
        /// <param name="securityLabel">The security lable to prefix the Group name</param>
        public Group(string securityLabel, string groupName, string description)
        {
            // With label "CALRELIO" and name "Sales" the id becomes "CALRELIO:Sales"; the Name
            // property holds this prefixed id, not the plain group name.
            GroupID = securityLabel + ":" + groupName;
            GroupName = groupName;
            Properties = new System.Collections.Generic.Dictionary<string, object>();
            Properties.Add("Name", GroupID);
            Properties.Add("Description", description);
        }
    }

    public class User : SourceCode.Hosting.Server.Interfaces.IUser
    {
        public System.Collections.Generic.IDictionary<string, object> Properties
        {
            get;
            set;
        }

        public string UserID
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor for a user
        /// </summary>
        /// <param name="securityLabel">The security lable to prefix the user name</param>
        public User(string securityLabel, string userName, string name, string description, string email, string manager)
        {
            // UserID is "label:userName", but the Name property gets the separate name argument
            // instead of the prefixed id.
            UserID = securityLabel + ":" + userName;
            UserName = userName;
            Properties = new System.Collections.Generic.Dictionary<string, object>();
            // The property keys match those reported by QueryUserProperties except
            // AdditionalCustomProperties, which is never set here.
            Properties.Add("Name", name);
            Properties.Add("Description", description);
            Properties.Add("Email", email);
            Properties.Add("Manager", manager);
        }
    }

    /// <summary>
    /// A read-only-by-index wrapper; indexing past the end throws ArgumentOutOfRangeException from
    /// Collection.
    /// </summary>
    public class GroupCollection : SourceCode.Hosting.Server.Interfaces.IGroupCollection
    {
        private Collection<SourceCode.Hosting.Server.Interfaces.IGroup> _groups;

        public SourceCode.Hosting.Server.Interfaces.IGroup this[int index]
        {
            get
            {
                return _groups[index];
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _groups.GetEnumerator();
        }

        /// <summary>
        /// Default constructor for a GroupCollection.
        /// </summary>
        public GroupCollection()
        {
            _groups = new Collection<SourceCode.Hosting.Server.Interfaces.IGroup>();
        }

        /// <summary>
        /// Add the group to the collection.
        /// </summary>
        public void Add(SourceCode.Hosting.Server.Interfaces.IGroup group)
        {
            _groups.Add(group);
        }
    }

    /// <summary>
    /// Same shape as GroupCollection: Add appends, null entries and duplicates are accepted.
    /// </summary>
    public class UserCollection : SourceCode.Hosting.Server.Interfaces.IUserCollection
    {
        private Collection<SourceCode.Hosting.Server.Interfaces.IUser> _collection;

        /// <summary>
        /// Default constructor for the UserCollection class.
        /// </summary>
        public UserCollection()
        {
            _collection = new Collection<SourceCode.Hosting.Server.Interfaces.IUser>();
        }

        public SourceCode.Hosting.Server.Interfaces.IUser this[int index]
        {
            get
            {
                return _collection[index];
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// Add a user to the user collection.
        /// </summary>
        /// <param name="user">User to be added to the collection.</param>
        public void Add(SourceCode.Hosting.Server.Interfaces.IUser user)
        {
            _collection.Add(user);
        }
    }
}
