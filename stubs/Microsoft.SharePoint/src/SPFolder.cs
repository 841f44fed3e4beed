// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// A folder of a list.
    /// </summary>
    public class SPFolder
    {
        internal SPFolder(string url)
        {
            Url = url;
            Files = new SPFileCollection(url);
        }

        public string Url { get; private set; }

        public string Name
        {
            get { return Url.Substring(Url.LastIndexOf('/') + 1); }
        }

        public SPFileCollection Files { get; private set; }

        public override string ToString()
        {
            return Url;
        }
    }
}
