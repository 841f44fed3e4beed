// Stand-in for a configuration file of IIS: its sections, found by path and by the location they apply to.
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            var location = _root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == locationPath);
            if (location == null)
                _root.Add(location = new XElement("location", new XAttribute("path", locationPath)));

            var element = location;
            foreach (var name in sectionPath.Split('/'))
            {
                var child = element.Element(name);
                if (child == null)
                    element.Add(child = new XElement(name));
                element = child;
            }
            return new ConfigurationSection(element);
        }
    }
}
