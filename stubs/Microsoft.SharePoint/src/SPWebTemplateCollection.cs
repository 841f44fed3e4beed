// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The site templates of a site collection.
    /// </summary>
    public class SPWebTemplateCollection : IEnumerable
    {
        private readonly List<SPWebTemplate> _templates;

        internal SPWebTemplateCollection(IEnumerable<SPWebTemplate> templates)
        {
            _templates = new List<SPWebTemplate>(templates);
        }

        public SPWebTemplate this[string name]
        {
            get
            {
                SPWebTemplate template = _templates.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
                if (template == null)
                    throw new ArgumentException("No site template is named " + name + ".");
                return template;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _templates.GetEnumerator();
        }
    }
}
