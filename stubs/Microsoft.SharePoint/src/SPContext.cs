// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// The site, web and list of the current SharePoint request. There is no request outside
    /// SharePoint, so Current is null.
    /// </summary>
    public class SPContext
    {
        SPContext()
        {
        }

        public static SPContext Current
        {
            get { return null; }
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }

        public SPList List { get; private set; }
    }
}
