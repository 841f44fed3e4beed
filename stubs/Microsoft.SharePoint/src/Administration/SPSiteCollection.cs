// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The site collections of a web application.
    /// </summary>
    public class SPSiteCollection : IEnumerable
    {
        readonly List<SPSite> _sites = new List<SPSite>();

        internal SPSiteCollection()
        {
        }

        internal void Register(SPSite site)
        {
            if (!_sites.Contains(site))
                _sites.Add(site);
        }

        public int Count
        {
            get { return _sites.Count; }
        }

        public SPSite this[int index]
        {
            get { return _sites[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPSite>(_sites).GetEnumerator();
        }
    }
}
