// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Users of a site collection or group.
    /// </summary>
    public class SPUserCollection : IEnumerable
    {
        readonly List<SPUser> _users = new List<SPUser>();

        internal SPUserCollection()
        {
        }

        public int Count
        {
            get { return _users.Count; }
        }

        public SPUser GetByID(int id)
        {
            SPUser user = _users.Find(u => u.ID == id);
            if (user == null)
                throw new SPException("User cannot be found.");
            return user;
        }

        /// <summary>The user with the login name; null when there is none.</summary>
        public SPUser this[string loginName]
        {
            get { return Find(loginName); }
        }

        public SPUser this[int index]
        {
            get { return _users[index]; }
        }

        public void Remove(string loginName)
        {
            _users.RemoveAll(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
        }

        public void RemoveByID(int id)
        {
            _users.RemoveAll(u => u.ID == id);
        }

        /// <summary>
        /// The users of the collection with the given login names.
        /// </summary>
        public SPUserCollection GetCollection(string[] loginNames)
        {
            SPUserCollection users = new SPUserCollection();
            foreach (string loginName in loginNames)
            {
                SPUser user = Find(loginName);
                if (user != null)
                    users.Add(user);
            }
            return users;
        }

        public void Add(string loginName, string email, string name, string notes)
        {
            if (Find(loginName) == null)
                Add(new SPUser(loginName, name) { ID = _users.Count + 1 });
        }

        internal SPUser Find(string loginName)
        {
            return _users.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
        }

        internal void Add(SPUser user)
        {
            if (!_users.Contains(user))
                _users.Add(user);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPUser>(_users).GetEnumerator();
        }
    }
}
