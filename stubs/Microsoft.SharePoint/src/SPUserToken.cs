// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The token a site is opened with on a user's behalf.
    /// </summary>
    public class SPUserToken
    {
        public SPUserToken(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }
    }
}
