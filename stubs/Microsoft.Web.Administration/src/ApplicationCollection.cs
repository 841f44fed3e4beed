// Stand-in for the applications of an IIS site, found by virtual path; a new one takes the site's default
// application pool and a root virtual directory over its folder.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        private readonly XElement _site;

        internal ApplicationCollection(XElement site)
        {
            _site = site;
        }

        public Application this[string path]
        {
            get { return this.FirstOrDefault(a => a.Path == path); }
        }

        public int Count => _site.Elements("application").Count();

        public void Remove(Application element)
        {
            element.Element.Remove();
        }

        public Application Add(string path, string physicalPath)
        {
            var application = new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
            var pool = (string)_site.Element("applicationDefaults")?.Attribute("applicationPool");
            if (pool != null)
                application.SetAttributeValue("applicationPool", pool);
            _site.Add(application);
            return new Application(application);
        }

        public IEnumerator<Application> GetEnumerator()
        {
            return _site.Elements("application").Select(a => new Application(a)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
