// Stand-in for the sites of IIS: found by name; a new site gets the next id, an https binding and a root
// application over its folder.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly XElement _sites;

        internal SiteCollection(XElement sites)
        {
            _sites = sites;
        }

        public Site this[string name]
        {
            get { return this.FirstOrDefault(s => s.Name == name); }
        }

        public Site Add(string name, string bindingInformation, string physicalPath, byte[] certificateHash, string certificateStore)
        {
            var id = _sites.Elements("site").Select(s => (long)s.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
            var site = new Site(new XElement("site", new XAttribute("name", name), new XAttribute("id", id)));
            _sites.Add(site.Element);
            site.Applications.Add("/", physicalPath);
            site.Bindings.Add(bindingInformation, certificateHash, certificateStore);
            return site;
        }

        /// <summary>
        /// A site with an http binding on all addresses at the port and a root application over its folder.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            var id = _sites.Elements("site").Select(s => (long)s.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
            var site = new Site(new XElement("site", new XAttribute("name", name), new XAttribute("id", id)));
            _sites.Add(site.Element);
            site.Applications.Add("/", physicalPath);
            site.Bindings.Add("*:" + port + ":", "http");
            return site;
        }

        public void Remove(Site element)
        {
            element.Element.Remove();
        }

        public IEnumerator<Site> GetEnumerator()
        {
            return _sites.Elements("site").Select(s => new Site(s)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
