// Stand-in for SharePoint Server's user profile service (see the project file): only the members
// the SharePoint web services call.
using Microsoft.SharePoint;

namespace Microsoft.Office.Server
{
    /// <summary>
    /// The shared services context of a site collection.
    /// </summary>
    public class ServerContext
    {
        private ServerContext(SPSite site)
        {
            Site = site;
        }

        internal SPSite Site { get; private set; }

        /// <summary>
        /// The context of the current request's site; null outside a request.
        /// </summary>
        public static ServerContext Current
        {
            get { return SPContext.Current == null ? null : GetContext(SPContext.Current.Site); }
        }

        public static ServerContext GetContext(SPSite site)
        {
            return new ServerContext(site);
        }
    }
}
