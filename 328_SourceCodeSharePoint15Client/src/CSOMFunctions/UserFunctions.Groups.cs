using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// The groups of a user, and all site groups with their members.
    /// </summary>
    public partial class UserFunctions
    {
        /// <summary>
        /// The groups the user with the login name belongs to; with ensureUser set the user is
        /// first added to the site if it is not there yet.
        /// </summary>
        public List<Group> GetGroupsForUser(string loginName, bool ensureUser)
        {
            var web = _context.ClientContext.Web;
            var user = ensureUser ? web.EnsureUser(loginName) : web.SiteUsers.GetByLoginName(loginName);
            _context.ClientContext.Load(user.Groups);
            _context.ClientContext.ExecuteQuery();
            return user.Groups.ToList();
        }

        /// <summary>
        /// Every site group with the login name and title of each of its users.
        /// </summary>
        public IEnumerable<Group> GetContainers()
        {
            var groups = _context.ClientContext.LoadQuery(_context.ClientContext.Web.SiteGroups.IncludeWithDefaultProperties(
                g => g.Users.Include(u => u.LoginName, u => u.Title)));
            _context.ClientContext.ExecuteQuery();
            return groups;
        }
    }
}
