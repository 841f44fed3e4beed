/*
 * Resolves a SharePoint user by login name, using the stored Context only for its site URL and
 * running each lookup on a separate Context that is disposed afterwards.
 */
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class UserGroupFunctions
    {
        private Context _context;
        public Context Context
        {
            get
            {
                return _context;
            }
        }

        public UserGroupFunctions(Context context)
        {
            _context = context;
        }

        public User GetUserFromLoginName(string loginName)
        {
            using (var ctx = new Context(_context.SiteUrl, 120000))
            {
                User u = ctx.ClientContext.Web.EnsureUser(loginName);
                // Only these five properties are fetched, so the returned User has just them
                // loaded once ExecuteQuery runs.
                ctx.ClientContext.Load(u, usr => usr.Id, usr => usr.Email, usr => usr.LoginName, usr => usr.PrincipalType, usr => usr.Title);
                ctx.ClientContext.ExecuteQuery();

                return u;
            }
        }
    }
}
