// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Navigation
{
    /// <summary>
    /// A link of a web's navigation, with its child links.
    /// </summary>
    public class SPNavigationNode
    {
        public SPNavigationNode(string title, string url)
            : this(title, url, false)
        {
        }

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            Title = title;
            Url = url;
            IsExternal = isExternal;
            Children = new SPNavigationNodeCollection(this);
        }

        public string Title { get; set; }

        public string Url { get; set; }

        public bool IsExternal { get; private set; }

        public SPNavigationNodeCollection Children { get; private set; }

        public SPNavigationNode ParentNode { get; internal set; }

        public void Delete()
        {
            if (ParentNode != null)
                ParentNode.Children.Delete(this);
        }

        public void Update()
        {
        }
    }
}
