// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The service applications a site's web application is connected to.
    /// </summary>
    public class SPServiceContext
    {
        SPServiceContext(SPSite site)
        {
            Site = site;
        }

        public SPSite Site { get; private set; }

        /// <summary>
        /// The context of the current request's site; null outside a request.
        /// </summary>
        public static SPServiceContext Current
        {
            get { return SPContext.Current == null ? null : GetContext(SPContext.Current.Site); }
        }

        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext(site);
        }
    }
}
