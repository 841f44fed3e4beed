// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The content types of a web.
    /// </summary>
    public class SPContentTypeCollection
    {
        private readonly List<SPContentType> _contentTypes = new List<SPContentType>();

        internal SPContentTypeCollection()
        {
        }

        /// <summary>
        /// Null when the web has no content type of that name.
        /// </summary>
        public SPContentType this[string name]
        {
            get { return _contentTypes.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}
