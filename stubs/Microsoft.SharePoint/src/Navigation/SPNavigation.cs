// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Navigation
{
    /// <summary>
    /// A web's navigation: whether it shares its parent's top bar.
    /// </summary>
    public class SPNavigation
    {
        internal SPNavigation()
        {
            TopNavigationBar = new SPNavigationNode("Top", "/").Children;
            QuickLaunch = new SPNavigationNode("Quick Launch", "/").Children;
        }

        public SPNavigationNodeCollection TopNavigationBar { get; private set; }

        public SPNavigationNodeCollection QuickLaunch { get; private set; }

        public bool UseShared { get; set; }
    }
}
