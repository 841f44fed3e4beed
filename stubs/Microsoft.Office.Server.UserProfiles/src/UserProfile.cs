// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// One user's profile: its property values by name; the Manager property names the account of
    /// the user's manager, from which managers, peers and direct reports are read.
    /// </summary>
    public class UserProfile
    {
        private readonly Dictionary<string, UserProfileValueCollection> _values = new Dictionary<string, UserProfileValueCollection>(StringComparer.OrdinalIgnoreCase);

        internal UserProfile(string accountName)
        {
            Colleagues = new ColleagueManager();
            this["AccountName"].Value = accountName;
        }

        public UserProfileValueCollection this[string propertyName]
        {
            get
            {
                UserProfileValueCollection values;
                if (!_values.TryGetValue(propertyName, out values))
                {
                    values = new UserProfileValueCollection();
                    _values.Add(propertyName, values);
                }
                return values;
            }
        }

        public ColleagueManager Colleagues { get; private set; }

        private string AccountName
        {
            get { return (string)this["AccountName"].Value; }
        }

        private string ManagerName
        {
            get { return this["Manager"].Value as string; }
        }

        public UserProfile GetManager()
        {
            UserProfile manager = null;
            lock (UserProfileManager.Profiles)
            {
                if (ManagerName != null)
                    UserProfileManager.Profiles.TryGetValue(ManagerName, out manager);
            }
            return manager;
        }

        /// <summary>
        /// The managers above the user, the top one first.
        /// </summary>
        public UserProfile[] GetManagers()
        {
            List<UserProfile> managers = new List<UserProfile>();
            for (UserProfile manager = GetManager(); manager != null && !managers.Contains(manager); manager = manager.GetManager())
                managers.Insert(0, manager);
            return managers.ToArray();
        }

        public UserProfile[] GetDirectReports()
        {
            return FindAll(p => string.Equals(p.ManagerName, AccountName, StringComparison.OrdinalIgnoreCase));
        }

        public UserProfile[] GetPeers()
        {
            string managerName = ManagerName;
            return FindAll(p => p != this && managerName != null && string.Equals(p.ManagerName, managerName, StringComparison.OrdinalIgnoreCase));
        }

        private static UserProfile[] FindAll(Predicate<UserProfile> match)
        {
            lock (UserProfileManager.Profiles)
                return new List<UserProfile>(UserProfileManager.Profiles.Values).FindAll(match).ToArray();
        }
    }
}
