// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The web applications of a web service.
    /// </summary>
    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        readonly List<SPWebApplication> _applications = new List<SPWebApplication>();

        internal SPWebApplicationCollection()
        {
        }

        public int Count
        {
            get { return _applications.Count; }
        }

        public IEnumerator<SPWebApplication> GetEnumerator()
        {
            return new List<SPWebApplication>(_applications).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
