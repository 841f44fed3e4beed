// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The folders of a web, by URL.
    /// </summary>
    public class SPFolderCollection
    {
        readonly string _parentUrl;
        readonly List<SPFolder> _folders = new List<SPFolder>();

        internal SPFolderCollection(string parentUrl)
        {
            _parentUrl = parentUrl;
        }

        public SPFolder this[string url]
        {
            get
            {
                SPFolder folder = _folders.Find(f => f.Name.Equals(url.Trim('/'), StringComparison.OrdinalIgnoreCase));
                if (folder == null)
                    throw new ArgumentException("The folder " + url + " does not exist.");
                return folder;
            }
        }

        public SPFolder Add(string url)
        {
            SPFolder folder = new SPFolder(_parentUrl.TrimEnd('/') + "/" + url.Trim('/'));
            _folders.Add(folder);
            return folder;
        }
    }
}
