// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A user of a site collection.
    /// </summary>
    public class SPUser : SPPrincipal
    {
        public SPUser(string loginName, string name)
        {
            LoginName = loginName;
            Name = name;
        }

        public bool IsDomainGroup { get; set; }

        public bool IsSiteAdmin { get; set; }

        public string Email { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// The groups that hold the user.
        /// </summary>
        public SPGroupCollection Groups { get; } = new SPGroupCollection();

        public SPUserToken UserToken { get; internal set; }

        /// <summary>The user is held in memory, so there is nothing to write back.</summary>
        public void Update()
        {
        }
    }
}
