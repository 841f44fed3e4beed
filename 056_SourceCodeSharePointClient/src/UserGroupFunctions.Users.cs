using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class UserGroupFunctions
    {
        /// <summary>
        /// The first site user whose display name (Title) is the name, or null when there is none.
        /// </summary>
        public User FindUserFromDisplayName(string displayName)
        {
            var users = _context.ClientContext.LoadQuery(_context.ClientContext.Web.SiteUsers.Where(u => u.Title == displayName));
            _context.ClientContext.ExecuteQuery();

            return users.FirstOrDefault();
        }
    }
}
