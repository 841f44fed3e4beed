// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using Microsoft.Office.Server;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.UserProfiles
{
    /// <summary>
    /// The profile property schema: the properties a profile of the shared services has.
    /// </summary>
    public class UserProfileConfigManager
    {
        private static readonly PropertyCollection Properties = new PropertyCollection();

        public UserProfileConfigManager(ServerContext context)
        {
        }

        public UserProfileConfigManager(SPServiceContext context)
        {
        }

        public PropertyCollection GetProperties()
        {
            return Properties;
        }
    }
}
