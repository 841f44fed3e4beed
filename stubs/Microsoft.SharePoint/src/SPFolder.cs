// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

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

        /// <summary>
        /// The list the folder stands in; empty for a folder of no list.
        /// </summary>
        public Guid ParentListId { get; internal set; }

        /// <summary>
        /// The item of a folder made in a list; null for a list's root folder.
        /// </summary>
        public SPListItem Item { get; internal set; }

        /// <summary>
        /// The content types offered for new items in the folder, in their order.
        /// </summary>
        public System.Collections.Generic.IList<SPContentType> ContentTypeOrder { get; } = new System.Collections.Generic.List<SPContentType>();

        public override string ToString()
        {
            return Url;
        }
    }
}
