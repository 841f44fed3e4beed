// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The servers of the farm.
    /// </summary>
    public class SPServerCollection : IEnumerable<SPServer>
    {
        readonly List<SPServer> _servers = new List<SPServer>();

        internal SPServerCollection()
        {
        }

        public int Count
        {
            get { return _servers.Count; }
        }

        public IEnumerator<SPServer> GetEnumerator()
        {
            return _servers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
