// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using System;
using System.Collections.Generic;
using Microsoft.Office.Server;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// The user profiles of the shared services, kept in memory for the life of the process and
    /// shared by every context.
    /// </summary>
    public class UserProfileManager
    {
        internal static readonly Dictionary<string, UserProfile> Profiles = new Dictionary<string, UserProfile>(StringComparer.OrdinalIgnoreCase);

        public UserProfileManager(ServerContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
        }

        /// <summary>
        /// The URL of the site that hosts the users' My Sites; none is set up here.
        /// </summary>
        public string MySiteHostUrl
        {
            get { return string.Empty; }
        }

        public bool UserExists(string accountName)
        {
            lock (Profiles)
                return Profiles.ContainsKey(accountName);
        }

        public UserProfile GetUserProfile(string accountName)
        {
            lock (Profiles)
            {
                UserProfile profile;
                if (!Profiles.TryGetValue(accountName, out profile))
                    throw new ArgumentException("No user profile exists for " + accountName + ".");
                return profile;
            }
        }

        public UserProfile CreateUserProfile(string accountName)
        {
            UserProfile profile = new UserProfile(accountName);
            lock (Profiles)
                Profiles[accountName] = profile;
            return profile;
        }
    }
}
