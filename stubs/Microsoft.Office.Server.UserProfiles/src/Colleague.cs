// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// One colleague of a user: the colleague's profile.
    /// </summary>
    public class Colleague
    {
        internal Colleague(UserProfile profile)
        {
            Profile = profile;
        }

        public UserProfile Profile { get; private set; }
    }
}
